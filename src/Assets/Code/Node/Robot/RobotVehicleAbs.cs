using System;
using UnityEngine;

/// <summary>
/// Abstract class for all vehicle robots.
/// </summary>
public abstract class RobotVehicleAbs : RobotAbs
{
	/// <summary>
	/// Serializable wrapper for individual wheels.
	/// </summary>
	[Serializable]
	public struct Wheel
	{
		public string				name;
		public float				direction;
		public GameObject			target;
	}
	
	/// <summary>
	/// The robot's base frame.
	/// </summary>
	public Transform                frameBase;

	/// <summary>
	/// The list of all wheels.
	/// </summary>
	public Wheel[]	                    wheels;

	/// <summary>
	/// Returns the robot type.
	/// </summary>
	/// <returns>The robot type</returns>
	public override string RobotType() {
		return "Vehicle";
	}

	protected void Start()
	{
		base.Start ();
		
		// Collect various data structures into local variables

		var map 		= App.Settings.map;
		var vehicle		= map.Vehicles[this.key];		
		
		this.SetColor(vehicle.Color);

		// Setup the individual wheels

		foreach (var w in this.wheels) {
			var id = this.key + "/wheel_" + w.name;
			if (map.Wheels.ContainsKey(id)) {
				var wheel = w.target.AddComponent<WheelNode>();
				wheel.direction = w.direction;
				wheel.key = id;
			}
		}
	}

	private readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	protected override void OnCollision(string otherObjectKey) {
		var message = new StringMessage { Value = otherObjectKey }.Serialize();
		TimeSpan diff = DateTime.UtcNow - epoch;
		DataOutConnector.SendBlob("collision", this.key, App.sessionID, message, diff.TotalSeconds);
	}
}
