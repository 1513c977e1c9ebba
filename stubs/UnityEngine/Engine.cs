// Stand-in for Unity's Debug, PlayerPrefs, Resources, TextAsset, Screen, SystemInfo and the script
// attributes (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine;

public static class Debug
{
    public static bool isDebugBuild = false;
    public static void Log(object message) { Console.WriteLine(message); }
    public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
    public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    public static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
    public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
}

/// <summary>The player's preferences, kept in one file whose path the host sets.</summary>
public static class PlayerPrefs
{
    static Dictionary<string, string> values;
    static string file = "PlayerPrefs.txt";

    public static string FilePath
    {
        get { return file; }
        set { file = value; values = null; }
    }

    static Dictionary<string, string> Values
    {
        get
        {
            if (values == null)
            {
                values = new Dictionary<string, string>();
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
            }
            return values;
        }
    }

    static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

    static string Unescape(string s)
    {
        StringBuilder b = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\\' && i + 1 < s.Length)
            {
                char n = s[++i];
                c = n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n;
            }
            b.Append(c);
        }
        return b.ToString();
    }


    public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
    public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
    public static void SetString(string key, string value) { Values[key] = value; }

    public static int GetInt(string key, int defaultValue = 0)
    {
        string s;
        int v;
        return Values.TryGetValue(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
    }

    public static float GetFloat(string key, float defaultValue = 0f)
    {
        string s;
        float v;
        return Values.TryGetValue(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
    }

    public static string GetString(string key, string defaultValue = "")
    {
        string s;
        return Values.TryGetValue(key, out s) ? s : defaultValue;
    }

    public static void Save()
    {
        File.WriteAllLines(file, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
    }
}

public class TextAsset : Object
{
    public byte[] bytes { get; internal set; }
    public string text { get { return Encoding.UTF8.GetString(bytes); } }
}

/// <summary>Loads the output's Resources/ files as text assets, the host's prefabs, and blank placeholders for art.</summary>
public static class Resources
{
    static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

    public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

    public static Object Load(string path) { return Load(path, typeof(Object)); }

    public static Object Load(string path, Type type)
    {
        GameObject prefab = PlayerLoop.Prefab(path);
        if (prefab != null && type.IsAssignableFrom(typeof(GameObject))) return prefab;
        if (type == typeof(TextAsset) || type == typeof(Object))
        {
            string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file != null) return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
            if (type == typeof(TextAsset)) return null;
        }
        if (type == typeof(GameObject) || type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || type == typeof(Object)) return null;
        Object placeholder = (Object)Activator.CreateInstance(type, true);
        placeholder.name = path;
        return placeholder;
    }

    public static T[] FindObjectsOfTypeAll<T>() where T : Object
    {
        return GameObject.SceneComponents(typeof(T), true).Cast<T>().ToArray();
    }

    public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1f }; }

    public static void UnloadAsset(Object assetToUnload) { }
}

public static class SleepTimeout
{
    public const int NeverSleep = -1;
    public const int SystemSetting = -2;
}

public static class Screen
{
    public static int sleepTimeout = SleepTimeout.SystemSetting;
    public static int width = 1280;
    public static int height = 720;
}

public static class SystemInfo
{
    public static int processorCount { get { return Environment.ProcessorCount; } }
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public class HideInInspector : Attribute { }

[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class SpaceAttribute : Attribute
{
    public readonly float height;
    public SpaceAttribute(float height) { this.height = height; }
}

[AttributeUsage(AttributeTargets.Field)]
public class RangeAttribute : Attribute
{
    public readonly float min, max;
    public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
    public Type m_Type0, m_Type1, m_Type2;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
}

[AttributeUsage(AttributeTargets.Class)]
public class AddComponentMenu : Attribute
{
    public AddComponentMenu(string menuName) { }
}
