/// <summary>
/// Holds an array of image strings for a map entity, with no logic beyond storage.
/// </summary>
public class AssemblyMediaEntity : MapEntityAbs {
    public string[] Images { get; set; }
}
