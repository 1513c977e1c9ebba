// Stand-in for the Flurry Analytics plug-in (Analytics.Flurry) and its MonoSingleton base.
// The real Flurry SDK is not available here: events are only written to the log.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// One instance of T per game: found in the scene, or made on a new GameObject that survives scene loads.
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour, new()
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
            }
            return instance;
        }
    }
}

namespace Analytics
{
    public class Flurry : MonoSingleton<Flurry>
    {
        public void LogEvent(string eventName)
        {
            Debug.Log("Flurry event: " + eventName);
        }

        public void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            StringBuilder line = new StringBuilder("Flurry event: ").Append(eventName);
            if (parameters != null && parameters.Count > 0)
            {
                string separator = " {";
                foreach (KeyValuePair<string, string> pair in parameters)
                {
                    line.Append(separator).Append(pair.Key).Append('=').Append(pair.Value);
                    separator = ", ";
                }
                line.Append('}');
            }
            Debug.Log(line.ToString());
        }
    }
}
