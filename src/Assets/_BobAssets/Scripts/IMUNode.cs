/*
 * Estimates IMU readings from frame-to-frame changes in this object's transform. Whenever the base
 * gate logic calls OnGateOpen, it sends the latest acceleration and angular velocity as a
 * serialized IMUMessage with a Unix-epoch timestamp. Update computes the current values before
 * base.Update, so a send uses this frame's numbers, and only then stores them as the previous
 * state.
 */
using System;
using UnityEngine;

public class IMUNode : SensorNodeAbs
{
    private readonly DateTime epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private IMUEntity imuObj;

    private Vector3 linearVelocity;
    private Vector3 angularVelocity;
    private Vector3 linearAcceleration;

    // Remembered values
    private Vector3 previousPosition;
    private Vector3 previousRotation;
    private Vector3 previousLinearVelocity;

    protected void Start()
    {
        base.Start();

        App.Settings.map.IMUs.TryGetValue(key, out imuObj);

        if (imuObj == null)
            return;

        // Seeding with the current pose keeps the first Update from measuring a jump from the
        // origin.
        previousPosition = transform.position;
        previousRotation = transform.rotation.eulerAngles;
        previousLinearVelocity = new Vector3(0, 0, 0);

        sensorInfo = App.Settings.map._sensors.Get(key, null);
    }

    protected override void OnGateOpen()
    {
        if (imuObj == null)
            return;

        // Get data from simulation and send back to Bob
        var msg = new IMUMessage
        {
            AX = linearAcceleration.x,
            AY = linearAcceleration.y,
            AZ = linearAcceleration.z,
            WX = angularVelocity.x,
            WY = angularVelocity.y,
            WZ = angularVelocity.z
        };
        byte[] bytes = msg.Serialize();
        var duration = DateTime.UtcNow - epoch;
        DataOutConnector.SendBlob("sensor", key, App.sessionID, bytes, duration.TotalSeconds);

        sensorInfo.AddMessage(bytes.Length);
    }

    protected void Update()
    {
        linearVelocity = transform.InverseTransformDirection(transform.position - previousPosition) / Time.deltaTime;
        linearAcceleration = (linearVelocity - previousLinearVelocity) / Time.deltaTime;
        // Adding local up times 9.81 makes a body at rest read about 9.81 along its own up axis,
        // as an accelerometer would.
        linearAcceleration += transform.InverseTransformDirection(Vector3.up) * 9.81f;

        var rotationDelta = transform.rotation.eulerAngles - previousRotation;
        // DeltaAngle wraps each Euler delta into -180..180 degrees, so y going from 359 to 1 gives
        // 2 rather than -358; over a 0.02 s frame that is 100 degrees per second.
        angularVelocity = transform.InverseTransformDirection(new Vector3(Mathf.DeltaAngle(0, rotationDelta.x), Mathf.DeltaAngle(0, rotationDelta.y), Mathf.DeltaAngle(0, rotationDelta.z))) / Time.deltaTime;

        base.Update();

        previousPosition = transform.position;
        previousRotation = transform.rotation.eulerAngles;
        previousLinearVelocity = linearVelocity;
    }
}
