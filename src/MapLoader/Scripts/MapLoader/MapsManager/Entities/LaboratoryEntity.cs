/*
 * Map entity for a laboratory with an active flag and a model string that maps to a prefab ID,
 * falling back to a default model.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaboratoryEntity : MapEntityAbs {
    public bool Active { get; set; }
    public string Model { get; set; }

    public static readonly Vector3 defaultPosition = new Vector3(0.0f, 0.87f, 0.0f).ToUnity();
    private static readonly string defaultModel = "A";
    private static readonly Dictionary<string, string> prefabID = new Dictionary<string, string>() {
        {"A", "LaboratoryA" }
    };

    public static string GetPrefabID(string model) {
        // Null is tested first because ContainsKey throws on a null key; for example, "B" and null
        // both resolve to "LaboratoryA".
        if (model == null || !prefabID.ContainsKey(model)) {
            return prefabID[defaultModel];
        }
        return prefabID[model];
    }

}
