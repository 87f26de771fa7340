/*
 * Returns a new Quaternion built from the same x, y, z and w components.
 */
using UnityEngine;

public static class QuaternionExtension
{
    public static Quaternion Copy(this Quaternion q)
    {
        return new Quaternion(q.x, q.y, q.z, q.w);   
    }
}
