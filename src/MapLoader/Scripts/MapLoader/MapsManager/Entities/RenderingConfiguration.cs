/// <summary>
/// Map entity of four rendering toggles: lens distortion, HDR, anti-aliasing and shadows.
/// </summary>
public class RenderingConfiguration : MapEntityAbs {
    public bool LensDistortion { get; set; }
    public bool Hdr { get; set; }
    public bool AntiAliasing { get; set; }
    public bool Shadows { get; set; }
}
