using System;
using UnityEngine;

public delegate void CollectibleHitHandler(Collectible m, Driver driver);

/// <summary>
/// A pin of the collector mode: tells who picked it up while racing; nearestAI is the driver heading for it.
/// </summary>
public class Collectible : MonoBehaviour
{
	public Driver nearestAI;

	public event CollectibleHitHandler CollectibleHandler;

	void OnTriggerEnter(Collider other)
	{
		if (GameLogic.Instance.GameState != GameState.Racing)
			return;

		Driver driver = GameLogic.Instance.vehicles[Convert.ToInt32(other.name)];
		if (CollectibleHandler != null)
			CollectibleHandler(this, driver);
	}
}
