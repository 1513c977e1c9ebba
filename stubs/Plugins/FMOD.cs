// Stand-in for the FMOD Studio low-level API and its Unity integration (FMOD, FMOD.Studio).
// The real FMOD libraries are not available here: nothing is heard. Events are made by path,
// remember their state, volume, parameters and 3D attributes, and are listed so tests can read them.
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND
    }

    public struct VECTOR
    {
        public float x;
        public float y;
        public float z;
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position;
        public VECTOR velocity;
        public VECTOR forward;
        public VECTOR up;
    }

    public class System
    {
        static readonly System instance = new System();

        // Every event instance created, in order, so a test can see what sounds were made.
        public static readonly List<EventInstance> Instances = new List<EventInstance>();

        readonly Dictionary<string, EventDescription> descriptions = new Dictionary<string, EventDescription>();

        // There is one system here; create hands it out.
        public static RESULT create(out System system)
        {
            system = instance;
            return RESULT.OK;
        }

        // No banks are loaded: any "event:/..." path is taken as an event.
        public RESULT getEvent(string path, out EventDescription description)
        {
            description = null;
            if (string.IsNullOrEmpty(path))
                return RESULT.ERR_INVALID_PARAM;
            if (!path.StartsWith("event:/"))
                return RESULT.ERR_EVENT_NOTFOUND;
            if (!descriptions.TryGetValue(path, out description))
            {
                description = new EventDescription(path);
                descriptions.Add(path, description);
            }
            return RESULT.OK;
        }
    }

    public class EventDescription
    {
        public string Path { get; }

        internal EventDescription(string path)
        {
            Path = path;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance(Path);
            System.Instances.Add(instance);
            return RESULT.OK;
        }
    }

    public class EventInstance
    {
        readonly Dictionary<string, ParameterInstance> parameters = new Dictionary<string, ParameterInstance>();

        // The car's crash and impact sounds are one-shots: they end by themselves a second after they
        // start. The other events play until stopped.
        static readonly string[] oneShots = { "event:/CarSounds/Crashes", "event:/CarSounds/Impacts" };
        PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        float endTime;

        public string Path { get; }
        public PLAYBACK_STATE State
        {
            get { return state == PLAYBACK_STATE.PLAYING && Time.realtimeSinceStartup >= endTime ? PLAYBACK_STATE.STOPPED : state; }
            private set { state = value; }
        }
        public bool Playing { get { return State == PLAYBACK_STATE.PLAYING; } }
        public bool Released { get; private set; }
        public float Volume { get; private set; } = 1f;
        public ATTRIBUTES_3D Attributes { get; private set; }
        public int StartCount { get; private set; }

        internal EventInstance(string path)
        {
            Path = path;
        }

        public RESULT start()
        {
            if (Released)
                return RESULT.ERR_INVALID_HANDLE;
            State = PLAYBACK_STATE.PLAYING;
            endTime = global::System.Array.IndexOf(oneShots, Path) >= 0 ? Time.realtimeSinceStartup + 1f : float.MaxValue;
            StartCount++;
            return RESULT.OK;
        }

        // Nothing fades here, so both modes stop at once.
        public RESULT stop(STOP_MODE mode)
        {
            if (Released)
                return RESULT.ERR_INVALID_HANDLE;
            State = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (Released)
                return RESULT.ERR_INVALID_HANDLE;
            Released = true;
            State = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (Released)
                return RESULT.ERR_INVALID_HANDLE;
            Volume = volume;
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (Released)
                return RESULT.ERR_INVALID_HANDLE;
            Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = State;
            return Released ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        // Parameters are made on first ask and keep their values.
        public RESULT getParameter(string name, out ParameterInstance parameter)
        {
            parameter = null;
            if (Released)
                return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name))
                return RESULT.ERR_INVALID_PARAM;
            if (!parameters.TryGetValue(name, out parameter))
            {
                parameter = new ParameterInstance(name);
                parameters.Add(name, parameter);
            }
            return RESULT.OK;
        }

        // Value of a parameter by name, for tests; 0 if it was never asked for.
        public float GetParameterValue(string name)
        {
            ParameterInstance parameter;
            return parameters.TryGetValue(name, out parameter) ? parameter.Value : 0f;
        }
    }

    public class ParameterInstance
    {
        public string Name { get; }
        public float Value { get; private set; }

        internal ParameterInstance(string name)
        {
            Name = name;
        }

        public RESULT setValue(float value)
        {
            Value = value;
            return RESULT.OK;
        }
    }

    public static class UnityUtil
    {
        public static ATTRIBUTES_3D to3DAttributes(GameObject go)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            Transform t = go.transform;
            attributes.position = toFMODVector(t.position);
            attributes.forward = toFMODVector(t.forward);
            attributes.up = toFMODVector(t.up);
            Rigidbody body = go.GetComponent<Rigidbody>();
            if (body != null)
                attributes.velocity = toFMODVector(body.velocity);
            return attributes;
        }

        static VECTOR toFMODVector(Vector3 v)
        {
            VECTOR result;
            result.x = v.x;
            result.y = v.y;
            result.z = v.z;
            return result;
        }
    }
}
