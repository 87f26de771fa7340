/// <summary>
/// Map entity for a tag with a name, size, integer id and family.
/// </summary>
public class VehicleTagEntity : MapEntityAbs {
    public string Name { get; set; }
    public float Size { get; set; }
    public int Id { get; set; }
    public string Family { get; set; }
}
