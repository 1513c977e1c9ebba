using UnityEngine;

// Switched off in the garage by CarControl; the engine is heard through CarControl's FMOD events.
public class EngineSound : MonoBehaviour
{
}
