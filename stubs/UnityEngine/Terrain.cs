// Stands in for Unity's terrain API (the engine is not available here): height field data, trees, the Terrain component and its collider.
using System;

namespace UnityEngine
{
    public struct TreeInstance
    {
        public Vector3 position;       // normalized 0..1 over the terrain
        public float widthScale;
        public float heightScale;
        public int prototypeIndex;
    }

    public sealed class TreePrototype
    {
        public GameObject prefab { get; set; }
    }

    public sealed class SplatPrototype
    {
        public Texture2D texture { get; set; }
        public Vector2 tileSize { get; set; } = new Vector2(15f, 15f);
        public Vector2 tileOffset { get; set; }
    }

    public sealed class TerrainData : Object
    {
        private int m_Resolution = 33;
        private float[,] m_Heights = new float[33, 33];   // [z, x], normalized 0..1
        private TreeInstance[] m_TreeInstances = new TreeInstance[0];
        private TreePrototype[] m_TreePrototypes = new TreePrototype[0];
        private SplatPrototype[] m_SplatPrototypes = new SplatPrototype[0];

        public TerrainData() { }

        // Samples per side, a power of two plus one in 33..4097; setting it clears the heights.
        public int heightmapResolution
        {
            get { return m_Resolution; }
            set
            {
                int n = Math.Max(32, Math.Min(4096, value - 1)), pow = 32;
                while (pow * 2 <= n) pow *= 2;
                int res = (n - pow < pow * 2 - n ? pow : pow * 2) + 1;
                if (res > 4097) res = 4097;
                if (res == m_Resolution) return;
                m_Resolution = res;
                m_Heights = new float[res, res];
            }
        }

        public int heightmapWidth { get { return m_Resolution; } }
        public int heightmapHeight { get { return m_Resolution; } }

