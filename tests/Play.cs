using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the host as the player would, from a fresh profile file.</summary>
static class Play
{
    public static string Prefs;
    public static StringWriter Log;

    /// <summary>A fresh start: no profile singletons, a new PlayerPrefs file, MenuScene loaded.</summary>
    public static void Start(string prefs = null)
    {
        Prefs = prefs ?? Path.GetTempFileName();
        if (prefs == null) File.Delete(Prefs);
        foreach (Type t in new[] { typeof(PlayerProfile), typeof(GameSettings), typeof(CareerSettings) })
            t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Log = new StringWriter();
        Console.SetOut(Log);
        Host.Start(Prefs);
    }

    /// <summary>Runs the steps as typed on the command line.</summary>
    public static void Steps(string steps) { Host.Steps(steps); }

    /// <summary>A quick race on GreenFields through the menus, the garage and the loading screen: the given steps
    /// in the quick race menu, the control scheme, then the seconds given on the map after the first.</summary>
    public static GameLogic QuickRace(string setup, float seconds, InputType scheme = InputType.TouchAutoGas)
    {
        Start();
        Steps("click LanguageSelector.OnSelect click MenuLogic.OnBackMenu click MenuLogic.OnShowMenu QuickRaceMenu wait 0.1 " + setup +
            " click QuickRace.OnChangeMap 1 click QuickRace.OnSelect click MenuLogic.OnShowMenu GarageMenu wait 0.1 click Garage.OnStart");
        PlayerProfile.Instance.InputType = scheme;
        Steps("click MenuLogic.OnStartGame wait 1 wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        return GameLogic.Instance;
    }

    /// <summary>What the screen step prints.</summary>
    public static string Screen() { return Host.Screen(); }

    /// <summary>A scene object by name, or by a path "parent/child" from a named object.</summary>
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/', 2);
        GameObject go = Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject).First(g => g.name == parts[0]);
        return parts.Length == 1 ? go : go.transform.Find(parts[1]).gameObject;
    }

    public static T Script<T>() where T : UnityEngine.Object
    {
        return Resources.FindObjectsOfTypeAll<T>().First();
    }
}
