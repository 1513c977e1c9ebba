/*
 * Maps an opponent's vehicle enum value to a vehicle resource path. The table is built in Awake,
 * and GetCar returns the path, or logs an error and returns an empty string when the value has no
 * entry.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OpponentPlayer : MonoBehaviour {
    public enum sDriverAIMode
    {
        Agressive = 0,
        Careful = 1,
    }

	public enum eCars 
	{
		Beetle = 0,
		Pickup = 1,
		XRevo = 2,
		FourOhFourTruck = 3,
		SpielerBuggy = 4,
		CustomBeetle = 5,
        PeakClimber = 6
	}

    public eCars Vehicle;

	private Dictionary<eCars,string> dCars;
	/// <summary>
	/// Limits the inspector value to 0 through 6.
	/// </summary>
	[Range(0, 6)]
	public int AIDifficulty;

	void Awake ()
	{
		dCars = new Dictionary<eCars, string> ();
		dCars.Add (eCars.Beetle, "Vehicles/Beetle 1");
		dCars.Add (eCars.Pickup, "Vehicles/CustomPickup");
		dCars.Add (eCars.XRevo, "Vehicles/X-Revo");
		dCars.Add (eCars.FourOhFourTruck, "Vehicles/4x4 Truck");
		dCars.Add (eCars.SpielerBuggy, "Vehicles/Spieler Buggy");
		dCars.Add (eCars.CustomBeetle, "Vehicles/Custom Beetle");
        dCars.Add(eCars.PeakClimber, "Vehicles/PeakClimber");
	}

	public string GetCar()
	{
		// This needs Awake to have run first, because dCars is only created there.
		if (!dCars.ContainsKey (Vehicle)) 
		{
			Debug.LogError("Career: Invalid Car: " + Vehicle.ToString());
			return string.Empty;
		}

		return dCars [Vehicle];
	}
}
