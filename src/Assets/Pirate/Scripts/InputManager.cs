using UnityEngine;

/// <summary>
/// Hands the player's input to the player's car while racing, by the control scheme of the profile.
/// The arrow keys always. Touch: in the schemes with a touch gas the right half of the screen is the
/// gas, and the left half steers (its left quarter left, its right quarter right); with the auto gas
/// the halves steer left and right. Tilt: the device's tilt steers. The AutoGas schemes keep the gas
/// down unless braking. InputHolder holds the on-screen controls, hidden while paused.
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
			return;
		}

		InputType scheme = PlayerProfile.Instance.InputType;
		bool tilt = scheme == InputType.GyroAutoGas || scheme == InputType.GyroTouchGas;
		bool touchGas = scheme == InputType.TouchAll || scheme == InputType.GyroTouchGas;

		bool gas = Input.GetKey(KeyCode.UpArrow) || !touchGas;
		bool brake = Input.GetKey(KeyCode.DownArrow);
		float steer = (Input.GetKey(KeyCode.RightArrow) ? 1f : 0f) - (Input.GetKey(KeyCode.LeftArrow) ? 1f : 0f);

		for (int i = 0; i < Input.touchCount; i++)
		{
			float x = Input.GetTouch(i).position.x / Screen.width;
			if (touchGas && x >= 0.5f)
				gas = true;
			else if (!tilt)
				steer += x < (touchGas ? 0.25f : 0.5f) ? -1f : 1f;
		}
		if (tilt)
			steer += Input.acceleration.x * PlayerProfile.Instance.TiltSensitivity;

		player.Throttle(brake ? -1f : gas ? 1f : 0f);
		player.Steer(Mathf.Clamp(steer, -1f, 1f));
	}
}
