/*
 * Drives the quick race setup screen by editing the GameSettings singleton as the player steps
 * through game mode, difficulty, length, opponents and map. Awake builds the label tables and
 * picks the starting map, and OnEnable then calls each change handler with a step of 0 to redraw
 * labels and icons from the current settings. Arrow buttons pass +1 or -1, and each handler wraps
 * at both ends. A game mode change reruns the length and opponent handlers because their rules
 * depend on the mode. A map change requests a scroll that Update applies on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class QuickRace : MonoBehaviour
{
	public Image Lock, LockEventImage;
	public Button Next, Unlock;
	public Text GameModeText, LengthText, DifficultyText, OpponentText;
	public RectTransform MapScrollviewContent;
	public Text MapNameText;

	/// <summary>
	/// Locale keys for each game mode; a mode the handlers reach without an entry here would make
	/// the lookup throw.
	/// </summary>
	[Space(8f)]
	Dictionary<GameMode, string> GamemodeStrings = new Dictionary<GameMode, string>();

	[Space(8f)]
	public Text TopLabel;
	public Text BottomLabel;

	List<string> LengthStrings = new List<string>();
	List<string> LapStrings = new List<string>();
	/// <summary>
	/// Keyed by the exact difficulty values 0, 3 and 6; a stored difficulty with any other value
	/// has no label, and the lookup throws.
	/// </summary>
	Dictionary<float, string> DifficultyStrings = new Dictionary<float, string>();
	List<string> OpponentStrings = new List<string>();
	/// <summary>
	/// Runs parallel to OpponentStrings: each index holds the opponent count shown at the same
	/// index there.
	/// </summary>
	List<int> OpponentCount = new List<int>();
	List<string> MapStrings = new List<string>();

	/// <summary>
	/// Index into both MapStrings and GameSettings.AllMaps, which share the same order.
	/// </summary>
	int CurrentMapIndex = 0;
	/// <summary>
	/// Height of one map image in the scroll view; the target offset for map i is (i + 1) times
	/// this value.
	/// </summary>
	float mapImageHeightOffset = 303f;
	float mapScrollviewtargetOffset = 0f;
	bool scrolling = false, quickScroll = false;

	public GameObject[] DifficultyImages;
	public GameObject[] OpponentImages;
	public GameObject[] GameModeImages;
	public GameObject[] LengthImages;

	[Space(16f)]
	public GameObject DifficultyHolder;
	public GameObject DifficultyIcon;
	public GameObject OpponentsHolder, OpponentsIcon;
	public GameObject LengthHolder, LengthIcon;
	public GameObject[] LengthButtons;
	public GameObject[] OpponentButtons;

	void Awake()
	{
		GamemodeStrings.Add(GameMode.Freeride, "gamemode.FREERIDE");
		GamemodeStrings.Add(GameMode.Jam, "gamemode.JAM");
		GamemodeStrings.Add(GameMode.Collector, "gamemode.COLLECTOR");
		GamemodeStrings.Add(GameMode.Race, "gamemode.TRACK RACE");
		GamemodeStrings.Add(GameMode.Knockout, "gamemode.KNOCK OUT");
		GamemodeStrings.Add(GameMode.ABRace, "gamemode.AB RACE");

		DifficultyStrings.Add(0f, "difficulty.EASY");
		DifficultyStrings.Add(3f, "difficulty.NORMAL");
		DifficultyStrings.Add(6f, "difficulty.CHALLENGING");

		// Entries run from none, to same-opponent counts 1 to 3 (1 to 5 when MaxOpponents exceeds
		// 3), to random counts over the same range. With MaxOpponents 3 that gives seven entries,
		// with indices 4 to 6 random.
		OpponentStrings.Add(Locale.Get("opponents.NONE"));
		OpponentStrings.Add(Locale.Get("opponents.1 SAME"));
		OpponentStrings.Add(Locale.Get("opponents.2 SAME"));
		OpponentStrings.Add(Locale.Get("opponents.3 SAME"));
		if (GameSettings.Instance.MaxOpponents > 3)
		{
			OpponentStrings.Add(Locale.Get("opponents.4 SAME"));
			OpponentStrings.Add(Locale.Get("opponents.5 SAME"));
		}
		OpponentStrings.Add(Locale.Get("opponents.1 RANDOM"));
		OpponentStrings.Add(Locale.Get("opponents.2 RANDOM"));
		OpponentStrings.Add(Locale.Get("opponents.3 RANDOM"));
		if (GameSettings.Instance.MaxOpponents > 3)
		{
			OpponentStrings.Add(Locale.Get("opponents.4 RANDOM"));
			OpponentStrings.Add(Locale.Get("opponents.5 RANDOM"));
		}

		OpponentCount.Add(0);
		OpponentCount.Add(1);
		OpponentCount.Add(2);
		OpponentCount.Add(3);
		if (GameSettings.Instance.MaxOpponents > 3)
		{
			OpponentCount.Add(4);
			OpponentCount.Add(5);
		}

		OpponentCount.Add(1);
		OpponentCount.Add(2);
		OpponentCount.Add(3);
		if (GameSettings.Instance.MaxOpponents > 3)
		{
			OpponentCount.Add(4);
			OpponentCount.Add(5);
		}

		LengthStrings.Add("NO TIME LIMIT");
		LengthStrings.Add("3 MINUTES");
		LengthStrings.Add("4 MINUTES");
		LengthStrings.Add("5 MINUTES");

		LapStrings.Add("1 LAP");
		LapStrings.Add("2 LAPS");
		LapStrings.Add("3 LAPS");

		for (int i = 0; i < GameSettings.Instance.AllMaps.Length; i++)
		{
			MapStrings.Add(GameSettings.Instance.AllMaps[i].Name);
		}

		GameModeText.text = Locale.Get(GamemodeStrings[GameSettings.Instance.GameMode]);
		DifficultyText.text = Locale.Get(DifficultyStrings[GameSettings.Instance.difficulty]);
		if (GameSettings.Instance.GameMode != GameMode.Race)
		{
			LengthText.text = Locale.Get(LengthStrings[0]);
		}
		else
		{
			LengthText.text = Locale.Get(LapStrings[0]);
		}
		MapNameText.text = Locale.Get(MapStrings[0]);
		AnimateMapScrollview(true);
		GameSettings.Instance.mapPath = Locale.Get(MapStrings[0]);
		Lock.gameObject.SetActive(false);

		// Selects the map whose Id equals mapPath; when none matches, the first map stays
		// selected.
		int tempMap = 0;
		for (int i = 0; i < GameSettings.Instance.AllMaps.Length; i++)
		{
			if (GameSettings.Instance.AllMaps[i].Id == GameSettings.Instance.mapPath)
			{
				tempMap = i;
				break;
			}
		}
		CurrentMapIndex = tempMap;
	}

	/// <summary>
	/// A step of 0 keeps most settings and only redraws them, but in knockout the opponents handler
	/// still toggles between same and random.
	/// </summary>
	void OnEnable()
	{
		if (GameSettings.Instance.GameMode == GameMode.Freeride)
		{
		}

		OnChangeMap(0);
		OnDifficultyChange(0);
		OnGameModeChange(0);
		OnLengthChange(0);
		OnOpponentsChange(0);
	}

	/// <summary>
	/// A quick scroll snaps the content so its y is the target plus half an image height, so map 0
	/// gives 303 + 151.5 = 454.5. A request that isn't quick only clears the flags.
	/// </summary>
	void Update()
	{
		if (scrolling)
		{
			if (quickScroll)
			{
				Vector3 currentPosition = MapScrollviewContent.localPosition;
				currentPosition.y = mapScrollviewtargetOffset + (mapImageHeightOffset / 2f);
				MapScrollviewContent.localPosition = currentPosition;
				scrolling = quickScroll = false;
			}
			else
			{
                scrolling = quickScroll = false;
			}
		}
	}

	/// <summary>
	/// Steps the game mode by enum value, wrapping ABRace forward to Freeride and Freeride back to
	/// ABRace. Freeride hides difficulty and opponents, and both Freeride and AB race hide length.
	/// Knockout hides the first two length buttons because its lap count is fixed.
	/// </summary>
	public void OnGameModeChange(int dir)
	{
		if (dir > 0)
		{
			if (GameSettings.Instance.GameMode == GameMode.ABRace)
			{
				GameSettings.Instance.GameMode = GameMode.Freeride;
			}
			else
			{
				GameSettings.Instance.GameMode += dir;
			}
		}
		else if (dir != 0 && GameSettings.Instance.GameMode == GameMode.Freeride)
		{
			GameSettings.Instance.GameMode = GameMode.ABRace;
		}
		else
		{
			GameSettings.Instance.GameMode += dir;
		}

		GameModeText.text = Locale.Get(GamemodeStrings[GameSettings.Instance.GameMode]);

		DifficultyHolder.SetActive(GameSettings.Instance.GameMode != GameMode.Freeride);
		DifficultyIcon.SetActive(GameSettings.Instance.GameMode != GameMode.Freeride);
		OpponentsHolder.SetActive(GameSettings.Instance.GameMode != GameMode.Freeride);
		OpponentsIcon.SetActive(GameSettings.Instance.GameMode != GameMode.Freeride);
		LengthHolder.SetActive(GameSettings.Instance.GameMode != GameMode.Freeride && GameSettings.Instance.GameMode != GameMode.ABRace);
		LengthIcon.SetActive(GameSettings.Instance.GameMode != GameMode.Freeride && GameSettings.Instance.GameMode != GameMode.ABRace);
		LengthButtons[0].SetActive(GameSettings.Instance.GameMode != GameMode.Knockout);
		LengthButtons[1].SetActive(GameSettings.Instance.GameMode != GameMode.Knockout);
		OpponentButtons[0].SetActive(true);
		OpponentButtons[1].SetActive(true);

		OnLengthChange(0);
		OnOpponentsChange(0);

		for (int i = 0; i <= 6; i++)
		{
			GameModeImages[i].SetActive(false);
		}
		int tempInd = (int)GameSettings.Instance.GameMode;
		GameModeImages[tempInd].SetActive(true);
	}

	/// <summary>
	/// LengthImages index 0 marks no limit, 1 marks points and 2 marks laps. Knockout fixes 3 laps
	/// and AB race 1 lap, track race cycles through 1 to 3 laps, freeride has no limit, and the
	/// remaining modes use a target score.
	/// </summary>
	public void OnLengthChange(int dir)
	{
		for (int i = 0; i < LengthImages.Length; i++)
		{
			LengthImages[i].SetActive(false);
		}

		if (GameSettings.Instance.GameMode == GameMode.Knockout)
		{
			GameSettings.Instance.checkpointScore = 1;
			GameSettings.Instance.laps = 3;
			LengthText.text = string.Format(Locale.Get(GameSettings.Instance.laps > 1 ? "race.format.laps" : "race.format.1lap"), GameSettings.Instance.laps);
			GameSettings.Instance.raceLength = 0;
			LengthImages[2].SetActive(true);
		}
		else if (GameSettings.Instance.GameMode == GameMode.ABRace)
		{
			GameSettings.Instance.checkpointScore = 1;
			GameSettings.Instance.laps = 1;
			LengthText.text = string.Format(Locale.Get(GameSettings.Instance.laps > 1 ? "race.format.laps" : "race.format.1lap"), GameSettings.Instance.laps);
			GameSettings.Instance.raceLength = 0;
			LengthImages[2].SetActive(true);
		}
		else if (GameSettings.Instance.GameMode == GameMode.Race)
		{
			GameSettings.Instance.checkpointScore = 1;
			// Works on a zero-based lap index. With 3 laps and dir +1, n is 2 and n + dir equals
			// the count of 3, so n wraps to 0 and laps become 1.
			int n = GameSettings.Instance.laps - 1;
			if (dir != 0)
			{
				if ((n + dir) < 0)
				{
					n = LapStrings.Count - 1;
				}
				else if ((n + dir) == LapStrings.Count)
				{
					n = 0;
				}
				else
				{
					n += dir;
				}
			}
			GameSettings.Instance.laps = n + 1;
			LengthText.text = string.Format(Locale.Get(GameSettings.Instance.laps > 1 ? "race.format.laps" : "race.format.1lap"), GameSettings.Instance.laps);
			GameSettings.Instance.raceLength = 0;
			LengthImages[2].SetActive(true);
		}
		else if (GameSettings.Instance.GameMode == GameMode.Freeride)
		{
			LengthText.text = Locale.Get("infinite");
			LengthImages[0].SetActive(true);
		}
		else
		{
			// Target score moves in steps of 5 within 5 to 25: 25 with +1 wraps to 5, and 5 with
			// -1 reaches 0 and wraps to 25.
			int n = GameSettings.Instance.targetScore;
			if ((n + (dir * 5)) <= 0)
			{
				n = 25;
			}
			else if ((n + (dir * 5)) > 25)
			{
				n = 5;
			}
			else
			{
				n += dir * 5;
			}
			GameSettings.Instance.targetScore = n;
			LengthText.text = string.Format(Locale.Get("length.format.points"), n);
			LengthImages[1].SetActive(true);
		}
	}

	/// <summary>
	/// Difficulty cycles through 0, 3 and 6 with wrapping; the image shown is index 0, 1 or 2 for
	/// those values.
	/// </summary>
	public void OnDifficultyChange(int dir)
	{
		if (dir == 0)
		{
		}
		else if (dir > 0)
		{
			if (GameSettings.Instance.difficulty == 6f)
			{
				GameSettings.Instance.difficulty = 0f;
			}
			else
			{
				GameSettings.Instance.difficulty += 3f;
			}
		}
		else if (dir != 0 && GameSettings.Instance.difficulty == 0f)
		{
			GameSettings.Instance.difficulty = 6f;
		}
		else
		{
			GameSettings.Instance.difficulty -= 3f;
		}
		DifficultyText.text = Locale.Get(DifficultyStrings[GameSettings.Instance.difficulty]);

		for (int i = 0; i < DifficultyImages.Length; i++)
		{
			DifficultyImages[i].SetActive(false);
		}
		DifficultyImages[GameSettings.Instance.difficulty == 6f ? 2 : GameSettings.Instance.difficulty == 3f ? 1 : 0].SetActive(true);
	}

	public void OnOpponentsChange(int dir)
	{
		for (int i = 0; i < OpponentImages.Length; i++)
		{
			OpponentImages[i].SetActive(false);
		}

		// Knockout always has four drivers and flips between three same and three random opponents
		// on each call; index 6 or 8 is the three-random entry when MaxOpponents is 3 or 5.
		if (GameSettings.Instance.GameMode == GameMode.Knockout)
		{
			GameSettings.Instance.NumberOfDrivers = 4;
			if (GameSettings.Instance.opponents == OpponentsType.Same)
			{
				GameSettings.Instance.opponents = OpponentsType.Random;
				OpponentImages[1].SetActive(true);
				if (GameSettings.Instance.MaxOpponents == 3)
				{
					OpponentText.text = OpponentStrings[6];
				}
				else
				{
					OpponentText.text = OpponentStrings[8];
				}
			}
			else
			{
				GameSettings.Instance.opponents = OpponentsType.Same;
				OpponentImages[0].SetActive(true);
				OpponentText.text = OpponentStrings[3];
			}
			return;
		}

		// Rebuilds the table index from the settings: opponents are drivers minus one, plus
		// MaxOpponents when random. With MaxOpponents 3 and two random opponents (3 drivers), n is
		// 2 + 3 = 5, the 2 RANDOM entry.
		int n = GameSettings.Instance.NumberOfDrivers - 1;
		n += GameSettings.Instance.opponents == OpponentsType.Random ? GameSettings.Instance.MaxOpponents : 0;

		n += dir;
		if (n >= OpponentStrings.Count)
		{
			n = 0;
		}
		else if (n < 0)
		{
			n = OpponentStrings.Count - 1;
		}

		if (n == 0)
		{
			GameSettings.Instance.opponents = OpponentsType.None;
		}
		else
		{
			// Indices above MaxOpponents form the random half of the table.
			GameSettings.Instance.opponents = n > GameSettings.Instance.MaxOpponents ? OpponentsType.Random : OpponentsType.Same;
		}

		GameSettings.Instance.NumberOfDrivers = OpponentCount[n] + 1;

		Debug.Log("drivers: " + GameSettings.Instance.NumberOfDrivers + " " + GameSettings.Instance.opponents.ToString());

		OpponentText.text = OpponentStrings[n];
		if (n > 0 && n <= GameSettings.Instance.MaxOpponents)
		{
			OpponentImages[0].SetActive(true);
		}
		else if (n > GameSettings.Instance.MaxOpponents)
		{
			OpponentImages[1].SetActive(true);
		}
		else if (n == 0)
		{
			OpponentImages[2].SetActive(true);
		}

		// Freeride always runs with one driver, whatever opponent entry was picked.
		if (GameSettings.Instance.GameMode == GameMode.Freeride)
		{
			GameSettings.Instance.NumberOfDrivers = 1;
		}
	}

	public void OnBack()
	{
		PlayerProfile.Instance.Save();
	}

	public void OnInfo()
	{
		Dialog.Instance.ShowDialog(Locale.Get("dialog.unlockmap.title"), Locale.Get("dialog.unlockmap.message"), eDialogButton.Ok, null);
	}

	public void OnSelect()
	{
		GameSettings.Instance.GameType = GameType.QUickRace;
		GameSettings.Instance.lastEvent = GameSettings.LastEvent.QuickRace;
	}

	/// <summary>
	/// Wraps the map index at both ends. For a map not in UnlockedContent it shows the lock, the
	/// unlock button and the badge of the career event that unlocks it, and hides Next. Only an
	/// unlocked map becomes mapPath, so a locked choice leaves the previous map in place.
	/// </summary>
	public void OnChangeMap(int dir)
	{
		if (CurrentMapIndex + dir < 0)
		{
			CurrentMapIndex = MapStrings.Count - 1;
		}
		else if (CurrentMapIndex + dir == MapStrings.Count)
		{
			CurrentMapIndex = 0;
		}
		else
		{
			CurrentMapIndex += dir;
		}
		MapNameText.text = Locale.Get(MapStrings[CurrentMapIndex]);
		AnimateMapScrollview(true);

		TopLabel.text = GameSettings.Instance.AllMaps[CurrentMapIndex].InfoTop;
		BottomLabel.text = GameSettings.Instance.AllMaps[CurrentMapIndex].InfoBottom;

		bool locked = false;
		if (!PlayerProfile.Instance.UnlockedContent.Contains(GameSettings.Instance.AllMaps[CurrentMapIndex].Id))
		{
			locked = true;
		}

		Lock.gameObject.SetActive(locked);
		Unlock.gameObject.SetActive(locked);
		Next.gameObject.SetActive(!locked);

		LockEventImage.sprite = Resources.Load<Sprite>(CareerSettings.Instance.Career[GameSettings.Instance.AllMaps[CurrentMapIndex].UnlockEvent]._EventBadge);
		if (!locked)
		{
			GameSettings.Instance.mapPath = GameSettings.Instance.AllMaps[CurrentMapIndex].Id;
		}
	}

	/// <summary>
	/// Only records the target and sets the flags; Update does the moving on the next frame.
	/// </summary>
	void AnimateMapScrollview(bool quick = false)
	{
		quickScroll = quick;
		scrolling = true;
		mapScrollviewtargetOffset = (CurrentMapIndex + 1) * mapImageHeightOffset;
	}
}
