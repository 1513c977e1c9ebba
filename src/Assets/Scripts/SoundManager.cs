using UnityEngine;

/// <summary>
/// The one door to FMOD Studio: makes event instances by path, and starts the music.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager instance;

    private FMOD.Studio.System system;

    public static SoundManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<SoundManager>();
                if (instance == null)
                {
                    instance = new GameObject("soundmanager").AddComponent<SoundManager>();
                }
            }
            return instance;
        }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    // null when there is no such event
    public FMOD.Studio.EventInstance GetEvent(string path)
    {
        if (system == null)
        {
            FMOD.Studio.System.create(out system);
        }
        FMOD.Studio.EventDescription description;
        FMOD.Studio.EventInstance eventInstance = null;
        if (system.getEvent(path, out description) == FMOD.RESULT.OK)
        {
            description.createInstance(out eventInstance);
        }
        return eventInstance;
    }

    // switches on its MusicEmitter, which picks the music from its pool: random or the next track, by the profile
    public void PlayRandomMusicFromPool()
    {
        MusicEmitter emitter = GetComponent<MusicEmitter>();
        if (emitter != null)
        {
            emitter.enabled = true;
        }
    }
}
