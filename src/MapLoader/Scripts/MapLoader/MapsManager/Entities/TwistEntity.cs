/*
 * Map entity holding six float components, three V values and three W values, with no logic.
 */
using UnityEngine;

public class TwistEntity : MapEntityAbs {
    public float VX { get; set; }
    public float VY { get; set; }
    public float VZ { get; set; }
    public float WX { get; set; }
    public float WY { get; set; }
    public float WZ { get; set; }
}
