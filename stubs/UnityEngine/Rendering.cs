// Stand-in for Unity's rendering API (the engine is not available here): cameras, shaders, materials,
// textures, renderers and meshes keep what the game sets on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Camera : Behaviour
{
    public float fieldOfView = 60f;

    // The first enabled camera of an active object tagged "MainCamera".
    public static Camera main
    {
        get
        {
            foreach (Camera c in FindObjectsOfType<Camera>())
                if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
            return null;
        }
    }
}

public class Shader : Object
{
    static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
    static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

    // The shader of that name (one object per name).
    public static Shader Find(string name)
    {
        Shader s;
        if (name == null) return null;
        if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
        return s;
    }

    public static int PropertyToID(string name)
    {
        int id;
        if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
        return id;
    }

    public static void EnableKeyword(string keyword) { }
    public static void DisableKeyword(string keyword) { }
}

public class Material : Object
{
    Dictionary<int, object> values = new Dictionary<int, object>();
    internal Renderer owner; // the renderer that made this instance of a shared material

    public Shader shader { get; set; }

    public Material(Shader shader) { this.shader = shader; }

    public Material(Material source)
    {
        name = source.name;
        shader = source.shader;
        values = new Dictionary<int, object>(source.values);
    }

    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

    // A property set here, or the car shaders' cube map.
    public bool HasProperty(string propertyName) =>
        values.ContainsKey(Shader.PropertyToID(propertyName)) || (shader != null && propertyName == "_CarCube" && shader.name.Contains("Car"));

    T Get<T>(string name, T otherwise)
    {
        object v;
        return values.TryGetValue(Shader.PropertyToID(name), out v) && v is T ? (T)v : otherwise;
    }

    public void SetTexture(string propertyName, Texture texture) => values[Shader.PropertyToID(propertyName)] = texture;
    public void SetTexture(int nameID, Texture texture) => values[nameID] = texture;
    public Texture GetTexture(string propertyName) => Get<Texture>(propertyName, null);
    public void SetFloat(string propertyName, float value) => values[Shader.PropertyToID(propertyName)] = value;
    public float GetFloat(string propertyName) => Get(propertyName, 0f);
    // Colors are four floats to a shader, as vectors are.
    public void SetColor(string propertyName, Color color) => values[Shader.PropertyToID(propertyName)] = (Vector4)color;
    public void SetVector(int nameID, Vector4 vector) => values[nameID] = vector;

    // A texture's scale and offset are kept together, as (scale.x, scale.y, offset.x, offset.y).
    Vector4 ScaleOffset(string propertyName) => Get(propertyName + "_ST", new Vector4(1f, 1f, 0f, 0f));

    public void SetTextureOffset(string propertyName, Vector2 offset)
    {
        Vector4 st = ScaleOffset(propertyName);
        values[Shader.PropertyToID(propertyName + "_ST")] = new Vector4(st.x, st.y, offset.x, offset.y);
    }

    public void SetTextureScale(string propertyName, Vector2 scale)
    {
        Vector4 st = ScaleOffset(propertyName);
        values[Shader.PropertyToID(propertyName + "_ST")] = new Vector4(scale.x, scale.y, st.z, st.w);
    }

    public Vector2 GetTextureOffset(string propertyName) { Vector4 st = ScaleOffset(propertyName); return new Vector2(st.z, st.w); }
    public Vector2 GetTextureScale(string propertyName) { Vector4 st = ScaleOffset(propertyName); return new Vector2(st.x, st.y); }

    protected internal override Object CloneAsset()
    {
        Material copy = (Material)base.CloneAsset();
        copy.values = new Dictionary<int, object>(values);
        copy.owner = null;
        return copy;
    }
}

public class Texture : Object { }

public class Texture2D : Texture { }

public class Cubemap : Texture { }

public class Sprite : Object { }

public class Font : Object { }

public class Renderer : Component
{
    Material[] slots = new Material[0];

    public bool castShadows { get; set; } = true;
    public bool receiveShadows { get; set; } = true;
    public int lightmapIndex { get; set; } = -1;

    public Material sharedMaterial
    {
        get => slots.Length > 0 ? slots[0] : null;
        set
        {
            Material[] s = slots.Length > 0 ? (Material[])slots.Clone() : new Material[1];
            s[0] = value;
            slots = s;
        }
    }

    public Material[] sharedMaterials
    {
        get => (Material[])slots.Clone();
        set => slots = value == null ? new Material[0] : (Material[])value.Clone();
    }

    // This renderer's own copy of its first material, made on first ask.
    public Material material
    {
        get => slots.Length > 0 ? Instance(0) : null;
        set => sharedMaterial = value;
    }

    // This renderer's own copies of its materials, made on first ask.
    public Material[] materials
    {
        get
        {
            for (int i = 0; i < slots.Length; i++) Instance(i);
            return (Material[])slots.Clone();
        }
        set => sharedMaterials = value;
    }

    Material Instance(int i)
    {
        Material m = slots[i];
        if (m != null && ReferenceEquals(m.owner, this)) return m;
        // an empty slot renders with the default material
        Material copy = m == null ? new Material(Shader.Find("Diffuse")) : new Material(m);
        copy.name = (m == null ? "Default-Material" : m.name) + " (Instance)";
        copy.owner = this;
        Material[] s = (Material[])slots.Clone(); // copy on write: a cloned renderer may share the array
        s[i] = copy;
        slots = s;
        return copy;
    }

    // The world-space box around the mesh of the object's MeshFilter, or a unit box scaled as the object.
    public Bounds bounds
    {
        get
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null)
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
            Vector3 min = mesh.bounds.min, max = mesh.bounds.max;
            Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)));
            return world;
        }
    }
}

