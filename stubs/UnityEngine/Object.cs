// Stand-in for Unity's UnityEngine.Object (the engine is not available here): names, the engine's
// null rule for destroyed objects, Instantiate as the engine serializes a hierarchy, Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    static int lastInstanceID;
    readonly int instanceID = ++lastInstanceID;
    string objectName = "";
    internal bool destroyed;

    public virtual string name { get { return objectName; } set { objectName = value; } }

    static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

    public static bool operator ==(Object a, Object b)
    {
        bool an = IsNull(a), bn = IsNull(b);
        if (an || bn) return an && bn;
        return ReferenceEquals(a, b);
    }

    public static bool operator !=(Object a, Object b) { return !(a == b); }

    public static implicit operator bool(Object o) { return !IsNull(o); }

    public override bool Equals(object other)
    {
        Object o = other as Object;
        return (other == null || o != null) && this == o;
    }

    public override int GetHashCode() { return instanceID; }

    public override string ToString() { return name + " (" + GetType().FullName + ")"; }

    /// <summary>Instantiate of an asset (not a GameObject or a Component): a copy of it.</summary>
    protected internal virtual Object CloneAsset()
    {
        Object copy = (Object)MemberwiseClone();
        typeof(Object).GetField("instanceID", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, ++lastInstanceID);
        return copy;
    }

    public static Object Instantiate(Object original)
    {
        if (original is GameObject go) return Cloner.Clone(go, null, null);
        if (original is Component c) return Cloner.Clone(c.gameObject, null, null).CloneOf(c);
        return original.CloneAsset();
    }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
    {
        if (original is GameObject go) return Cloner.Clone(go, position, rotation);
        if (original is Component c) return Cloner.Clone(c.gameObject, position, rotation).CloneOf(c);
        return original.CloneAsset();
    }

    public static void Destroy(Object obj) { Destroy(obj, 0f); }

    public static void Destroy(Object obj, float t)
    {
        if (IsNull(obj)) return;
        PlayerLoop.ScheduleDestroy(obj, Time.time + t);
    }

    public static void DestroyImmediate(Object obj)
    {
        if (IsNull(obj)) return;
        if (obj is GameObject go) go.DestroyNow();
        else if (obj is Component c) c.gameObject.RemoveComponent(c);
        else obj.destroyed = true;
    }

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null) go.transform.root.gameObject.keepOnLoad = true;
    }

    public static T FindObjectOfType<T>() where T : Object
    {
        return (T)FindObjectOfType(typeof(T));
    }

    public static Object FindObjectOfType(Type type)
    {
        Object[] all = FindObjectsOfType(type);
        return all.Length > 0 ? all[0] : null;
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
        return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);
    }

    public static Object[] FindObjectsOfType(Type type)
    {
        return GameObject.SceneComponents(type, false).ToArray();
    }
}

/// <summary>Clones a hierarchy the way the engine serializes it.</summary>
static class Cloner
{
    class Map : Dictionary<Object, Object>
    {
        public Object CloneOf(Object o) { return o != null && TryGetValue(o, out Object c) ? c : o; }
    }

    public static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
    {
        Map map = new Map();
        var pairs = new List<KeyValuePair<Component, Component>>();
        GameObject root = CloneObjects(original, map, pairs);
        foreach (var pair in pairs)
            if (!(pair.Key is Transform))
                CopyFields(pair.Key, pair.Value, map, !(pair.Key is MonoBehaviour));
        root.name = original.name + "(Clone)";
        root.transform.localPosition = position ?? original.transform.position;
        root.transform.localRotation = rotation ?? original.transform.rotation;
        root.lastClone = map;
        PlayerLoop.Activate(root);
        return root;
    }

    public static Object CloneOf(this GameObject clone, Object original)
    {
        return ((Map)clone.lastClone).CloneOf(original);
    }

    static GameObject CloneObjects(GameObject original, Map map, List<KeyValuePair<Component, Component>> pairs)
    {
        GameObject copy = new GameObject(original.name, original.transform.GetType());
        map[original] = copy;
        copy.tag = original.tag;
        copy.layer = original.layer;
        copy.SetActiveQuietly(original.activeSelf);
        Transform t = original.transform, ct = copy.transform;
        map[t] = ct;
        ct.localPosition = t.localPosition;
        ct.localRotation = t.localRotation;
        ct.localScale = t.localScale;
        foreach (Component c in original.components)
        {
            if (c is Transform) { pairs.Add(new KeyValuePair<Component, Component>(c, ct)); continue; }
            Component cc = copy.AttachQuietly(c.GetType());
            map[c] = cc;
            pairs.Add(new KeyValuePair<Component, Component>(c, cc));
        }
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject child = CloneObjects(t.GetChild(i).gameObject, map, pairs);
            child.transform.SetParentQuietly(ct);
        }
        return copy;
    }

    static readonly HashSet<Type> Bookkeeping = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

    static bool Serialized(FieldInfo f, bool allFields)
    {
        if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
        if (!allFields && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
        return SerializableType(f.FieldType);
    }

    static bool SerializableType(Type t)
    {
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
        if (typeof(Object).IsAssignableFrom(t)) return true;
        if (t.IsArray) return SerializableType(t.GetElementType());
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
        return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IDictionary).IsAssignableFrom(t);
    }

    /// <summary>Copies the serialized fields; engine components (allFields) keep all of theirs.</summary>
    static void CopyFields(object from, object to, Map map, bool allFields)
    {
        if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        for (Type type = from.GetType(); type != null && !Bookkeeping.Contains(type); type = type.BaseType)
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (Serialized(f, allFields || type.Assembly == typeof(Object).Assembly))
                    f.SetValue(to, CopyValue(f.GetValue(from), map, allFields));
    }

    static object CopyValue(object value, Map map, bool allFields)
    {
        if (value == null || value is string || value.GetType().IsValueType) return value;
        if (value is Object o) return map.CloneOf(o);
        if (value is Array a)
        {
            Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
            for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, allFields), i);
            return copy;
        }
        if (value is IList list)
        {
            IList copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list) copy.Add(CopyValue(item, map, allFields));
            return copy;
        }
        object instance = Activator.CreateInstance(value.GetType(), true);
        CopyFields(value, instance, map, allFields);
        return instance;
    }
}
