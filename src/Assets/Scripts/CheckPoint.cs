using System;
using UnityEngine;

public delegate void CheckPointHitHandler(CheckPoint m, Driver driver);

/// <summary>
/// A checkpoint of a race track: tells the game mode which car went through it while racing.
/// Its particles mark the next checkpoints to the player.
/// </summary>
public class CheckPoint : MonoBehaviour
{
	public ParticleSystem[] particles = new ParticleSystem[0];

	public event CheckPointHitHandler checkpointHandler;

	public void pushToGround()
	{
		transform.position = new Vector3(transform.position.x,
			GameLogic.Instance.TerrainManager.GetHeight(transform.position.x, transform.position.z),
			transform.position.z);

		for (int i = 0; i < particles.Length; i++)
		{
			Vector3 pos = particles[i].transform.position;
			particles[i].transform.position = new Vector3(pos.x,
				GameLogic.Instance.TerrainManager.GetHeight(pos.x, pos.z),
				pos.z);
		}
	}

	public void ParticlesEnabled(bool active)
	{
		for (int i = 0; i < particles.Length; i++)
		{
			particles[i].gameObject.SetActive(active);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (GameLogic.Instance.GameState != GameState.Racing)
			return;

		Driver driver = GameLogic.Instance.vehicles[Convert.ToInt32(other.name)];
		if (checkpointHandler != null)
			checkpointHandler(this, driver);
	}
}
