// Stands in for Unity's physics API (the engine is not available here): rigid bodies, colliders, ray and sphere casts, triggers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

public struct LayerMask
{
    int mask;
    // Unity's built-in layers, then the game's own from 8 up.
    static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Car", "Wheel", "Terrain" };

    public static implicit operator int(LayerMask m) => m.mask;
    public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
    public static int NameToLayer(string name) => name == null ? -1 : Array.IndexOf(names, name);
}

public struct RaycastHit
{
    public Vector3 point { get; internal set; }
    public Vector3 normal { get; internal set; }
    public float distance { get; internal set; }
}

public struct ContactPoint
{
    public Vector3 normal { get; internal set; }
    public Collider thisCollider { get; internal set; }
    public Collider otherCollider { get; internal set; }
}

// What OnCollisionEnter/Stay/Exit receive: here only a body striking the ground (no body-to-body contacts).
public class Collision
{
    public Vector3 relativeVelocity { get; internal set; }
    public ContactPoint[] contacts { get; internal set; }
}

public class Rigidbody : Component
{
    float m_Mass = 1f;
    Vector3 m_Velocity, m_AngularVelocity, m_CenterOfMass, m_Inertia, autoCom, autoSize;
    bool sleeping, comSet, inertiaSet;
    int autoStep = -1;
    // Added since the last step: force, impulse, velocity change, acceleration, then the same for torque.
    Vector3[] added = new Vector3[8];

    public Rigidbody() { Physics.shapeVersion++; }

    public float mass { get => m_Mass; set => m_Mass = Math.Max(value, 1e-7f); }
    public float angularDrag { get; set; } = 0.05f;
    public bool useGravity { get; set; } = true;
    public bool isKinematic { get; set; }
    public Vector3 velocity { get => m_Velocity; set { m_Velocity = value; if (value != Vector3.zero) sleeping = false; } }
    public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; if (value != Vector3.zero) sleeping = false; } }

    // Local to the body (rotation, no scale); by default the centre of its colliders' bounds.
    public Vector3 centerOfMass
    {
        get { if (comSet) return m_CenterOfMass; UpdateAuto(); return autoCom; }
        set { m_CenterOfMass = value; comSet = true; }
    }

    public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

    // Diagonal, in body space; by default a solid box of the colliders' bounds (or 2 x 2 x 4 m) of this mass.
    public Vector3 inertiaTensor
    {
        get
        {
            if (inertiaSet) return m_Inertia;
            UpdateAuto();
            Vector3 s = autoSize;
            float k = m_Mass / 12f;
            return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
        }
        set { m_Inertia = value; inertiaSet = true; }
    }

    void Add(Vector3 v, ForceMode mode, int firstSlot)
    {
        if (v == Vector3.zero) return;
        sleeping = false;
        added[firstSlot + Math.Min((int)mode, 3)] += v;
    }

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => Add(force, mode, 0);
    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => Add(torque, mode, 4);
    public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);
    public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);

    // The force at the centre of mass plus its moment about it, both of the same mode.
    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
    {
        AddForce(force, mode);
        AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
    }

    public Vector3 GetPointVelocity(Vector3 p) => m_Velocity + Vector3.Cross(m_AngularVelocity, p - worldCenterOfMass);

    public void Sleep()
    {
        sleeping = true;
        m_Velocity = m_AngularVelocity = Vector3.zero;
        Array.Clear(added);
    }

    public void WakeUp() => sleeping = false;
    public bool IsSleeping() => sleeping;

    // Centre and size of the body's own solid colliders in body space, worked out once a step.
    void UpdateAuto()
    {
        if (autoStep == Physics.stepCount) return;
        autoStep = Physics.stepCount;
        autoCom = Vector3.zero;
        autoSize = new Vector3(2f, 2f, 4f);
        Quaternion inv = Quaternion.Inverse(transform.rotation);
        Vector3 pos = transform.position, lmin = Vector3.zero, lmax = Vector3.zero, centre, half;
        bool any = false;
        foreach (Collider c in GetComponentsInChildren<Collider>())
        {
            if (c == null || c.isTrigger || c.attachedRigidbody != this || !c.GetLocalBox(out centre, out half)) continue;
            Matrix4x4 l2w = c.transform.localToWorldMatrix;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = centre + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                Vector3 l = inv * (l2w.MultiplyPoint3x4(corner) - pos);
                lmin = any ? Vector3.Min(lmin, l) : l;
                lmax = any ? Vector3.Max(lmax, l) : l;
                any = true;
            }
        }
        if (!any) return;
        autoCom = (lmin + lmax) * 0.5f;
        Vector3 size = lmax - lmin;
        if (size.x > 1e-3f && size.y > 1e-3f && size.z > 1e-3f) autoSize = size;
    }

    // One step of semi-implicit Euler about the centre of mass.
    internal void Step(float dt)
    {
        Vector3[] a = added;
        if (isKinematic || sleeping) { Array.Clear(a); return; }
        Transform t = transform;
        Quaternion rot = t.rotation;
        float invMass = 1f / m_Mass;

        Vector3 v = m_Velocity + (a[0] * invMass + a[3]) * dt + a[1] * invMass + a[2];
        if (useGravity) v += Physics.gravity * dt;

        // the torque through the inverse of the diagonal tensor, in body space
        Vector3 inertia = inertiaTensor, b = a[4] * dt + a[5];
        b = b == Vector3.zero ? Vector3.zero : Quaternion.Inverse(rot) * b;
        b = rot * new Vector3(inertia.x > 0f ? b.x / inertia.x : 0f, inertia.y > 0f ? b.y / inertia.y : 0f, inertia.z > 0f ? b.z / inertia.z : 0f);
        Vector3 w = m_AngularVelocity + b + a[7] * dt + a[6];
        w *= Math.Max(0f, 1f - angularDrag * dt);
        float wm = w.magnitude;
        if (wm > 7f) { w *= 7f / wm; wm = 7f; }   // the default maxAngularVelocity

        Vector3 com = centerOfMass, c = t.position + rot * com + v * dt;
        if (wm * dt > 0f)
        {
            Quaternion q = Quaternion.AngleAxis(wm * dt * Mathf.Rad2Deg, w / wm) * rot;
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            t.rotation = rot = n > 0f ? new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n) : rot;
        }
        t.position = c - rot * com;
        m_Velocity = v;
        m_AngularVelocity = w;
        Array.Clear(a);
    }
}

