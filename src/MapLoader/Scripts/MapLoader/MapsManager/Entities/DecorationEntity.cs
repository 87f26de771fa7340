/*
 * Map entity naming a decoration type with a string-to-string map of colors.
 */
using System.Collections.Generic;

public class DecorationEntity : MapEntityAbs {
    public string Type { get; set; }
    public Dictionary<string, string> Colors { get; set; }
}
