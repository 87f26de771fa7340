/*
 * Map entity for a ground tag with size, id and family, whose prefab name is fixed.
 */
using UnityEngine;

public class GroundTagEntity : MapEntityAbs {
    public float Size { get; set; }
    public int Id { get; set; }
    public string Family { get; set; }

    public static string GetPrefabName() {
        return "Autolab/GroundTag";
    }
}
