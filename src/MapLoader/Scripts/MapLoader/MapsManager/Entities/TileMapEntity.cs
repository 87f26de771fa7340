/// <summary>
/// Map entity whose only data is a nested tile size object.
/// </summary>
public class TileMapEntity : MapEntityAbs {
    public TileSizeEntity TileSize { get; set; }
}
