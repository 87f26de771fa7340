using System.Collections.Generic;

public class AnimationGroup
{
    public List<ComponentAnimation> components;

    // Raw assembly data
    private List<AnimatedStep> _raw;
    private AnimationIsolation _isolation;

    // Constructor
    public AnimationGroup()
    {
        this.components = new List<ComponentAnimation>();
    }

    // Constructor
    public AnimationGroup(List<ComponentAnimation> components)
    {
        this.components = components;
    }

    // Assembly constructor
    public AnimationGroup(List<AnimatedStep> raw, AnimationIsolation isolation)
    {
        this.components = new List<ComponentAnimation>();

        this._raw = raw;
        this._isolation = isolation;
    }

    // Compute fields based on raw data from assembly data file
    public void ComputeAssemblyData()
    {
        // If no raw assembly data to analyze, exit.
        if (_raw == null)
        {
            return;
        }

        foreach (var step in _raw)
        {
            foreach (string name in step.Components)
            {
                var component = new ComponentAnimation(name, step.Start, step.End, step.RelativeTo, _isolation);
                component.ComputeAssemblyData();
                this.components.Add(component);
            }
        }
    }
}
