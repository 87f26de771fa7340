/*
 * Sends an empty sensor message, stamped with seconds since the Unix epoch, whenever the base
 * class finds this gate open.
 */
using System;

public class PresenceSensorNode : SensorNodeAbs
{
    private readonly DateTime epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    protected override void OnGateOpen()
    {
        // Send message to Bob
        byte[] bytes = new EmptyMessage().Serialize();
        var duration = DateTime.UtcNow - epoch;
        DataOutConnector.SendBlob("sensor", key, App.sessionID, bytes, duration.TotalSeconds);
    }
}
