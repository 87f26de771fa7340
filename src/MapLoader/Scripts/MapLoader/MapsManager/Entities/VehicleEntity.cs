/*
 * Map entity for a vehicle whose configuration string selects a robot prefab path, where DB21M,
 * DB21J and DBR4 all share one path.
 */
using System.Collections.Generic;
using UnityEngine;

public class VehicleEntity : MapEntityAbs {
    public string Configuration { get; set; }
    public string Id { get; set; }
    public string Color { get; set; }

    private static readonly Dictionary<string,string> prefabs = new Dictionary<string,string>() {
        { "DB18", "Robots/DB18" },
        { "DB19", "Robots/DB19" },
        { "DB21M", "Robots/DB21" },
        { "DB21J", "Robots/DB21" },
        { "DD24", "Robots/DD24" },
        { "DBR4", "Robots/DB21" }
    };

    public static string GetPrefabName(string robotConfiguration) {
        // The lookup is case-sensitive, so "db18" or any unlisted name returns null, while a null
        // name throws.
        prefabs.TryGetValue(robotConfiguration, out string prefabName);
        return prefabName;
    }
}
