/*
 * Map entity for a street light whose model string picks a prefab ID, defaulting to model "A" when
 * the model is null or unlisted.
 */
using System.Collections.Generic;

public class StreetLightEntity : MapEntityAbs {
    public string Model { get; set; }

    private static readonly string defaultModel = "A";
    private static readonly Dictionary<string, string> prefabID = new Dictionary<string, string>() {
        {"A", "StreetLampA"}
    };

    public static string GetPrefabID(string model) {
        // The null test comes first because ContainsKey throws on a null key.
        if (model == null || !prefabID.ContainsKey(model)) {
            return prefabID[defaultModel];
        }
        return prefabID[model];
    }
}
