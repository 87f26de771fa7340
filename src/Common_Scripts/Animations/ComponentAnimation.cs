using System.Collections.Generic;
using UnityEngine;

public class ComponentAnimation
{
    // Name of the component
    public string name;

    // List of game objects and offsets
    public List<GameObjectAnimation> objects;

    // This name determines whether the animation goes in local or world space
    // It is relative to this name
    public string relativeTo;

    // Raw assembly data
    private readonly AnimationPose _rawStart;
    private readonly AnimationPose _rawEnd;
    private readonly AnimationIsolation _rawIsolation;

    // Constructor
    public ComponentAnimation(string name)
    {
        // Set attributes
        this.name = name;
        this.objects = new List<GameObjectAnimation>();
    }

    // Constructor
    public ComponentAnimation(string name, List<GameObjectAnimation> objects)
    {
        // Set attributes
        this.name = name;
        this.objects = objects;
    }

    // Assembly constructor
    public ComponentAnimation(string name, AnimationPose start, AnimationPose end, string relativeTo, AnimationIsolation isolation)
    {
        this.name = name;
        this.objects = new List<GameObjectAnimation>();
        this.relativeTo = relativeTo;

        this._rawStart = start;
        this._rawEnd = end;
        this._rawIsolation = isolation;
    }

    // Compute fields based on raw data from assembly data file
    public void ComputeAssemblyData()
    {
        if (!KB.knownComponents.ContainsKey(name))
        {
            AppConsole.LogWarning("Component '" + name + "' not found in the list of declared components.");
            return;
        }

        // Compute animation properties for each "layer", which is a visual part of the component.
        foreach (GameObject layer in KB.knownComponents[name].Objects)
        {
            GameObjectAnimation obj;
            try
            {
                obj = new GameObjectAnimation(layer, _rawStart, _rawEnd, _rawIsolation);
            }
            catch (System.NullReferenceException)
            {
                AppConsole.LogWarning("Found null object in component '" + name + "'.");
                continue;
            }

            obj.ComputeAssemblyData();
            this.objects.Add(obj);
        }
    }
}
