/*
 * Pose entity holding a position and radian roll, pitch and yaw angles, which it converts into a
 * Unity position and rotation.
 */
using UnityEngine;

public class PoseEntity : MapEntityAbs {
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }
    public float Roll { get; set; }
    public float Pitch { get; set; }
    public float Yaw { get; set; }

    public Vector3 ToUnityPosition() {
        // Y and Z swap places, so (1, 2, 3) becomes (1, 3, 2).
        return new Vector3(X, Z, Y);
    }
    public Quaternion ToUnityRotation() {
        return Quaternion.Euler(Mathf.Rad2Deg * -Roll, Mathf.Rad2Deg * -Yaw, Mathf.Rad2Deg * -Pitch);
    }
}
