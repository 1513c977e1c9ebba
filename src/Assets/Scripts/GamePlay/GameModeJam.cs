/*
 * Runs the gate-collecting mode. One Gate is spawned in Awake and moved from checkpoint to
 * checkpoint, and each vehicle that drives through it earns gateScore. OnVehicleHitGateTrigger is
 * subscribed to the gate's event: it awards points and checks whether anyone has reached
 * gateAmmount gates. If not, it calls TeleportGate, which picks a new spot and retargets every
 * driver through SetTargetToDrivers. Checkpoints must be assigned before Reset or a hit, since
 * TeleportGate reads them. A CatchUp component added in Start is refreshed after each reset and
 * hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameModeJam : MonoBehaviour {

	public Gate gate;
	public int gateAmmount;
	public int gateScore;

	/// <summary>
	/// Counts gate hits since Reset; it stays -1 until the first Reset sets it to 0.
	/// </summary>
	private int currentGate = -1;
	private Transform[] checkpoints;
	public Transform[] Checkpoints {
		get { return checkpoints; }
		set { checkpoints = value; }
	}

	private CatchUp catchUp;
	/// <summary>
	/// The checkpoint the gate stands on now, which TeleportGate excludes when choosing the next
	/// one; it starts as the gate's own transform.
	/// </summary>
	private Transform currentCheckpoint;
	private float trackLength;

	/// <summary>
	/// Rebuilt each frame in Update and assigned to GameLogic.Instance.Positions, so GameLogic
	/// holds this same list instance.
	/// </summary>
	private List<KeyValuePair<Driver, float>> kvp = new List<KeyValuePair<Driver, float>>();
	private List<Transform> front = new List<Transform>();
	private List<Transform> behind = new List<Transform>();

	void Awake() {
		// Spawned at a fixed off-track spot; TeleportGate later moves it onto a checkpoint.
		gate = ((GameObject)GameObject.Instantiate(Resources.Load("Gate", typeof(GameObject)), new Vector3(100.0f, 100.0f, 0.0f), new Quaternion())).GetComponent<Gate>();
		gate.gateHandler += OnVehicleHitGateTrigger;
		GameLogic.Instance.CurrentCheckpoint = gate.gameObject;
		currentCheckpoint = gate.transform;
	}

	void Start() {
		catchUp = this.gameObject.AddComponent<CatchUp>();
		catchUp.TargetScore = gateAmmount;
		catchUp.GatherAIs();
	}

	public void Reset() {
		currentGate = 0;
		for (int i=0; i<GameLogic.Instance.vehicles.Count; i++) {
			GameLogic.Instance.vehicles[i].Score = 0;
		}
		TeleportGate();
		SetTargetToDrivers();
		if (catchUp != null)
			catchUp.Refresh();
	}
	
	void Update() {
		if (GameLogic.Instance.GameState != GameState.Paused && GameLogic.Instance.GameState != GameState.Ended) {
			// Get positions
			kvp.Clear();
			for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
				kvp.Add(new KeyValuePair<Driver, float>(GameLogic.Instance.vehicles[i], GameLogic.Instance.vehicles[i].Score));
			}
			// The ranking value here is each driver's Score, so positions follow gates won.
			GameLogic.Instance.Positions = kvp;
		}
	}

	public void OnVehicleHitGateTrigger(Gate m, Driver driver) {
		if (GameLogic.Instance.GameState != GameState.Racing)
			return;

		driver.Score += gateScore;
		driver.lastPickupTime = Time.timeSinceLevelLoad;
		currentGate++;

		bool end = false;

		for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
			// Integer division turns a score into gates won: with gateScore 10 and gateAmmount 5,
			// a score of 50 gives 5 and ends the game.
			if ((GameLogic.Instance.vehicles[i].Score / gateScore >= gateAmmount)) {
				GameLogic.Instance.GameOver();
				GameLogic.Instance.GUISounds.PlayEvent(65);
				GameLogic.Instance.Voices.PlayEvent(eVoices.Game_Over, 0.1f);
				end = true;
			}
			if (GameLogic.Instance.vehicles[i].getType() == DriverType.Computer) {
				((DriverAI)GameLogic.Instance.vehicles[i]).SetNavigatorDelay(0.5f);
			}
		}

		if (!end) {
			gate.collider.enabled = false;
			TeleportGate();
			gate.collider.enabled = true;

			if (GameLogic.Instance.PlayerVehicle == driver) {
				// Range with ints excludes the maximum, so r is 0 to 5, and 0 falls through to the
				// default Gate_Won line.
				int r = UnityEngine.Random.Range(0, 6);
				switch (r) {
					case 5: GameLogic.Instance.Voices.PlayEvent(eVoices.Proceed_To_Another_Gate, 0.1f); break;
					case 4: GameLogic.Instance.Voices.PlayEvent(eVoices.Waoh, 0.1f); break;
					case 3: GameLogic.Instance.Voices.PlayEvent(eVoices.Awesome, 0.1f); break;
					case 2: GameLogic.Instance.Voices.PlayEvent(eVoices.Cool, 0.1f); break;
					case 1: GameLogic.Instance.Voices.PlayEvent(eVoices.Great, 0.1f); break;
					default: GameLogic.Instance.Voices.PlayEvent(eVoices.Gate_Won, 0.1f); break;
				}
				GameLogic.Instance.GUISounds.PlayEvent(45);
			} else {
				if (UnityEngine.Random.Range(0, 2) == 0) {
					GameLogic.Instance.Voices.PlayEvent(eVoices.Proceed_To_Another_Gate, 0.1f);
				} else {
					GameLogic.Instance.Voices.PlayEvent(eVoices.Rival_Wins_The_Gate, 0.1f);
				}
				this.StartCoroutine(GameLogic.Instance.IngameTextShow(driver.identifier +" wins the Gate"));
			}
		}

		catchUp.Refresh();
	}

	public void TeleportGate() {
		front.Clear();
		behind.Clear();

		// front starts as every checkpoint except the current one and then loses those that fail
		// the tests below.
		front.AddRange(checkpoints);
		front.Remove(currentCheckpoint);

		foreach (Transform checkpoint in checkpoints) {
			if (checkpoint.Equals(currentCheckpoint))
				continue;
			// Dot product of the player's forward axis and the direction to the checkpoint; a
			// negative value means the checkpoint lies behind the player.
			float dot = Vector3.Dot(GameLogic.Instance.PlayerVehicle.transform.forward, checkpoint.position - GameLogic.Instance.PlayerVehicle.transform.position);

			if (dot < 0)
				behind.Add(checkpoint);
			for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
				// A checkpoint also leaves front when any vehicle, the player included, is within
				// 75 units, so a point picked from front is at least that far from every car;
				// behind keeps such checkpoints.
				if (dot < 0 || Vector3.Distance(checkpoint.position , GameLogic.Instance.vehicles[i].transform.position) < 75) {
					front.Remove(checkpoint);
					break;
				}
			}
		}
		if (front.Count > 0) {
			currentCheckpoint = front[UnityEngine.Random.Range(0, front.Count)];
			if (Debug.isDebugBuild)
				Debug.Log("Found a point UPFRONT (" + front.Count.ToString() + ")");
		} else if (behind.Count > 0) {
			currentCheckpoint = behind[UnityEngine.Random.Range(0, behind.Count)];
			if (Debug.isDebugBuild)
				Debug.Log("Found a point BEHIND (" + behind.Count.ToString() + ")");
		} else {
			// This fallback may pick any checkpoint, the current one included.
			currentCheckpoint = checkpoints[UnityEngine.Random.Range(0, checkpoints.Length)];
			if (Debug.isDebugBuild)
				Debug.Log("No point found, fallback");
		}

		gate.transform.position = currentCheckpoint.position;
		gate.transform.rotation = currentCheckpoint.rotation;
		gate.pushToGround();
		SetTargetToDrivers();
	}
	
	public void OnGameStateChanged(GameState state) {
		switch (state) {
			case GameState.Ended:
				break;
			case GameState.Ending:
				for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
					GameLogic.Instance.vehicles[i].isRacing = false;
				}
				break;
			case GameState.Starting:
				Reset();
				break;
			default:
				break;
		}
	}
	
	private void SetTargetToDrivers() {
		for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
			GameLogic.Instance.vehicles[i].need_path = true;
			GameLogic.Instance.vehicles[i].Target = gate.transform;
		}
	}
	
	private void SetDriversTargetToFirstCheckpoint() {
		for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
			GameLogic.Instance.vehicles[i].Target = Checkpoints[0].transform;
			GameLogic.Instance.vehicles[i].LastCheckpointIndex = -1;
		}
	}
	
	/// <summary>
	/// Returns the index of the first vehicle with the highest Score; ties keep the earlier index,
	/// and an empty list gives 0.
	/// </summary>
	private int getLeadingCarIndex() {
		int index = 0;
		int highestScoreYet = -1;
		for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
			if (GameLogic.Instance.vehicles[i].Score > highestScoreYet) {
				index = i;
				highestScoreYet = GameLogic.Instance.vehicles[i].Score;
			}
		}
		return index;
	}
	
	/// <summary>
	/// Distance to cp, plus currentLap whole track lengths when the driver has started and is on a
	/// lower lap than the leader. Example: on lap 1 behind a leader on lap 2, with trackLength 500
	/// and 40 units to cp, the result is 540.
	/// </summary>
	private float GetDistanceFromCheckpoint(Transform cp, Driver driver, 
		int leadingCarIndex) {
		float distance = 0;
		if (driver.currentLap > 0 && driver.currentLap < 
			GameLogic.Instance.vehicles[leadingCarIndex].currentLap) {
			// Calculate length of a track if not already done so
			if (trackLength == 0) {
				// trackLength sums the gaps between consecutive checkpoints once and is cached
				// afterwards; the gap from the last checkpoint back to the first is not included.
				for (int i = 1; i < Checkpoints.Length; i++) {
					float length = Vector3.Distance(Checkpoints[i].transform.position,
						Checkpoints[i - 1].transform.position);
					trackLength += length;
				}
			}
			distance = distance + driver.currentLap * trackLength;
		}

		distance = distance + Vector3.Distance(cp.transform.position, driver.transform.position);
		return distance;
	}
}
