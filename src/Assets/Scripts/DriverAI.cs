/*
 * Drives a computer-controlled car each frame in one of two modes: following the track spline
 * (driveMode 1) or following a NavMesh path toward a target (driveMode 0). Update advances race
 * time and distance, then calls DriveOnSpline or DriveFree, then refreshes the nearby-opponent
 * lists and triggers a rescue when needed. Both modes compute THR and STR and let OpponentAction
 * override them using the opp_left/opp_right lists filled by UpdateOpponents on the previous
 * frame. DriveOnSpline drops to free mode when speed collapses or the car overshoots its target,
 * and DriveFree paths back toward the spline, returning to mode 1 once within 3 horizontal units
 * of backPoint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class DriverAI : Driver
{
	private NavMeshAgent agent;

	/// <summary>
	/// Reused by every GetPath call and cleared before each calculation.
	/// </summary>
	private NavMeshPath path = new NavMeshPath();

	/// <summary>
	/// Bit flags: 1 is set when a left opponent is roughly alongside (fwd between -3 and 1), 2 for
	/// the right side; only Reset clears them.
	/// </summary>
	private int surrounding;

	private float param1 = 2f;

	private float param2 = 1f;

	private float param3 = 0.5f;

	private float param4 = 0.5f;

	private float param2_spline = 1f;

	private float kedvezmeny = 1f;

	private float collector_timing = 1f;

	private float speedlimit_level = 0.95f;

	/// <summary>
	/// Sideways and forward distance window used by opponent filtering and the stuck checks.
	/// </summary>
	private float radius = 5f;

	private float stuck;

	/// <summary>
	/// Throttle held while stuck_by is set; OpponentAction returns it unchanged until the blocking
	/// opponent moves out of range.
	/// </summary>
	private float stuck_dir;

	private float off_track;

	private List<NavPoint> navpoints = new List<NavPoint>();

	/// <summary>
	/// Index of the current waypoint in navpoints; GetPath sets it to 1, so CheckOnTrack can always
	/// read the previous point.
	/// </summary>
	private int way_point_idx;

	private float timer;

	private Vector3 last_pos;

	private Vector3 backward_from;

	private bool backward;

	private List<Opponent> opponents = new List<Opponent>();

	private List<Opponent> opp_left = new List<Opponent>();

	private List<Opponent> opp_right = new List<Opponent>();

	private OpponentComparer comp = new OpponentComparer();

	/// <summary>
	/// Opponent that caused a blocked situation; it passes every filter in UpdateOpponents, and
	/// while set OpponentAction only manages reversing.
	/// </summary>
	private Opponent stuck_by;

	private float[] seg_lengths;

	private bool avoid;

	private float stuck_time = 2f;

	private List<NavPoint> racePoints;

	private Vector3 backPoint;

	[HideInInspector]
	public byte driveMode;

	private float THR;

	private float STR;

	private float prev_t;

	private float prev_t2;

	private float save_time;

	private float prev_vel;

	private float prev_mt;

	/// <summary>
	/// Reason DriveOnSpline left the spline: 1 for a sudden slowdown, 2 for overshooting Target;
	/// DriveFree uses it to pick backPoint.
	/// </summary>
	private int ERROR;

	private int collector_item_search_attempt;

	/// <summary>
	/// Seconds DriveFree holds the car still before navigating; set through SetNavigatorDelay.
	/// </summary>
	private float navigator_delay;

	private float navigator_timer;

	/// <summary>
	/// Unsubscribes itself so it runs once per subscription, and requests a new path on the next
	/// DriveFree pass.
	/// </summary>
	public void OnVehicleHitCollectibleTrigger(Collectible m, Driver driver)
	{
		m.CollectibleHandler -= OnVehicleHitCollectibleTrigger;
		need_path = true;
	}
	
	protected override void Start ()
	{
		base.Start();
		// The agent is a separate object; GetPath warps it to the car only to compute paths, it
		// never moves the car.
		agent = ((GameObject)Instantiate(GameLogic.Instance.navMeshAgentPrefab)).GetComponent<NavMeshAgent>();
		agent.transform.name = name + "'s navigator";
		collector = GameLogic.Instance.transform.GetComponent<GameModeCollector>();
		driveMode = 0;
		if (spline != null)
		{
			driveMode = 1;
		}
	}

	/// <summary>
	/// Interpolates each tuning value linearly between a low and a high end with t = diff / 6, so
	/// diff 0 gives the low ends and 6 the high ends; e.g. diff 3 gives param2 = 0.5 + 0.5 * 0.5 =
	/// 0.75. Values above 6 extrapolate past the high ends.
	/// </summary>
	public void SetLevel(float diff)
	{
		var param1_low = 1f;
		var param1_high = 2f;
		var param2_low = 0.5f;
		var param2_high = 1f;
		var param3_low = 0.8f;
		var param3_high = 0.5f;
		var param4_low = 0.5f;
		var param4_high = 0.7f;
		var param2_spline_low = 0.6f;
		var param2_spline_high = 1f;
		var collector_timing_low = 2f;
		var collector_timing_high = 0f;
		var speedlimit_low = CareerSettings.Instance.min_speed_limit;
		var speedlimit_high = CareerSettings.Instance.max_speed_limit;
		var kr_low = 2f;
		var kr_high = 0.1f;
		var bos_high = 6f;
		
		var t = diff / bos_high;

		this.param1 = param1_low + (param1_high - param1_low) * t;
		this.param2 = param2_low + (param2_high - param2_low) * t;
		this.param3 = param3_low + (param3_high - param3_low) * t;
		this.param4 = param4_low + (param4_high - param4_low) * t;
		this.param2_spline = param2_spline_low + (param2_spline_high - param2_spline_low) * t;
		collector_timing_low = collector_timing_low + (collector_timing_high - collector_timing_low) * t;
		this.speedlimit_level = speedlimit_low + (speedlimit_high - speedlimit_low) * t;
		// collector_timing uses the kr endpoints: diff 3 gives 2 + (0.1 - 2) * 0.5 = 1.05 seconds
		// between collectible searches in DriveFree.
		this.collector_timing = kr_low + (kr_high - kr_low) * t;

		currentLevel = diff;
		SetBoS(0.66f);
	}

	public void SetCollectible(Collectible c)
	{
	}

	public void AddOpponent(Transform vehicle)
	{
		opponents.Add(new Opponent(vehicle));
	}
	
	protected override void Awake ()
	{
		base.Awake();
		last_pos = transform.position;
		need_path = true;
	}
	
	/// <summary>
	/// Restores all per-race state, picks the drive mode from whether a spline exists, and calls
	/// SetLevel last so tuning returns to baseLevel.
	/// </summary>
	protected override void Reset ()
	{
		last_pos = Vector3.zero;
		need_path = true;
		surrounding = 0;
		stuck = 0f;
		stuck_dir = 0f;
		timer = 0f;
		backward = false;
		stuck_by = null;
		Throttle(0f);
		HandBrake(0f);
		Target = null;
		if (spline != null)
		{
			driveMode = 1;
		}
		else
		{
			driveMode = 0;
		}
		prevTarget = null;
		navigator_delay = 0f;
		navigator_timer = 0f;
		spline_travel = 0f;
		prev_t = 0f;
		prev_t2 = 0f;
		save_time = 0f;
		prev_vel = 0f;
		prev_mt = 0f;
		THR = 0f;
		STR = 0f;
		CarController.collide_sensor = false;
		race_initialized = false;
		hasCollectibleTarget = false;
		kr = collector_timing;
		collector_item_search_attempt = 0;
		SetLevel(baseLevel);
	}
	
	/// <summary>
	/// Rebuilds opp_left and opp_right from opponents, storing side, rel_vel and fwd in the car's
	/// local frame for each kept opponent, then sorts each list with comp so index 0 is the one
	/// OpponentAction reacts to.
	/// </summary>
	private void UpdateOpponents ()
	{
		opp_left.Clear();
		opp_right.Clear();
		float velmag = rigidbody.velocity.magnitude;
		Vector3 _velNor = rigidbody.velocity / velmag;
		for (int i = 0; i < opponents.Count; i++)
		{
			Vector3 dif = opponents[i].vehicle.position - transform.position;
			float dist = dif.magnitude;
			float side = Vector3.Dot(transform.right, dif);
			// An opponent more than radius to either side is ignored.
			if (Mathf.Abs(side) > radius && opponents[i] != stuck_by)
			{
				continue;
			}
			float fwd = Vector3.Dot(dif,transform.forward);
			// Ahead beyond both the current speed value and radius is ignored; at speed 12, a car
			// 10 ahead is kept and one 13 ahead is dropped.
			if (fwd > velmag && fwd > radius && opponents[i] != stuck_by)
			{
				continue;
			}
			Vector3 rel = transform.rigidbody.velocity - opponents[i].vehicle.rigidbody.velocity;
			float rel_speed = Vector3.Dot(rel, _velNor);
			// Behind, or ahead beyond radius while closing slower than a quarter of the distance,
			// is dropped unless the closing speed exceeds own speed.
			if (fwd < 0f || (!(rel_speed >= dist * 0.25f) && fwd > radius))
			{
				if (!(rel_speed > rigidbody.velocity.magnitude) && opponents[i] != stuck_by)
				{
					continue;
				}
			}
			if (fwd < 0f && opponents[i] != stuck_by)
			{
				continue;
			}
			opponents[i].side = side;
			opponents[i].rel_vel = rel;
			opponents[i].fwd = fwd;
			// Negative side means left, since side is measured along transform.right.
			if (side < 0f)
			{
				opp_left.Add(opponents[i]);
				if (fwd < 1f && fwd > -3f)
				{
					surrounding |= 1;
				}
			}
			else
			{
				opp_right.Add(opponents[i]);
				if (fwd < 1f && fwd > -3f)
				{
					surrounding |= 2;
				}
			}
		}
		if (opp_left.Count > 0)
		{
			opp_left.Sort(comp);
		}
		if (opp_right.Count > 0)
		{
			opp_right.Sort(comp);
		}
	}

	private bool OpponentActionOnSpline(out Transform v)
	{
		v = null;
		if (opp_left.Count > 0)
		{
			v = opp_left[0].vehicle;
			return true;
		}
		if (opp_right.Count > 0)
		{
			v = opp_right[0].vehicle;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Leaves throttle unchanged unless a case applies, outputs steer, and returns true when any
	/// opponent is relevant. With opponents on both sides it steers straight and reverses only when
	/// both are crosswise within radius ahead; with one side it steers away and may start a stuck
	/// state.
	/// </summary>
	private bool OpponentAction (ref float throttle, out float steer)
	{
		bool avoid = false;
		steer = 0f;
		if (stuck_by != null)
		{
			throttle = stuck_dir;
			steer = 0f;
			// Opponent 2 to 10 ahead: creep back at 0.1; just behind within radius: drive forward
			// at full; otherwise release stuck_by.
			if (stuck_by.fwd > 2f && stuck_by.fwd < 2f * radius)
			{
				stuck_dir = throttle = -Mathf.Sign(stuck_by.fwd) * 0.1f;
			}
			else if (stuck_by.fwd > - radius && stuck_by.fwd < 0f)
			{
				stuck_dir = throttle = -Mathf.Sign(stuck_by.fwd);
			}
			else
			{
				stuck_by = null;
			}
			return true;
		}
		if (opp_left.Count > 0 && opp_right.Count > 0)
		{
			avoid = true;
			// Both within 1.5 sideways and at least one nearly perpendicular (|dot| < 0.25), so
			// reverse for stuck_time.
			if (Mathf.Abs(opp_left[0].side) < 1.5f && Mathf.Abs(opp_right[0].side) < 1.5f)
			{
				if (Mathf.Abs(Vector3.Dot(transform.forward, opp_left[0].vehicle.forward)) < 0.25f || Mathf.Abs(Vector3.Dot(transform.forward, opp_right[0].vehicle.forward)) < 0.25f)
				{
					if (opp_left[0].fwd > 0f && opp_left[0].fwd < radius && opp_right[0].fwd > 0f && opp_right[0].fwd < radius)
					{
						stuck_dir = throttle = -1f;
						stuck = stuck_time;
					}
				}
			}
		}
		else if (opp_left.Count > 0)
		{
			// Steers right, more the closer the opponent: side 0 gives 1, side -2 gives -(-1 -
			// (-0.5)) = 0.5, side -4 or further gives 0.
			steer = -(-1f - Mathf.Max(-1f, opp_left[0].side / 4f));
			float rel_spd = Vector3.Dot(transform.forward,opp_left[0].rel_vel);
			avoid = true;
			if (opp_left[0].fwd > 0f)
			{
				// An opponent ahead closing faster than own speed forces full right lock.
				if (rel_spd > rigidbody.velocity.magnitude)
				{
					steer = 1f;
				}
			}
			float fa = Vector3.Dot(transform.forward, opp_left[0].vehicle.forward);
			// Crossing at more than about 60 degrees: 2 to 10 ahead, back up; just behind,
			// throttle against the current forward speed to stop; either way mark stuck_by.
			if (Mathf.Abs(fa) < 0.5f)
			{
				if (opp_left[0].fwd > 2f && opp_left[0].fwd < 2f * radius)
				{
					stuck_dir = throttle = -Mathf.Sign(opp_left[0].fwd);
					stuck_by = opp_left[0];
				}
				else if (opp_left[0].fwd > -radius && opp_left[0].fwd < 0f)
				{
					float rs = Vector3.Dot(rigidbody.velocity,transform.forward);
					if (rs > 1f)
					{
						stuck_dir = throttle = -1f;
					}
					else if (rs < -1f)
					{
						stuck_dir = throttle = 1f;
					}
					else
					{
						stuck_dir = throttle = 0f;
					}
					stuck_by = opp_left[0];
				}
			}
			else
			{
				// Here |fa| is at least 0.5, so fa < 0.5 only holds when the opponent faces the
				// opposite way; both nearly stopped, so reverse away.
				if (rel_spd < 1f)
				{
					if (rigidbody.velocity.magnitude < 1f && fa < 0.5f)
					{
						stuck_dir = throttle = -Mathf.Sign(opp_left[0].fwd);
					}
				}
			}
		}
		else if (opp_right.Count > 0)
		{
			// Mirror of the left case: side 2 gives -(1 - 0.5) = -0.5, steering left.
			steer = -(1f - Mathf.Min(1f, opp_right[0].side / 4f));
			float rel_spd = Vector3.Dot(transform.forward,opp_right[0].rel_vel);
			avoid = true;
			if (opp_right[0].fwd > 0f)
			{
				if (rel_spd > rigidbody.velocity.magnitude)
				{
					steer = -1f;
				}
			}
			float fa = Vector3.Dot(transform.forward, opp_right[0].vehicle.forward);
			if (Mathf.Abs(fa) < 0.5f)
			{
				if (opp_right[0].fwd > 2f && opp_right[0].fwd < 2f * radius)
				{
					stuck_dir = throttle = -Mathf.Sign(opp_right[0].fwd);
					stuck_by = opp_right[0];
				}
				else if (opp_right[0].fwd > -radius && opp_right[0].fwd < 0f)
				{
					float rs = Vector3.Dot(rigidbody.velocity,transform.forward);
					if (rs > 1f)
					{
						stuck_dir = throttle = -1f;
					}
					else if (rs < -1f)
					{
						stuck_dir = throttle = 1f;
					}
					else
					{
						stuck_dir = throttle = 0f;
					}
					stuck_by = opp_right[0];
				}
			}
			else
			{
				if (rel_spd < 1f)
				{
					if (rigidbody.velocity.magnitude < 1f && fa < 0.5f)
					{
						stuck_dir = throttle = -Mathf.Sign(opp_right[0].fwd);
					}
				}
			}
		}
		return avoid;
	}

	private void DriveOnSpline()
	{
		Vector3 velocity = rigidbody.velocity;
		float velocity_mag = velocity.magnitude;
		ERROR = 0;

		// Speed falling more than 60% since last frame, e.g. 20 to 7, leaves the spline with ERROR
		// 1; prev_vel 0 never passes the first test, so there is no division by zero.
		if ((prev_vel - velocity_mag) > 0.0 && (prev_vel - velocity_mag) / prev_vel > 0.6f)
		{
			driveMode = 0;
			ERROR = 1;
		}
		prev_vel = velocity_mag;
		
		if (prevTarget != null)
		{
			// Projects the car onto the prevTarget-to-Target segment; more than 5 units past
			// Target means overshoot.
			var targetdif = Target.position - prevTarget.position;
			var dist = targetdif.magnitude;
			targetdif /= dist;
			float loc = Vector3.Dot(transform.position - prevTarget.position, targetdif);
			if (loc - dist > 5f)
			{
				driveMode = 0;
				ERROR = 2;
			}
		}

		var t = spline.GetNearestPointTF(transform.position);
		spline_travel = t;
		StepSplineTravel();
		Vector3 tan1 = spline.GetTangentFast(t);
		Vector3 tan1a = tan1;
		// Look-ahead distance is 1.25 times forward speed along the track, at least 1; 20 along
		// the tangent gives 25 units.
		float tanSca = Mathf.Max(1f, Vector3.Dot(velocity,tan1) * 1.25f);
		Vector3 tan1s = tan1 * tanSca;
		float t2 = spline.GetNearestPointTF(transform.position + tan1s);
		// Keeps the look-ahead parameter from sliding backward; only a drop of 0.5 or more is
		// accepted as a new value.
		if (t2 < prev_t && prev_t - t2 < 0.5f)
		{
			t2 = prev_t;
		}
		else
		{
			prev_t = t2;
		}
		Vector3 tan2 = spline.GetTangentFast(t2);
		Vector3 vPos = spline.InterpolateFast(t2);

		float t3 = spline.GetNearestPointTF(vPos + tan2 * tanSca);
		if (t3 < prev_t2 && prev_t2 - t3 < 0.5f)
		{
			t3 = prev_t2;
		}
		else
		{
			prev_t2 = t3;
		}
		Vector3 tan3 = spline.GetTangentFast(t3);
		Vector3 vPos2 = spline.InterpolateFast(t3);

		tan1a.y = 0f;
		tan2.y = 0f;
		tan3.y = 0f;
		float fw_diff = Vector3.Dot(tan1a,tan2);
		float fw_diff2 = Vector3.Dot (tan3,tan2);

		Vector3 right = Vector3.Cross(tan2,Vector3.up);
		right.y = 0f;
		// Shifts the aim point sideways along tan2's horizontal perpendicular in proportion to how
		// far the farther tangent tan3 turns that way.
		vPos += right * (Vector3.Dot(tan3,right) * 2.5f);

		Vector3 difpos = vPos - transform.position;
		// Product of the two tangent-alignment cosines: 1 on a straight, smaller in bends.
		float Fa = fw_diff * fw_diff2;
		float localTime = difpos.magnitude / tanSca;
		THR = 1f;
		if (localTime < 0.8f)
		{
			// Above speed 15, k fades from 1 to 0 at speed 75; at 45, k = 0.5, so Fa 1 gives THR 0
			// and Fa 0.9 gives (0.45 - 0.5) * 2 = -0.1.
			if (velocity_mag > 15f)
			{
				float k = Mathf.Max(0f, 1f - ((velocity_mag - 15f) / 60f));
				THR = (Fa * k - 0.5f) * 2f;
			}
			else
			{
				THR = 1f;
			}
		}
		if (velocity_mag > 5f && THR > 0.25f)
		{
			var fs = Vector3.Dot(rigidbody.velocity, transform.right);
			// Sideways velocity above 5% of speed cuts throttle to stop a slide.
			if (Mathf.Abs(fs / velocity_mag) > 0.05f)
			{
				THR = 0f;
			}
		}
		
		STR = Vector3.Dot(difpos.normalized, transform.right);
		float thr1 = THR;
		float str1 = STR;
		// Cleared before each call, so stuck reversing does not carry over between frames on the
		// spline.
		stuck_by = null;
		if (OpponentAction(ref thr1, out str1))
		{
			THR = thr1;
			// Opposite steer signs are averaged; the same sign keeps the stronger one.
			if (Mathf.Sign(STR) != Mathf.Sign(str1))
			{
				STR = STR + (str1 - STR) * 0.5f;
			}
			else
			{
				if (str1 < 0f)
				{
					STR = Mathf.Min(STR,str1);
				}
				else
				{
					STR = Mathf.Max(STR,str1);
				}
			}
		}
		if (!isRacing)
		{
			// Before racing the car crawls below speed 9, steering straight in ABRace.
			if(rigidbody.velocity.magnitude > 9f)
				Throttle(0f);
			else
				Throttle(0.5f);
			if(GameLogic.Instance.GameMode == GameMode.ABRace)
				Steer(0f);
			else
				Steer(STR);
			return;
		}

		// A car ahead of the player is held to speedlimit_level times MAX_SPEED.
		if (DistanceTraveled > GameLogic.Instance.PlayerVehicle.GetComponent<Driver>().DistanceTraveled)
		{
			if (rigidbody.velocity.magnitude > CarController.MAX_SPEED * speedlimit_level)
			{
				THR = 0f;
			}
		}
		
		Throttle(THR * param2_spline);
		Steer(STR);
	}

	private void DriveFree()
	{
		var use_height_regulation = true;
		// High longitudinal slip together with collide_sensor is read as wheels spinning against
		// an obstacle.
		float frictionvalue = CarController.avgLongSlip;
		
		if (!isRacing)
		{
			CarController.force_stop = true;
			return;
		}

		if (collector != null)
		{
			// Searches for a collectible when none is targeted or every collector_timing seconds;
			// after more than 20 searches, falls back to the nearest item.
			if (!hasCollectibleTarget || (kr > collector_timing))
			{
				collector_item_search_attempt += 1;
				Transform _newTarget = collector.FindBestCollectible(transform);
				if (_newTarget != null && _newTarget != Target)
				{
					Target = _newTarget;
					need_path = true;
				}
				if (_newTarget == null && collector_item_search_attempt > 20)
				{
					Target = collector.FindNearest(transform.position);
					need_path = true;
					collector_item_search_attempt = 0;
				}
				kr = 0f;
			}
		}
		if(!hasCollectibleTarget)
			kr += Time.deltaTime;

		off_track = 0f;
		// Only checked with a valid path; more than 10 units off the current leg requests a new
		// one.
		if (!need_path)
		{
			need_path = CheckOnTrack(out off_track);
		}
		
		// Holds the car still until the navigator delay has run out.
		if (navigator_timer < navigator_delay)
		{
			navigator_timer += Time.deltaTime;
			Throttle(0f);
			Steer(0f);
			return;
		}
		else
		{
			if (navigator_delay >= 0f)
			{
				navigator_delay = 0f;
				navigator_timer = 0f;
			}
		}
		
		if (need_path)
		{
			if (spline == null)
			{
				if (Target != null)
				{
					GetPath(Target.position);
				}
			}
			else
			{
				// ERROR 1 rejoins 10 units ahead of the nearest spline point (10 / Length converts
				// distance to parameter); ERROR 2 rejoins at Target.
				if (ERROR == 1)
				{
					prev_t = spline.GetNearestPointTF(transform.position);
					backPoint = spline.InterpolateFast(prev_t + 10.0f / spline.Length);
				}
				else if (ERROR == 2)
				{
					backPoint = Target.position;
				}
				Vector3 difdif = backPoint - transform.position;
				difdif.y = 0.0f;
				if (difdif.sqrMagnitude > 9f)
				{
					GetPath(backPoint);
				}
				else
				{
					driveMode = 1;
				}
			}
		}
		else
		{
			if (spline != null)
			{
				Vector3 difdif = backPoint - transform.position;
				difdif.y = 0.0f;
				if (difdif.sqrMagnitude < 9f)
				{
					driveMode = 1;
					return;
				}
			}
		}

		if (!need_path && way_point_idx < navpoints.Count)
		{
			// Every 0.5 s, spinning with contact toggles backward (use_height_regulation is true),
			// records where reversing began and replans.
			if (timer > 0.5f)
			{
				float fd = Vector3.Dot(transform.forward, last_pos - transform.position);
				if (frictionvalue > 0.95f && CarController.collide_sensor)
				{
					backward ^= use_height_regulation;
					backward_from = transform.position;
					need_path = true;
				}
				timer = 0f;
				last_pos = transform.position;
			}

			if (!backward)
			{
				THR = param2;
			}
			else
			{
				THR = -param2;
				// Reversing ends after 5 units of travel.
				if ((backward_from - transform.position).sqrMagnitude > 5f * 5f)
				{
					timer = 0f;
					backward = false;
					last_pos = transform.position;
					need_path = true;
				}
			}
			timer += Time.deltaTime;
			Vector3 waypoint;
			float speed = Vector3.Dot(transform.forward, rigidbody.velocity);
			if (GetNextWaypoint(out waypoint))
			{
				Vector3 dif = waypoint - transform.position;
				float fw_dot = Vector3.Dot(dif, transform.forward);
				float right_dot = Vector3.Dot(dif, transform.right);
				// Waypoint behind while going forward: full lock toward it, braking above speed 20
				// and coasting above 10.
				if (fw_dot < 0f && !backward)
				{
					STR = Mathf.Sign(right_dot);
					if (speed > 20f)
					{
						THR = -param2;
					}
					else if (speed > 10f)
					{
						THR = 0f;
					}
					else
					{
						THR = param2;
					}
				}
				if (fw_dot >= 0f)
				{
					float mag = dif.magnitude;
					// Maps the angle to the waypoint to 0..1 over 0..90 degrees; 45 degrees gives
					// steer 0.5.
					float fw_angle_coeff = Mathf.Acos(Mathf.Clamp(fw_dot / mag, -1f, 1f)) / Mathf.PI * 2f;
					if (!backward)
					{
						STR = fw_angle_coeff * Mathf.Sign(right_dot);
					}
					else
					{
						STR = -Mathf.Sign(right_dot);
					}
					float rel_spd = Vector3.Dot(rigidbody.velocity, navpoints[way_point_idx].tangent);
					// Slip above 10% of speed cuts throttle only when THR is exactly 1.
					if (speed > 5f && THR == 1f)
					{
						var fs = Vector3.Dot(rigidbody.velocity, transform.right);
						if (Mathf.Abs(fs / speed) > 0.1f)
						{
							THR = 0f;
						}
					}
				}
				float thr = THR;
				float str = STR;
				if (OpponentAction (ref thr, out str))
				{
					THR = thr;
					if (Mathf.Sign(STR) != Mathf.Sign(str))
					{
						STR = STR + (str - STR) * 0.5f;
					}
					else
					{
						if (str < 0f)
						{
							STR = Mathf.Min(STR, str);
						}
						else
						{
							STR = Mathf.Max(STR, str);
						}
					}
				}
			}
			else
			{
				// No waypoint left: replan; GetPath then sets the index to 1.
				need_path = true;
				way_point_idx = 0;
			}
		}

		Throttle(THR);
		Steer(STR);
		
		// Spline travel is updated in free mode as well, so race progress keeps counting.
		if (spline != null)
		{
			float t = spline.GetNearestPointTF(transform.position);
			spline_travel = t;
			StepSplineTravel();
		}
	}

	private void Update()
	{
		if (GameLogic.Instance.GameState == GameState.Racing && isRacing)
		{
			time += Time.deltaTime;
			
			if (GameLogic.Instance.GameMode == GameMode.Race || GameLogic.Instance.GameMode == GameMode.ABRace || GameLogic.Instance.GameMode == GameMode.Knockout)
			{
				if (!KnockedOut && isRacing)
				{
					CalculateDistanceTraveled();
				}
			}
		}

		// Driver deciding
		if (!drive)
		{
			// Keeps need_path set so a fresh path is planned when driving resumes.
			need_path = true;
			return;
		}

		// Main driver decision
		if (driveMode == 1)
		{
			DriveOnSpline();
		}
		else
		{
			DriveFree();
		}
		
		// Runs after driving, so OpponentAction always sees the previous frame's lists.
		UpdateOpponents();
		if (NeedRescue())
		{
			Rescue();
		}
	}
	
	/// <summary>
	/// Clamps the start to ±240 in x and z before warping the agent; need_path stays true unless a
	/// complete path with corners comes back. One NavPoint per corner, the last pointing toward
	/// nextTarget or back to the first corner.
	/// </summary>
	private void GetPath (Vector3 target)
	{
		// Moves Target to the destination only without a spline or while the navigator delay runs.
		if(spline == null || navigator_timer < navigator_delay)
			if (Target != null)
				Target.position = target;
		path.ClearCorners();
		Vector3 startPos = transform.position;
		startPos.x = Mathf.Clamp(startPos.x, - 240, 240);
		startPos.z = Mathf.Clamp(startPos.z, - 240, 240);
		agent.Warp (startPos);
		need_path = !(agent.CalculatePath (target, path) && path.status == NavMeshPathStatus.PathComplete && path.corners.Length > 0);
		navpoints.Clear();
		if (!need_path)
		{
			for (int i = 0; i < path.corners.Length - 1; i++)
			{
				navpoints.Add(new NavPoint(ref path.corners[i], ref path.corners[i + 1]));
			}
			if (nextTarget != null)
			{
				Vector3 vect = nextTarget.position;
				navpoints.Add(new NavPoint(ref path.corners[path.corners.Length - 1], ref vect));
			}
			else
			{
				navpoints.Add(new NavPoint(ref path.corners[path.corners.Length - 1], ref path.corners[0]));
			}
		}
		way_point_idx = 1;
	}
	
	/// <summary>
	/// Skips waypoints within 5 units or already passed (car projects forward on the segment),
	/// stopping at the second-to-last. The last waypoint is returned until within 2 units; then
	/// false triggers a replan.
	/// </summary>
	private bool GetNextWaypoint (out Vector3 point)
	{
		point = Vector3.zero;
		int idx = way_point_idx;
		if (way_point_idx <= navpoints.Count - 2)
		{
			float dot = 1f;
			while (dot > 0 && idx <= navpoints.Count - 2)
			{
				Vector3 waypoint = navpoints[idx].position;
				Vector3 waypoint2 = navpoints[idx + 1].position;
				Vector3 pos = transform.position;
				if ((pos - waypoint).magnitude <= 5)
				{
					idx++;
				}
				else
				{
					dot = Vector3.Dot(pos - waypoint, waypoint2 - waypoint);
					if (dot > 0d)
					{
						idx += 1;
					}
				}
			}
			way_point_idx = idx;
			point = navpoints[way_point_idx].position;
			return true;
		}
		else if (way_point_idx == navpoints.Count - 1)
		{
			Vector3 waypoint = navpoints[way_point_idx].position;
			Vector3 pos = transform.position;
			if ((pos - waypoint).magnitude > 2)
			{
				point = navpoints[way_point_idx].position;
				return true;
			}
		}
		return false;
	}

	private bool CheckHeight ()
	{
		Vector3 dif = navpoints[way_point_idx].position - transform.position;
		dif = dif.normalized;
		// True when the next waypoint lies more than about 48 degrees above horizontal from the
		// car.
		return Vector3.Dot(dif, Vector3.up) > 0.75f;
	}

	/// <summary>
	/// Returns true (replan) with one navpoint or none; dist is the signed sideways distance from
	/// the leg start, so 12 units off returns true.
	/// </summary>
	private bool CheckOnTrack(out float dist)
	{
		dist = 0f;
		if (navpoints.Count <= 1)
		{
			return true;
		}

		var vFrom = navpoints[way_point_idx - 1].position;
		var vTo = navpoints[way_point_idx].position;

		var normal = (vTo - vFrom).normalized;
		normal = Vector3.Cross (navpoints [way_point_idx].tangent, Vector3.up);
		dist = Vector3.Dot (transform.position - vFrom, normal);
		return Mathf.Abs(dist) > 10f;
	}

	public override DriverType getType()
	{
		return DriverType.Computer;
	}

	/// <summary>
	/// Restarts the countdown; DriveFree holds the car for sec seconds.
	/// </summary>
	public void SetNavigatorDelay(float sec)
	{
		navigator_delay = sec;
		navigator_timer = 0.0f;
	}
}
