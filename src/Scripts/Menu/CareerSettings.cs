using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The career: its events in order, read from Resources/CareerSettings.xml, and the speed limits
/// the AI drivers get between the easiest and the hardest level.
/// </summary>
[XmlRoot("CareerSettings")]
public class CareerSettings
{
	public class sRewards
	{
		[XmlAttribute("first")]
		public int first;
		[XmlAttribute("second")]
		public int second;
		[XmlAttribute("third")]
		public int third;
	}

	public class sOpponent
	{
		[XmlAttribute("vehicle")]
		public OpponentPlayer.eCars Vehicle;
		[XmlAttribute("difficulty")]
		public int AIDifficulty;
	}

	public class sCareerEvent
	{
		[XmlAttribute("name")]
		public string _EventName;
		[XmlAttribute("desc")]
		public string _EventDesc;
		[XmlAttribute("badge")]
		public string _EventBadge;
		[XmlAttribute("map")]
		public string _Map;
		[XmlAttribute("track")]
		public int _TrackNumber;
		[XmlAttribute("mode")]
		public GameMode _GameMode;
		[XmlAttribute("laps")]
		public int _Laps = 1;
		[XmlAttribute("checkpoints")]
		public int _CheckPointAmmount = 5;
		// 0 easy, 1 normal, 2 challenging
		[XmlAttribute("difficulty")]
		public int _Difficulty;
		// entry fee
		[XmlAttribute("prize")]
		public int EventPrize;
		// price to unlock the event with coins
		[XmlAttribute("unlockPrize")]
		public int UnlockPrize;
		[XmlAttribute("catchup")]
		public float catchupFactor = 12f;

		[XmlElement("Rewards")]
		public sRewards Rewards = new sRewards();

		[XmlElement("Opponent")]
		public sOpponent[] Opponents = new sOpponent[0];

		[XmlIgnore]
		public OpponentPlayer[] _Opponents;
	}

	private static CareerSettings _instance;

	[XmlAttribute("min_speed_limit")]
	public float min_speed_limit = 0.8f;
	[XmlAttribute("max_speed_limit")]
	public float max_speed_limit = 1f;

	[XmlArray("Events")]
	[XmlArrayItem("Event")]
	public sCareerEvent[] Career;

	public static CareerSettings Instance
	{
		get
		{
			if (_instance == null)
			{
				TextAsset text = Resources.Load<TextAsset>("CareerSettings");
				XmlSerializer ser = new XmlSerializer(typeof(CareerSettings));
				_instance = ser.Deserialize(new System.IO.StringReader(text.text)) as CareerSettings;
				_instance.CreateOpponents();
			}
			return _instance;
		}
	}

	public string GetMap(int careerEvent)
	{
		return Career[careerEvent]._Map;
	}

	// The opponents are OpponentPlayer components (they know their car's prefab), kept on one object for all scenes.
	private void CreateOpponents()
	{
		GameObject holder = new GameObject("CareerOpponents");
		Object.DontDestroyOnLoad(holder);
		for (int i = 0; i < Career.Length; i++)
		{
			sCareerEvent careerEvent = Career[i];
			careerEvent._Opponents = new OpponentPlayer[careerEvent.Opponents.Length];
			for (int j = 0; j < careerEvent.Opponents.Length; j++)
			{
				OpponentPlayer opponent = holder.AddComponent<OpponentPlayer>();
				opponent.Vehicle = careerEvent.Opponents[j].Vehicle;
				opponent.AIDifficulty = careerEvent.Opponents[j].AIDifficulty;
				careerEvent._Opponents[j] = opponent;
			}
		}
	}
}
