/*
 * Marker entity data: a shape type numbered 0 to 6 and stored as a ushort, plus an action, a scale
 * and a color.
 */
using UnityEngine;

public class MarkerEntity : MapEntityAbs {
    public enum MarkerType : ushort {
        CUBE = 0,
        SPHERE = 1,
        CYLINDER = 2,
        QUAD = 3,
        CONE = 4,
        TEXT = 5,
        TRAJECTORY = 6
    }
    public MarkerType Type { get; set; } 
    public MarkerAction Action { get; set; }
    public Vector3 Scale { get; set; }
    public Color Color { get; set; }
}
