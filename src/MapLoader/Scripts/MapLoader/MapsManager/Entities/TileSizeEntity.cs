/// <summary>
/// Map entity holding two float extents, X and Y, for a tile size.
/// </summary>
public class TileSizeEntity : MapEntityAbs {
    public float X { get; set; }
    public float Y { get; set; }
}