public class Collider : Component
{
    public Collider() { Physics.shapeVersion++; }

    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

    internal bool IsLive => this != null && enabled && gameObject.activeInHierarchy;

    // World-space axis-aligned box around the collider.
    internal virtual void GetWorldAabb(out Vector3 min, out Vector3 max)
    {
        Vector3 centre, half;
        if (GetLocalBox(out centre, out half)) PhysicsMath.LocalBoxToWorld(transform.localToWorldMatrix, centre, half, out min, out max);
        else min = max = transform.position;
    }

    // The shape's box in its own transform's space, when it has one.
    internal virtual bool GetLocalBox(out Vector3 centre, out Vector3 half)
    {
        centre = half = Vector3.zero;
        return false;
    }

    // First contact of a ray (radius 0) or a swept sphere along unit d within maxDist; a start inside is no hit.
    internal virtual bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces, out float dist, out Vector3 point, out Vector3 normal)
    {
        dist = 0f; point = normal = Vector3.zero;
        return false;
    }
}

public class BoxCollider : Collider
{
    Vector3 m_Center, m_Size = Vector3.one;

    public Vector3 center { get => m_Center; set { m_Center = value; Physics.shapeVersion++; } }
    public Vector3 size { get => m_Size; set { m_Size = value; Physics.shapeVersion++; } }

    internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
    {
        centre = center;
        half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
        return true;
    }

    internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces, out float dist, out Vector3 point, out Vector3 normal)
    {
        dist = 0f; point = normal = Vector3.zero;
        Matrix4x4 w2l = transform.worldToLocalMatrix;
        Vector3 s = transform.lossyScale, ln;
        Vector3 h = new Vector3(Math.Abs(size.x) * 0.5f + PhysicsMath.Div(radius, s.x),
            Math.Abs(size.y) * 0.5f + PhysicsMath.Div(radius, s.y), Math.Abs(size.z) * 0.5f + PhysicsMath.Div(radius, s.z));
        float tNear, tFar;
        if (!PhysicsMath.RayBox(w2l.MultiplyPoint3x4(o), w2l.MultiplyVector(d), center - h, center + h, out tNear, out tFar, out ln)
            || tNear < 0f || tNear > maxDist) return false;
        dist = tNear;
        normal = PhysicsMath.NormalToWorld(w2l, ln);
        point = o + d * tNear - normal * radius;
        return true;
    }
}

public class SphereCollider : Collider
{
    Vector3 m_Center;
    float m_Radius = 0.5f;

    public Vector3 center { get => m_Center; set { m_Center = value; Physics.shapeVersion++; } }
    public float radius { get => m_Radius; set { m_Radius = value; Physics.shapeVersion++; } }

    void World(out Vector3 c, out float r)
    {
        Vector3 s = transform.lossyScale;
        c = transform.TransformPoint(center);
        r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
    }

    internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
    {
        Vector3 c; float r;
        World(out c, out r);
        min = c - new Vector3(r, r, r);
        max = c + new Vector3(r, r, r);
    }

    internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
    {
        centre = center;
        half = new Vector3(Math.Abs(radius), Math.Abs(radius), Math.Abs(radius));
        return true;
    }

    internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces, out float dist, out Vector3 point, out Vector3 normal)
    {
        dist = 0f; point = normal = Vector3.zero;
        Vector3 c; float r, t;
        World(out c, out r);
        if (!PhysicsMath.RaySphere(o, d, c, r + radius, out t) || t > maxDist) return false;
        dist = t;
        normal = (o + d * t - c).normalized;
        point = c + normal * r;
        return true;
    }
}

public class CapsuleCollider : Collider
{
    Vector3 m_Center;
    float m_Radius = 0.5f, m_Height = 2f;
    int m_Direction = 1;

    public Vector3 center { get => m_Center; set { m_Center = value; Physics.shapeVersion++; } }
    public float radius { get => m_Radius; set { m_Radius = value; Physics.shapeVersion++; } }
    public float height { get => m_Height; set { m_Height = value; Physics.shapeVersion++; } }
    // The axis: 0 X, 1 Y, 2 Z.
    public int direction { get => m_Direction; set { m_Direction = value; Physics.shapeVersion++; } }

    void World(out Vector3 a, out Vector3 b, out float r)
    {
        Vector3 s = transform.lossyScale;
        Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
        float sAxis = Math.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
        float sSide = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z))
            : direction == 2 ? Math.Max(Math.Abs(s.x), Math.Abs(s.y)) : Math.Max(Math.Abs(s.x), Math.Abs(s.z));
        r = Math.Abs(radius) * sSide;
        float half = Math.Max(0f, Math.Abs(height) * sAxis * 0.5f - r);
        Vector3 c = transform.TransformPoint(center), w = transform.TransformDirection(axis);
        a = c - w * half;
        b = c + w * half;
    }

    internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
    {
        Vector3 a, b; float r;
        World(out a, out b, out r);
        min = Vector3.Min(a, b) - new Vector3(r, r, r);
        max = Vector3.Max(a, b) + new Vector3(r, r, r);
    }

    internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
    {
        float r = Math.Abs(radius), h = Math.Max(Math.Abs(height) * 0.5f, r);
        centre = center;
        half = direction == 0 ? new Vector3(h, r, r) : direction == 2 ? new Vector3(r, r, h) : new Vector3(r, h, r);
        return true;
    }

    internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces, out float dist, out Vector3 point, out Vector3 normal)
    {
        dist = 0f; point = normal = Vector3.zero;
        Vector3 a, b; float r, t;
        World(out a, out b, out r);
        if (!PhysicsMath.RayCapsule(o, d, a, b, r + radius, out t) || t > maxDist) return false;
        Vector3 p = o + d * t, axisPoint = PhysicsMath.ClosestOnSegment(p, a, b);
        dist = t;
        normal = (p - axisPoint).normalized;
        point = axisPoint + normal * r;
        return true;
    }
}