public class MeshRenderer : Renderer { }

public class SpriteRenderer : Renderer
{
    public Sprite sprite { get; set; }
}

public class MeshFilter : Component
{
    public Mesh sharedMesh { get; set; }

    // This filter's own copy of its mesh, made on first ask (a new empty mesh when there is none).
    public Mesh mesh
    {
        get
        {
            Mesh m = sharedMesh;
            if (m != null && ReferenceEquals(m.owner, this)) return m;
            Mesh copy = m == null ? new Mesh() : (Mesh)m.CloneAsset();
            if (m != null) copy.name = m.name + " Instance";
            copy.owner = this;
            return sharedMesh = copy;
        }
        set => sharedMesh = value;
    }
}

public enum MeshTopology { Triangles = 0 }

public struct BoneWeight { }

public sealed class Mesh : Object
{
    // Arrays are never changed in place, so a copy of the mesh may share them.
    Vector3[] vertexArray = new Vector3[0], normalArray = new Vector3[0];
    Vector4[] tangentArray = new Vector4[0];
    Vector2[] uvArray = new Vector2[0], uv2Array = new Vector2[0];
    Color[] colorArray = new Color[0];
    BoneWeight[] boneWeightArray = new BoneWeight[0];
    Matrix4x4[] bindposeArray = new Matrix4x4[0];
    List<int[]> subMeshes = new List<int[]> { new int[0] };   // the triangles of each
    internal MeshFilter owner; // the filter that made this instance of a shared mesh

    public Bounds bounds { get; set; }

    public int vertexCount => vertexArray.Length;

    // Refused when fewer than the triangles use.
    public Vector3[] vertices
    {
        get => (Vector3[])vertexArray.Clone();
        set
        {
            foreach (int[] s in subMeshes)
                foreach (int i in s)
                    if (i >= value.Length)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
            vertexArray = (Vector3[])value.Clone();
        }
    }

    static T[] Channel<T>(T[] value) => value == null || value.Length == 0 ? new T[0] : (T[])value.Clone();

    public Vector3[] normals { get => (Vector3[])normalArray.Clone(); set => normalArray = Channel(value); }
    public Vector4[] tangents { get => (Vector4[])tangentArray.Clone(); set => tangentArray = Channel(value); }
    public Vector2[] uv { get => (Vector2[])uvArray.Clone(); set => uvArray = Channel(value); }
    public Vector2[] uv2 { get => (Vector2[])uv2Array.Clone(); set => uv2Array = Channel(value); }
    // The second texture coordinates, the same channel as uv2.
    public Vector2[] uv1 { get => uv2; set => uv2 = value; }
    public Color[] colors { get => (Color[])colorArray.Clone(); set => colorArray = Channel(value); }
    // The colors as bytes: the same channel as colors.
    public Color32[] colors32 { get => Array.ConvertAll(colorArray, c => (Color32)c); set => colors = Array.ConvertAll(value, c => (Color)c); }
    public BoneWeight[] boneWeights { get => (BoneWeight[])boneWeightArray.Clone(); set => boneWeightArray = Channel(value); }
    public Matrix4x4[] bindposes { get => (Matrix4x4[])bindposeArray.Clone(); set => bindposeArray = Channel(value); }

    public int subMeshCount
    {
        get => subMeshes.Count;
        set
        {
            var s = new List<int[]>(subMeshes);
            while (s.Count > value) s.RemoveAt(s.Count - 1);
            while (s.Count < value) s.Add(new int[0]);
            subMeshes = s;
        }
    }

    // The triangles of all sub-meshes, one after another; setting them makes a single sub-mesh.
    public int[] triangles
    {
        get
        {
            var all = new List<int>();
            foreach (int[] s in subMeshes) all.AddRange(s);
            return all.ToArray();
        }
        set
        {
            if (!Valid(value)) return;
            subMeshes = new List<int[]> { (int[])value.Clone() };
            RecalculateBounds();
        }
    }

    bool Valid(int[] indices)
    {
        if (indices.Length % 3 != 0)
        {
            Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of 3.");
            return false;
        }
        foreach (int i in indices)
            if (i < 0 || i >= vertexArray.Length)
            {
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + vertexArray.Length);
                return false;
            }
        return true;
    }

    // Only triangles are drawn here.
    public void SetIndices(int[] indices, MeshTopology topology, int submesh)
    {
        if (!Valid(indices)) return;
        var s = new List<int[]>(subMeshes);
        s[submesh] = (int[])indices.Clone();
        subMeshes = s;
        RecalculateBounds();
    }

    public int[] GetIndices(int submesh) => (int[])subMeshes[submesh].Clone();
    public MeshTopology GetTopology(int submesh) => MeshTopology.Triangles;
    public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);
    public int[] GetTriangles(int submesh) => GetIndices(submesh);

    public void RecalculateBounds()
    {
        if (vertexArray.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
        Vector3 min = vertexArray[0], max = vertexArray[0];
        foreach (Vector3 v in vertexArray)
        {
            min = Vector3.Min(min, v);
            max = Vector3.Max(max, v);
        }
        bounds = new Bounds((min + max) * 0.5f, max - min);
    }

    protected internal override Object CloneAsset()
    {
        Mesh copy = (Mesh)base.CloneAsset();
        copy.subMeshes = new List<int[]>(subMeshes);
        copy.owner = null;
        return copy;
    }
}

public static class RenderSettings
{
    static Material sky;

    // The scene's sky: a blank material.
    public static Material skybox => sky ??= new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
}

public class LightmapData
{
    public Texture2D lightmapFar;
}

public static class LightmapSettings
{
    // No lightmaps are baked here.
    public static LightmapData[] lightmaps => new LightmapData[0];
}
