/*
 * After the shared robot setup, the camera holder is turned to the yaw stored in the map frame of
 * a matching camera.
 */
using UnityEngine;

public abstract class RobotWatchtowerAbs : RobotAbs
{
    public Transform	cameraHolder;

	public override string RobotType() {
		return "Watchtower";
	}

	protected void Start()
	{
		base.Start ();

		var map = App.Settings.map;
		
		foreach (var c in this.cameras) {
			var id = this.key + "/camera_" + c.name;
			if (map.Frames.TryGetValue(id, out var frame)) {
   				// Each match overwrites the rotation, so the last matching camera wins. The yaw is
   				// converted from radians to degrees.
   				this.cameraHolder.localRotation = Quaternion.Euler(0, Mathf.Rad2Deg * frame.Pose.Yaw, 0);
			}
		}
	}
}