public class MeshCollider : Collider
{
    // A mesh's vertices, triangles and their bounds (local space), taken once per Mesh.
    sealed class Shape { internal Vector3[] v; internal int[] t; internal Vector3 min, max; }

    static readonly ConditionalWeakTable<Mesh, Shape> baked = new ConditionalWeakTable<Mesh, Shape>();

    Mesh m_SharedMesh;

    public Mesh sharedMesh { get => m_SharedMesh; set { m_SharedMesh = value; Physics.shapeVersion++; } }

    Shape Baked()
    {
        if (m_SharedMesh == null) return null;
        Shape s = baked.GetValue(m_SharedMesh, m =>
        {
            Shape b = new Shape { v = m.vertices, t = m.triangles };
            for (int i = 0; i < b.t.Length; i++)
            {
                Vector3 p = b.v[b.t[i]];
                b.min = i == 0 ? p : Vector3.Min(b.min, p);
                b.max = i == 0 ? p : Vector3.Max(b.max, p);
            }
            return b;
        });
        return s.t.Length == 0 ? null : s;
    }

    internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
    {
        Shape s = Baked();
        centre = s == null ? Vector3.zero : (s.min + s.max) * 0.5f;
        half = s == null ? Vector3.zero : (s.max - s.min) * 0.5f;
        return s != null;
    }

    // Every triangle, once the cast meets the mesh's bounds; a sphere sweep skips those away from its path.
    internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces, out float dist, out Vector3 point, out Vector3 normal)
    {
        dist = 0f; point = normal = Vector3.zero;
        Shape s = Baked();
        if (s == null) return false;
        Matrix4x4 w2l = transform.worldToLocalMatrix, l2w = transform.localToWorldMatrix;
        Vector3 lo = w2l.MultiplyPoint3x4(o), ld = w2l.MultiplyVector(d), sc = transform.lossyScale, unused;
        Vector3 e = new Vector3(PhysicsMath.Div(radius, sc.x), PhysicsMath.Div(radius, sc.y), PhysicsMath.Div(radius, sc.z));
        float t0, t1, best = maxDist;
        int hit = -1;
        if (!PhysicsMath.RayBox(lo, ld, s.min - e, s.max + e, out t0, out t1, out unused)) return false;
        t0 = Math.Max(t0, 0f);
        t1 = Math.Min(t1, maxDist);
        if (t0 > t1) return false;
        Vector3 qmin = Vector3.Min(lo + ld * t0, lo + ld * t1) - e, qmax = Vector3.Max(lo + ld * t0, lo + ld * t1) + e;
        for (int i = 0; i < s.t.Length; i += 3)
        {
            Vector3 a = s.v[s.t[i]], b = s.v[s.t[i + 1]], c = s.v[s.t[i + 2]], p, n;
            Vector3 mn = Vector3.Min(a, Vector3.Min(b, c)), mx = Vector3.Max(a, Vector3.Max(b, c));
            float t;
            if (radius <= 0f)
            {
                if (PhysicsMath.RayTriangle(lo, ld, a, b, c, backFaces, out t) && t <= best) { best = t; hit = i; }
            }
            else if (mn.x <= qmax.x && mx.x >= qmin.x && mn.y <= qmax.y && mx.y >= qmin.y && mn.z <= qmax.z && mx.z >= qmin.z
                && PhysicsMath.SweepSphereTriangle(o, d, radius, l2w.MultiplyPoint3x4(a), l2w.MultiplyPoint3x4(b), l2w.MultiplyPoint3x4(c), backFaces, out t, out p, out n)
                && t <= maxDist && (hit < 0 || t < best)) { hit = i; best = dist = t; point = p; normal = n; }
        }
        if (hit < 0 || radius > 0f) return hit >= 0;
        Vector3 v0 = s.v[s.t[hit]];
        dist = best;
        point = o + d * best;
        normal = PhysicsMath.NormalToWorld(w2l, Vector3.Cross(s.v[s.t[hit + 1]] - v0, s.v[s.t[hit + 2]] - v0));
        return true;
    }
}

