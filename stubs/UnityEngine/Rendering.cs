// Stand-in for Unity's rendering API (the engine is not available here): cameras, shaders, materials,
// textures, renderers and meshes keep what the game sets on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        /// <summary>The first enabled camera of an active object tagged "MainCamera".</summary>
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
        static readonly List<string> idNames = new List<string>();
        static readonly HashSet<string> keywords = new HashSet<string>();

        // Properties that shaders of the built-in families have, by a fragment of the shader's name.
        static readonly string[][] familyProperties =
        {
            new[] { "Skybox", "_Tex", "_Tint", "_Exposure", "_Rotation" },
            new[] { "Terrain", "_Control", "_Splat0", "_Splat1", "_Splat2", "_Splat3", "_MainTex", "_Color" },
            new[] { "Diffuse", "_MainTex", "_Color" },
            new[] { "Unlit", "_MainTex" },
            new[] { "Sprites", "_MainTex", "_Color" },
            new[] { "UI/", "_MainTex", "_Color" },
            new[] { "Particles", "_MainTex", "_TintColor" },
            new[] { "Cutout", "_Cutoff" },
            new[] { "Specular", "_SpecColor", "_Shininess" },
            new[] { "Bumped", "_BumpMap" },
            new[] { "Reflective", "_Cube", "_ReflectColor" },
            new[] { "Car", "_CarCube" },
        };

        /// <summary>The shader of that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            Shader s;
            if (name == null) return null;
            if (!found.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                found[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id))
            {
                idNames.Add(name);
                id = idNames.Count;
                ids[name] = id;
            }
            return id;
        }

        internal static string IDToProperty(int id) { return id >= 1 && id <= idNames.Count ? idNames[id - 1] : null; }

        public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        /// <summary>Whether the shader's name says it has that property.</summary>
        internal bool Implies(string property)
        {
            if (property == null) return false;
            foreach (string[] family in familyProperties)
                if (name.Contains(family[0]) && Array.IndexOf(family, property, 1) >= 1) return true;
            return false;
        }
    }

    public class Material : Object
    {
        Dictionary<int, object> values = new Dictionary<int, object>();
        internal Renderer owner; // the renderer that made this instance of a shared material

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            name = source.name;
            shader = source.shader;
            values = new Dictionary<int, object>(source.values);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public bool HasProperty(string propertyName)
        {
            return values.ContainsKey(Shader.PropertyToID(propertyName)) || (shader != null && shader.Implies(propertyName));
        }

        public bool HasProperty(int nameID)
        {
            return values.ContainsKey(nameID) || (shader != null && shader.Implies(Shader.IDToProperty(nameID)));
        }

        T Get<T>(int id, T otherwise)
        {
            object v;
            return values.TryGetValue(id, out v) && v is T ? (T)v : otherwise;
        }

        public void SetTexture(string propertyName, Texture texture) { SetTexture(Shader.PropertyToID(propertyName), texture); }
        public void SetTexture(int nameID, Texture texture) { values[nameID] = texture; }
        public Texture GetTexture(string propertyName) { return GetTexture(Shader.PropertyToID(propertyName)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }

        public void SetFloat(string propertyName, float value) { SetFloat(Shader.PropertyToID(propertyName), value); }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }

        // Colors and vectors are both four floats to a shader.
        public void SetColor(string propertyName, Color color) { SetVector(Shader.PropertyToID(propertyName), color); }
        public void SetColor(int nameID, Color color) { SetVector(nameID, color); }
        public Color GetColor(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }
        public Color GetColor(int nameID) { return GetVector(nameID); }

        public void SetVector(string propertyName, Vector4 vector) { SetVector(Shader.PropertyToID(propertyName), vector); }
        public void SetVector(int nameID, Vector4 vector) { values[nameID] = vector; }
        public Vector4 GetVector(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }

        // A texture's scale and offset are kept together, as (scale.x, scale.y, offset.x, offset.y).
        Vector4 ScaleOffset(string propertyName) { return Get(Shader.PropertyToID(propertyName + "_ST"), new Vector4(1f, 1f, 0f, 0f)); }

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

        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public int lightmapIndex { get; set; } = -1;

        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set
            {
                Material[] s = slots.Length > 0 ? (Material[])slots.Clone() : new Material[1];
                s[0] = value;
                slots = s;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])slots.Clone(); }
            set { slots = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>This renderer's own copy of its first material, made on first ask.</summary>
        public Material material
        {
            get { return slots.Length > 0 ? Instance(0) : null; }
            set { sharedMaterial = value; }
        }

        /// <summary>This renderer's own copies of its materials, made on first ask.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < slots.Length; i++) Instance(i);
                return (Material[])slots.Clone();
            }
            set { sharedMaterials = value; }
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

        /// <summary>The world-space box around the mesh of the object's MeshFilter, or a unit box scaled as the object.</summary>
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
                Bounds local = mesh.bounds;
                Vector3 min = local.min, max = local.max;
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
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>This filter's own copy of its mesh, made on first ask (a new empty mesh when there is none).</summary>
        public Mesh mesh
        {
            get
            {
                Mesh m = sharedMesh;
                if (m != null && ReferenceEquals(m.owner, this)) return m;
                Mesh copy = m == null ? new Mesh() : (Mesh)m.CloneAsset();
                if (m != null) copy.name = m.name + " Instance";
                copy.owner = this;
                sharedMesh = copy;
                return copy;
            }
            set { sharedMesh = value; }
        }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public sealed class Mesh : Object
    {
        sealed class SubMesh
        {
            public readonly int[] indices;
            public readonly MeshTopology topology;
            public SubMesh(int[] indices, MeshTopology topology) { this.indices = indices; this.topology = topology; }
        }

        // Arrays are never changed in place, so a copy of the mesh may share them.
        Vector3[] vertexArray = new Vector3[0];
        Vector3[] normalArray = new Vector3[0];
        Vector4[] tangentArray = new Vector4[0];
        Vector2[] uvArray = new Vector2[0];
        Vector2[] uv2Array = new Vector2[0];
        Color[] colorArray = new Color[0];
        BoneWeight[] boneWeightArray = new BoneWeight[0];
        Matrix4x4[] bindposeArray = new Matrix4x4[0];
        List<SubMesh> subMeshes = new List<SubMesh> { new SubMesh(new int[0], MeshTopology.Triangles) };
        internal MeshFilter owner; // the filter that made this instance of a shared mesh

        public Bounds bounds { get; set; }

        public int vertexCount { get { return vertexArray.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set
            {
                value = value ?? new Vector3[0];
                if (value.Length <= MaxIndex())
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                int n = value.Length;
                vertexArray = (Vector3[])value.Clone();
                if (normalArray.Length > 0) Array.Resize(ref normalArray, n);
                if (tangentArray.Length > 0) Array.Resize(ref tangentArray, n);
                if (uvArray.Length > 0) Array.Resize(ref uvArray, n);
                if (uv2Array.Length > 0) Array.Resize(ref uv2Array, n);
                if (colorArray.Length > 0) Array.Resize(ref colorArray, n);
                if (boneWeightArray.Length > 0) Array.Resize(ref boneWeightArray, n);
            }
        }

        /// <summary>A copy of a per-vertex channel to keep: null or empty clears it; any other length than the vertex count is refused.</summary>
        T[] Channel<T>(T[] value, T[] current, string member)
        {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != vertexArray.Length)
            {
                Debug.LogError("Mesh." + member + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return current;
            }
            return (T[])value.Clone();
        }

        public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { normalArray = Channel(value, normalArray, "normals"); } }
        public Vector4[] tangents { get { return (Vector4[])tangentArray.Clone(); } set { tangentArray = Channel(value, tangentArray, "tangents"); } }
        public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { uvArray = Channel(value, uvArray, "uv"); } }
        public Vector2[] uv2 { get { return (Vector2[])uv2Array.Clone(); } set { uv2Array = Channel(value, uv2Array, "uv2"); } }
        /// <summary>The second texture coordinates, the same channel as uv2.</summary>
        public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
        public Color[] colors { get { return (Color[])colorArray.Clone(); } set { colorArray = Channel(value, colorArray, "colors"); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])boneWeightArray.Clone(); } set { boneWeightArray = Channel(value, boneWeightArray, "boneWeights"); } }

        /// <summary>The colors as bytes: the same channel as colors.</summary>
        public Color32[] colors32
        {
            get { return Array.ConvertAll(colorArray, c => (Color32)c); }
            set { colors = value == null ? null : Array.ConvertAll(value, c => (Color)c); }
        }

        public Matrix4x4[] bindposes
        {
            get { return (Matrix4x4[])bindposeArray.Clone(); }
            set { bindposeArray = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone(); }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative."); return; }
                var s = new List<SubMesh>(subMeshes);
                while (s.Count > value) s.RemoveAt(s.Count - 1);
                while (s.Count < value) s.Add(new SubMesh(new int[0], MeshTopology.Triangles));
                subMeshes = s;
            }
        }

        /// <summary>The triangles of all sub-meshes, one after another; setting them makes a single sub-mesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < subMeshes.Count; i++)
                    if (subMeshes[i].topology == MeshTopology.Triangles || subMeshes[i].topology == MeshTopology.Quads)
                        all.AddRange(GetTriangles(i));
                return all.ToArray();
            }
            set
            {
                value = value ?? new int[0];
                if (!Valid(value, MeshTopology.Triangles)) return;
                subMeshes = new List<SubMesh> { new SubMesh((int[])value.Clone(), MeshTopology.Triangles) };
                RecalculateBounds();
            }
        }

        int MaxIndex()
        {
            int max = -1;
            foreach (SubMesh s in subMeshes)
                foreach (int i in s.indices)
                    if (i > max) max = i;
            return max;
        }

        bool Valid(int[] indices, MeshTopology topology)
        {
            int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % per != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of " + per + ".");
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

        void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= subMeshes.Count)
                throw new IndexOutOfRangeException("Specified sub mesh is out of range. Must be greater or equal to 0 and less than subMeshCount.");
        }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            indices = indices ?? new int[0];
            CheckSubMesh(submesh);
            if (!Valid(indices, topology)) return;
            var s = new List<SubMesh>(subMeshes);
            s[submesh] = new SubMesh((int[])indices.Clone(), topology);
            subMeshes = s;
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetIndices(int submesh)
        {
            CheckSubMesh(submesh);
            return (int[])subMeshes[submesh].indices.Clone();
        }

        public MeshTopology GetTopology(int submesh)
        {
            CheckSubMesh(submesh);
            return subMeshes[submesh].topology;
        }

        public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh, true); }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds); }

        /// <summary>A sub-mesh's triangles (quads split in two); nothing for lines or points.</summary>
        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            SubMesh s = subMeshes[submesh];
            if (s.topology == MeshTopology.Triangles) return (int[])s.indices.Clone();
            if (s.topology != MeshTopology.Quads)
            {
                Debug.LogError("Failed getting triangles. Submesh topology is lines or points.");
                return new int[0];
            }
            int[] t = new int[s.indices.Length / 4 * 6];
            for (int q = 0, k = 0; q + 3 < s.indices.Length; q += 4)
            {
                t[k++] = s.indices[q]; t[k++] = s.indices[q + 1]; t[k++] = s.indices[q + 2];
                t[k++] = s.indices[q]; t[k++] = s.indices[q + 2]; t[k++] = s.indices[q + 3];
            }
            return t;
        }

        /// <summary>Each vertex's normal: the sum of the (area-weighted) normals of its triangles, normalized.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[vertexArray.Length];
            for (int sub = 0; sub < subMeshes.Count; sub++)
            {
                if (subMeshes[sub].topology != MeshTopology.Triangles && subMeshes[sub].topology != MeshTopology.Quads) continue;
                int[] t = GetTriangles(sub);
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = vertexArray[t[i]];
                    Vector3 face = Vector3.Cross(vertexArray[t[i + 1]] - a, vertexArray[t[i + 2]] - a);
                    n[t[i]] += face;
                    n[t[i + 1]] += face;
                    n[t[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normalArray = n;
        }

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
            copy.subMeshes = new List<SubMesh>(subMeshes);
            copy.owner = null;
            return copy;
        }
    }

    public static class RenderSettings
    {
        static Material skyboxMaterial;
        static bool skyboxSet;

        /// <summary>The scene's sky: a blank material unless the game sets one.</summary>
        public static Material skybox
        {
            get
            {
                if (!skyboxSet)
                {
                    skyboxMaterial = new Material(Shader.Find("Skybox/Procedural"));
                    skyboxMaterial.name = "Default-Skybox";
                    skyboxSet = true;
                }
                return skyboxMaterial;
            }
            set { skyboxMaterial = value; skyboxSet = true; }
        }
    }

    public class LightmapData
    {
        public Texture2D lightmapFar;
        public Texture2D lightmapNear;
    }

    public static class LightmapSettings
    {
        static LightmapData[] maps = new LightmapData[0];

        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])maps.Clone(); }
            set { maps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
        }
    }
}
