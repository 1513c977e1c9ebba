/*
 * A pickup gate that snaps itself and its particle systems to the terrain height, and raises
 * gateHandler when a vehicle enters its trigger during racing.
 */
using System;
using UnityEngine;

public delegate void GateHitHandler(Gate m, Driver driver);

public class Gate : MonoBehaviour {

	private float radius;
 
	public ParticleSystem[] particles;

	public Driver LastDriver;
	 
	public event GateHitHandler gateHandler;

	public void pushToGround() {
		transform.position = new Vector3(transform.position.x, 
			GameLogic.Instance.TerrainManager.GetHeight(transform.position.x, transform.position.z), 
			transform.position.z);
		
		for (int i = 0; i < particles.Length; i++) {
			Vector3 pos = particles[i].transform.position;
			particles[i].transform.position = new Vector3(pos.x, 
			GameLogic.Instance.TerrainManager.GetHeight(pos.x, pos.z), 
			pos.z);
		}
	}
	
	void OnTriggerEnter(Collider other) {
		if (GameLogic.Instance.GameState != GameState.Racing)
			return;

		// The collider's name must be the vehicle's index in GameLogic.Instance.vehicles. Outside
		// Jam mode, the same driver can't trigger the gate twice in a row.
		Driver newDriver = GameLogic.Instance.vehicles[Convert.ToInt32(other.name)];
		if(LastDriver != newDriver || GameLogic.Instance.GameMode == GameMode.Jam){
			if (gateHandler != null)
				gateHandler(this, newDriver);
		}
		LastDriver = newDriver;
	}
}