static class PhysicsMath
{
    internal static float Div(float a, float b) => Math.Abs(b) > 1e-12f ? a / Math.Abs(b) : a;

    // A local normal to world: through the transpose of the world-to-local matrix.
    internal static Vector3 NormalToWorld(Matrix4x4 m, Vector3 n) => new Vector3(m.m00 * n.x + m.m10 * n.y + m.m20 * n.z,
        m.m01 * n.x + m.m11 * n.y + m.m21 * n.z, m.m02 * n.x + m.m12 * n.y + m.m22 * n.z).normalized;

    internal static void LocalBoxToWorld(Matrix4x4 m, Vector3 center, Vector3 half, out Vector3 min, out Vector3 max)
    {
        Vector3 c = m.MultiplyPoint3x4(center), h = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
        Vector3 e = new Vector3(Math.Abs(m.m00) * h.x + Math.Abs(m.m01) * h.y + Math.Abs(m.m02) * h.z,
            Math.Abs(m.m10) * h.x + Math.Abs(m.m11) * h.y + Math.Abs(m.m12) * h.z, Math.Abs(m.m20) * h.x + Math.Abs(m.m21) * h.y + Math.Abs(m.m22) * h.z);
        min = c - e;
        max = c + e;
    }

    // Slab test; tNear/tFar are in units of d, n is the outward normal of the entry face.
    internal static bool RayBox(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float tNear, out float tFar, out Vector3 n)
    {
        tNear = float.NegativeInfinity; tFar = float.PositiveInfinity; n = Vector3.zero;
        return Slab(o.x, d.x, mn.x, mx.x, ref tNear, ref tFar, ref n, Vector3.right) && Slab(o.y, d.y, mn.y, mx.y, ref tNear, ref tFar, ref n, Vector3.up)
            && Slab(o.z, d.z, mn.z, mx.z, ref tNear, ref tFar, ref n, Vector3.forward) && tNear <= tFar && tFar >= 0f;
    }

    static bool Slab(float o, float d, float mn, float mx, ref float tNear, ref float tFar, ref Vector3 n, Vector3 axis)
    {
        if (Math.Abs(d) < 1e-20f) return o >= mn && o <= mx;
        float t1 = (mn - o) / d, t2 = (mx - o) / d, tmp = t1;
        Vector3 face = -axis;
        if (t1 > t2) { t1 = t2; t2 = tmp; face = axis; }
        if (t1 > tNear) { tNear = t1; n = face; }
        if (t2 < tFar) tFar = t2;
        return true;
    }

    // Möller–Trumbore, t in units of d; front faces (clockwise seen from the ray) only unless backFaces.
    internal static bool RayTriangle(Vector3 o, Vector3 d, Vector3 v0, Vector3 v1, Vector3 v2, bool backFaces, out float t)
    {
        Vector3 e1 = v1 - v0, e2 = v2 - v0, p = Vector3.Cross(d, e2), s = o - v0, q = Vector3.Cross(s, e1);
        float det = Vector3.Dot(e1, p), inv = 1f / det, u = Vector3.Dot(s, p) * inv, v = Vector3.Dot(d, q) * inv;
        t = Vector3.Dot(e2, q) * inv;
        return !(backFaces ? Math.Abs(det) < 1e-12f : det < 1e-12f) && !(u < 0f || u > 1f || v < 0f || u + v > 1f) && t >= 0f;
    }

