using UnityEngine;

public class Offset
{
    public Vector3 position; // Positional offset
    public Quaternion rotation; // Rotation offset from +y
    public Vector3 scale; // Scale factor

    // Raw assembly data
    private readonly AnimationVector3 _rawPosition;
    private readonly AnimationVector3 _rawRotation;
    private readonly AnimationVector3 _rawScale;

    // Default constructor: no offset
    public Offset()
    {
        position = Vector3.zero;
        rotation = Quaternion.identity;
        // A unit scale leaves the original scale unchanged, because the factor is multiplied
        // component-wise.
        scale = new Vector3(1, 1, 1);
    }

    // Only positional offset
    public Offset(Vector3 position)
    {
        this.position = position;
        rotation = Quaternion.identity;
        scale = new Vector3(1, 1, 1);
    }

    // Positional and Euler angle offset
    public Offset(Vector3 position, Vector3 rotation)
    {
        this.position = position;
        this.rotation = Quaternion.Euler(rotation);
        scale = new Vector3(1, 1, 1);
    }

    // Positional offset, Euler angle offset and scale factor
    public Offset(Vector3 position, Vector3 rotation, Vector3 scale)
    {
        this.position = position;
        this.rotation = Quaternion.Euler(rotation);
        this.scale = scale;
    }

    // Positional and quaternion offset
    public Offset(Vector3 position, Quaternion rotation)
    {
        this.position = position;
        this.rotation = rotation;
        scale = new Vector3(1, 1, 1);
    }

    // Positional offset, quaternion offset and scale factor
    public Offset(Vector3 position, Quaternion rotation, Vector3 scale)
    {
        this.position = position;
        this.rotation = rotation;
        this.scale = scale;
    }

    // Assembly constructor
    public Offset(AnimationVector3 position, AnimationVector3 rotation, AnimationVector3 scale)
    {
        // Fields start at identity so that any raw component left null keeps a neutral value after
        // ComputeAssemblyData.
        this.position = Vector3.zero;
        this.rotation = Quaternion.identity;
        this.scale = new Vector3(1, 1, 1);

        this._rawPosition = position;
        this._rawRotation = rotation;
        this._rawScale = scale;
    }

    // Compute fields based on raw data from assembly data file.
    public void ComputeAssemblyData()
    {
        if (_rawPosition != null)
        {
            this.position = _rawPosition.ToVector3().ToUnity();
        }

        if (_rawRotation != null)
        {
            var rotation = _rawRotation.ToVector3().ToUnity();
            // Quaternion.Euler takes degrees, so the converted raw rotation is read as degrees.
            this.rotation = Quaternion.Euler(rotation);
        }

        if (_rawScale != null)
        {
            // Unlike position and rotation, scale is not passed through ToUnity.
            this.scale = _rawScale.ToVector3(1);
        }
    }
}
