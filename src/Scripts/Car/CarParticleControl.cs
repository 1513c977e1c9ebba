using UnityEngine;

/// <summary>
/// The car's own particle effects; CarControl starts them once the car is set up, and switches
/// them off in the garage.
/// </summary>
public class CarParticleControl : MonoBehaviour
{
    public void Init()
    {
    }
}
