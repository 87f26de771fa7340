/*
 * Map entity for a traffic light whose configuration string maps to a prefab path, and all three
 * listed configurations share one path.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficLightEntity : MapEntityAbs {
    public string Configuration { get; set; }
    public string Id { get; set; }

    private static readonly Dictionary<string, string> prefabs = new Dictionary<string, string>() {
        {"TL18", "Robots/TL"},
        {"TL19", "Robots/TL"},
        {"TL21", "Robots/TL"}
    };

    public static string GetPrefabName(string robotConfiguration) {
        // The lookup returns null for an unlisted configuration, and a null configuration throws.
        prefabs.TryGetValue(robotConfiguration, out string prefabName);
        return prefabName;
    }
}
