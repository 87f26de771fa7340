using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;


public static class T2Profiler
{

    // ------------------------------------------------------------------------ Configuration
    public static bool enabled = false;

    // ------------------------------------------------------------------------ Attributes
    // Private "buffer" where to store the currently running timers
    private static readonly Dictionary<string, Stopwatch> _buffer = new Dictionary<string, Stopwatch>();

    // Storing the timings throughout the application lifetime
    // Dictionary of key->queue of readings
    private static readonly Dictionary<string, double[]> _data = new Dictionary<string, double[]>();
    private static readonly Dictionary<string, uint> _dataCursor = new Dictionary<string, uint>();
    /// <summary>
    /// Each key keeps a ring buffer of the last 200 readings.
    /// </summary>
    private static readonly uint _dataHistoryLength = 20 * 10;
    private static readonly Dictionary<string, int> _count = new Dictionary<string, int>();
    private static readonly Dictionary<string, T2ProfilerContext> _contexts = new Dictionary<string, T2ProfilerContext>();

    // Hardcoding some data for the formatting function
    private static string TABLE_SEPARATOR = "+-{0}-+-------------+-------------+-------------+\n";
    private static string TABLE_HEADER_FMT = "| {0} |   # Calls   |  Time (ms)  |  Freq (Hz)  |\n";
    private static string TABLE_ROW_FMT =    "| {0} | {1} | {2} | {3} |\n";

    public class T2ProfilerContext: IDisposable
    {
        private readonly string key;
        public T2ProfilerContext(string key)
        {
            this.key = key;
            Tick(this.key);
        }

        public void Dispose()
        {
            T2Profiler.Tock(key);
        }
    }

    // ------------------------------------------------------------------------ API
    /// <summary>
    /// Begin code chunk profiling.
    /// </summary>
    /// <param name="key"><c>string</c> ID of the profile block.</param>
    public static void Tick(string key)
    {
        // When disabled this is a no-op. A Tock made while disabled drops that reading.
        if (!enabled)
        {
            return;
        }
        // A second Tick on a running key restarts it, discarding the first timing, so the same key
        // cannot be nested.
        if (_buffer.TryGetValue(key, out Stopwatch s))
        {
            s.Reset();
        }
        else {
            s = new Stopwatch();
            _buffer[key] = s;
            
            // Statistics are created only on the first Tick. A Tock for a key never ticked is
            // ignored.
            _count[key] = 0;
            _data[key] = new double[_dataHistoryLength];
            _dataCursor[key] = 0;
        }
        s.Start();
    }

    /// <summary>
    /// End code chunk profiling.
    /// </summary>
    /// <param name="key"><c>string</c> ID of the profile block.</param>
    public static void Tock(string key)
    {
        if (!enabled)
        {
            return;
        }
        if (_buffer.TryGetValue(key, out Stopwatch s))
        {
            s.Stop();
            _count[key] += 1;
            uint cursor = _dataCursor[key];
            _data[key][cursor] = s.Elapsed.TotalMilliseconds;
            // Wraps the cursor, e.g. 199 -> 0, so the oldest reading is overwritten next.
            _dataCursor[key] = (_dataCursor[key] + 1) % _dataHistoryLength;
        }
    }

    /// <summary>
    /// One context per key is cached and reused. Each call ticks, and disposing it tocks. The
    /// context is created even while disabled.
    /// </summary>
    public static T2ProfilerContext Profile(string key)
    {
        if (_contexts.TryGetValue(key, out T2ProfilerContext context))
        {
            Tick(key);
            return context;
        }
        context = new T2ProfilerContext(key);
        _contexts[key] = context;
        return context;
    }

    // ------------------------------------------------------------------------ Info Utilities
    /// <summary>
    /// Sort profile data by key and print to console.
    /// </summary>
    public static void Print()
    {
        if (!enabled)
        {
            return;
        }
        // Determine size of name for formatting
        int nameSize = 0;
        // The key column is as wide as the longest key.
        foreach (string key in _data.Keys)
        {
            nameSize = System.Math.Max(key.Length, nameSize);
        }

        // Build the iterative table
        string table = "";
        // Compute header
        table += String.Format(TABLE_SEPARATOR, new string('-', nameSize));
        table += String.Format(TABLE_HEADER_FMT, AlignLeft("Key", nameSize));
        table += String.Format(TABLE_SEPARATOR, new string('-', nameSize));

        // Sort callers by key
        List<string> callers = new(_count.Keys);
        callers.Sort();

        // Build table of stats
        foreach (string name in callers)
        {
            double[] historyTimes = _data[name];
            int callCount = _count[name];
            // Capped at the history length, e.g. 250 calls give 200 readings. Unfilled slots are
            // zero, so summing the whole array is correct before the buffer wraps.
            int readings = (int) Math.Min((uint) callCount, _dataHistoryLength);
            if (readings == 0)
            {
                continue;
            }
            double avgTime =  historyTimes.Sum() / readings;
            // Milliseconds to Hz, e.g. 4 ms gives 250 Hz. A zero average gives infinity.
            double avgFreq =  1d / (avgTime / 1000d);

            string row = String.Format(
                TABLE_ROW_FMT,
                AlignLeft(name, nameSize),
                AlignRight(String.Format("{0}", callCount), 11),
                AlignRight(String.Format("{0}", Math.Round(avgTime, 4)), 11),
                AlignRight(String.Format("{0}", Math.Round(avgFreq, 4)), 11)
            );
            table += row;
            table += String.Format(TABLE_SEPARATOR, new string('-', nameSize));
        }
        // Goes through LogInfo, so it is recorded when AppConsole.record is set.
        AppConsole.LogInfo("\nEngine Profiling Information:\n" + table + "\n");
    }

    // Small (private) utility function to format message strings
    // The standard library doesn't provide a nice way of doing this
    private static string Align(string text, int size, int direction)
    {
        // A negative width left-aligns and a positive one right-aligns, e.g. size 5, direction -1
        // gives "{0, -5}". Longer text is not truncated.
        return String.Format(
            "{0, " + (size * direction).ToString() + "}",
            text
        );
    }

    // Align to the front; the provided size determines the fixed width
    private static string AlignLeft(string text, int size)
    {
        return Align(text, size, -1);
    }

    // Align to the back; the provided size determines the fixed width
    private static string AlignRight(string text, int size)
    {
        return Align(text, size, 1);
    }
}
