/*
 * Simulates a time-of-flight sensor found by key in the map settings. Start builds three rotations
 * about the object's up axis, spread across the entity's angle. On each gate opening, OnGateOpen
 * casts a ray along each rotated forward direction and averages the hits. It then sends the
 * distance as a serialized float blob with a Unix-epoch timestamp and records the blob size in the
 * shared sensor statistics.
 */
using System;
using UnityEngine;

public class TimeOfFlightNode : SensorNodeAbs
{
    private readonly DateTime epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private TimeOfFlightEntity tofObj;

    private Quaternion[] angles = new Quaternion[3];
    private RaycastHit hit;

    protected void Start()
    {
        base.Start();

        App.Settings.map.TimeOfFlights.TryGetValue(key, out tofObj);

        if (tofObj == null)
            return;

        // Define ray directions
        Vector3 u = gameObject.transform.up;
        // The angle is in radians and is converted to degrees and halved. An angle of 0.5 rad
        // gives rays at about -14.3, 0 and +14.3 degrees.
        angles[0] = Quaternion.AngleAxis(-tofObj.Angle * Mathf.Rad2Deg * 0.5f, u);
        angles[1] = Quaternion.AngleAxis(0.0f, u);
        angles[2] = Quaternion.AngleAxis(tofObj.Angle * Mathf.Rad2Deg * 0.5f, u);

        sensorInfo = App.Settings.map._sensors.Get(key, null);
    }

    protected override void OnGateOpen()
    {
        if (tofObj == null)
            return;

        // If no ray hits within the maximum distance, the reported value stays at that maximum.
        float d = tofObj.MaximumDistance;

        // Perform three measurements, average the valid ones, or return 'Infinity'
        float sum = 0;
        int count = 0;
        Vector3 p = gameObject.transform.position;
        float m = tofObj.MaximumDistance;
        foreach (var theta in angles)
        {
            var v = theta * gameObject.transform.forward;
            if (Physics.Raycast(p, v, out hit, m))
            {
                sum += hit.distance;
                count++;
            }
        }
        if (count > 0)
        {
            // For example, hits at 2.0 and 3.0 with the third ray missing give 2.5.
            d = sum / count;
        }

        // Transform Unity to ROS timestamp
        // Unity: epoch: Jan 1, 1970
        // ROS: epoch: Jan 1, 1970
        var duration = DateTime.UtcNow - epoch;

        // Get data from simulation and send back to Bob
        var msg = new FloatMessage { Value = d };
        byte[] bytes = msg.Serialize();
        DataOutConnector.SendBlob("sensor", key, App.sessionID, bytes, duration.TotalSeconds);

        sensorInfo.AddMessage(bytes.Length);
    }
}
