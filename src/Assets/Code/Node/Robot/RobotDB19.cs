/// <summary>
/// A vehicle robot with an empty body, so all of its setup and collision reporting come from
/// RobotVehicleAbs.
/// </summary>
public class RobotDB19 : RobotVehicleAbs {}
