/*
 * Holds inspector-set data for an assembly scene: the map name, robot identity and object, the
 * initial camera pose and field of view, and an outline texture.
 */
using UnityEngine;

public class AssemblyData : MonoBehaviour
{
    public string mapName;

    public string robotType;

    public string robotModel;

    public GameObject robot;

    public Vector3 initialCameraFocalPointPosition;

    public Vector3 initialCameraFocalPointRotation;

    public float initialCameraFieldOfView;

    public Texture2D robotOutline;
}
