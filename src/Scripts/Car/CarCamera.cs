/*
 * A Unity camera controller for the player's vehicle. It either copies the pose of hood or roof
 * anchor transforms, or computes a chase view each LateUpdate. Start finds the target, first from
 * GameLogic and otherwise from a DriverPlayer in the scene, then hooks its CarControl collision
 * events through SetTarget and records the defaults that Reset restores. LateUpdate handles stunt
 * mode, the Tab back-look, airborne timing and screen-tilt roll. For the chase view it then calls
 * FixedUpdate0, which swings camDir behind the car, slides the camera along geometry with sphere
 * casts and rolls it while airborne.
 */
using System;
using UnityEngine;

public class CarCamera : MonoBehaviour
{
	public CarCamera.CameraType Type
	{
		get
		{
			return this.type;
		}
		set
		{
			// Choosing Chase re-seeds camDir to a point distance units straight behind the target,
			// and every choice is saved to the player profile.
			this.type = value;
			if (this.type == CarCamera.CameraType.Chase && this.target)
			{
				this.camDir = -this.target.forward * this.distance;
			}
			PlayerProfile.Instance.LastCamera = this.type;
		}
	}

	private void Awake()
	{
		this.camera = Camera.main;
		// FindChild looks only at direct children, and if either anchor is missing, LateUpdate
		// uses the chase view whatever the type.
		this.hoodCam = base.transform.FindChild("hoodcam");
		this.roofCam = base.transform.FindChild("roofcam");
	}

	private void Start()
	{
		if (GameLogic.Instance != null)
		{
			// If neither source yields a target, target stays null and LateUpdate returns at once
			// every frame.
			this.target = GameLogic.Instance.PlayerVehicle.transform;
		}
		else
		{
			DriverPlayer driverPlayer = UnityEngine.Object.FindObjectOfType<DriverPlayer>();
			if (driverPlayer != null)
			{
				this.target = driverPlayer.transform;
			}
		}
		this.SetTarget(this.target);
		this.defaultFOV = this.camera.fieldOfView;
		// Starting at -timeOnFlyEffectWait (-0.8) means the car must be airborne for 0.8 s before
		// timeOnFly passes 0 and the roll effect begins.
		this.timeOnFly = -this.timeOnFlyEffectWait;
		// Every layer except Car and Wheel, so the camera's sphere casts do not hit those layers.
		this.raycastLayers = -1 & ~((1 << LayerMask.NameToLayer("Car")) | (1 << LayerMask.NameToLayer("Wheel")));
		this.irany = 1;
		this.aktDistance = this.distance;
		this.currUp = Vector3.up;
		this.currentCameraAngle = 0f;
		// Captured after inspector values are applied, so Reset can undo the sideways drift that
		// steering adds to targetOffset.x.
		this.defaultTargetOffset = this.targetOffset;
	}

	public void Reset()
	{
		this.timeOnFly = -this.timeOnFlyEffectWait;
		this.irany = 1;
		this.aktDistance = this.distance;
		this.currUp = Vector3.up;
		this.currentCameraAngle = 0f;
		if (this.target)
		{
			this.camDir = -this.target.forward * this.distance;
		}
		this.targetOffset = this.defaultTargetOffset;
	}

	public void SetTarget(Transform t)
	{
		this.target = t;
		// The previous car's handlers are removed first, so only the current target's collisions
		// reach this camera.
		if (this.car != null)
		{
			this.car.CollisionEnter -= this.car_CollisionEnter;
			this.car.CollisionStay -= this.car_CollisionStay;
		}
		if (t != null)
		{
			// camDir is seeded only for the first car, and later retargets keep the current
			// offset.
			if (this.car == null)
			{
				this.camDir = -this.target.forward * this.distance;
			}
			this.targetBody = this.target.rigidbody;
			this.car = this.target.GetComponent<CarControl>();
			this.car.CollisionEnter += this.car_CollisionEnter;
			this.car.CollisionStay += this.car_CollisionStay;
		}
	}

	private void car_CollisionStay(Collision c)
	{
		// A flight in progress is cleared as soon as the first contact point of a collision
		// involves a TerrainCollider.
		if (this.flyingStartTime != 0f)
		{
			if (c.contacts[0].thisCollider is TerrainCollider || c.contacts[0].otherCollider is TerrainCollider)
			{
				this.flyingStartTime = 0f;
			}
		}
	}

	private void car_CollisionEnter(Collision c)
	{
	}

