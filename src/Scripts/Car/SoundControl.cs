using UnityEngine;

// Switched off in the garage by CarControl; the car's sounds are CarControl's FMOD events.
public class SoundControl : MonoBehaviour
{
}
