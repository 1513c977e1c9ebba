// Stand-in for Unity's animation API (the engine is not available here): no clips are sampled; an Animator's
// state runs with scaled game time (Time.time) from when it starts, one second long; an Animation's states keep the time set.
using System.Collections.Generic;

namespace UnityEngine;

public enum WrapMode { Once = 1 }

public class Animator : Behaviour
{
    bool playing; // false until a state starts
    float startTime, startNormalizedTime;

    // Starts the state of the trigger's name from its beginning.
    public void SetTrigger(string name) => Play(name, -1, 0f);

    public void Play(string stateName, int layer, float normalizedTime)
    {
        playing = true;
        startNormalizedTime = normalizedTime;
        startTime = Time.time;
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
        new AnimatorStateInfo { normalizedTime = playing ? startNormalizedTime + (Time.time - startTime) : 0f };
}

public struct AnimatorStateInfo
{
    // Time in the state as a fraction of its length: 0 at the start, 1 at the end, more after it.
    public float normalizedTime { get; internal set; }
}

public class Animation : Behaviour
{
    Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

    // The state of the clip of that name, made on first ask.
    public AnimationState this[string name]
    {
        get
        {
            AnimationState s;
            if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState();
            return s;
        }
    }
}

public class AnimationState
{
    public float time { get; set; }
}

public class AnimationCurve
{
    readonly List<(float time, float value)> keys = new List<(float time, float value)>();

    public WrapMode preWrapMode { get; set; }
    public WrapMode postWrapMode { get; set; }

    // Adds the key in time order and returns its index, or -1 when a key has that time already.
    public int AddKey(float time, float value)
    {
        int i = 0;
        while (i < keys.Count && keys[i].time < time) i++;
        if (i < keys.Count && keys[i].time == time) return -1;
        keys.Insert(i, (time, value));
        return i;
    }

    // The value at time: straight lines between keys, held at the ends.
    public float Evaluate(float time)
    {
        int n = keys.Count;
        if (n == 0) return 0f;
        if (time <= keys[0].time) return keys[0].value;
        if (time >= keys[n - 1].time) return keys[n - 1].value;
        int i = 1;
        while (keys[i].time < time) i++;
        var a = keys[i - 1];
        var b = keys[i];
        float dt = b.time - a.time;
        return dt <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / dt;
    }
}
