/// <summary>
/// The steps of a game, in the order of the switch in GameManager.Update. The default, Menu, is the first.
/// </summary>
public enum State
{
    Menu,
    GameOver,
    Starting,
    CreatePins,
    NewBall,
    Feeding,
    ReadyToThrown,
    ThrowAnimation,
    Thrown,
    ThrownEnding,
    Scoreboard
}

/// <summary>
/// How a throw is read: 0 from the phone's swing, 1 from a finger's flick.
/// </summary>
public enum ControlMethod
{
    Swing,
    Flick
}

/// <summary>
/// The texts of a scoreboard row, looked up as child objects by these names.
/// </summary>
public enum ScoreType
{
    Name,
    Score,
    Special,
    Total,
    Final
}

/// <summary>
/// An index into GameManager.sounds.
/// </summary>
public enum SoundType
{
}
