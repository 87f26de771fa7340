/*
 * Static registry shared by all callers. Markers are kept by key, and prefabs are loaded on first
 * request per type and cached. Update dispatches on the data's action: add-or-update defers to the
 * marker's Refresh, remove destroys the object and drops its key, and hide or show toggles it.
 */
using UnityEngine;
using System.Collections.Generic;

public static class MarkersManager {
    private static readonly Dictionary<
        MarkerEntity.MarkerType, UnityEngine.Object> prefabs = 
        new Dictionary<MarkerEntity.MarkerType, UnityEngine.Object>();

    private static readonly Dictionary<string, MarkerBehavior> markers =
        new Dictionary<string, MarkerBehavior>();

    public static bool TryGetMarker(string key, out MarkerBehavior marker) {
        return markers.TryGetValue(key, out marker);
    }

    public static void Add(string key, MarkerBehavior marker) {
        // Dictionary.Add throws on a key already present.
        markers.Add(key, marker);
    }

    public static void Update(MarkerBehavior marker, MarkerEntity data) {
        switch (data.Action) {
            case MarkerAction.ADD_OR_UPDATE: marker.Refresh(data); break;
            // The entry is dropped by marker.key, so it must match the key the marker was added
            // under.
            case MarkerAction.REMOVE: marker.Remove(); markers.Remove(marker.key); break;
            case MarkerAction.HIDE: marker.Hide(); break;
            case MarkerAction.SHOW: marker.Show(); break;
        }
    }

    public static UnityEngine.Object GetPrefab(MarkerEntity.MarkerType type) {
        if (prefabs.ContainsKey(type)) {
            return prefabs[type];
        }
        
        string resource = null;
        switch (type) {
            case MarkerEntity.MarkerType.CUBE:        resource = "Cube"; break;
            case MarkerEntity.MarkerType.QUAD:        resource = "Quad"; break;
            case MarkerEntity.MarkerType.SPHERE:      resource = "Sphere"; break;
            case MarkerEntity.MarkerType.CYLINDER:    resource = "Cylinder"; break;
            case MarkerEntity.MarkerType.CONE:        resource = "Cone"; break;
            case MarkerEntity.MarkerType.TEXT:        resource = "Text"; break;
            case MarkerEntity.MarkerType.TRAJECTORY:  resource = "Trajectory"; break;
        }

        // Unknown types return null and are not cached, so each later request logs again.
        if (resource == null) {
            AppConsole.LogError($"Received a marker of unknown type {type}.");
            return null;
        }

        resource = "UI/Markers/" + resource;

        // Resources.Load gives null for a missing resource, and that null is cached too, so the
        // load is not retried.
        UnityEngine.Object prefab = Resources.Load(resource, typeof(GameObject));
        prefabs.Add(type, prefab);
        return prefab;
    }
}
