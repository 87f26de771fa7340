/// <summary>
/// Map entity with a name and a frequency value, and no behavior.
/// </summary>
public class IMUEntity : MapEntityAbs {
    public string Name { get; set; }
    public float Frequency { get; set; }
}
