using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rubber band: an AI driver behind the player drives above its base level, one ahead below it,
/// by the share of the race between them times the catch-up factor.
/// </summary>
public class CatchUp : MonoBehaviour
{
    public int TargetScore;
    public float trackLength;

    private List<DriverAI> drivers = new List<DriverAI>();

    public void GatherAIs()
    {
        drivers.Clear();
        for (int i = 0; i < GameLogic.Instance.vehicles.Count; i++)
        {
            if (GameLogic.Instance.vehicles[i].getType() == DriverType.Computer)
            {
                drivers.Add((DriverAI)GameLogic.Instance.vehicles[i]);
            }
        }
        Refresh();
    }

    public void Refresh()
    {
        Driver player = GameLogic.Instance.PlayerVehicle;
        if (player == null)
        {
            return;
        }
        float factor = GameLogic.Instance.GetCatchupFactor();
        for (int i = 0; i < drivers.Count; i++)
        {
            float behind = Progress(player) - Progress(drivers[i]);
            drivers[i].SetLevel(Mathf.Clamp(drivers[i].baseLevel + behind * factor, 0f, 6f));
        }
    }

    // Share of the race done: laps driven on a track, else the score against the target.
    private float Progress(Driver driver)
    {
        if (trackLength > 0f)
        {
            return driver.DistanceTraveled / Mathf.Max(1, GameSettings.Instance.laps);
        }
        return (float)driver.Score / Mathf.Max(1, TargetScore);
    }
}
