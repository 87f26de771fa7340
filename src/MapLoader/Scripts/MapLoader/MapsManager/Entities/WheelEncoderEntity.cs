/// <summary>
/// Map entity holding an integer encoder resolution and nothing else.
/// </summary>
public class WheelEncoderEntity : MapEntityAbs {
    public int Resolution { get; set; }
}
