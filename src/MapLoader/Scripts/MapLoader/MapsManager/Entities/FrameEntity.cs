/// <summary>
/// Map entity tying a pose and twist to a reference name and a unit string.
/// </summary>
public class FrameEntity : MapEntityAbs {
    public string RelativeTo { get; set; }
    public string Unit { get; set; }
    public PoseEntity Pose { get; set; }
    public TwistEntity Twist { get; set; }
}
