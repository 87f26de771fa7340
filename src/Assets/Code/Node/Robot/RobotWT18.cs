/// <summary>
/// A watchtower robot with an empty body, so its camera yaw setup comes from RobotWatchtowerAbs.
/// </summary>
public class RobotWT18 : RobotWatchtowerAbs {}
