using UnityEngine;

/// <summary>
/// Sits on the painted part of a car: puts a paint job (a texture in Resources) on it.
/// </summary>
public class TextureChanger : MonoBehaviour
{
    public void SetTexture(string path)
    {
        renderer.material.mainTexture = Resources.Load<Texture>(path);
    }
}
