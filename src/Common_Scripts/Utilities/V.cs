/*
 * Static shorthands that build a vector along a single axis, such as Y(2) giving (0, 2, 0), or the
 * zero vector.
 */
using UnityEngine;

public class V
{
    // For convenience

    public static Vector3 X(float x)
    {
        return new Vector3(x, 0f, 0f);
    }

    public static Vector3 Y(float y)
    {
        return new Vector3(0f, y, 0f);
    }

    public static Vector3 Z(float z)
    {
        return new Vector3(0f, 0f, z);
    }

    public static Vector3 Zero()
    {
        return Vector3.zero;
    }
}