	private void LateUpdate()
	{
		if (this.target == null)
		{
			return;
		}
		if (this.StuntMode)
		{
			this.camera.transform.LookAt(this.target);
			// The landing check starts only after stuntStartTime, which is 2 s after
			// StartStuntMode. Once any wheel is down or speed is under 2, stunt mode ends one
			// second later.
			if (this.stuntEndTime == 0f && this.stuntStartTime < Time.time && (this.car.WheelOnGround() || this.car.GetSpeedMPS() < 2f))
			{
				this.stuntEndTime = Time.time + 1f;
			}
			if (this.stuntEndTime != 0f && Time.time > this.stuntEndTime)
			{
				this.StuntMode = false;
			}
			this.backlooking = false;
			this.mouseLooking = false;
		}
		else
		{
			this.backlooking = false;
			if (!this.reverse)
			{
				// Back-look is unavailable while reverse is set; FixedUpdate0 sets it when
				// velocity points against the car's forward.
				this.backlooking = Input.GetKey(KeyCode.Tab);
			}
			this.mouseLooking = false;
			// Mouse look is blocked during a back-look and on the frame just after it.
			if (!this.backlooking && !this.lastBacklooking)
			{
				if (this.mouseY != 0f || this.mouseX != 0f)
				{
					this.mouseLooking = true;
				}
			}
			if (this.car != null)
			{
				// In the air above speed 2, timeOnFly climbs to at most flyFadeTime (1.4). On the
				// ground it decays at 1.2x until it reaches -0.8, and then irany picks the next
				// roll side: Time.time 5.3 gives 1.3, so +1; 4.7 gives 0.7, so -1.
				if (!this.car.WheelOnGround() && this.car.GetSpeedMPS() > 2f)
				{
					this.timeOnFly += Time.deltaTime;
					if (this.timeOnFly > this.flyFadeTime)
					{
						this.timeOnFly = this.flyFadeTime;
					}
					if (this.flyingStartTime == 0f)
					{
						this.flyingStartTime = Time.time;
					}
				}
				else if (this.timeOnFly > this.flyFadeTime)
				{
					this.timeOnFly = this.flyFadeTime;
				}
				else if (this.timeOnFly > -this.timeOnFlyEffectWait)
				{
					this.timeOnFly -= Time.deltaTime * 1.2f;
					if (this.timeOnFly < -this.timeOnFlyEffectWait)
					{
						this.timeOnFly = -this.timeOnFlyEffectWait;
						this.irany = (int)(Time.time % 2f) * 2 - 1;
					}
				}
			}
		}
		if (this.type != CarCamera.CameraType.Chase && this.hoodCam != null && this.roofCam != null)
		{
			// Hood and Roof copy the anchor pose directly, with none of the smoothing or collision
			// sliding of FixedUpdate0.
			Camera.main.transform.position = ((this.type == CarCamera.CameraType.Roof) ? this.roofCam.position : this.hoodCam.position);
			Camera.main.transform.rotation = ((this.type == CarCamera.CameraType.Roof) ? this.roofCam.rotation : this.hoodCam.rotation);
		}
		else
		{
			this.FixedUpdate0();
		}
		if ((PlayerProfile.Instance.InputType == InputType.GyroAutoGas || PlayerProfile.Instance.InputType == InputType.GyroTouchGas) && PlayerProfile.Instance.ScreenTilt)
		{
			// The tilt angle is shifted by 180 degrees. For example, acceleration (0.5, -0.866)
			// gives atan2 = 150, so -30. The angle is eased in at rate 6 and applied as a roll
			// after the position is set.
			float tiltAngle = Mathf.Rad2Deg * Mathf.Atan2(Input.acceleration.x, Input.acceleration.y);
			if (tiltAngle > 0f)
			{
				tiltAngle -= 180f;
			}
			else
			{
				tiltAngle += 180f;
			}
			this.currentCameraAngle += (tiltAngle - this.currentCameraAngle) * Time.deltaTime * 6f;
			Camera.main.transform.Rotate(Vector3.forward, this.currentCameraAngle);
		}
	}

