using System;
using System.Collections.Generic;
using UnityEngine;

public class MultipartComponentSelection : ObjectsSelection
{
    public List<Action<HWComponent>> onComponentSelection = new List<Action<HWComponent>>();
    
    protected override GameObject[] GetObjectsToColor(Transform t)
    {
        var g = t.gameObject;
        // Is it a map?
        if (KB.partToComponent == null) return new GameObject[] { };
        // Has the part parts metadata
        if (!KB.partToMeshes.ContainsKey(g.GetInstanceID())) return new GameObject[] { };

        return KB.partToMeshes[g.GetInstanceID()];
    }

    protected override void OnSelectionChange(Transform pointed)
    {
        base.OnSelectionChange(pointed);
        HWComponent comp = null;
        // Description metadata
        if (pointed != null)
        {
            var g = pointed.gameObject;
            // Is it a map?
            if (KB.partToComponent == null) return;
            // Has part description
            // Finally we have part to show description
            KB.partToComponent.TryGetValue(g.GetInstanceID(), out comp);
        }

        foreach (var action in onComponentSelection)
        {
            action(comp);
        }
    }
}
