/*
 * Lets vehicles roam without scoring by sending each to a random checkpoint, chosen on the
 * Starting state and again whenever it comes within 5 units of its target. Checkpoints must hold
 * at least one transform before either runs.
 */
using UnityEngine;

public class GameModeFreeRide : MonoBehaviour 
{
	
	private Transform[] checkpoints; 

	public Transform[] Checkpoints
	{ 
		get{ return checkpoints; } 
		set{ checkpoints = value; } 
	}

	private void Start()
	{
	}

	private void Update()
	{

		if (GameLogic.Instance.GameState != GameState.Ended)
		{
			for(int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
			{
				// A new pick may repeat the current checkpoint; every vehicle needs a non-null
				// Target, which Reset provides.
				if (Vector3.Distance(GameLogic.Instance.vehicles[i].transform.position, GameLogic.Instance.vehicles[i].Target.position) <= 5.0f)
				{
					GameLogic.Instance.vehicles[i].Target = checkpoints[Random.Range(0, checkpoints.Length)];
				}
			}
		}
	}

    private void Reset()
    {
        for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
		{
			GameLogic.Instance.vehicles[i].Target = checkpoints[Random.Range(0, checkpoints.Length)];
		}
    }

    public void OnGameStateChanged(GameState state) 
    {
        switch (state) {
            case GameState.Ending:
            break;
            case GameState.Ended:
                break;
            case GameState.Running:
                break;
            case GameState.Starting:
                Reset();
                break;
        }
    }
}
