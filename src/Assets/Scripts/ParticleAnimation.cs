/*
 * Drives a child ParticleSystem through a repeating four-phase cycle by changing its emission
 * rate. It fades in (Start), holds at full rate (Run), fades out (Stop), stays silent (Pause),
 * then fades in again. The emission rate found at Start counts as the full rate. Each phase lasts
 * a random time drawn from its own TimeRange. UpdateState resets the timer and draws that time,
 * and Update ramps or holds the rate until the timer reaches it, then moves to the next phase.
 */
using UnityEngine;

/// <summary>
/// This class represents our Start->Run->Stop->Pause style particle systems
/// </summary>

public class ParticleAnimation : MonoBehaviour 
{
    public TimeRange StartTimeRange;
    public TimeRange StopTimeRange;
    public TimeRange RunTimeRange;
    public TimeRange PauseTimeRange;

    private ParticleState m_State;
    private ParticleSystem m_ParticleSystem;
    private float m_TimeCurrent;
    /// <summary>
    /// Length in seconds of the current phase, drawn from that phase's TimeRange when the phase
    /// begins.
    /// </summary>
    private float m_TimeMax;
    /// <summary>
    /// Emission rate read from the particle system at Start; every fade and hold scales this value.
    /// </summary>
    private float m_maxEmission;

    private void UpdateState(ParticleState state)
    {
        m_State = state;
        m_TimeCurrent = 0.0f;

        switch (state)
        {
            case ParticleState.ParticleStart:
                // Setting the rate here gives the ramp its end value from the first frame, and
                // Update adjusts it over the rest of the phase.
                m_ParticleSystem.emissionRate = 0.0f;
                m_TimeMax = UnityEngine.Random.Range(StartTimeRange.min, StartTimeRange.max);
                break;
            case ParticleState.ParticleStop:
                m_ParticleSystem.emissionRate = m_maxEmission;
                m_TimeMax = UnityEngine.Random.Range(StopTimeRange.min, StopTimeRange.max);
                break;
            case ParticleState.ParticleRun:
                m_ParticleSystem.emissionRate = m_maxEmission;
                m_TimeMax = UnityEngine.Random.Range(RunTimeRange.min, RunTimeRange.max);
                break;
            case ParticleState.ParticlePause:
                m_ParticleSystem.emissionRate = 0.0f;
                m_TimeMax = UnityEngine.Random.Range(PauseTimeRange.min, PauseTimeRange.max);
                break;
        }
    }
	// Use this for initialization
	void Start () 
    {
        m_ParticleSystem = GetComponentInChildren<ParticleSystem>();
        if (m_ParticleSystem)
        {
            m_maxEmission = m_ParticleSystem.emissionRate;
            // The int overload of Random.Range excludes its upper bound, so this casts 0, 1 or 2
            // to ParticleState, starting the cycle at a random phase among those values.
            UpdateState((ParticleState)UnityEngine.Random.Range(0, 3));
        }
        else
        {
            // With no particle system in the children, the component disables itself, so Update
            // never runs.
            enabled = false;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        m_TimeCurrent += Time.deltaTime;
        if (m_TimeCurrent < m_TimeMax)
        {
            switch(m_State)
            {
                case ParticleState.ParticleStart:
                    {
                        // Example: 0.5 s into a 2 s fade-in, f is 0.25, so emission runs at a
                        // quarter of the full rate.
                        float f = m_TimeCurrent / m_TimeMax;
                        m_ParticleSystem.emissionRate = m_maxEmission * f;
                        break;
                    }
                case ParticleState.ParticleStop:
                    {
                        // This mirrors the fade-in: 0.5 s into a 2 s fade-out, f is 0.75, giving
                        // 75% of the full rate.
                        float f = 1.0f - (m_TimeCurrent / m_TimeMax);
                        m_ParticleSystem.emissionRate = m_maxEmission * f;
                        break;
                    }
                case ParticleState.ParticleRun:
                    m_ParticleSystem.emissionRate = m_maxEmission;
                    break;
                case ParticleState.ParticlePause:
                    m_ParticleSystem.emissionRate = 0.0f;
                    break;
            };
        }
        else
        {
            // The phases go in the order Start, Run, Stop, Pause, then back to Start. Each change
            // resets the timer and draws a new length.
            switch(m_State)
            {
                case ParticleState.ParticleStart:
                    UpdateState(ParticleState.ParticleRun); 
                    break;
                case ParticleState.ParticleStop:
                    UpdateState(ParticleState.ParticlePause);
                    break;
                case ParticleState.ParticleRun:
                    UpdateState(ParticleState.ParticleStop);
                    break;
                case ParticleState.ParticlePause:
                    UpdateState(ParticleState.ParticleStart);
                    break;
            };

        }
	}
}