	private void FixedUpdate0()
	{
		if (this.StuntMode)
		{
			return;
		}
		// The previous camera position is where the collision sweep starts.
		this.lastPos = this.camera.transform.position;
		if (this.mouseLooking)
		{
			// When the car is upright, camDir is rotated in the car's local space, so mouse input
			// is relative to the car. When it is rolled over, world space is used.
			bool relativeToTarget = !this.car.IsRolledOver;
			Vector3 lookDir;
			if (relativeToTarget)
			{
				lookDir = this.target.InverseTransformDirection(this.camDir);
			}
			else
			{
				lookDir = this.camDir;
			}
			Quaternion baseRotation = Quaternion.LookRotation(lookDir);
			Quaternion mouseRotation = Quaternion.Euler(this.mouseY * 1f, this.mouseX * 1f, 0f);
			Quaternion rotation = baseRotation * mouseRotation;
			Vector3 eulerAngles = rotation.eulerAngles;
			// This limits the offset's pitch to Euler x in 350..360 or 0..25.
			if (eulerAngles.x > 180f && eulerAngles.x < 350f)
			{
				eulerAngles.x = 350f;
			}
			else if (eulerAngles.x <= 180f && eulerAngles.x > 25f)
			{
				eulerAngles.x = 25f;
			}
			rotation = Quaternion.Euler(eulerAngles);
			lookDir = rotation * Vector3.forward * Mathf.Lerp(lookDir.magnitude, this.distance, Time.deltaTime);
			if (relativeToTarget)
			{
				this.camDir = this.target.TransformDirection(lookDir);
			}
			else
			{
				this.camDir = lookDir;
			}
			this.targetOffset.x = Mathf.Lerp(this.targetOffset.x, 0f, Time.deltaTime);
			this.currUp = this.calcCurrUp();
			// Zeroing speedMul stops the chase swing. It only eases back toward 1 once the car has
			// moved faster than 2 for over a second, through mouseLookTime.
			this.speedMul = 0f;
			this.mouseLookTime = 0f;
		}
		else
		{
			this.TargetVelocity = this.targetBody.velocity;
			// Speed is capped at 25, so the swing rate speed*0.25 peaks at 6.25 per second, and
			// the height rate speed*0.1 peaks at 2.5.
			this.speed = Mathf.Min(this.TargetVelocity.magnitude, 25f) * this.speedMul;
			float oldY = this.camDir.y;
			this.camDir.y = 0f;
			// This velocity-based bw only supplies newY, the vertical part of the offset opposite
			// the motion. It is replaced on the following lines by a goal behind the car's facing.
			this.bw = -this.TargetVelocity.normalized * this.aktDistance;
			float newY = this.bw.y;
			this.bw.y = 0f;
			float diffAngle = Vector3.Angle(this.camDir, this.bw);
			this.lastDiffAngle = diffAngle;
			this.reverse = (Vector3.Dot(this.TargetVelocity, this.target.forward) < 0f);
			this.bw = -this.target.forward * this.aktDistance;
			if (this.backlooking)
			{
				// A back-look puts the camera in front at 1.2x distance. It snaps there instead of
				// slerping, and on release it snaps back behind for one frame before
				// lastBacklooking clears.
				this.bw = this.target.forward * this.aktDistance * 1.2f;
				this.lastBacklooking = true;
			}
			else if (this.lastBacklooking)
			{
				this.bw = -this.target.forward * this.aktDistance;
			}
			if (this.backlooking || this.lastBacklooking)
			{
				this.camDir = this.bw;
			}
			else
			{
				this.camDir = Vector3.Slerp(this.camDir, this.bw, Time.deltaTime * (this.speed * 0.25f));
			}
			if (!this.backlooking && this.lastBacklooking)
			{
				this.lastBacklooking = false;
			}
			if (!this.backlooking)
			{
				this.camDir.y = Mathf.Lerp(oldY, newY, Time.deltaTime * (this.speed * 0.1f));
			}
			if (this.speed > 2f)
			{
				// Steering shifts the look point sideways by ActualSteerAngle/30 clamped to ±1,
				// times 3. For example, a 15 degree steer gives 1.5, and aktDistance becomes 4 +
				// 1.05 = 5.05.
				this.targetOffset.x = Mathf.Lerp(this.targetOffset.x, Mathf.Clamp(this.car.ActualSteerAngle / 30f, -1f, 1f) * 3f, Time.deltaTime / 2f);
				this.aktDistance = this.distance + Mathf.Abs(this.targetOffset.x) * 0.7f;
				this.currUp = this.calcCurrUp();
				this.camera.fieldOfView = Mathf.Lerp(this.camera.fieldOfView, this.defaultFOV, Time.deltaTime * 2f);
			}
			if (this.TargetVelocity.magnitude > 2f)
			{
				this.mouseLookTime += Time.deltaTime;
				if (this.mouseLookTime > 1f)
				{
					this.speedMul = Mathf.Lerp(this.speedMul, 1f, Time.deltaTime * 0.25f);
				}
			}
		}
		// The look-at point is the target shifted by targetOffset along the car's forward and
		// right and along currUp.
		this.targetPos = this.target.position + this.target.forward * this.targetOffset.z + this.target.right * this.targetOffset.x + this.currUp * this.targetOffset.y;
		this.camPos = this.target.position + this.camDir + this.currUp * this.height;
		bool adjusted = true;
		int maxIterations = 4;
		int iteration = 0;
		// Up to four sweeps of a radius-1 sphere are cast from lastPos toward camPos, with hits
		// sorted nearest first. Each hit removes the part of the move along the surface normal, so
		// the camera slides along walls. Moves longer than 50 skip the check.
		while (adjusted && iteration < maxIterations)
		{
			iteration++;
			adjusted = false;
			Vector3 move = this.camPos - this.lastPos;
			if (move.magnitude > 50f)
			{
				break;
			}
			RaycastHit[] hits = Physics.SphereCastAll(new Ray(this.lastPos, move.normalized), 1f, move.magnitude, this.raycastLayers);
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
			if (hits.Length > 0 && hits[0].distance < Vector3.Distance(this.lastPos, this.camPos + move.normalized))
			{
				float dot = Vector3.Dot(move, hits[0].normal);
				move -= hits[0].normal * dot;
				this.camPos = this.lastPos + move;
				adjusted = true;
			}
		}
		// camDir is rebuilt from the adjusted position, so the collision correction carries into
		// the next frame.
		this.camDir = this.camPos - this.target.position - this.currUp * this.height;
		this.camera.transform.position = this.camPos;
		this.camera.transform.LookAt(this.targetPos);
		// The roll is Lerp(0, timeOnFly*10, timeOnFly/1.4)*irany. For example, at 0.7 s it is
		// Lerp(0, 7, 0.5) = 3.5 degrees, with a peak of 14 degrees. The extra pass after timeOnFly
		// falls to 0 clamps the lerp to zero and resets the roll.
		if (this.rollEffect || this.timeOnFly > 0f)
		{
			Vector3 rollAngles = this.camera.transform.localRotation.eulerAngles;
			rollAngles.z = Mathf.Lerp(0f, this.timeOnFly * 10f, this.timeOnFly / this.flyFadeTime) * this.irany;
			this.camera.transform.localRotation = Quaternion.Euler(rollAngles);
			this.rollEffect = (this.timeOnFly > 0f);
		}
	}

