/*
 * Holds the menu and race choices that persist between scenes, plus the static game data. A lazily
 * created singleton reads the DataSettings XML text asset from Resources once and exposes its
 * vehicles, maps and driver names. The XML classes below define that document's shape.
 * SetupQuality derives per-effect quality levels from the profile's quality setting and an
 * opponent cap from the CPU core count, and NumberOfDrivers is clamped against that cap.
 */
using System;
using UnityEngine;

	public class GameSettings {
		
		public enum LastEvent {
			Menu,
			Career,
			QuickRace,
			Credits
		}
		
		public LastEvent lastEvent;

		public int currentCareerEvent;
		
		// Instance variables
		private static GameSettings _instance;
		// User variables
		private GameType _selectedGameType;
		/// <summary>
		/// Defaults used until the menus assign other values.
		/// </summary>
		private GameMode _selectedGameMode = GameMode.Jam;
		private int _numberOfDrivers = 4;
		private OpponentsType _opponents = OpponentsType.Random;
		private float _difficulty;
		private float _raceLength;
		private string _mapPath = "Autumn";
		private int _racetrack;
		private int _lastMenuImage = 0;

		private int _checkpointScore = 1;
		private int _checkpointAmmount = 5;
		private int _laps = 1;
		private int _targetScore = 10;

		private DataSettings dataSettings;

		public bool loadmenu = false;

		private QualityPosteffect qPosteffect;
		private QualityRain qRain;
		private QualitySandStorm qSandstorm;
		private QualityShader qShader;
		private TerrainMeshResolution qTerrain;
		/// <summary>
		/// Upper bound on AI opponents, set by SetupQuality; NumberOfDrivers allows this plus one
		/// for the player.
		/// </summary>
		private int maxOpponents;

		private GameSettings() {
			// Needs a DataSettings TextAsset in a Resources folder; the XmlSerializer maps it
			// through the attributes on DataSettings and its item classes.
			TextAsset dataSettingsAsset =  UnityEngine.Resources.Load<TextAsset>("DataSettings");
			System.Xml.Serialization.XmlSerializer _ser = new System.Xml.Serialization.XmlSerializer(typeof(DataSettings));
			dataSettings = _ser.Deserialize(new System.IO.StringReader(dataSettingsAsset.text)) as DataSettings;
			lastEvent = LastEvent.Menu;
			// SetupQuality must run here, before any NumberOfDrivers assignment, because the clamp
			// reads maxOpponents.
			SetupQuality();
		}

		// Instance variable
		public static GameSettings Instance {
			get {
				// Created on first access; later calls return the same object.
				if (_instance == null) {
					_instance = new GameSettings();
				}
				return _instance;
			}
		}

		public GameType GameType {
			get {
				return _selectedGameType;
			}
			set {
				_selectedGameType = value;
			}
		}
		
		public GameMode GameMode {
			get {
				return _selectedGameMode;
			}
			set {
				_selectedGameMode = value;
			}
		}
		
		public int NumberOfDrivers {
			get {
				return _numberOfDrivers;
			}
			set {
				// Clamps to maxOpponents + 1: with a cap of 3, asking for 6 drivers stores 4.
				// Smaller values, including zero or negative ones, pass through unchanged.
				_numberOfDrivers = (value <= maxOpponents + 1) ? value : maxOpponents + 1;
			}
		}
		
		public float difficulty {
			get {
				return _difficulty;
			}
			set {
				_difficulty = value;
			}
		}
		
		public OpponentsType opponents {
			get {
				return _opponents;
			}
			set {
				_opponents = value;
			}
		}
		
		public float raceLength {
			get {
				return _raceLength;
			}
			set {
				_raceLength = value;
			}
		}
		
		public string mapPath {
			get {
				return _mapPath;
			}
			set {
				_mapPath = value;
			}
		}

		public int raceTrack {
			get {
				return _racetrack;
			}
			set {
				_racetrack = value;
			}
		}
		
		public int checkpointScore {
			get {
				return _checkpointScore;
			}
			set {
				_checkpointScore = value;
			}
		} 
		
		public int checkpointAmmount {
			get {
				return _checkpointAmmount;
			}
			set {
				_checkpointAmmount = value;
			}
		}
		
		public int laps {
			get {
				return _laps;
			}
			set {
				_laps = value;
			}
		}
		
		public int targetScore {
			get {
				return _targetScore;
			}
			set {
				_targetScore = value;
			}
		}

		public int lastMenuImage{
			get{
				return _lastMenuImage;
			}
			set{
				_lastMenuImage = value;
			}
		}

		public VehicleInfo PlayerVehicle {
			// Null when the profile's vehicle index is outside the cars array, for example -1 or
			// past the end.
			get { return PlayerProfile.Instance.PlayerVehicleIndex >= 0 && PlayerProfile.Instance.PlayerVehicleIndex < dataSettings.cars.Length ? dataSettings.cars[PlayerProfile.Instance.PlayerVehicleIndex] : null; }
		}

		public VehicleInfo[] AllVehicle {
			get { return dataSettings.cars; }
		}

		public MapInfo[] AllMaps {
			get { return dataSettings.maps; }
		}

		public DriverInfo[] AllDirverNames {
			get { return dataSettings.drivers; }
		}

		public QualityPosteffect PosteffectQuality{
			get{ return qPosteffect; }
		}

		public QualityRain RainQuality{
			get{ return qRain; }
		}

		public QualitySandStorm SandstormQuality{
			get{ return qSandstorm; }
		}

		public QualityShader ShaderQuality{
			get{ return qShader; }
		}

		public TerrainMeshResolution TerrainQuality{
			get{ return qTerrain; }
		}

		public int MaxOpponents{
			get{ return maxOpponents; }
		}

		public void SetupQuality(){
			// Starts from full quality; a quality value not matched in the switch below keeps
			// these settings.
			qPosteffect = QualityPosteffect.QP_Full;
			qRain = QualityRain.QR_Full;
			qSandstorm = QualitySandStorm.QSS_Full;
			qShader = QualityShader.QS_Full;
			qTerrain = TerrainMeshResolution.Full;
			// Default 5 opponent, this should be stable enough for most GFX cards.
			maxOpponents = 5;
			// For players with 2-3 core CPUs, limit the number of opponents from 5 to 3.
			// Leaving 2 free cores for the systems.
			// This is mainly off to make the game playable on most laptops and such.
			if(SystemInfo.processorCount < 4){
				maxOpponents = 3;
			}

			// Each listed level overrides all five settings; the opponent cap derived from the
			// core count is left untouched.
			switch(PlayerProfile.Instance.Quality){
				case QualityGame.QG_Low : 
					qPosteffect = QualityPosteffect.QP_None;
					qRain = QualityRain.QR_None;
					qSandstorm = QualitySandStorm.QSS_None;
					qShader = QualityShader.QS_Simple;
					qTerrain = TerrainMeshResolution.Half;
					break;
				case QualityGame.QG_Medium : 
					qPosteffect = QualityPosteffect.QP_None;
					qRain = QualityRain.QR_Full;
					qSandstorm = QualitySandStorm.QSS_None;
					qShader = QualityShader.QS_Simple;
					qTerrain = TerrainMeshResolution.Half;
					break;
				case QualityGame.QG_High : 
					qPosteffect = QualityPosteffect.QP_None;
					qRain = QualityRain.QR_Full;
					qSandstorm = QualitySandStorm.QSS_Full;
					qShader = QualityShader.QS_Full;
					qTerrain = TerrainMeshResolution.Half;
					break;
			}

			UnityEngine.Debug.Log("Quality for Posteffect: " + qPosteffect.ToString());
			UnityEngine.Debug.Log("Quality for Rain: " + qRain.ToString());
			UnityEngine.Debug.Log("Quality for Sandstrom: " + qSandstorm.ToString());
			UnityEngine.Debug.Log("Quality for Shader: " + qShader.ToString());
			UnityEngine.Debug.Log("Quality for Terrain: " + qTerrain.ToString());
			UnityEngine.Debug.Log("Number of Opponents: " + maxOpponents);
		}


		public VehicleInfo GetCarByID(string id){
			// Linear search with case-sensitive string equality; the first match wins, and null is
			// returned if there is none.
			for(int i = 0; i < AllVehicle.Length; i++){
				if(AllVehicle[i].Id.Equals(id)) 
					return AllVehicle[i];
			}
			return null;
		}

	}

	/// <summary>
	/// One element of the Vehicles array; each field maps to the XML attribute named in its
	/// attribute.
	/// </summary>
	public class VehicleInfo {
		[System.Xml.Serialization.XmlAttribute("id")]
		public string Id;
		[System.Xml.Serialization.XmlAttribute("name")]
		public string Name;
		[System.Xml.Serialization.XmlAttribute("desc")]
		public string Description;
		[System.Xml.Serialization.XmlAttribute("unlockPrice")]
		public int UnlockPrice;
		/// <summary>
		/// XmlSerializer reads this attribute as the name of a SocialHelper.AchievementID enum
		/// member.
		/// </summary>
		[System.Xml.Serialization.XmlAttribute("achievement_id")]
		public SocialHelper.AchievementID AchievementID;

		/// <summary>
		/// Paint options are read from a Paints element holding Paint children.
		/// </summary>
		[System.Xml.Serialization.XmlArray("Paints")]
		[System.Xml.Serialization.XmlArrayItem("Paint")]
		public VehiclePaintInfo[] paints;
	}

	/// <summary>
	/// One paint choice, with its own UnlockPrice separate from the vehicle's.
	/// </summary>
	public class VehiclePaintInfo {
		[System.Xml.Serialization.XmlAttribute("thumb")]
		public string Thumb;
		[System.Xml.Serialization.XmlAttribute("paint")]
		public string Paint;
		[System.Xml.Serialization.XmlAttribute("unlockPrice")]
		public int UnlockPrice;
	}

	/// <summary>
	/// A map entry; the attributes info1 and info2 fill InfoTop and InfoBottom.
	/// </summary>
	public class MapInfo {
		[System.Xml.Serialization.XmlAttribute("id")]
		public string Id;
		[System.Xml.Serialization.XmlAttribute("name")]
		public string Name;
		[System.Xml.Serialization.XmlAttribute("info1")]
		public string InfoTop;
		[System.Xml.Serialization.XmlAttribute("info2")]
		public string InfoBottom;
		[System.Xml.Serialization.XmlAttribute("unlockEvent")]
		public int UnlockEvent;
		[System.Xml.Serialization.XmlAttribute("unlockPrize")]
		public int UnlockPrize;
	}

	public class DriverInfo {
		[System.Xml.Serialization.XmlAttribute("name")]
		public string Name;
	}

	/// <summary>
	/// Root of the DataSettings XML: the Maps, Vehicles and Drivers wrappers each hold repeated
	/// Map, Vehicle or Driver items.
	/// </summary>
	[System.Xml.Serialization.XmlRoot("DataSettings")]
	public class DataSettings {
		[System.Xml.Serialization.XmlArray("Maps")]
		[System.Xml.Serialization.XmlArrayItem("Map")]
		public MapInfo[] maps;

		[System.Xml.Serialization.XmlArray("Vehicles")]
		[System.Xml.Serialization.XmlArrayItem("Vehicle")]
		public VehicleInfo[] cars;

		[System.Xml.Serialization.XmlArray("Drivers")]
		[System.Xml.Serialization.XmlArrayItem("Driver")]
		public DriverInfo[] drivers;
	}
