/// <summary>
/// Map entity with a name, angle, frequency and maximum distance, and no logic.
/// </summary>
public class TimeOfFlightEntity : MapEntityAbs {
    public string Name { get; set; }
    public float Angle { get; set; }
    public float Frequency { get; set; }
    public float MaximumDistance { get; set; }
}
