/*
 * Plays one FMOD Studio music event chosen from a list and keeps it tied to the main camera and to
 * the profile's music volume. InitSounds first releases any current event, then picks a track: the
 * first one when Static is set, a random one when the profile asks for random music, and otherwise
 * the one after the profile's LastTrackIndex. It then starts the event and looks up an optional
 * parameter. InitSounds runs at Start and again whenever the game enters the Starting state.
 * Update sends the parameter value, 3D position and volume every frame, and OnDestroy stops and
 * releases the event.
 */
using UnityEngine;
using FMOD.Studio;
using FMOD;

public class MusicEmitter : MonoBehaviour {

    public bool Static = false;
    public bool random = false;
    public string[] FMOD_event = null;
    public string FMOD_event_parameter = string.Empty;
    public float FMOD_event_parameter_value = 1f;
    public EventInstance MusicEvent;
    private ParameterInstance eventParameter;

    // Use this for initialization
    void Start() {
        InitSounds();

        if (GameLogic.Instance != null)
        {
            GameLogic.Instance.GameStateChangedHandler += OnGameStateChanged;
        }
    }

    public void OnGameStateChanged(GameState state)
    {
        switch(state)
        {
            case GameState.Starting:
                InitSounds();
                break;
        }

    }

    // Update is called once per frame
    void Update() {
        UpdateSounds();
    }

    private void OnDestroy()
    {
        DestroySounds();
    }

    void InitSounds()
    {
        DestroySounds();
        // The profile's setting replaces the inspector value of random on every init.
        random = PlayerProfile.Instance.RandomMusic;

        if (FMOD_event.Length > 0)
        {
            // DestroySounds has just cleared MusicEvent, so a new event is fetched on each init.
            if (MusicEvent == null)
            {
                var index = 0;
                if(Static)
                {
                    index = 0; // bugfix for house menu theme
                } else if(random)
                {
                    index = UnityEngine.Random.Range(0, FMOD_event.Length);
                } else
                {
                    // Example: with 3 events and LastTrackIndex 2, the next index would be 3,
                    // which is out of range, so it wraps to 0. Writing the index back makes the
                    // next init move on to track 1.
                    index = (PlayerProfile.Instance.LastTrackIndex + 1) >= FMOD_event.Length ? 0 : (PlayerProfile.Instance.LastTrackIndex + 1);
                    PlayerProfile.Instance.LastTrackIndex = index;
                }

                MusicEvent = SoundManager.Instance.GetEvent(FMOD_event[index]);
            }

            if (MusicEvent != null)
            {
                MusicEvent.start();
                MusicEvent.setVolume(PlayerProfile.Instance.MusicVolume);
                if (FMOD_event_parameter != string.Empty)
                {
                    MusicEvent.getParameter(FMOD_event_parameter, out eventParameter);
                }
            }
        }
    }

    void DestroySounds()
    {
        if (MusicEvent != null)
        {
            MusicEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            MusicEvent.release();
            MusicEvent = null;
        }
    }

    void UpdateSounds()
    {
        if (MusicEvent != null)
        {
            // This is only set by InitSounds, when a parameter name is configured.
            if (eventParameter != null) { 
                eventParameter.setValue(FMOD_event_parameter_value);
            }

            // Follows the main camera every frame, so the music's 3D position moves with the
            // listener's view.
            FMOD.Studio.ATTRIBUTES_3D atts = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
            MusicEvent.set3DAttributes(atts);
            MusicEvent.setVolume(PlayerProfile.Instance.MusicVolume);
        }
    }
}
