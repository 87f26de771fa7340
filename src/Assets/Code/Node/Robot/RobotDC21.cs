using UnityEngine;

public class RobotDC21 : RobotAbs
{
	private bool ready = false;

	private Transform subject;

	private Transform cameraMount;

	private CameramanEntity entity;
   

	/// <inheritdoc/>
	public override string RobotType() 
	{
		return "Cameraman";
	}

	/// <summary>
	/// This method is called as soon as the object is enabled
	/// </summary>
	public void Start()
	{
		/// Collect maps once
		this.entity		    = App.Settings.map.Cameramen[this.key];
		this.cameraMount    = this.frameFootprint.parent;

		this.SetColor(this.entity.Color);		

		var camera_key = this.key + "/camera_0";
		if (!App.Settings.map.Cameras.ContainsKey(camera_key)) {
			AppConsole.LogError(
			    "Cameraman '" + key + "' could not find its camera '" + 
			    camera_key + "' in the 'cameras' layers."
			);
			return;
		}

		if (this.entity.Follow != null 
			&& App.Settings.map.Frames.ContainsKey(this.entity.Follow))
		{
			this.subject = Map.GetMapEntity(this.entity.Follow);
		} 

		base.Start();
		
		this.ready = true;
	}

	/// <summary>
	/// This method is called by Unity everytime a frame is rendered.
	/// </summary>
	private void LateUpdate()
	{
		// Don't do anything if we're not ready yet
		if (App.status != App.AppStatus.READY) return;
		if (!this.ready) return;

		if (this.subject != null) {
			this.cameraMount.LookAt(this.subject);
			this.cameraMount.localRotation *= Quaternion.Euler(90.0f, 0.0f, 0.0f);
		}
	}
}
