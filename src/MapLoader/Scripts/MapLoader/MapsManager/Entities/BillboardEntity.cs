/// <summary>
/// Map entity with a fixed prefab identifier, a lights flag and a graphics string.
/// </summary>
public class BillboardEntity : MapEntityAbs {
    public const string prefabID = "Billboard";

    public bool Lights { get; set; }
    public string Graphics { get; set; }
}
