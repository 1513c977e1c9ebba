/*
 * Holds the player's saved settings and progress as a singleton that is created on first use, and
 * moves them to and from Unity PlayerPrefs. The first read of Instance creates the profile and
 * calls Load. Load reads each value with a default and parses comma-separated strings into the
 * career reward list, the unlocked content list and the painted-slot array. Save writes the same
 * keys back and flushes PlayerPrefs. The setters for gates, pins and races won report achievement
 * progress as percentages, and the unlock methods spend Coins and save at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Security.Cryptography;
using System.Text;

public class PlayerProfile {
    private static PlayerProfile _instance;

    public static PlayerProfile Instance {
        get {
            if (_instance == null) {
                _instance = new PlayerProfile();
                // Load runs inside the first get, so any caller of Instance sees stored values.
                // Because Load assigns Quality through its setter, this first access also reaches
                // GameSettings.Instance.
                _instance.Load();
            }
            return _instance;
        }
    }

    public bool FirstStart = true;

    private int _showAds;
    public int ShowAds {
        get { return _showAds; }
        set { _showAds = value; }
    }

    private QualityGame _quality;
    public QualityGame Quality {
        get { return _quality; }
        set { 
            // Every assignment, including the one in Load, makes GameSettings apply the quality at
            // once.
            _quality = value; 
            GameSettings.Instance.SetupQuality();
        }
    }

    private int _CareerStageUnlocked;
    public int CareerStageUnlocked {
        get { return _CareerStageUnlocked; }
        set { _CareerStageUnlocked = value; }
    }

    private int _LastPlayedCareerLevel;
    public int LastPlayedCareerLevel
    {
        get { return _LastPlayedCareerLevel; }
        set { _LastPlayedCareerLevel = value; }
    }

    public void SetToNextCareerLevel()
    {
        // Advances only the last-played level; CareerStageUnlocked stays as it is.
        LastPlayedCareerLevel++;
    }

    private string _locale = "en";
    public string Locale {
        get { return _locale; }
        set { _locale = value; }
    }

    private InputType _selectedInput = InputType.TouchAutoGas;
    public InputType InputType {
        get { return _selectedInput; }
        set { _selectedInput = value; }
    }

    private float _brakeOnSteer = 1.32f;
    public float BrakeOnSteer {
        get { return _brakeOnSteer; }
        set { _brakeOnSteer = value; }
    }

    private bool _ShowLoadingTip;
    public bool ShowLoadingTip {
        get { return _ShowLoadingTip; }
        set { _ShowLoadingTip = value; }
    }

    private int _LoadingInfoCount;
    public int LoadingInfoCount {
        get { return _LoadingInfoCount; }
        set { _LoadingInfoCount = value; }
    }

    private int _Coins;
    public int Coins {
        get { return _Coins; }
        set { _Coins = value; }
    }

    private int _playerVehicle;
    public int PlayerVehicleIndex {
        get { return _playerVehicle; }
        set { _playerVehicle = value; }
    }

    private bool _randomMusic;
    public bool RandomMusic
    {
        get { return _randomMusic; }
        set { _randomMusic = value; }
    }

    private float _sfxVolume;
    public float SFXVolume {
        get { return _sfxVolume; }
        set { _sfxVolume = value; }
    }

    private float _musicVolume;
    public float MusicVolume {
        get { return _musicVolume; }
        set { _musicVolume = value; }
    }

    private float _voiceVolume;
    public float VoiceVolume
    {
        get { return _voiceVolume; }
        set { _voiceVolume = value; }
    }

    private float _tiltSensitivity = 1.0f;
    public float TiltSensitivity
    {
       get { return _tiltSensitivity; }
       set { _tiltSensitivity = value; }
    }

    private bool _screenTilt;
    public bool ScreenTilt
    {
       get { return _screenTilt; }
       set { _screenTilt = value; }
    }

    /// <summary>
    /// Load builds this as a six-slot array; Save joins whatever array is stored here.
    /// </summary>
    private int[] _lastPainted;
    public int[] LastPainted {
        get { return _lastPainted; }
        set { _lastPainted = value; }
    }

    private int _lastTrackIndex;
    public int LastTrackIndex {
        get { return _lastTrackIndex; }
        set { _lastTrackIndex = value; }
    }

    private CarCamera.CameraType _lastCamera = CarCamera.CameraType.Chase;
    public CarCamera.CameraType LastCamera {
        get { return _lastCamera; }
        set { _lastCamera = value; }
    }

	private bool _metricSystem = true;

    /// <summary>
    /// Holds IDs for vehicles, chassis, paint thumbnails and maps. The unlock methods match them by
    /// plain string equality.
    /// </summary>
    private List<string> _unlockedContent; // vehicles / tracks 

    public List<string> UnlockedContent {
        get { return _unlockedContent; }
        set { _unlockedContent = value; }
    }

	public string playerName = "Player";

    private int _gatesCollected;
    public int GatesCollected
    {
        get { return _gatesCollected; }
        set
        {
            _gatesCollected = value;

            Debug.Log(_gatesCollected * 100.0 / 10.0 + " " + _gatesCollected * 100.0 / 100.0 + " " + _gatesCollected * 100.0 / 300.0);
            // Progress is sent as a percentage of each target. For 25 gates that is 250 for the
            // 10-gate achievement, 25 for the 100-gate one and about 8.3 for the 300-gate one.
            // Values above 100 are passed on unchanged.
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.gates10, _gatesCollected * 100.0 / 10.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.gates100, _gatesCollected * 100.0 / 100.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.gates300, _gatesCollected * 100.0 / 300.0);
        }
    }

    private int _pinsCollected;
    public int PinsCollected
    {
        get { return _pinsCollected; }
        set
        {
            _pinsCollected = value;

            Debug.Log(_pinsCollected * 100.0 / 10.0 + " " + _pinsCollected * 100.0 / 100.0 + " " + _pinsCollected * 100.0 / 500.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.pins10, _pinsCollected * 100.0 / 10.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.pins100, _pinsCollected * 100.0 / 100.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.pins500, _pinsCollected * 100.0 / 500.0);
        }
    }

    private int _racesWon;
    public int RacesWon
    {
        get { return _racesWon; }
        set
        {
            _racesWon = value;

            Debug.Log(_racesWon * 100.0 + " " + _racesWon * 100.0 / 10.0 + " " + _racesWon * 100.0 / 50.0);
            // The first achievement is reported as complete on any assignment. For example, 7 wins
            // report 70% and 14% for the other two.
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.rookie, 100.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.amateur, _racesWon * 100.0 / 10.0);
            SocialHelper.Instance.ReportAchievementProgress(SocialHelper.AchievementID.pro, _racesWon * 100.0 / 50.0);
        }
    }


	public bool MetricSystem
	{
		get { return _metricSystem; }
		set { _metricSystem = value; }
	}

	public string GetSpeed(float speed)
	{
		// Speed is taken in metres per second. For example, 10 m/s shows as 36 km/h, or as 22 MPH,
		// since 36 × 0.621371 = 22.37 and the int cast truncates it.
		return _metricSystem ? (int)(speed * 3.6f) + " km/h" : (int)(speed * 3.6f * 0.621371f) + " MPH";
	}

	public string GetDistance(float distance)
	{
		// Distance is taken in metres. In feet, 100 m shows as 328ft, since the cast truncates
		// 328.084.
		return _metricSystem ? (int)distance + "m" : ((int)(distance * 3.28084)) + "ft";
	}


    /// <summary>
    /// Set at the end of Load so that later calls return at once and do not overwrite values
    /// changed in memory.
    /// </summary>
    bool ProfileLoaded;
    public void Load() {
        if (ProfileLoaded) {
            return;
        }

        // Booleans are stored as ints, and any stored value above 0 reads back as true.
        ShowLoadingTip = PlayerPrefs.GetInt("ShowLoadingTip", 1) > 0;
        LoadingInfoCount = PlayerPrefs.GetInt("LoadingInfoCount", 0);

        Coins = PlayerPrefs.GetInt("Coins", 0);

        // The default "0" gives a one-element reward list [0]. A non-numeric entry makes
        // Convert.ToInt32 throw a FormatException.
        List<string> serializedList = new List<string>(PlayerPrefs.GetString("careerRewards", "0").Split(','));
        _careerRewards = new List<int>();
        for (int i = 0; i < serializedList.Count; i++) {
            _careerRewards.Add(Convert.ToInt32(serializedList[i]));
        }

        CareerStageUnlocked = Convert.ToInt32(PlayerPrefs.GetString("CareerStageUnlocked", "0"));
		MetricSystem = PlayerPrefs.GetInt("MetricSystem", 1) > 0;
        // When the key is absent, Locale becomes "undefined", not the field's initial "en".
        Locale = PlayerPrefs.GetString("Locale", "undefined");
        InputType = (InputType)PlayerPrefs.GetInt("InputType", (int)InputType.TouchAutoGas);
        BrakeOnSteer = PlayerPrefs.GetFloat("BrakeOnSteer", 1.32f);
        PlayerVehicleIndex = PlayerPrefs.GetInt("PlayerVehicleIndex", 0);
        RandomMusic = PlayerPrefs.GetInt("RandomMusic", 0) > 0;
        SFXVolume = PlayerPrefs.GetFloat("SFXVolume", .8f);
        MusicVolume = PlayerPrefs.GetFloat("MusicVolume", .8f);
        VoiceVolume = PlayerPrefs.GetFloat("VoiceVolume", (0.8f));
        TiltSensitivity = PlayerPrefs.GetFloat("TiltSensitivity", 1.0f);
        ScreenTilt = PlayerPrefs.GetInt("ScreenTilt", 0) > 0;
        Quality = (QualityGame) PlayerPrefs.GetInt("Quality", (int)QualityGame.QG_Ultra);
        // The key is spelled "ShowADS" here and in Save; the two must stay identical for the value
        // to persist.
        ShowAds = PlayerPrefs.GetInt("ShowADS", 1);

        // A comma-separated list of content IDs; the default unlocks a starter vehicle, its
        // chassis and paint thumbnail, and one map.
        _unlockedContent = new List<string>(PlayerPrefs.GetString("unlockedContent", "Vehicles/Beetle 1,Vehicles/Beetle/chassis_01,Vehicles/Beetle/paint_thumb01,GreenFields").Split(','));
   
        // There are six fixed slots. Stored entries fill them from the start, and slots without an
        // entry stay 0.
        int[] lastPainted = new int[6] {0, 0, 0, 0, 0, 0};
        string[] deserializedLastPainted = PlayerPrefs.GetString("lastPainted", "0,0,0,0,0,0").Split(',');
        for (int i = 0; i < deserializedLastPainted.Length; i++) {
            lastPainted[i] = Convert.ToInt32(deserializedLastPainted[i]);
        }
        _lastPainted = lastPainted;
        // Every load starts the last played career level at the highest unlocked stage.
        LastPlayedCareerLevel = _CareerStageUnlocked;
        ProfileLoaded = true;
	}

    public void Save() {
        PlayerPrefs.SetInt("ShowLoadingTip", ShowLoadingTip ? 1 : 0);
        PlayerPrefs.SetInt("LoadingInfoCount", LoadingInfoCount);
        PlayerPrefs.SetInt("Coins", Coins);
        // Rebuilds the same comma-separated form that Load splits and parses back into integers.
        PlayerPrefs.SetString("careerRewards", string.Join(",", new List<int>(_careerRewards).ConvertAll(i => i.ToString()).ToArray()));
        PlayerPrefs.SetString("CareerStageUnlocked", CareerStageUnlocked.ToString());

        // Load splits this string on commas, so a content ID must not contain a comma.
        PlayerPrefs.SetString("unlockedContent", string.Join(",", _unlockedContent.ToArray()));
        PlayerPrefs.SetInt("MetricSystem", MetricSystem ? 1 : 0);
        PlayerPrefs.SetString("Locale", Locale);
        PlayerPrefs.SetInt("InputType", (int) InputType);
        PlayerPrefs.SetFloat("BrakeOnSteer", BrakeOnSteer);

        PlayerPrefs.SetInt("PlayerVehicleIndex", PlayerVehicleIndex);
        PlayerPrefs.SetFloat("SFXVolume", SFXVolume);
        PlayerPrefs.SetFloat("MusicVolume", MusicVolume);
        PlayerPrefs.SetFloat("VoiceVolume", VoiceVolume);
        PlayerPrefs.SetInt("RandomMusic", RandomMusic ? 1 : 0);
        PlayerPrefs.SetFloat("TiltSensitivity", TiltSensitivity);
        PlayerPrefs.SetInt("ScreenTilt", ScreenTilt ? 1 : 0);
        PlayerPrefs.SetString("lastPainted", string.Join(",", new List<int>(_lastPainted).ConvertAll(i => i.ToString()).ToArray()));
        PlayerPrefs.SetInt("Quality", (int) Quality);
        PlayerPrefs.SetInt("ShowADS", ShowAds);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Encrypts UTF-8 text with Rijndael in ECB mode with PKCS7 padding, keyed by the UTF-8 bytes
    /// of a fixed string, and returns the result as Base64. Decrypt reverses each step with the
    /// same key.
    /// </summary>
    public static string Encrypt(string toEncrypt) {
        byte[] keyArray = UTF8Encoding.UTF8.GetBytes("YOUR-32-CHARACTER-ENCRYPTION-KEY");

        byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateEncryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    public static string Decrypt(string toDecrypt) {
        byte[] keyArray = UTF8Encoding.UTF8.GetBytes("YOUR-32-CHARACTER-ENCRYPTION-KEY");

        // The input must be Base64 output from Encrypt. Other text makes FromBase64String or the
        // PKCS7 unpadding in TransformFinalBlock throw.
        byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);

        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.ECB;
        rDel.Padding = PaddingMode.PKCS7;

        ICryptoTransform cTransform = rDel.CreateDecryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

        return UTF8Encoding.UTF8.GetString(resultArray);
    }

    /// <summary>
    /// One entry per career event, in event order, holding that event's reward. Load and
    /// SetRewardForCareerEvent fill it.
    /// </summary>
    private List<int> _careerRewards;

    /// <summary>
    /// Sums the rewards of all career events; the log line calls this total stars.
    /// </summary>
    public int GetMoney() {
        int total = 0;
        for (int i = 0; i < _careerRewards.Count; i++) {
            total += _careerRewards[i];
        }

        Debug.Log("Collected stars: " + total);

        return total;
    }

    public int GetRewardForCareerEvent(int eventIndex) {
        // An event with no entry yet returns 0.
        if (_careerRewards.Count > eventIndex) {
            return _careerRewards[eventIndex];
        }

        return 0;
    }

    public void SetRewardForCareerEvent(int eventIndex, int reward) {
        if (_careerRewards.Count > eventIndex) {
            // Keeps the best result, so an existing entry can only go up.
            _careerRewards[eventIndex] = _careerRewards[eventIndex] > reward ? _careerRewards[eventIndex] : reward;
        }
        else if (_careerRewards.Count == eventIndex) { // in case player missed a race
            _careerRewards.Add(reward);
        } else {
            Debug.LogWarning("INVALID REWARD");
            // Pads the list up to eventIndex. Example: with 2 entries, eventIndex 4 and
            // LastPlayedCareerLevel 4, indices 2 and 3 get 0 and index 4 gets the reward, giving
            // five entries. If LastPlayedCareerLevel falls below the current Count, every padded
            // slot gets 0.
            for (int i = 0; i < eventIndex + 1; i++) {
                if (i >= _careerRewards.Count) {
                    if (i == PlayerProfile.Instance.LastPlayedCareerLevel) {
                        _careerRewards.Add(reward);
                    }
                    else if (i == _careerRewards.Count) {
                        _careerRewards.Add(0);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Adds every map with UnlockEvent at or below eventIndex that is not yet unlocked, and returns
    /// each one as a ("map", id) pair. It does not save.
    /// </summary>
    public List<KeyValuePair<string, string>> UnlockItemsForCareerEvent(int eventIndex) {
        List<KeyValuePair<string, string>> unlocked = new List<KeyValuePair<string, string>>();
        foreach (MapInfo mapInfo in GameSettings.Instance.AllMaps) {
            if (!_unlockedContent.Contains(mapInfo.Id) && mapInfo.UnlockEvent <= eventIndex) {
                _unlockedContent.Add(mapInfo.Id);
                unlocked.Add(new KeyValuePair<string, string>("map", mapInfo.Id));
            }
        }
        
        return unlocked;
    }
    public bool IsCarUnlocked(int index) {
        return _unlockedContent.Contains(GameSettings.Instance.AllVehicle[index].Id);
    }
    /// <summary>
    /// Returns true if the car was already owned or has just been bought, and false only when Coins
    /// is below the price. A purchase reports the vehicle's achievement, adds the ID, deducts the
    /// coins and saves.
    /// </summary>
    public bool UnlockCar(int index) {
        VehicleInfo vehicle = GameSettings.Instance.AllVehicle[index];
        if (!_unlockedContent.Contains(GameSettings.Instance.AllVehicle[index].Id)) {
            if (vehicle.UnlockPrice <= Coins) { // if car is not unlocked then check if enough money and do not count stars
                SocialHelper.Instance.ReportAchievementProgress(vehicle.AchievementID, 100);
                _unlockedContent.Add(GameSettings.Instance.AllVehicle[index].Id);
                Coins -= vehicle.UnlockPrice;
                Save();
                return true;
            } else { // not enough money to buy
                return false;
            }
        } else { // car is already unlocked
            return true;
        }
    }

    /// <summary>
    /// Paint unlocks are keyed by the paint's Thumb string. An out-of-range paint index returns
    /// false and changes nothing.
    /// </summary>
    public bool UnlockPaintJob(int carindex, int paintjob) {
        VehicleInfo vehicle = GameSettings.Instance.AllVehicle[carindex];
        if (paintjob >= 0 && paintjob < vehicle.paints.Length) {
            VehiclePaintInfo paintJobToUnlock = vehicle.paints[paintjob];
            if (!_unlockedContent.Contains(paintJobToUnlock.Thumb)) {
                if (paintJobToUnlock.UnlockPrice <= Coins) {
                    _unlockedContent.Add(paintJobToUnlock.Thumb);
                    Coins -= paintJobToUnlock.UnlockPrice;
                    Save();
                    return true;
                }
                else {
                    return false;
                }
            } else {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Restores the control, audio, tilt and unit settings to the same defaults Load uses, then
    /// saves. Coins, Quality, Locale, progress and unlocks are kept.
    /// </summary>
    public void ResetControls() {
        InputType = InputType.TouchAutoGas;
        BrakeOnSteer = 1.32f;
        RandomMusic = false;
        SFXVolume = .8f;
        MusicVolume = .8f;
        VoiceVolume = .8f;
        TiltSensitivity = 1.0f;
        ScreenTilt = false;
        MetricSystem = true;
        Save();
    }
}
