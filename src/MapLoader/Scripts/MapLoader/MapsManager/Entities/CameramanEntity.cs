/*
 * Map entity for a robot whose configuration string selects a prefab path from a small lookup,
 * with a fixed default position passed through ToUnity.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameramanEntity : MapEntityAbs {
    public string Configuration { get; set; }
    public string Color { get; set; }
    public string Follow { get; set; }

    public static readonly Vector3 defaultPosition = new Vector3(0.0f, 0.0f, 0.5f).ToUnity();
    private static readonly Dictionary<string, string> prefabs = new Dictionary<string, string>() {
        {"DC21", "Robots/DC21"}
    };

    public static string GetPrefabName(string robotConfiguration) {
        // An unlisted configuration leaves prefabName null, so the caller gets null, while a null
        // key throws ArgumentNullException.
        prefabs.TryGetValue(robotConfiguration, out string prefabName);
        return prefabName;
    }
}
