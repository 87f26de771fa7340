/*
 * Turns a string into a Unity Color, first as an HTML-style value through ColorUtility, then as
 * one of six colour names, and throws KeyNotFoundException when neither matches.
 */
using System.Collections.Generic;
using UnityEngine;

public static class Colors
{
    private static readonly Dictionary<string, Color> colors = new Dictionary<string, Color>
    {
        { "red", Color.red },
        { "green", Color.green },
        { "blue", Color.blue },
        { "grey", Color.grey },
        { "yellow", Color.yellow },
        { "magenta", Color.magenta }
    };

    public static Color GetColor(string color)
    {
        if (ColorUtility.TryParseHtmlString(color, out Color res))
        {
            return res;
        }
        else if (colors.TryGetValue(color.ToLower(), out res))
        {
            return res;
        }
        throw new KeyNotFoundException("Color '" + color + "' not recognized.");
    }
}
