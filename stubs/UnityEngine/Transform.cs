// Stand-in for Unity's Transform (the engine is not available here): the hierarchy and the local and
// world poses, as the engine keeps them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World, Self }

public class Transform : Component, IEnumerable
{
    readonly List<Transform> children = new List<Transform>();
    Transform parentTransform;

    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent
    {
        get { return parentTransform; }
        set { SetParent(value, true); }
    }

    public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
    public int childCount { get { return children.Count; } }
    public Transform GetChild(int index) { return children[index]; }
    public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

    public void SetParent(Transform p) { SetParent(p, true); }

    public void SetParent(Transform p, bool worldPositionStays)
    {
        Vector3 pos = position;
        Quaternion rot = rotation;
        Vector3 scale = lossyScale;
        bool wasActive = gameObject.activeInHierarchy;
        SetParentQuietly(p);
        if (worldPositionStays)
        {
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            localScale = new Vector3(Ratio(scale.x, ps.x), Ratio(scale.y, ps.y), Ratio(scale.z, ps.z));
        }
        if (wasActive && !gameObject.activeInHierarchy) PlayerLoop.Deactivate(gameObject);
        else if (!wasActive && gameObject.activeInHierarchy) PlayerLoop.Activate(gameObject);
    }

    static float Ratio(float a, float b) { return b == 0f ? a : a / b; }

    internal void SetParentQuietly(Transform p)
    {
        if (parentTransform != null) parentTransform.children.Remove(this);
        parentTransform = p;
        if (p != null) p.children.Add(this);
    }

    public Matrix4x4 localToWorldMatrix
    {
        get
        {
            Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
            return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
        }
    }

    public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

    public Vector3 position
    {
        get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
        set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
    }

    public Quaternion rotation
    {
        get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
        set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
    }

    public Vector3 lossyScale
    {
        get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
    }

    public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

    public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
    public Vector3 right { get { return rotation * Vector3.right; } }
    public Vector3 up { get { return rotation * Vector3.up; } }

    public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
    public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
    public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
    public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

    public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
    public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
    public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        Vector3 dir = worldPosition - position;
        if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
    }

    public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
    public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }

    public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }

    public void Rotate(Vector3 eulers, Space relativeTo)
    {
        Quaternion q = Quaternion.Euler(eulers);
        if (relativeTo == Space.Self) localRotation = localRotation * q;
        else rotation = q * rotation;
    }

    /// <summary>Finds a child by name or by a path such as "a/b", inactive children too.</summary>
    public Transform Find(string path)
    {
        Transform t = this;
        foreach (string part in path.Split('/'))
        {
            Transform next = null;
            foreach (Transform child in t.children)
                if (child.name == part) { next = child; break; }
            if (next == null) return null;
            t = next;
        }
        return t;
    }

    public Transform FindChild(string path) { return Find(path); }
}
