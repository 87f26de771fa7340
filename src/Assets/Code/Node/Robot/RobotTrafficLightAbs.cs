/// <summary>
/// Abstract class for all traffic light robots.
/// </summary>
public abstract class RobotTrafficLightAbs : RobotAbs
{
	/// <inheritdoc/>
	public override string RobotType()
	{
		return "Traffic Light";
	}

	/// <summary>
	/// This method is called by Unity whenever this component is instantiated.
	/// </summary>
	protected void Start()
	{
		base.Start ();
	}
}