        // x width, y highest height, z length.
        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public Vector3 heightmapScale
        {
            get { Vector3 s = size; return new Vector3(s.x / (m_Resolution - 1), s.y, s.z / (m_Resolution - 1)); }
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > m_Resolution || yBase + height > m_Resolution)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            float[,] result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = m_Heights[yBase + y, xBase + x];
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            if (heights == null) throw new ArgumentNullException("heights");
            int height = heights.GetLength(0), width = heights.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + width > m_Resolution || yBase + height > m_Resolution)
                throw new ArgumentException("X or Y base out of bounds. Setting up to " + (xBase + width) + "x" + (yBase + height)
                    + " while map size is " + m_Resolution + "x" + m_Resolution);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    m_Heights[yBase + y, xBase + x] = Math.Max(0f, Math.Min(1f, heights[y, x]));
        }

        // World units at a sample.
        public float GetHeight(int x, int y)
        {
            x = Math.Max(0, Math.Min(m_Resolution - 1, x));
            y = Math.Max(0, Math.Min(m_Resolution - 1, y));
            return m_Heights[y, x] * size.y;
        }

        // Bilinear height in world units at normalized (0..1) coordinates.
        public float GetInterpolatedHeight(float x, float y)
        {
            return Sample(x * (m_Resolution - 1), y * (m_Resolution - 1)) * size.y;
        }

        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            Vector3 s = size;
            float gx = x * (m_Resolution - 1), gz = y * (m_Resolution - 1);
            float dx = s.x / (m_Resolution - 1), dz = s.z / (m_Resolution - 1);
            float hl = Sample(gx - 1f, gz) * s.y, hr = Sample(gx + 1f, gz) * s.y;
            float hd = Sample(gx, gz - 1f) * s.y, hu = Sample(gx, gz + 1f) * s.y;
            return new Vector3((hl - hr) / (2f * dx), 1f, (hd - hu) / (2f * dz)).normalized;
        }

        // Normalized height at fractional sample coordinates, clamped to the map.
        private float Sample(float gx, float gz)
        {
            int last = m_Resolution - 1;
            gx = Math.Max(0f, Math.Min(last, gx));
            gz = Math.Max(0f, Math.Min(last, gz));
            int x0 = Math.Min((int)gx, last - 1), z0 = Math.Min((int)gz, last - 1);
            float fx = gx - x0, fz = gz - z0;
            float h00 = m_Heights[z0, x0], h10 = m_Heights[z0, x0 + 1];
            float h01 = m_Heights[z0 + 1, x0], h11 = m_Heights[z0 + 1, x0 + 1];
            return (h00 * (1f - fx) + h10 * fx) * (1f - fz) + (h01 * (1f - fx) + h11 * fx) * fz;
        }

        // World-unit height at a point local to the terrain (metres from its corner).
        internal float HeightAtLocal(float lx, float lz)
        {
            Vector3 s = size;
            return Sample(lx / s.x * (m_Resolution - 1), lz / s.z * (m_Resolution - 1)) * s.y;
        }

        public TreeInstance[] treeInstances
        {
            get { return (TreeInstance[])m_TreeInstances.Clone(); }
            set { m_TreeInstances = value != null ? (TreeInstance[])value.Clone() : new TreeInstance[0]; }
        }

        public int treeInstanceCount { get { return m_TreeInstances.Length; } }

        public TreePrototype[] treePrototypes
        {
            get { return (TreePrototype[])m_TreePrototypes.Clone(); }
            set { m_TreePrototypes = value != null ? (TreePrototype[])value.Clone() : new TreePrototype[0]; }
        }

        public SplatPrototype[] splatPrototypes
        {
            get { return (SplatPrototype[])m_SplatPrototypes.Clone(); }
            set { m_SplatPrototypes = value != null ? (SplatPrototype[])value.Clone() : new SplatPrototype[0]; }
        }

        // Instantiate(terrainData) gets its own heights and trees.
        protected internal override Object CloneAsset()
        {
            TerrainData copy = (TerrainData)base.CloneAsset();
            copy.m_Heights = (float[,])m_Heights.Clone();
            copy.m_TreeInstances = (TreeInstance[])m_TreeInstances.Clone();
            copy.m_TreePrototypes = (TreePrototype[])m_TreePrototypes.Clone();
            copy.m_SplatPrototypes = (SplatPrototype[])m_SplatPrototypes.Clone();
            return copy;
        }
    }

    public sealed class Terrain : Behaviour
    {
        private Terrain m_Left, m_Top, m_Right, m_Bottom;

        public Terrain() { }

        public TerrainData terrainData { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public bool castShadows { get; set; } = true;
        public float heightmapPixelError { get; set; } = 5f;
        public float basemapDistance { get; set; } = 1000f;

        // The first enabled Terrain on an active object.
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in FindObjectsOfType<Terrain>())
                    if (t != null && t.enabled) return t;
                return null;
            }
        }

        // Height in world units above the terrain's own position.
        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            Vector3 p = transform.position;
            return terrainData.HeightAtLocal(worldPosition.x - p.x, worldPosition.z - p.z);
        }

        public Vector3 GetPosition() { return transform.position; }

        public void Flush() { }

        public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom)
        {
            m_Left = left; m_Top = top; m_Right = right; m_Bottom = bottom;
        }
    }

    // A height field collider: the terrain's own position (no rotation or scale) and its TerrainData.
    public class TerrainCollider : Collider
    {
        private TerrainData m_TerrainData;

        public TerrainCollider() { }

        public TerrainData terrainData
        {
            get
            {
                if (m_TerrainData != null) return m_TerrainData;
                Terrain t = GetComponent<Terrain>();
                return t != null ? t.terrainData : null;
            }
            set { m_TerrainData = value; Physics.shapeVersion++; }
        }

        internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            Vector3 p = transform.position;
            TerrainData td = terrainData;
            min = p;
            max = td != null ? p + td.size : p;
        }

        // World height of the surface under a point, when the point is over the terrain.
        internal bool HeightAt(Vector3 world, out float height)
        {
            height = 0f;
            TerrainData td = terrainData;
            if (td == null) return false;
            Vector3 p = transform.position, s = td.size;
            float lx = world.x - p.x, lz = world.z - p.z;
            if (lx < 0f || lz < 0f || lx > s.x || lz > s.z) return false;
            height = p.y + td.HeightAtLocal(lx, lz);
            return true;
        }

        // Marches along the ray over the height field (about half a cell a step) and bisects the first crossing from above.
        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces,
            out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0f; point = normal = Vector3.zero;
            TerrainData td = terrainData;
            if (td == null) return false;
            Vector3 p = transform.position, s = td.size;
            float t0, t1; Vector3 unused;
            if (!PhysicsMath.RayBox(o, d, new Vector3(p.x, p.y - 1f, p.z), new Vector3(p.x + s.x, p.y + s.y + radius + 1f, p.z + s.z),
                out t0, out t1, out unused)) return false;
            t0 = Math.Max(t0, 0f);
            t1 = Math.Min(t1, maxDist);
            if (t0 > t1) return false;

            Vector3 scale = td.heightmapScale;
            float horiz = (float)Math.Sqrt(d.x * d.x + d.z * d.z);
            float cell = Math.Max(1e-3f, Math.Min(scale.x, scale.z) * 0.5f);
            float dt = horiz > 1e-6f ? Math.Min(cell / horiz, t1 - t0) : t1 - t0;
            if (dt <= 0f) dt = 1e-3f;

            float tPrev = t0;
            float fPrev = Above(td, p, o + d * t0, radius);
            bool done = false;
            while (!done)
            {
                float t = tPrev + dt;
                if (t >= t1) { t = t1; done = true; }
                float f = Above(td, p, o + d * t, radius);
                if (fPrev > 0f && f <= 0f)
                {
                    float lo = tPrev, hi = t;
                    for (int i = 0; i < 24; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Above(td, p, o + d * mid, radius) > 0f) lo = mid; else hi = mid;
                    }
                    Vector3 c = o + d * hi;
                    float nx = (c.x - p.x) / s.x, nz = (c.z - p.z) / s.z;
                    dist = hi;
                    normal = td.GetInterpolatedNormal(nx, nz);
                    point = radius > 0f ? new Vector3(c.x, p.y + td.HeightAtLocal(c.x - p.x, c.z - p.z), c.z) : c;
                    return true;
                }
                tPrev = t;
                fPrev = f;
            }
            return false;
        }

        private static float Above(TerrainData td, Vector3 origin, Vector3 c, float radius)
        {
            return c.y - origin.y - td.HeightAtLocal(c.x - origin.x, c.z - origin.z) - radius;
        }
    }
}
