using UnityEngine;

/// <summary>
/// Engine and automatic gearbox: picks the gear (reverse when asked to go back from standstill,
/// up and down by the revs), turns the revs from the speed of the powered wheels, and hands the
/// throttle's drive to them. A shift takes a moment without drive (Clutching).
/// </summary>
public class Powertrain : MonoBehaviour
{
    public float MinRPM = 800f;
    public float rpm;
    // -1 reverse, 0 neutral, 1..5
    public int gear;

    public bool Clutching { get; private set; }
    // -1..1, below zero driving backward
    public float Throttle { get; set; }
    // the driver's wish: 1 forward, -1 backward, 0 none
    public float ThrottleInput { get; set; }

    private const float MaxRPM = 6500f;
    private const float FinalDrive = 11f;
    // by gear + 1: reverse, neutral, 1..5
    private static readonly float[] ratios = { 3f, 0f, 3f, 2f, 1.45f, 1.1f, 0.85f };

    private WheelPhysics[] poweredWheels = new WheelPhysics[0];
    private Rigidbody body;
    private float clutchTime;
    private bool startMode;

    void Awake()
    {
        body = GetComponent<Rigidbody>();
        rpm = MinRPM;
    }

    public void SetPoweredWheels(WheelPhysics[] wheels)
    {
        poweredWheels = wheels;
    }

    public void ShiftUp()
    {
        if (gear < ratios.Length - 2)
        {
            gear++;
            clutchTime = 0.2f;
        }
    }

    public void ShiftDown()
    {
        if (gear > -1)
        {
            gear--;
            clutchTime = 0.2f;
        }
    }

    public void StartMode(bool enable)
    {
        startMode = enable;
        if (enable)
        {
            gear = 0;
            rpm = MinRPM;
        }
    }

    void FixedUpdate()
    {
        if (poweredWheels.Length == 0 || body == null)
        {
            return;
        }

        float wheelSpeed = 0f;
        for (int i = 0; i < poweredWheels.Length; i++)
        {
            wheelSpeed += poweredWheels[i].angularVelocity / poweredWheels.Length;
        }
        float speed = wheelSpeed * poweredWheels[0].radius;

        if (ThrottleInput < 0f && speed < 1f && gear != -1)
        {
            gear = -1;
            clutchTime = 0.2f;
        }
        else if (ThrottleInput > 0f && gear <= 0)
        {
            gear = 1;
            clutchTime = 0.2f;
        }
        else if (gear > 0 && !Clutching)
        {
            if (rpm > 5500f)
            {
                ShiftUp();
            }
            else if (rpm < 2500f && gear > 1)
            {
                ShiftDown();
            }
        }

        clutchTime -= Time.fixedDeltaTime;
        Clutching = clutchTime > 0f;

        // rolling against the gear's way does not turn the engine
        float wheelRpm = Mathf.Max(0f, wheelSpeed * Mathf.Sign(gear)) * ratios[gear + 1] * FinalDrive * 60f / (2f * Mathf.PI);
        float free = (gear == 0 || Clutching) ? Mathf.Abs(Throttle) * 3000f : 0f;
        rpm = Mathf.Clamp(Mathf.Lerp(rpm, Mathf.Max(wheelRpm, MinRPM + free), 0.3f), MinRPM, MaxRPM);

        float force = 0f;
        if (!startMode && !Clutching && gear != 0 && wheelRpm < MaxRPM && !(gear < 0 && speed < -8f))
        {
            // Throttle is below zero in reverse
            force = Throttle * body.mass * 12f / poweredWheels.Length;
        }
        for (int i = 0; i < poweredWheels.Length; i++)
        {
            poweredWheels[i].driveTorque = force * poweredWheels[i].radius;
        }
    }
}
