/*
 * Plays the FMOD "event:/GUI" event for menu sounds. PlayEvent sets the event's "GUI_Event"
 * parameter to the given value and its volume to PlayerProfile's SFXVolume. The event's 3D
 * position follows the main camera every frame.
 */
using UnityEngine;

public class MenuSound : MonoBehaviour
{
    private FMOD.Studio.EventInstance GUIEvent;

    public void PlayEvent(float value)
    {
        // Only the latest instance is kept, so the previous one is released before a new one is
        // created.
        if (this.GUIEvent != null)
        {
            this.GUIEvent.release();
        }

        this.GUIEvent = SoundManager.Instance.GetEvent("event:/GUI");
        if (this.GUIEvent != null)
        {
            FMOD.Studio.ATTRIBUTES_3D attributes = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
            this.GUIEvent.set3DAttributes(attributes);
            FMOD.Studio.ParameterInstance param = null;
            this.GUIEvent.getParameter("GUI_Event", out param);

            param.setValue(value);
            this.GUIEvent.setVolume(PlayerProfile.Instance.SFXVolume);
            this.GUIEvent.start();
        }
    }

    void Update()
    {
        if (this.GUIEvent != null)
        {
            // Keeps the sound positioned at the main camera while the instance is held.
            FMOD.Studio.ATTRIBUTES_3D attributes = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
            this.GUIEvent.set3DAttributes(attributes);
        }
    }

    void OnDestroy()
    {
        // Releases the held instance when this component is destroyed.
        if (this.GUIEvent != null)
        {
            this.GUIEvent.release();
        }
    }
}
