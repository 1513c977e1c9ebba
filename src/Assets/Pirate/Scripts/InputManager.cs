using UnityEngine;

/// <summary>
/// Hands the player's input to the player's car while racing, by the control scheme of the profile:
/// keys always (arrows or WASD, space for the handbrake); touch: the left half of the screen steers
/// (left quarter left, right quarter right), the right half is brake then gas; tilt: the device's
/// tilt steers. The AutoGas schemes keep the gas down unless braking.
/// InputHolder holds the on-screen controls, hidden while paused.
/// </summary>
public class InputManager : MonoBehaviour
{
	private static InputManager instance;
	public static InputManager Instance { get { return instance; } }

	public GameObject InputHolder;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (GameLogic.Instance == null || GameLogic.Instance.PlayerVehicle == null)
			return;

		DriverPlayer player = GameLogic.Instance.PlayerVehicle;
		if (GameLogic.Instance.GameState != GameState.Racing)
		{
			player.Throttle(0f);
			player.Steer(0f);
			player.HandBrake(0f);
			return;
		}

		InputType scheme = PlayerProfile.Instance.InputType;
		bool tilt = scheme == InputType.GyroAutoGas || scheme == InputType.GyroTouchGas;
		bool autoGas = scheme == InputType.GyroAutoGas || scheme == InputType.TouchAutoGas;

		bool gas = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W);
		bool brake = Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S);
		float steer = 0f;
		if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A)) steer -= 1f;
		if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D)) steer += 1f;

		for (int i = 0; i < Input.touchCount; i++)
		{
			Vector2 pos = Input.GetTouch(i).position;
			if (pos.x >= Screen.width * 0.5f)
			{
				if (pos.x >= Screen.width * 0.75f) gas = true;
				else brake = true;
			}
			else if (!tilt)
			{
				steer += pos.x < Screen.width * 0.25f ? -1f : 1f;
			}
		}

		if (tilt && steer == 0f)
		{
			steer = Input.acceleration.x * 2f * PlayerProfile.Instance.TiltSensitivity;
		}

		float throttle = 0f;
		if (brake) throttle = -1f;
		else if (gas || autoGas) throttle = 1f;

		player.Throttle(throttle);
		player.Steer(Mathf.Clamp(steer, -1f, 1f));
		player.HandBrake(Input.GetKey(KeyCode.Space) ? 1f : 0f);
	}
}
