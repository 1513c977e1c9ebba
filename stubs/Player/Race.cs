// Stand-in for the game's map scenes (engine scenes are not written as files here): the host builds,
// in code, the race level under each map id.
using UnityEngine;

public static partial class Scenes
{
    static void RegisterRace() { }

    static void VehicleExtras(GameObject car, CarControl control) { }
}
