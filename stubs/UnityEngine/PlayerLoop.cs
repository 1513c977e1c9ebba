// Stand-in for the Unity player's loop (the engine is not available here): scenes registered by name,
// the life cycle (Awake, OnEnable, Start, FixedUpdate, Update, coroutines, LateUpdate, OnDisable,
// OnDestroy) and the frame, one fixed step of 1/50 s of game time, as the host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class PlayerLoop
{
    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    static readonly List<Coroutine> coroutines = new List<Coroutine>();
    static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
    static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
    static int building;
    static string pendingLevel;
    static AsyncOperation pendingOperation;
    static float loadLeft, fixedTime;

    /// <summary>How long an async load takes, in seconds of frames.</summary>
    const float AsyncLoadSeconds = 0.3f;

    /// <summary>The scene loaded last.</summary>
    public static string LoadedLevel { get; private set; }

    /// <summary>Registers a scene: the build makes its objects, which wake once all are made.</summary>
    public static void RegisterScene(string name, Action build) { scenes[name] = build; }

    /// <summary>Registers a prefab for Resources.Load under the path; it never wakes itself.</summary>
    public static void RegisterPrefab(string path, Func<GameObject> build)
    {
        building++;
        GameObject root = build();
        building--;
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.isAsset = true;
            GameObject.scene.Remove(t.gameObject);
        }
        prefabs[path] = root;
    }

    internal static GameObject Prefab(string path)
    {
        GameObject go;
        return prefabs.TryGetValue(path, out go) ? go : null;
    }

    /// <summary>Destroys the current scene's objects (but those kept on load) and builds the named one.</summary>
    public static void LoadScene(string name)
    {
        Action build;
        if (!scenes.TryGetValue(name, out build))
        {
            Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
            return;
        }
        foreach (GameObject go in GameObject.scene.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
            go.DestroyNow();
        pendingDestroys.Clear();
        LoadedLevel = name;
        Time.levelLoadTime = Time.time;
        int before = GameObject.scene.Count;
        building++;
        try { build(); }
        finally { building--; }
        foreach (GameObject go in GameObject.scene.Skip(before).Where(g => g.transform.parent == null).ToList())
            Activate(go);
    }

    internal static void RequestLoad(string name, AsyncOperation operation)
    {
        pendingLevel = name;
        pendingOperation = operation;
        loadLeft = operation != null ? AsyncLoadSeconds : 0f;
    }

    /// <summary>Runs one frame: fixed step, Update, coroutines, LateUpdate, end of frame.</summary>
    public static void Frame()
    {
        float dt = Time.fixedDeltaTime;
        Time.unscaledDeltaTime = dt;
        Time.realtimeSinceStartup += dt;
        Time.frameCount++;
        Time.frameDeltaTime = dt * Time.timeScale;
        Time.time += Time.frameDeltaTime;
        Time.deltaTime = Time.frameDeltaTime;

        RunStarts();
        fixedTime += Time.frameDeltaTime;
        while (Time.timeScale > 0f && fixedTime >= dt - 1e-6f)
        {
            fixedTime -= dt;
            Time.deltaTime = dt;
            Each("FixedUpdate");
            Physics.Simulate(dt);
            Time.deltaTime = Time.frameDeltaTime;
        }
        RunStarts();
        Each("Update");
        Resume(false);
        Each("LateUpdate");
        Resume(true);

        foreach (var pending in pendingDestroys.Where(p => p.Value <= Time.time).ToList())
        {
            pendingDestroys.Remove(pending);
            Object.DestroyImmediate(pending.Key);
        }
        if (pendingLevel != null && loadLeft > 1e-4f)
        {
            // an async load goes on over the frames, its progress rising; the scene switches when it is done
            pendingOperation.progress = 1f - loadLeft / AsyncLoadSeconds;
            loadLeft -= Time.unscaledDeltaTime;
        }
        else if (pendingLevel != null)
        {
            string level = pendingLevel;
            AsyncOperation operation = pendingOperation;
            pendingLevel = null;
            LoadScene(level);
            if (operation != null) operation.progress = 1f;
        }
    }

    internal static void ScheduleDestroy(Object obj, float when)
    {
        pendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
    }

    static IEnumerable<MonoBehaviour> Live()
    {
        return GameObject.scene.ToList().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());
    }

    static void RunStarts()
    {
        foreach (MonoBehaviour b in Live().Where(b => !b.started && b.awoken).ToList())
            if (b.isActiveAndEnabled && !b.destroyed && !b.started)
            {
                b.started = true;
                Invoke(b, "Start", null);
            }
    }

    static void Each(string message)
    {
        foreach (MonoBehaviour b in Live().ToList())
            if (b.started && b.isActiveAndEnabled && !b.destroyed) Invoke(b, message, null);
    }

    /// <summary>Wakes the components of an object that has become active, and its children.</summary>
    internal static void Activate(GameObject go)
    {
        if (building > 0 || go.isAsset || !go.activeInHierarchy) return;
        foreach (Component c in go.components.ToList()) Wake(c);
        foreach (Transform child in go.transform) Activate(child.gameObject);
    }

    internal static void Wake(Component c)
    {
        if (building > 0 || c.destroyed) return;
        if (!c.awoken)
        {
            c.awoken = true;
            Invoke(c, "Awake", null);
        }
        Behaviour b = c as Behaviour;
        if (b != null && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Invoke(c, "OnEnable", null);
    }

    internal static void Deactivate(GameObject go)
    {
        foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        foreach (Component c in go.components.ToList())
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.enabled && c.awoken) Invoke(c, "OnDisable", null);
            if (c is MonoBehaviour m) StopCoroutines(m, null);
        }
    }

    /// <summary>A component goes: OnDisable when it was enabled on an active object, then OnDestroy.</summary>
    internal static void Retire(Component c, bool wasActive)
    {
        if (c.destroyed) return;
        Behaviour b = c as Behaviour;
        if (wasActive && b != null && b.enabled && c.awoken) Invoke(c, "OnDisable", null);
        if (c.awoken) Invoke(c, "OnDestroy", null);
        if (c is MonoBehaviour m) StopCoroutines(m, null);
    }

    /// <summary>Calls a message (public or private) by name; false when the component has none.</summary>
    internal static bool Invoke(Component target, string name, object value)
    {
        if (!(target is MonoBehaviour)) return false;
        Type type = target.GetType();
        string key = type.FullName + "." + name;
        MethodInfo m;
        if (!methods.TryGetValue(key, out m))
        {
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            methods[key] = m;
        }
        if (m == null) return false;
        object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
        object result;
        try { result = m.Invoke(target, args); }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
            return true;
        }
        if (result is IEnumerator routine) StartCoroutine((MonoBehaviour)target, routine);
        return true;
    }

    internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
    {
        Coroutine c = new Coroutine(owner, routine);
        if (!owner.gameObject.activeInHierarchy)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
            c.done = true;
            return c;
        }
        coroutines.Add(c);
        Step(c);
        return c;
    }

    internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
    {
        foreach (Coroutine c in coroutines.Where(c => c.owner == (object)owner && (routine == null || c.routine == routine)))
            c.done = true;
    }

    /// <summary>Advances a coroutine to its next yield.</summary>
    static void Step(Coroutine c)
    {
        c.frame = Time.frameCount;
        bool more;
        try { more = c.routine.MoveNext(); }
        catch (Exception e)
        {
            Debug.LogException(e);
            more = false;
        }
        if (!more)
        {
            c.done = true;
            return;
        }
        object y = c.routine.Current;
        c.wait = y as YieldInstruction;
        if (y is IEnumerator nested) c.wait = StartCoroutine(c.owner, nested);
        if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
    }

    static void Resume(bool endOfFrame)
    {
        foreach (Coroutine c in coroutines.ToList())
        {
            if (c.done || c.owner.destroyed || (c.wait is WaitForEndOfFrame) != endOfFrame) continue;
            if (!endOfFrame && c.frame == Time.frameCount) continue;
            if (c.wait is WaitForSeconds w && Time.time < w.until - 1e-5f) continue;
            if (c.wait is Coroutine inner && !inner.done) continue;
            if (c.wait is AsyncOperation op && !op.isDone) continue;
            Step(c);
        }
        coroutines.RemoveAll(c => c.done || c.owner.destroyed);
    }

    /// <summary>Clears the whole engine state, as at quitting: no scene, no prefabs, time at zero.</summary>
    public static void Reset()
    {
        foreach (GameObject go in GameObject.scene.Where(g => g.transform.parent == null).ToList()) go.DestroyNow();
        GameObject.scene.Clear();
        prefabs.Clear();
        scenes.Clear();
        coroutines.Clear();
        pendingDestroys.Clear();
        pendingLevel = null;
        fixedTime = 0f;
        Time.Reset();
        Input.Reset();
        Random.InitState(0);
    }
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    internal float until;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public sealed class WaitForEndOfFrame : YieldInstruction { }

public class AsyncOperation : YieldInstruction
{
    public float progress { get; internal set; }
    public bool isDone { get { return progress >= 1f; } }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float fixedDeltaTime = 0.02f;
    public static float timeScale = 1f;
    public static float realtimeSinceStartup { get; internal set; }
    public static int frameCount { get; internal set; }
    public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
    internal static float levelLoadTime, frameDeltaTime;

    internal static void Reset()
    {
        time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = levelLoadTime = frameDeltaTime = 0f;
        frameCount = 0;
        timeScale = 1f;
        fixedDeltaTime = 0.02f;
    }
}

public static class Application
{
    public static int targetFrameRate = -1;
    public static bool isQuitting { get; private set; }
    public static string loadedLevelName { get { return PlayerLoop.LoadedLevel; } }

    public static void LoadLevel(string name) { PlayerLoop.RequestLoad(name, null); }

    public static AsyncOperation LoadLevelAsync(string name)
    {
        AsyncOperation operation = new AsyncOperation();
        PlayerLoop.RequestLoad(name, operation);
        return operation;
    }

    public static void Quit()
    {
        Debug.Log("Application.Quit");
        isQuitting = true;
    }
}
