using UnityEngine;

/// <summary>
/// Serializable so Unity saves and shows it inline within its owner's fields.
/// </summary>
[System.Serializable]
public class FlareElement
{
    public Vector4 uvOffset; // in XY and size in ZW.
    public Color color;
    public bool rotate;
    public float scale;
    public float offset;
}
