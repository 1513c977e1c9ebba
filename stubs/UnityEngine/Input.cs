// Stand-in for Unity's Input (the engine is not available here): keys, touches, mouse position and
// acceleration, as the host sets them; the down and up edges last one frame.
using System.Collections.Generic;

namespace UnityEngine;

public enum KeyCode
{
    None, Tab, Escape, P,
    UpArrow, DownArrow, RightArrow, LeftArrow
}

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public struct Touch
{
    public Vector2 position { get; set; }
    public Vector2 deltaPosition { get; set; }
    public TouchPhase phase { get; set; }
}

public static class Input
{
    static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
    static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
    static int edgeFrame;

    public static bool multiTouchEnabled = true;
    public static Touch[] touches = new Touch[0];
    public static Vector3 mousePosition;
    // gravity in the screen's axes; by default the device is held upright in landscape, as while racing
    public static Vector3 acceleration = Vector3.down;

    public static int touchCount { get { return touches.Length; } }
    public static Touch GetTouch(int index) { return touches[index]; }

    public static bool GetKey(KeyCode key) { return held.Contains(key); }
    public static bool GetKeyDown(KeyCode key) { return edgeFrame == Time.frameCount && down.Contains(key); }
    public static bool GetKeyUp(KeyCode key) { return edgeFrame == Time.frameCount && up.Contains(key); }

    /// <summary>The host presses or releases a key; the edge is seen during the next frame.</summary>
    public static void SetKey(KeyCode key, bool pressed)
    {
        if (edgeFrame != Time.frameCount + 1)
        {
            down.Clear();
            up.Clear();
            edgeFrame = Time.frameCount + 1;
        }
        if (pressed && held.Add(key)) down.Add(key);
        if (!pressed && held.Remove(key)) up.Add(key);
    }

    internal static void Reset()
    {
        held.Clear();
        down.Clear();
        up.Clear();
        touches = new Touch[0];
        mousePosition = Vector3.zero;
        acceleration = Vector3.down;
    }
}
