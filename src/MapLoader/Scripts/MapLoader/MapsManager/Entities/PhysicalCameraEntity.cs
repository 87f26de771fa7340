/// <summary>
/// Map entity with horizontal and vertical field of view plus a width and a height.
/// </summary>
public class PhysicalCameraEntity : MapEntityAbs {
    public float HorizontalFov { get; set; }
    public float VerticalFov { get; set; }
    public uint Width { get; set; }
    public uint Height { get; set; }
}
