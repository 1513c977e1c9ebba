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

    /// <summary>A fresh start: no profile singletons, a new PlayerPrefs file, MenuScene loaded.</summary>
    public static void Start(string prefs = null)
    {
        Prefs = prefs ?? Path.GetTempFileName();
        if (prefs == null) File.Delete(Prefs);
        foreach (Type t in new[] { typeof(PlayerProfile), typeof(GameSettings), typeof(CareerSettings) })
            t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Host.Start(Prefs);
    }

    /// <summary>Runs the steps as typed on the command line.</summary>
    public static void Steps(string steps)
    {
        string[] words = { "wait", "click", "key", "drag", "drive", "screen" };
        var step = new System.Collections.Generic.List<string>();
        foreach (string w in steps.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (words.Contains(w) && step.Count > 0) { Host.Run(step.ToArray()); step.Clear(); }
            step.Add(w);
        }
        if (step.Count > 0) Host.Run(step.ToArray());
    }

    public static GameObject Find(string name)
    {
        return Resources.FindObjectsOfTypeAll<Transform>().Select(t => t.gameObject).First(g => g.name == name);
    }

    public static T Script<T>() where T : UnityEngine.Object
    {
        return Resources.FindObjectsOfTypeAll<T>().First();
    }
}
