using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subclasses differ only in where layers and assets are read from. The layer dictionaries and
/// lookup helpers are shared.
/// </summary>
public abstract class Map {
    // Dictionaries to keep track of objects
    public readonly Dictionary<string, Transform> _transforms = new Dictionary<string, Transform>();
    /// <summary>
    /// Keyed by GameObject, so a collider hit can be traced back to its entity key.
    /// </summary>
    public readonly Dictionary<GameObject, string> _colliders = new Dictionary<GameObject, string>();
    public readonly Dictionary<string, RobotAbs> _robots = new Dictionary<string, RobotAbs>();
    public readonly Dictionary<string, SensorInfo> _sensors = new Dictionary<string, SensorInfo>();

    // Layers
    public Dictionary<string, FrameEntity> Frames { get; set; } = new Dictionary<string, FrameEntity>();
    /// <summary>
    /// These property names are the layer strings that LayerByName looks up by name. Renaming a
    /// property changes which string reaches that layer.
    /// </summary>
    public Dictionary<string, TileMapEntity> TileMaps { get; set; } = new Dictionary<string, TileMapEntity>();
    public Dictionary<string, TileEntity> Tiles { get; set; } = new Dictionary<string, TileEntity>();
    public Dictionary<string, TrafficSignEntity> TrafficSigns { get; set; } = new Dictionary<string, TrafficSignEntity>();
    public Dictionary<string, VehicleEntity> Vehicles { get; set; } = new Dictionary<string, VehicleEntity>();
    public Dictionary<string, WatchtowerEntity> Watchtowers { get; set; } = new Dictionary<string, WatchtowerEntity>();
    public Dictionary<string, TrafficLightEntity> TrafficLights { get; set; } = new Dictionary<string, TrafficLightEntity>();
    public Dictionary<string, CitizenEntity> Citizens { get; set; } = new Dictionary<string, CitizenEntity>();
    public Dictionary<string, CameraEntity> Cameras { get; set; } = new Dictionary<string, CameraEntity>();
    public Dictionary<string, PhysicalCameraEntity> PhysicalCameras { get; set; } = new Dictionary<string, PhysicalCameraEntity>();
    public Dictionary<string, TimeOfFlightEntity> TimeOfFlights { get; set; } = new Dictionary<string, TimeOfFlightEntity>();
    public Dictionary<string, IMUEntity> IMUs { get; set; } = new Dictionary<string, IMUEntity>();
    public Dictionary<string, GroundTagEntity> GroundTags { get; set; } = new Dictionary<string, GroundTagEntity>();
    public Dictionary<string, VehicleTagEntity> VehicleTags { get; set; } = new Dictionary<string, VehicleTagEntity>();
    public Dictionary<string, LightEntity> Lights { get; set; } = new Dictionary<string, LightEntity>();
    public Dictionary<string, WheelEntity> Wheels { get; set; } = new Dictionary<string, WheelEntity>();
    public Dictionary<string, FrozenFrameEntity> FrozenFrames { get; set; } = new Dictionary<string, FrozenFrameEntity>();
    public Dictionary<string, DecorationEntity> Decorations { get; set; } = new Dictionary<string, DecorationEntity>();
    public Dictionary<string, BillboardEntity> Billboards { get; set; } = new Dictionary<string, BillboardEntity>();
    public Dictionary<string, StreetLightEntity> StreetLights { get; set; } = new Dictionary<string, StreetLightEntity>();
    public Dictionary<string, LaboratoryEntity> Laboratories { get; set; } = new Dictionary<string, LaboratoryEntity>();
    public Dictionary<string, TerrainEntity> Terrain { get; set; } = new Dictionary<string, TerrainEntity>();
    public Dictionary<string, CameramanEntity> Cameramen { get; set; } = new Dictionary<string, CameramanEntity>();
    public Dictionary<string, AssemblyComponentEntity> AssemblyComponents { get; set; } = new Dictionary<string, AssemblyComponentEntity>();
    public Dictionary<string, AssemblyStepEntity> AssemblySteps { get; set; } = new Dictionary<string, AssemblyStepEntity>();
    public Dictionary<string, AssemblyMediaEntity> AssemblyMedia { get; set; } = new Dictionary<string, AssemblyMediaEntity>();
    public Dictionary<string, AssemblyInstructionsEntity> AssemblyInstructions { get; set; } = new Dictionary<string, AssemblyInstructionsEntity>();
    public Dictionary<string, AssemblyAnimationEntity> AssemblyAnimations { get; set; } = new Dictionary<string, AssemblyAnimationEntity>();
    public Dictionary<string, AssemblyCameraPoseEntity> AssemblyCameraPoses { get; set; } = new Dictionary<string, AssemblyCameraPoseEntity>();
    public Dictionary<string, MarkerEntity> Markers { get; set; } = new Dictionary<string, MarkerEntity>();
    public Dictionary<string, RendererAssignment> RendererAssignments { get; set; } = new Dictionary<string, RendererAssignment>();
    public Dictionary<string, RendererMode> RendererMode { get; set; } = new Dictionary<string, RendererMode>();
    public Dictionary<string, RenderingConfiguration> RenderingConfiguration { get; set; } = new Dictionary<string, RenderingConfiguration>();
    public Dictionary<string, EngineConfiguration> EngineConfiguration { get; set; } = new Dictionary<string, EngineConfiguration>();
    public Dictionary<string, SensorGateEntity> SensorGates { get; set; } = new Dictionary<string, SensorGateEntity>();

