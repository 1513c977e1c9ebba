using UnityEngine;

/// <summary>
/// One wheel as a ray down from its mount: a spring and damper hold the car up (at rest half way
/// down its travel), and the tyre pushes the car along (drive and brakes) and across (grip),
/// together no more than the grip of the load on it. On a map with water, water is how deep the
/// wheel stands below the water level.
/// </summary>
public class WheelPhysics : MonoBehaviour
{
    public bool DriveWheel;
    public bool SteerWheel;
    public float radius = 0.4f;
    public float suspensionTravel = 0.3f;
    // share of the critical damping
    public float damping = 0.5f;
    public float grip = 1f;

    [HideInInspector] public Rigidbody body;
    [HideInInspector] public bool Right;
    [HideInInspector] public WheelPhysics Pair;
    [HideInInspector] public bool SleepPhysics;

    // inputs: from CarControl and the Powertrain
    [HideInInspector] public float steeringAngle;
    [HideInInspector] public float brake;
    [HideInInspector] public float handbrake;
    [HideInInspector] public float driveTorque;
    [HideInInspector] public float suspensionForceInput;
    [HideInInspector] public float torqueRateForCentering = 1f;

    // state: 0 hanging free, 1 fully pressed
    [HideInInspector] public float compression;
    [HideInInspector] public float deltacompression;
    [HideInInspector] public bool onGround;
    [HideInInspector] public RaycastHit HitPoint;
    [HideInInspector] public float angularVelocity;
    [HideInInspector] public float longslip;
    [HideInInspector] public float lateralslip;
    [HideInInspector] public float slip;
    [HideInInspector] public float slipVelo;
    [HideInInspector] public float slipRatio;
    [HideInInspector] public float water;

    private bool startMode;
    private bool checkWater;

    void Awake()
    {
        body = GetComponentInParent<Rigidbody>();
    }

    void Start()
    {
        CarControl car = GetComponentInParent<CarControl>();
        checkWater = GameLogic.Instance != null && car != null && car.checkWater && TerrainManager.Instance.CheckWater();
    }

    public void StartMode(bool enable)
    {
        startMode = enable;
        if (enable)
        {
            angularVelocity = 0f;
        }
    }

    void FixedUpdate()
    {
        if (body == null || SleepPhysics)
        {
            return;
        }

        float dt = Time.fixedDeltaTime;
        Vector3 up = transform.up;
        int mask = ~((1 << LayerMask.NameToLayer("Car")) | (1 << LayerMask.NameToLayer("Wheel")) | Physics.IgnoreRaycastLayer);
        RaycastHit hit;
        onGround = Physics.Raycast(transform.position, -up, out hit, suspensionTravel + radius, mask);

        float newCompression = onGround ? Mathf.Clamp01(1f - (hit.distance - radius) / suspensionTravel) : 0f;
        deltacompression = newCompression - compression;
        compression = newCompression;

        float braking = Mathf.Clamp01(startMode ? 1f : brake + (SteerWheel ? 0f : handbrake));
        if (!onGround)
        {
            angularVelocity = braking > 0f ? 0f : angularVelocity * 0.99f;
            longslip = lateralslip = slip = slipVelo = slipRatio = 0f;
            return;
        }
        HitPoint = hit;

        // suspension
        float massShare = body.mass * 0.25f;
        float stiffness = massShare * -Physics.gravity.y / (0.5f * suspensionTravel);
        float damper = damping * 2f * Mathf.Sqrt(stiffness * massShare);
        float load = Mathf.Max(0f, stiffness * compression * suspensionTravel + damper * deltacompression * suspensionTravel / dt + suspensionForceInput);
        body.AddForceAtPosition(up * load, hit.point);

        // tyre
        Vector3 forward = Quaternion.AngleAxis(steeringAngle, up) * transform.forward;
        Vector3 right = Vector3.Cross(up, forward);
        Vector3 velocity = body.GetPointVelocity(hit.point);
        float vLong = Vector3.Dot(velocity, forward);
        float vLat = Vector3.Dot(velocity, right);

        float longForce = driveTorque / radius;
        if (braking > 0f)
        {
            longForce -= Mathf.Sign(vLong) * Mathf.Min(Mathf.Abs(vLong) * massShare / dt, braking * massShare * 15f);
        }
        float latForce = -vLat * massShare / dt * 0.5f;

        float maxForce = grip * load;
        float demand = Mathf.Sqrt(longForce * longForce + latForce * latForce);
        longslip = maxForce > 0f ? Mathf.Clamp01((Mathf.Abs(longForce) - maxForce) / maxForce) : 1f;
        slipRatio = longslip * Mathf.Sign(longForce);
        if (demand > maxForce && demand > 0f)
        {
            longForce *= maxForce / demand;
            latForce *= maxForce / demand;
        }
        body.AddForceAtPosition(forward * longForce + right * latForce, transform.position);

        float speed = velocity.magnitude;
        lateralslip = Mathf.Abs(vLat) / Mathf.Max(speed, 1f);
        slip = Mathf.Max(longslip, lateralslip);
        slipVelo = Mathf.Abs(vLat);
        angularVelocity = vLong / radius;
        water = checkWater ? Mathf.Max(0f, GameLogic.Instance.WaterLevel - hit.point.y) : 0f;
    }
}
