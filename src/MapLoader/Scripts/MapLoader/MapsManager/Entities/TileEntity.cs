using System.Collections.Generic;
using UnityEngine;

public class TileEntity : MapEntityAbs {
    public int I { get; set; }
    public int J { get; set; }
    public string Type { get; set; }

    private static readonly Dictionary<string, string> prefabs = new Dictionary<string, string>() {
        {"curve",       "Tiles/TileCurve" },
        {"straight",    "Tiles/TileStraight" },
        {"3way",        "Tiles/Tile3Way" },
        {"4way",        "Tiles/Tile4Way" },
        {"asphalt",     "Tiles/TileAsphalt" }
    };

    public static string GetPrefabName(string tileType) {
        // An unlisted type such as "bridge" yields null, while a null type throws
        // ArgumentNullException.
        prefabs.TryGetValue(tileType, out string prefabName);
        return prefabName;
    }
}
