/*
 * Spins a wheel from the pose in the shared Frames map. Start keeps the initial local X and Y
 * angles. Each Update sets Z to the frame's roll, converted from radians to degrees and multiplied
 * by direction, so -1 reverses the spin.
 */
using UnityEngine;

public class WheelNode : MonoBehaviour
{
    public string key;

    public float direction = 1.0f;

    private float rotationX = 0.0f;
    private float rotationY = 0.0f;
    private float rotationZ = 0.0f;

    void Start()
    {
        var v = gameObject.transform.localRotation.eulerAngles;
        rotationX = v.x;
        rotationY = v.y;
    }

    void Update()
    {
        if (App.Settings.map.Frames.TryGetValue(key, out FrameEntity frameObj))
        {
            // Update wheel rotation
            rotationZ = Mathf.Rad2Deg * frameObj.Pose.Roll * direction;
            gameObject.transform.localRotation = Quaternion.Euler(rotationX, rotationY, rotationZ);
        }
    }
}