    // First t >= 0 on a unit ray into a sphere; a start inside is no hit.
    internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
    {
        Vector3 m = o - c;
        float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r, disc = b * b - cc;
        t = -b - (float)Math.Sqrt(disc);
        return !(cc <= 0f || b > 0f || disc < 0f);
    }

    // First t >= 0 on a unit ray into a capsule (segment a-b, radius r); a start inside is no hit.
    internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
    {
        t = 0f;
        if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
        Vector3 ba = b - a, oa = o - a;
        float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), k2 = baba - bard * bard;
        if (baba > 1e-12f && k2 > 1e-9f * baba)
        {
            float k1 = baba * Vector3.Dot(d, oa) - baoa * bard;
            float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
            float h = k1 * k1 - k2 * k0;
            if (h < 0f) return false;
            t = (-k1 - (float)Math.Sqrt(h)) / k2;
            float y = baoa + t * bard;
            if (y > 0f && y < baba) return t >= 0f;
        }
        float ta, tb;
        bool ha = RaySphere(o, d, a, r, out ta), hb = RaySphere(o, d, b, r, out tb);
        t = ha && hb ? Math.Min(ta, tb) : ha ? ta : tb;
        return ha || hb;
    }

    internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
    {
        Vector3 ab = b - a;
        float l = Vector3.Dot(ab, ab);
        return l < 1e-20f ? a : a + ab * Math.Max(0f, Math.Min(1f, Vector3.Dot(p - a, ab) / l));
    }

    static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 ab = b - a, ac = c - a, ap = p - a, bp = p - b, cp = p - c;
        float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap), d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
        float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp), vc = d1 * d4 - d3 * d2, vb = d5 * d2 - d1 * d6, va = d3 * d6 - d5 * d4;
        if (d1 <= 0f && d2 <= 0f) return a;
        if (d3 >= 0f && d4 <= d3) return b;
        if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
        if (d6 >= 0f && d5 <= d6) return c;
        if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
        if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
        float denom = 1f / (va + vb + vc);
        return a + ab * (vb * denom) + ac * (vc * denom);
    }

    // First contact of a sphere swept along unit d with a triangle: its face, else an edge or corner.
    internal static bool SweepSphereTriangle(Vector3 o, Vector3 d, float r, Vector3 v0, Vector3 v1, Vector3 v2, bool backFaces,
        out float t, out Vector3 point, out Vector3 normal)
    {
        t = float.MaxValue; point = normal = Vector3.zero;
        Vector3 n = Vector3.Cross(v1 - v0, v2 - v0);
        float nl = n.magnitude;
        if (nl < 1e-12f) return false;
        n /= nl;
        float dn = Vector3.Dot(d, n), dist0 = Vector3.Dot(o - v0, n), side = dist0 >= 0f ? r : -r, tf = (side - dist0) / dn;
        if ((!backFaces && dn >= 0f) || (o - ClosestOnTriangle(o, v0, v1, v2)).sqrMagnitude <= r * r) return false;
        Vector3 p = o + d * tf - n * side;
        if (Math.Abs(dn) > 1e-9f && tf >= 0f && Vector3.Dot(Vector3.Cross(v1 - v0, p - v0), n) >= 0f
            && Vector3.Dot(Vector3.Cross(v2 - v1, p - v1), n) >= 0f && Vector3.Dot(Vector3.Cross(v0 - v2, p - v2), n) >= 0f)
        {
            t = tf; point = p; normal = dist0 >= 0f ? n : -n;
        }
        EdgeContact(o, d, r, v0, v1, ref t, ref point, ref normal);
        EdgeContact(o, d, r, v1, v2, ref t, ref point, ref normal);
        EdgeContact(o, d, r, v2, v0, ref t, ref point, ref normal);
        return t < float.MaxValue;
    }

    static void EdgeContact(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, ref float t, ref Vector3 point, ref Vector3 normal)
    {
        float te;
        if (!RayCapsule(o, d, a, b, r, out te) || te >= t) return;
        Vector3 c = o + d * te, cp = ClosestOnSegment(c, a, b);
        t = te; point = cp; normal = (c - cp).normalized;
    }
}

