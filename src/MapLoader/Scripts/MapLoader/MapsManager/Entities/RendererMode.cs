/// <summary>
/// Map entity with a single interactive flag and no behavior.
/// </summary>
public class RendererMode : MapEntityAbs {
    public bool Interactive { get; set; }
}
