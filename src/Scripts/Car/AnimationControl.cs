using UnityEngine;

/// <summary>
/// Moves a suspension arm's animation: CarControl sets its pose, 0 pressed up, 1 hanging down,
/// as the time in the arm's one clip.
/// </summary>
[RequireComponent(typeof(Animation))]
public class AnimationControl : MonoBehaviour
{
    public string Clip = "Take 001";

    public float AnimState
    {
        get { return animation[Clip].time; }
        set { animation[Clip].time = value; }
    }
}
