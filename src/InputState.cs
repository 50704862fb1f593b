/// <summary>
/// Which way the player is steering: CarController3 keeps the previous frame's state to detect a
/// new press, and the direction of the initial drift.
/// </summary>
public enum InputState
{
    None,
    TurningLeft,
    TurningRight
}
