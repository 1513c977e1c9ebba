// Stands in for Unity's terrain API (the engine is not available here): height field data, trees, the Terrain component and its collider.
using System;

namespace UnityEngine;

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
    int res = 33;
    float[,] heights = new float[33, 33];   // [z, x], normalized 0..1
    TreeInstance[] trees = new TreeInstance[0];
    TreePrototype[] treeKinds = new TreePrototype[0];

    // Samples per side, a power of two plus one in 33..4097; setting it clears the heights.
    public int heightmapResolution
    {
        get => res;
        set
        {
            int n = Math.Max(32, Math.Min(4096, value - 1)), pow = 32;
            while (pow * 2 <= n) pow *= 2;
            int r = Math.Min(4097, (n - pow < pow * 2 - n ? pow : pow * 2) + 1);
            if (r != res) heights = new float[res = r, r];
        }
    }

    public int heightmapWidth => res;
    public int heightmapHeight => res;

    // x width, y highest height, z length.
    public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

    public Vector3 heightmapScale => new Vector3(size.x / (res - 1), size.y, size.z / (res - 1));

    public float[,] GetHeights(int xBase, int yBase, int width, int height)
    {
        float[,] result = new float[height, width];
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                result[y, x] = heights[yBase + y, xBase + x];
        return result;
    }

    public void SetHeights(int xBase, int yBase, float[,] values)
    {
        for (int y = 0; y < values.GetLength(0); y++)
            for (int x = 0; x < values.GetLength(1); x++)
                heights[yBase + y, xBase + x] = Math.Max(0f, Math.Min(1f, values[y, x]));
    }

    // Bilinear height in world units at normalized (0..1) coordinates.
    public float GetInterpolatedHeight(float x, float y) => Sample(x * (res - 1), y * (res - 1)) * size.y;

    public Vector3 GetInterpolatedNormal(float x, float y)
    {
        Vector3 s = size;
        float gx = x * (res - 1), gz = y * (res - 1), dx = s.x / (res - 1), dz = s.z / (res - 1);
        float hl = Sample(gx - 1f, gz) * s.y, hr = Sample(gx + 1f, gz) * s.y;
        float hd = Sample(gx, gz - 1f) * s.y, hu = Sample(gx, gz + 1f) * s.y;
        return new Vector3((hl - hr) / (2f * dx), 1f, (hd - hu) / (2f * dz)).normalized;
    }

    // Normalized height at fractional sample coordinates, clamped to the map.
    float Sample(float gx, float gz)
    {
        int last = res - 1;
        gx = Math.Max(0f, Math.Min(last, gx));
        gz = Math.Max(0f, Math.Min(last, gz));
        int x0 = Math.Min((int)gx, last - 1), z0 = Math.Min((int)gz, last - 1);
        float fx = gx - x0, fz = gz - z0;
        return (heights[z0, x0] * (1f - fx) + heights[z0, x0 + 1] * fx) * (1f - fz) + (heights[z0 + 1, x0] * (1f - fx) + heights[z0 + 1, x0 + 1] * fx) * fz;
    }

    // World-unit height at a point local to the terrain (metres from its corner).
    internal float HeightAtLocal(float lx, float lz) => Sample(lx / size.x * (res - 1), lz / size.z * (res - 1)) * size.y;

    public TreeInstance[] treeInstances
    {
        get => (TreeInstance[])trees.Clone();
        set => trees = value != null ? (TreeInstance[])value.Clone() : new TreeInstance[0];
    }

    public TreePrototype[] treePrototypes
    {
        get => (TreePrototype[])treeKinds.Clone();
        set => treeKinds = value != null ? (TreePrototype[])value.Clone() : new TreePrototype[0];
    }

    // No textures are painted here.
    public SplatPrototype[] splatPrototypes => new SplatPrototype[0];

    // Instantiate(terrainData) gets its own heights and trees.
    protected internal override Object CloneAsset()
    {
        TerrainData copy = (TerrainData)base.CloneAsset();
        copy.heights = (float[,])heights.Clone();
        copy.trees = (TreeInstance[])trees.Clone();
        copy.treeKinds = (TreePrototype[])treeKinds.Clone();
        return copy;
    }
}

public sealed class Terrain : Behaviour
{
    public TerrainData terrainData { get; set; }
    public int lightmapIndex { get; set; } = -1;
    public bool castShadows { get; set; } = true;
    public float heightmapPixelError { get; set; } = 5f;
    public float basemapDistance { get; set; } = 1000f;

    // Nothing here reads the neighbours.
    public void SetNeighbors(Terrain left, Terrain top, Terrain right, Terrain bottom) { }
}

// A height field collider: the terrain's own position (no rotation or scale) and its TerrainData.
public class TerrainCollider : Collider
{
    TerrainData data;

    public TerrainData terrainData
    {
        get => data != null ? data : GetComponent<Terrain>()?.terrainData;
        set { data = value; Physics.shapeVersion++; }
    }

    internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
    {
        TerrainData td = terrainData;
        min = transform.position;
        max = td != null ? min + td.size : min;
    }

    // World height of the surface under a point, when the point is over the terrain.
    internal bool HeightAt(Vector3 world, out float height)
    {
        TerrainData td = terrainData;
        Vector3 p = transform.position;
        float lx = world.x - p.x, lz = world.z - p.z;
        height = 0f;
        if (td == null || lx < 0f || lz < 0f || lx > td.size.x || lz > td.size.z) return false;
        height = p.y + td.HeightAtLocal(lx, lz);
        return true;
    }

    // Marches along the ray over the height field (about half a cell a step) and bisects the first crossing from above.
    internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces, out float dist, out Vector3 point, out Vector3 normal)
    {
        dist = 0f; point = normal = Vector3.zero;
        TerrainData td = terrainData;
        Vector3 p = transform.position, unused;
        float t0, t1;
        if (td == null || !PhysicsMath.RayBox(o, d, new Vector3(p.x, p.y - 1f, p.z),
            new Vector3(p.x + td.size.x, p.y + td.size.y + radius + 1f, p.z + td.size.z), out t0, out t1, out unused)) return false;
        t0 = Math.Max(t0, 0f);
        t1 = Math.Min(t1, maxDist);
        if (t0 > t1) return false;

        Vector3 s = td.size, scale = td.heightmapScale;
        float horiz = (float)Math.Sqrt(d.x * d.x + d.z * d.z), cell = Math.Max(1e-3f, Math.Min(scale.x, scale.z) * 0.5f);
        float dt = horiz > 1e-6f ? Math.Min(cell / horiz, t1 - t0) : t1 - t0;
        if (dt <= 0f) dt = 1e-3f;
        float tPrev = t0, fPrev = Above(td, p, o + d * t0, radius);
        for (bool done = false; !done; )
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
                dist = hi;
                normal = td.GetInterpolatedNormal((c.x - p.x) / s.x, (c.z - p.z) / s.z);
                point = radius > 0f ? new Vector3(c.x, p.y + td.HeightAtLocal(c.x - p.x, c.z - p.z), c.z) : c;
                return true;
            }
            tPrev = t;
            fPrev = f;
        }
        return false;
    }

    static float Above(TerrainData td, Vector3 origin, Vector3 c, float radius) => c.y - origin.y - td.HeightAtLocal(c.x - origin.x, c.z - origin.z) - radius;
}
