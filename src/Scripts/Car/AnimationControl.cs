using UnityEngine;

/// <summary>
/// Holds the pose of a suspension arm: 0 pressed up, 1 hanging down (set by CarControl).
/// </summary>
public class AnimationControl : MonoBehaviour
{
    public float AnimState;
}
