using UnityEngine;

/// <summary>
/// The one door to FMOD Studio: makes event instances by path, and plays a random track of its
/// music pool at the music volume.
/// </summary>
public class SoundManager : MonoBehaviour
{
    private static SoundManager instance;

    public string[] MusicPool = new string[0];

    private FMOD.Studio.System system;
    private FMOD.Studio.EventInstance music;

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

    public void PlayRandomMusicFromPool()
    {
        StopMusic();
        if (MusicPool.Length == 0)
        {
            return;
        }
        music = GetEvent(MusicPool[Random.Range(0, MusicPool.Length)]);
        if (music != null)
        {
            music.setVolume(PlayerProfile.Instance.MusicVolume);
            music.start();
        }
    }

    private void Update()
    {
        if (music != null)
        {
            music.setVolume(PlayerProfile.Instance.MusicVolume);
        }
    }

    private void OnDestroy()
    {
        StopMusic();
    }

    private void StopMusic()
    {
        if (music != null)
        {
            music.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            music.release();
            music = null;
        }
    }
}
