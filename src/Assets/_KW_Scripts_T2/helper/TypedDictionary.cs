/*
 * Holds values of mixed types under string keys and casts them back on Get; a missing key returns
 * the given default, while reading a value as the wrong type throws InvalidCastException.
 */
using System.Collections.Generic;

public class TypedDictionary
{
    private readonly Dictionary<string, System.Object> dict = new();

    public bool Has(string key)
    {
        return dict.ContainsKey(key);
    }

    public T Get<T>(string key, T defaultValue = default(T))
    {
        if (Has(key))
        {
            return (T) dict[key];
        }
        return defaultValue;
    }

    public void Set<T>(string key, T value)
    {
        dict[key] = value;
    }
}
