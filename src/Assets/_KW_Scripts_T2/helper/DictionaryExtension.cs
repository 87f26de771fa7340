using System.Collections.Generic;

public static class DictionaryExtension
{
    public static T Get<T>(this Dictionary<string, T> d, string key, T defaultValue = default)
    {
        if (d.TryGetValue(key, out T value))
        {
            return value;
        }
        return defaultValue;
    }

    /// <summary>
    /// Updates current dictionary with information from the other dictionary.
    /// If the key exists in other and current, current will be updated.
    /// If key exists in other, but not in current, it will be copied to current.
    /// Othwerwise, current is unchanged.
    /// </summary>
    /// <param name="current">The target dictionary to be updated</param>
    /// <param name="other">The source dictionary to pull information from</param>
    public static void Update<T>(
        this Dictionary<string, T> current, Dictionary<string, T> other
    )
    {
        foreach (KeyValuePair<string, T> pair in other)
        {
            current[pair.Key] = pair.Value;
        }
    }

    public static void Update<K, T>(
        this Dictionary<K, T> current, Dictionary<K, T> other
    )
    {
        foreach (KeyValuePair<K, T> pair in other)
        {
            current[pair.Key] = pair.Value;
        }
    }
}
