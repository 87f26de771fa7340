/*
 * Adds each entry of other to current in place, as a union; a null other leaves current unchanged.
 */
using System.Collections.Generic;

public static class HashSetExtension
{
    public static void Update<T>(this HashSet<T> current, HashSet<T> other)
    {
        if (other == null)
        {
            return;
        }
        foreach (T entry in other)
        {
            current.Add(entry);
        }
    }
}
