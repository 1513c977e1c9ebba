// Saved as an int; Options cycles 0..3 and wraps to TouchAll; TouchAutoGas (1) is the default.
public enum InputType
{
    TouchAll = 0,
    TouchAutoGas = 1,
    GyroTouchGas = 2,
    GyroAutoGas = 3
}
