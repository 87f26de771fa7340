using UnityEngine;

public class CameraOrientation
{
    public float X { get; set; }
    public float Y { get; set; }
    public float Z { get; set; }

    public Vector3 ToVector3()
    {
        return new Vector3(X, Y, Z);
    }

    public Vector3 ToVector3(float neutralValue)
    {
        return new Vector3( X == 0 ? neutralValue : X, 
                            Y == 0 ? neutralValue : Y, 
                            Z == 0 ? neutralValue : Z
        );
    }
}

public class AssemblyCameraPoseEntity : MapEntityAbs
{
    // Desired camera position
    public CameraOrientation Orientation { get; set; }

    // Which object needs to be framed
    public string Focus { get; set; }

    // If the object is being approached/moved away from. Can be used instead of defining explicit position
    public int Zoom { get; set; }
}
