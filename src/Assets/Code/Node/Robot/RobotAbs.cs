using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Abstract class for all robots.
/// </summary>
public abstract class RobotAbs : CollidableElement
{
	/// <summary>
	/// Serializable wrapper for the robot's camera.
	/// </summary>
	[Serializable]
	public struct Camera
	{
		public string       name;
		public GameObject   target;
	}

	/// <summary>
	/// Serializable wrapper for the robot's IMU.
	/// </summary>
	[Serializable]
	public struct IMU
	{
		public string       name;
		public GameObject   target;
	}

	/// <summary>
	/// Serializable wrapper for the robot's LED(s).
	/// </summary>
	[Serializable]
	public struct Led
	{
		public string       name;
		public GameObject   target;
		public Material     material;
	}

	/// <summary>
	/// Serializable wrapper for the robot's AprilTag.
	/// </summary>
	[Serializable]
	public struct Tag
	{
		public string       name;
		public GameObject	tag;
		public GameObject	mount;
	}

	/// <summary>
	/// Serializable wrapper for the robot's Time-of-Flight sensor.
	/// </summary>
	[Serializable]
	public struct TimeOfFlight
	{
		public string       name;
		public GameObject	target;
	}

	// -------------------------------------------------------------------------

	/// <summary>
	/// The robot's configuration.
	/// </summary>
	public string		                    configuration;

	/// <summary>
	/// The Unity object with respect to which the robot's frames are defined.
	/// </summary>
	public Transform	                    frameFootprint;

	/// <summary>
	/// The list of meshes who's color has to match that of the robot.
	/// </summary>
	public List<MeshRenderer>	            coloredMeshes;

	/// <summary>
	/// The list of AprilTags.
	/// </summary>
	public Tag[]			                tags;

	/// <summary>
	/// The list of cameras.
	/// </summary>
	public Camera[]			                cameras;

	/// <summary>
	/// The list of LEDs.
	/// </summary>
	public Led[]				            leds;

	/// <summary>
	/// The list of time-of-flight sensors.
	/// </summary>
	public TimeOfFlight[]	                timeOfFlightSensors;

	/// <summary>
	/// The list of IMUs.
	/// </summary>
	public IMU[]			                imus;
	

	// -------------------------------------------------------------------------

	/// <summary>
	/// Returns the robot's type.
	/// </summary>
	/// <returns>The robot type</returns>
	public abstract string 	RobotType();
	

	// -------------------------------------------------------------------------

	/// <summary>
	/// Returns the robot's configuration.
	/// </summary>
	/// <returns>The configuration of the robot</returns>
	public string RobotConfiguration()
	{
		return this.configuration;
	}

	/// <summary>
	/// Sets the robot's color.
	/// </summary>
	/// <param name="color"></param>
	protected void SetColor(string color)
	{
		if (color == null || color.Trim().Length == 0) return;
		
		Color unityColor = Colors.GetColor(color.Trim());

		foreach (var mesh in this.coloredMeshes) {
			mesh.material.color = unityColor;
		}
	}