	private Vector3 calcCurrUp()
	{
		// This follows the car's up while grounded and world up when rolled over or airborne. The
		// result eases at 0.25 per second and is limited to 60 degrees (1.0471976 rad) from world
		// up.
		Vector3 to = this.target.up;
		if (this.car.IsRolledOver || !this.car.WheelOnGround())
		{
			to = Vector3.up;
		}
		Vector3 up = Vector3.Slerp(this.currUp, to, Time.deltaTime * 0.25f);
		if (Vector3.Angle(Vector3.up, up) > 60f)
		{
			up = Vector3.RotateTowards(Vector3.up, up, 1.0471976f, float.MaxValue).normalized;
		}
		return up;
	}

	public Vector3 TargetVelocity { get; private set; }

	public bool StuntMode { get; private set; }

	public void StartStuntMode(Vector3 pos)
	{
		// Repeated calls during a stunt are ignored, and while it lasts FixedUpdate0 returns
		// early, so the camera only turns to face the car.
		if (this.StuntMode)
		{
			return;
		}
		this.stuntStartTime = Time.time + 2f;
		this.stuntEndTime = 0f;
		this.StuntMode = true;
		this.camera.transform.position = pos;
	}

	private CarCamera.CameraType type = CarCamera.CameraType.Chase;

	private Transform hoodCam;

	private Transform roofCam;

	private Transform target;

	private Rigidbody targetBody;

	/// <summary>
	/// This is the offset from the target to the camera, excluding the height added along currUp.
	/// </summary>
	private Vector3 camDir;

	public float height = 2f;

	public float distance = 4f;

	public Vector3 targetOffset;

	private Vector3 defaultTargetOffset;

	private CarControl car;

	private float defaultFOV;

	private float minFov = 10f;

	private Vector3 defaultROT;

	/// <summary>
	/// This ranges from -timeOnFlyEffectWait to flyFadeTime, and roll applies only above 0.
	/// </summary>
	private float timeOnFly;

	private float timeOnFlyEffectWait = 0.8f;

	private float flyFadeTime = 1.4f;

	/// <summary>
	/// This is the roll sign, +1 or -1.
	/// </summary>
	private int irany;

	private LayerMask raycastLayers = -1;

	private Vector3 extraVelo = Vector3.zero;

	private bool rollEffect;

	private new Camera camera;

	private float currentCameraAngle;

	private float flyingStartTime;

	private bool backlooking;

	private float mouseX;

	private float mouseY;

	private float lastDiffAngle;

	private Vector3 bw = Vector3.zero;

	private float speedMul = 1f;

	private Vector3 targetPos;

	public Vector3 camPos;

	private float aktDistance;

	private float speed;

	private bool lastBacklooking;

	private bool reverse;

	private bool mouseLooking;

	private float mouseLookTime = 1f;

	private Vector3 currUp;

	private float inCollTime;

	private Vector3 velo;

	public Vector3 lastPos;

	private float stuntEndTime;

	private float stuntStartTime;

	public enum CameraType
	{
		Hood,
		Roof,
		Chase
	}
}
