using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// <para>
/// Class encapsulating log and debug print functionality.
/// Minimises code discrepancy between print messages in the application
/// and within the Unity Editor.
/// </para>
/// </summary>
public class AppConsole
{
    /// <summary>
    /// Get logs, filtered by level.
    /// </summary>
    /// <param name="levels">
    /// If supplied, used as a filter to select and return logs prefixed with the given levels.
    /// </param>
    /// <returns>
    /// List of log messages (unsorted).
    /// </returns>
    public static List<string> GetLogs(string[] levels = null)
    {
        // Returns the internal list itself, not a copy.
        if (levels == null)
        {
            return logs;
        }
        // Results are grouped in the order of levels, then in recording order. A level listed
        // twice is returned twice. Level keys are case-sensitive, so "info" and "INFO" are
        // separate.
        List<string> res = new();
        foreach (string level in levels)
        {
            if (levelToLinesNo.TryGetValue(level, out List<int> lines))
            {
                foreach (int line in lines)
                {
                    res.Add(
                        logs[line]
                    );
                }
            }
        }
        return res;
    }

    /// <summary>
    /// Test if any logs exist, optionally filtered by levels.
    /// </summary>
    /// <param name="levels">
    /// If supplied, used as a filter to select and return logs prefixed with the given levels.
    /// </param>
    /// <returns>
    /// True if a log with any of the supplied levels exists, False otherwise.
    /// </returns>
    public static bool HasLogs(string[] levels = null)
    {
        if (levels == null)
        {
            return logs.Count > 0;
        }
        foreach (string level in levels)
        {
            if (levelToLinesNo.ContainsKey(level) && levelToLinesNo[level].Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Standard log with custom levels.
    /// </summary>
    /// <param name="level">Custom message level.</param>
    /// <param name="message">Message to display.</param>
    /// <seealso cref="LogInfo(string)"/>
    /// <seealso cref="LogError(string)"/>
    /// <seealso cref="LogWarning(string)"/>
    /// <seealso cref="LogCritical(string)"/>
    /// <seealso cref="LogDebug(string)"/>
    public static void Log(string level, string message)
    {
        // The level is uppercased only in the text. Recording uses the level exactly as passed.
        string prompt = $"[{level.ToUpper()}]: {message}";

        if (Application.isEditor)
        {
            // Matching here ignores case. Unknown levels fall to default and go to Debug.Log.
            switch (level.ToLower())
            {
                case "info":
                case "debug":
                default:
                    Debug.Log(prompt);
                    break;
                case "warning":
                    Debug.LogWarning(prompt);
                    break;
                case "error":
                case "critical":
                    Debug.LogError(prompt);
                    break;
            }
        }
        else
        {
            // Outside the editor every level goes to standard output.
            Console.WriteLine(prompt);
        }

        // Recording is off by default. Messages logged before record is set are not kept.
        if (record)
        {
            if (!levelToLinesNo.ContainsKey(level))
            {
                levelToLinesNo[level] = new List<int>();
            }
            // logs.Count is taken before the add, so it equals the index the new message gets.
            levelToLinesNo[level].Add(logs.Count);

            logs.Add(prompt);
        }
    }

    /// <summary>
    /// Logging an INFO message.
    /// </summary>
    /// <param name="message">Message to display.</param>
    public static void LogInfo(string message)
    {
        Log("info", message);
    }

    /// <summary>
    /// Logging a WARN message.
    /// </summary>
    /// <param name="message">Message to display.</param>
    public static void LogWarning(string message)
    {
        Log("warning", message);
    }

    /// <summary>
    /// Logging an ERROR message.
    /// </summary>
    /// <param name="message">Message to display.</param>
    public static void LogError(string message)
    {
        Log("error", message);
    }

    /// <summary>
    /// Logging a CRITICAL message.
    /// </summary>
    /// <param name="message">Message to display.</param>
    public static void LogCritical(string message)
    {
        Log("critical", message);
    }

    /// <summary>
    /// Logging a DEBUG message.
    /// </summary>
    /// <param name="message">Message to display.</param>
    /// <remarks>Has no effect when called from a non-debug application.</remarks>
    public static void LogDebug(string message)
    {
        // Debug messages always appear in the editor. Elsewhere they depend on App.Settings.debug.
        if (Application.isEditor || App.Settings.debug)
        {
            Log("debug", message);
        }
    }

    /// <summary>
    /// Logging an INFO message.
    /// </summary>
    /// <param name="exc">Exception to display.</param>
    public static void LogInfo(Exception exc)
    {
        Log("info", exc.ToString());
    }

    /// <summary>
    /// Logging a WARN message.
    /// </summary>
    /// <param name="exc">Exception to display.</param>
    public static void LogWarning(Exception exc)
    {
        Log("warning", exc.ToString());
    }


    /// <summary>
    /// Logging an ERROR message.
    /// </summary>
    /// <param name="exc">Exception to display.</param>
    public static void LogError(Exception exc)
    {
        Log("error", exc.ToString());
    }

    /// <summary>
    /// Logging a CRITICAL message.
    /// </summary>
    /// <param name="exc">Exception to display.</param>
    public static void LogCritical(Exception exc)
    {
        Log("critical", exc.ToString());
    }

    /// <summary>
    /// Logging a DEBUG message.
    /// </summary>
    /// <param name="exc">Exception to display.</param>
    /// <remarks>Has no effect when called from a non-debug application.</remarks>
    public static void LogDebug(Exception exc)
    {
        // Routed through LogDebug(string) so the same debug gate applies.
        LogDebug(exc.ToString());
    }
    public static bool record = false;
    private static readonly List<string> logs = new();
    /// <summary>
    /// Level -&gt; indices into logs. logs only grows, so stored indices stay valid.
    /// </summary>
    private static readonly Dictionary<string, List<int>> levelToLinesNo = new();
}
