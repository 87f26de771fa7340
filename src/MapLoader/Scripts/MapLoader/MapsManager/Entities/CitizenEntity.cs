/// <summary>
/// Map entity with no data besides a fixed prefab identifier constant.
/// </summary>
public class CitizenEntity : MapEntityAbs {
    public const string prefabID = "Duckie/Citizen";
}
