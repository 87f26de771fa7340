/*
 * String helpers that uppercase the first character and cut the text from the last dot.
 */
using System;

public static class StringExtension
{
    public static string ToTitle(this string current)
    {
        if (current.Length == 0)
        {
            return current;
        }
        // Only the first character changes: "hello world" becomes "Hello world".
        return current.Substring(0, 1).ToUpper() + current[1..];
    }

    public static string RemoveFileExtension(this string current)
    {
        if (current.Length == 0)
        {
            return current;
        }
        int dot = current.LastIndexOf('.');
        if (dot < 0)
        {
            return current;
        }
        // Only the last extension goes: "a.tar.gz" becomes "a.tar".
        return current.Substring(0, dot);
    }
}
