/*
 * Map entity holding a set of entity strings, so duplicate names collapse into one entry.
 */
using System.Collections.Generic;

public class RendererAssignment : MapEntityAbs {
    public HashSet<string> Entities { get; set; }
}
