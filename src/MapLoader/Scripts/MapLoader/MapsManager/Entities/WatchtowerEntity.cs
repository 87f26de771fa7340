/*
 * Map entity for a watchtower whose configuration picks a prefab path, where the WT19A/WT19B and
 * WT21A/WT21B pairs each share one prefab.
 */
using System.Collections.Generic;
using UnityEngine;

public class WatchtowerEntity : MapEntityAbs {
    public string Configuration { get; set; }
    public string Id { get; set; }

    private static readonly Dictionary<string, string> prefabs = new Dictionary<string, string>() {
        {"WT18", "Robots/WT18"},
        {"WT19A", "Robots/WT19"},
        {"WT19B", "Robots/WT19"},
        {"WT21A", "Robots/WT21"},
        {"WT21B", "Robots/WT21"}
    };

    public static string GetPrefabName(string robotConfiguration) {
        // Unlisted keys return null, while a null key throws ArgumentNullException.
        prefabs.TryGetValue(robotConfiguration, out string prefabName);
        return prefabName;
    }
}
