/*
 * Rate-limits a keyed sensor's output through a shared gate. Each Update checks the gate in
 * SensorGates. If it is open and the measured gate frequency does not exceed sensorInfo.frequency,
 * Update calls the subclass's OnGateOpen, counts the event and closes the gate. Each opening
 * therefore yields one call.
 */
using UnityEngine;

public abstract class SensorNodeAbs : MonoBehaviour
{
    public string key;

    protected SensorInfo sensorInfo;

    protected void Start()
    {
        sensorInfo = App.Settings.map._sensors.Get(key, null);
    }

    protected abstract void OnGateOpen();

    protected void Update()
    {
        if (sensorInfo == null)
            return;

        if (GetGateFrequency() > sensorInfo.frequency)
            return;

        if (App.Settings.map.SensorGates.TryGetValue(key, out var gate) && gate.Open == true)
        {
            OnGateOpen();
            sensorInfo.AddGateEvent();
            CloseGate();
        }
    }

    protected void OpenGate()
    {
        App.Settings.map.SensorGates[key].Open = true;
    }

    protected void CloseGate()
    {
        App.Settings.map.SensorGates[key].Open = false;
    }

    // Compute gate frequency on the fly even if the gate is closed
    protected float GetGateFrequency()
    {
        if (!sensorInfo.gateStopwatch.IsRunning)
            return 0.0f;
        // 1000 over the elapsed milliseconds gives hertz, e.g. 50 ms is 20 Hz, before being
        // blended with the stored gateFrequency.
        float newFrequency = 1000f / (float)sensorInfo.gateStopwatch.ElapsedMilliseconds;
        return sensorInfo.GetUpdatedFrequency(sensorInfo.gateFrequency, newFrequency);
    }
}
