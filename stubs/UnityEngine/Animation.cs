// Stand-in for Unity's animation API (the engine is not available here): no clips are sampled; states
// keep their time, which runs with scaled game time (Time.time) from when they start, one second long.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        string stateName; // null until a state starts
        float startTime, startNormalizedTime;
        float speedValue = 1f;

        /// <summary>How fast states run: 1 is normal speed.</summary>
        public float speed
        {
            get { return speedValue; }
            set { Rebase(); speedValue = value; }
        }

        float NormalizedTime()
        {
            return stateName == null ? 0f : startNormalizedTime + (Time.time - startTime) * speedValue / AnimatorStateInfo.StateLength;
        }

        void Rebase()
        {
            startNormalizedTime = NormalizedTime();
            startTime = Time.time;
        }

        void StartState(string state, float normalizedTime)
        {
            stateName = state;
            startNormalizedTime = normalizedTime;
            startTime = Time.time;
        }

        /// <summary>Starts the state of the trigger's name from its beginning.</summary>
        public void SetTrigger(string name) { StartState(name, 0f); }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }

        /// <summary>Starts the state at normalizedTime; without one (-Infinity) a state already playing goes on.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateName == this.stateName) return;
                normalizedTime = 0f;
            }
            StartState(stateName, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateName, NormalizedTime());
        }

        T Get<T>(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { return Get<int>(name); }
    }

    public struct AnimatorStateInfo
    {
        internal const float StateLength = 1f;
        readonly string stateName;
        readonly float normalized;

        internal AnimatorStateInfo(string stateName, float normalizedTime)
        {
            this.stateName = stateName;
            normalized = normalizedTime;
        }

        /// <summary>Time in the state as a fraction of its length: 0 at the start, 1 at the end, more after it.</summary>
        public float normalizedTime { get { return normalized; } }
        public float length { get { return StateLength; } }

        /// <summary>Whether this is the state of that name (also as "Base Layer.name").</summary>
        public bool IsName(string name)
        {
            return stateName != null && (name == stateName || name == "Base Layer." + stateName);
        }
    }

    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        List<AnimationState> order = new List<AnimationState>();

        /// <summary>The state of the clip of that name, made on first ask.</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                if (!states.TryGetValue(name, out s))
                {
                    s = new AnimationState(name);
                    states[name] = s;
                    order.Add(s);
                }
                return s;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in order)
                    if (s.enabled) return true;
                return false;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState s;
            return states.TryGetValue(name, out s) && s.enabled;
        }

        /// <summary>Plays the first state there is.</summary>
        public bool Play() { return order.Count > 0 && Play(order[0].name); }

        /// <summary>Plays the state and stops the others; a state already playing is not rewound.</summary>
        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            foreach (AnimationState s in order)
                if (s != target && s.enabled) s.Stop();
            target.weight = 1f;
            target.enabled = true;
            return true;
        }

        /// <summary>Plays the state; the fade is not blended, the others stop at once.</summary>
        public void CrossFade(string animation) { Play(animation); }

        public void CrossFade(string animation, float fadeLength) { Play(animation); }

        /// <summary>Stops every state and rewinds it.</summary>
        public void Stop()
        {
            foreach (AnimationState s in order) s.Stop();
        }

        public void Stop(string name)
        {
            AnimationState s;
            if (states.TryGetValue(name, out s)) s.Stop();
        }
    }

    public class AnimationState
    {
        float baseTime, clockStart, speedValue = 1f;
        bool playing;

        internal AnimationState(string name) { this.name = name; length = 1f; }

        public string name { get; set; }
        public float length { get; internal set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }

        float Now() { return playing ? baseTime + (Time.time - clockStart) * speedValue : baseTime; }

        void Rebase()
        {
            baseTime = Now();
            clockStart = Time.time;
        }

        /// <summary>A state that does not loop stops and rewinds when it has run past its end.</summary>
        void Advance()
        {
            if (!playing || wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever) return;
            float t = Now();
            if (speedValue >= 0f ? t >= length : t <= 0f) Stop();
        }

        internal void Stop()
        {
            playing = false;
            baseTime = 0f;
            clockStart = Time.time;
        }

        public bool enabled
        {
            get { Advance(); return playing; }
            set { Advance(); Rebase(); playing = value; }
        }

        public float time
        {
            get { Advance(); return Now(); }
            set { baseTime = value; clockStart = Time.time; }
        }

        public float normalizedTime
        {
            get { return time / length; }
            set { time = value * length; }
        }

        public float speed
        {
            get { return speedValue; }
            set { Advance(); Rebase(); speedValue = value; }
        }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }

        public Keyframe(float time, float value) : this() { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve() { preWrapMode = postWrapMode = WrapMode.ClampForever; }

        public AnimationCurve(params Keyframe[] keys) : this() { this.keys = keys; }

        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        /// <summary>The keys, sorted by time.</summary>
        public Keyframe[] keys
        {
            get { return keyList.ToArray(); }
            set
            {
                var list = new List<Keyframe>(value ?? new Keyframe[0]);
                // a stable sort, so keys of equal time keep their order
                keyList = new List<Keyframe>(System.Linq.Enumerable.OrderBy(list, k => k.time));
            }
        }

        public int length { get { return keyList.Count; } }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        /// <summary>Adds the key in time order and returns its index, or -1 when a key has that time already.</summary>
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < keyList.Count && keyList[i].time < key.time) i++;
            if (i < keyList.Count && keyList[i].time == key.time) return -1;
            keyList.Insert(i, key);
            return i;
        }

        /// <summary>The value at time: straight lines between keys, held at the ends (or looped, as the wrap modes say).</summary>
        public float Evaluate(float time)
        {
            int n = keyList.Count;
            if (n == 0) return 0f;
            float first = keyList[0].time, last = keyList[n - 1].time, span = last - first;
            if (time < first) time = Wrap(time, first, span, preWrapMode);
            else if (time > last) time = Wrap(time, first, span, postWrapMode);
            if (time <= first) return keyList[0].value;
            if (time >= last) return keyList[n - 1].value;
            int i = 1;
            while (keyList[i].time < time) i++;
            Keyframe a = keyList[i - 1], b = keyList[i];
            float dt = b.time - a.time;
            return dt <= 0f ? b.value : a.value + (b.value - a.value) * (time - a.time) / dt;
        }

        static float Wrap(float time, float first, float span, WrapMode mode)
        {
            if (span <= 0f) return first;
            float t = time - first;
            if (mode == WrapMode.Loop) return first + (t - (float)Math.Floor(t / span) * span);
            if (mode == WrapMode.PingPong)
            {
                float r = t - (float)Math.Floor(t / (2f * span)) * 2f * span;
                return first + (r <= span ? r : 2f * span - r);
            }
            return time;
        }
    }
}
