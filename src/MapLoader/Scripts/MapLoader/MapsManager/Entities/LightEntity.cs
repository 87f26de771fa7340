/// <summary>
/// Map entity describing a named light by type, intensity, range, angle and color string.
/// </summary>
public class LightEntity : MapEntityAbs {
    public string Name { get; set; }
    public string Type { get; set; }
    public float Intensity { get; set; }
    public float Range { get; set; }
    public float Angle { get; set; }
    public string Color { get; set; }
}
