using UnityEngine;
using System.Collections;
using FMOD;
using FMOD.Studio;

public class VoiceEmitter : MonoBehaviour {

	EventInstance GUIEvent;
	
	public void PlayEvent(eVoices value, float lag = 0.1f)
	{
		StartCoroutine(Play(value, lag));
	}
	
	IEnumerator Play(eVoices value, float lag)
	{
		yield return new WaitForSeconds(lag);
        if(GUIEvent != null)
            GUIEvent.release();
        GUIEvent = SoundManager.Instance.GetEvent("event:/VoiceOver");
		if(GUIEvent != null)
		{
			FMOD.Studio.ATTRIBUTES_3D atr = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
			GUIEvent.set3DAttributes(atr);
			ParameterInstance pi = null;
			GUIEvent.getParameter("Voice", out pi);
			pi.setValue((float)value + 0.5f);
			GUIEvent.setVolume(PlayerProfile.Instance.VoiceVolume);
			GUIEvent.start();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(GUIEvent != null)
		{
			FMOD.Studio.ATTRIBUTES_3D atr = FMOD.Studio.UnityUtil.to3DAttributes(Camera.main.gameObject);
			GUIEvent.set3DAttributes(atr);
		}
	}
}
