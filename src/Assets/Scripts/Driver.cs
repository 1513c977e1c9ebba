using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the race knows of a car and who drives it (the player or the AI): score, laps, targets,
/// and the controls it hands to the car's CarControl.
/// </summary>
public abstract class Driver : MonoBehaviour
{
	public string identifier;
	public string carName;

	public int Score;
	public int currentLap;
	public int RacePosition;
	public int LastCheckpointIndex = -1;
	public bool isRacing = true;
	public bool KnockedOut;
	public float time;
	public float lastPickupTime;
	public float DistanceTraveled;

	public Transform Target;
	public Transform prevTarget;
	public Transform nextTarget;
	public Gate lastGate;

	public bool need_path;
	public bool hasCollectibleTarget;
	public float baseLevel;

	protected float currentLevel;
	protected float kr;
	protected bool drive;
	protected bool race_initialized;
	protected float spline_travel;
	protected CurvySpline spline;
	protected GameModeCollector collector;

	private CarControl carController;
	private int passedCheckpoint = -1;
	private Vector3 passedPosition;
	private float passedDistance;
	private float rescueTimer;

	protected CarControl CarController
	{
		get
		{
			if (carController == null)
			{
				carController = GetComponent<CarControl>();
			}
			return carController;
		}
	}

	protected virtual void Awake()
	{
		if (GameLogic.Instance != null)
		{
			GameLogic.Instance.GameStateChangedHandler += OnGameStateChanged;
		}
	}

	protected virtual void Start()
	{
		if (spline == null)
		{
			spline = FindObjectOfType<CurvySpline>();
		}
	}

	protected virtual void Reset()
	{
	}

	protected virtual void OnDestroy()
	{
		if (GameLogic.Instance != null)
		{
			GameLogic.Instance.GameStateChangedHandler -= OnGameStateChanged;
		}
	}

	private void OnGameStateChanged(GameState state)
	{
		switch (state)
		{
			case GameState.Starting:
				drive = false;
				time = 0f;
				lastPickupTime = 0f;
				DistanceTraveled = 0f;
				passedCheckpoint = -1;
				passedDistance = 0f;
				rescueTimer = 0f;
				need_path = true;
				if (spline == null)
				{
					spline = FindObjectOfType<CurvySpline>();
				}
				if (CarController != null)
				{
					CarController.force_stop = false;
				}
				Reset();
				break;
			case GameState.Racing:
				drive = true;
				break;
		}
	}

	public abstract DriverType getType();

	public void Throttle(float value)
	{
		CarController.ActualThrottle = value;
	}

	public void Steer(float value)
	{
		CarController.SteerRatioGoal = value;
	}

	public void HandBrake(float value)
	{
		CarController.Handbrake = value;
	}

	public void ForceStop()
	{
		Throttle(0f);
		CarController.force_stop = true;
	}

	// Brake on steer: how much the car brakes itself when it slides in a turn.
	public void SetBoS(float value)
	{
		CarController.brakeOnSteer = value;
	}

	// Steps spline_travel to the nearest point of the spline within ten metres of where it was.
	protected void StepSplineTravel()
	{
		if (spline == null)
		{
			return;
		}
		float metre = 1f / Mathf.Max(1f, spline.Length);
		float from = spline_travel;
		float nearest = float.MaxValue;
		for (int i = -10; i <= 10; i++)
		{
			float tf = Mathf.Repeat(from + i * metre, 1f);
			float distance = (spline.InterpolateFast(tf) - transform.position).sqrMagnitude;
			if (distance < nearest)
			{
				nearest = distance;
				spline_travel = tf;
			}
		}
	}

	// In track lengths: laps done, plus the way from the first checkpoint over the checkpoints passed
	// and toward the next one.
	protected void CalculateDistanceTraveled()
	{
		if (LastCheckpointIndex < 0 || prevTarget == null || Target == null)
		{
			DistanceTraveled = 0f;
			return;
		}
		if (LastCheckpointIndex != passedCheckpoint)
		{
			passedDistance = LastCheckpointIndex == 0 ? 0f : passedDistance + Vector3.Distance(passedPosition, prevTarget.position);
			passedCheckpoint = LastCheckpointIndex;
			passedPosition = prevTarget.position;
		}
		float segment = Vector3.Distance(prevTarget.position, Target.position);
		float progress = Mathf.Clamp(segment - Vector3.Distance(transform.position, Target.position), 0f, segment);
		DistanceTraveled = Mathf.Max(0, currentLap - 1) + (passedDistance + progress) / LapLength();
	}

	// The track's length, and on a circuit the way from the last checkpoint back to the first too.
	private float LapLength()
	{
		List<CheckPoint> circuit = null;
		if (GameLogic.Instance.GameMode == GameMode.Race)
		{
			circuit = GameLogic.Instance.GetComponent<GameModeCircuitRace>().Checkpoints;
		}
		else if (GameLogic.Instance.GameMode == GameMode.Knockout)
		{
			circuit = GameLogic.Instance.GetComponent<GameModeKnockout>().Checkpoints;
		}
		float closing = circuit != null && circuit.Count > 1 ? Vector3.Distance(circuit[circuit.Count - 1].transform.position, circuit[0].transform.position) : 0f;
		return Mathf.Max(1f, GameLogic.Instance.trackLength + closing);
	}

	// Upside down or hardly moving for five seconds while racing.
	protected bool NeedRescue()
	{
		if (!drive || !isRacing || KnockedOut)
		{
			rescueTimer = 0f;
			return false;
		}
		bool stuck = Vector3.Dot(transform.up, Vector3.up) < 0.3f || rigidbody.velocity.sqrMagnitude < 1f;
		rescueTimer = stuck ? rescueTimer + Time.deltaTime : 0f;
		return rescueTimer > 5f;
	}

	// Puts the car back on its wheels where it is, facing its target.
	public void Rescue()
	{
		rescueTimer = 0f;
		Vector3 position = transform.position;
		Vector3 forward = Target != null ? Target.position - position : transform.forward;
		forward.y = 0f;
		if (forward.sqrMagnitude < 0.01f)
		{
			forward = Vector3.forward;
		}
		position.y = GameLogic.Instance.TerrainManager.GetHeight(position.x, position.z) + 1f;
		transform.position = position;
		transform.rotation = Quaternion.LookRotation(forward);
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		CarController.reset();
		need_path = true;
	}
}
