using UnityEngine;

public static class Vector3Extension
{
    /// <summary>
    /// Convert a vector from the map's frame (z up) to Unity's frame (y up).
    /// </summary>
    public static Vector3 ToUnity(this Vector3 v)
    {
        return new Vector3(v.x, v.z, v.y);
    }

    public static Vector3 Copy(this Vector3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    /// <summary>
    /// Rotate this point around a pivot by the given Euler angles.
    /// </summary>
    public static Vector3 RotateAroundPivot(this Vector3 point, Vector3 pivot, Vector3 eulerAngles)
    {
        return Quaternion.Euler(eulerAngles) * (point - pivot) + pivot;
    }
}
