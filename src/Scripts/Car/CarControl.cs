/*
 * Simulates and presents a four-wheeled car made of a Rigidbody, a Powertrain and one WheelPhysics
 * per wheel. Input such as ActualThrottle, SteerRatioGoal and Handbrake is turned into throttle,
 * brake and steering values in Update. FixedUpdate pushes those values into the powertrain and
 * wheels and adds drag, airborne angular damping, rest detection and arcade yaw and slide
 * corrections. Update also poses the axle, driveshaft, arm and tire meshes and drives the exhaust
 * and wheel particles and the FMOD engine, ground, crash and impact sounds. Start builds allWheels
 * and treats entries 0 and 1 as the front axle and 2 and 3 as the rear, each listed left then
 * right. Collision callbacks raise the public events and leave flags and a force that the next
 * UpdateSounds reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Powertrain))]
[AddComponentMenu("Scripts/Car/CarControl")]
public class CarControl : MonoBehaviour
{
    /// <summary>
    /// Signature shared by the three collision events; subscribers receive Unity's Collision object
    /// exactly as the physics callback got it.
    /// </summary>
    public delegate void CollisionEvent(Collision c);

    /// <summary>
    /// Raised at the start of OnCollisionEnter, before the crash strength is computed; the Stay and
    /// Exit events below are raised the same way from their own callbacks.
    /// </summary>
    public event CollisionEvent CollisionEnter;
    public event CollisionEvent CollisionStay;
    public event CollisionEvent CollisionExit;

    /// <summary>
    /// Master volume applied to every FMOD instance each frame. Update fades it toward zero while
    /// the game is paused or ended and back toward the profile's SFX volume otherwise, at half a
    /// unit per second.
    /// </summary>
    float volume = 1f;

    /// <summary>
    /// Prefab instantiated once per entry of ExhaustPivots in Start; its root must carry a
    /// ParticleSystem, because the emitter is fetched with GetComponent on the instance itself.
    /// </summary>
    public UnityEngine.Object Exhaust;
    public Transform[] ExhaustPivots;
    /// <summary>
    /// Stays null when either ExhaustPivots or Exhaust is unset, and UpdateExhaust returns early in
    /// that case.
    /// </summary>
    private ParticleSystem[] exhaustEmitters;

    #region FMOD_SOUND
    /// <summary>
    /// FMOD event path for the engine sound. When left empty, no motor instance is created and
    /// every motor parameter handle stays null.
    /// </summary>
    public string FMOD_event = string.Empty;
    public float FMOD_minRPM = 0f;
    /// <summary>
    /// Only used to derive FMOD_mul in InitSounds.
    /// </summary>
    public float FMOD_maxRPM = 8000f;
    /// <summary>
    /// When set, InitSounds binds the Airbrake parameter and UpdateSounds sends it the brake value
    /// whenever Brake exceeds 0.5.
    /// </summary>
    public bool FMOD_AirBrake = false;
    /// <summary>
    /// Overwritten in InitSounds with FMOD_maxRPM / 8000, which scales powertrain rpm before it
    /// reaches the RPM parameter. With the default 8000 the factor is 1; with 6000 it is 0.75, so
    /// 4000 engine rpm is sent as 3000.
    /// </summary>
    public float FMOD_mul = 1f;
    /// <summary>
    /// Written to the CarType parameter of the crash instance right before it is played.
    /// </summary>
    public float FMOD_crashType = 0.5f;
    /// <summary>
    /// Values sent to the Impact parameter for the light, middle and hard bands that UpdateSounds
    /// chooses from MaxDeltaSpring.
    /// </summary>
    public float FMOD_impactLight = 0.25f;
    public float FMOD_impactMiddle = 1.25f;
    public float FMOD_impactHard = 2.25f;
    /// <summary>
    /// InitSounds copies the three private limits below into these public fields, so at runtime the
    /// impact bands begin at 0.09, 0.15 and 0.2.
    /// </summary>
    public float ImpactLightLimit = 0.05f;
    public float ImpactMiddleLimit = 0.25f;
    public float ImpactHardLimit = 0.55f;
    private float impactLightLimit = 0.09f;
    private float impactMiddleLimit = 0.15f;
    private float impactHardLimit = 0.2f;
    public bool FMOD_Exhaust = true; // wylacza i wlacza dzwiek wydechu razem z particlami
    /// <summary>
    /// Engine event and its parameter handles; DestroySounds nulls all of them together. The
    /// Airbrake handle stays null unless FMOD_AirBrake is set.
    /// </summary>
    private FMOD.Studio.EventInstance MotorSound = null;
    private FMOD.Studio.ParameterInstance motorRPM = null;
    private FMOD.Studio.ParameterInstance motorThrottle = null;
    private FMOD.Studio.ParameterInstance motorGearShift = null;
    private FMOD.Studio.ParameterInstance motorExhaust = null;
    private FMOD.Studio.ParameterInstance motorAirbrake = null;

    /// <summary>
    /// Rolling-noise event and its parameters. It is only created for the car that GameLogic
    /// reports as the player vehicle.
    /// </summary>
    private FMOD.Studio.EventInstance GroundSound = null;
    private FMOD.Studio.ParameterInstance groundSpeed = null;
    private FMOD.Studio.ParameterInstance groundSlide = null;
    private FMOD.Studio.ParameterInstance groundWater = null;
    private FMOD.Studio.ParameterInstance groundType = null;

    /// <summary>
    /// The crash instances form a ring of three, so a new crash can start while earlier ones are
    /// still audible. currentCrashSound advances modulo this count after each use.
    /// </summary>
    private static int crashSoundCount = 3;
    private FMOD.Studio.EventInstance[] CrashSound = new FMOD.Studio.EventInstance[crashSoundCount];
    private FMOD.Studio.ParameterInstance[] crashCrashes = new FMOD.Studio.ParameterInstance[crashSoundCount];
    private FMOD.Studio.ParameterInstance[] crashCarType = new FMOD.Studio.ParameterInstance[crashSoundCount];
    private int currentCrashSound = 0;

    /// <summary>
    /// A single impact instance; UpdateSounds only retriggers it once it has stopped playing.
    /// </summary>
    private static int impactSoundCount = 1;
    private FMOD.Studio.EventInstance[] ImpactSound = new FMOD.Studio.EventInstance[impactSoundCount];
    private FMOD.Studio.ParameterInstance[] impact = new FMOD.Studio.ParameterInstance[impactSoundCount];
    private int currentImpactSound = 0;
    private Vector3 impactv;
    private float impact_y;
    /// <summary>
    /// Set by OnCollisionEnter and consumed by the next UpdateSounds, which plays one crash with
    /// this force and then clears both. Several hits within one frame keep only the last force.
    /// </summary>
    private bool collide = false;
    private float force = 0f;
    #endregion

    /// <summary>
    /// Smoothed values actually sent to FMOD. Each frame they move toward their target at a rate
    /// proportional to the remaining gap.
    /// </summary>
    float rpm_sound_now = 0f;
    float water_sound_now = 0f;
    float ground_sound_now = 0f;
    public float MAX_SPEED = 21.66f;
    /// <summary>
    /// Recomputed from the current gap each time it is used, so its starting value has no effect.
    /// </summary>
    float sound_fade_speed = 8000f;
    [HideInInspector]
    public bool checkWater = true;
    /// <summary>
    /// Multiplies the rigidbody's inertia tensor once in Start. For example, 2 doubles the tensor,
    /// so the same torque turns the body half as fast.
    /// </summary>
    public float inertiaFactor = 1f;

    #region RESCUE_VARIABLES
    [HideInInspector]
    public bool NetCar;

    /// <summary>
    /// Set by reset(); the next FixedUpdate calls StopRigidbody once and then clears it.
    /// </summary>
    bool stop_rigidbody;
    /// <summary>
    /// Seconds that reverse input has been held while not in a forward gear. Reverse throttle is
    /// only applied once this reaches 0.1.
    /// </summary>
    float backward;
    public bool rescue_me;
    [HideInInspector]
    public bool force_stop;

    /// <summary>
    /// Brake amount that UpdateSteering produces when the front tires slide in a hard turn at
    /// speed. DriveControl also reads it to cut throttle.
    /// </summary>
    float brake_on_steer;
    #endregion RESCUE_VARIABLES

    /// <summary>
    /// Seconds the car has been almost still with no throttle direction; once past 5,
    /// updateFakeStop puts the body and wheels to sleep.
    /// </summary>
    float fakeStopTime;
    /// <summary>
    /// Makes SleepPhysics and WakeUpPhysics act only on a real state change, and makes the airborne
    /// and arcade helpers return early while asleep.
    /// </summary>
    bool sleeping;
    float collHelperTime;
    Vector3 collHelperPos = Vector3.zero;
    /// <summary>
    /// Menu display flag, set only through MenuMode. Start reads it to make the body kinematic and
    /// to skip particle creation, so those effects happen only when MenuMode runs before Start.
    /// </summary>
    private bool previewMode;

    #region GRAPHICS
    // graphics
    public Transform frontAxleGrapics;
    /// <summary>
    /// Axle meshes, with the front one declared just above. They are repositioned every frame
    /// between their two wheels' suspension heights, and either may be null to skip that step.
    /// </summary>
    public Transform rearAxleGrapics;
    /// <summary>
    /// Driveshaft mesh and its fixed end. The mesh is placed halfway between the fixed end and the
    /// moving axle and turned to span them; kardanFixed must be set whenever kardanGrapics is.
    /// </summary>
    public Transform kardanGrapics;
    public Transform kardanFixed;
    public Transform kardanGrapicsFront;
    public Transform kardanFixedFront;
    /// <summary>
    /// Suspension arm objects carrying an AnimationControl. The left arm alone decides whether a
    /// pair is built, so the matching right arm must be assigned with it.
    /// </summary>
    public Transform armFLGraphics;
    public Transform armFRGraphics;
    public Transform armRLGraphics;
    public Transform armRRGraphics;

    // grafika siatki
    public Transform[] Wheels;

    /// <summary>
    /// Its local position becomes the rigidbody's centre of mass in Start. That matches the body's
    /// own space only when this transform is a direct child of the car.
    /// </summary>
    public Transform centerOfMass;

    // wheel/axle configuration

    Axle frontAxle;
    /// <summary>
    /// Built in Start from allWheels 0 and 1 (front) and 2 and 3 (rear), each pair passed as left
    /// then right.
    /// </summary>
    Axle rearAxle;

    Arm armFL;
    Arm armFR;
    Arm armRL;
    Arm armRR;

    #endregion GRAPHICS

    #region TUNING

    /// <summary>
    /// Point where ApplyFlyControl pushes upward while FlyControl is on.
    /// </summary>
    public Transform Top;

    AnimationCurve bucka;

    #endregion TUNING

    /// <summary>
    /// Degrees commanded to the wheel on the inside of the turn, recomputed in every UpdateSteering
    /// from the steer ratio and the front slip.
    /// </summary>
    private float actualSteerAngle;

    Bucka[] buckas;

    #region ARCADE
    // dla drzwi i swiatel
    public Collider[] chassisColliders;
    // dla otwierania szlabanow
    public Collider lokharito;
    private SoundControl soundControl;

    // dla ustawiania parkingu na planszy
    public Collider gamelogicCollider;
    public GameObject flagSlot;
    #endregion

    float defaultWheelFriction;
    float defaultWheelBounciness;

    /// <summary>
    /// Current steering position in -1..1, which FixedUpdate moves toward steerRatioGoal.
    /// </summary>
    float actualSteerRatio = 0f;
    float steerRatioGoal = 0f;

    /// <summary>
    /// Engine rpm at the previous UpdateExhaust call, used to measure how fast the revs are rising.
    /// </summary>
    float lastrpm;
    /// <summary>
    /// Low-pass filtered half of the mean front lateral slip. It shrinks the steering angle and can
    /// trigger brake-on-steer.
    /// </summary>
    float steer_slip;
    /// <summary>
    /// Steer ratio from the last physics step. Brake-on-steer only starts while the absolute ratio
    /// is not shrinking.
    /// </summary>
    float prev_steer_ratio;
    [HideInInspector]
    public float SteerSpeed = 2.2f;
    /// <summary>
    /// Per-axis quadratic drag coefficients in car space (sideways, vertical, forward), used by
    /// UpdateDrag.
    /// </summary>
    public Vector3 dragMultiplier = new Vector3(2, 5, 1);
    public float TankMultiplier = 1f;
    /// <summary>
    /// Ratio units per second when steering further toward a goal on the same side.
    /// SteerCenteringSpeed applies instead when the goal is zero or lies on the other side.
    /// </summary>
    public float SteeringSpeed = 2.5f;
    public float SteerCenteringSpeed = 5f;

    /// <summary>
    /// Final switch in DriveControl: true gives full brake and false gives none. A zero throttle
    /// input leaves it unchanged, so coasting or holding depends on the previous input.
    /// </summary>
    bool car_stopped = true;

    /// <summary>
    /// The rigidbody's angular drag captured in Awake, restored whenever any wheel touches the
    /// ground.
    /// </summary>
    float defaultAngularDrag;

    /// <summary>
    /// Extra angular drag applied once at takeoff by AntiRollbarOnFly; it then decays at this same
    /// rate per second.
    /// </summary>
    float angularDragOnFly = 2f;

    /// <summary>
    /// Cleared at the start of every updateArcadeHelper and set while the slide-correction torque
    /// is being applied.
    /// </summary>
    bool arcadeHelpOn = false;
    /// <summary>
    /// Ramp between 0 and 1 that sets the strength of the slide correction. It grows while the
    /// slide exceeds the limit and decays otherwise.
    /// </summary>
    float helpTime;
    /// <summary>
    /// Latest slip angle after the steering contribution, as computed in updateArcadeHelper.
    /// </summary>
    float actualSlipAngle;
    /// <summary>
    /// True while the full-lock sideways damping in updateArcadeHelper is active.
    /// steerbrakeHelpTime ramps its strength between 0 and 1 over one second.
    /// </summary>
    bool steerbrake = false;
    float steerbrakeHelpTime;
    float fakeBrakeTime;
    /// <summary>
    /// Scales both the brake and the extra grip applied when brake-on-steer triggers; 0 turns both
    /// off.
    /// </summary>
    [Range(0, 2)]
    public float brakeOnSteer = 1f;

    public bool stunt = false;

    /// <summary>
    /// Makes sure the extra airborne angular drag is applied only once per jump.
    /// </summary>
    bool flyHelperStarted = false;
    /// <summary>
    /// Seconds since every wheel left the ground; it resets on landing.
    /// </summary>
    float flyTime;

    public bool DebugText;
    #region WHEEL CARTUNING

    /// <summary>
    /// Filled once by initTuning. ctZero is the midpoint between a front and a rear wheel in car
    /// space, ctCM is the centre-of-mass offset from that point, and the grip and damping fields
    /// hold values read from the wheels.
    /// </summary>
    Vector3 ctCM = Vector3.zero;
    Vector3 ctZero = Vector3.zero;
    /// <summary>
    /// Toggled when the P key is released in Update.
    /// </summary>
    bool carTuning;
    float ctFrontGrip;
    float ctRearGrip;
    float ctDampf;
    float ctDampr;
    float ctRearSpring;

    float ctTorqueMultiplier = 1f;
    float ctRPMMultiplier = 1f;

    float ctFrontSpring = -1f;
    #endregion
    float directionAngle;
    float impactForce;
    float collLastTime;
    float collDebugTime;
    /// <summary>
    /// True after a hit or while touching anything other than terrain. It is cleared on collision
    /// exit or on terrain contact.
    /// </summary>
    [HideInInspector]
    public bool collide_sensor;

    float lastCollisionHelp = 0f;

    #region WHEEL

    /// <summary>
    /// Links one wheel's graphics to its WheelPhysics and owns the ground and water particle
    /// systems spawned for it.
    /// </summary>
    public class Wheel
    {
        /// <summary>
        /// Entry from Wheels. UpdateWheelGraphics turns it for steering, and the child found as
        /// TireGraphic is spun.
        /// </summary>
        public Transform WheelGraphic;
        public Transform TireGraphic;
        public WheelPhysics Collider;

        public float SpringFactor; //dystans wysokości od pozycji neutralnej

        /// <summary>
        /// Dust emitters used while the wheel is dry, and splash emitters used while Collider.water
        /// is non-zero; only one set emits at a time.
        /// </summary>
        public List<sParticleSystem> particleSystems = new List<sParticleSystem>();
        public List<sParticleSystem> waterSystems = new List<sParticleSystem>();
        #region CONST
        /// <summary>
        /// Shader property ids, cached in the constructor so that per-frame material updates avoid
        /// string lookups.
        /// </summary>
        int idLightShadowTex;
        int idLightShadowTexUV;
        #endregion

        #region PARTICLE
        float angvel_smooth = 0f;
        float angvel_goal = 0f;
        private float angvel_smooth_speed = 1f;
        /// <summary>
        /// Smoothed longitudinal slip. It moves toward Collider.longslip by the gap times
        /// longslip_smooth_speed per second and snaps to the target when the gap is smaller than
        /// one step.
        /// </summary>
        float longslip_smooth = 0f;
        float longslip_goal = 0f;
        private float longslip_smooth_speed = 1f;
        #endregion
        public Wheel()
        {
            idLightShadowTex = Shader.PropertyToID("_LightShadowTex");
            idLightShadowTexUV = Shader.PropertyToID("_LightShadowTexUV");
        }
        /// <summary>
        /// Sets the terrain lightmap on the shared material before the sParticleSystem copy is
        /// built. That constructor reads renderer.material, which makes a per-renderer instance, so
        /// the copy inherits the texture and later UV writes stay per wheel.
        /// </summary>
        public void AddParticleSystem(ParticleSystem sys)
        {
            sys.renderer.sharedMaterial.SetTexture(idLightShadowTex, TerrainManager.Instance.LightmapTexture);
            particleSystems.Add(new sParticleSystem(sys));
        }
        public void AddWaterParticleSystem(ParticleSystem sys)
        {
            sys.renderer.sharedMaterial.SetTexture(idLightShadowTex, TerrainManager.Instance.LightmapTexture);
            waterSystems.Add(new sParticleSystem(sys));
        }

        /// <summary>
        /// Chooses the dust or splash set from the flag, silences the other set, and sets each
        /// active emitter's rate, orientation and position from the wheel's slip and contact-point
        /// velocity. In preview mode both sets are switched off and nothing else runs.
        /// </summary>
        public void UpdateParticleRates(bool ground,bool previewMode)
        {
            var sys = ground ? particleSystems : waterSystems;
            var altsys = ground ? waterSystems : particleSystems;
            if(previewMode)
            {
                for (int i = 0; i < sys.Count; i++)
                {
                    sys[i].system.enableEmission = false;
                }
                for (int i = 0; i < altsys.Count; i++)
                {
                    altsys[i].system.enableEmission = false;
                }
                return;
            }
            // The inactive set is muted every frame, so switching between dry ground and water
            // takes effect immediately.
            for (int i = 0; i < altsys.Count; i++)
            {
                altsys[i].system.enableEmission = false;
            }

            // Example: with the speed at 1 and deltaTime at 0.02, a gap of 0.5 moves the value by
            // 0.01 per frame, and the value snaps to the goal once the gap falls under 0.02.
            longslip_goal = Collider.longslip;

            float longslip_d = longslip_goal - longslip_smooth;
            if (Mathf.Abs(longslip_d) < longslip_smooth_speed * Time.deltaTime)
            {
                longslip_smooth = longslip_goal;
            }
            else
            {
                longslip_smooth += longslip_d * longslip_smooth_speed * Time.deltaTime;
            }

            var body = Collider.body.transform;
            var up = Collider.transform.up;
            var dfwd = Collider.transform.forward;
            var maxDir = -1;


            var lightMapTex = TerrainManager.Instance.LightmapTexture;

            // Lightmap coordinate under the tire contact. It is written into each emitter's own
            // material only when a lightmap texture exists.
            var uv = TerrainManager.Instance.GetLightMapuv(Collider.HitPoint.point.x, Collider.HitPoint.point.z);
            for (int i = 0; i < sys.Count; i++)
            {
                sys[i].system.enableEmission = true;
                // Emission stays enabled but the rate drops to zero while the wheel is airborne,
                // so particles already emitted can finish.
                if (!Collider.onGround)
                {
                    sys[i].system.emissionRate = 0f;
                    continue;
                }
                // Rate falls as longitudinal slip rises. For example, a base rate of 40 at a
                // smoothed slip of 0.25 gives 30, and a slip of 1 gives 0.
                sys[i].system.emissionRate = sys[i].base_rate * (1f - longslip_smooth);
                Vector3 velo = Collider.body.GetPointVelocity(Collider.transform.position);
                if (lightMapTex)
                {
                    sys[i].material.SetVector(idLightShadowTexUV, uv);
                }
                float sqrv = velo.sqrMagnitude;
                // Below 1 m/s at the wheel (squared speed under 1) no particles are emitted and no
                // orientation is computed.
                if(sqrv < 1f)
                {
                    sys[i].system.emissionRate = 0f;
                    continue;
                }
                // The velocity is negated so that the emitter aims opposite to the direction of
                // travel.
                velo = -velo;
                float v = Mathf.Sqrt(sqrv);
                // Sign of the reversed velocity along the body's forward axis. It flips the pitch
                // tilt between forward and backward travel.
                float dot = Mathf.Sign(Vector3.Dot(velo, body.forward));

                // Signed world yaw of the reversed velocity, measured from world +Z, with its sign
                // taken from the world X component.
                float screechAngle = Vector3.Angle(velo, Vector3.forward) * Mathf.Sign(Vector3.Dot(velo, Vector3.right));
                // Grows linearly to 1 at 30 m/s and adds up to 35 degrees of tilt on top of the
                // body pitch plus 10. For example, 15 m/s gives 0.5, which is 17.5 + 10 = 27.5
                // extra degrees.
                float angFactor = Mathf.Min(1f, velo.magnitude / 30f);
                sys[i].system.transform.rotation = Quaternion.Euler((body.rotation.eulerAngles.x + angFactor * 35f + 10f) * dot, screechAngle, 0f);
                // Places the emitter one radius along its new forward direction and one radius
                // below the wheel centre.
                sys[i].system.transform.position = WheelGraphic.transform.position +
                    sys[i].system.transform.forward * Collider.radius - up * Collider.radius;
            }
        }
    };

    /// <summary>
    /// Null until Start runs; it follows the order of Wheels, with front left and right at 0 and 1
    /// and rear left and right at 2 and 3.
    /// </summary>
    public Wheel[] allWheels { get; private set; }

    #endregion //WHEEL

    bool collide_speed_limit;
    float collide_speed_time;

    #region PROPERTY
    public Powertrain powertrain { get; set; }
    /// <summary>
    /// Set at the end of Start; GetPivotHeight returns 0 until then.
    /// </summary>
    public bool Started { get; private set; }
    /// <summary>
    /// Awake moves every child collider still on the Default layer (0) to this layer.
    /// </summary>
    public int CarLayer { get; private set; }
    public int WheelLayer { get; private set; }

    // mozna zmieniac w runtimie silnika
    // throttle zmienia si ze stopa lub pedal
    public float ActualThrottle { get;  set; }
    /// <summary>
    /// Written by DriveControl or StoppingCar from ActualThrottle and copied into the powertrain
    /// each FixedUpdate; -1 requests reverse drive.
    /// </summary>
    public float Throttle { get;  set; }
    /// <summary>
    /// +1 while accelerating, -1 while braking or reversing, and 0 with no input. updateFakeStop
    /// and AntiRollbarOnFly treat 0 as no input.
    /// </summary>
    public float ThrottleSign { get;  set; }
    /// <summary>
    /// Value between 0 and 1 copied to every wheel in FixedUpdate. DriveControl always ends by
    /// setting it to 1 or 0, and UpdateSteering can raise it afterwards with brake_on_steer.
    /// </summary>
    public float Brake { get;  set; }
    public float Handbrake { get;  set; }
    public float Steer { get;  set; }


    // fizyka w runtimie

    public bool FlyControl { get;  set; }


    #endregion

    /// <summary>
    /// The getter returns the degrees from the last UpdateSteering. The setter turns degrees into a
    /// ratio without clamping, for example 30 becomes 0.5 at the default 60, and actualSteerAngle
    /// itself only changes at the next physics step.
    /// </summary>
    public float ActualSteerAngle
    {
        get { return actualSteerAngle; }
        set
        {
            actualSteerRatio = value / (MaximumSteerAngle * maxSteerMul);
        }
    }

    public float MaximumSteerAngle = 60f;
    float maxSteerMul = 1f;
    /// <summary>
    /// Steering target from input, clamped to -1..1; FixedUpdate eases actualSteerRatio toward it.
    /// </summary>
    public float SteerRatioGoal
    {
        get { return steerRatioGoal; }
        set
        {
            steerRatioGoal = Mathf.Clamp(value, -1f, 1f);
        }
    }
    public float ActualSteerRatio
    {
        get { return actualSteerRatio; }
        set
        {
            actualSteerRatio = Mathf.Clamp(value, -1f, 1f);
        }
    }

    /// <summary>
    /// Gear changes are forwarded to the powertrain without any checks here.
    /// </summary>
    public void ShiftUp()
    {
        powertrain.ShiftUp();
    }

    public void ShiftDown()
    {
        powertrain.ShiftDown();
    }

    /// <summary>
    /// Caches the layers and the powertrain and records the default angular drag. MenuMode relies
    /// on the powertrain reference set here.
    /// </summary>
    void Awake()
    {
        CarLayer = LayerMask.NameToLayer("Car");
        WheelLayer = LayerMask.NameToLayer("Wheel");
        Collider[] allCollidersInCar = transform.GetComponentsInChildren<Collider>();
        for (int i = 0; i < allCollidersInCar.Length; i++)
        {
            // Only colliders left on the Default layer are moved, so colliders given a layer on
            // purpose keep it.
            if (allCollidersInCar[i].gameObject.layer == 0)
            {
                allCollidersInCar[i].gameObject.layer = CarLayer;
            }
        }

        powertrain = GetComponent<Powertrain>();

        if (previewMode)
        {
            powertrain.enabled = false;
            WheelPhysics[] wheelPhysics = transform.GetComponentsInChildren<WheelPhysics>();
            foreach(var wp in wheelPhysics)
            {
                wp.enabled = false;
                // Parks each wheel at half compression and marks it grounded. With wheel physics
                // disabled, arm animation and ground checks then read a resting stance.
                wp.compression = 0.5f;
                wp.deltacompression = 0f;
                wp.onGround = true;
            }
            var parts = transform.GetComponent<CarParticleControl>();
            if(parts != null)
            {
                parts.enabled = false;
            }
            var engsound = transform.GetComponentInChildren<EngineSound>();
            if(engsound != null)
            {
                engsound.enabled = false;
            }
            var sound = transform.GetComponentInChildren<SoundControl>();
            if(sound != null)
            {
                sound.enabled = false;
            }
        }
        defaultAngularDrag = rigidbody.angularDrag;
    }

    /// <summary>
    /// Switches between menu display and driving. Entering freezes the powertrain, the wheels, and
    /// the particle and sound components. Leaving only re-enables those same components and leaves
    /// the rigidbody's kinematic state unchanged.
    /// </summary>
    public void MenuMode(bool menuMode)
    {
        previewMode = menuMode;
        if (previewMode)
        {
            powertrain.enabled = false;
            WheelPhysics[] wheelPhysics = transform.GetComponentsInChildren<WheelPhysics>();
            foreach (var wp in wheelPhysics)
            {
                wp.enabled = false;
                wp.compression = 0.5f;
                wp.deltacompression = 0f;
                wp.onGround = true;
            }
            var parts = transform.GetComponent<CarParticleControl>();
            if (parts != null)
            {
                parts.enabled = false;
            }
            var engsound = transform.GetComponentInChildren<EngineSound>();
            if (engsound != null)
            {
                engsound.enabled = false;
            }
            var sound = transform.GetComponentInChildren<SoundControl>();
            if (sound != null)
            {
                sound.enabled = false;
            }
        }
        else
        {
            powertrain.enabled = true;
            WheelPhysics[] wheelPhysics = transform.GetComponentsInChildren<WheelPhysics>();
            foreach (var wp in wheelPhysics)
            {
                wp.enabled = true;
            }
            var parts = transform.GetComponent<CarParticleControl>();
            if (parts != null)
            {
                parts.enabled = true;
            }
            var engsound = transform.GetComponentInChildren<EngineSound>();
            if (engsound != null)
            {
                engsound.enabled = true;
            }
            var sound = transform.GetComponentInChildren<SoundControl>();
            if (sound != null)
            {
                sound.enabled = true;
            }
        }
    }

    /// <summary>
    /// Spawns GameLogic's ground and water particle prefabs under the given parent and registers
    /// every ParticleSystem inside them with the wheel. Either prefab may be missing, and the
    /// matching set then stays empty.
    /// </summary>
    void AddGroundParticle(Transform _parent,Wheel wheel)
    {
        if (GameLogic.Instance != null && GameLogic.Instance.groundParticleSystem != null)
        {
            var part = Instantiate(GameLogic.Instance.groundParticleSystem) as GameObject;
            part.transform.parent = _parent;
            part.transform.position = Vector3.zero;
            part.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            // The local assignments after the world ones are what take effect: the prefab sits at
            // the parent's origin with no rotation.
            part.transform.localPosition = Vector3.zero;
            part.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            var parsys = part.transform.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < parsys.Length; i++)
            {
                wheel.AddParticleSystem(parsys[i]);
            }
        }
        if (GameLogic.Instance != null && GameLogic.Instance.waterParticleSystem != null)
        {
            var part = Instantiate(GameLogic.Instance.waterParticleSystem) as GameObject;
            part.transform.parent = _parent;
            part.transform.position = Vector3.zero;
            part.transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            part.transform.localPosition = Vector3.zero;
            part.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);

            var parsys = part.transform.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < parsys.Length; i++)
            {
                wheel.AddWaterParticleSystem(parsys[i]);
            }
        }
    }

    /// <summary>
    /// Sets up sounds, mass properties, wheels, axles, arms, wheel pairing, exhaust emitters and
    /// tuning data, then marks the car Started. Wheels needs at least four entries, because the
    /// axles and the steering grip loops index 0 to 3.
    /// </summary>
    void Start()
    {
        InitSounds();
        rigidbody.centerOfMass = centerOfMass.localPosition;
        if (previewMode)
        {
            rigidbody.isKinematic = true;
        }

        // Example: an inertiaFactor of 2 doubles every component of the tensor Unity computed from
        // the colliders.
        rigidbody.inertiaTensor *= inertiaFactor;

        // --- WHEELS ---
        allWheels = new Wheel[Wheels.Length];

        List<WheelPhysics> driveWheels = new List<WheelPhysics>();

        for (int i = 0; i < Wheels.Length; ++i)
        {
            var wheel = new Wheel();

            allWheels[i] = wheel;

            wheel.WheelGraphic = Wheels[i];
            // The WheelPhysics is searched below the wheel graphic, so each entry of Wheels must
            // contain one.
            wheel.Collider = wheel.WheelGraphic.GetComponentInChildren<WheelPhysics>();
            for (int j = 0; j < wheel.WheelGraphic.childCount; j++)
            {
                var ch = wheel.WheelGraphic.GetChild(j);
                // A child counts as the tire by tag or by name, and the last match wins. Each
                // wheel needs one, because UpdateWheelGraphics spins TireGraphic without a null
                // check.
                if (ch.tag == "Tire" || ch.name == "Tire")
                {
                    wheel.TireGraphic = ch;
                }
            }
            if (!previewMode)
            {
                // Particles are parented to the collider's original parent, which is captured here
                // before the collider is moved just below.
                AddGroundParticle(wheel.Collider.transform.parent, wheel);
            }
            if (wheel.Collider.DriveWheel)
            {
                driveWheels.Add(wheel.Collider);
            }
            // The collider is moved directly under the car, so the steering rotation applied to
            // the wheel graphic no longer carries the collider with it.
            wheel.Collider.transform.parent = this.transform;
        }
        powertrain.SetPoweredWheels(driveWheels.ToArray());

        // --- AXLES ---

        // FRONT AXLE

        frontAxle = new Axle(this.transform, frontAxleGrapics, allWheels[0], allWheels[1]);
        // Both arms of a pair are built only when the left arm's graphic is assigned.
        if (armFLGraphics != null)
        {
            armFL = new Arm(armFLGraphics, allWheels[0]);
            armFR = new Arm(armFRGraphics, allWheels[1]);
            if (previewMode)
            {
                armFL.UpdateSpring();
                armFR.UpdateSpring();
            }
        }

        // REAR AXLE

        rearAxle = new Axle(this.transform, rearAxleGrapics, allWheels[2], allWheels[3]);
        if (armRLGraphics != null)
        {
            armRL = new Arm(armRLGraphics, allWheels[2]);
            armRR = new Arm(armRRGraphics, allWheels[3]);
            if (previewMode)
            {
                armRL.UpdateSpring();
                armRR.UpdateSpring();
            }
        }

        // A wheel counts as right-hand when its local x in car space is positive; steering and
        // pairing depend on this flag.
        foreach (var wheel in allWheels)
        {
            if (transform.InverseTransformPoint(wheel.Collider.transform.position).x > 0)
            {
                wheel.Collider.Right = true;
            }
            else
            {
                wheel.Collider.Right = false;
            }
        }
        // Links each unpaired wheel to an unpaired wheel on the other side with the same
        // SteerWheel setting. With two steered and two unsteered wheels this gives exactly a front
        // pair and a rear pair, and pairs already set in the Inspector are kept.
        foreach (var wheel in allWheels)
        {
            if (wheel.Collider.Pair == null)
            {
                foreach (var pairwheel in allWheels)
                {
                    if (pairwheel == wheel)
                        continue;
                    if (pairwheel.Collider.Pair != null)
                        continue;
                    if (wheel.Collider.Right == pairwheel.Collider.Right)
                        continue;
                    if (wheel.Collider.SteerWheel != pairwheel.Collider.SteerWheel)
                        continue;
                    wheel.Collider.Pair = pairwheel.Collider;
                    pairwheel.Collider.Pair = wheel.Collider;
                }
            }
        }

        if (ExhaustPivots != null && Exhaust != null)
        {
            // One emitter per pivot, kept in the same order as ExhaustPivots.
            exhaustEmitters = new ParticleSystem[ExhaustPivots.Length];
            int i = 0;
            foreach (Transform ExhaustPivot in ExhaustPivots)
            {
                GameObject exhaustGameObject = Instantiate(Exhaust) as GameObject;
                exhaustGameObject.transform.parent = ExhaustPivot;
                exhaustGameObject.transform.localPosition = Vector3.zero;
                exhaustGameObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                exhaustEmitters[i] = exhaustGameObject.GetComponent<ParticleSystem>();
                exhaustEmitters[i].enableEmission = true;
                ++i;
            }
        }

        CarParticleControl pc = GetComponent<CarParticleControl>();
        if (pc != null) pc.Init();

        soundControl = GetComponentInChildren<SoundControl>();
        // Runs after the wheels are built, because it reads their grip, damping and graphic
        // positions.
        initTuning();
        Started = true;
    }

    void CreateBuckaCurve()
    {
        bucka = new AnimationCurve();
        bucka.AddKey(0f, 0f);
        bucka.AddKey(0.13f, 0.0032f);
        bucka.AddKey(0.27f, 0.0199f);
        bucka.AddKey(0.72f, 0.0195f);
        bucka.AddKey(0.83f, 0.0046f);
        bucka.AddKey(1f, 0f);
        bucka.preWrapMode = WrapMode.Once;
        bucka.postWrapMode = WrapMode.Once;

        buckas = new Bucka[] {
            new Bucka() { nextBuckaDist = UnityEngine.Random.Range(1f,3f) },
            new Bucka() { nextBuckaDist = UnityEngine.Random.Range(1f,3f) },
            new Bucka() { nextBuckaDist = UnityEngine.Random.Range(1f,3f) },
            new Bucka() { nextBuckaDist = UnityEngine.Random.Range(1f,3f) }
        };
    }

    #region SOUND HANDLE

    /// <summary>
    /// Creates or reuses the FMOD instances, starts them and binds their parameter handles. Engine
    /// and crash sounds need GameLogic, while ground and impact sounds are made only for the
    /// player's car. A second call restarts existing instances without creating new ones.
    /// </summary>
    void InitSounds()
    {
        // The Inspector values of the public limits are replaced here by the private defaults.
        ImpactHardLimit = impactHardLimit;
        ImpactMiddleLimit = impactMiddleLimit;
        ImpactLightLimit = impactLightLimit;

        // When GameLogic exists, its PlayerVehicle must be set, since its transform is read here
        // without a null check.
        bool playerCar = (GameLogic.Instance != null && GameLogic.Instance.PlayerVehicle.transform == transform);

        if (GameLogic.Instance != null && FMOD_event != string.Empty)
        {
            if (MotorSound == null)
            {
                MotorSound = SoundManager.Instance.GetEvent(FMOD_event);
            }
            if (MotorSound != null)
            {
                MotorSound.start();
                MotorSound.getParameter("RPM", out this.motorRPM);
                MotorSound.getParameter("GearShift", out this.motorGearShift);
                MotorSound.getParameter("Load", out this.motorThrottle);
                MotorSound.getParameter("Exhaust", out this.motorExhaust);
                if (FMOD_AirBrake)
                {
                    MotorSound.getParameter("Airbrake", out this.motorAirbrake);
                }
                // Example: FMOD_maxRPM 6000 gives 0.75, so 4000 engine rpm is sent as 3000.
                FMOD_mul = FMOD_maxRPM / 8000f;
            }
        }
        if (playerCar && GameLogic.Instance != null)
        {
            if (GroundSound == null)
            {
                GroundSound = SoundManager.Instance.GetEvent(GameLogic.Instance.GroundSoundEvent);
            }
        }
        if (GroundSound != null)
        {
            GroundSound.start();
            GroundSound.getParameter("Speed", out this.groundSpeed);
            GroundSound.getParameter("Slide", out this.groundSlide);
            GroundSound.getParameter("Water", out this.groundWater);
            GroundSound.getParameter("GroundType", out this.groundType);
            groundType.setValue(GameLogic.Instance.GroundSoundType);
        }

        // All three crash instances are created and started once here; UpdateSounds then restarts
        // them in turn.
        if (GameLogic.Instance != null && CrashSound[0] == null)
        {
            for (int i = 0; i < crashSoundCount; i++)
            {
                CrashSound[i] = SoundManager.Instance.GetEvent("event:/CarSounds/Crashes");
            }
        }
        if (CrashSound[0] != null)
        {
            for (int i = 0; i < crashSoundCount; i++)
            {
                CrashSound[i].start();
                CrashSound[i].getParameter("Crashes", out this.crashCrashes[i]);
                CrashSound[i].getParameter("CarType", out this.crashCarType[i]);
            }
        }

        if (playerCar && GameLogic.Instance != null)
        {
            if (ImpactSound[0] == null)
            {
                for (int i = 0; i < impactSoundCount; i++)
                {
                    ImpactSound[i] = SoundManager.Instance.GetEvent("event:/CarSounds/Impacts");
                }
            }
        }
        if (ImpactSound[0] != null)
        {
            for (int i = 0; i < impactSoundCount; i++)
            {
                ImpactSound[i].start();
                ImpactSound[i].getParameter("Impact", out this.impact[i]);
            }
        }
    }

    /// <summary>
    /// Stops each instance at once, releases it and clears its reference and handles, so a later
    /// InitSounds would create fresh instances. Without GameLogic it does nothing.
    /// </summary>
    void DestroySounds()
    {
        if (GameLogic.Instance == null)
            return;
        if (MotorSound != null)
        {
            MotorSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            MotorSound.release();

            MotorSound = null;
            motorAirbrake = null;
            motorExhaust = null;
            motorGearShift = null;
            motorRPM = null;
            motorThrottle = null;
        }

        if (GroundSound != null)
        {
            GroundSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            GroundSound.release();

            GroundSound = null;
            groundWater = null;
            groundType = null;
            groundSpeed = null;
            groundSlide = null;
        }

        for (int i = 0; i < crashSoundCount; i++)
        {
            if (CrashSound[i] != null)
            {
                CrashSound[i].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                CrashSound[i].release();
                CrashSound[i] = null;
            }
        }
        for (int i = 0; i < impactSoundCount; i++)
        {
            if (ImpactSound[i] != null)
            {
                ImpactSound[i].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                ImpactSound[i].release();
                ImpactSound[i] = null;
            }
        }
        impactv = transform.up;
    }

    /// <summary>
    /// Feeds FMOD once per frame: engine rpm, clutch, load and exhaust; ground speed, slide and
    /// water; one queued crash; and a suspension impact whenever the impact instance is free.
    /// </summary>
    void UpdateSounds()
    {
        if (MotorSound != null && GameLogic.Instance != null)
        {
            float rpm = powertrain.rpm * FMOD_mul;
            float diff = rpm - rpm_sound_now;
            sound_fade_speed = Mathf.Abs(diff) * 2f;

            // The step is 2 × gap × deltaTime, an exponential approach. Example: target 3000,
            // current 2000 and deltaTime 0.02 move the value to 2040.
            rpm_sound_now = rpm_sound_now + (Mathf.Sign(diff) * sound_fade_speed * Time.deltaTime);

            motorRPM.setValue(rpm_sound_now);
            // Sends 1 while the powertrain reports that it is clutching, and 0 otherwise.
            motorGearShift.setValue((powertrain.Clutching) ? 1f : 0f);
            // Negative throttle, used for reverse drive, is sent as zero load.
            motorThrottle.setValue(Mathf.Max(0f, Throttle));
            if (FMOD_AirBrake && Brake > 0.5f)
            {
                motorAirbrake.setValue(Brake);
            }
            if (motorExhaust != null)
            {
                // The Exhaust parameter is only ever written here, with 0.75, when the target rpm
                // falls more than 1000 below the smoothed value.
                if (diff < -1000)
                {
                    motorExhaust.setValue(0.75f);
                }
            }

            FMOD.Studio.ATTRIBUTES_3D attributes = FMOD.Studio.UnityUtil.to3DAttributes(gameObject);

            MotorSound.set3DAttributes(attributes);
            MotorSound.setVolume(volume);
        }

        if (GroundSound != null && GameLogic.Instance != null)
        {
            if (WheelOnGround())
            {
                // Squared speed capped at 900 (30 m/s) and normalised. For example, 15 m/s gives
                // 225 / 900 = 0.25; values in (0.001, 0.2], about 0.95 to 13.4 m/s, are raised to
                // 0.3.
                float speed_factor = Mathf.Min(900f, rigidbody.velocity.sqrMagnitude) / 900f;
                float slip_factor = Mathf.Abs(maxSlip);
                if (speed_factor > 0.001f && speed_factor <= 0.2f)
                    speed_factor = 0.3f;
                // Target is the mean of speed and slip, approached at 4 × gap per second.
                float diff = ((speed_factor + slip_factor) * 0.5f) - ground_sound_now;
                sound_fade_speed = Mathf.Abs(diff) * 4f;

                ground_sound_now = ground_sound_now + (Mathf.Sign(diff) * sound_fade_speed * Time.deltaTime);
                groundSpeed.setValue(ground_sound_now);
                groundSlide.setValue(slip_factor);
                // The sum over all wheels, so it can exceed the water value of any single wheel.
                groundWater.setValue(Water);

                FMOD.Studio.ATTRIBUTES_3D attributes = FMOD.Studio.UnityUtil.to3DAttributes(gameObject);

                GroundSound.set3DAttributes(attributes);
                GroundSound.setVolume(volume);
            }
            else
            {
                // With every wheel airborne only the speed drops to zero; slide and water keep
                // their last values.
                groundSpeed.setValue(0);
            }
        }

        //Crash sounds
        if (collide && CrashSound[currentCrashSound] != null && GameLogic.Instance != null)
        {
            // Plays the queued crash on the current ring slot with the force from
            // OnCollisionEnter, then advances the slot and clears the queue.
            crashCarType[currentCrashSound].setValue(FMOD_crashType);
            crashCrashes[currentCrashSound].setValue(force);
            CrashSound[currentCrashSound].start();
            CrashSound[currentCrashSound].setVolume(volume);
            FMOD.Studio.ATTRIBUTES_3D attributes = FMOD.Studio.UnityUtil.to3DAttributes(gameObject);

            CrashSound[currentCrashSound].set3DAttributes(attributes);
            currentCrashSound++;
            currentCrashSound %= crashSoundCount;
            force = 0f;
            collide = false;
        }
        // Starts as STOPPED, so a missing impact instance counts as free in the check below.
        FMOD.Studio.PLAYBACK_STATE state = FMOD.Studio.PLAYBACK_STATE.STOPPED;
        if (ImpactSound[currentImpactSound] != null)
        {
            ImpactSound[currentImpactSound].getPlaybackState(out state);
        }
        if (state != FMOD.Studio.PLAYBACK_STATE.PLAYING && ImpactSound[currentImpactSound] != null && GameLogic.Instance != null)
        {
            // Largest absolute compression change of any wheel this frame. With the runtime
            // limits, 0.17 falls in the middle band and exactly 0.2 still counts as middle,
            // because every check uses a strict greater-than.
            float diff = MaxDeltaSpring;
            if (diff > ImpactLightLimit)
            {
                if (diff > ImpactHardLimit)
                    impact[currentImpactSound].setValue(FMOD_impactHard);
                else if (diff > ImpactMiddleLimit)
                    impact[currentImpactSound].setValue(FMOD_impactMiddle);
                else if (diff > ImpactLightLimit)
                    impact[currentImpactSound].setValue(FMOD_impactLight);
                ImpactSound[currentImpactSound].start();
                FMOD.Studio.ATTRIBUTES_3D attributes = FMOD.Studio.UnityUtil.to3DAttributes(gameObject);

                ImpactSound[currentImpactSound].set3DAttributes(attributes);
                ImpactSound[currentImpactSound].setVolume(volume);

                currentImpactSound++;
                currentImpactSound %= impactSoundCount;
            }
        }
    }
    #endregion

    /// <summary>
    /// Order matters: the graphics use the latest wheel state, DriveControl sets the inputs, and
    /// UpdateSounds reads Throttle and Brake from this frame.
    /// </summary>
    void Update()
    {
        // Fading out uses unscaled time, so it continues even when the time scale is zero; fading
        // in uses scaled time. A full fade from 1 to 0 takes two seconds.
        if (GameLogic.Instance != null)
            volume = Mathf.Clamp(((GameLogic.Instance.GameState == GameState.Paused || GameLogic.Instance.GameState == GameState.Ended) ? (volume - Time.unscaledDeltaTime / 2f) : (volume + Time.deltaTime / 2f)), 0f, PlayerProfile.Instance.SFXVolume);
        else
            volume = PlayerProfile.Instance.SFXVolume;
        Vector3 relativeVelocity = transform.InverseTransformDirection(rigidbody.velocity);
        UpdateWheelGraphics(relativeVelocity);
        UpdateExhaust();


        #region TUNING
        if (Input.GetKeyUp(KeyCode.P))
        {
            carTuning = !carTuning;
        }
        #endregion

        if (!force_stop)
        {
            DriveControl();
        }
        else
        {
            StoppingCar();
        }
        UpdateSounds();

        // A wheel counts as on dry ground only while its water value is exactly zero.
        for (int i = 0; i < allWheels.Length; i++)
        {
            allWheels[i].UpdateParticleRates(allWheels[i].Collider.water == 0f, previewMode);
        }
    }

    /// <summary>
    /// Used while force_stop is set. In gear it cuts throttle, sets the braking direction and
    /// resets the reverse timer; in neutral it requests full brake. car_stopped ends true either
    /// way.
    /// </summary>
    void StoppingCar()
    {
        if (powertrain.gear != 0)
        {
            Throttle = 0;
            ThrottleSign = -1;
            Brake = 0.25f;
            backward = 0f;
            car_stopped = true;
        }
        else
        {
            Brake = 1f;
            car_stopped = true;
        }
    }

    /// <summary>
    /// Maps ActualThrottle to Throttle, ThrottleSign and car_stopped. The final block replaces
    /// Brake with 1 or 0 from car_stopped, so the Brake values written in the branches do not
    /// survive this method. With forward input, brake_on_steer therefore acts by cutting throttle.
    /// </summary>
    void DriveControl()
    {
        if (ActualThrottle > 0f)
        {
            if (brake_on_steer > 0f)
            {
                Throttle = 0f;
                ThrottleSign = -1f;
                Brake = brake_on_steer;
            }
            else
            {
                Throttle = ActualThrottle;
                ThrottleSign = 1f;
                Brake = 0f;
            }
            car_stopped = false;
        }
        else if (ActualThrottle < 0f)
        {
            // Reverse input in a forward gear brakes and holds the car, and resets the reverse
            // delay.
            if (powertrain.gear > 0f)
            {
                Throttle = 0;
                ThrottleSign = -1;
                Brake = ActualThrottle * -0.5f;
                backward = 0f;
                car_stopped = true;
            }
            else
            {
                // Reverse input must be held for 0.1 s in neutral or reverse before reverse drive
                // starts; at 50 frames per second that is five frames. The timer then stays at 0.1
                // or above until braking in a forward gear, StoppingCar or reset clears it.
                if (backward < 0.1f)
                {
                    backward += Time.deltaTime;
                    car_stopped = true;
                }
            }
            if (backward >= 0.1f && force_stop == false)
            {
                Throttle = -1;
                ThrottleSign = -1;
                Brake = brake_on_steer;
                car_stopped = false;
            }
        }
        else
        {
            // With no input, car_stopped keeps its previous value: after driving the car coasts
            // with Brake 0, and after a stop it holds with Brake 1.
            Throttle = 0;
            ThrottleSign = 0f;
            Brake = brake_on_steer;
        }

        if (car_stopped)
        {
            Brake = 1f;
        }
        else
        {
            Brake = 0;
        }
    }

    void FixedUpdate()
    {
        // Unity's Mathf.Sign returns 1 for zero, so rsig is never 0; when the ratio is already at
        // the goal, the step overshoots and the snap below restores it.
        float rsig = Mathf.Sign(steerRatioGoal - actualSteerRatio);
        if (rsig != 0)
        {
            if (steerRatioGoal == 0f || Mathf.Sign(steerRatioGoal) != Mathf.Sign(actualSteerRatio))
            {
                // Centering speed applies when the goal is zero or lies on the other side of the
                // current ratio. Example: goal 0.5, current 0.48, speed 2.5 and step 0.02 give
                // 0.53, which crosses the goal and snaps to 0.5.
                ActualSteerRatio = actualSteerRatio + rsig * Time.fixedDeltaTime * SteerCenteringSpeed;
            }
            else
            {
                ActualSteerRatio = actualSteerRatio + rsig * Time.fixedDeltaTime * SteeringSpeed;
            }
            if (rsig != Mathf.Sign(steerRatioGoal - actualSteerRatio))
            {
                ActualSteerRatio = steerRatioGoal;
            }
        }

        Vector3 relativeVelocity = transform.InverseTransformDirection(rigidbody.velocity);
        powertrain.Throttle = Throttle;
        powertrain.ThrottleInput = ThrottleSign;

        // Wheels receive Brake before UpdateSteering may raise it, so a raised value reaches them
        // at the next physics step, unless DriveControl in Update overwrites it first.
        for (int i = 0; i < allWheels.Length; ++i)
        {
            WheelPhysics wheel = allWheels[i].Collider;
            wheel.brake = Brake;
            wheel.handbrake = Handbrake;
        }

        updateRollOverCheck();

        UpdateDrag(relativeVelocity);
        UpdateSteering(relativeVelocity);
        ApplyFlyControl();
        AntiRollbarOnFly(relativeVelocity);

        updateAntiRollbar();
        if (!NetCar)
        {
            updateArcadeHelper(relativeVelocity);
        }

        updateFakeStop();

        // The stop requested by reset runs after the other forces of this step have been added.
        if (stop_rigidbody)
        {
            StopRigidbody();
            stop_rigidbody = false;
        }
    }

    /// <summary>
    /// Adds, in one step, the force and torque needed to cancel the current motion. The force is
    /// momentum divided by the step, for example mass 1000 at 5 m/s with a 0.02 s step gives 250000
    /// N. The torque uses the inertia about the current spin axis.
    /// </summary>
    void StopRigidbody()
    {
        rigidbody.AddForce(rigidbody.velocity * (-rigidbody.mass) / Time.fixedDeltaTime);
        Vector3 unit_axis = rigidbody.angularVelocity.normalized;
        Vector3 local_axis = transform.worldToLocalMatrix.MultiplyVector(unit_axis);
        float axisInertia = Vector3.Dot(new Vector3(local_axis.x * rigidbody.inertiaTensor.x, local_axis.y * rigidbody.inertiaTensor.y,
                local_axis.z * rigidbody.inertiaTensor.z), local_axis);
        rigidbody.AddTorque(rigidbody.angularVelocity * (-axisInertia) / Time.fixedDeltaTime);
    }

    #region FAKE_STOP

    /// <summary>
    /// Counts the car as rolled over when it is tilted more than 80 degrees from upright and no
    /// wheel touches the ground.
    /// </summary>
    void updateRollOverCheck()
    {
        bool rol = Vector3.Angle(transform.up, Vector3.up) > 80 && !WheelOnGround();
        if (rol != IsRolledOver)
        {
            IsRolledOver = rol;
        }
    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime returns the fixed step, so five seconds of rest at 0.02 s
    /// per step means 250 consecutive steps.
    /// </summary>
    void updateFakeStop()
    {
        if (rigidbody.velocity.magnitude < 0.1f && ThrottleSign == 0f)
        {
            fakeStopTime += Time.deltaTime;
        }
        else
        {
            fakeStopTime = 0f;

            // Called on every moving step; the sleeping guard makes it do nothing unless the car
            // is actually asleep.
            WakeUpPhysics();
        }

        if (fakeStopTime > 5f)
        {
            SleepPhysics();
        }
    }

    /// <summary>
    /// Marks every wheel as sleeping and puts the rigidbody to sleep once; WakeUpPhysics reverses
    /// both.
    /// </summary>
    public void SleepPhysics()
    {
        if (sleeping == false)
        {
            for (int i = 0; i < allWheels.Length; i++)
            {
                allWheels[i].Collider.SleepPhysics = true;
            }

            rigidbody.Sleep();

            sleeping = true;
        }
    }

    public void WakeUpPhysics()
    {
        if (sleeping)
        {
            for (int i = 0; i < allWheels.Length; i++)
            {
                allWheels[i].Collider.SleepPhysics = false;
            }

            rigidbody.WakeUp();

            sleeping = false;
        }
    }

    #endregion //FAKE_STOP

    /// <summary>
    /// Grounded is cleared after each frame, so it is only true in frames where OnCollisionStay
    /// reported a terrain contact.
    /// </summary>
    void LateUpdate()
    {
        Grounded = false;
    }


    #region GRAPHICWHEEL_UPDATES

    /// <summary>
    /// Below 10 m/s the rate follows how fast the revs rise: a change from 2000 to 2200 rpm at full
    /// throttle gives 100, while falling revs or zero throttle give the floor of 1. At 10 m/s and
    /// above the rate is fixed at 1.
    /// </summary>
    void UpdateExhaust()
    {
        if (exhaustEmitters == null)
        {
            return;
        }

        float velo = rigidbody.velocity.magnitude;
        for (int i = 0; i < exhaustEmitters.Length; i++)
        {
            if (velo < 10)
            {
                exhaustEmitters[i].emissionRate = Mathf.Max(1, (powertrain.rpm - lastrpm) * 0.5f * powertrain.Throttle);
            }
            else
            {
                exhaustEmitters[i].emissionRate = 1f;
            }
        }

        lastrpm = powertrain.rpm;
    }

    void UpdateWheelGraphics(Vector3 relativeVelocity)
    {

        for (int i = 0; i < allWheels.Length; i++)
        {
            var wheel = allWheels[i];
            // Suspension extension in world units. Example: compression 0.3 with travel 0.2 gives
            // 0.14, and each axle end is lowered by this amount from the pose captured when the
            // axle was built.
            wheel.SpringFactor = (1f - wheel.Collider.compression) * wheel.Collider.suspensionTravel;
        }

        if (frontAxle.transform != null)
        {
            Vector3 frontLeft = frontAxle.Left + Vector3.up * -frontAxle.Wheels[0].SpringFactor;
            Vector3 frontRight = frontAxle.Right + Vector3.up * -frontAxle.Wheels[1].SpringFactor;
            // The axle vector runs from the left end to the right end; its midpoint places the
            // mesh, and its elevation gives the roll.
            Vector3 FAsi = frontRight - frontLeft;
            Vector3 frontAxlePos = frontLeft + FAsi / 2f;
            frontAxle.transform.localPosition = frontAxlePos;
            // sprezyny w jazdzie tylko w gore i dol, nie pod katem
            Vector3 FARot = ToYPR(FAsi);
            // Only roll about Z is applied. Example: the right end 0.1 higher than the left over a
            // 1.6 m track gives ToYPR.y = atan2(0.1, 1.6), about 3.6 degrees.
            frontAxle.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, FARot.y));
            if (kardanGrapicsFront != null)
            {
                // The axle point takes the fixed end's x, so the shaft stays in a vertical plane.
                // The mesh sits at the shaft's midpoint and is tilted about X by its elevation
                // plus 90 degrees.
                frontAxlePos.x = kardanFixedFront.localPosition.x;
                Vector3 kardanAxis = kardanFixedFront.localPosition - frontAxlePos;
                FARot = ToYPR(kardanAxis);
                kardanGrapicsFront.transform.localRotation = Quaternion.Euler(new Vector3(FARot.y + 90f, 0f, 0f));
                kardanGrapicsFront.transform.localPosition = frontAxlePos + kardanAxis * 0.5f;
            }
        }

        if (armFL != null)
        {
            armFL.UpdateSpring();
            armFR.UpdateSpring();
        }

        if (rearAxle.transform != null)
        {
            Vector3 rearLeft = rearAxle.Left + Vector3.up * -rearAxle.Wheels[0].SpringFactor;
            Vector3 rearRight = rearAxle.Right + Vector3.up * -rearAxle.Wheels[1].SpringFactor;
            Vector3 RAsi = rearRight - rearLeft;
            Vector3 rearAxlePos = rearLeft + RAsi / 2f;
            rearAxle.transform.localPosition = rearAxlePos;
            // sprezyny w jazdzie tylko w gore i dol, nie pod katem
            Vector3 RARot = ToYPR(RAsi);
            rearAxle.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, RARot.y));

            if (kardanGrapics != null)
            {
                rearAxlePos.x = kardanFixed.localPosition.x;
                Vector3 kardanAxis = kardanFixed.localPosition - rearAxlePos;
                RARot = ToYPR(kardanAxis);
                // Unlike the front shaft, the rear shaft uses the negated elevation angle.
                kardanGrapics.transform.localRotation = Quaternion.Euler(new Vector3(-RARot.y + 90f, 0f, 0f));
                kardanGrapics.transform.localPosition = rearAxlePos + kardanAxis * 0.5f;
            }
        }

        if (armRL != null)
        {
            armRL.UpdateSpring();
            armRR.UpdateSpring();
        }

        for (int i = 0; i < allWheels.Length; ++i)
        {
            Wheel wheel = allWheels[i];

            if (wheel.Collider.SteerWheel)
            {
                // Only steered wheels are turned, and only about the local up axis, by the
                // collider's current steering angle.
                wheel.WheelGraphic.localRotation = Quaternion.AngleAxis(wheel.Collider.steeringAngle, Vector3.up);
            }

            if (!wheel.Collider.DriveWheel)
            {
                // Angular velocity in rad/s is turned into degrees for this frame. Example: 10
                // rad/s at 0.02 s gives about 11.46 degrees.
                wheel.TireGraphic.Rotate(360 / (2 * Mathf.PI) * wheel.Collider.angularVelocity * Time.deltaTime, 0, 0);
            }

            if (wheel.Collider.DriveWheel)
            {
                wheel.TireGraphic.Rotate(360 / (2 * Mathf.PI) * wheel.Collider.angularVelocity * Time.deltaTime, 0, 0);
            }
        }
    }

    void UpdateBucka(Vector3 relativeVelocity)
    {
        float v = Mathf.Abs(relativeVelocity.z);
        float dv = v * Time.deltaTime;
        float bu = 0f;

        foreach (var b in buckas)
        {
            b.currDist += dv;
            b.nextBuckaDist -= dv;
            if (b.width > 0f)
            {
                bu = bucka.Evaluate((b.currDist) / b.width) * b.height;
            }

            b.d = bu;

            if (b.nextBuckaDist <= 0f)
            {
                b.d = 0f;
                b.currDist = 0f;
                b.height = UnityEngine.Random.Range(1f, 4f);
                b.width = UnityEngine.Random.Range(4f, 8f);
                b.nextBuckaDist = UnityEngine.Random.Range(5f, 14f);
            }
        }
    }

    #endregion

    /// <summary>
    /// Quadratic drag per local axis, scaled by mass. Example: 20 m/s forward with coefficient 1,
    /// mass 1000 and a 0.02 s step gives 400 × 1000 × 0.02 = 8000 N opposing the motion.
    /// </summary>
    void UpdateDrag(Vector3 relativeVelocity)
    {
        Vector3 relativeForce = -new Vector3(relativeVelocity.x * Mathf.Abs(relativeVelocity.x),
                                             relativeVelocity.y * Mathf.Abs(relativeVelocity.y),
                                             relativeVelocity.z * Mathf.Abs(relativeVelocity.z));
        Vector3 dragForce = Vector3.Scale(dragMultiplier, relativeForce);
        rigidbody.AddForce(transform.TransformDirection(dragForce) * rigidbody.mass * Time.deltaTime);
    }

    void UpdateSteering(Vector3 relativeVelocity)
    {
        // Wheels 0 and 1 are the front pair. steer_slip moves 10 × step of the way toward half
        // their mean lateral slip: with lat 0.4 the target is 0.2, and from 0 one 0.02 s step
        // gives 0.04.
        float lat = (allWheels[0].Collider.lateralslip + allWheels[1].Collider.lateralslip) * 0.5f;
        steer_slip = steer_slip + ((lat * 0.5f) - steer_slip) * Time.deltaTime * 10f;

        float v = relativeVelocity.magnitude;
        // Example: ratio 0.5 at the default 60 degrees with steer_slip 0.2 gives 24 degrees.
        actualSteerAngle = ActualSteerRatio * MaximumSteerAngle * (1f - steer_slip);
        float st_inner = actualSteerAngle;
        float st_outer = actualSteerAngle * 0.7f;

        for (int i = 0; i < allWheels.Length; ++i)
        {
            WheelPhysics wheel = allWheels[i].Collider;
            if (wheel.SteerWheel)
            {
                // The wheel on the side the car turns toward gets the full angle and the other
                // gets 70 percent. At 24 degrees the full angle goes to the right wheel and 16.8
                // to the left; at -24 it goes to the left wheel.
                if ((actualSteerAngle < 0) != wheel.Right)
                {
                    wheel.steeringAngle = st_inner;
                }
                else
                {
                    wheel.steeringAngle = st_outer;
                }
            }
        }

        // Brake-on-steer needs a ratio above 0.4, front slip above 0.1, speed above 10 m/s and
        // steering that is not easing off. Example: ratio 0.8 with brakeOnSteer 1 sets front grip
        // to 1.4 and rear grip to 1.6.
        if (Mathf.Abs(ActualSteerRatio) > 0.4f && steer_slip > 0.1f && v > 10 &&
           Mathf.Abs(prev_steer_ratio) <= Mathf.Abs(ActualSteerRatio))
        {
            brake_on_steer = steer_slip * brakeOnSteer;
            float brpm = steer_slip;

            for (int i = 0; i < 2; i++)
            {
                allWheels[i].Collider.grip = 1f + Mathf.Abs(ActualSteerRatio) * brakeOnSteer * 0.5f;
            }
            for (int i = 2; i < 4; i++)
            {
                allWheels[i].Collider.grip = 1f + Mathf.Abs(ActualSteerRatio) * brakeOnSteer * 0.75f;
            }
        }
        else
        {
            // Outside a hard slide all four wheels go back to a grip of exactly 1, which replaces
            // any grip value the wheels had before.
            for (int i = 0; i < 4; i++)
            {
                allWheels[i].Collider.grip = 1f;
            }
            brake_on_steer = 0f;
        }
        prev_steer_ratio = actualSteerRatio;
        // Brake is only raised here and never lowered.
        Brake = (brake_on_steer > Brake) ? brake_on_steer : Brake;
    }

    void AntiRollbar(WheelPhysics wp1, WheelPhysics wp2)
    {
        float diff = (wp1.compression - wp2.compression) * 20000f;
        wp1.suspensionForceInput = diff;
        wp2.suspensionForceInput = -diff;
    }

    void TorqueRate(WheelPhysics wp1, WheelPhysics wp2)
    {
        float diff = (wp1.compression - wp2.compression) * 2f;
        wp1.torqueRateForCentering = Mathf.Clamp(1f + diff, 0f, 2f);
        wp2.torqueRateForCentering = Mathf.Clamp(1f - diff, 0f, 2f);
    }
    void updateAntiRollbar()
    {
    }

    void AntiRollbar()
    {
        if (sleeping)
            return;

        int rightWheelsInAir = 0, leftWheelsInAir = 0;

        for (int i = 0; i < allWheels.Length; i++)
        {
            WheelPhysics wheel = allWheels[i].Collider;

            if (wheel.Right && wheel.onGround == false) rightWheelsInAir++;
            if (wheel.Right == false && wheel.onGround == false) leftWheelsInAir++;
        }

        if ((rightWheelsInAir == 2 && leftWheelsInAir == 0) ||
           (rightWheelsInAir == 0 && leftWheelsInAir == 2))
        {
            for (int i = 0; i < allWheels.Length; i++)
            {
                Wheel wheel = allWheels[i];

                if ((rightWheelsInAir == 2 && wheel.Collider.Right) ||
                   (leftWheelsInAir == 2 && wheel.Collider.Right == false))
                {
                    rigidbody.AddForceAtPosition(-transform.up * 1000f, wheel.WheelGraphic.position);
                }
            }
        }
    }

    void UpdateUnsprungWeight()
    {
        if (sleeping)
            return;

        if (stunt)
            return;

        foreach (Wheel w in allWheels)
        {
            if (w.Collider.onGround == false)
            {
                rigidbody.AddForceAtPosition(-Vector3.up * 500f, w.Collider.transform.position, ForceMode.Force);
            }
        }

    }

    /// <summary>
    /// Runs only while at least one wheel is grounded. It cancels fast yaw when only the rear
    /// lifts, damps yaw when the slide exceeds a speed-dependent limit, and removes sideways speed
    /// at full lock against the slide.
    /// </summary>
    void updateArcadeHelper(Vector3 relVel)
    {
        arcadeHelpOn = false;

        if (sleeping)
            return;

        if (WheelOnGround())
        {

            // Only the car's yaw rate about its own up axis is kept.
            Vector3 antiangvel = transform.InverseTransformDirection(rigidbody.angularVelocity);

            antiangvel.x = 0;
            antiangvel.z = 0;

            bool front = true, rear = true;

            // Above 3 rad/s of yaw with every steered wheel grounded and at least one unsteered
            // wheel airborne, a VelocityChange torque removes the whole yaw rate in one step.
            if (antiangvel.y > 3)
            {
                for (int i = 0; i < allWheels.Length; i++)
                {
                    WheelPhysics wp = allWheels[i].Collider;
                    if (wp.SteerWheel)
                    {
                        front = front && wp.onGround;
                    }
                    else
                    {
                        rear = rear && wp.onGround;
                    }
                }

                if (front && !rear)
                {
                    rigidbody.AddRelativeTorque(-antiangvel, ForceMode.VelocityChange);
                }
            }


            // интегральная величина сноса и заноса
            float slipAngle = Vector3.Angle(Vector3.forward, Vector3.forward * relVel.z + Vector3.right * relVel.x);
            // slipAngle is the unsigned angle between the car's forward axis and its horizontal
            // local velocity. Above 5 degrees the steering adds sign × ratio × 45; for example, a
            // 30-degree slide with x > 0 and ratio -0.4 gives 30 - 18 = 12.
            float slipEang = 0f;

            // intelect slip
            float sign = Mathf.Sign(relVel.x);
            if (slipAngle > 5f)
            {
                slipEang = Mathf.Max(0f, slipAngle + sign * ActualSteerRatio * 45f);
            }
            actualSlipAngle = slipEang;
            // The allowed slide shrinks with speed: 70 degrees when still, 50 at 16.5 m/s, and 30
            // from 33 m/s upward, since Lerp clamps its factor.
            float maxslipEangForThisVelo = Mathf.Lerp(70, 30, relVel.magnitude / 33f);
            if (slipEang > maxslipEangForThisVelo && relVel.magnitude > 1f && relVel.z > 0f)
            {
                helpTime += Time.deltaTime;
                if (helpTime > 0)
                {
                    arcadeHelpOn = true;
                    // The share of the yaw rate removed each step grows from 0.002 to 0.06 with
                    // helpTime; at 0.5 it is about 0.031. helpTime is capped at 1 after the torque
                    // is applied.
                    rigidbody.AddRelativeTorque(-antiangvel * Mathf.Lerp(0.002f, 0.06f, helpTime), ForceMode.VelocityChange);
                    if (helpTime > 1f) helpTime = 1f;
                }
            }
            else
            {
                helpTime -= Time.deltaTime;
                if (helpTime < 0f) helpTime = 0f;
            }
            steerbrake = false;
            // At over 90 percent lock, with a slide above 10 degrees whose sideways sign differs
            // from the steering sign, a share of the sideways speed is removed each step. The
            // share ramps to 0.2 over one second, so after 0.5 s it is 10 percent.
            if (Mathf.Abs(ActualSteerRatio) > 0.9f && slipAngle > 10f && sign != Mathf.Sign(ActualSteerRatio))
            {
                steerbrake = true;
                steerbrakeHelpTime += Time.deltaTime;
                if (steerbrakeHelpTime > 1f) steerbrakeHelpTime = 1f;

                rigidbody.AddRelativeForce(-Vector3.right * relVel.x * Mathf.Lerp(0f, 0.2f, steerbrakeHelpTime), ForceMode.VelocityChange);

            }
            else
            {
                steerbrakeHelpTime -= Time.deltaTime;
                if (steerbrakeHelpTime < 0f) steerbrakeHelpTime = 0f;
            }

        }
        else if (relVel.y > 0)
        {
            Vector3 rev = -relVel;
            rev.x = 0;
            rev.z = 0;
        }
    }

    /// <summary>
    /// At takeoff with throttle input during the first 0.5 s, angular drag jumps to
    /// angularDragOnFly once and then decays by that amount per second, never below the default.
    /// Landing restores the default and rearms the helper.
    /// </summary>
    void AntiRollbarOnFly(Vector3 relativeVelocity)
    {
        if (sleeping)
            return;

        if (!WheelOnGround())
        {
            if (flyHelperStarted == false && flyTime < 0.5f && ThrottleSign != 0f)
            {
                rigidbody.angularDrag = angularDragOnFly;
                flyHelperStarted = true;
            }
            else
            {
                rigidbody.angularDrag = Mathf.Max(defaultAngularDrag, rigidbody.angularDrag - Time.deltaTime * angularDragOnFly);
            }

            flyTime += Time.deltaTime;
        }
        else
        {
            flyTime = 0f;
            flyHelperStarted = false;
            rigidbody.angularDrag = defaultAngularDrag;
        }
    }

    /// <summary>
    /// Takes the last steered and the last unsteered wheel in allWheels as the front and rear
    /// reference, and keeps their grip and damping.
    /// </summary>
    void initTuning()
    {
        Vector3 frontPos = Vector3.zero, rearPos = Vector3.zero;
        foreach (Wheel wh in allWheels)
        {
            if (wh.Collider.SteerWheel)
            {
                frontPos = wh.WheelGraphic.position;
                ctFrontGrip = wh.Collider.grip;
                ctDampf = wh.Collider.damping;
            }
            else
            {
                rearPos = wh.WheelGraphic.position;
                ctRearGrip = wh.Collider.grip;
                ctDampr = wh.Collider.damping;
            }
        }

        ctZero = transform.InverseTransformPoint(frontPos + ((rearPos - frontPos) / 2f));

        Vector3 carcm = transform.InverseTransformPoint(centerOfMass.position);
        ctCM = carcm - ctZero;
    }

    void DebugDrawVelocity(Vector3 relativeVelocity)
    {
        Vector3 vel = rigidbody.velocity;
        Quaternion q = Quaternion.Euler(vel);

        Debug.DrawLine(centerOfMass.position, centerOfMass.position + vel, Color.red);
        Debug.DrawLine(centerOfMass.position, centerOfMass.position + transform.forward * (vel.magnitude), Color.white);

        Vector3 fwd = transform.forward;
        fwd.y = 0f;
        vel.y = 0f;
        fwd = Vector3.forward;
        vel = relativeVelocity;
        vel.y = 0f;

        directionAngle = Vector3.Angle(fwd, vel) * Mathf.Sign(vel.x);
    }

    /// <summary>
    /// Adds 30 × step m/s of upward velocity at Top on each step, 0.6 m/s at 0.02 s. Because Top is
    /// offset from the centre of mass, this also turns the body.
    /// </summary>
    void ApplyFlyControl()
    {
        if (FlyControl)
        {
            rigidbody.AddForceAtPosition(Vector3.up * Time.deltaTime * 30f, Top.position, ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// Converts a direction into degrees: x is the heading about Y measured from -Z, y is the
    /// elevation above the horizontal plane, and z is always 0. For example, (1, 0.1, 0) gives a
    /// heading of -90 and an elevation of about 5.7; a purely vertical vector gives an elevation of
    /// ±90.
    /// </summary>
    public static Vector3 ToYPR(Vector3 v)
    {
        float pitch, yaw, roll;
        if (v.z != 0f || v.x != 0f)
        {
            yaw = Mathf.Atan2(-v.x, -v.z);
            pitch = Mathf.Sqrt(v.x * v.x + v.z * v.z);
            roll = Mathf.Atan2(v.y, pitch);
            pitch = 0f;
        }
        else
        {
            yaw = 0f;
            roll = (v.y > 0f) ? Mathf.PI / 2f : -Mathf.PI / 2f;
            pitch = 0f;
        }
        return new Vector3(yaw * Mathf.Rad2Deg, roll * Mathf.Rad2Deg, pitch * Mathf.Rad2Deg);
    }

    /// <summary>
    /// True when any wheel touches the ground; the airborne helpers rely on this.
    /// </summary>
    public bool WheelOnGround()
    {
        for (int i = 0; i < allWheels.Length; i++)
        {
            if (allWheels[i].Collider.onGround)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true while allWheels is still null, that is before Start.
    /// </summary>
    public bool AllWheelsOnGround()
    {
        if (allWheels != null)
        {
            for (int i = 0; i < allWheels.Length; i++)
            {
                if (allWheels[i].Collider.onGround == false)
                {
                    return false;
                }
            }
        }

        return true;
    }

    public bool Grounded { get; private set; }
    public bool IsRolledOver { get; private set; }

    /// <summary>
    /// Plain mean of the wheels' slipVelo values.
    /// </summary>
    public float slipVelo
    {
        get
        {
            float avg = 0f;

            foreach (Wheel wheel in allWheels)
            {
                avg += wheel.Collider.slipVelo / allWheels.Length;
            }

            return avg;
        }
    }

    /// <summary>
    /// Largest absolute wheel slip ratio. It is only computed above 1 m/s, or when the engine is
    /// above MinRPM in a gear other than 1; otherwise it returns 0.
    /// </summary>
    public float slipRatio
    {
        get
        {
            float slip = 0f;
            if (GetSpeedMPS() > 1f || (powertrain.rpm > powertrain.MinRPM && powertrain.gear != 1))
            {
                float wheelSlip = 0f;
                foreach (Wheel wheel in allWheels)
                {
                    wheelSlip = Mathf.Abs(wheel.Collider.slipRatio);
                    if (wheelSlip > slip)
                    {
                        slip = wheelSlip;
                    }
                }
            }

            return slip;
        }
    }

    /// <summary>
    /// Sum of the wheels' slip divided by 4, which is the mean for a four-wheel car; UpdateSounds
    /// sends its absolute value to the ground Slide parameter.
    /// </summary>
    public float maxSlip
    {
        get
        {
            float avg = 0f;
            foreach (Wheel wheel in allWheels)
            {
                avg += wheel.Collider.slip;
            }

            return avg / 4f;
        }
    }

    /// <summary>
    /// Sum of the wheels' longitudinal slip divided by 4.
    /// </summary>
    public float avgLongSlip
    {
        get
        {
            float avg = 0f;
            foreach (Wheel wheel in allWheels)
            {
                avg += wheel.Collider.longslip;
            }

            return avg / 4f;
        }
    }

    /// <summary>
    /// Sum rather than mean, so with several wheels in water it can exceed any single wheel's
    /// value.
    /// </summary>
    public float Water
    {
        get
        {
            float sum = 0f;
            foreach (Wheel wheel in allWheels)
            {
                sum += wheel.Collider.water;
            }

            return sum;
        }
    }

    /// <summary>
    /// Largest absolute per-frame compression change among all wheels, used to pick the impact
    /// sound band.
    /// </summary>
    public float MaxDeltaSpring
    {
        get
        {
            float maxDelta = 0f;
            foreach (Wheel wheel in allWheels)
            {
                if (maxDelta < Mathf.Abs(wheel.Collider.deltacompression))
                {
                    maxDelta = Mathf.Abs(wheel.Collider.deltacompression);
                }
            }

            return maxDelta;
        }
    }


    public float GetSpeedMPS()
    {
        return rigidbody.velocity.magnitude;
    }

    public float GetSpeedKMPH()
    {
        // Converts m/s to km/h; for example, 20 m/s gives 72.
        return rigidbody.velocity.magnitude * 3.6f;
    }

    /// <summary>
    /// Height of the car's origin above the bottom of wheel 0: with the wheel centre at local y
    /// -0.3 and a radius of 0.35 the result is 0.65.
    /// </summary>
    public float GetPivotHeight()
    {
        if (Started)
        {
            return allWheels[0].Collider.radius - transform.InverseTransformPoint(allWheels[0].WheelGraphic.position).y;
        }
        return 0f;
    }

    private void OnCollisionEnter(Collision collInfo)
    {
        if (CollisionEnter != null) CollisionEnter(collInfo);
        // Strength is the first contact's normal component of the relative velocity divided by 10;
        // a 15 m/s head-on hit gives 1.5. Only positive values queue a crash sound.
        float strg = Mathf.Max(0, Vector3.Dot(collInfo.contacts[0].normal, collInfo.relativeVelocity)) / 10f;

        if (strg > 0)
        {
            force = strg;
            collide = true;
            collide_sensor = true;
        }
    }

    private void OnCollisionExit(Collision collinfo)
    {
        // The sensor is cleared on any exit, even when other contacts remain.
        if (CollisionExit != null) CollisionExit(collinfo);

        collide_sensor = false;
    }

    private void OnCollisionStay(Collision collinfo)
    {
        if (CollisionStay != null) CollisionStay(collinfo);

        // Only the first contact point is checked; a terrain contact there counts as grounded
        // rather than as a collision.
        if (collinfo.contacts[0].thisCollider is TerrainCollider ||
           collinfo.contacts[0].otherCollider is TerrainCollider)
        {
            Grounded = true;
            collide_sensor = false;
        }
        else
        {
            collide_sensor = true;
        }
    }
    void ApplyCollisionHelperForce(Vector3 hitPoint)
    {
        if (Time.time - lastCollisionHelp > 0.5f)
        {
            lastCollisionHelp = Time.time;

            float hitX = Mathf.Clamp(transform.InverseTransformPoint(hitPoint).x, -1f, 1f);
            float sign = Mathf.Sign(hitX);
            float absHitX = Mathf.Abs(hitX);
            sign = -sign * (1f - absHitX);
            rigidbody.AddForce(transform.right * rigidbody.mass * 8f * sign, ForceMode.Impulse);
        }
    }

    /// <summary>
    /// Zeroes all inputs and wheel spin and requests a one-step stop in the next FixedUpdate.
    /// steerRatioGoal is left as it was, so steering eases back toward it, and car_stopped holds
    /// full brake until new input arrives.
    /// </summary>
    public void reset()
    {
        car_stopped = stop_rigidbody = true;
        Throttle = 0;
        ThrottleSign = 0f;
        Brake = 0;
        backward = 0f;
        ActualThrottle = 0f;
        ActualSteerAngle = 0;
        Handbrake = 0;

        if (allWheels != null)
        {
            for (int i = 0; i < allWheels.Length; ++i)
            {
                allWheels[i].Collider.angularVelocity = 0f;
            }
        }
    }

    /// <summary>
    /// Forwards the flag to the powertrain and every wheel. Enabling it also cancels the body's
    /// linear and angular velocity at once through VelocityChange.
    /// </summary>
    public void StartMode(bool enable)
    {
        powertrain.StartMode(enable);
        foreach (Wheel wheel in allWheels)
        {
            wheel.Collider.StartMode(enable);
        }

        if (enable)
        {
            rigidbody.AddForce(-rigidbody.velocity, ForceMode.VelocityChange);

            rigidbody.AddTorque(-rigidbody.angularVelocity, ForceMode.VelocityChange);
        }
    }

    void Rescue()
    {
        if (Vector3.Dot(new Vector3(0f, 1f, 0f), transform.up) < -0.9)
        {
            Vector3 F = (transform.right + transform.up) * rigidbody.mass * Physics.gravity.y;
            rigidbody.AddForceAtPosition(F, transform.position + transform.up);
        }
        else
        {
            Vector3 F = new Vector3(0f, rigidbody.mass * -Physics.gravity.y, 0f);
            rigidbody.AddForceAtPosition(F, transform.position + transform.up);
        }
    }

    /// <summary>
    /// Releases every FMOD instance this car created.
    /// </summary>
    void OnDestroy()
    {
        DestroySounds();
    }

    /// <summary>
    /// Keeps a pair of wheels and the rest positions of their graphics in the axle's parent space,
    /// captured at construction in Start; UpdateWheelGraphics lowers these points by each wheel's
    /// SpringFactor.
    /// </summary>
    private class Axle
    {
        public Vector3 CenterInCarSpace;
        public Transform transform;
        public Wheel[] Wheels;
        public Vector3 Left;
        public Vector3 Right;

        public Axle(Transform car, Transform axle, Wheel leftWheel, Wheel rightWheel)
        {
            transform = axle;
            Wheels = new Wheel[] { leftWheel, rightWheel };
            // Left and Right are only captured when an axle mesh exists; UpdateWheelGraphics uses
            // them only in that case.
            if (axle != null)
            {
                Left = transform.parent.InverseTransformPoint(leftWheel.WheelGraphic.position);
                Right = transform.parent.InverseTransformPoint(rightWheel.WheelGraphic.position);
            }
            Vector3 L = car.InverseTransformPoint(leftWheel.Collider.transform.position);
            Vector3 R = car.InverseTransformPoint(rightWheel.Collider.transform.position);

            CenterInCarSpace = (L + R) / 2f;
        }
    }
    private class Bucka
    {
        public float height;
        public float width;

        public float currDist;

        public float nextBuckaDist;

        public float d;
    }
    /// <summary>
    /// Drives one suspension arm animation from its wheel's extension.
    /// </summary>
    private class Arm
    {
        public AnimationControl ac;
        public Wheel wheel;
        float lastState = float.MaxValue;
        float springOutSpeed = 5f;
        public Arm(Transform graphics, Wheel w)
        {
            ac = graphics.GetComponent<AnimationControl>();
            wheel = w;
        }

        /// <summary>
        /// Extension is 1 - compression. It may fall at once but rises by at most springOutSpeed
        /// per second: from 0.2 to 0.8 in a 0.02 s frame it reaches only 0.3. lastState starts at
        /// float.MaxValue, so the first call passes its value through unchanged.
        /// </summary>
        public void UpdateSpring()
        {
            float snew = 1f - wheel.Collider.compression;

            if (snew > lastState)
            {
                snew = lastState + Mathf.Min(snew - lastState, Time.deltaTime * springOutSpeed);
            }

            ac.AnimState = snew;

            lastState = snew;
        }
    }
    /// <summary>
    /// Value copy of one emitter's setup, stored in the Wheel lists. material is a per-renderer
    /// instance, so the UV written in UpdateParticleRates affects only that emitter, and base_rate
    /// keeps the prefab's original emission rate.
    /// </summary>
    public struct sParticleSystem
    {
        public ParticleSystem system;
        public Vector3 base_pos;
        public float base_rate;
        public Material material;
        public sParticleSystem(ParticleSystem s)
        {
            system = s;
            material = system.renderer.material;
            base_rate = s.emissionRate;
            base_pos = s.transform.parent.localPosition;
        }
    };
}
