using UnityEngine;

public class PoseEntity : MapEntityAbs {
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public float Roll { get; set; }
    public float Pitch { get; set; }
    public float Yaw { get; set; }

    public Vector3 ToUnityPosition() {
        return new Vector3(X, Z, Y);
    }
    public Quaternion ToUnityRotation() {
        return Quaternion.Euler(57.29578f * -Roll, 57.29578f * -Yaw, 57.29578f * -Pitch);
    }
}
