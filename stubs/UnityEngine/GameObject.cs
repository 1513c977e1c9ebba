// Stand-in for Unity's GameObject, Component, Behaviour and MonoBehaviour (the engine is not available
// here): components, activation, messages by name and coroutines, run by PlayerLoop as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

public sealed class GameObject : Object
{
    internal static readonly List<GameObject> scene = new List<GameObject>();
    internal readonly List<Component> components = new List<Component>();
    internal bool keepOnLoad, isAsset;
    internal object lastClone;
    bool activeSelfValue = true;

    public string tag = "Untagged";
    public int layer;

    public GameObject() : this("New Game Object") { }

    public GameObject(string name) : this(name, typeof(Transform)) { }

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
        AttachQuietly(transformType);
        scene.Add(this);
        foreach (Type t in components)
            if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    public Transform transform { get { return (Transform)components[0]; } }
    public GameObject gameObject { get { return this; } }
    public Renderer renderer { get { return GetComponent<Renderer>(); } }

    public bool activeSelf { get { return activeSelfValue; } }
    public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

    public bool activeInHierarchy
    {
        get { return activeSelfValue && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
    }

    public void SetActive(bool value)
    {
        if (value == activeSelfValue) return;
        bool was = activeInHierarchy;
        activeSelfValue = value;
        if (was && !activeInHierarchy) PlayerLoop.Deactivate(this);
        else if (!was && activeInHierarchy) PlayerLoop.Activate(this);
    }

    internal void SetActiveQuietly(bool value) { activeSelfValue = value; }

    internal Component AttachQuietly(Type type)
    {
        Component c = (Component)Activator.CreateInstance(type, true);
        c.owner = this;
        components.Add(c);
        return c;
    }

    public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

    public Component AddComponent(string className)
    {
        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className) ?? a.GetType("UnityEngine." + className))
            .FirstOrDefault(t => t != null);
        return type == null ? null : AddComponent(type);
    }

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
            foreach (Type needed in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                if (needed != null && GetComponent(needed) == null) AddComponent(needed);
        Component c = AttachQuietly(type);
        if (activeInHierarchy && !isAsset) PlayerLoop.Wake(c);
        return c;
    }

    internal void RemoveComponent(Component c)
    {
        PlayerLoop.Retire(c, activeInHierarchy);
        components.Remove(c);
        c.destroyed = true;
    }

    internal void DestroyNow()
    {
        if (destroyed) return;
        bool wasActive = activeInHierarchy;
        foreach (Transform child in transform.Cast<Transform>().ToList()) child.gameObject.DestroyNow();
        foreach (Component c in components) PlayerLoop.Retire(c, wasActive);
        if (transform.parent != null) transform.SetParentQuietly(null);
        scene.Remove(this);
        foreach (Component c in components) c.destroyed = true;
        destroyed = true;
    }

    public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

    public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }

    public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }

    public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

    public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        Collect(this, includeInactive, found);
        return found.ToArray();
    }

    static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
    {
        if (!includeInactive && !go.activeInHierarchy && !go.isAsset) return;
        found.AddRange(go.components.OfType<T>());
        foreach (Transform child in go.transform) Collect(child.gameObject, includeInactive, found);
    }

    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
        bool received = false;
        foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            received |= PlayerLoop.Invoke(b, methodName, value);
        if (!received && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }

    /// <summary>The components of the scene (not of prefabs), optionally with inactive objects.</summary>
    internal static List<Object> SceneComponents(Type type, bool includeInactive)
    {
        var found = new List<Object>();
        foreach (GameObject go in scene.ToList())
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
            if (type.IsInstanceOfType(go)) found.Add(go);
            foreach (Component c in go.components)
                if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
        }
        return found;
    }

    public static GameObject Find(string name)
    {
        if (name.Contains("/"))
        {
            string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            GameObject root = scene.FirstOrDefault(g => g.name == parts[0] && g.transform.parent == null && g.activeInHierarchy);
            Transform t = root == null ? null : root.transform.Find(parts[1]);
            return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
        }
        return scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

    public static GameObject[] FindGameObjectsWithTag(string tag)
    {
        return scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }
}

public class Component : Object
{
    internal GameObject owner;
    internal bool awoken, started;

    public GameObject gameObject { get { return owner; } }
    public Transform transform { get { return owner.transform; } }
    public override string name { get { return owner.name; } set { owner.name = value; } }
    public string tag { get { return owner.tag; } set { owner.tag = value; } }

    public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
    public Collider collider { get { return GetComponent<Collider>(); } }
    public Renderer renderer { get { return GetComponent<Renderer>(); } }
    public Animation animation { get { return GetComponent<Animation>(); } }

    public T GetComponent<T>() { return owner.GetComponent<T>(); }
    public Component GetComponent(Type type) { return owner.GetComponent(type); }
    public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
    public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
    public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
    public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            T c = t.gameObject.GetComponent<T>();
            if (c != null) return c;
        }
        return default(T);
    }

    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        owner.SendMessage(methodName, value, options);
    }
}

public class Behaviour : Component
{
    bool enabledValue = true;

    public bool enabled
    {
        get { return enabledValue; }
        set
        {
            if (value == enabledValue) return;
            enabledValue = value;
            if (awoken && owner.activeInHierarchy && !destroyed)
                PlayerLoop.Invoke(this, value ? "OnEnable" : "OnDisable", null);
        }
    }

    public bool isActiveAndEnabled { get { return enabledValue && owner != null && owner.activeInHierarchy; } }
}

public class Coroutine : YieldInstruction
{
    internal readonly IEnumerator routine;
    internal readonly MonoBehaviour owner;
    internal bool done;
    internal YieldInstruction wait;
    internal int frame;
    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) { return PlayerLoop.StartCoroutine(this, routine); }
}
