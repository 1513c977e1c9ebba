/*
 * Runs a lap race in which the slowest driver is dropped. Start grounds the checkpoints,
 * subscribes to each one's hit event, and gives CatchUp a lap-based target and the summed
 * checkpoint distance. OnVehicleHitCheckPointTrigger accepts checkpoints only in list order, moves
 * each driver's targets on, and counts laps at checkpoint 0. After each lap it calls Knockout,
 * which eliminates the last driver once every other remaining driver is a full lap ahead. The
 * player's next two checkpoints glow with particles, and Reset, run when the state turns to
 * Starting, clears scores, laps, positions and knockouts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameModeKnockout : MonoBehaviour {
	
		/// <summary>
		/// Set once the player is out or has finished, so later lap crossings by the player don't
		/// replay the game-over sounds.
		/// </summary>
		private bool gameover = false;
		// Game state variables
		public List<CheckPoint> Checkpoints = new List<CheckPoint>();
		private List<KeyValuePair<Driver, float>> kvp = new List<KeyValuePair<Driver, float>>();
		
		/// <summary>
		/// The next finishing place to hand out; it increments as each driver completes all laps.
		/// </summary>
		private int RacePositions = 1;
		private CatchUp catchUp;
		void Start() {
			float distance = 0;
			for (int i = 0; i < Checkpoints.Count; i++) {
				Checkpoints[i].pushToGround();
				Checkpoints[i].ParticlesEnabled(false);
				// Only the first two checkpoints start lit, matching the two-ahead lighting kept
				// up in OnVehicleHitCheckPointTrigger.
				if(i == 0){
					Checkpoints[i].ParticlesEnabled(true);
				}
				if(i == 1){
					Checkpoints[i].ParticlesEnabled(true);
				}
				Checkpoints[i].checkpointHandler += this.OnVehicleHitCheckPointTrigger;
				if (i != 0) {
					distance = distance + Vector3.Distance(Checkpoints[i].transform.position,
						Checkpoints[i - 1].transform.position);
				}
			}
			SetDriversTargetToFirstCheckpoint();
			Debug.Log("Knockout Race start!");

			catchUp = this.gameObject.AddComponent<CatchUp>();
			// One point per checkpoint per lap; for example, 3 laps over 5 checkpoints gives 15.
			catchUp.TargetScore = GameSettings.Instance.laps * Checkpoints.Count;
			catchUp.trackLength = distance;
			catchUp.GatherAIs();
		}
		
		// Update is called once per frame
		void Update() {
			if (GameLogic.Instance.GameState != GameState.Paused && GameLogic.Instance.GameState != GameState.Ended) {
				//Get positions
				kvp.Clear();
				for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
					kvp.Add(new KeyValuePair<Driver, float>(GameLogic.Instance.vehicles[i],
						GameLogic.Instance.vehicles[i].DistanceTraveled));
				}
				GameLogic.Instance.Positions = kvp;
			}
		}
		
		private void Reset() {
			for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
				GameLogic.Instance.vehicles[i].Score = 0;
				GameLogic.Instance.vehicles[i].currentLap = 0;
				GameLogic.Instance.vehicles[i].RacePosition = 0;
				GameLogic.Instance.vehicles[i].KnockedOut = false;
			}
			RacePositions = 1;
			gameover = false;
			SetDriversTargetToFirstCheckpoint();
			//Reset checkpoints
			for (int i = 0; i < Checkpoints.Count; i++) {
				Checkpoints[i].ParticlesEnabled(false);
				if(i == 0){
					Checkpoints[i].ParticlesEnabled(true);
				}
				if(i == 1){
					Checkpoints[i].ParticlesEnabled(true);
				}
			}
			// Refreshes the knockout target
			if (catchUp != null)
				catchUp.Refresh();
		}
		
		public void Knockout() {
			List<KeyValuePair<Driver, int>> drivers = new List<KeyValuePair<Driver, int>>();

			// Get all current laps of every driver that has not already been knocked out
			for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) { 
				if (!GameLogic.Instance.vehicles[i].KnockedOut) {
					drivers.Add(new KeyValuePair<Driver, int>(GameLogic.Instance.vehicles[i],
						GameLogic.Instance.vehicles[i].currentLap));
				}
			}

			// Sort the list by lap count, highest at top
			drivers.Sort(delegate(KeyValuePair<Driver, int> firstPair, 
				KeyValuePair<Driver, int> nextPair) {
					// The arguments are reversed for a descending sort, so the fewest laps end up
					// last.
					return nextPair.Value.CompareTo(firstPair.Value);
				}
			);

			// Grab the last driver, the one to be knocked out
			KeyValuePair<Driver, int> loser = drivers[drivers.Count - 1];
			
			// Count how many are behind the laggard
			int behind = 0;
			for (int i = 0; i < drivers.Count; i++) { 
				// Counts drivers on a strictly higher lap; nobody counts while the loser is still
				// on lap 0.
				if (loser.Key.currentLap < drivers[i].Key.currentLap && loser.Key.currentLap > 0) {
					behind++;
				}
			}

			/* if the laggard is behind more than last ranking, then he needs to 
			 * be eliminated
			 */ 
			if (drivers.Count > 1 && behind == drivers.Count - 1)
			{ 
				loser.Key.HandBrake(1.0f);
				loser.Key.ForceStop();
				loser.Key.KnockedOut = true;
				if (loser.Key.getType() == DriverType.Human) {
					GameLogic.Instance.GameOver();
					gameover = true;
					GameLogic.Instance.Voices.PlayEvent(eVoices.Game_Over, 0.0f);
				} else {
					// Move it far away to stop physics from messing
					loser.Key.transform.position = new Vector3(10000.0f, 0.0f, 10000.0f);
				}
				GameLogic.Instance.GUISounds.PlayEvent(55);
			}
		}
		
		public void OnVehicleHitCheckPointTrigger(CheckPoint m, Driver driver) {
			int index = Checkpoints.IndexOf(m);
			
			// Accepts only the next checkpoint in order, or checkpoint 0 right after the last one;
			// LastCheckpointIndex starts at -1, so the first valid hit is checkpoint 0.
			if ((driver.LastCheckpointIndex + 1 == index) || (driver.LastCheckpointIndex == Checkpoints.Count - 1 && index == 0))
			{
				index = driver.LastCheckpointIndex == Checkpoints.Count - 1 ? 0 : index;
				driver.prevTarget = driver.Target;
				driver.Target = Checkpoints[index + 1 == Checkpoints.Count ? 0 : index + 1].transform;
				// With 5 checkpoints and index 3, Target becomes 4 and nextTarget wraps to 0.
				driver.nextTarget = Checkpoints[(index + 2) % Checkpoints.Count].transform;
				if (driver.getType() == DriverType.Computer) {
					driver.need_path = true;
				}
				driver.LastCheckpointIndex = index;

				if (!driver.KnockedOut)
					driver.Score += GameSettings.Instance.checkpointScore;

				if (index == 0)
				{
					// Crossing checkpoint 0 counts a lap, so the start crossing makes it lap 1;
					// with laps = 2, the driver finishes when the count reaches 3.
					driver.currentLap = driver.currentLap + 1;
					Knockout();
					if (driver.currentLap > GameSettings.Instance.laps && driver.RacePosition == 0)
					{
						GameLogic.Instance.finished.Add(driver);
						driver.RacePosition = RacePositions++;
					}
					if (driver == GameLogic.Instance.PlayerVehicle && driver.currentLap > GameSettings.Instance.laps) {
						GameLogic.Instance.GameOver();
						if(!gameover){
							GameLogic.Instance.GUISounds.PlayEvent(65);
							GameLogic.Instance.Voices.PlayEvent(eVoices.Game_Over, 0.0f);
						}
						gameover = true;
					} else if (driver.currentLap > GameSettings.Instance.laps){
						driver.isRacing = false;
					}
					if (driver == GameLogic.Instance.PlayerVehicle && !gameover) {
						// The final lap is announced when currentLap equals laps, so the next
						// crossing of checkpoint 0 finishes the race.
						if (driver.currentLap + 1 > GameSettings.Instance.laps) {
							GameLogic.Instance.Voices.PlayEvent(eVoices.Final_Lap, 0.1f);
							this.StartCoroutine(GameLogic.Instance.IngameTextShow("FINAL LAP"));
						} else if (driver.currentLap > 1) {
							GameLogic.Instance.Voices.PlayEvent(eVoices.Lap_Complete, 0.1f);
						}
					}
				}

				// Enable visible checkpoint.
				if(driver == GameLogic.Instance.PlayerVehicle){
					GameLogic.Instance.GUISounds.PlayEvent(45);
					int cp_index = index+1 != Checkpoints.Count ? index+1 : 0;
					if(driver.currentLap <= GameSettings.Instance.laps){
						m.ParticlesEnabled(false);
						Checkpoints[cp_index].ParticlesEnabled(true);
						cp_index = cp_index + 1 != Checkpoints.Count ? cp_index + 1 : 0;
						// On the final lap, the checkpoint after the finish line (index 1) stays
						// dark.
						if(cp_index != 1){
							Checkpoints[cp_index].ParticlesEnabled(true);
						}else if(driver.currentLap != GameSettings.Instance.laps){
							Checkpoints[cp_index].ParticlesEnabled(true);
						}
					}else if(cp_index == 0){
						m.ParticlesEnabled(false);
						Checkpoints[cp_index].ParticlesEnabled(true);
					}
				}
			}
			else if (driver == GameLogic.Instance.PlayerVehicle 
				&& driver.LastCheckpointIndex != index)
			{
				Debug.Log("Wrooong checkpoint!");
				GameLogic.Instance.Voices.PlayEvent(eVoices.Wrong_Checkpoint, 0.1f);
				this.StartCoroutine(GameLogic.Instance.WrongcheckpointShow());
			}
			catchUp.Refresh();
		}
		
		public void OnGameStateChanged(GameState state) {
			switch (state) {
			case GameState.Ended:
				break;
			case GameState.Starting:
				Reset();
				break;
			case GameState.Racing:
				break;
			default:
				break;
			}
		}
		
		private void SetDriversTargetToFirstCheckpoint() {
			for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++) {
				//Without a target, drivers will have a hard time navigating
				GameLogic.Instance.vehicles[i].Target = Checkpoints[Checkpoints.Count - 1].transform;
				// The later assignment wins, so every driver ends up targeting checkpoint 0.
				GameLogic.Instance.vehicles[i].Target = Checkpoints[0].transform;
				GameLogic.Instance.vehicles[i].LastCheckpointIndex = -1;
			}
		}
}
