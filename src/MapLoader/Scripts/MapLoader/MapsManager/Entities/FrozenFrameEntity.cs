/// <summary>
/// Map entity with one boolean, Frozen, and no other data or behavior.
/// </summary>
public class FrozenFrameEntity : MapEntityAbs {
    public bool Frozen { get; set; }
}
