/// <summary>
/// Map entity with one visibility flag and no other data.
/// </summary>
public class TerrainEntity : MapEntityAbs {
    public bool Visible { get; set; }
}
