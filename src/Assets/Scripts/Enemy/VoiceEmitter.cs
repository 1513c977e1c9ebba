/*
 * Plays a voice-over line through FMOD Studio after a delay, choosing the line with the event's
 * Voice parameter, and keeps the event at the main camera's position each frame.
 */
using UnityEngine;
using System.Collections;
using FMOD;
using FMOD.Studio;

public class VoiceEmitter : MonoBehaviour {

	EventInstance VoiceEvent;
	
	public void PlayEvent(eVoices value, float lag = 0.1f)
	{
		StartCoroutine(Play(value, lag));
	}
	
	IEnumerator Play(eVoices value, float lag)
	{
		yield return new WaitForSeconds(lag);
        // The previous instance is released before a new one is fetched, so each call replaces the
        // held handle.
        if(VoiceEvent != null)
            VoiceEvent.release();
        VoiceEvent = SoundManager.Instance.GetEvent("event:/VoiceOver");
		if(VoiceEvent != null)
		{
			FMOD.Studio.ATTRIBUTES_3D atr = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
			VoiceEvent.set3DAttributes(atr);
			ParameterInstance pi = null;
			VoiceEvent.getParameter("Voice", out pi);
			// Adding 0.5 keeps the parameter off the boundary between two whole values: value 3
			// becomes 3.5.
			pi.setValue((float)value + 0.5f);
			VoiceEvent.setVolume(PlayerProfile.Instance.VoiceVolume);
			VoiceEvent.start();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(VoiceEvent != null)
		{
			FMOD.Studio.ATTRIBUTES_3D atr = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
			VoiceEvent.set3DAttributes(atr);
		}
	}
}