    /// <summary>
    /// Read an asset's contents
    /// </summary>
    /// <param name="assetPath">The path to the asset</param>
    public abstract byte[] ReadAsset(string assetPath);
    public abstract string ReadAssetAsString(string assetPath);

    /// <summary>
    /// Check whether an asset exists
    /// </summary>
    /// <param name="assetPath">The asset to check</param>
    /// <returns>True if the asset exists, false otherwise</returns>
    public abstract bool HasAsset(string assetPath);

    public abstract byte[] ReadAsset(string key, string assetName);

    public abstract string ReadAssetAsString(string key, string assetName);
    public abstract bool HasAsset(string key, string assetName);

    /// <summary>
    /// Reads a layer from the opened map
    /// </summary>
    /// <param name="layer">The layer to read</param>
    /// <returns>The layer's contents or null if the operation failed</returns>
    public abstract string LoadLayer(string layer);

    /// <summary>
    /// Fetch all the entities in a given layer
    /// </summary>
    /// <param name="layer">The name of the layer</param>
    /// <typeparam name="T">The type of the layer</typeparam>
    /// <returns>A dictionary that maps the entity's name to the entity itself</returns>
    public Dictionary<string, T> LayerByName<T>(string layer) where T : class {
        // The layer string must match a property name exactly. Find treats a null result as a
        // missing layer.
        return ObjectExtension.GetAttribute<Dictionary<string, T>>(this, layer);
    }

    /// <summary>
    /// Searches a map entity by prefix and field name/value
    /// </summary>
    /// <param name="layer">The layer where the search will be performed</param>
    /// <param name="prefix">The prefix to search</param>
    /// <param name="fieldValue">The name of the entity's field (first) and the value it must match (second)</param>
    /// <typeparam name="T">The layer's type</typeparam>
    /// <returns>Returns a pair with the found entity's key (first) and the entity itself (second) or a pair with (null, null) if nothing is found</returns>
    public Tuple<string, T> Find<T>(string layer, string prefix, Tuple<string, string> fieldValue) where T : class {
        // prefix and fieldValue must not be null. Pass a Tuple of (null, null) to search by prefix
        // only.
        var layerDict = LayerByName<T>(layer);
        
        if (layerDict == null) {
            throw new LayerNotFoundException(layer);
        }

        // The trailing slash limits matches to whole path segments: prefix "a/b" matches "a/b/c"
        // but not "a/bc".
        if (!prefix.EndsWith("/")) {
            prefix += "/";
        }

        // With several matches, whichever entry the dictionary enumerates first is returned.
        foreach (var pair in layerDict) {
            if (pair.Key.StartsWith(prefix)) {
                // A null field name means no field filter, so the first key under the prefix wins.
                if (fieldValue.Item1 != null) {
                    // This is checked only once a key matches the prefix, so an empty layer or an
                    // unmatched prefix never throws here.
                    if (fieldValue.Item2 == null) {
                        throw new Exception("You cannot use Map.Find() with a field value of NULL. This is not supported.");
                    }
                    object fieldActualValue;
                    try {
                        fieldActualValue = ObjectExtension.GetAttribute<object>(pair.Value, fieldValue.Item1);
                    }
                    catch (AttributeNotFoundException) {
                        // The lookup error is rethrown with the layer and entity key, so the
                        // failing entity can be identified.
                        throw new EntityFieldNotFoundException(layer, pair.Key, fieldValue.Item1);
                    }
                    // A field that exists but holds null aborts the whole search instead of
                    // skipping the entity.
                    if (fieldActualValue == null) {
                        throw new EntityFieldNotFoundException(layer, pair.Key, fieldValue.Item1);
                    }
                    // object.Equals against a string: a field holding the int 5 never equals "5",
                    // so only string-valued fields can match.
                    if (fieldActualValue.Equals(fieldValue.Item2)) {
                        return new Tuple<string, T>(pair.Key, pair.Value);
                    }
                }
                else {
                    return new Tuple<string, T>(pair.Key, pair.Value);
                }
            }
        }
        // Not found gives a pair of nulls, never a null tuple, so callers test Item1.
        return new Tuple<string, T>(null, null);
    }

    /// <summary>
    /// Get a newly created map entity's root Unity transform
    /// </summary>
    /// <param name="key"></param>
    /// <returns>The found transform or null if it does not exist</returns>
    public static Transform GetMapEntity(string key) {
        // The entity's root frame is its key plus "self": "robot1" becomes "robot1/self".
        return MapLoaderUtils.CreateFramesTree(System.IO.Path.Combine(key, "self"), false);
    }
}
