/*
 * Tracks message statistics for one sensor: a count, a smoothed message rate, a smoothed bandwidth
 * and a separately smoothed gate rate. Each rate comes from the time between consecutive calls,
 * and a stopwatch that restarts on every call measures that time.
 */
using System.Diagnostics;

public class SensorInfo
{
    /// <summary>
    /// Smoothing weight: each update keeps 90% of the old value and takes 10% of the new sample.
    /// </summary>
    private static readonly float alpha = 0.9f;

    public readonly string name;
    public readonly string type;
    public readonly float frequency;
    public float currentFrequency;
    public float gateFrequency;

    public uint messageCount;
    public float bandwidth; // Bits per second

    // Used to measure time between messages
    public Stopwatch stopwatch = new Stopwatch();
    public Stopwatch gateStopwatch = new Stopwatch();

    public SensorInfo(string type, string name, float frequency)
    {
        this.type = type;
        this.name = name;
        this.frequency = frequency;
    }

    public void AddMessage(float bytes)
    {
        messageCount++;

        // Update current frequency
        if (stopwatch.IsRunning)
        {
            stopwatch.Stop();
            // The first call only starts the stopwatch. For example, a 50 ms gap gives a 20 Hz
            // sample, and an old rate of 10 Hz becomes 0.9*10+0.1*20 = 11 Hz.
            float newFrequency = 1000f / (float)stopwatch.ElapsedMilliseconds;
            currentFrequency = GetUpdatedFrequency(currentFrequency, newFrequency);
            // The bandwidth sample is the instantaneous rate times the size passed in, smoothed
            // with the same weight.
            bandwidth = alpha * bandwidth + (1f - alpha) * newFrequency * bytes;
        }
        stopwatch.Restart();
    }

    public void AddGateEvent()
    {
        // Update gate frequency
        if (gateStopwatch.IsRunning)
        {
            gateStopwatch.Stop();
            float newFrequency = 1000f / (float)gateStopwatch.ElapsedMilliseconds;
            gateFrequency = GetUpdatedFrequency(gateFrequency, newFrequency);
        }
        gateStopwatch.Restart();
    }

    public float GetUpdatedFrequency(float frequency, float newFrequency)
    {
        return alpha * frequency + (1f - alpha) * newFrequency;
    }
}
