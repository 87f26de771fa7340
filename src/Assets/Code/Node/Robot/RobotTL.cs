/// <summary>
/// A traffic light robot with an empty body, so its type and setup come from RobotTrafficLightAbs.
/// </summary>
public class RobotTL : RobotTrafficLightAbs {}
