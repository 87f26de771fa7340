/// <summary>
/// Map entity pairing a wheel radius with a nested encoder entity.
/// </summary>
public class WheelEntity : MapEntityAbs {
    public float Radius { get; set; }
    public WheelEncoderEntity Encoder { get; set; }
}
