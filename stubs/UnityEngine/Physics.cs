// Stands in for Unity's physics API (the engine is not available here): rigid bodies, colliders, ray and sphere casts, triggers.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct LayerMask
    {
        private int m_Mask;

        // Unity's built-in layers, then the game's own from 8 up.
        private static readonly string[] layerNames = {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Car", "Wheel", "Terrain"
        };

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < layerNames.Length; i++)
                if (layerNames[i] != null && layerNames[i] == layerName)
                    return i;
            return -1;
        }
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
    }

    // What OnCollisionEnter/Stay/Exit receive (this stand-in has no body-to-body contacts, so none are sent).
    public class Collision
    {
        public Vector3 relativeVelocity { get; internal set; }
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public class Rigidbody : Component
    {
        private float m_Mass = 1f;
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private bool m_Sleeping;
        private bool m_ComSet;
        private Vector3 m_CenterOfMass;
        private bool m_InertiaSet;
        private Vector3 m_Inertia;
        private int m_AutoStep = -1;
        private Vector3 m_AutoCom;
        private Vector3 m_AutoSize;

        // What was added since the last step, by kind.
        private Vector3 accForce, accAccel, accImpulse, accDeltaV;
        private Vector3 accTorque, accAngAccel, accAngImpulse, accDeltaW;

        public Rigidbody() { Physics.shapeVersion++; }

        public float mass { get { return m_Mass; } set { m_Mass = Math.Max(value, 1e-7f); } }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; if (value != Vector3.zero) m_Sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; if (value != Vector3.zero) m_Sleeping = false; }
        }

        // Local to the body (rotation, no scale); by default the centre of its colliders' bounds.
        public Vector3 centerOfMass
        {
            get { if (m_ComSet) return m_CenterOfMass; UpdateAuto(); return m_AutoCom; }
            set { m_CenterOfMass = value; m_ComSet = true; }
        }

        public Vector3 worldCenterOfMass
        {
            get { Transform t = transform; return t.position + t.rotation * centerOfMass; }
        }

        // Diagonal, in body space; by default a solid box of the colliders' bounds (or 2 x 2 x 4 m) of this mass.
        public Vector3 inertiaTensor
        {
            get
            {
                if (m_InertiaSet) return m_Inertia;
                UpdateAuto();
                Vector3 s = m_AutoSize;
                float k = m_Mass / 12f;
                return new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y));
            }
            set { m_Inertia = value; m_InertiaSet = true; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (force == Vector3.zero) return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: accForce += force; break;
                case ForceMode.Acceleration: accAccel += force; break;
                case ForceMode.Impulse: accImpulse += force; break;
                default: accDeltaV += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (torque == Vector3.zero) return;
            m_Sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: accTorque += torque; break;
                case ForceMode.Acceleration: accAngAccel += torque; break;
                case ForceMode.Impulse: accAngImpulse += torque; break;
                default: accDeltaW += torque; break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        // The force at the centre of mass plus its moment about it, both of the same mode.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);
        }

        public void Sleep()
        {
            m_Sleeping = true;
            m_Velocity = Vector3.zero;
            m_AngularVelocity = Vector3.zero;
            ClearAccumulators();
        }

        public void WakeUp() { m_Sleeping = false; }

        public bool IsSleeping() { return m_Sleeping; }

        private void ClearAccumulators()
        {
            accForce = accAccel = accImpulse = accDeltaV = Vector3.zero;
            accTorque = accAngAccel = accAngImpulse = accDeltaW = Vector3.zero;
        }

        // Centre and size of the body's own non-trigger colliders in body space, worked out once a step.
        private void UpdateAuto()
        {
            if (m_AutoStep == Physics.stepCount) return;
            m_AutoStep = Physics.stepCount;
            m_AutoCom = Vector3.zero;
            m_AutoSize = new Vector3(2f, 2f, 4f);
            Transform t = transform;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 pos = t.position;
            bool any = false;
            Vector3 lmin = Vector3.zero, lmax = Vector3.zero;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c == null || c.isTrigger || c.attachedRigidbody != this) continue;
                Vector3 centre, half;
                if (!c.GetLocalBox(out centre, out half)) continue;
                Matrix4x4 l2w = c.transform.localToWorldMatrix;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = centre + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    Vector3 l = inv * (PhysicsMath.MulPoint(l2w, corner) - pos);
                    if (!any) { lmin = lmax = l; any = true; }
                    else { lmin = Vector3.Min(lmin, l); lmax = Vector3.Max(lmax, l); }
                }
            }
            if (!any) return;
            m_AutoCom = (lmin + lmax) * 0.5f;
            Vector3 size = lmax - lmin;
            if (size.x > 1e-3f && size.y > 1e-3f && size.z > 1e-3f) m_AutoSize = size;
        }

        // One step of semi-implicit Euler about the centre of mass.
        internal void Step(float dt)
        {
            if (isKinematic || m_Sleeping) { ClearAccumulators(); return; }
            Transform t = transform;
            Quaternion rot = t.rotation;
            Vector3 pos = t.position;
            float invMass = 1f / m_Mass;

            Vector3 v = m_Velocity + (accForce * invMass + accAccel) * dt + accImpulse * invMass + accDeltaV;
            if (useGravity) v += Physics.gravity * dt;
            v *= Math.Max(0f, 1f - drag * dt);

            Vector3 inertia = inertiaTensor;
            Vector3 w = m_AngularVelocity + ApplyInverseInertia(rot, inertia, accTorque * dt + accAngImpulse) + accAngAccel * dt + accDeltaW;
            w *= Math.Max(0f, 1f - angularDrag * dt);
            float wm = w.magnitude;
            if (wm > maxAngularVelocity && wm > 0f) { w *= maxAngularVelocity / wm; wm = maxAngularVelocity; }

            Vector3 com = centerOfMass;
            Vector3 c = pos + rot * com + v * dt;
            Quaternion rot2 = rot;
            float angle = wm * dt;
            if (angle > 0f)
            {
                Quaternion q = Quaternion.AngleAxis(angle * 57.29578f, w / wm) * rot;
                float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                rot2 = n > 0f ? new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n) : rot;
                t.rotation = rot2;
            }
            t.position = c - rot2 * com;

            m_Velocity = v;
            m_AngularVelocity = w;
            ClearAccumulators();
        }

        // I^-1 x with the diagonal tensor in body space.
        private static Vector3 ApplyInverseInertia(Quaternion rot, Vector3 inertia, Vector3 x)
        {
            if (x == Vector3.zero) return Vector3.zero;
            Vector3 b = Quaternion.Inverse(rot) * x;
            b = new Vector3(inertia.x > 0f ? b.x / inertia.x : 0f, inertia.y > 0f ? b.y / inertia.y : 0f, inertia.z > 0f ? b.z / inertia.z : 0f);
            return rot * b;
        }

        internal void RemoveDownwardVelocity()
        {
            if (m_Velocity.y < 0f) m_Velocity = new Vector3(m_Velocity.x, 0f, m_Velocity.z);
        }
    }

    public class Collider : Component
    {
        public Collider() { Physics.shapeVersion++; }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // World-space axis-aligned box around the collider.
        public Bounds bounds
        {
            get { Vector3 mn, mx; GetWorldAabb(out mn, out mx); return new Bounds((mn + mx) * 0.5f, mx - mn); }
        }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            min = max = transform.position;
        }

        // The shape's box in its own transform's space, when it has one.
        internal virtual bool GetLocalBox(out Vector3 centre, out Vector3 half)
        {
            centre = half = Vector3.zero;
            return false;
        }

        // First contact of a ray (radius 0) or a swept sphere along unit dir d, within maxDist; a start inside is no hit.
        internal virtual bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces,
            out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0f; point = normal = Vector3.zero;
            return false;
        }

        internal bool IsLive { get { return this != null && enabled && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Center;
        private Vector3 m_Size = Vector3.one;

        public BoxCollider() { }

        public Vector3 center { get { return m_Center; } set { m_Center = value; Physics.shapeVersion++; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; Physics.shapeVersion++; } }

        internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            PhysicsMath.LocalBoxToWorld(transform.localToWorldMatrix, center, size * 0.5f, out min, out max);
        }

        internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
        {
            centre = center;
            half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            return true;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces,
            out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0f; point = normal = Vector3.zero;
            Transform t = transform;
            Matrix4x4 w2l = t.worldToLocalMatrix;
            Vector3 lo = PhysicsMath.MulPoint(w2l, o);
            Vector3 ld = PhysicsMath.MulVector(w2l, d);
            Vector3 s = t.lossyScale;
            Vector3 h = new Vector3(Math.Abs(size.x) * 0.5f + PhysicsMath.Div(radius, s.x),
                Math.Abs(size.y) * 0.5f + PhysicsMath.Div(radius, s.y), Math.Abs(size.z) * 0.5f + PhysicsMath.Div(radius, s.z));
            float tNear, tFar;
            Vector3 ln;
            if (!PhysicsMath.RayBox(lo, ld, center - h, center + h, out tNear, out tFar, out ln)) return false;
            if (tNear < 0f || tNear > maxDist) return false;
            dist = tNear;
            normal = PhysicsMath.NormalToWorld(w2l, ln);
            point = o + d * tNear - normal * radius;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 m_Center;
        private float m_Radius = 0.5f;

        public SphereCollider() { }

        public Vector3 center { get { return m_Center; } set { m_Center = value; Physics.shapeVersion++; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Physics.shapeVersion++; } }

        private void World(out Vector3 c, out float r)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            c = t.TransformPoint(center);
            r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            Vector3 c; float r;
            World(out c, out r);
            Vector3 e = new Vector3(r, r, r);
            min = c - e; max = c + e;
        }

        internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
        {
            centre = center;
            half = new Vector3(Math.Abs(radius), Math.Abs(radius), Math.Abs(radius));
            return true;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces,
            out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0f; point = normal = Vector3.zero;
            Vector3 c; float r;
            World(out c, out r);
            float t;
            if (!PhysicsMath.RaySphere(o, d, c, r + radius, out t) || t > maxDist) return false;
            dist = t;
            normal = (o + d * t - c).normalized;
            point = c + normal * r;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        private Vector3 m_Center;
        private float m_Radius = 0.5f;
        private float m_Height = 2f;
        private int m_Direction = 1;

        public CapsuleCollider() { }

        public Vector3 center { get { return m_Center; } set { m_Center = value; Physics.shapeVersion++; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Physics.shapeVersion++; } }
        public float height { get { return m_Height; } set { m_Height = value; Physics.shapeVersion++; } }
        // The axis: 0 X, 1 Y, 2 Z.
        public int direction { get { return m_Direction; } set { m_Direction = value; Physics.shapeVersion++; } }

        private void World(out Vector3 a, out Vector3 b, out float r)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float sAxis = Math.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
            float sSide = direction == 0 ? Math.Max(Math.Abs(s.y), Math.Abs(s.z))
                : direction == 2 ? Math.Max(Math.Abs(s.x), Math.Abs(s.y)) : Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            r = Math.Abs(radius) * sSide;
            float half = Math.Max(0f, Math.Abs(height) * sAxis * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 w = t.TransformDirection(axis);
            a = c - w * half;
            b = c + w * half;
        }

        internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            Vector3 a, b; float r;
            World(out a, out b, out r);
            Vector3 e = new Vector3(r, r, r);
            min = Vector3.Min(a, b) - e;
            max = Vector3.Max(a, b) + e;
        }

        internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
        {
            float r = Math.Abs(radius), h = Math.Max(Math.Abs(height) * 0.5f, r);
            centre = center;
            half = direction == 0 ? new Vector3(h, r, r) : direction == 2 ? new Vector3(r, r, h) : new Vector3(r, h, r);
            return true;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces,
            out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0f; point = normal = Vector3.zero;
            Vector3 a, b; float r;
            World(out a, out b, out r);
            float t;
            if (!PhysicsMath.RayCapsule(o, d, a, b, r + radius, out t) || t > maxDist) return false;
            Vector3 p = o + d * t;
            Vector3 axisPoint = PhysicsMath.ClosestOnSegment(p, a, b);
            dist = t;
            normal = (p - axisPoint).normalized;
            point = axisPoint + normal * r;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        private Mesh m_SharedMesh;
        private MeshShape m_Shape;

        public MeshCollider() { }

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set { m_SharedMesh = value; m_Shape = null; Physics.shapeVersion++; }
        }

        public bool convex { get; set; }

        private MeshShape Shape
        {
            get
            {
                if (m_SharedMesh == null) return null;
                if (m_Shape == null || m_Shape.mesh != (object)m_SharedMesh) m_Shape = MeshShape.Get(m_SharedMesh);
                return m_Shape;
            }
        }

        internal override void GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            MeshShape shape = Shape;
            if (shape == null || shape.empty) { base.GetWorldAabb(out min, out max); return; }
            Vector3 bmin = shape.boundsMin, bmax = shape.boundsMax;
            PhysicsMath.LocalBoxToWorld(transform.localToWorldMatrix, (bmin + bmax) * 0.5f, (bmax - bmin) * 0.5f, out min, out max);
        }

        internal override bool GetLocalBox(out Vector3 centre, out Vector3 half)
        {
            centre = half = Vector3.zero;
            MeshShape shape = Shape;
            if (shape == null || shape.empty) return false;
            centre = (shape.boundsMin + shape.boundsMax) * 0.5f;
            half = (shape.boundsMax - shape.boundsMin) * 0.5f;
            return true;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxDist, float radius, bool backFaces,
            out float dist, out Vector3 point, out Vector3 normal)
        {
            dist = 0f; point = normal = Vector3.zero;
            MeshShape shape = Shape;
            if (shape == null || shape.empty) return false;
            Transform tr = transform;
            Matrix4x4 w2l = tr.worldToLocalMatrix;
            Vector3 lo = PhysicsMath.MulPoint(w2l, o);
            Vector3 ld = PhysicsMath.MulVector(w2l, d);
            if (radius <= 0f)
            {
                float t; int tri;
                if (!shape.Raycast(lo, ld, maxDist, backFaces, out t, out tri)) return false;
                Vector3 v0 = shape.vertices[shape.triangles[tri * 3]];
                Vector3 ln = Vector3.Cross(shape.vertices[shape.triangles[tri * 3 + 1]] - v0, shape.vertices[shape.triangles[tri * 3 + 2]] - v0);
                dist = t;
                point = o + d * t;
                normal = PhysicsMath.NormalToWorld(w2l, ln);
                return true;
            }

            // Sphere sweep: gather the triangles near the swept segment, test them in world space.
            Vector3 s = tr.lossyScale;
            Vector3 e = new Vector3(PhysicsMath.Div(radius, s.x), PhysicsMath.Div(radius, s.y), PhysicsMath.Div(radius, s.z));
            float t0, t1;
            Vector3 unused;
            Vector3 rootMin = shape.boundsMin - e, rootMax = shape.boundsMax + e;
            if (!PhysicsMath.RayBox(lo, ld, rootMin, rootMax, out t0, out t1, out unused)) return false;
            t0 = Math.Max(t0, 0f);
            t1 = Math.Min(t1, maxDist);
            if (t0 > t1) return false;
            Vector3 p0 = lo + ld * t0, p1 = lo + ld * t1;
            List<int> tris = new List<int>();
            shape.tree.Overlap(Vector3.Min(p0, p1) - e, Vector3.Max(p0, p1) + e, tris);
            Matrix4x4 l2w = tr.localToWorldMatrix;
            float best = float.MaxValue;
            foreach (int tri in tris)
            {
                Vector3 a = PhysicsMath.MulPoint(l2w, shape.vertices[shape.triangles[tri * 3]]);
                Vector3 b = PhysicsMath.MulPoint(l2w, shape.vertices[shape.triangles[tri * 3 + 1]]);
                Vector3 c = PhysicsMath.MulPoint(l2w, shape.vertices[shape.triangles[tri * 3 + 2]]);
                float t; Vector3 p, n;
                if (PhysicsMath.SweepSphereTriangle(o, d, radius, a, b, c, backFaces, out t, out p, out n) && t <= maxDist && t < best)
                {
                    best = t; dist = t; point = p; normal = n;
                }
            }
            return best < float.MaxValue;
        }
    }

    // A collision mesh baked once per Mesh: its triangles in a bounding volume tree (local space).
    internal sealed class MeshShape
    {
        private static readonly ConditionalWeakTable<Mesh, MeshShape> baked = new ConditionalWeakTable<Mesh, MeshShape>();

        internal Mesh mesh;
        internal Vector3[] vertices;
        internal int[] triangles;
        internal BoxTree tree;

        internal bool empty { get { return tree.nodeCount == 0; } }
        internal Vector3 boundsMin { get { return tree.nodeMin[0]; } }
        internal Vector3 boundsMax { get { return tree.nodeMax[0]; } }

        internal static MeshShape Get(Mesh mesh) { return baked.GetValue(mesh, Bake); }

        private static MeshShape Bake(Mesh mesh)
        {
            MeshShape s = new MeshShape();
            s.mesh = mesh;
            s.vertices = mesh.vertices ?? new Vector3[0];
            int[] tris = mesh.triangles ?? new int[0];
            int nv = s.vertices.Length;
            List<int> valid = new List<int>(tris.Length);
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                if (a < 0 || b < 0 || c < 0 || a >= nv || b >= nv || c >= nv) continue;
                valid.Add(a); valid.Add(b); valid.Add(c);
            }
            s.triangles = valid.ToArray();
            int n = s.triangles.Length / 3;
            Vector3[] mn = new Vector3[n], mx = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                Vector3 a = s.vertices[s.triangles[i * 3]], b = s.vertices[s.triangles[i * 3 + 1]], c = s.vertices[s.triangles[i * 3 + 2]];
                mn[i] = Vector3.Min(a, Vector3.Min(b, c));
                mx[i] = Vector3.Max(a, Vector3.Max(b, c));
            }
            s.tree = new BoxTree(mn, mx, n);
            return s;
        }

        // Möller–Trumbore on the triangles along the ray; t is in units of d. Front faces only unless backFaces.
        internal bool Raycast(Vector3 o, Vector3 d, float maxT, bool backFaces, out float tHit, out int triHit)
        {
            tHit = maxT; triHit = -1;
            List<int> tris = new List<int>();
            tree.Ray(o, d, maxT, 0f, tris);
            foreach (int tri in tris)
            {
                float t;
                if (RayTriangle(o, d, vertices[triangles[tri * 3]], vertices[triangles[tri * 3 + 1]], vertices[triangles[tri * 3 + 2]], backFaces, out t)
                    && t <= tHit)
                {
                    tHit = t; triHit = tri;
                }
            }
            return triHit >= 0;
        }

        // Front faces are those wound clockwise seen from the ray, i.e. the ray runs against Cross(v1 - v0, v2 - v0).
        private static bool RayTriangle(Vector3 o, Vector3 d, Vector3 v0, Vector3 v1, Vector3 v2, bool backFaces, out float t)
        {
            t = 0f;
            Vector3 e1 = v1 - v0, e2 = v2 - v0;
            Vector3 p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (backFaces ? Math.Abs(det) < 1e-12f : det < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = o - v0;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0f;
        }
    }

    // A bounding volume tree over items given by their boxes, split at the median of the longest axis;
    // Refit follows moved items without rebuilding.
    internal sealed class BoxTree
    {
        internal int nodeCount;
        internal Vector3[] nodeMin, nodeMax;
        private int[] nodeLeft, nodeRight, nodeStart, nodeItems;
        private int[] items;

        internal BoxTree(Vector3[] boxMin, Vector3[] boxMax, int n)
        {
            items = new int[n];
            Vector3[] centre = new Vector3[n];
            for (int i = 0; i < n; i++) { items[i] = i; centre[i] = (boxMin[i] + boxMax[i]) * 0.5f; }
            int cap = Math.Max(1, 2 * n);
            nodeMin = new Vector3[cap]; nodeMax = new Vector3[cap];
            nodeLeft = new int[cap]; nodeRight = new int[cap]; nodeStart = new int[cap]; nodeItems = new int[cap];
            if (n > 0) Build(0, n, boxMin, boxMax, centre, new float[n]);
        }

        private int Build(int start, int count, Vector3[] boxMin, Vector3[] boxMax, Vector3[] centre, float[] keys)
        {
            int node = nodeCount++;
            Vector3 mn = boxMin[items[start]], mx = boxMax[items[start]];
            Vector3 cmn = centre[items[start]], cmx = cmn;
            for (int i = start + 1; i < start + count; i++)
            {
                int it = items[i];
                mn = Vector3.Min(mn, boxMin[it]); mx = Vector3.Max(mx, boxMax[it]);
                cmn = Vector3.Min(cmn, centre[it]); cmx = Vector3.Max(cmx, centre[it]);
            }
            nodeMin[node] = mn; nodeMax[node] = mx;
            if (count <= 4)
            {
                nodeStart[node] = start; nodeItems[node] = count; nodeLeft[node] = nodeRight[node] = -1;
                return node;
            }
            Vector3 ext = cmx - cmn;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            for (int i = start; i < start + count; i++)
            {
                Vector3 c = centre[items[i]];
                keys[i] = axis == 0 ? c.x : axis == 1 ? c.y : c.z;
            }
            Array.Sort(keys, items, start, count);
            int half = count / 2;
            nodeItems[node] = 0;
            nodeLeft[node] = Build(start, half, boxMin, boxMax, centre, keys);
            nodeRight[node] = Build(start + half, count - half, boxMin, boxMax, centre, keys);
            return node;
        }

        // Children come after their parent, so one backward pass fixes every box.
        internal void Refit(Vector3[] boxMin, Vector3[] boxMax)
        {
            for (int node = nodeCount - 1; node >= 0; node--)
            {
                if (nodeLeft[node] < 0)
                {
                    int first = items[nodeStart[node]];
                    Vector3 mn = boxMin[first], mx = boxMax[first];
                    for (int i = nodeStart[node] + 1; i < nodeStart[node] + nodeItems[node]; i++)
                    {
                        mn = Vector3.Min(mn, boxMin[items[i]]); mx = Vector3.Max(mx, boxMax[items[i]]);
                    }
                    nodeMin[node] = mn; nodeMax[node] = mx;
                }
                else
                {
                    nodeMin[node] = Vector3.Min(nodeMin[nodeLeft[node]], nodeMin[nodeRight[node]]);
                    nodeMax[node] = Vector3.Max(nodeMax[nodeLeft[node]], nodeMax[nodeRight[node]]);
                }
            }
        }

        // Items in the leaves whose boxes, grown by r, the ray (in units of d) meets within maxT.
        internal void Ray(Vector3 o, Vector3 d, float maxT, float r, List<int> result)
        {
            if (nodeCount == 0) return;
            Vector3 inv = new Vector3(1f / NonZero(d.x), 1f / NonZero(d.y), 1f / NonZero(d.z));
            Vector3 grow = new Vector3(r, r, r);
            int[] stack = new int[64];
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int node = stack[--sp];
                if (!SlabHit(nodeMin[node] - grow, nodeMax[node] + grow, o, inv, maxT)) continue;
                if (nodeLeft[node] < 0)
                {
                    for (int i = nodeStart[node]; i < nodeStart[node] + nodeItems[node]; i++) result.Add(items[i]);
                }
                else if (sp + 2 <= stack.Length)
                {
                    stack[sp++] = nodeLeft[node];
                    stack[sp++] = nodeRight[node];
                }
            }
        }

        // Items in the leaves whose boxes overlap [min, max].
        internal void Overlap(Vector3 min, Vector3 max, List<int> result)
        {
            if (nodeCount == 0) return;
            int[] stack = new int[64];
            int sp = 0;
            stack[sp++] = 0;
            while (sp > 0)
            {
                int node = stack[--sp];
                Vector3 a = nodeMin[node], b = nodeMax[node];
                if (a.x > max.x || b.x < min.x || a.y > max.y || b.y < min.y || a.z > max.z || b.z < min.z) continue;
                if (nodeLeft[node] < 0)
                {
                    for (int i = nodeStart[node]; i < nodeStart[node] + nodeItems[node]; i++) result.Add(items[i]);
                }
                else if (sp + 2 <= stack.Length)
                {
                    stack[sp++] = nodeLeft[node];
                    stack[sp++] = nodeRight[node];
                }
            }
        }

        private static float NonZero(float x) { return Math.Abs(x) < 1e-30f ? (x < 0f ? -1e-30f : 1e-30f) : x; }

        private static bool SlabHit(Vector3 mn, Vector3 mx, Vector3 o, Vector3 inv, float maxT)
        {
            float t1 = (mn.x - o.x) * inv.x, t2 = (mx.x - o.x) * inv.x;
            float tmin = Math.Min(t1, t2), tmax = Math.Max(t1, t2);
            t1 = (mn.y - o.y) * inv.y; t2 = (mx.y - o.y) * inv.y;
            tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            t1 = (mn.z - o.z) * inv.z; t2 = (mx.z - o.z) * inv.z;
            tmin = Math.Max(tmin, Math.Min(t1, t2)); tmax = Math.Min(tmax, Math.Max(t1, t2));
            return tmax >= Math.Max(tmin, 0f) && tmin <= maxT;
        }
    }

    internal static class PhysicsMath
    {
        internal static float Div(float a, float b) { return Math.Abs(b) > 1e-12f ? a / Math.Abs(b) : a; }

        internal static Vector3 MulPoint(Matrix4x4 m, Vector3 p)
        {
            return new Vector3(m.m00 * p.x + m.m01 * p.y + m.m02 * p.z + m.m03,
                m.m10 * p.x + m.m11 * p.y + m.m12 * p.z + m.m13,
                m.m20 * p.x + m.m21 * p.y + m.m22 * p.z + m.m23);
        }

        internal static Vector3 MulVector(Matrix4x4 m, Vector3 v)
        {
            return new Vector3(m.m00 * v.x + m.m01 * v.y + m.m02 * v.z,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z);
        }

        // A local normal to world: through the transpose of the world-to-local matrix.
        internal static Vector3 NormalToWorld(Matrix4x4 w2l, Vector3 n)
        {
            return new Vector3(w2l.m00 * n.x + w2l.m10 * n.y + w2l.m20 * n.z,
                w2l.m01 * n.x + w2l.m11 * n.y + w2l.m21 * n.z,
                w2l.m02 * n.x + w2l.m12 * n.y + w2l.m22 * n.z).normalized;
        }

        internal static void LocalBoxToWorld(Matrix4x4 m, Vector3 center, Vector3 half, out Vector3 min, out Vector3 max)
        {
            Vector3 c = MulPoint(m, center);
            half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
            Vector3 e = new Vector3(
                Math.Abs(m.m00) * half.x + Math.Abs(m.m01) * half.y + Math.Abs(m.m02) * half.z,
                Math.Abs(m.m10) * half.x + Math.Abs(m.m11) * half.y + Math.Abs(m.m12) * half.z,
                Math.Abs(m.m20) * half.x + Math.Abs(m.m21) * half.y + Math.Abs(m.m22) * half.z);
            min = c - e; max = c + e;
        }

        // Slab test; tNear/tFar are in units of d, n is the outward normal of the entry face.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 mn, Vector3 mx, out float tNear, out float tFar, out Vector3 n)
        {
            tNear = float.NegativeInfinity; tFar = float.PositiveInfinity; n = Vector3.zero;
            if (!Slab(o.x, d.x, mn.x, mx.x, ref tNear, ref tFar, ref n, Vector3.right)) return false;
            if (!Slab(o.y, d.y, mn.y, mx.y, ref tNear, ref tFar, ref n, Vector3.up)) return false;
            if (!Slab(o.z, d.z, mn.z, mx.z, ref tNear, ref tFar, ref n, Vector3.forward)) return false;
            return tNear <= tFar && tFar >= 0f;
        }

        private static bool Slab(float o, float d, float mn, float mx, ref float tNear, ref float tFar, ref Vector3 n, Vector3 axis)
        {
            if (Math.Abs(d) < 1e-20f) return o >= mn && o <= mx;
            float t1 = (mn - o) / d, t2 = (mx - o) / d;
            Vector3 face = -axis;
            if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; face = axis; }
            if (t1 > tNear) { tNear = t1; n = face; }
            if (t2 < tFar) tFar = t2;
            return true;
        }

        // First t >= 0 on a unit ray into a sphere; a start inside is no hit.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0f || b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return true;
        }

        // First t >= 0 on a unit ray into a capsule (segment a-b, radius r); a start inside is no hit.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = 0f;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float k2 = baba - bard * bard;
            if (baba > 1e-12f && k2 > 1e-9f * baba)
            {
                float k1 = baba * Vector3.Dot(d, oa) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = k1 * k1 - k2 * k0;
                if (h < 0f) return false;
                float tc = (-k1 - (float)Math.Sqrt(h)) / k2;
                float y = baoa + tc * bard;
                if (y > 0f && y < baba)
                {
                    t = tc;
                    return tc >= 0f;
                }
            }
            float ta, tb;
            bool ha = RaySphere(o, d, a, r, out ta), hb = RaySphere(o, d, b, r, out tb);
            if (!ha && !hb) return false;
            t = ha && hb ? Math.Min(ta, tb) : ha ? ta : tb;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            if (l < 1e-20f) return a;
            float s = Math.Max(0f, Math.Min(1f, Vector3.Dot(p - a, ab) / l));
            return a + ab * s;
        }

        internal static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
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
            float dn = Vector3.Dot(d, n);
            if (!backFaces && dn >= 0f) return false;
            if ((o - ClosestOnTriangle(o, v0, v1, v2)).sqrMagnitude <= r * r) return false;
            float dist0 = Vector3.Dot(o - v0, n);
            if (Math.Abs(dn) > 1e-9f)
            {
                float side = dist0 >= 0f ? r : -r;
                float tf = (side - dist0) / dn;
                if (tf >= 0f)
                {
                    Vector3 p = o + d * tf - n * side;
                    if (Vector3.Dot(Vector3.Cross(v1 - v0, p - v0), n) >= 0f && Vector3.Dot(Vector3.Cross(v2 - v1, p - v1), n) >= 0f
                        && Vector3.Dot(Vector3.Cross(v0 - v2, p - v2), n) >= 0f)
                    {
                        t = tf; point = p; normal = dist0 >= 0f ? n : -n;
                    }
                }
            }
            EdgeContact(o, d, r, v0, v1, ref t, ref point, ref normal);
            EdgeContact(o, d, r, v1, v2, ref t, ref point, ref normal);
            EdgeContact(o, d, r, v2, v0, ref t, ref point, ref normal);
            return t < float.MaxValue;
        }

        private static void EdgeContact(Vector3 o, Vector3 d, float r, Vector3 a, Vector3 b, ref float t, ref Vector3 point, ref Vector3 normal)
        {
            float te;
            if (!RayCapsule(o, d, a, b, r, out te) || te >= t) return;
            Vector3 c = o + d * te;
            Vector3 cp = ClosestOnSegment(c, a, b);
            t = te; point = cp; normal = (c - cp).normalized;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        internal static int stepCount;
        internal static int shapeVersion;   // bumped when a collider or a body is made, or a collider reshaped

        private struct Entry
        {
            public Collider collider;
            public Rigidbody body;
            public Vector3 min, max;
            public int pose;   // signature of the transform chain when measured
        }

        // The scene's colliders with their bounds and bodies, gathered again each frame and whenever a collider or a body
        // was made or reshaped. Colliders on bodies are measured when used, the others when their transforms (or a
        // parent's) changed since the last gathering; those sit in a bounding volume tree.
        private static Entry[] statics = new Entry[0];
        private static Vector3[] staticMin = new Vector3[0], staticMax = new Vector3[0];
        private static BoxTree staticTree = new BoxTree(staticMin, staticMax, 0);
        private static Entry[] dynamics = new Entry[0];
        private static bool built;
        private static int builtVersion, builtFrame;
        private static Dictionary<Collider, Entry> known = new Dictionary<Collider, Entry>(ReferenceEqualityComparer.Instance);
        private static readonly List<Entry> grounds = new List<Entry>();
        private static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();

        private static void Rebuild()
        {
            bool full = !built || builtVersion != shapeVersion;
            built = true;
            builtVersion = shapeVersion;
            builtFrame = Time.frameCount;
            Collider[] all = Object.FindObjectsOfType<Collider>();
            var now = new Dictionary<Collider, Entry>(all.Length, ReferenceEqualityComparer.Instance);
            var st = new List<Entry>(all.Length);
            var dyn = new List<Entry>();
            bool moved = false;
            grounds.Clear();
            int terrainLayer = LayerMask.NameToLayer("Terrain");
            foreach (Collider c in all)
            {
                if (c == null) continue;
                Entry e;
                if (full || !known.TryGetValue(c, out e))
                {
                    e.collider = c;
                    e.body = c.attachedRigidbody;
                    e.pose = Pose(c.transform);
                    c.GetWorldAabb(out e.min, out e.max);
                    moved = true;
                }
                else if (e.body == null)
                {
                    int pose = Pose(c.transform);
                    if (pose != e.pose) { c.GetWorldAabb(out e.min, out e.max); moved = true; }
                    e.pose = pose;
                }
                now[c] = e;
                if (e.body != null) dyn.Add(e); else st.Add(e);
                if (c is TerrainCollider || (c is MeshCollider && c.gameObject.layer == terrainLayer)) grounds.Add(e);
            }
            known = now;
            dynamics = dyn.ToArray();
            bool sameSet = st.Count == statics.Length;
            for (int i = 0; sameSet && i < st.Count; i++) sameSet = ReferenceEquals(st[i].collider, statics[i].collider);
            statics = st.ToArray();
            if (staticMin.Length != statics.Length) { staticMin = new Vector3[statics.Length]; staticMax = new Vector3[statics.Length]; }
            for (int i = 0; i < statics.Length; i++) { staticMin[i] = statics[i].min; staticMax[i] = statics[i].max; }
            if (!sameSet) staticTree = new BoxTree(staticMin, staticMax, statics.Length);
            else if (moved) staticTree.Refit(staticMin, staticMax);
        }

        private static int Pose(Transform t)
        {
            int h = 17;
            for (; t != null; t = t.parent)
            {
                Vector3 p = t.localPosition, s = t.localScale;
                Quaternion q = t.localRotation;
                h = Mix(Mix(Mix(Mix(h, p.x), p.y), p.z), q.x);
                h = Mix(Mix(Mix(Mix(h, q.y), q.z), q.w), s.x);
                h = Mix(Mix(h, s.y), s.z) * 31 + RuntimeHelpers.GetHashCode(t);
            }
            return h;
        }

        private static int Mix(int h, float f) { return h * 31 + BitConverter.SingleToInt32Bits(f); }

        private static void EnsureBuilt()
        {
            if (!built || builtVersion != shapeVersion || builtFrame != Time.frameCount) Rebuild();
        }

        // -------- Queries --------

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Cast(origin, direction, distance, 0f, layerMask, out hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, distance, 0f, layerMask, out hitInfo);
        }

        public static bool Raycast(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, distance, 0f, layerMask, out hit);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, distance, 0f, layerMask, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(ray.origin, ray.direction, distance, 0f, layerMask);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, distance, 0f, layerMask);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, distance, radius, layerMask, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, distance, radius, layerMask, out hit);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, distance, radius, layerMask, out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(ray.origin, ray.direction, distance, radius, layerMask);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, distance, radius, layerMask);
        }

        private static bool Cast(Vector3 origin, Vector3 direction, float distance, float radius, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float len = direction.magnitude;
            if (len < 1e-12f || distance < 0f || float.IsNaN(len)) return false;
            Vector3 d = direction / len;
            radius = Math.Max(radius, 0f);
            EnsureBuilt();
            bool found = false;
            float best = distance;
            List<int> near = new List<int>();
            staticTree.Ray(origin, d, distance, radius, near);
            for (int k = -dynamics.Length; k < near.Count; k++)
            {
                Collider c;
                if (k < 0 ? !Candidate(ref dynamics[-k - 1], true, origin, d, best, radius, layerMask, out c)
                    : !Candidate(ref statics[near[k]], false, origin, d, best, radius, layerMask, out c)) continue;
                float t; Vector3 p, n;
                if (c.Cast(origin, d, best, radius, false, out t, out p, out n) && t <= best)
                {
                    best = t;
                    found = true;
                    hitInfo.m_Distance = t; hitInfo.m_Point = p; hitInfo.m_Normal = n; hitInfo.m_Collider = c;
                }
            }
            return found;
        }

        // One hit per collider, nearest first.
        private static RaycastHit[] CastAll(Vector3 origin, Vector3 direction, float distance, float radius, int layerMask)
        {
            float len = direction.magnitude;
            if (len < 1e-12f || distance < 0f || float.IsNaN(len)) return new RaycastHit[0];
            Vector3 d = direction / len;
            radius = Math.Max(radius, 0f);
            EnsureBuilt();
            List<RaycastHit> hits = new List<RaycastHit>();
            List<int> near = new List<int>();
            staticTree.Ray(origin, d, distance, radius, near);
            for (int k = -dynamics.Length; k < near.Count; k++)
            {
                Collider c;
                if (k < 0 ? !Candidate(ref dynamics[-k - 1], true, origin, d, distance, radius, layerMask, out c)
                    : !Candidate(ref statics[near[k]], false, origin, d, distance, radius, layerMask, out c)) continue;
                float t; Vector3 p, n;
                if (c.Cast(origin, d, distance, radius, false, out t, out p, out n))
                {
                    RaycastHit h = new RaycastHit();
                    h.m_Distance = t; h.m_Point = p; h.m_Normal = n; h.m_Collider = c;
                    hits.Add(h);
                }
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits.ToArray();
        }

        // A live, enabled, solid collider on a layer of the mask whose bounds (measured now when it moves with a body) the cast meets.
        private static bool Candidate(ref Entry e, bool measure, Vector3 o, Vector3 d, float maxDist, float radius, int layerMask, out Collider c)
        {
            c = e.collider;
            if (c == null || !c.enabled || c.isTrigger) return false;
            GameObject go = c.gameObject;
            if ((layerMask & (1 << go.layer)) == 0) return false;
            if (measure) c.GetWorldAabb(out e.min, out e.max);
            Vector3 r = new Vector3(radius, radius, radius);
            float t0, t1; Vector3 n;
            if (!PhysicsMath.RayBox(o, d, e.min - r, e.max + r, out t0, out t1, out n) || t0 > maxDist) return false;
            return go.activeInHierarchy;
        }

        // -------- Simulation --------

        public static void Simulate(float step)
        {
            if (step <= 0f) return;
            stepCount++;
            EnsureBuilt();
            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb == null) continue;
                rb.Step(step);
                if (!rb.isKinematic && !rb.IsSleeping()) KeepAboveGround(rb);
            }
            UpdateTriggers();
        }

        // Safety net: a body whose centre of mass sank under a terrain (height field, or mesh on the Terrain layer) is lifted onto it.
        private static void KeepAboveGround(Rigidbody rb)
        {
            Vector3 c = rb.worldCenterOfMass;
            float lift = 0f;
            foreach (Entry e in grounds)
            {
                Collider g = e.collider;
                if (e.body == null && (c.x < e.min.x || c.x > e.max.x || c.z < e.min.z || c.z > e.max.z)) continue;
                if (!g.IsLive || g.isTrigger) continue;
                TerrainCollider tc = g as TerrainCollider;
                if (tc != null)
                {
                    float h;
                    if (tc.HeightAt(c, out h) && h > c.y) lift = Math.Max(lift, h - c.y);
                    continue;
                }
                float t; Vector3 p, n;
                if (g.Cast(c, Vector3.up, 1000f, 0f, true, out t, out p, out n) && n.y > 0f) lift = Math.Max(lift, t);
            }
            if (lift <= 0f) return;
            Transform tr = rb.transform;
            tr.position = tr.position + new Vector3(0f, lift, 0f);
            rb.RemoveDownwardVelocity();
        }

        // OnTriggerEnter / OnTriggerExit between a body's colliders and trigger colliders elsewhere whose bounds meet.
        private static void UpdateTriggers()
        {
            List<Entry> moving = new List<Entry>(), triggers = new List<Entry>();
            for (int i = 0; i < dynamics.Length; i++)
            {
                Entry e = dynamics[i];
                if (!e.collider.IsLive) continue;
                e.collider.GetWorldAabb(out e.min, out e.max);
                moving.Add(e);
                if (e.collider.isTrigger) triggers.Add(e);
            }
            for (int i = 0; i < statics.Length; i++)
            {
                Entry e = statics[i];
                if (!e.collider.isTrigger || !e.collider.IsLive) continue;
                e.collider.GetWorldAabb(out e.min, out e.max);
                triggers.Add(e);
            }
            HashSet<(Collider, Collider)> current = new HashSet<(Collider, Collider)>();
            List<(Collider, Collider)> entered = new List<(Collider, Collider)>();
            foreach (Entry a in moving)
            {
                foreach (Entry b in triggers)
                {
                    if (ReferenceEquals(a.collider, b.collider) || a.body == b.body) continue;
                    if (a.min.x > b.max.x || a.max.x < b.min.x || a.min.y > b.max.y || a.max.y < b.min.y || a.min.z > b.max.z || a.max.z < b.min.z) continue;
                    if (current.Contains((b.collider, a.collider))) continue;
                    var pair = (a.collider, b.collider);
                    current.Add(pair);
                    if (!triggerPairs.Contains(pair) && !triggerPairs.Contains((b.collider, a.collider))) entered.Add(pair);
                }
            }
            List<(Collider, Collider)> exited = new List<(Collider, Collider)>();
            foreach (var pair in triggerPairs)
                if (!current.Contains(pair) && !current.Contains((pair.Item2, pair.Item1))) exited.Add(pair);
            triggerPairs = current;
            foreach (var pair in entered) SendPair(pair.Item1, pair.Item2, "OnTriggerEnter");
            foreach (var pair in exited) SendPair(pair.Item1, pair.Item2, "OnTriggerExit");
        }

        private static void SendPair(Collider a, Collider b, string message)
        {
            if (!a.IsLive || !b.IsLive) return;
            Send(a, b, message);
            if (a.IsLive && b.IsLive) Send(b, a, message);
        }

        // To the collider's object, and to its body's object when that is another one.
        private static void Send(Collider target, Collider other, string message)
        {
            try
            {
                target.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
                Rigidbody rb = target.attachedRigidbody;
                if (rb != null && rb.gameObject != target.gameObject)
                    rb.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
