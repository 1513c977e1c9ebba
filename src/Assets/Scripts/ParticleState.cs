// Random.Range(0, 3) picks the first three: a system never starts paused.
public enum ParticleState
{
    ParticleStart,
    ParticleStop,
    ParticleRun,
    ParticlePause
}
