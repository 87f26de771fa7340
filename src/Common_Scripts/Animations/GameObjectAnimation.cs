/*
 * Holds start, end and isolation offsets for one game object and turns them into target poses
 * relative to the pose it had when constructed. The assembly constructor keeps raw AnimationPose
 * and AnimationIsolation data behind identity offsets. ComputeAssemblyData must then run to
 * replace those offsets with the converted raw values. World-space results include the isolation
 * offset; local-space results leave it out.
 */
using UnityEngine;

public class GameObjectAnimation
{
    // Component part (mesh)
    public GameObject part;

    // Start & End offsets
    public Offset start;
    public Offset end;

    // Isolation offset
    public Offset isolation;

    // Component's original position/orientation
    private Vector3 _originalPosition;
    private Quaternion _originalRotation;
    private Vector3 _originalLocalPosition;
    private Quaternion _originalLocalRotation;
    private Vector3 _originalLocalScale;

    // Raw assembly data
    private readonly AnimationPose _rawStart;
    private readonly AnimationPose _rawEnd;
    private readonly AnimationIsolation _rawIsolation;

    // Constructor
    public GameObjectAnimation(GameObject part, Offset start)
    {
        this.part = part;
        this.start = start;
        this.end = new Offset();

        // The pose is recorded at construction, so later moves of part do not shift the base that
        // the Start and End methods add offsets to.
        _originalPosition = part.transform.position.Copy();
        _originalRotation = part.transform.rotation.Copy();
        _originalLocalPosition = part.transform.localPosition.Copy();
        _originalLocalRotation = part.transform.localRotation.Copy();
        _originalLocalScale = part.transform.localScale.Copy();
    }

    // Constructor
    public GameObjectAnimation(GameObject part, Offset start, Offset end)
    {
        this.part = part;
        this.start = start;
        this.end = end;

        _originalPosition = part.transform.position.Copy();
        _originalRotation = part.transform.rotation.Copy();
        _originalLocalPosition = part.transform.localPosition.Copy();
        _originalLocalRotation = part.transform.localRotation.Copy();
        _originalLocalScale = part.transform.localScale.Copy();
    }

    // Assembly constructor
    public GameObjectAnimation(GameObject part, AnimationPose start, AnimationPose end, AnimationIsolation isolation)
    {
        this.part = part;
        // Identity offsets keep these fields non-null, so ComputeAssemblyData can call
        // ComputeAssemblyData on them even when the matching raw data is null.
        this.start = new Offset();
        this.end = new Offset();
        this.isolation = new Offset();

        _originalPosition = part.transform.position.Copy();
        _originalRotation = part.transform.rotation.Copy();
        _originalLocalPosition = part.transform.localPosition.Copy();
        _originalLocalRotation = part.transform.localRotation.Copy();
        _originalLocalScale = part.transform.localScale.Copy();

        _rawStart = start;
        _rawEnd = end;
        _rawIsolation = isolation;
    }

    // Compute start position in world space
    public Vector3 StartPosition()
    {
        // Offsets add along world axes: original (0,1,0), isolation (0,0.5,0) and start (1,0,0)
        // give (1,1.5,0).
        return _originalPosition + isolation.position + start.position;
    }

    // Compute start rotation in world space
    public Quaternion StartRotation()
    {
        // The rightmost quaternion applies first, so the original rotation is turned by the
        // isolation rotation and then by the start rotation. Both are left-multiplied and so act
        // about world axes.
        return start.rotation * isolation.rotation * _originalRotation;
    }

    // Compute end position in world space
    public Vector3 EndPosition()
    {
        return _originalPosition + isolation.position + end.position;
    }

    // Compute end rotation in world space
    public Quaternion EndRotation()
    {
        return end.rotation * isolation.rotation * _originalRotation;
    }

    // Compute start position in local space
    public Vector3 StartLocalPosition()
    {
        // The local variants add only the start or end offset, never isolation.
        return _originalLocalPosition + start.position;
    }

    // Compute start rotation in local space
    public Quaternion StartLocalRotation()
    {
        return start.rotation * _originalLocalRotation;
    }

    // Compute end position in local space
    public Vector3 EndLocalPosition()
    {
        return _originalLocalPosition + end.position;
    }

    // Compute end rotation in local space
    public Quaternion EndLocalRotation()
    {
        return end.rotation * _originalLocalRotation;
    }

    public Vector3 StartLocalScale()
    {
        // The product is per component: original scale (2,2,2) with start scale (0.5,1,1) gives
        // (1,2,2), and the default scale (1,1,1) keeps the original.
        return Vector3.Scale(_originalLocalScale, start.scale);
    }

    public Vector3 EndLocalScale()
    {
        return Vector3.Scale(_originalLocalScale, end.scale);
    }

    // Compute fields based on raw data from assembly data file
    public void ComputeAssemblyData()
    {
        if (_rawStart != null)
        {
            this.start = new Offset(_rawStart.Position, _rawStart.Orientation, _rawStart.Scale);
        }
        // This is called whether or not raw data exists. An Offset built without raw vectors keeps
        // its values; one built from raw data only receives them here.
        this.start.ComputeAssemblyData();

        if (_rawEnd != null)
        {
            this.end = new Offset(_rawEnd.Position, _rawEnd.Orientation, _rawEnd.Scale);
        }
        this.end.ComputeAssemblyData();

        if (_rawIsolation != null)
        {
            // Isolation gets no raw scale, so its scale stays (1,1,1).
            this.isolation = new Offset(_rawIsolation.Position, _rawIsolation.Orientation, null);
        }
        this.isolation.ComputeAssemblyData();
    }
}
