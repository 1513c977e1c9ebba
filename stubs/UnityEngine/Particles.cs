// Stand-in for Unity's particle API (the engine is not available here): a particle system keeps its
// emission settings and emits nothing.
namespace UnityEngine;

public class ParticleSystem : Component
{
    /// <summary>Whether the system emits new particles.</summary>
    public bool enableEmission { get; set; } = true;

    /// <summary>New particles a second.</summary>
    public float emissionRate { get; set; } = 10f;
}
