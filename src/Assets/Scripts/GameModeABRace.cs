/*
 * Runs a point-to-point race over an ordered list of checkpoints. Start lights the first two
 * checkpoints, subscribes OnVehicleHitCheckPointTrigger to every checkpoint and gives a CatchUp
 * component the score target and track length. Each trigger hit advances a driver only when it is
 * the next checkpoint in order, updating its targets, score and finishing place. Update
 * republishes every driver's distance travelled to GameLogic each frame, and a Starting state
 * change runs Reset, which clears driver progress and re-lights the first two checkpoints.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameModeABRace : MonoBehaviour
{
    private CatchUp catchUp;
	public List<CheckPoint> Checkpoints = new List<CheckPoint>(); 
	/// <summary>
	/// Next finishing place to hand out; the first finisher gets 1, the second 2, and so on.
	/// </summary>
	private int RacePositions = 1;
    private List<KeyValuePair<Driver, float>> kvp = new List<KeyValuePair<Driver, float>>();

    private void Start()
    {
        // Sum of straight-line gaps between consecutive checkpoints, with no closing gap from the
        // last back to the first; three checkpoints 10 and 20 units apart give 30.
        float t = 0.0f;
		for (int i = 0; i < Checkpoints.Count; i++) 
        {
			Checkpoints [i].pushToGround ();
			Checkpoints [i].ParticlesEnabled (false);
            // Only checkpoints 0 and 1 end up with particles on.
            if (i == 0)
            {
                Checkpoints [i].ParticlesEnabled (true);
            }
            if (i == 1)
            {
                Checkpoints [i].ParticlesEnabled (true);
            }
			Checkpoints [i].checkpointHandler += OnVehicleHitCheckPointTrigger;
            if (i != 0)
            t += Vector3.Distance(Checkpoints[i].transform.position, Checkpoints[i-1].transform.position);
		}

        SetDriversTargetToFirstCheckpoint();
        // catchUp stays null until Start runs, and the trigger handler calls Refresh on it without
        // a null check.
        catchUp = gameObject.AddComponent<CatchUp>();
        // With 2 laps and 5 checkpoints the target score is 10.
        catchUp.TargetScore = GameSettings.Instance.laps * Checkpoints.Count;
        catchUp.trackLength = t;
        catchUp.GatherAIs();
    }

    private void Update()
    {
        if (GameLogic.Instance.GameState != GameState.Paused && GameLogic.Instance.GameState != GameState.Ended)
        {
            // The same list instance is cleared, refilled and passed to GameLogic every frame; it
            // pairs each driver with DistanceTraveled and is not sorted here.
            kvp.Clear();
            for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
            {
                kvp.Add(new KeyValuePair<Driver, float>(GameLogic.Instance.vehicles[i], GameLogic.Instance.vehicles[i].DistanceTraveled));
            }
            GameLogic.Instance.Positions = kvp;
        }
    }

    private void Reset()
    {
        for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
        {
            GameLogic.Instance.vehicles[i].Score = 0;
            GameLogic.Instance.vehicles[i].currentLap = 0;
            GameLogic.Instance.vehicles[i].RacePosition = 0;
        }
        RacePositions = 1;
        SetDriversTargetToFirstCheckpoint();
        GameSettings.Instance.laps = 1;
        for (int i = 0; i < Checkpoints.Count; i++)
        {
            Checkpoints[i].ParticlesEnabled(false);
            if (i == 0)
            {
                Checkpoints[i].ParticlesEnabled(true);
            }
            if (i == 1)
            {
                Checkpoints[i].ParticlesEnabled(true);
            }
        }
        if (catchUp != null)
            catchUp.Refresh();
    }

    public void OnVehicleHitCheckPointTrigger(CheckPoint m, Driver driver)
	{
		int index = Checkpoints.IndexOf (m);
		// The first hit on checkpoint 0 after a reset counts the driver's first lap.
		if (index == 0 && driver.LastCheckpointIndex == -1) {
            driver.currentLap++;
		}
        // A hit counts only if it is the checkpoint right after the driver's last one, or
        // checkpoint 0 right after the last in the list; repeated or skipped checkpoints fall to
        // the else branch.
        if (driver.LastCheckpointIndex + 1 == index || (driver.LastCheckpointIndex == Checkpoints.Count - 1 && index == 0))
        {
            index = driver.LastCheckpointIndex == Checkpoints.Count - 1 ? 0 : index;
            driver.prevTarget = driver.Target;
            // With 5 checkpoints, index 3 gives Target 4 and nextTarget 1, and index 4 gives
            // Target 0 and nextTarget 1.
            driver.Target = Checkpoints[(index + 1) != Checkpoints.Count ? (index + 1) : 0].transform; 
            driver.nextTarget = Checkpoints[(index + 2) < Checkpoints.Count ? (index + 2) : 1].transform; 
            if (driver.getType() == DriverType.Computer)
            {
                driver.need_path = true;
            }
            driver.LastCheckpointIndex = index;
            driver.Score += GameSettings.Instance.checkpointScore;
            bool gameover = false;
            // RacePosition 0 marks an unplaced driver, so each driver is placed only once.
            if (driver.Score == Checkpoints.Count && driver.RacePosition == 0)
            { 
                GameLogic.Instance.finished.Add(driver);
                driver.RacePosition = RacePositions++;
            }
            // The player finishing ends the game; any other finisher just stops racing.
            if (driver == GameLogic.Instance.PlayerVehicle && driver.Score == Checkpoints.Count)
            {
                GameLogic.Instance.GameOver();
                GameLogic.Instance.GUISounds.PlayEvent(65);
                GameLogic.Instance.Voices.PlayEvent(eVoices.Game_Over, 0.1f);
                gameover = true;
            } else if (driver.Score == Checkpoints.Count)
            {
                driver.isRacing = false;
            }
            if (driver == GameLogic.Instance.PlayerVehicle)
            {
                GameLogic.Instance.GUISounds.PlayEvent(45); 
                // With 5 checkpoints, hitting 2 lights 3 and 4, hitting 3 lights only 4 because
                // the one after wraps to 0, and hitting the last changes no particles.
                if ((index + 1) != Checkpoints.Count)
                {
                    m.ParticlesEnabled(false);
                    int t = ((index + 1) != Checkpoints.Count) ? (index + 1) : 0;
                   Checkpoints[t].ParticlesEnabled(true);
                    t = ((t + 1) != Checkpoints.Count) ? (t + 1) : 0;
                    if (t != 0)
                    {
                        Checkpoints [t].ParticlesEnabled (true);
                    }


                }
            }
        }
        else if (driver == GameLogic.Instance.PlayerVehicle && driver.LastCheckpointIndex != index)
        {
            // Only the player is told, and hitting the same checkpoint twice in a row does not
            // count as wrong.
            Debug.Log("Wrooong checkpoint!");
			GameLogic.Instance.Voices.PlayEvent(eVoices.Wrong_Checkpoint, 0.1f);
            StartCoroutine(GameLogic.Instance.WrongcheckpointShow());
        }
        // Runs after every trigger hit, accepted or not.
        catchUp.Refresh();
    }

    public void OnGameStateChanged(GameState state) 
    {
        switch (state) 
        {
            case GameState.Ending:
                break;
            case GameState.Ended:
                break;
            case GameState.Running:
                break;
            case GameState.Starting:
                Reset();
                break;
            case GameState.Racing:
                break;
        }
    }

    private void SetDriversTargetToFirstCheckpoint()
    {
        for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
        {
            GameLogic.Instance.vehicles[i].Target = Checkpoints[Checkpoints.Count - 1].transform;
            GameLogic.Instance.vehicles[i].Target = Checkpoints[0].transform;
            // -1 means no checkpoint passed yet, so checkpoint 0 is the only hit the trigger
            // handler accepts next.
            GameLogic.Instance.vehicles[i].LastCheckpointIndex = -1;
        }
    }
}
