using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DrivingTests
{
    /// <summary>A quick race on GreenFields through the menus, the garage and the loading screen; the given
    /// setup steps in the quick race menu, then the control scheme; waits the given seconds on the map.</summary>
    static DriverPlayer QuickRace(string setup, InputType scheme, float wait)
    {
        return Play.QuickRace(setup, wait, scheme).PlayerVehicle;
    }

    /// <summary>A free ride, racing.</summary>
    static DriverPlayer FreeRide(InputType scheme = InputType.TouchAll)
    {
        DriverPlayer player = QuickRace("click QuickRace.OnGameModeChange -1", scheme, 4f);
        Assert.Equal(GameState.Racing, GameLogic.Instance.GameState);
        return player;
    }

    /// <summary>The latest sound made of the event.</summary>
    static FMOD.Studio.EventInstance Sound(string path)
    {
        return FMOD.Studio.System.Instances.Last(e => e.Path == path);
    }

    static void Hold(params KeyCode[] keys)
    {
        foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow })
            Input.SetKey(key, keys.Contains(key));
    }

    [Fact]
    public void FreeRideDrivesToTheTargetWhichThenMovesToAnotherPoint()
    {
        DriverPlayer player = FreeRide();
        Transform[] points = GameLogic.Instance.GetComponent<GameModeFreeRide>().Checkpoints;
        Transform first = player.Target;
        Assert.Contains(first, points);
        float distance = Vector3.Distance(player.transform.position, first.position);
        Play.Steps("drive 3");
        Assert.True(Vector3.Distance(player.transform.position, first.position) < distance - 10f);
        Play.Steps("drive 6");
        Assert.NotSame(first, player.Target);
        Assert.Contains(player.Target, points);
    }

    [Fact]
    public void ArrowKeysDriveTheCarAheadAndTurnItWithTheMotorHeard()
    {
        DriverPlayer player = FreeRide();
        Transform car = player.transform;
        Vector3 start = car.position, ahead = car.forward;
        Hold(KeyCode.UpArrow);
        Play.Steps("wait 2");
        Assert.True(Vector3.Dot(car.position - start, ahead) > 5f);
        FMOD.Studio.EventInstance motor = Sound("event:/CarSounds/Motor");
        Assert.True(motor.GetParameterValue("RPM") > 2000f);
        Assert.Equal(1f, motor.GetParameterValue("Load"));
        Assert.True(Sound("event:/CarSounds/Ground").GetParameterValue("Speed") > 0f);

        foreach (var (key, way) in new[] { (KeyCode.LeftArrow, -1f), (KeyCode.RightArrow, 1f) })
        {
            ahead = car.forward;
            Hold(KeyCode.UpArrow, key);
            Play.Steps("wait 1");
            Assert.True(Vector3.Cross(ahead, car.forward).y * way > 0.2f);
            // the front wheel inside the turn steers the more, either way
            WheelPhysics[] front = car.GetComponentsInChildren<WheelPhysics>().Where(w => w.SteerWheel).ToArray();
            Assert.True(front.Single(w => w.Right == way > 0).steeringAngle * way > front.Single(w => w.Right != way > 0).steeringAngle * way);
        }
        Hold();
    }

    [Fact]
    public void AiDriversOfTheCareerFreeRideMakeTheirWayToTheirTargets()
    {
        Play.Start();
        Play.Steps("click LanguageSelector.OnSelect click MenuLogic.OnBackMenu");
        PlayerProfile.Instance.CareerStageUnlocked = 3;
        PlayerProfile.Instance.Coins = CareerSettings.Instance.Career[3].EventPrize;
        Play.Steps("click MenuLogic.OnShowMenu CareerMenu wait 0.1 click Career.OnCareerEventChange 3 click Career.OnNext MenuLogic " +
            "wait 0.1 click Garage.OnStart click MenuLogic.OnStartGame wait 1 wait 4");
        List<Driver> ai = GameLogic.Instance.vehicles.Where(v => v.getType() == DriverType.Computer).ToList();
        Assert.Equal(3, ai.Count);
        var targets = ai.Select(d => d.Target).ToList();
        var distances = ai.Select(d => Vector3.Distance(d.transform.position, d.Target.position)).ToList();
        Play.Steps("wait 3");
        for (int i = 0; i < ai.Count; i++)
            Assert.True(ai[i].Target != targets[i] || Vector3.Distance(ai[i].transform.position, targets[i].position) < distances[i] - 20f);
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void CarCameraChasesCyclesHoodRoofChaseRollsInTheAirAndTiltsWithTheDevice()
    {
        DriverPlayer player = FreeRide(InputType.TouchAutoGas);
        CarCamera camera = player.GetComponentInChildren<CarCamera>();
        Transform view = Camera.main.transform;
        Vector3 seen = player.transform.InverseTransformPoint(view.position);
        Assert.Equal(CarCamera.CameraType.Chase, camera.Type);
        Assert.True(seen.z < -3f && seen.y > 1f);
        Assert.True(Vector3.Dot(view.forward, player.transform.position - view.position) > 0f);

        foreach (var (type, mount) in new[] { (CarCamera.CameraType.Hood, "hoodcam"), (CarCamera.CameraType.Roof, "roofcam") })
        {
            Play.Steps("click GameLogic.OnCameraChange wait 0.1");
            Assert.Equal(type, camera.Type);
            Assert.Equal(type, PlayerProfile.Instance.LastCamera);
            Assert.True(Vector3.Distance(camera.transform.Find(mount).position, view.position) < 0.01f);
        }
        Play.Steps("click GameLogic.OnCameraChange wait 0.1");
        Assert.Equal(CarCamera.CameraType.Chase, PlayerProfile.Instance.LastCamera);

        // a jump: the view rolls once the car has flown a while
        player.rigidbody.velocity += Vector3.up * 10f;
        Play.Steps("wait 1.3");
        Assert.False(player.GetComponent<CarControl>().WheelOnGround());
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(0f, view.eulerAngles.z)), 1f, 15f);

        // tilting the screen in a tilt scheme tilts the view with the device
        PlayerProfile.Instance.InputType = InputType.GyroAutoGas;
        PlayerProfile.Instance.ScreenTilt = true;
        Input.acceleration = new Vector3(0.3f, -0.95f, 0f);
        Play.Steps("wait 2");
        Assert.InRange(Mathf.DeltaAngle(0f, view.eulerAngles.z), -18f, -17f);
    }

    [Fact]
    public void SceneryOfTheMapRunsParticlesTurbinesMeshCopiesAndTreesOnEveryTile()
    {
        FreeRide();
        Transform objects = Resources.FindObjectsOfTypeAll<ParticleAnimation>().Single(p => p.gameObject.activeInHierarchy).transform.parent;
        ParticleSystem smoke = objects.GetComponentInChildren<ParticleSystem>();
        var rates = new List<float>();
        for (int i = 0; i < 600; i++)
        {
            PlayerLoop.Frame();
            rates.Add(smoke.emissionRate);
        }
        // start (rising), run (full), stop (falling), pause (none), and round again
        Assert.Contains(0f, rates);
        Assert.Contains(10f, rates);
        Assert.Contains(rates.Zip(rates.Skip(1), (a, b) => b - a), d => d > 0f && d < 1f);
        Assert.Contains(rates.Zip(rates.Skip(1), (a, b) => b - a), d => d < 0f && d > -1f);

        Assert.InRange(objects.GetComponentInChildren<WindTurbine>().animation["Take 001"].time, 0.01f, 1.5f);
        MeshInstance fence = objects.GetComponentInChildren<MeshInstance>();
        Mesh copy = fence.GetComponent<MeshFilter>().mesh;
        Assert.NotSame(fence.InstancedMesh, copy);
        Assert.Equal(fence.InstancedMesh.vertices, copy.vertices);

        // the reference terrain's one tree stands on each of the nine tiles, with its collider
        Transform[] tiles = GameLogic.Instance.GetComponentsInChildren<MeshCollider>().Select(c => c.transform).ToArray();
        Assert.Equal(9, tiles.Length);
        foreach (Transform tile in tiles)
        {
            CapsuleCollider tree = tile.GetComponentsInChildren<CapsuleCollider>().Single();
            Assert.Equal("Tree_Slice_9", tree.transform.parent.name);
            Assert.Equal("Bark (Instance)", tree.transform.parent.GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.Equal(tile.position + new Vector3(150f, 5f, 350f), tree.transform.position);
        }
    }

    [Fact]
    public void GearsShiftUpAsTheRevsRiseWithAClutchingMomentAndDownWhenBrakingToReverse()
    {
        DriverPlayer player = FreeRide();
        Powertrain powertrain = player.GetComponent<Powertrain>();
        var gears = new List<int>();
        var revs = new List<float>();
        Hold(KeyCode.UpArrow);
        for (int i = 0; i < 120; i++)
        {
            PlayerLoop.Frame();
            gears.Add(powertrain.gear);
            revs.Add(powertrain.rpm);
            Assert.InRange(powertrain.rpm, powertrain.MinRPM, 6500f);
            if (powertrain.Clutching)
                Assert.All(player.GetComponentsInChildren<WheelPhysics>(), w => Assert.Equal(0f, w.driveTorque));
        }
        Assert.Equal(new[] { 0, 1, 2, 3 }, gears.Distinct());
        int shift = gears.IndexOf(2);
        Assert.True(revs[shift - 1] > 5500f);
        Assert.True(revs[shift + 5] < 4500f);

        // braking: down through the gears as the revs fall, then reverse once stopped
        gears.Clear();
        Vector3 ahead = player.transform.forward;
        Hold(KeyCode.DownArrow);
        for (int i = 0; i < 100; i++)
        {
            PlayerLoop.Frame();
            gears.Add(powertrain.gear);
        }
        Play.Steps("wait 1");
        Hold();
        Assert.Equal(new[] { 3, 2, 1, -1 }, gears.Distinct());
        Assert.True(Vector3.Dot(player.rigidbody.velocity, ahead) < -2f);
    }

    [Fact]
    public void SuspensionPushesBackHarderTheFurtherItIsPressedAndAJoltIsHeard()
    {
        DriverPlayer player = QuickRace("click QuickRace.OnGameModeChange -1", InputType.TouchAll, 1.5f);
        WheelPhysics[] wheels = player.GetComponentsInChildren<WheelPhysics>();
        Assert.All(wheels, w => Assert.InRange(w.compression, 0.45f, 0.55f));
        Assert.All(player.GetComponentsInChildren<AnimationControl>(), arm => Assert.InRange(arm.AnimState, 0.45f, 0.55f));
        Assert.True(player.GetComponentInChildren<ParticleSystem>().enableEmission);
        FMOD.Studio.EventInstance impact = Sound("event:/CarSounds/Impacts");
        int impacts = impact.StartCount;

        var kicks = new List<float>();
        foreach (float press in new[] { 0.05f, 0.1f })
        {
            Play.Steps("wait 1.2");
            Assert.InRange(player.rigidbody.velocity.y, -0.05f, 0.05f);
            player.transform.position += Vector3.down * press;
            Play.Steps("wait 0.02");
            Assert.All(wheels, w => Assert.InRange(w.compression, 0.5f + press / 0.3f - 0.05f, 0.5f + press / 0.3f + 0.05f));
            kicks.Add(player.rigidbody.velocity.y);
        }
        Assert.True(kicks[1] > kicks[0] && kicks[0] > 0.1f);
        Assert.Equal(impacts + 2, impact.StartCount);

        Play.Steps("wait 1.2");
        player.transform.position += Vector3.up * 0.1f;
        Play.Steps("wait 0.02");
        Assert.All(wheels, w => Assert.InRange(w.compression, 0.1f, 0.25f));
        Assert.True(player.rigidbody.velocity.y < 0f);
    }

    [Fact]
    public void RolledCarsCrashAndAreRescuedTheAiByItselfThePlayerByTheRescueButton()
    {
        DriverPlayer player = QuickRace("click QuickRace.OnGameModeChange 1 click QuickRace.OnGameModeChange 1 " +
            "click QuickRace.OnOpponentsChange -1 click QuickRace.OnOpponentsChange -1", InputType.TouchAll, 4f);
        Driver ai = GameLogic.Instance.vehicles.Single(v => v.getType() == DriverType.Computer);
        Play.Steps("wait 1");
        int crashes = FMOD.Studio.System.Instances.Where(e => e.Path == "event:/CarSounds/Crashes").Sum(e => e.StartCount);
        foreach (Driver car in new[] { ai, player })
        {
            car.transform.rotation = Quaternion.AngleAxis(180f, car.transform.forward) * car.transform.rotation;
            car.transform.position += Vector3.up * 2f;
        }
        Play.Steps("wait 1");
        Assert.True(player.transform.up.y < -0.9f);
        Assert.True(FMOD.Studio.System.Instances.Where(e => e.Path == "event:/CarSounds/Crashes").Sum(e => e.StartCount) >= crashes + 2);
        GameLogic.Instance.Rescue.onClick.Invoke();
        Assert.True(player.transform.up.y > 0.99f);
        Assert.Equal(Vector3.zero, player.rigidbody.velocity);
        Vector3 way = player.Target.position - player.transform.position;
        way.y = 0f;
        Assert.True(Vector3.Dot(player.transform.forward, way.normalized) > 0.99f);

        Play.Steps("wait 3");
        Assert.True(ai.transform.up.y < -0.9f);
        Play.Steps("wait 2");
        Assert.True(ai.transform.up.y > 0.9f);
        Play.Steps("wait 2");
        Assert.True(ai.rigidbody.velocity.magnitude > 3f);
        Assert.DoesNotContain("Exception", Play.Log.ToString());
    }

    [Fact]
    public void EachControlSchemeTurnsKeysTouchesAndTiltIntoThrottleAndSteering()
    {
        DriverPlayer player = FreeRide();
        CarControl car = player.GetComponent<CarControl>();
        float w = Screen.width;
        // scheme, touches (as shares of the screen's width), tilt, keys => throttle, steering
        var cases = new (InputType, float[], float, KeyCode[], float, float)[]
        {
            (InputType.TouchAll, new float[0], 0f, new KeyCode[0], 0f, 0f),
            (InputType.TouchAll, new[] { 0.1f }, 0f, new KeyCode[0], 0f, -1f),
            (InputType.TouchAll, new[] { 0.4f }, 0f, new KeyCode[0], 0f, 1f),
            (InputType.TouchAll, new[] { 0.1f, 0.8f }, 0f, new KeyCode[0], 1f, -1f),
            (InputType.TouchAll, new float[0], 0.5f, new[] { KeyCode.UpArrow, KeyCode.RightArrow }, 1f, 1f),
            (InputType.TouchAutoGas, new float[0], 0f, new KeyCode[0], 1f, 0f),
            (InputType.TouchAutoGas, new[] { 0.4f }, 0f, new KeyCode[0], 1f, -1f),
            (InputType.TouchAutoGas, new[] { 0.6f }, 0f, new KeyCode[0], 1f, 1f),
            (InputType.TouchAutoGas, new float[0], 0f, new[] { KeyCode.DownArrow }, -1f, 0f),
            (InputType.GyroTouchGas, new[] { 0.2f }, 0.5f, new KeyCode[0], 0f, 0.5f),
            (InputType.GyroTouchGas, new[] { 0.8f }, 0.5f, new KeyCode[0], 1f, 0.5f),
            (InputType.GyroAutoGas, new float[0], -0.4f, new KeyCode[0], 1f, -0.4f),
            (InputType.GyroAutoGas, new float[0], -0.4f, new[] { KeyCode.LeftArrow }, 1f, -1f),
        };
        foreach (var (scheme, touches, tilt, keys, throttle, steering) in cases)
        {
            PlayerProfile.Instance.InputType = scheme;
            Input.touches = touches.Select(x => new Touch { position = new Vector2(x * w, 100f) }).ToArray();
            Input.acceleration = new Vector3(tilt, -1f, 0f);
            Hold(keys);
            PlayerLoop.Frame();
            Assert.Equal((throttle, steering), (car.ActualThrottle, car.SteerRatioGoal));
        }

        Hold();
        PlayerProfile.Instance.TiltSensitivity = 1.5f;
        Input.acceleration = new Vector3(0.2f, -1f, 0f);
        PlayerLoop.Frame();
        Assert.Equal(0.3f, car.SteerRatioGoal, 4);
    }
}
