using UnityEngine;

/// <summary>
/// The car's own particle effects: CarControl readies them once the car is set up; they emit while
/// this is enabled, so they stay off in the garage, where CarControl switches it off.
/// </summary>
public class CarParticleControl : MonoBehaviour
{
    private ParticleSystem[] systems = new ParticleSystem[0];

    public void Init()
    {
        systems = GetComponentsInChildren<ParticleSystem>(true);
        Emit(enabled);
    }

    private void OnEnable()
    {
        Emit(true);
    }

    private void OnDisable()
    {
        Emit(false);
    }

    private void Emit(bool on)
    {
        for (int i = 0; i < systems.Length; i++)
        {
            systems[i].enableEmission = on;
        }
    }
}
