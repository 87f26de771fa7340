/*
 * A process-wide key/value store reached through static methods. It is backed by a
 * ConcurrentDictionary, so concurrent reads and writes need no lock.
 */
using System.Collections.Concurrent;

public class Statistics {
    private static readonly ConcurrentDictionary<string, object> dict = new ConcurrentDictionary<string, object>();

    public static bool Has(string key) {
        return dict.ContainsKey(key);
    }

    /// <summary>
    /// A missing key yields null cast to T: a reference type gets null, and a non-nullable value
    /// type throws.
    /// </summary>
    public static T Get<T>(string key) {
        dict.TryGetValue(key, out var value);
        return (T) value; 
    }

    public static void Set<T>(string key, T value) {
        dict[key] = value;
    }
}
