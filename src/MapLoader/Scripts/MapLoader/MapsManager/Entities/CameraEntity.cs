/*
 * Stores camera settings for a map entity: name, size, frame rate, distortion values and a
 * nested-list matrix from which focal and center values are read.
 */
using System.Collections.Generic;

public class CameraEntity : MapEntityAbs {
    public string Name { get; set; }
    public List<List<float>> CameraMatrix { get; set; }
    public List<float> DistortionParameters { get; set; }
    public uint Width { get; set; }
    public uint Height { get; set; }
    public uint FrameRate { get; set; }
    /// <summary>
    /// Each getter indexes CameraMatrix directly, so a null matrix, or one smaller than two rows by
    /// three columns, throws.
    /// </summary>
    public float Fx { get => CameraMatrix[0][0]; }
    public float Fy { get => CameraMatrix[1][1]; }
    public float Cx { get => CameraMatrix[0][2]; }
    public float Cy { get => CameraMatrix[1][2]; }
}
