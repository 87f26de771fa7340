/*
 * Start builds a Timer from frequency with Fire as its callback. Fire finds the named sensor's
 * gate on the current map once, caches it and opens it.
 */
using UnityEngine;
using static App;

public class SandboxFixedFrequencySensor : MonoBehaviour
{
    public float frequency;

    public string sensor;

    private Timer timer;

    private SensorGateEntity gate;

    void Start()
    {
        timer = new Timer(frequency, Fire);
        timer.Start();
    }

    private void Fire()
    {
        // When no map is loaded or the sensor has no gate yet, Fire returns and tries the lookup
        // again on its next call.
        if (gate == null && (Settings.map == null || !Settings.map.SensorGates.TryGetValue(sensor, out gate)))
        {
            return;
        }

        gate.Open = true;
    }
}
