/// <summary>
/// Map entity describing a traffic sign by type, family and integer id.
/// </summary>
public class TrafficSignEntity : MapEntityAbs {
    public string Type { get; set; }
    public string Family { get; set; }
    public int Id { get; set; }
}
