/*
 * Connects the options menu controls to the PlayerProfile singleton. Start copies stored settings
 * into the sliders, caches the background images behind the button labels, fills the control
 * layout and description tables, then runs the handlers so that labels, colours and dots match the
 * profile. Each handler writes one control's value back to the profile and refreshes its label,
 * and most also log an analytics event under one shared event name. OnReset repeats the Start
 * sequence after the profile resets its controls, and OnBack saves the profile.
 */
using Analytics;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Options : MonoBehaviour
{
	/// <summary>
	/// Event name shared by the analytics events this menu logs; the dictionary passed with each
	/// event tells which setting changed.
	/// </summary>
	private const string options = "Options Setting Change";

	public Slider sfxSlider, MusicSlider, VoiceSlider, MetricSystemSwitch, TiltScreenSwitch, TiltScreenSensitivitySlider, BreakAssistSlider, QualitySlider;
	public Button ControlScheme;
	public Text RMSliderButtonText;
	private Image RMSliderButtonTextParent;
	public Text TSSliderButtonText;
	private Image TSSliderButtonTextParent;
	public Text BASliderButtonText;
	public GameObject[] BADots;
	private Image BASliderButtonTextParent;
	public Text QGSliderButtonText;
	public GameObject[] QGDots;

	public Text CtrlDescription;

	/// <summary>
	/// Background tint for a label whose setting is off, with onColor for on; the unit label always
	/// uses onColor.
	/// </summary>
	private readonly Color offColor = new Color(235f / 255f, 55f / 255f, 4f / 255f);
	private readonly Color onColor = new Color(253f / 255f, 127f / 255f, 52f / 255f);
	/// <summary>
	/// Filled once in Start with Dictionary.Add, so running Start a second time would throw on the
	/// duplicate keys.
	/// </summary>
	private readonly Dictionary<InputType, Image> CtrlLayouts = new Dictionary<InputType, Image>();
	private readonly Dictionary<InputType, string> CtrlInputDescriptions = new Dictionary<InputType, string>();

	/// <summary>
	/// The names double as locale keys: a brake assist value of 2 is cast to MID, and
	/// Locale.Get("MID") gives the label.
	/// </summary>
	private enum BAValue
	{
		OFF = 0,
		LOW = 1,
		MID = 2,
		HIGH = 3,
	}

	void Awake()
    {
    }

	void Start()
    {
		// The label parents must be cached here, before the handler calls at the end of Start,
		// because those handlers colour them.
		TSSliderButtonTextParent = TSSliderButtonText.transform.parent.GetComponent<Image>();
		TiltScreenSwitch.value = PlayerProfile.Instance.ScreenTilt ? 1 : 0;
		TSSliderButtonTextParent.color = PlayerProfile.Instance.ScreenTilt ? onColor : offColor;

		RMSliderButtonTextParent = RMSliderButtonText.transform.parent.GetComponent<Image>();
		// The metric switch is inverted, with 0 meaning metric: MetricSystem true sets it to 0,
		// and OnMetricSystem reads 0 back as true and shows kmh.
		MetricSystemSwitch.value = PlayerProfile.Instance.MetricSystem ? 0 : 1;
		RMSliderButtonTextParent.color = onColor;

		BASliderButtonTextParent = BASliderButtonText.transform.parent.GetComponent<Image>();
		if (QualitySlider!=null)
		{
			QualitySlider.value = (int)PlayerProfile.Instance.Quality;
		}
		// Brake assist is stored as a float but shown in whole steps, so 2.7 puts the slider on 2.
		BreakAssistSlider.value = Mathf.FloorToInt(PlayerProfile.Instance.BrakeOnSteer);
		BASliderButtonTextParent.color = PlayerProfile.Instance.BrakeOnSteer == 0 ? offColor : onColor;

		sfxSlider.value = PlayerProfile.Instance.SFXVolume;
		MusicSlider.value = PlayerProfile.Instance.MusicVolume;
		VoiceSlider.value = PlayerProfile.Instance.VoiceVolume;

		// The range is set before the value so that the slider clamps the stored sensitivity into
		// 0.5 to 1.5.
		TiltScreenSensitivitySlider.minValue = 0.5f;
		TiltScreenSensitivitySlider.maxValue = 1.5f;
		TiltScreenSensitivitySlider.value = PlayerProfile.Instance.TiltSensitivity;
		TiltScreenSwitch.value = PlayerProfile.Instance.ScreenTilt ? 1 : 0;

		CtrlLayouts.Add(InputType.GyroTouchGas, ControlScheme.transform.FindChild("TiltManual").GetComponent<Image>());
		CtrlLayouts.Add(InputType.GyroAutoGas, ControlScheme.transform.FindChild("TiltAuto").GetComponent<Image>());
		CtrlLayouts.Add(InputType.TouchAll, ControlScheme.transform.FindChild("TouchManual").GetComponent<Image>());
		CtrlLayouts.Add(InputType.TouchAutoGas, ControlScheme.transform.FindChild("TouchAuto").GetComponent<Image>());


		CtrlInputDescriptions.Add(InputType.GyroAutoGas, Locale.Get("GyroAutoGas"));
		CtrlInputDescriptions.Add(InputType.GyroTouchGas, Locale.Get("GyroTouchGas"));
		CtrlInputDescriptions.Add(InputType.TouchAll, Locale.Get("TouchAll"));
		CtrlInputDescriptions.Add(InputType.TouchAutoGas, Locale.Get("TouchAutoGas"));

		RefreshCtrlLayout();
		OnVoiceVolume();
		OnMusicVolume();
		OnSoundVolume();
		OnSensitivity();
		OnBrakeAssist();
		OnTilt();
		OnMetricSystem();
		OnGraphicsQuality();
	}

	/// <summary>
	/// The handlers only assign profile properties; this is the call that saves them.
	/// </summary>
	public void OnBack()
	{
		PlayerProfile.Instance.Save();
	}

	public void OnSoundVolume()
	{
		PlayerProfile.Instance.SFXVolume = sfxSlider.value;
	}

	public void OnMusicVolume()
	{
		PlayerProfile.Instance.MusicVolume = MusicSlider.value;
	}

	public void OnVoiceVolume ()
	{
		PlayerProfile.Instance.VoiceVolume = VoiceSlider.value;
	}

	public void OnSensitivity()
	{
		PlayerProfile.Instance.TiltSensitivity = TiltScreenSensitivitySlider.value;

		var sensitivityBreakdown = new Dictionary<string, string>
		{ { "Sensitivity", TiltScreenSensitivitySlider.value.ToString() } };

		Flurry.Instance.LogEvent(options, sensitivityBreakdown);
	}

	/// <summary>
	/// Writes the slider step to the profile, labels it with the matching BAValue name and lights
	/// the dot for that step. When a GameLogic instance exists, it also passes the step scaled by
	/// 0.66 to the player vehicle, so HIGH (3) becomes 1.98.
	/// </summary>
	public void OnBrakeAssist()
	{
		PlayerProfile.Instance.BrakeOnSteer = BreakAssistSlider.value;
		BASliderButtonText.text = Locale.Get(((BAValue)(int)PlayerProfile.Instance.BrakeOnSteer).ToString());
		BASliderButtonTextParent.color = PlayerProfile.Instance.BrakeOnSteer == 0 ? offColor : onColor;
		RefreshDots();

		if (GameLogic.Instance != null)
		{
			GameLogic.Instance.PlayerVehicle.SetBoS(BreakAssistSlider.value * 0.66f);
		}

		var brakeBreakdown = new Dictionary<string, string>
		{ { "BrakeAssist", BASliderButtonText.text } };

		Flurry.Instance.LogEvent(options, brakeBreakdown);
	}

	/// <summary>
	/// Does nothing without a quality slider. Dot i lights when i + 1 equals the slider value, so
	/// value 1 lights dot 0 and value 0 lights none. The user flag, false when called from Start,
	/// also clears ShowLoadingTip.
	/// </summary>
	public void OnGraphicsQuality(bool user = false)
	{
		if (QualitySlider != null)
		{
			PlayerProfile.Instance.Quality = (QualityGame)(int)QualitySlider.value;
			QGSliderButtonText.text = Locale.Get(PlayerProfile.Instance.Quality.ToString());

			for (int i = 0; i < QGDots.Length; i++)
			{
				QGDots[i].SetActive((i + 1) == (int)QualitySlider.value);
			}
			if (user)
			{
				PlayerProfile.Instance.ShowLoadingTip = false;
			}

			var graphicBreakdown = new Dictionary<string, string>
			{ { "GraphicsQuality", QGSliderButtonText.text } };

			Flurry.Instance.LogEvent(options, graphicBreakdown);
		}
	}

	public void OnTilt()
	{
		if (TiltScreenSwitch == null)
		{
			Debug.LogError("No slider!");
		}

		// Tilt counts as on only when the switch value is exactly 1.
		PlayerProfile.Instance.ScreenTilt = (TiltScreenSwitch.value == 1) ? true : false;
		TSSliderButtonText.text = TiltScreenSwitch.value == 1 ? Locale.Get("YES") : Locale.Get("NO");
		TSSliderButtonTextParent.color = PlayerProfile.Instance.ScreenTilt ? onColor : offColor;

		var tiltScreenBreakdown = new Dictionary<string, string>
		{ { "Tilt", TSSliderButtonText.text } };

		Flurry.Instance.LogEvent(options, tiltScreenBreakdown);
	}

	public void OnMetricSystem()
	{
		PlayerProfile.Instance.MetricSystem = MetricSystemSwitch.value == 1 ? false : true;
		RMSliderButtonText.text = PlayerProfile.Instance.MetricSystem ? Locale.Get("kmh") : Locale.Get("mph");
		RMSliderButtonTextParent.color = onColor;

		var metricBreakdown = new Dictionary<string, string>
		{ { "MetricSystem", RMSliderButtonText.text } };

		Flurry.Instance.LogEvent(options, metricBreakdown);
	}

	/// <summary>
	/// ResetControls supplies the defaults. The controls are then set from them and the handlers
	/// rerun so that profile and labels agree; graphics quality is left as it was.
	/// </summary>
	public void OnReset()
	{
		PlayerProfile.Instance.ResetControls();

		MetricSystemSwitch.value = PlayerProfile.Instance.MetricSystem ? 0 : 1;
		RMSliderButtonTextParent.color = onColor;

		TiltScreenSwitch.value = PlayerProfile.Instance.ScreenTilt ? 1 : 0;
		TSSliderButtonTextParent.color = PlayerProfile.Instance.ScreenTilt ? onColor : offColor;

		BreakAssistSlider.value = Mathf.FloorToInt(PlayerProfile.Instance.BrakeOnSteer);
		BASliderButtonTextParent.color = PlayerProfile.Instance.BrakeOnSteer == 0 ? offColor : onColor;

		sfxSlider.value = PlayerProfile.Instance.SFXVolume;
		MusicSlider.value = PlayerProfile.Instance.MusicVolume;
		VoiceSlider.value = PlayerProfile.Instance.VoiceVolume;
		TiltScreenSensitivitySlider.value = PlayerProfile.Instance.TiltSensitivity;
		TiltScreenSwitch.value = PlayerProfile.Instance.ScreenTilt ? 1 : 0;

		RefreshCtrlLayout();
		OnVoiceVolume();
		OnMusicVolume();
		OnSoundVolume();
		OnSensitivity();
		OnBrakeAssist();
		OnTilt();
		OnMetricSystem();
	}

	/// <summary>
	/// Moves InputType to the next enum value, wrapping to TouchAll when that value would be 4.
	/// </summary>
	public void OnControl()
	{
		if (((int)PlayerProfile.Instance.InputType) + 1 == 4)
		{
			PlayerProfile.Instance.InputType = InputType.TouchAll;
		}
		else
		{
			PlayerProfile.Instance.InputType++;
		}

		PlayerProfile.Instance.InputType = PlayerProfile.Instance.InputType;
		RefreshCtrlLayout();

		var controlBreakdown = new Dictionary<string, string>
		{ { "Control", PlayerProfile.Instance.InputType.ToString() } };

		Flurry.Instance.LogEvent(options, controlBreakdown);
	}

	/// <summary>
	/// Lights only the dot whose index equals the whole brake assist step, so OFF (0) lights dot 0.
	/// </summary>
	private void RefreshDots()
	{
		for (int i = 0; i < BADots.Length; i++)
		{
			BADots[i].SetActive(i == Mathf.FloorToInt(PlayerProfile.Instance.BrakeOnSteer));
		}
	}

	/// <summary>
	/// Shows only the layout image for the current input type. For the two gyro types it also tilts
	/// the scheme 15 degrees and shows the tilt switch and sensitivity slider. An input type with
	/// no description is replaced by TouchAll and the method runs again; TouchAll has a
	/// description, so it recurses at most once.
	/// </summary>
	private void RefreshCtrlLayout()
	{
		foreach (InputType it in CtrlLayouts.Keys)
		{
			CtrlLayouts[it].gameObject.SetActive(it == PlayerProfile.Instance.InputType);
		}

		ControlScheme.transform.rotation = Quaternion.Euler(new Vector3(0, 0, (PlayerProfile.Instance.InputType == InputType.GyroAutoGas || PlayerProfile.Instance.InputType == InputType.GyroTouchGas) ? 15f : 0f));

		TiltScreenSwitch.gameObject.SetActive(PlayerProfile.Instance.InputType == InputType.GyroAutoGas || PlayerProfile.Instance.InputType == InputType.GyroTouchGas);
		TiltScreenSensitivitySlider.gameObject.SetActive(PlayerProfile.Instance.InputType == InputType.GyroAutoGas || PlayerProfile.Instance.InputType == InputType.GyroTouchGas);

		if (!CtrlInputDescriptions.ContainsKey(PlayerProfile.Instance.InputType))
		{
			CtrlDescription.text = "Invalid control";
			PlayerProfile.Instance.InputType = InputType.TouchAll;
			RefreshCtrlLayout();
		}
		else
		{
			CtrlDescription.text = CtrlInputDescriptions[PlayerProfile.Instance.InputType];
		}

	}
}
