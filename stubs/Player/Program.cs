// Stand-in for the Unity player, the host program (the engine is not available here): it registers the
// scenes and prefabs, loads MenuScene, runs frames at 50 per second of game time and carries out the
// steps a user types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    public static void Main(string[] args)
    {
        var steps = new List<string>();
        string prefs = "PlayerPrefs.txt";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--prefs") prefs = args[++i];
            else steps.Add(args[i]);
        }
        Start(prefs);
        Steps(string.Join(" ", steps));
        PlayerPrefs.Save();
    }

    /// <summary>Carries out the steps as typed: a step is a word and the arguments up to the next step word.</summary>
    public static void Steps(string typed)
    {
        string[] words = { "wait", "click", "key", "slide", "drag", "touch", "tilt", "drive", "screen" };
        var current = new List<string>();
        foreach (string word in typed.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (words.Contains(word) && current.Count > 0)
            {
                Run(current.ToArray());
                current.Clear();
            }
            current.Add(word);
        }
        if (current.Count > 0) Run(current.ToArray());
    }

    /// <summary>Starts the player: a clean engine, the scenes and prefabs registered, MenuScene loaded.</summary>
    public static void Start(string prefsFile)
    {
        PlayerLoop.Reset();
        PlayerPrefs.FilePath = prefsFile;
        Scenes.Register();
        PlayerLoop.LoadScene("MenuScene");
        PlayerLoop.Frame();
    }

    public static void Frames(float seconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds / Time.fixedDeltaTime) && !Application.isQuitting; i++)
            PlayerLoop.Frame();
    }

    /// <summary>Carries out one step: wait, click, key, slide, drag, touch, tilt, drive or screen.</summary>
    public static void Run(params string[] step)
    {
        Console.WriteLine("> " + string.Join(" ", step));
        switch (step[0])
        {
            case "wait":
                Frames(Number(step[1]));
                break;
            case "click":
                Click(step[1], step.Skip(2).ToArray());
                PlayerLoop.Frame();
                break;
            case "key":
                KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), step[1]);
                Input.SetKey(key, true);
                PlayerLoop.Frame();
                Input.SetKey(key, false);
                PlayerLoop.Frame();
                break;
            case "slide":
                Slide(step[1], Number(step[2]));
                PlayerLoop.Frame();
                break;
            case "drag":
                Drag(Number(step[1]));
                break;
            case "touch":
                Hold(Number(step[1]), Number(step[2]));
                break;
            case "tilt":
                Tilt(Number(step[1]));
                break;
            case "drive":
                Drive(Number(step[1]));
                break;
            case "screen":
                Console.Write(Screen());
                break;
            default:
                Console.WriteLine("unknown step: " + step[0]);
                break;
        }
    }

    static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static MonoBehaviour Holder(string typeName)
    {
        return Resources.FindObjectsOfTypeAll<MonoBehaviour>()
            .FirstOrDefault(b => b.GetType().Name == typeName && b.gameObject.activeInHierarchy);
    }

    /// <summary>A button: calls the public method of the active object holding the type.</summary>
    public static void Click(string target, params string[] args)
    {
        string[] parts = target.Split('.');
        MonoBehaviour holder = Holder(parts[0]);
        MethodInfo method = holder == null ? null : holder.GetType().GetMethods()
            .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length >= args.Length);
        if (method == null)
        {
            Console.WriteLine("no active " + target);
            return;
        }
        ParameterInfo[] ps = method.GetParameters();
        object[] values = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            values[i] = i < args.Length ? Argument(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
        try { method.Invoke(holder, values); }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    static object Argument(string arg, Type type)
    {
        if (type == typeof(bool)) return bool.Parse(arg);
        if (type == typeof(int)) return int.Parse(arg, CultureInfo.InvariantCulture);
        if (type == typeof(float)) return Number(arg);
        if (type == typeof(string)) return arg;
        GameObject go = Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == arg);
        if (go == null) throw new ArgumentException("no scene object " + arg);
        return type == typeof(GameObject) ? (object)go : go.GetComponent(type);
    }

    /// <summary>A finger moves the active slider of the name to the value.</summary>
    static void Slide(string name, float value)
    {
        Slider slider = UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.name == name);
        if (slider == null) Console.WriteLine("no active slider " + name);
        else slider.value = value;
    }

    /// <summary>One finger held on the screen at the share of its width for the seconds, then lifted.</summary>
    static void Hold(float x, float seconds)
    {
        Vector2 position = new Vector2(x * UnityEngine.Screen.width, UnityEngine.Screen.height / 2f);
        for (int i = 0; i < Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i++)
        {
            Input.touches = new[] { new Touch { position = position, phase = i == 0 ? TouchPhase.Began : TouchPhase.Stationary } };
            PlayerLoop.Frame();
        }
        Input.touches = new[] { new Touch { position = position, phase = TouchPhase.Ended } };
        PlayerLoop.Frame();
        Input.touches = new Touch[0];
    }

    /// <summary>The device, held upright, turned in the screen's plane until gravity's share along the screen's width is x.</summary>
    static void Tilt(float x)
    {
        Input.acceleration = new Vector3(x, -Mathf.Sqrt(Mathf.Max(0f, 1f - x * x)), 0f);
    }

    /// <summary>A finger drag over the car view of the garage.</summary>
    static void Drag(float dx)
    {
        CarView view = (CarView)Holder("CarView");
        if (view == null) return;
        view.OnPointerDown(new PointerEventData(null));
        Input.touches = new[] { new Touch { phase = TouchPhase.Moved, deltaPosition = new Vector2(dx, 0f) } };
        PlayerLoop.Frame();
        Input.touches = new Touch[0];
        view.OnPointerUp(new PointerEventData(null));
        PlayerLoop.Frame();
    }

    /// <summary>Hands on the wheel: the arrow keys steer the player's car toward its target when it is off
    /// the nose by more than a share of its distance ahead.</summary>
    static void Drive(float seconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i++)
        {
            Driver player = GameLogic.Instance != null ? GameLogic.Instance.PlayerVehicle : null;
            if (player != null && player.Target != null)
            {
                Vector3 local = player.transform.InverseTransformPoint(player.Target.position);
                Input.SetKey(KeyCode.UpArrow, true);
                float margin = Mathf.Max(0f, 0.3f * local.z);
                Input.SetKey(KeyCode.LeftArrow, local.x < -margin);
                Input.SetKey(KeyCode.RightArrow, local.x > margin);
            }
            PlayerLoop.Frame();
        }
        Input.SetKey(KeyCode.UpArrow, false);
        Input.SetKey(KeyCode.LeftArrow, false);
        Input.SetKey(KeyCode.RightArrow, false);
    }

    /// <summary>Each active and enabled Text as "name: text", then the active menus, panels, stars, result buttons and notices.</summary>
    public static string Screen()
    {
        StringBuilder b = new StringBuilder();
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled))
            b.AppendLine(t.name + ": " + t.text);
        var panels = Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject)
            .Where(g => g.activeInHierarchy && g.GetComponent<Text>() == null && Regex.IsMatch(g.name, "Menu|Panel|Selector|Lock|Star[0-9]|RestartButton|DoubleRewardButton|WrongCheckpoint"))
            .Select(g => g.name);
        b.AppendLine("panels: " + string.Join(", ", panels));
        return b.ToString();
    }
}
