/*
 * Once ready, binds to one sensor by key and shows its name and type. It then refreshes the
 * frequency, bandwidth, gate rate and message count at most five times a second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SensorPanelUI : MonoBehaviour
{
    public string key;
    public Text nameText;
    public Text typeText;
    public Text frequencyText;
    public Text bandwidthText;
    public Text gateText;
    public Text countText;

    private SensorInfo sensor;
    private bool initialized;
    private readonly float updateFrequency = 5.0f; // update frequency
    private float lastUpdate;

    private void Setup()
    {
        sensor = App.Settings.map._sensors.Get(key);

        if (sensor == null)
        {
            return;
        }

        typeText.text = sensor.type;
        nameText.text = sensor.name;

        initialized = true;
    }

    void Update()
    {
        if (App.status == App.AppStatus.READY && !initialized)
        {
            Setup();
        }

        if (!initialized)
        {
            return;
        }

        // 1 / 5 gives a minimum refresh interval of 0.2 s, and lastUpdate starts at zero.
        if (Time.time - lastUpdate < 1 / updateFrequency)
        {
            return;
        }

        // The current rate is shown against the configured rate.
        frequencyText.text = $"{Math.Round(sensor.currentFrequency, 1)} Hz / " +
                             $"{Math.Round(sensor.frequency, 1)} Hz";
        // Divided by 1000 for kB/s, so 25600 shows as 25.6.
        bandwidthText.text = $"{Math.Round(sensor.bandwidth / 1000.0f, 1)} kB/s";
        gateText.text = $"{Math.Round(sensor.gateFrequency, 1)} Hz / " +
                        $"{Math.Round(sensor.frequency, 1)} Hz";
        countText.text = $"{sensor.messageCount}";

        lastUpdate = Time.time;
    }
}