public static class Physics
{
    public const int IgnoreRaycastLayer = 1 << 2;

    public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

    internal static int stepCount;
    internal static int shapeVersion;   // bumped when a collider or a body is made, or a collider reshaped

    struct Entry { public Collider collider; public Rigidbody body; public Vector3 min, max; }

    // The colliders with their bounds and bodies, gathered each frame and whenever a collider or a body was made or reshaped.
    static Entry[] statics = new Entry[0], dynamics = new Entry[0];
    static int builtVersion, builtFrame = -1;
    static readonly List<Entry> grounds = new List<Entry>();
    static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

    static void EnsureBuilt()
    {
        if (builtVersion == shapeVersion && builtFrame == Time.frameCount) return;
        builtVersion = shapeVersion;
        builtFrame = Time.frameCount;
        var st = new List<Entry>();
        var dyn = new List<Entry>();
        grounds.Clear();
        foreach (Collider c in Object.FindObjectsOfType<Collider>())
        {
            Entry e = new Entry { collider = c, body = c.attachedRigidbody };
            c.GetWorldAabb(out e.min, out e.max);
            (e.body != null ? dyn : st).Add(e);
            if (c is TerrainCollider || (c is MeshCollider && c.gameObject.layer == LayerMask.NameToLayer("Terrain"))) grounds.Add(e);
        }
        statics = st.ToArray();
        dynamics = dyn.ToArray();
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
    {
        RaycastHit[] hits = Cast(origin, direction, distance, 0f, layerMask, false);
        hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
        return hits.Length > 0;
    }

    public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance, int layerMask) => Cast(ray.origin, ray.direction, distance, radius, layerMask, true);

