/*
 * Holds static lookups from component names and part IDs to hardware components and their game
 * objects. Each component also has a helper that reads its properties from the map settings.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Knowledge base

public class HWComponent
{
    public string Name { get; set; }
    public bool CenterPivot { get; set; }

    public GameObject[] Objects { get; set; }

    public Dictionary<string, string> GetProperties()
    {
        var assemblyComponent = App.Settings.map.AssemblyComponents[Name];
        if (assemblyComponent == null)
            return new Dictionary<string, string>();

        if (assemblyComponent.Properties == null)
            return new Dictionary<string, string>();

        // Keys are converted with ToTitle and values with ToString. Two keys with the same
        // converted form make ToDictionary throw.
        return assemblyComponent.Properties
        .ToDictionary(
            kv => kv.Key.ToTitle(),
            kv => kv.Value.ToString()
        );
    }
}

public class KB
{
    public static GameObject origin = null;

    public static Dictionary<string, HWComponent> knownComponents = null;
    public static Dictionary<int, HWComponent> partToComponent = null;
    public static Dictionary<int, GameObject[]> partToMeshes = null;
}