	/// <summary>
	/// This method is called by Unity whenever this component is instantiated.
	/// </summary>
	protected void Start()
	{
		base.Start ();

		// Collect various data structures into local variables

		var map = App.Settings.map;
		
		// Add presence detector for gym mode

		if (App.Settings.engineMode == App.EngineMode.GYM) {
			var presence = gameObject.AddComponent<PresenceSensorNode>();
			presence.key = this.key + "/presence";
			App.Settings.map.SensorGates[presence.key] = new SensorGateEntity();
			App.Settings.map._sensors.Add(presence.key, new SensorInfo("Presence", "presence", float.PositiveInfinity));
		}
		
		// Remove AprilTags that were not specified in the configuration

		foreach (Tag t in this.tags) {
			var search = map.Find<VehicleTagEntity>("VehicleTags", this.key, new Tuple<string, string>("Name", t.name));
			if (search.Item1 == null) {
				// Remove the mount point that was in the original prefab
				t.mount.SetActive(false);
			} else {
				var entity = search.Item2;

				// Setup the AprilTag

				string id = ($"{entity.Id}").PadLeft(5, '0');
				var tag = Resources.Load<Texture2D>("AprilTags/tag" + entity.Family + "_" + id);
				t.tag.GetComponent<MeshRenderer>().material.mainTexture = tag;
				t.tag.GetComponent<Transform>().localScale = new Vector3(entity.Size, entity.Size, 1.0f);
			}
		}


		// Setup the cameras

		if (App.Settings.assignedRobots.Contains(this.key)) {
			foreach (var c in this.cameras) {
				var search = map.Find<CameraEntity>("Cameras", this.key, new Tuple<string, string>("Name", c.name));
				if (search.Item1 != null) {
					// We found a match for the specified ID
					var id = search.Item1;

					// Setup various synchronization nodes

					CameraNodeAbs camera;
					if (SystemInfo.supportsAsyncGPUReadback) {
						AppConsole.LogInfo("Using ASync camera reader for '" + id + "'");
						camera = c.target.AddComponent<CameraNodeAsync> ();
					} else {
						AppConsole.LogInfo("Using Sync camera reader for '" + id + "'");
						camera = c.target.AddComponent<CameraNodeSync> ();
					}
					camera.key = id;
					App.Settings.map.SensorGates[id] = new SensorGateEntity();
					App.Settings.map._sensors.Add (
						id, 
						new SensorInfo (
							"Camera", 
							c.name,
							App.Settings.map.Cameras.Get(id).FrameRate
						)
					);
				}
			}
		}


		// Setup the LEDs

		foreach (Led l in this.leds) {
			var search = map.Find<LightEntity> ("Lights", this.key, new Tuple<string, string> ("Name", l.name));
			if (search.Item1 != null) {
				// We found a match for the specified ID
				var id = search.Item1;
				
				var led_container = l.target.transform.parent.gameObject;
				var led = led_container.AddComponent<LEDNode>();
				led.key = id;
				led.container = led_container;
				led.ledLight = l.target.GetComponent<Light>();
			}
		}

		// Setup time-of-flight sensors
		if (App.Settings.assignedRobots.Contains(this.key)) {
			foreach (var tof in this.timeOfFlightSensors) {
				var search = map.Find<TimeOfFlightEntity> ("TimeOfFlights", this.key, new Tuple<string, string> ("Name", tof.name));
				if (search.Item1 != null) {
					// We found a match for the specified ID
					var id = search.Item1;
					
					// Setup various synchronization nodes
					var sensor = tof.target.AddComponent<TimeOfFlightNode>();
					sensor.key = id;
					App.Settings.map.SensorGates[id] = new SensorGateEntity();
					App.Settings.map._sensors.Add (
						id, 
						new SensorInfo (
							"Time-of-Flight", 
							tof.name,
							App.Settings.map.TimeOfFlights.Get(id).Frequency
						)
					);
				}
			}
		}

		// Setup IMUs
		if (App.Settings.assignedRobots.Contains(this.key)) {
			foreach (var imu in this.imus) {
				var search = map.Find<IMUEntity> ("IMUs", this.key, new Tuple<string, string> ("Name", imu.name));
				if (search.Item1 != null) {
					// We found a match for the specified ID
					var id = search.Item1;
					
					// Setup various synchronization nodes
					var sensor = imu.target.AddComponent<IMUNode>();
					sensor.key = id;
					App.Settings.map.SensorGates[id] = new SensorGateEntity();
					App.Settings.map._sensors.Add (
						id, 
						new SensorInfo (
							"IMU", 
							imu.name,
							App.Settings.map.IMUs.Get(id).Frequency
						)
					);
				}
			}
		}

		// Add the robot to the global list of our robots if need be
		if (App.Settings.assignedRobots.Contains(this.key)) {
			App.Settings.map._robots.Add (this.key, this);
		}
	}
}