    // One hit per collider met, nearest first (all), or the nearest hit alone.
    static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float distance, float radius, int layerMask, bool all)
    {
        var hits = new List<RaycastHit>();
        float len = direction.magnitude, best = distance, t0, t1, t;
        if (!(len >= 1e-12f) || distance < 0f) return hits.ToArray();
        Vector3 d = direction / len, r = new Vector3(radius, radius, radius), p, n;
        EnsureBuilt();
        for (int k = -dynamics.Length; k < statics.Length; k++)
        {
            ref Entry e = ref (k < 0 ? ref dynamics[-k - 1] : ref statics[k]);
            Collider c = e.collider;
            if (c == null || !c.enabled || c.isTrigger || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
            if (k < 0) c.GetWorldAabb(out e.min, out e.max);   // a collider on a body is measured when used
            if (!PhysicsMath.RayBox(origin, d, e.min - r, e.max + r, out t0, out t1, out n) || t0 > best || !c.gameObject.activeInHierarchy
                || !c.Cast(origin, d, best, radius, false, out t, out p, out n) || t > best) continue;
            if (!all) { best = t; hits.Clear(); }
            hits.Add(new RaycastHit { point = p, normal = n, distance = t });
        }
        hits.Sort((a, b) => a.distance.CompareTo(b.distance));
        return hits.ToArray();
    }

    public static void Simulate(float step)
    {
        stepCount++;
        EnsureBuilt();
        var touched = touching;
        touching = new HashSet<Rigidbody>();
        foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
        {
            rb.Step(step);
            if (!rb.isKinematic && !rb.IsSleeping()) KeepAboveGround(rb, touched.Contains(rb));
        }
        foreach (Rigidbody rb in touched)
            if (rb && !touching.Contains(rb)) rb.SendMessage("OnCollisionExit", new Collision { contacts = new ContactPoint[0] }, SendMessageOptions.DontRequireReceiver);
        UpdateTriggers();
    }

    // The bodies on the ground since the last step.
    static HashSet<Rigidbody> touching = new HashSet<Rigidbody>();

    // Safety net: a body whose centre of mass sank under a terrain (height field, or mesh on the Terrain layer) is lifted onto it,
    // and it has struck the ground: OnCollisionEnter, then OnCollisionStay while it stays on it, OnCollisionExit when it leaves.
    static void KeepAboveGround(Rigidbody rb, bool touched)
    {
        Vector3 c = rb.worldCenterOfMass, p, n, v = rb.velocity;
        float lift = 0f, h;
        Collider ground = null;
        foreach (Entry e in grounds)
        {
            Collider g = e.collider;
            TerrainCollider tc = g as TerrainCollider;
            if ((e.body == null && (c.x < e.min.x || c.x > e.max.x || c.z < e.min.z || c.z > e.max.z)) || !g.IsLive || g.isTrigger) continue;
            if (tc != null ? tc.HeightAt(c, out h) && h > c.y : g.Cast(c, Vector3.up, 1000f, 0f, true, out h, out p, out n) && n.y > 0f)
            {
                if ((tc != null ? h - c.y : h) > lift) ground = g;
                lift = Math.Max(lift, tc != null ? h - c.y : h);
            }
        }
        if (lift <= 0f) return;
        rb.transform.position += new Vector3(0f, lift, 0f);
        if (v.y < 0f) rb.velocity = new Vector3(v.x, 0f, v.z);
        touching.Add(rb);
        ContactPoint contact = new ContactPoint { normal = Vector3.up, thisCollider = rb.GetComponent<Collider>(), otherCollider = ground };
        rb.SendMessage(touched ? "OnCollisionStay" : "OnCollisionEnter", new Collision { relativeVelocity = -v, contacts = new[] { contact } }, SendMessageOptions.DontRequireReceiver);
    }

    // OnTriggerEnter / OnTriggerExit between a body's colliders and trigger colliders elsewhere whose bounds meet.
    static void UpdateTriggers()
    {
        List<Entry> moving = new List<Entry>(), triggers = new List<Entry>();
        foreach (Entry d in dynamics)
        {
            Entry e = d;
            if (!e.collider.IsLive) continue;
            e.collider.GetWorldAabb(out e.min, out e.max);
            moving.Add(e);
            if (e.collider.isTrigger) triggers.Add(e);
        }
        foreach (Entry s in statics)
        {
            Entry e = s;
            if (!e.collider.isTrigger || !e.collider.IsLive) continue;
            e.collider.GetWorldAabb(out e.min, out e.max);
            triggers.Add(e);
        }
        var current = new HashSet<(Collider, Collider)>();
        var entered = new List<(Collider, Collider)>();
        foreach (Entry a in moving)
            foreach (Entry b in triggers)
            {
                var pair = (a.collider, b.collider);
                if (ReferenceEquals(a.collider, b.collider) || a.body == b.body || current.Contains((b.collider, a.collider))
                    || a.min.x > b.max.x || a.max.x < b.min.x || a.min.y > b.max.y || a.max.y < b.min.y || a.min.z > b.max.z || a.max.z < b.min.z) continue;
                current.Add(pair);
                if (!triggerPairs.Contains(pair) && !triggerPairs.Contains((b.collider, a.collider))) entered.Add(pair);
            }
        var exited = new List<(Collider, Collider)>();
        foreach (var pair in triggerPairs)
            if (!current.Contains(pair) && !current.Contains((pair.Item2, pair.Item1))) exited.Add(pair);
        triggerPairs = current;
        foreach (var pair in entered) SendPair(pair.Item1, pair.Item2, "OnTriggerEnter");
        foreach (var pair in exited) SendPair(pair.Item1, pair.Item2, "OnTriggerExit");
    }

    static void SendPair(Collider a, Collider b, string message)
    {
        if (!a.IsLive || !b.IsLive) return;
        Send(a, b, message);
        if (a.IsLive && b.IsLive) Send(b, a, message);
    }

    // To the collider's object, and to its body's object when that is another one.
    static void Send(Collider target, Collider other, string message)
    {
        try
        {
            target.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = target.attachedRigidbody;
            if (rb != null && rb.gameObject != target.gameObject) rb.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
}
