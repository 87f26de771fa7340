using System.Collections.Generic;
using UnityEngine;

public class Step
{
    public string name;
    public List<AnimationGroup> groups;

    public Vector3 cameraPosition;
    public Vector3 cameraRotation;
    public int cameraFov;

    // Raw assembly data
    public AssemblyMediaEntity _media;
    public AssemblyInstructionsEntity _instructions;
    public AssemblyAnimationEntity _animations;
    public AssemblyCameraPoseEntity _cameraPose;

    // Constructor
    public Step(string name)
    {
        this.name = name;
        this.groups = new List<AnimationGroup>();
    }

    // Constructor
    public Step(string name, List<AnimationGroup> groups)
    {
        this.name = name;
        this.groups = groups;
    }

    // Compute fields based on raw data from assembly data file
    public void ComputeAssemblyData(AssemblyData assemblyData)
    {
        // If no assembly animation properties, exit.
        if (_animations == null)
        {
            return;
        }

        // Group animation steps belonging to the same animation group.
        Dictionary<int, List<AnimatedStep>> groups = new Dictionary<int, List<AnimatedStep>>();
        foreach (var raw in _animations.Animations)
        {
            if (!groups.ContainsKey(raw.Group))
            {
                groups[raw.Group] = new List<AnimatedStep>();
            }
            groups[raw.Group].Add(raw);
        }

        // Compute animations
        foreach (var kv in groups)
        {
            // Every group of the step shares the step's isolation data.
            var group = new AnimationGroup(kv.Value, _animations.Isolation);
            group.ComputeAssemblyData();
            // Groups are appended to the existing list, so calling this twice duplicates them.
            this.groups.Add(group);
        }

        // Default camera position: center of all components in the animation step
        Bounds bounds = new Bounds();
        bool empty = true;
        foreach (var group in this.groups)
        {
            foreach (var comp in group.components)
            {
                foreach (var go in comp.objects)
                {
                    // The first bounds are taken as they are. Encapsulating into the default
                    // Bounds would pull the center toward the origin. With no objects the center
                    // stays at zero.
                    if (empty)
                    {
                        bounds = go.part.GetMaxBounds();
                        empty = false;
                    }
                    else
                    {
                        bounds.Encapsulate(go.part.GetMaxBounds());
                    }
                }
            }
        }
        this.cameraPosition = bounds.center;

        // Overrides default camera position if camera pose properties defines a focus object
        if (DefinesCameraFocusTarget())
        {
            // Focus is a path relative to the robot root. Leading slashes are stripped so "/a/b"
            // and "a/b" resolve alike.
            var target = GameObject.Find(assemblyData.robot.GetPath() + "/" + _cameraPose.Focus.TrimStart('/'));
            if (target == null)
            {
                // When the target is missing, the bounds center is kept as the camera position.
                AppConsole.LogError("Camera target object '" + _cameraPose.Focus + "' not found in the scene.");
            }
            else
            {
                this.cameraPosition = target.transform.position;
            }
        }

        if (DefinesCameraOrientation())
        {
            var orientation = _cameraPose.Orientation.ToVector3();
            // For example, a raw z of 30 becomes 60 before conversion.
            orientation.z = (-orientation.z) + 90; // To correct for the rotation presets from the assembly data
            this.cameraRotation = orientation.ToUnity();
        }

        if (_cameraPose != null)
        {
            // Without a camera pose, cameraFov keeps its current value, which is 0 for a new Step.
            this.cameraFov = _cameraPose.Zoom;
        }
    }

    public bool DefinesCameraOrientation()
    {
        return _cameraPose != null && _cameraPose.Orientation != null;
    }

    public bool DefinesCameraFocusTarget()
    {
        return _cameraPose != null && _cameraPose.Focus != null;
    }
}
