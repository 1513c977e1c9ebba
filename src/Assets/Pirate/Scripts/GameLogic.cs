/*
 * Runs one session of a driving event in a Unity scene. Awake builds the terrain, creates the AI
 * and player cars with distinct paints, and places them on spawn points. Start adds the component
 * for the selected mode and subscribes it to the state-change event. Update then drives the state
 * machine from Starting through the countdown into Racing, and on to Ending and Ended, refreshing
 * the compass, standings and speed and wrapping the player across terrain edges. GameOver leads to
 * ranking, career rewards and unlocks saved to the profile, and delayed result panels. Pause,
 * resume, restart and menu wait in real time, so they work while time is frozen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Analytics;
using UnityEngine;

/// <summary>
/// Scene-wide singleton that mode components, drivers and UI reach through Instance.
/// GameStateChangedHandler is raised by GameStateChanged, which most state switches here call. The
/// Ending → Ended switch does not call it. Handlers see Ending twice: once from GameOver and once
/// from the first Update that runs in that state.
/// </summary>
public class GameLogic : MonoBehaviour {
	public GameObject referenceTerrain;
	public GameObject navMeshAgentPrefab;
	public event GameStateChangedHandler GameStateChangedHandler;
	
	/// <summary>
	/// Assigned in Awake, so Instance is null for any code that runs before this component wakes.
	/// </summary>
	[HideInInspector] private static GameLogic instance;
	public static GameLogic Instance { get { return instance; } }
	private TerrainManager terrainManager;
	public TerrainManager TerrainManager{ get { return terrainManager; } }
	private GameMode gameMode;
	public GameMode GameMode { get { return gameMode; } }
	
	private GameState gameState;
	public GameState GameState { get { return gameState; } }

	private List<FMOD.Studio.EventInstance> emitters = new List<FMOD.Studio.EventInstance>();
	
	/// <summary>
	/// The AI drivers are added first, in creation order, and the player is appended last by
	/// CreateVehicles. Spawn points are matched to vehicles by this index.
	/// </summary>
	public List<Driver> vehicles = new List<Driver>();
	/// <summary>
	/// Drivers in finishing order, appended by other code as they finish. UpdateResults tops it up
	/// with the drivers still racing, and RestartGame clears it.
	/// </summary>
	public List<Driver> finished = new List<Driver>();
	private DriverPlayer playerVehicle;
	public DriverPlayer PlayerVehicle { get { return playerVehicle; } }
	
	/// <summary>
	/// Seconds left in the pre-race countdown. RefreshCountDown lowers it each frame and
	/// RestartGame sets it back to 4. Values above 1 show as the digits 3, 2 and 1, and anything at
	/// or below 1 shows "GO!".
	/// </summary>
	private float countDown = 4f;

	public GameObject CurrentCheckpoint;
	
	/// <summary>
	/// Straight-line distance from the player to its current target, recomputed each unpaused frame
	/// in Update and shown through PlayerProfile.GetDistance while racing.
	/// </summary>
	public float Distance;
	/// <summary>
	/// Sum of the straight-line distances between consecutive checkpoints of the current track,
	/// built by the race-type Create methods. UpdatePositionsLabel multiplies progress fractions by
	/// it to get gap distances.
	/// </summary>
	public float trackLength;
	public GameObject groundParticleSystem;
	public GameObject waterParticleSystem;
	public string GroundSoundEvent = "event:/CarSounds/Ground";
	public float GroundSoundType = 0.1f;
	public float WaterLevel = 0.1f;
	
	public GameObject WorldArrow;
	public GameObject GUIArrow;
	public GameObject GUIArrowTarget;
	
	public GameObject RTCam;
	public GameObject Compass;
	public GameObject CameraChangedButton;
	
	public UnityEngine.UI.Image CountDownPanel;
	public UnityEngine.UI.Text CountDownLabel;	
	public UnityEngine.UI.Image ResultsPanel;
	public UnityEngine.UI.Text ResultsScoreLabel;
	public UnityEngine.UI.Image [] ResultsStars;
	public UnityEngine.UI.Image PreResultsPanel;
	public UnityEngine.UI.Text PreResultsPanelStateLabel;
	public UnityEngine.UI.Image ResultsShield;
	public UnityEngine.UI.Image ResultsShield2;
	public UnityEngine.UI.Image PausePanel;
	public UnityEngine.UI.Button PauseButton;
	public UnityEngine.UI.Text DistanceLabel;
	public UnityEngine.UI.Image CompassPanel;
	public UnityEngine.UI.Text PositionsLabel;
	public UnityEngine.UI.Text TopInfoLabel;
	
	public UnityEngine.UI.Image RewardPanel;
	public UnityEngine.UI.RawImage RewardImage;
	public UnityEngine.UI.Image RewardImage2;
	public UnityEngine.UI.Text RewardText;
	public UnityEngine.UI.Text RewardText2;
	public UnityEngine.UI.Button RewardButton;
	
	public UnityEngine.UI.Button Rescue;
	
	public PositionLabel [] positionLabels;
	public ResultsPositionLabel [] resultsPositionLabels;
    /// <summary>
    /// Each driver paired with a float ranking value; it is filled by code outside this class.
    /// UpdatePositionsLabel does nothing while it is null. Racing modes sort it so the highest
    /// value comes first.
    /// </summary>
    public List<KeyValuePair<Driver, float>> Positions;
	/// <summary>
	/// Scratch lists reused by UpdatePositionsLabel every frame for the score tie-break, cleared
	/// before each use instead of being allocated anew.
	/// </summary>
	private List<KeyValuePair<Driver, float>> Positions_sublist = new List<KeyValuePair<Driver, float>>();
	private List<KeyValuePair<Driver, float>> Positions_temp = new List<KeyValuePair<Driver, float>>();

    public string playerNameShort = string.Empty;
	public string playerNameShorter = string.Empty;
	
	public UnityEngine.UI.Text playerSpeed;
	private GameObject playerSpeedPanel;

	public UnityEngine.UI.Image IngameMessage;
	public UnityEngine.UI.Text IngameMessageText;
	public UnityEngine.UI.Image WrongCheckpoint;
	public UnityEngine.UI.Text ResultTitle;
	public UnityEngine.UI.Text ResultLabel;
	public UnityEngine.UI.Text ResultsPosition;
	public UnityEngine.UI.Text ResultsPosition2;
	public UnityEngine.UI.Text ResultsPosition3;
	public UnityEngine.UI.Text ResultsPosition4;
	public GameObject ResultsCareerItemsHolder;
	public UnityEngine.UI.Image [] ResultsCareerBadges;
	public UnityEngine.UI.Image [] ResultsQuickRaceImages;

	public UnityEngine.UI.Image ResultCareerEntryFee;
	public UnityEngine.UI.Text ResultCareerEntryFeeText;
	public UnityEngine.UI.Text ResultsCareerRewardText;
	public UnityEngine.UI.Button ResultsCareerRewardDoubler;
	public UnityEngine.UI.Button ResultsRestartButton;
	private Animator ResultsCareerRewardTextAnimator;
	/// <summary>
	/// Coins granted for the player's career placing. UpdateResults adds it to the profile,
	/// DoubleReward adds it a second time, and it is reset to zero while the state is Starting.
	/// </summary>
	private int CareerReward = 0;
	
	/// <summary>
	/// Pairs of reward type and item id returned by the career unlock. OnRewardNextButton consumes
	/// them from the end of the list, and ShowResults opens the reward panel only when the list is
	/// not empty.
	/// </summary>
	private List<KeyValuePair<string, string>> rewards = new List<KeyValuePair<string, string>>();
	
	public MenuSound GUISounds;
	
	/// <summary>
	/// Time scale restored after pausing, restarting or leaving to the menu, since OnPause sets it
	/// to zero.
	/// </summary>
	private float defaultTimeScale = 1f;
	private GameObject playArea;
	/// <summary>
	/// Floor of countDown seen on the previous frame. RefreshCountDown compares it to decide
	/// whether a number's voice line has already played.
	/// </summary>
	private int countdownlastnumber = 4;
	
	private SoundManager soundManager;
	private CarCamera carCamera;
	public VoiceEmitter Voices;

	public GameObject StartCamera;
	
	/// <summary>
	/// Child transforms of one randomly chosen spawn group, filled once in Awake by
	/// SetupSpawnPoints and read by index in SpawnVehicles.
	/// </summary>
	private List<Transform> spawnPoints = new List<Transform>();
	
	public Font fnt;
	/// <summary>
	/// Renderer on the compass target icon. CompasstargetSprite is used when the target lies within
	/// the compass arc, and CompasstargetSpriteArrow when the bearing is clamped to an edge.
	/// </summary>
	private SpriteRenderer CompassTargetIndicator;private Sprite CompasstargetSprite;
	private Sprite CompasstargetSpriteArrow;

	/// <summary>
	/// Set by HandleCareer when the finished career event is the last one. menuCoroutine uses it to
	/// decide whether to route to the credits.
	/// </summary>
	private bool waslast;
	/// <summary>
	/// Guards the Ended branch of Update so its panel toggling runs once per race. The Starting
	/// state clears it again.
	/// </summary>
	private bool gameendedonce;
	/// <summary>
	/// Set only in career games, by CreateVehicles and CreateCareerGameMode. In quick races it
	/// stays null, which GetCatchupFactor checks.
	/// </summary>
	private CareerSettings.sCareerEvent CurrentCareerEvent;
	
	/// <summary>
	/// Applies the graphics settings to the shaders and to the effects under the main camera.
	/// Effect objects missing from the camera hierarchy are skipped, not treated as errors.
	/// </summary>
	void SetupQuality () {
		if (GameSettings.Instance.ShaderQuality == QualityShader.QS_RimsDisabled) {
			Shader.EnableKeyword ("SIMPLE_OFF");
			Shader.DisableKeyword ("SIMPLE_ON");
		} else {
			Shader.EnableKeyword ("SIMPLE_ON");
			Shader.DisableKeyword ("SIMPLE_OFF");
		}
		
		// QP_None disables bloom, QP_WithoutFlare keeps bloom but disables flares, and any other
		// setting turns both on.
		var bloom = Camera.main.GetComponent<Bloom>();
		if (bloom) {
			switch(GameSettings.Instance.PosteffectQuality) {
			case QualityPosteffect.QP_None:
				bloom.enabled = false;
				break;
			case QualityPosteffect.QP_WithoutFlare:
				bloom.enabled = true;
				bloom.enableFlare = false;
				break;
			default:
				bloom.enabled = true;
				bloom.enableFlare = true;
				break;
			}
		}
		
		// Simple rain shows only "Rain", NoRainInCar shows only "Rain_coll", and every other rain
		// setting hides both.
		var rain = Camera.main.transform.FindChild("Rain");
		var rain_coll = Camera.main.transform.FindChild("Rain_coll");
		
		if (GameSettings.Instance.RainQuality == QualityRain.QR_Simple) {
			if (rain) rain.gameObject.SetActive(true);
			if (rain_coll) rain_coll.gameObject.SetActive(false);
		} else if (GameSettings.Instance.RainQuality == QualityRain.QR_NoRainInCar) {
			if (rain) rain.gameObject.SetActive(false);
			if (rain_coll) rain_coll.gameObject.SetActive(true);
		} else {
			if (rain) rain.gameObject.SetActive(false);
			if (rain_coll) rain_coll.gameObject.SetActive(false);
		}
		
		var sandstorm = Camera.main.transform.FindChild("Camera_Effects");
		
		if (GameSettings.Instance.SandstormQuality == QualitySandStorm.QSS_Full) {
			if (sandstorm) sandstorm.gameObject.SetActive(true);
		} else {
			if (sandstorm) sandstorm.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// The order of these steps matters. Spawning reads the terrain's player area and heights, so
	/// CreateTerrain must come first. SpawnVehicles needs the vehicles and the spawn points. The
	/// top label reads playerVehicle, which CreateVehicles creates.
	/// </summary>
	void Awake () {
		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		SetupQuality();
		// Read before SetupSpawnPoints, which uses it as the name of the track subtree for racing
		// modes.
		currentRaceTrack = GameSettings.Instance.raceTrack;
		soundManager = GameObject.Find("soundmanager").GetComponent<SoundManager>();
		if(soundManager != null){
			soundManager.PlayRandomMusicFromPool();
		}
		
		gameObject.AddComponent<Localizer>();
		// Frees assets left over from the previous scene before the terrain and cars are loaded.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		// Published here so that components created during the following steps can already reach
		// Instance.
		instance = this;
		gameMode = GameSettings.Instance.GameMode;
		CreateTerrain();
		CreateVehicles();
		SetupSpawnPoints();
		SpawnVehicles();
		// Seeds the top HUD text for the mode: gate or score progress against targetScore, the
		// percentage of an A-to-B run, or the laps with the current lap capped at the total. Free
		// ride hides the panel instead.
		if(gameMode == GameMode.Freeride)
		{
			TopInfoLabel.transform.parent.gameObject.SetActive(false);
		}
		else if(gameMode == GameMode.Jam)
			TopInfoLabel.text = "Gates: " + playerVehicle.Score + "/" + GameSettings.Instance.targetScore;
		else if(gameMode == GameMode.ABRace)
			TopInfoLabel.text = Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(0, playerVehicle.DistanceTraveled) * 100), 0, 100) + "%";
		else if(gameMode == GameMode.Collector)
			TopInfoLabel.text = "Score: " + playerVehicle.Score + "/" + GameSettings.Instance.targetScore;
		else if(gameMode == GameMode.Race || gameMode == GameMode.Knockout)
			TopInfoLabel.text = "Laps: " + (playerVehicle.currentLap > GameSettings.Instance.laps ? GameSettings.Instance.laps : playerVehicle.currentLap) + "/" + GameSettings.Instance.laps;

		// Shows only as many standing and result rows as there are drivers; for example, 4 drivers
		// enable rows 0 to 3. Free ride hides every row.
		for (int i = 0; i < positionLabels.Length; i++)
		{
			positionLabels[i].gameObject.SetActive(i < GameSettings.Instance.NumberOfDrivers && !(gameMode == GameMode.Freeride));
		}
		for (int i = 0; i < resultsPositionLabels.Length; i++)
		{
			resultsPositionLabels[i].gameObject.SetActive(i < GameSettings.Instance.NumberOfDrivers && !(gameMode == GameMode.Freeride));
		}

		// Puts the countdown animation into its default state before the first countdown starts.
		CountDownPanel.GetComponent<UnityEngine.Animator>().SetTrigger("default1");
		PreResultsPanel.gameObject.SetActive(false);
		// Restores normal speed in case the previous scene was left while time was frozen.
		Time.timeScale = defaultTimeScale;
		Input.multiTouchEnabled = true;
		
		RewardImage2.gameObject.SetActive(false);
		ResultsCareerRewardTextAnimator = ResultsCareerRewardText.gameObject.GetComponent<Animator>(); //maybe even better to do only once in editor
	}

	/// <summary>
	/// Runs after every Awake, so the terrain, vehicles and singleton already exist when the mode
	/// component is created here.
	/// </summary>
	void Start () {
		countdownlastnumber = 4;
		Resources.UnloadUnusedAssets();
		// Career events take their gate count, laps and opponent setup from the current career
		// event; quick races take them from GameSettings.
		if(GameSettings.Instance.GameType == GameType.Career)
			CreateCareerGameMode();
		else
			CreateGameMode();

		CompassTargetIndicator = GUIArrowTarget.GetComponent<SpriteRenderer>();
		// Collector mode uses the geo icons and every other mode uses the gate icons, in both a
		// plain and an edge-arrow variant.
		CompasstargetSpriteArrow = gameMode == GameMode.Collector ? 
			Resources.Load<Sprite>("compass_icon_geoarrow") : 
				Resources.Load<Sprite>("compass_icon_gatearrow");
		CompasstargetSprite = gameMode == GameMode.Collector ? 
			Resources.Load<Sprite>("compass_icon_geo") : 
				Resources.Load<Sprite>("compass_icon_gate");
		CompassTargetIndicator.sprite = CompasstargetSprite;
		
		RewardPanel.gameObject.SetActive(false);
		PausePanel.gameObject.SetActive(false);
		PauseButton.gameObject.SetActive(false);
		
		PositionsLabel.gameObject.SetActive(false);
		playerSpeedPanel = playerSpeed.transform.parent.gameObject;
		playerSpeedPanel.SetActive(false);
		// The HUD panels stay hidden here and are shown by RefreshCountDown once the countdown
		// reaches 1.
		TopInfoLabel.transform.parent.gameObject.SetActive(false);
		RTCam.transform.parent.gameObject.SetActive(true);
		WrongCheckpoint.gameObject.SetActive(false);
		IngameMessage.gameObject.SetActive(false);
		// A rewarded video is preloaded only in career games, where it backs the reward-doubler
		// button.
		if(GameSettings.Instance.GameType == GameType.Career)
			LoadRewardVideo();
	}
	
	private bool videoLoaded = false;
	
	/// <summary>
	/// Clears videoLoaded and asks AdvertManager for a video. The flag becomes true only if the
	/// callback later reports success, which may happen after this method returns.
	/// </summary>
	private void LoadRewardVideo()
	{
		videoLoaded = false;
		
		AdvertManager.Instance.LoadRewardVideo(
			delegate(bool success)
			{
				if(success)
				{
					videoLoaded = true;
				}
			});
	}
	
	/// <summary>
	/// Returns the English ordinal suffix for a place: 1 → "st", 2 → "nd", 3 → "rd", and every
	/// other number → "th", including 11, 12 and 21.
	/// </summary>
	private string PositionPostfix (int pos)
	{
		string value = "th";
		switch(pos)
		{
		case 1:
			value = "st";
			break;
		case 2:
			value = "nd";
			break;
		case 3:
			value = "rd";
			break;
		default:
			value = "th";
			break;
		}
		return value;
	}
	
	/// <summary>
	/// Shows the next pending reward, if there is one, by delegating to OnRewardNextButton.
	/// </summary>
	public void UpdateRewards ()
	{
		if (rewards.Count == 0) {
			return;
		}
		OnRewardNextButton ();
	}
	
	/// <summary>
	/// Ranks all drivers for the finished race, fills the result rows, stars, voice lines, labels
	/// and career payout, records profile statistics, and logs an analytics event. The player's
	/// place ends up in position, and 0 means the player was not placed.
	/// </summary>
	public void UpdateResults()
	{
		CameraChangedButton.SetActive(false);
		UpdatePositionsLabel();
		int position = 0;
		
		if (gameMode == GameMode.Race) {
			// The same projection is made for point-to-point A-to-B runs below.
			var posOrder = new List<KeyValuePair<Driver, float>> ();			
			foreach (KeyValuePair<Driver, float> pair in Positions) {
				posOrder.Add (new KeyValuePair<Driver, float> (pair.Key, pair.Key.time));
			}			
			for (int i = 0; i < posOrder.Count; i++) {				
				if (posOrder [i].Key.isRacing) {
					
					if (!posOrder[i].Key.Equals( playerVehicle)) {					
						// Gives each driver still racing an estimated time, scaling the player's
						// time by the gap in route fraction. For example, a player time of 100 s,
						// a player distance of 1.0 and a driver distance of 0.8 give 100 × 1.2 =
						// 120 s.
						float newtime = playerVehicle.time * ( 1 + playerVehicle.DistanceTraveled - posOrder[i].Key.DistanceTraveled);                    
                    	posOrder[i].Key.time = newtime;
					}
				}
			}

			posOrder.Sort (delegate(KeyValuePair<Driver, float> firstPair, KeyValuePair<Driver, float> nextPair) {return firstPair.Value.CompareTo (nextPair.Value);});
			
			// Drivers who have not finished are appended in the order UpdatePositionsLabel just
			// sorted them into, so that every driver gets a result row.
			if(finished.Count < vehicles.Count)
			{
				for(int i = 0; i < Positions.Count; i++)
				{
					if(!finished.Contains(Positions[i].Key))
						finished.Add(Positions[i].Key);
				}
			}
			
			// Falls back to the live race position and is replaced below once the player is found
			// in finished.
			position = Instance.PlayerVehicle.RacePosition;
			for(int i = 0; i < finished.Count; i++)
			{
				
		        // Formats seconds as mm:ss.fff. For example, 125.5 s gives minutes 2 and seconds
		        // 5.5, shown as "02:05.500".
		        var minutes = Mathf.FloorToInt(finished[i].time/ 60F);
        		var seconds = Mathf.Clamp(finished[i].time - (minutes * 60), 0f, 60f);
				var niceTime = string.Format("{0:00}:{1:00.000}", minutes, seconds);

				// The medal value passed for each row is 3 − i, never below 0: 3 for first, 2 for
				// second, 1 for third and 0 after that.
				resultsPositionLabels[i].SetValues(finished[i].identifier, niceTime, finished[i].carName, (i + 1) + ".",3 - i < 0 ? 0 : 3 - i, finished[i].Equals(playerVehicle), GameSettings.Instance.GameType == GameType.Career);
				
				if(finished[i].Equals(playerVehicle))
				{
					position = i + 1;
					// A win is counted only when the player beats at least one other driver.
					if(GameSettings.Instance.NumberOfDrivers > 1 && i == 0) PlayerProfile.Instance.RacesWon += 1;
				}
			}
			
			for(int i = 0; i < ResultsStars.Length; i++)
			{
				// Stars shown are those with index below 4 − position. Placing 1st shows indices 0
				// to 2, and 3rd shows only index 0.
				ResultsStars[i].gameObject.SetActive(i < 4 - position);
			}
		}
		else if(gameMode == GameMode.ABRace)
		{
			// The top label is set to the finished value, because live updates round and may not
			// reach 100 exactly.
			TopInfoLabel.text = "100%";
			var posOrder = new List<KeyValuePair<Driver, float>> ();			
			foreach (KeyValuePair<Driver, float> pair in Positions) {
				posOrder.Add (new KeyValuePair<Driver, float> (pair.Key, pair.Key.time));
			}			
			for (int i = 0; i < posOrder.Count; i++) {				
				if (posOrder [i].Key.isRacing) {
					
					if (!posOrder[i].Key.Equals( playerVehicle)) {					
						float newtime = playerVehicle.time * ( 1 + playerVehicle.DistanceTraveled - posOrder[i].Key.DistanceTraveled);                    
                    	posOrder[i].Key.time = newtime;
					}
				}
			}
			posOrder.Sort (delegate(KeyValuePair<Driver, float> firstPair, KeyValuePair<Driver, float> nextPair) {return firstPair.Value.CompareTo (nextPair.Value);});                        
			
			if(finished.Count < vehicles.Count)
			{
				for(int i = 0; i < Positions.Count; i++)
				{
					if(!finished.Contains(Positions[i].Key))
						finished.Add(Positions[i].Key);
				}
			}

			position = Instance.PlayerVehicle.RacePosition;
			for(int i = 0; i < finished.Count; i++)
			{
				
		        var minutes = Mathf.FloorToInt(finished[i].time/ 60F);
        		var seconds = Mathf.Clamp(finished[i].time - (minutes * 60), 0f, 60f);
				var niceTime = string.Format("{0:00}:{1:00.000}", minutes, seconds);

				resultsPositionLabels[i].SetValues(finished[i].identifier, niceTime, finished[i].carName, (i + 1) + ".",3 - i < 0 ? 0 : 3 - i, finished[i].Equals(playerVehicle), GameSettings.Instance.GameType == GameType.Career);
				
				if(finished[i].Equals(playerVehicle))
				{
					position = i + 1;
					if(GameSettings.Instance.NumberOfDrivers > 1 && i == 0) PlayerProfile.Instance.RacesWon += 1;
				}
			}
			
			for(int i = 0; i < ResultsStars.Length; i++)
			{
				ResultsStars[i].gameObject.SetActive(i < 4 - position);
			}
		}
		else if(gameMode == GameMode.Jam || gameMode == GameMode.Collector)
		{
			// Gate and collector events rank by score, highest first, with ties broken by the
			// earlier lastPickupTime.
			var posOrder = new List<KeyValuePair<Driver, int>>();

			foreach (Driver driver in vehicles) 
			{
				posOrder.Add(new KeyValuePair<Driver, int> (driver, driver.Score));
			}
			
			posOrder.Sort (delegate(KeyValuePair<Driver, int> firstPair, KeyValuePair<Driver, int> nextPair) {return nextPair.Value.CompareTo (firstPair.Value);});
			
			int score = 0;
			List<KeyValuePair<Driver, int>> NewOrder = new List<KeyValuePair<Driver, int>>();
			List<KeyValuePair<Driver, int>> temp = new List<KeyValuePair<Driver, int>>();
			int cnt =0;
			// Walks the sorted list one run of equal scores at a time. For example, with scores 5,
			// 5, 3 and pickup times 40 and 32 for the two fives, the driver at 32 ranks first. cnt
			// always moves forward because every run contains at least posOrder[cnt].
			while(cnt < posOrder.Count)
			{
				score = posOrder[cnt].Key.Score;
				temp.Clear();
				
				for(int i = cnt; i < posOrder.Count; i++)
				{
					if(posOrder[i].Key.Score == score)
					{
						
						temp.Add(posOrder[i]);
						continue;
					}
					else
					{
						break;
					}
				}
				
				
				if(temp.Count > 1 )
				{
					temp.Sort (delegate(KeyValuePair<Driver, int> firstPair, KeyValuePair<Driver, int> nextPair) {return firstPair.Key.lastPickupTime.CompareTo (nextPair.Key.lastPickupTime);});
				
				}
				NewOrder.AddRange(temp);
				cnt = NewOrder.Count;
				
			}
			posOrder = NewOrder;
			
			for (int i = 0; i < posOrder.Count; i++)
			{
				score = posOrder[i].Key.Score;
				resultsPositionLabels[i].SetValues(posOrder[i].Key.identifier, score.ToString(), posOrder[i].Key.carName, (i + 1) + ".",3 - i < 0 ? 0 : 3 - i, posOrder[i].Key.Equals(playerVehicle), GameSettings.Instance.GameType == GameType.Career);
				if(posOrder[i].Key.Equals(playerVehicle))
				{
					// Gate and pin totals are added to the profile only in events with more than
					// one driver.
					if(GameSettings.Instance.NumberOfDrivers > 1)
					{
						if(gameMode == GameMode.Jam) PlayerProfile.Instance.GatesCollected += score;
						else PlayerProfile.Instance.PinsCollected += score;
					}
						
					position = i + 1;		
				}
			}
			
			for (int i = 0; i < ResultsStars.Length; i++)
			{
				ResultsStars[i].gameObject.SetActive(i < 4 - position);
			}
		}
		else if(GameSettings.Instance.GameMode == GameMode.Knockout)
		{
			position = Instance.PlayerVehicle.RacePosition;
			
			var posOrder = new List<KeyValuePair<Driver, int>>();
			
			foreach (Driver driver in vehicles) 
			{
				posOrder.Add(new KeyValuePair<Driver, int> (driver, driver.Score));
			}
			
			posOrder.Sort (delegate(KeyValuePair<Driver, int> firstPair, KeyValuePair<Driver, int> nextPair) {return nextPair.Value.CompareTo (firstPair.Value);});
			
			for (int i = 0; i < posOrder.Count; i++)
			{
				string text = "KO";
				if(i == 0) text = "WINNER";
				
				if(posOrder[i].Key == PlayerVehicle) position = i + 1;
				
				resultsPositionLabels[i].SetValues(posOrder[i].Key.identifier, text, posOrder[i].Key.carName, (i + 1) + ".",3 - i < 0 ? 0 : 3 - i, posOrder[i].Key.Equals(playerVehicle), GameSettings.Instance.GameType == GameType.Career);
				if(posOrder[i].Key.Equals(playerVehicle))
				{
						if(GameSettings.Instance.NumberOfDrivers > 1 && i == 0) PlayerProfile.Instance.RacesWon += 1;
					
				}
			}
			
			for (int i = 0; i < ResultsStars.Length; i++)
			{
				ResultsStars[i].gameObject.SetActive(i < 4 - position);
			}
		}
		
		// Places 1 to 3 get a congratulation followed by the place; places 4 to 6 get only the
		// place; any other value plays nothing.
		switch (position) {
		case 1:
			Voices.PlayEvent(eVoices.Congratulations, 1.5f);
			Voices.PlayEvent(eVoices.You_Win, 3f);
			break;
		
		case 2:
			Voices.PlayEvent(eVoices.Congratulations, 1.5f);
			Voices.PlayEvent(eVoices.Second, 3f);
			break;
			
		case 3:
			Voices.PlayEvent(eVoices.Congratulations, 1.5f);
			Voices.PlayEvent(eVoices.Third, 3f);
			break;
			
		case 4:
			Voices.PlayEvent(eVoices.Fourth, 3f);
			break;
			
		case 5:
			Voices.PlayEvent(eVoices.Fifth, 3f);
			break;
			
		case 6:
			Voices.PlayEvent(eVoices.Sixth, 3f);
			break;
			
		default:
			break;
		}
		
		// Position 0 shows the localized loss text. Otherwise the number is followed by a
		// localized suffix key, with places above 3 sharing key 4; for example, 7 uses "format.4".
		PreResultsPanelStateLabel.text = position == 0 ? 
			Locale.Get("ig.preresults.state.value.loss") : 
				position + Locale.Get("format." + (position > 3 ? 4 : position));
		
		// Runs before the payout below. It fills rewards, which ShowResults checks three seconds
		// later.
		HandleCareer(position);
		ResultsPosition.text = position.ToString();
		ResultsPosition3.text = position.ToString();
		ResultsPosition2.text = Locale.Get("format." + (position > 3 ? 4 : position));
		ResultsPosition4.text = Locale.Get("format." + (position > 3 ? 4 : position));
		ResultsCareerItemsHolder.SetActive(GameSettings.Instance.GameType == GameType.Career);
		
		for(int i = 0; i < ResultsQuickRaceImages.Length; i++)
		{
			ResultsQuickRaceImages[i].gameObject.SetActive(GameSettings.Instance.GameType != GameType.Career);
		}
		
		// The payout comes from the event's first, second or third reward, and nothing is paid
		// below third. It is added to the coins immediately, so doubling later only has to add it
		// once more.
		if(GameSettings.Instance.GameType == GameType.Career)
		{
			switch (position) {
			case 1:
				CareerReward = CurrentCareerEvent.Rewards.first;
				break;
			case 2:
				CareerReward = CurrentCareerEvent.Rewards.second;
				break;
			case 3:
				CareerReward = CurrentCareerEvent.Rewards.third;
				break;
			default:
				CareerReward = 0;
				break;
				}
			
			PlayerProfile.Instance.Coins += CareerReward;
			
			ResultsCareerRewardText.text = "$" + CareerReward;
			// The doubler button is offered only when there is a reward to double and a rewarded
			// video has finished loading.
			if(CareerReward > 0 && videoLoaded)
		    	ResultsCareerRewardDoubler.gameObject.SetActive(true);
			else
		    	ResultsCareerRewardDoubler.gameObject.SetActive(false);
					
			for(int i = 0; i < ResultsCareerBadges.Length; i++)
			{
				// Every badge image gets the same sprite, loaded by the event's badge resource
				// name.
				ResultsCareerBadges[i].sprite = Resources.Load<Sprite>(CurrentCareerEvent._EventBadge);
			}
		}
		
		switch(position)
		{
		case 1:
			// Each channel is multiplied by about 1/255, so 255 becomes 1.0 and 228 about 0.894.
			// Gold, silver and bronze tints cover places 1 to 3, and every other place gets a
			// fully transparent shield.
			ResultsShield.color = new Color(255 * 0.003921569f, 228 * 0.003921569f, 0f, 1f);
			ResultsShield2.color = new Color(255 * 0.003921569f, 228 * 0.003921569f, 0f, 1f);
			break;
		case 2:
			ResultsShield.color = new Color(205 * 0.003921569f, 205 * 0.003921569f, 205 * 0.003921569f, 1f);
			ResultsShield2.color = new Color(205 * 0.003921569f, 205 * 0.003921569f, 205 * 0.003921569f, 1f);
			break;
		case 3:
			ResultsShield.color = new Color(230 * 0.003921569f, 158 * 0.003921569f, 47 * 0.003921569f, 1f);
			ResultsShield2.color = new Color(230 * 0.003921569f, 158 * 0.003921569f, 47 * 0.003921569f, 1f);
			break;
		default:
			ResultsShield.color = new Color(0f, 0f, 0f, 0f);
			ResultsShield2.color = new Color(0f, 0f, 0f, 0f);
			break;
		}
		// Career results use the first shield, and quick-race results use the second.
		ResultsShield.gameObject.SetActive(GameSettings.Instance.GameType == GameType.Career);
		ResultsShield2.gameObject.SetActive(GameSettings.Instance.GameType != GameType.Career);
		
		UpdateEntryFee(); //only career mode supported so far
		
		// Career events are logged with the event name, quick races without it. Both include the
		// mode, the player's car and the place.
		var parameters = new Dictionary<string, string>();
		string messageName;
		if (GameSettings.Instance.GameType == GameType.Career) {
			messageName = "Finish Career Event";
			parameters.Add("Career Event", CurrentCareerEvent._EventName);
		} else {
			messageName = "Finish Quick Race";
		}
		parameters.Add("GameMode", gameMode.ToString());
		parameters.Add("Player Car", GameSettings.Instance.PlayerVehicle.Name);
		parameters.Add("pos", position.ToString());
		
        Flurry.Instance.LogEvent(messageName, parameters);
	}
	
	/// <summary>
	/// In career mode, the entry fee and the restart button are shown only when the coins cover the
	/// event's fee. A fee of zero shows the localized "free" text instead of a number. Outside
	/// career mode the fee is hidden and the restart button is left unchanged.
	/// </summary>
	private void UpdateEntryFee ()
	{
		if (GameSettings.Instance.GameType == GameType.Career) {
			bool enoughMoney = CurrentCareerEvent.EventPrize <= PlayerProfile.Instance.Coins;
			if (enoughMoney) {
				if (CurrentCareerEvent.EventPrize > 0) {
					ResultCareerEntryFeeText.text = CurrentCareerEvent.EventPrize.ToString ();
				} else {
					ResultCareerEntryFeeText.text = Locale.Get("prize.type.free");
				}
			}
			ResultCareerEntryFee.gameObject.SetActive (enoughMoney);
			ResultsRestartButton.gameObject.SetActive (enoughMoney);
		} else {
			ResultCareerEntryFee.gameObject.SetActive (false);
		}
	}
	
	/// <summary>
	/// For a career placing below 4, stores a star reward of 4 − place (1st → 3, 3rd → 1), collects
	/// the newly unlocked items into rewards, and advances progress. A worse placing keeps the last
	/// played level on the same event. The profile is saved in every case.
	/// </summary>
	public void HandleCareer(int myPosition)
	{
		if(GameSettings.Instance.GameType == GameType.Career && myPosition<4)
		{
			PlayerProfile.Instance.SetRewardForCareerEvent(GameSettings.Instance.currentCareerEvent,4-myPosition);
			
			rewards = PlayerProfile.Instance.UnlockItemsForCareerEvent(GameSettings.Instance.currentCareerEvent);
			
			// The next stage is unlocked only when this event is the furthest one unlocked and is
			// not the final event in the career list.
			if(GameSettings.Instance.currentCareerEvent == PlayerProfile.Instance.CareerStageUnlocked && GameSettings.Instance.currentCareerEvent+1!=CareerSettings.Instance.Career.Length)
				PlayerProfile.Instance.CareerStageUnlocked = GameSettings.Instance.currentCareerEvent+1;
			if(GameSettings.Instance.currentCareerEvent+1!=CareerSettings.Instance.Career.Length)
				PlayerProfile.Instance.LastPlayedCareerLevel = GameSettings.Instance.currentCareerEvent+1;
			
			// True only for the final career event. menuCoroutine may then route to the credits.
			waslast = GameSettings.Instance.currentCareerEvent+1==CareerSettings.Instance.Career.Length;
		}
		else if(GameSettings.Instance.GameType == GameType.Career)
			PlayerProfile.Instance.LastPlayedCareerLevel = GameSettings.Instance.currentCareerEvent;
		
		PlayerProfile.Instance.Save();
	}
	
	void OnDiable () {
	}
	
	/// <summary>
	/// Per-frame state machine. Starting and Racing tick the countdown and standings. Ending runs
	/// the results once and moves to Ended in the same frame. Ended hides the race HUD once. After
	/// the switch, the compass, edge wrapping and speed readout update for Starting and Racing
	/// only.
	/// </summary>
	void Update () {
		switch(gameState) {
		case GameState.Starting:
			CareerReward = 0;
			if (DistanceLabel.enabled) DistanceLabel.enabled = false;
			RefreshCountDown();
			UpdatePositionsLabel();
			gameendedonce=false;
			break;
			
		case GameState.Racing:
			// The countdown keeps ticking into Racing until it drops below zero. That last call
			// runs the ≤0 branch, which hides "GO!" and enables the in-race buttons.
			if (countDown >= 0) {
				RefreshCountDown ();			
			}
			if (!DistanceLabel.enabled) {
				DistanceLabel.enabled = true;
			}
			DistanceLabel.text = PlayerProfile.Instance.GetDistance (Distance);
			UpdatePositionsLabel();
			break;
			
		// Reached after GameOver. The results are built here, and the result panels are revealed
		// by the ShowResults coroutine after its delay.
		case GameState.Ending:
			GameStateChanged();
			UpdateResults ();
			Rescue.gameObject.SetActive (false);
			StartCoroutine (ShowResults());
			gameState = GameState.Ended;
			break;
			
		case GameState.Ended:
			if(!gameendedonce)
			{
				PreResultsPanel.gameObject.SetActive(true);
				CompassPanel.gameObject.SetActive(false);
				TopInfoLabel.transform.parent.gameObject.SetActive(false);
				playerSpeedPanel.SetActive(false);
				gameendedonce = true;
			}
			break;
		default:
			break;
		}
		
		// While paused, the Escape key resumes the game; OnResume itself waits half a real second
		// first.
		if(gameState == GameState.Paused && Input.GetKeyDown(KeyCode.Escape)) OnResume();

		if(gameState == GameState.Ended || gameState == GameState.Ending || gameState == GameState.Paused) return;

		// WorldArrow is parented to the main camera and turned toward the target, so its local yaw
		// is the bearing relative to the view. That bearing drives the 2D compass needle.
		if (playerVehicle.Target != null && WorldArrow != null){
			Distance = Vector3.Distance(playerVehicle.Target.position, playerVehicle.transform.position);
			WorldArrow.transform.LookAt(playerVehicle.Target);

			float compassRotation = WorldArrow.transform.localRotation.eulerAngles.y;
			Vector3 yrot = Vector3.up;

			CompassTargetIndicator.sprite = CompasstargetSprite;
			CompassTargetIndicator.transform.rotation = Quaternion.identity;

			// Bearings up to 50° and from 310° on are drawn as they are. Anything between is
			// pinned to the nearer edge with the arrow sprite: 120° becomes 50°, and 250° becomes
			// 310° with the icon's up vector flipped.
			if(compassRotation < 180)
			{
				if(compassRotation > 50)
				{
					compassRotation = 50;

					CompassTargetIndicator.sprite = CompasstargetSpriteArrow;

				}
			}
			else if (compassRotation < 310)
			{
				compassRotation = 310;

				CompassTargetIndicator.sprite = CompasstargetSpriteArrow;

				yrot = Vector3.down;
			}

			GUIArrow.transform.localRotation = Quaternion.Euler(0, compassRotation, 0);
			// Counter-rotates the compass dial by the camera's yaw, so the dial's north stays
			// fixed while the view turns.
			Compass.transform.rotation = Quaternion.Euler(0,-Camera.main.transform.rotation.eulerAngles.y,0);
			GUIArrowTarget.transform.LookAt(RTCam.transform, yrot);
		}

		// Wraps the player to the opposite side when it passes half the terrain size from the
		// origin. The terrain size's y component holds the z extent.
		if(playerVehicle != null)
		{
			var ts = terrainManager.TerrainSize;
			float halfX = ts.x * 0.5f;
			float halfZ = ts.y * 0.5f;
			
			float xPos = playerVehicle.transform.position.x;
			// For example, with a 500-unit size and x = 260, x becomes 260 − 500 = −240. The
			// position is written back only when a coordinate actually changed.
			if (xPos > halfX) xPos -= ts.x;
			if (xPos < -halfX) xPos += ts.x;
			
			float zPos = playerVehicle.transform.position.z;
			if (zPos > halfZ) zPos -= ts.y;
			if (zPos < -halfZ) zPos += ts.y;
			
			if (playerVehicle.transform.position.x != xPos || 
			    playerVehicle.transform.position.z != zPos) {
				playerVehicle.transform.position = new Vector3(xPos,
      			playerVehicle.transform.position.y,
			    zPos);
			}
			
			// The rigidbody speed is converted to display units by PlayerProfile.GetSpeed.
			playerSpeed.text = PlayerProfile.Instance.GetSpeed(playerVehicle.rigidbody.velocity.magnitude);
		}
	}

	/// <summary>
	/// Waits three scaled seconds while the pre-results panel shows, then opens the reward panel if
	/// unlocks are pending, otherwise the results panel.
	/// </summary>
	private IEnumerator ShowResults ()
	{
		yield return new WaitForSeconds(3f);
		PreResultsPanel.gameObject.SetActive(false);
		if (rewards.Count > 0) {
			UpdateRewards ();
			RewardPanel.gameObject.SetActive (true);
		} else {
			ResultsPanel.gameObject.SetActive (true);
		}
	}
	
	/// <summary>
	/// Advances the countdown by the frame time and plays each voice number once as the value
	/// crosses whole seconds. At 1 the race state switches to Racing; at 0 the countdown panel is
	/// replaced by the race controls.
	/// </summary>
	private void RefreshCountDown () {
		countDown -= Time.deltaTime;
		
		Rescue.gameObject.SetActive(false);
		CameraChangedButton.gameObject.SetActive(false);
		CompassPanel.gameObject.SetActive(false);
		CountDownPanel.gameObject.SetActive(true);
		
		// The label shows the whole number above 1: 3.4 shows "3", 1.2 shows "1", and 1.0 or less
		// shows "GO!".
		CountDownLabel.text = countDown > 1 ? Mathf.FloorToInt(countDown).ToString() : "GO!";
		
		if(countDown <= 0f)
		{
			CountDownPanel.gameObject.SetActive(false);
			Rescue.gameObject.SetActive(true);
			CompassPanel.gameObject.SetActive(!(GameMode.Freeride == gameMode));
			CameraChangedButton.gameObject.SetActive(true);
			PauseButton.gameObject.SetActive(true);
		}
		else if(countDown <= 1)
		{
			// countdownlastnumber holds the previous band's floor, so "Go" plays on the first
			// frame at or below 1 and not again. The same pattern applies to the bands below it.
			if(Mathf.FloorToInt(countdownlastnumber) !=0)
				Voices.PlayEvent(eVoices.Go, 0);
			countdownlastnumber = Mathf.FloorToInt(countDown);
			CountDownPanel.GetComponent<UnityEngine.Animator>().SetTrigger("fadeoutstart");
			// The switch to Racing happens once. Later frames in this band only refresh the HUD
			// visibility.
			if(gameState != GameState.Racing)
			{
				gameState = GameState.Racing;
				GameStateChanged();
			}
			CompassPanel.gameObject.SetActive(!(GameMode.Freeride == gameMode));
			PositionsLabel.gameObject.SetActive(!(GameMode.Freeride == gameMode));
			TopInfoLabel.transform.parent.gameObject.SetActive(!(GameMode.Freeride == gameMode));
			playerSpeedPanel.SetActive(true);
		}
		else if (countDown <= 2 )
		{
			if(Mathf.FloorToInt(countdownlastnumber) !=1)
				Voices.PlayEvent(eVoices.One, 0);
			countdownlastnumber = Mathf.FloorToInt(countDown);
		}
		else if (countDown <= 3 )
		{
			if(Mathf.FloorToInt(countdownlastnumber) !=2)
				Voices.PlayEvent(eVoices.Two, 0);
			countdownlastnumber = Mathf.FloorToInt(countDown);
		}	
		else if (countDown <= 4 )
		{
			// Starting from countdownlastnumber 4, the first frame below 4 plays "Three" and
			// stores 3, which suppresses repeats until the value falls under 3.
			if(Mathf.FloorToInt(countdownlastnumber) != 3)
			{
				
				Voices.PlayEvent(eVoices.Three, 0);
			}			
			countdownlastnumber = Mathf.FloorToInt(countDown);	
		}
	}

	/// <summary>
	/// Puts the cars back on their spawn points and re-enters Starting. GameStateChanged then
	/// restarts the player's start camera and notifies the mode component. Called by RestartGame
	/// after the countdown has been reset.
	/// </summary>
	private void StartGame () {
		CountDownPanel.GetComponent<UnityEngine.Animator>().SetTrigger("default1");
		
		SpawnVehicles();
		
		gameState = GameState.Starting;
		GameStateChanged();
		
		PositionsLabel.gameObject.SetActive(!(GameMode.Freeride == gameMode));
		
		if(TopInfoLabel != null)
		{
			if(gameMode == GameMode.Freeride)
				TopInfoLabel.transform.parent.gameObject.SetActive(false);
			else if(gameMode == GameMode.ABRace)
				TopInfoLabel.text = Mathf.RoundToInt(Mathf.Max(0, playerVehicle.DistanceTraveled) * 100) + "%";
			else if(gameMode == GameMode.Jam)
				TopInfoLabel.text = "Gates: " + playerVehicle.Score + "/" + GameSettings.Instance.targetScore;
			else if(gameMode == GameMode.Collector)
				TopInfoLabel.text = "Score: " + playerVehicle.Score + "/" + GameSettings.Instance.targetScore;
			else if(gameMode == GameMode.Race || gameMode == GameMode.Knockout)
				TopInfoLabel.text = "Laps: " + (playerVehicle.currentLap > GameSettings.Instance.laps ? GameSettings.Instance.laps : playerVehicle.currentLap) + "/" + GameSettings.Instance.laps;
			
			RewardPanel.gameObject.SetActive(false);
			PausePanel.gameObject.SetActive(false);
			PauseButton.gameObject.SetActive(false);
			PositionsLabel.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Clears finish data and the per-driver lap, score and position fields, rewinds the countdown
	/// to 4, and respawns through StartGame. The camera is reset after spawning so that it follows
	/// the new position.
	/// </summary>
	public void RestartGame ()
	{
		WrongCheckpoint.gameObject.SetActive(false);
		IngameMessage.gameObject.SetActive(false);
		finished.Clear();
		
		for(int i = 0; i < Instance.vehicles.Count; i++)
		{
			Instance.vehicles[i].Score = 0;
			Instance.vehicles[i].currentLap = 0;
			Instance.vehicles[i].RacePosition = 0;
			Instance.vehicles[i].isRacing = true;
		}

		UpdatePositionsLabel();
		
		countdownlastnumber = 4;
		countDown = 4f;

        StartGame();
		carCamera.Reset();
		PreResultsPanel.gameObject.SetActive(false);
		ResultsPanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Called when a mode decides the race is over. It only moves to Ending and hides the in-race
	/// panels; results are built on the next Update.
	/// </summary>
	public void GameOver () {
		WrongCheckpoint.gameObject.SetActive(false);
		IngameMessage.gameObject.SetActive(false);
		gameState = GameState.Ending;
        GameStateChanged();
        UpdatePositionsLabel();
		RewardPanel.gameObject.SetActive(false);
		PausePanel.gameObject.SetActive(false);
		PauseButton.gameObject.SetActive(false);
		PositionsLabel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Chooses one spawn group for the event. Knockout reads spawn points from the Race subtree,
	/// and a mode without its own subtree falls back to "Jam". Racing modes look under the track's
	/// subtree; for example, track 2 reads "2/SpawnPoints".
	/// </summary>
	private void SetupSpawnPoints() {
		GameMode gm = GameSettings.Instance.GameMode;
		Transform modeRoot = referenceTerrain.transform.FindChild (gm == GameMode.Knockout ? 
			GameMode.Race.ToString () : 
			gm.ToString ());
		if(modeRoot == null) modeRoot = referenceTerrain.transform.FindChild ("Jam");
		
		Transform g;
		if (gm == GameMode.Race || gm == GameMode.Knockout ||gm == GameMode.ABRace) {
			g = modeRoot.FindChild (currentRaceTrack.ToString () + "/SpawnPoints");
		} else {
			g = modeRoot.FindChild ("SpawnPoints");
		}
		
		// Random.Range with integer bounds excludes the upper bound, so any existing group index
		// can be picked.
		var rnd = UnityEngine.Random.Range(0,g.childCount);
		Transform ch = g.GetChild(rnd);

		
		for (int i = 0; i < ch.childCount; i++) {
			spawnPoints.Add (ch.transform.GetChild (i));
		}
	}
	
	/// <summary>
	/// Passes every GameMode name as a scene name to the TerrainManager on this object, adding the
	/// component when it is missing.
	/// </summary>
	private void CreateTerrain() {
		List<string> scenes = new List<string>();
		foreach(string sceneName in Enum.GetNames(typeof(GameMode))) {
			scenes.Add(sceneName);
		}
		
		terrainManager =  gameObject.GetComponent<TerrainManager>();
		if (terrainManager == null) {
			terrainManager = gameObject.AddComponent<TerrainManager>();
		}
		terrainManager.CreateTerrain(referenceTerrain.gameObject, scenes.ToArray(), GameSettings.Instance.TerrainQuality);
	}
	
	/// <summary>
	/// Creates NumberOfDrivers − 1 AI cars and then the player's car. It assigns shuffled driver
	/// names, paints that differ from the player's when the model matches, AI opponent lists and
	/// the sky cube map. The player is added last.
	/// </summary>
	private void CreateVehicles () {
		List<DriverInfo> drivers = new List<DriverInfo>(GameSettings.Instance.AllDirverNames);
		// Swaps each slot with a random one so that the AI cars receive driver names in random
		// order.
		for(int i = 0; i < drivers.Count; i++)
		{
			int n = UnityEngine.Random.Range(0, drivers.Count);
			DriverInfo bDriver = drivers[i];
			drivers[i] = drivers[n];
			drivers[n] = bDriver;
		}
		
		VehicleInfo playerVehicleInfo = GameSettings.Instance.PlayerVehicle;
		// The paint the player last chose for the current car, used below to keep same-model
		// opponents from matching it.
		int playerPaint	= PlayerProfile.Instance.LastPainted[PlayerProfile.Instance.PlayerVehicleIndex];
		int stepSize = 1;
		
		if (GameSettings.Instance.GameType == GameType.Career) 
		{
			CareerSettings career = CareerSettings.Instance;
			CurrentCareerEvent = CareerSettings.Instance.Career [GameSettings.Instance.currentCareerEvent];
			
			// Career opponents come from the event's opponent list, one per AI slot. Each entry
			// gives the car and the AI difficulty.
			for (int i = 0; i < GameSettings.Instance.NumberOfDrivers - 1; i++) {
				OpponentPlayer opponentInfo = CurrentCareerEvent._Opponents [i];
			
				GameObject vehicle = Instantiate (Resources.Load<GameObject> (opponentInfo.GetCar ()), 
				                                  Vector3.zero, 
				                                  Quaternion.identity) as GameObject;
				// Each AI car's object is named after its index, and the player's after the count
				// of AI cars, so the names run 0 to NumberOfDrivers − 1.
				vehicle.name = i.ToString ();
				vehicles.Add (vehicle.AddComponent<DriverAI> ());
				vehicle.GetComponent<Driver> ().SetBoS (0.66f);
				vehicle.GetComponent<DriverAI> ().baseLevel = opponentInfo.AIDifficulty;
				vehicle.GetComponent<DriverAI> ().SetLevel (opponentInfo.AIDifficulty);
				vehicle.GetComponent<Driver> ().identifier =  drivers[i].Name;
				VehicleInfo theVehicleInfo = GameSettings.Instance.GetCarByID (opponentInfo.GetCar ());
				vehicle.GetComponent<Driver> ().carName = theVehicleInfo.Name;
			
				TextureChanger textureChanger = vehicle.GetComponentInChildren<TextureChanger> ();
				int paintMapId = UnityEngine.Random.Range (0, theVehicleInfo.paints.Length);			
				if (theVehicleInfo.Id == playerVehicleInfo.Id) {
					if (paintMapId == playerPaint) {
						paintMapId = paintMapId + stepSize;
						// On a paint clash the paint index steps by stepSize, which then flips:
						// ~(1 − 1) = −1, and ~(−1 − 1) = 1. With 4 paints and player paint 3, the
						// first clash gives 4, which wraps to 0. A later clash steps down by one.
						stepSize = ~(stepSize - 1);
						if (paintMapId >= theVehicleInfo.paints.Length) {
							paintMapId = 0;
						} else if (paintMapId < 0) {
							paintMapId = theVehicleInfo.paints.Length - 1;
						}
					}
				}
				textureChanger.SetTexture (theVehicleInfo.paints [paintMapId].Paint);
			}
		} 
		else 
		{
			List<VehicleInfo> allVehicleInfos = new List<VehicleInfo>(GameSettings.Instance.AllVehicle);
			for(int i = 0; i < allVehicleInfos.Count; i++)
			{
				VehicleInfo bVehicle = allVehicleInfos[i];
				int n = UnityEngine.Random.Range(0,allVehicleInfos.Count);
				allVehicleInfos[i] = allVehicleInfos[n];
				allVehicleInfos[n] = bVehicle;
			}
			
			for (int i = 0; i < GameSettings.Instance.NumberOfDrivers - 1; i++) {
				// With the Same option every opponent uses the player's car. Otherwise opponents
				// take cars from the shuffled list in order.
				var sameCar = GameSettings.Instance.opponents == OpponentsType.Same;
				VehicleInfo opponentVehicleinfo = sameCar ? GameSettings.Instance.PlayerVehicle :					(allVehicleInfos [i]);
				 
				GameObject vehicle = Instantiate (Resources.Load<GameObject> (opponentVehicleinfo.Id),
				                                  Vector3.zero, 
				                                  Quaternion.identity) as GameObject;
				vehicle.name = i.ToString ();
				
				vehicles.Add (vehicle.AddComponent<DriverAI> ());
				vehicle.GetComponent<Driver> ().SetBoS (0.66f);
				vehicle.GetComponent<DriverAI> ().baseLevel = GameSettings.Instance.difficulty;
				vehicle.GetComponent<DriverAI> ().SetLevel (GameSettings.Instance.difficulty);
				vehicle.GetComponent<Driver> ().carName = opponentVehicleinfo.Name;
				vehicle.GetComponent<Driver> ().identifier = drivers[i].Name;
				
				TextureChanger textureChanger = vehicle.GetComponentInChildren<TextureChanger> ();
				
				int paintMapId;
				if (sameCar) {
					// Same-car opponents cycle through the paints by index. With 3 paints,
					// opponents 0 to 4 get 0, 1, 2, 0 and 1, before the player clash check.
					paintMapId = i % opponentVehicleinfo.paints.Length;
					// so if ai is the same car and the same paintjob as player
					//we find next paintjob & most important don't allow to paintjob to be under 0 or over the max amount of paintjob ::D
					if (paintMapId == playerPaint) {
						paintMapId = paintMapId + stepSize;
						stepSize = ~(stepSize-1);
						if (paintMapId >= opponentVehicleinfo.paints.Length) {
							paintMapId = 0;
						} else if (paintMapId < 0) {
							paintMapId = opponentVehicleinfo.paints.Length - 1;
						}
					}
				} else {
					paintMapId = UnityEngine.Random.Range (0, opponentVehicleinfo.paints.Length);
					if (opponentVehicleinfo.Id == playerVehicleInfo.Id) {
						if (paintMapId == playerPaint) {
							paintMapId = paintMapId + stepSize;
							stepSize = ~(stepSize - 1);
							if (paintMapId >= opponentVehicleinfo.paints.Length) {
								paintMapId = 0;
							} else if (paintMapId < 0) {
								paintMapId = opponentVehicleinfo.paints.Length - 1;
							}
						}
					}
				}
				textureChanger.SetTexture (opponentVehicleinfo.paints [paintMapId].Paint);
			}
		}

		// Removes CarCamera objects found in the children of AI cars, so that only the player's
		// car keeps its camera.
		for (int i = 0; i < vehicles.Count; i++) {
			CarCamera cc = vehicles [i].GetComponentInChildren<CarCamera> ();
			
			if (cc != null) {
				if (cc.gameObject != vehicles [i].gameObject) {
					DestroyImmediate (cc.gameObject);
				}
			}
		}
		
		GameObject vehicleObj = Instantiate (
			Resources.Load<GameObject> (playerVehicleInfo.Id), 
			Vector3.zero, 
			Quaternion.identity) as GameObject;
		// DriverPlayer is added at runtime, so the player prefab is the same kind of car asset as
		// the AI prefabs.
		playerVehicle = vehicleObj.AddComponent<DriverPlayer> ();
		playerVehicle.name = vehicles.Count.ToString ();
		playerVehicle.GetComponent<Driver> ().identifier = PlayerProfile.Instance.playerName;
		
		TextureChanger playerTextureChanger = playerVehicle.GetComponentInChildren<TextureChanger> ();
		playerTextureChanger.SetTexture (
			playerVehicleInfo.paints [PlayerProfile.Instance.LastPainted [PlayerProfile.Instance.PlayerVehicleIndex]].Paint
		);
		
		vehicles.Add ( playerVehicle );
		// The player's brake-on-steer is the profile setting scaled by the same 0.66 factor the AI
		// use as a fixed value.
		playerVehicle.GetComponent<Driver> ().SetBoS (PlayerProfile.Instance.BrakeOnSteer * 0.66f);
		
		var carCameraTransform = playerVehicle.transform.FindChild ("CarCamera");
		carCameraTransform.gameObject.SetActive (true);
		carCamera = carCameraTransform.GetComponent<CarCamera> ();
		carCamera.Type = PlayerProfile.Instance.LastCamera;
		
		// The car's "Arrow" child is moved under the main camera with zero local offset and
		// rotation, so Update can read its yaw relative to the view.
		WorldArrow = playerVehicle.transform.FindChild ("Arrow").gameObject;
		WorldArrow.transform.SetParent(GameObject.FindGameObjectWithTag("MainCamera").transform);
		WorldArrow.transform.rotation = Quaternion.identity;
		WorldArrow.transform.localRotation = Quaternion.identity;
		WorldArrow.transform.localPosition = Vector3.zero;
		
		playerVehicle.carName = playerVehicleInfo.Name;
		
		// Each AI learns about every other car, the player included. Materials exposing _CarCube
		// get the skybox cube map, when the skybox has one.
		Texture cubeMapTexture = RenderSettings.skybox.GetTexture ("_Tex");
		for (int i = 0; i < vehicles.Count; i++) {
			if (vehicles [i].getType () == DriverType.Computer) {
				for (int j = 0; j < vehicles.Count; j++) {
					if (i != j) {
						(vehicles [i] as DriverAI).AddOpponent (vehicles [j].transform);
					}
				}
			}
			
			if (cubeMapTexture != null) {
				Renderer[] cmrenders = vehicles[i].GetComponentsInChildren<Renderer>();
				foreach(Renderer r in cmrenders) {
					Material[] materials = r.materials;
					foreach(Material m in materials) {
						if (m.HasProperty("_CarCube")) {
							m.SetTexture("_CarCube", cubeMapTexture);
						}
					}
				}
			}
		}
		
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Places vehicle i on spawnPoints[i], shifted by the offset of the player area, 0.5 units
	/// above the terrain height, and clears car control state and the last gate. It logs an error
	/// when there are more vehicles than spawn points.
	/// </summary>
	private void SpawnVehicles () {
		if (vehicles.Count > spawnPoints.Count) {
			Debug.LogError("tú sok autaú!");
		}
		// Spawn points are authored on the reference terrain. This offset moves them onto the
		// terrain area the player actually drives on.
		Vector3 offSet = terrainManager.GetPlayerArea().transform.position-referenceTerrain.transform.position;
		for (int i = 0; i < vehicles.Count; i++) {
			float spawnX = spawnPoints[i].position.x + offSet.x;
			float spawnZ = spawnPoints[i].position.z + offSet.z;
			float spawnY = terrainManager.GetHeight(spawnX, spawnZ) + 0.5f;
			
			vehicles[i].transform.position = new Vector3(spawnX, spawnY, spawnZ);
			vehicles[i].transform.rotation = Quaternion.Euler(spawnPoints[i].rotation.eulerAngles);
			
			vehicles[i].GetComponent<CarControl>().reset();
			vehicles[i].lastGate = null;
		}
	}
	
	/// <summary>
	/// Builds the mode component from the current career event's settings, enters Starting, and
	/// logs the event start. The mode subscribes to the state event before Starting is raised, so
	/// it receives that first notification.
	/// </summary>
	private void CreateCareerGameMode() {
		CareerSettings career = CareerSettings.Instance;
		CurrentCareerEvent = CareerSettings.Instance.Career [GameSettings.Instance.currentCareerEvent];
		
		switch(gameMode) {
		case GameMode.Collector:
			CreateCollector(CurrentCareerEvent._CheckPointAmmount, 1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.collector");
			break;
			
		case GameMode.Jam:
			CreateJam(CurrentCareerEvent._CheckPointAmmount, 1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.jam");
			break;
			
		case GameMode.Freeride:
			CreateFreeRide();
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.freeride");
			break;
			
		case GameMode.Race:
			CreateRace(CurrentCareerEvent._Laps);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.race");
			break;
			
		case GameMode.Knockout:
			// Career knockouts run one lap per opponent plus one; for example, 4 cars give 4 − 1 =
			// 3 laps.
			CreateKnockout(vehicles.Count-1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.knockout");
			break;
			
		case GameMode.ABRace:
			CreateABRace(1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.ab");
			break;
			
		default:
			Debug.LogError("Invalid GameMode! (" + gameMode + ")");
			break;
		}
		
		gameState = GameState.Starting;
		GameStateChanged();
		
		var parameters = new Dictionary<string, string>();
		parameters.Add("Career Event", CurrentCareerEvent._EventName);
		parameters.Add("GameMode", gameMode.ToString());
		parameters.Add("Player Car", GameSettings.Instance.PlayerVehicle.Name);
		
        Flurry.Instance.LogEvent("Start Career Event", parameters);
	}
	
	/// <summary>
	/// Quick-race counterpart of CreateCareerGameMode, taking targetScore and laps from
	/// GameSettings. Knockout is fixed at 3 laps and A-to-B at 1.
	/// </summary>
	private void CreateGameMode () {
		switch(gameMode) {
		case GameMode.Collector:
			CreateCollector(GameSettings.Instance.targetScore, 1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.collector");
			break;
			
		case GameMode.Jam:
			CreateJam(GameSettings.Instance.targetScore, 1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.jam");
			break;
			
		case GameMode.Freeride:
			CreateFreeRide();
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.freeride");
			break;
			
		case GameMode.Race:
			CreateRace(GameSettings.Instance.laps);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.race");
			break;
			
		case GameMode.Knockout:
			CreateKnockout(3);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.knockout");
			break;
			
		case GameMode.ABRace:
			CreateABRace(1);
			ResultsScoreLabel.text = Locale.Get("ig.results.scorelabel.ab");
			break;
			
		default:
			Debug.LogError("Invalid GameMode! (" + gameMode + ")");
			break;
		}
		
		gameState = GameState.Starting;
		GameStateChanged();
		
		var parameters = new Dictionary<string, string>();
		parameters.Add("GameMode", gameMode.ToString());
		parameters.Add("Player Car", GameSettings.Instance.PlayerVehicle.Name);
		parameters.Add("Opponents", GameSettings.Instance.opponents.ToString());
		
        Flurry.Instance.LogEvent("Start Quick Race", parameters);
	}
	
	/// <summary>
	/// Losing focus pauses the game only while it is racing or already paused, never during the
	/// countdown or on the results screens.
	/// </summary>
	void OnApplicationFocus(bool focus) {
		if (!focus && gameState != GameState.Starting && gameState != GameState.Ending && gameState != GameState.Ended) {
			OnPause();
		}
	}
	
	/// <summary>
	/// Starts the restart after a short real-time delay. useEntryfee decides whether a career
	/// event's fee is charged again.
	/// </summary>
	public void OnRestart(bool useEntryfee) {
		StartCoroutine (restartCoroutine(useEntryfee));
	}
	
	/// <summary>
	/// Shows the rewarded video. Its callback schedules DoubleReward, which acts only if the
	/// viewing succeeded.
	/// </summary>
	public void OnDoubleReward()
	{
		
		AdvertManager.Instance.ShowRewardVideo(
			delegate(bool success)
			{
				StartCoroutine (DoubleReward(success));
			}
		);
	}
	
	/// <summary>
	/// Waits for the end of the frame before touching the UI from the advert callback. On success
	/// it pays CareerReward a second time, shows the doubled amount and refreshes the fee
	/// visibility. The doubler is hidden and the video marked as spent either way.
	/// </summary>
	IEnumerator DoubleReward(bool success)
	{
		yield return new WaitForEndOfFrame();
		if (success)
		{
			PlayerProfile.Instance.Coins += CareerReward;
			PlayerProfile.Instance.Save();
			ResultsCareerRewardText.text = "$" + (2 * CareerReward);
			ResultsCareerRewardTextAnimator.Play("Change", -1 ,0f);
			UpdateEntryFee ();
		}
		
		ResultsCareerRewardDoubler.gameObject.SetActive(false);
		videoLoaded = false;
	}
	
	/// <summary>
	/// Waits half a second in real time, which still passes while the time scale is zero. It then
	/// restores time and input, hides the HUD, charges the career fee if requested, and restarts.
	/// </summary>
	IEnumerator restartCoroutine (bool useEntryFee) {
		
		float pauseEndTime = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < pauseEndTime)
		{
			yield return 0;
		}
		
		Time.timeScale = defaultTimeScale;
		InputManager.Instance.InputHolder.SetActive(true);
		CompassPanel.gameObject.SetActive(false);
		PausePanel.gameObject.SetActive(false);
		TopInfoLabel.transform.parent.gameObject.SetActive(false);
		playerSpeedPanel.SetActive(false);
		
		if (GameSettings.Instance.GameType == GameType.Career && useEntryFee)
		{
			PlayerProfile.Instance.Coins -= CurrentCareerEvent.EventPrize;
			PlayerProfile.Instance.Save();
		}
		
		RestartGame();
		
		Input.multiTouchEnabled = true;
		
		// Requests a new rewarded video when the previous one was used or never loaded, so the
		// doubler can be offered on the next result.
		if(!videoLoaded)
		{
			LoadRewardVideo();
		}
	}
	
	public void OnMenu() {
		StartCoroutine(menuCoroutine());
	}
	
	/// <summary>
	/// After half a real second it restores time, frees memory, sets the credits route when the
	/// final career event ended with stars, and loads the loading scene with loadmenu set.
	/// </summary>
	IEnumerator menuCoroutine () {
		float pauseEndTime = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < pauseEndTime)
		{
			yield return 0;
		}
		
		Time.timeScale = defaultTimeScale;
	
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		if(waslast)
		{
		int stars = PlayerProfile.Instance.GetRewardForCareerEvent(GameSettings.Instance.currentCareerEvent);
		if(stars > 0 && gameState == GameState.Ended)
			GameSettings.Instance.lastEvent = GameSettings.LastEvent.Credits;}
			
		GameSettings.Instance.loadmenu = true;
		Application.LoadLevel("LoadingScene");
	}
	
	/// <summary>
	/// Freezes time and input, shows the pause panel, and announces Paused to the mode components.
	/// </summary>
	public void OnPause () {
		Input.multiTouchEnabled = false;
		Rescue.gameObject.SetActive(false);
		gameState = GameState.Paused;
		Time.timeScale = 0f;
		
		InputManager.Instance.InputHolder.SetActive(false);
		CompassPanel.gameObject.SetActive(false);
		PausePanel.gameObject.SetActive(true);
		
		GameStateChanged();
	}
	
	public void OnResume () {
		StartCoroutine(resumeCoroutine());
	}
	
	/// <summary>
	/// Waits half a real second while time is still frozen, then restores input and time, returns
	/// to Racing and shows the race controls again.
	/// </summary>
	IEnumerator resumeCoroutine () {
		float pauseEndTime = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < pauseEndTime)
		{
			yield return 0;
		}
		
		Input.multiTouchEnabled = true;
		Time.timeScale = defaultTimeScale;
		gameState = GameState.Racing;
		
		InputManager.Instance.InputHolder.SetActive(true);
		CompassPanel.gameObject.SetActive(!(GameMode.Freeride == gameMode));
		PausePanel.gameObject.SetActive(false);
		Rescue.gameObject.SetActive(true);
		
		GameStateChanged();
	}
	
	/// <summary>
	/// Restarts the player's start camera each time Starting is entered, then passes the new state
	/// to every subscribed mode component.
	/// </summary>
	void GameStateChanged () {
		if (gameState == GameState.Starting) {		
			StartCoroutine(playerVehicle.StartCamera());
		}
		
		if (GameStateChangedHandler != null) {	
			GameStateChangedHandler(gameState);
		}
	}
	
	/// <summary>
	/// Knockout reuses the Race subtree of the current track. It clones the track objects, spline
	/// and checkpoints onto the player area, measures trackLength, and subscribes the new mode
	/// component.
	/// </summary>
	private void CreateKnockout (int laps = 3)
	{
		GameSettings.Instance.laps = laps;

		var gamemode = gameObject.AddComponent<GameModeKnockout>();

		Vector3 offSet = terrainManager.GetPlayerArea().transform.position-referenceTerrain.transform.position;
		Transform modeRoot = referenceTerrain.transform.FindChild(global::GameMode.Race.ToString());
		Transform g = modeRoot.FindChild(currentRaceTrack.ToString()).FindChild("Checkpoints");
		gamemode.Checkpoints = new List<CheckPoint>(g.childCount);
		trackLength = 0f;
		
		GetSpline(modeRoot.FindChild(currentRaceTrack.ToString()));
		var t = (Instantiate(modeRoot.FindChild(currentRaceTrack.ToString()).FindChild("Objects")) as Transform);
		t.position += new Vector3(offSet.x, 0f, offSet.z);
		
		for (int i = 0; i < g.childCount; i++) {
			Transform t2 = (Instantiate(g.GetChild(i)) as Transform);
			t2.position = new Vector3(t2.position.x + offSet.x, t2.position.y, t2.position.z + offSet.z);
			CheckPoint cp = t2.GetComponent<CheckPoint>();
			
			// The list is created with a capacity but no elements, so Count equals i on every pass
			// and each checkpoint is appended in child order.
			if (i == gamemode.Checkpoints.Count) {
				gamemode.Checkpoints.Add(cp);
			} else {
				gamemode.Checkpoints[i] = cp;
			}
			
			// For example, checkpoints at 0, 100 and 250 along a straight line give a trackLength
			// of 100 + 150 = 250. No closing segment from the last checkpoint back to the first is
			// added.
			if(i!=0)
				trackLength += Vector3.Distance(gamemode.Checkpoints[i].transform.position,gamemode.Checkpoints[i-1].transform.position);
		}
		
		Instance.GameStateChangedHandler += gamemode.OnGameStateChanged;
	}
	
	/// <summary>
	/// Sets targetScore to the gate count, clones the mode's objects and gate transforms onto the
	/// player area, and subscribes the new GameModeJam.
	/// </summary>
	private void CreateJam (int gateAmmount, int gateScore) {
		GameSettings.Instance.targetScore = gateAmmount;
		GameModeJam gamemode = gameObject.AddComponent<GameModeJam>();
		gamemode.gateAmmount = gateAmmount;
		gamemode.gateScore = gateScore;
		
		Vector3 offSet = terrainManager.GetPlayerArea().transform.position-referenceTerrain.transform.position;
		Transform g = referenceTerrain.transform.FindChild(GameSettings.Instance.GameMode.ToString()).FindChild("Checkpoints");
		var t = (Instantiate(referenceTerrain.transform.FindChild(GameSettings.Instance.GameMode.ToString()).FindChild("Objects")) as Transform);
		t.position += new Vector3(offSet.x, 0f, offSet.z);
		
		gamemode.Checkpoints = new Transform[g.childCount];
		for (int i = 0; i < g.childCount; i++) {
			Transform t2 = (Transform)(Instantiate(g.GetChild(i)) );
			// The new height is sampled at the checkpoint's x and z before the area offset is
			// added.
			t2.position = new Vector3(t2.position.x + offSet.x, 
          	terrainManager.GetHeight(t2.position.x, t2.position.z), t2.position.z + offSet.z);
			gamemode.Checkpoints[i] = t2;
		}
		
		Instance.GameStateChangedHandler += gamemode.OnGameStateChanged;
	}
	
	/// <summary>
	/// Same setup as CreateJam for the collector mode, reading its checkpoints from the
	/// "Collector/Checkpoints" path.
	/// </summary>
	private void CreateCollector (int itemAmmount, int itemScore) {
		GameSettings.Instance.targetScore = itemAmmount;
		GameModeCollector gamemode = gameObject.AddComponent<GameModeCollector>();
		
		Vector3 offSet = terrainManager.GetPlayerArea().transform.position-referenceTerrain.transform.position;
		var t = (Instantiate(referenceTerrain.transform.FindChild(GameSettings.Instance.GameMode.ToString()).FindChild("Objects")) as Transform);
		t.position += new Vector3(offSet.x, 0f, offSet.z);
		
		gamemode.itemAmmount = itemAmmount;
		gamemode.itemScore = itemScore;
		Transform g = referenceTerrain.transform.Find("Collector/Checkpoints");
		
		gamemode.Checkpoints = new Transform[g.childCount];
		for (int i = 0; i < gamemode.Checkpoints.Length; i++) {
			Transform t2 = (Transform)(Instantiate(g.GetChild(i)) );
			t2.position = new Vector3(t2.position.x + offSet.x, terrainManager.GetHeight(t2.position.x, t2.position.z), 
			                              t2.position.z + offSet.z);
			                              gamemode.Checkpoints[i] = t2;
		}
		
		Instance.GameStateChangedHandler += gamemode.OnGameStateChanged;
	}
	
	/// <summary>
	/// Free ride clones its objects and checkpoints onto the player area and keeps each
	/// checkpoint's authored height.
	/// </summary>
	private void CreateFreeRide ()
	{
		GameModeFreeRide gamemode = gameObject.AddComponent<GameModeFreeRide> ();

		Vector3 offSet = terrainManager.GetPlayerArea ().transform.position - referenceTerrain.transform.position;
		Transform g = referenceTerrain.transform.FindChild (GameSettings.Instance.GameMode.ToString ()).FindChild ("Checkpoints");
		
		var t = (Instantiate (referenceTerrain.transform.FindChild (GameSettings.Instance.GameMode.ToString ()).FindChild ("Objects")) as Transform);
		t.position += new Vector3 (offSet.x, 0f, offSet.z);

		gamemode.Checkpoints = new Transform[g.childCount];
		for (int i = 0; i < g.childCount; i++) {
			Transform t2 = (Transform)(Instantiate (g.GetChild (i))); 
			t2.position = new Vector3 (t2.position.x + offSet.x, t2.position.y, t2.position.z + offSet.z);
			gamemode.Checkpoints [i] = t2;
		}

		Instance.GameStateChangedHandler += gamemode.OnGameStateChanged;
	}
	
	/// <summary>
	/// Returns the current career event's catch-up factor, or 12 in quick races where no event is
	/// set.
	/// </summary>
	public float GetCatchupFactor ()
	{
		if (CurrentCareerEvent == null) {
			return 12f;
		}
		return CurrentCareerEvent.catchupFactor;
	}
	
	/// <summary>
	/// Point-to-point run of one lap, built from the track subtree of the ABRace mode in the same
	/// way as CreateRace.
	/// </summary>
	private void CreateABRace (int laps = 1)
	{
		GameSettings.Instance.laps = laps;
		
		var gamemode = gameObject.AddComponent<GameModeABRace>();
			
		Vector3 offSet = terrainManager.GetPlayerArea().transform.position-referenceTerrain.transform.position;
		Transform modeRoot = referenceTerrain.transform.FindChild(GameSettings.Instance.GameMode.ToString());
		Transform g = modeRoot.FindChild(currentRaceTrack.ToString()).FindChild("Checkpoints");
		
		GetSpline(modeRoot.FindChild(currentRaceTrack.ToString()));
		var t = (Instantiate(modeRoot.FindChild(currentRaceTrack.ToString()).FindChild("Objects")) as Transform);
		t.position += new Vector3(offSet.x, 0f, offSet.z);
		
		gamemode.Checkpoints = new List<CheckPoint>(g.childCount);
		trackLength = 0f;
		
		for (int i = 0; i < g.childCount; i++) {
			Transform t2 = (Instantiate(g.GetChild(i)) as Transform);
			t2.position = new Vector3(t2.position.x + offSet.x, t2.position.y, t2.position.z + offSet.z);
			CheckPoint cp = t2.GetComponent<CheckPoint>();
			
			if (i == gamemode.Checkpoints.Count) {
				gamemode.Checkpoints.Add(cp);
			} else {
				gamemode.Checkpoints[i] = cp;
			}
			if(i!=0)
				trackLength += Vector3.Distance(gamemode.Checkpoints[i].transform.position,gamemode.Checkpoints[i-1].transform.position);
		}
		
		Instance.GameStateChangedHandler += gamemode.OnGameStateChanged;
	}
	
	/// <summary>
	/// Clones the track's "Spline" child, shifts it by −250 on x and z, destroys the clone's direct
	/// children that carry a CurvySpline component, and activates it. It returns null when the
	/// track has no spline.
	/// </summary>
	private Transform GetSpline (Transform parent)
	{
		var spline = parent.FindChild ("Spline");
		if (spline) {
			var t = (Instantiate (spline) as Transform);
			if (t != null) {
			t.position -= new Vector3 (250f, 0f, 250f);
					List<GameObject> deleteList = new List<GameObject>();
				for (int i =0; i< t.transform.childCount; i++) {
					if (t.transform.GetChild(i).GetComponent<CurvySpline>() != null)
					{		
						deleteList.Add(t.transform.GetChild(i).gameObject);
					}
				}
				for (int i =0; i< deleteList.Count; i++) {
						DestroyImmediate(deleteList[i]);
				}
				
			} 
			t.gameObject.SetActive (true);
			return t;
		}
		return null;
		
	}
	
	/// <summary>
	/// Builds a circuit race from the current track. It clones the objects, spline and checkpoints
	/// onto the player area, sums trackLength, and subscribes the GameModeCircuitRace.
	/// </summary>
	private void CreateRace (int laps)
	{
		GameSettings.Instance.laps = laps;
		
		var gamemode = gameObject.AddComponent<GameModeCircuitRace> ();
			
		Vector3 offSet = terrainManager.GetPlayerArea ().transform.position - referenceTerrain.transform.position;
		Transform modeRoot = referenceTerrain.transform.FindChild (GameSettings.Instance.GameMode.ToString ());
		Transform g = modeRoot.FindChild (currentRaceTrack.ToString () ).FindChild ("Checkpoints");
		
		GetSpline (modeRoot.FindChild (currentRaceTrack.ToString () ));
		var t = (Instantiate (modeRoot.FindChild (currentRaceTrack.ToString () ).FindChild ("Objects")) as Transform);
		t.position += new Vector3 (offSet.x, 0f, offSet.z);

		gamemode.Checkpoints = new List<CheckPoint> (g.childCount);
		trackLength = 0f;

		for (int i = 0; i < g.childCount; i++) {
			Transform t2 = (Instantiate (g.GetChild (i)) as Transform);
			t2.position = new Vector3 (t2.position.x + offSet.x, t2.position.y, t2.position.z + offSet.z);
			CheckPoint cp = t2.GetComponent<CheckPoint> ();
			
			if (i == gamemode.Checkpoints.Count) {
				gamemode.Checkpoints.Add (cp);
			} else {
				gamemode.Checkpoints [i] = cp;
			}
			if(i!=0)
				trackLength += Vector3.Distance(gamemode.Checkpoints[i].transform.position,gamemode.Checkpoints[i-1].transform.position);
		}
		Instance.GameStateChangedHandler += gamemode.OnGameStateChanged;
	}

	/// <summary>
	/// Re-sorts Positions and writes one standings row per driver, then refreshes the top HUD text.
	/// Racing modes show the distance gap to the leader, and score modes show scores.
	/// </summary>
	public void UpdatePositionsLabel()
	{
		if (Positions != null)
		{
			//sort by position //only allowed if racing not for jam or collector
			if (this.gameMode == GameMode.Race || gameMode == GameMode.Knockout || gameMode == GameMode.ABRace) { 
				Positions.Sort(delegate(KeyValuePair<Driver, float> firstPair, KeyValuePair<Driver, float> nextPair) {return nextPair.Value.CompareTo (firstPair.Value);});
			}
			else
			{	//sort by score but keep the order in which the players gathered the coins/gates
                // Score modes sort by value, then break ties by the earlier lastPickupTime, using
                // the same run-by-run grouping as UpdateResults.
                Positions.Sort(delegate(KeyValuePair<Driver, float> firstPair, KeyValuePair<Driver, float> nextPair) { return nextPair.Value.CompareTo(firstPair.Value); });
				int score = 0;
				Positions_temp.Clear();
				Positions_sublist.Clear();
				int cnt =0;
				while(cnt < Positions.Count)
				{
					score = Positions[cnt].Key.Score;
					Positions_sublist.Clear();
					
					for(int i = cnt; i < Positions.Count; i++)
					{
						if(Positions[i].Key.Score == score)
						{
							
							Positions_sublist.Add(Positions[i]);
							continue;
						}
						else
						{
							break;
						}
					}
						
					
					if(Positions_sublist.Count >1 )
					{
						Positions_sublist.Sort (delegate(KeyValuePair<Driver, float> firstPair, KeyValuePair<Driver, float> nextPair) {return firstPair.Key.lastPickupTime.CompareTo (nextPair.Key.lastPickupTime);});
					
					}
					Positions_temp.AddRange(Positions_sublist);
					cnt = Positions_temp.Count;
						
				}
				// Positions is replaced by a new copy of the buffer rather than reordered in
				// place, so the buffer can be cleared and reused next frame.
				Positions = new List<KeyValuePair<Driver, float>>(Positions_temp);

			}
			//update pos labels
			var what = string.Empty;
			for (int i = 0; i < Positions.Count; i++) {
				switch(this.gameMode) 
				{
					case GameMode.ABRace:
						var da = Positions[i];
						if(da.Key.currentLap<1)
							what = "---";
						else
						{
						// Gaps are fractions of the route times trackLength. A leader at 0.5 and a
						// driver at 0.4 on a 2000-unit track give 0.1 × 2000 = 200 units,
						// formatted by GetDistance.
						what = i == 0 ? "---" : "+" + PlayerProfile.Instance.GetDistance((Positions[0].Key.DistanceTraveled - Positions[i].Key.DistanceTraveled) * trackLength);
						}
						break;
					case GameMode.Knockout:	
						var dd = Positions[i];
						if(dd.Key.currentLap<1)
							what = "---";
						else
						{
						if(i==0) what = "---";
						else
						{
							var dk = Positions[i];
							// Drivers marked knocked out show "KO" instead of a distance gap.
							if(dk.Key.KnockedOut) what = "KO"; 
							else what = "+" + PlayerProfile.Instance.GetDistance((Positions[0].Key.DistanceTraveled - Positions[i].Key.DistanceTraveled) * trackLength);
						}
						
						}
						break;
					case GameMode.Race:
						var d = Positions[i];
						if(d.Key.currentLap<1)
							what = "---"; //a race say --- because even though the player has one gate, he did not roll through the banner
						else
						{
						if(i == 0) what = "---";
						else what = "+" + PlayerProfile.Instance.GetDistance((Positions[0].Key.DistanceTraveled - Positions[i].Key.DistanceTraveled) * trackLength);
						}
						break;
					default:
						what = Positions[i].Key.Score.ToString();
						break;
				}

				// positionLabels must have at least as many entries as Positions, because rows are
				// addressed by rank.
				positionLabels[i].SetValues(Positions[i].Key.identifier, what, Positions[i].Key.Equals(playerVehicle),-1);
			}
			if(TopInfoLabel!=null) {
				if (this.gameMode == GameMode.Jam) {
					TopInfoLabel.text = "Gates: " + playerVehicle.Score + "/" + GameSettings.Instance.targetScore;
				} else if(this.gameMode == GameMode.Collector) {
					TopInfoLabel.text = "Score: " + playerVehicle.Score + "/" + GameSettings.Instance.targetScore;
				} else if(this.gameMode == GameMode.ABRace) {
					TopInfoLabel.text = Mathf.RoundToInt(Mathf.Max(0, playerVehicle.DistanceTraveled) * 100) + "%";
				} else if(this.gameMode == GameMode.Race || this.gameMode == GameMode.Knockout) {
					TopInfoLabel.text = "Laps: " + (playerVehicle.currentLap > GameSettings.Instance.laps ? GameSettings.Instance.laps : playerVehicle.currentLap) + "/" + GameSettings.Instance.laps;
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys the vehicles, the terrains and the TerrainManager, unloads the vehicle components,
	/// frees memory across several frame ends, and then loads the loading scene.
	/// </summary>
	IEnumerator LoadMenuScene () {
		
		for (int i = 0; i < vehicles.Count; i++) {
			Destroy(vehicles[i].gameObject);
		}
		
		Terrain[] ts = FindObjectsOfType<Terrain>();
		for (int i = 0; i < ts.Length; i++) {
			Destroy(ts[i].gameObject);
		}
		
		Destroy(terrainManager);
		yield return new WaitForEndOfFrame();

		for (int i = 0; i < vehicles.Count; i++) {
			Resources.UnloadAsset(vehicles[i]);
		}
		
		yield return new WaitForEndOfFrame();

		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		yield return new WaitForEndOfFrame();
		Application.LoadLevel("LoadingScene");
	}
	
	/// <summary>
	/// Cycles the camera type through 0, 1 and 2; for example, 2 wraps back to 0.
	/// </summary>
	public void OnCameraChange() {
		if (carCamera != null) { 
			carCamera.Type = (CarCamera.CameraType) ((int)carCamera.Type + 1 > 2 ? 0 : (int)carCamera.Type + 1);
		}
	}
	
	/// <summary>
	/// After half a real second it replaces the reward panel with the results panel.
	/// </summary>
	IEnumerator rewardhideCoroutine () {
		
		float pauseEndTime = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < pauseEndTime)
		{
			yield return 0;
		}
		
		RewardPanel.gameObject.SetActive (false);		
		ResultsPanel.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// Shows the most recently added pending reward and removes it. Map rewards show the map's
	/// thumbnail, name and info text; other types close the panel. Once the list is empty, the next
	/// press moves on to the results.
	/// </summary>
	public void OnRewardNextButton () {
		if (rewards.Count == 0) {
			StartCoroutine(rewardhideCoroutine());
			return;
		}
		int nextIndex = rewards.Count - 1;
		
		switch (rewards [nextIndex].Key) {
			case "map":
				RewardImage.gameObject.SetActive (false);
				RewardImage2.gameObject.SetActive (true);
				string name = string.Empty;
				for (int i = 0; i < GameSettings.Instance.AllMaps.Length; i++) {
					if (GameSettings.Instance.AllMaps [i].Id == rewards [nextIndex].Value) {
						name = GameSettings.Instance.AllMaps [i].Name;
						RewardImage2.sprite = Resources.Load<Sprite> ("racemenu_mapthumb_" + GameSettings.Instance.AllMaps [i].Id);
						this.RewardText2.text = GameSettings.Instance.AllMaps [i].InfoTop;
						break;
					}
				}
				RewardText.text = name;
				break;
			default:
				RewardPanel.gameObject.SetActive (false);
				break;
		}
		
		rewards.RemoveAt (nextIndex);
	}
	
	/// <summary>
	/// Opens the achievements UI after half a second of real time.
	/// </summary>
	public void OnGC () {
	
		StartCoroutine (gcCoroutine());
	}
	
	IEnumerator gcCoroutine () {
		
		float pauseEndTime = Time.realtimeSinceStartup + 0.5f;
		while (Time.realtimeSinceStartup < pauseEndTime)
		{
			yield return 0;
		}
		SocialHelper.Instance.ShowAchievementsUI();
	}
	
	/// <summary>
	/// Coroutine for callers to start: shows msg in the in-game message box for two scaled seconds.
	/// </summary>
	public IEnumerator IngameTextShow(string msg)
	{
		IngameMessageText.text = msg;
		IngameMessage.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		IngameMessage.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Coroutine that shows the wrong-checkpoint notice for two scaled seconds.
	/// </summary>
	public IEnumerator WrongcheckpointShow()
	{
		WrongCheckpoint.gameObject.SetActive(true);
		yield return new WaitForSeconds(2);
		WrongCheckpoint.gameObject.SetActive(false);
	}
	/// <summary>
	/// Track index copied from GameSettings in Awake. Its string form names the track subtree under
	/// the mode root, such as "2" for track 2.
	/// </summary>
	public int currentRaceTrack=0;
}
