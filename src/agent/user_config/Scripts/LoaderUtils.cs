/*
 * Loads YAML map layers into the shared App.Settings.map and turns each layer's entries into Unity
 * scene objects. The public ParseLayer maps a layer name to the generic private ParseLayer. That
 * method reads a document whose root key must match the layer name, then either replaces the map's
 * dictionary for that layer or merges into it. ApplyLayer then walks the parsed dictionary for one
 * layer; for most entity layers it resolves each entry key to a transform through CreateFramesTree
 * and instantiates a prefab under it. CreateFramesTree caches transforms by key in
 * map._transforms, so every layer that names the same key shares one frame. A layer must be parsed
 * before it is applied, and tiles and tile-unit frames read map.TileMaps, so tile_maps must be
 * parsed before those are applied.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only static helpers; deriving from MonoBehaviour lets them call Unity's static Instantiate
/// without qualifying it.
/// </summary>
public class MapLoaderUtils : MonoBehaviour
{
    /// <summary>
    /// Reads the YAML as root key → (entity key → T) and returns the dictionary to store for the
    /// layer. With inPlace it runs Update on the caller's existing dictionary and returns that same
    /// instance; otherwise it returns the freshly parsed dictionary, which replaces the old one. If
    /// the root key is not the layer name, it logs an error and returns destination, so the
    /// caller's assignment leaves the map as it was. Any exception thrown in the try block is
    /// wrapped in a LayerDecodingException carrying the layer name.
    /// </summary>
    private static Dictionary<string, T> ParseLayer<T>(string layer, string yaml, Dictionary<string, T> destination, bool inPlace = false)
    {
        try
        {
            // A document for the frames layer must look like "frames: { <key>: <entity>, ... }";
            // entries under any other root key are ignored.
            Dictionary<string, Dictionary<string, T>> ymlLayer = YamlLoader.LoadFromString<Dictionary<string, Dictionary<string, T>>>(yaml);
            if (ymlLayer.ContainsKey(layer))
            {
                if (inPlace)
                {
                    // Returning the same instance keeps any other holder of the dictionary in step
                    // with the merge.
                    destination.Update(ymlLayer[layer]);
                    return destination;
                }
                return ymlLayer[layer];
            }
            AppConsole.LogError($"YAML string for layer '{layer}' is invalid. Root key must be '{layer}'.");
            return destination;
        }
        catch (Exception err)
        {
            throw new LayerDecodingException(layer, $"Failed to parse layer '{layer}' from YAML string.", err);
        }
    }

    /// <summary>
    /// Resolves a slash-separated key to a transform under App.Settings.origin, walking one segment
    /// at a time with Transform.Find. For example, "map_0/tile_3_4" finds or creates "map_0" under
    /// the origin, then "tile_3_4" under that. Only the full key is cached, not the intermediate
    /// segments, so a later call for "map_0" walks the tree again. When createIfNotExist is false,
    /// the first missing segment returns null and nothing is cached.
    /// </summary>
    public static Transform CreateFramesTree(string key, bool createIfNotExist = true)
    {
        Map map = App.Settings.map;
        // A cache hit skips the walk entirely, so a key returns the transform that was stored for
        // it earlier.
        if (map._transforms.ContainsKey(key))
        {
            return map._transforms[key];
        }

        var frameQuery = App.Settings.origin;
        foreach (var frameId in key.Split('/'))
        {
            var child = frameQuery.Find(frameId);
            if (child == null)
            {
                if (!createIfNotExist)
                {
                    return null;
                }
                // Setting parent keeps the new object's world pose, so a created frame starts at
                // the world origin rather than at its parent's origin until a local pose is set,
                // as the frames layer does.
                child = new GameObject(frameId)
                {
                    transform = { parent = frameQuery }
                }.transform;
            }
            frameQuery = child;
        }
        map._transforms[key] = frameQuery;
        return frameQuery;
    }

    /// <summary>
    /// Selects the map dictionary that matches the layer name and passes it in so inPlace can merge
    /// into it. The result is assigned back to that same map property. Names not listed here fall
    /// through the switch and are ignored with no error.
    /// </summary>
    public static void ParseLayer(string layer, string yaml, bool inPlace = false)
    {
        Map map = App.Settings.map;
        switch (layer)
        {
            case "frames": map.Frames = ParseLayer<FrameEntity>("frames", yaml, map.Frames, inPlace); break;
            case "tile_maps": map.TileMaps = ParseLayer<TileMapEntity>("tile_maps", yaml, map.TileMaps, inPlace); break;
            case "tiles": map.Tiles = ParseLayer<TileEntity>("tiles", yaml, map.Tiles, inPlace); break;
            case "traffic_signs": map.TrafficSigns = ParseLayer<TrafficSignEntity>("traffic_signs", yaml, map.TrafficSigns, inPlace); break;
            case "vehicles": map.Vehicles = ParseLayer<VehicleEntity>("vehicles", yaml, map.Vehicles, inPlace); break;
            case "watchtowers": map.Watchtowers = ParseLayer<WatchtowerEntity>("watchtowers", yaml, map.Watchtowers, inPlace); break;
            case "traffic_lights": map.TrafficLights = ParseLayer<TrafficLightEntity>("traffic_lights", yaml, map.TrafficLights, inPlace); break;
            case "citizens": map.Citizens = ParseLayer<CitizenEntity>("citizens", yaml, map.Citizens, inPlace); break;
            case "cameras": map.Cameras = ParseLayer<CameraEntity>("cameras", yaml, map.Cameras, inPlace); break;
            case "physical_cameras": map.PhysicalCameras = ParseLayer<PhysicalCameraEntity>("physical_cameras", yaml, map.PhysicalCameras, inPlace); break;
            case "time_of_flights": map.TimeOfFlights = ParseLayer<TimeOfFlightEntity>("time_of_flights", yaml, map.TimeOfFlights, inPlace); break;
            case "imus": map.IMUs = ParseLayer<IMUEntity>("imus", yaml, map.IMUs, inPlace); break;
            case "ground_tags": map.GroundTags = ParseLayer<GroundTagEntity>("ground_tags", yaml, map.GroundTags, inPlace); break;
            case "vehicle_tags": map.VehicleTags = ParseLayer<VehicleTagEntity>("vehicle_tags", yaml, map.VehicleTags, inPlace); break;
            case "lights": map.Lights = ParseLayer<LightEntity>("lights", yaml, map.Lights, inPlace); break;
            case "wheels": map.Wheels = ParseLayer<WheelEntity>("wheels", yaml, map.Wheels, inPlace); break;
            case "frozen_frames": map.FrozenFrames = ParseLayer<FrozenFrameEntity>("frozen_frames", yaml, map.FrozenFrames, inPlace); break;
            case "decorations": map.Decorations = ParseLayer<DecorationEntity>("decorations", yaml, map.Decorations, inPlace); break;
            case "billboards": map.Billboards = ParseLayer<BillboardEntity>("billboards", yaml, map.Billboards, inPlace); break;
            case "terrain": map.Terrain = ParseLayer<TerrainEntity>("terrain", yaml, map.Terrain, inPlace); break;
            case "markers": map.Markers = ParseLayer<MarkerEntity>("markers", yaml, map.Markers, inPlace); break;
            case "street_lights": map.StreetLights = ParseLayer<StreetLightEntity>("street_lights", yaml, map.StreetLights, inPlace); break;
            case "laboratories": map.Laboratories = ParseLayer<LaboratoryEntity>("laboratories", yaml, map.Laboratories, inPlace); break;
            case "renderer_assignments": map.RendererAssignments = ParseLayer<RendererAssignment>("renderer_assignments", yaml, map.RendererAssignments, inPlace); break;
            case "renderer_mode": map.RendererMode = ParseLayer<RendererMode>("renderer_mode", yaml, map.RendererMode, inPlace); break;
            case "rendering_configuration": map.RenderingConfiguration = ParseLayer<RenderingConfiguration>("rendering_configuration", yaml, map.RenderingConfiguration, inPlace); break;
            case "engine_configuration": map.EngineConfiguration = ParseLayer<EngineConfiguration>("engine_configuration", yaml, map.EngineConfiguration, inPlace); break;
            case "sensor_gates": map.SensorGates = ParseLayer<SensorGateEntity>("sensor_gates", yaml, map.SensorGates, inPlace); break;
            case "cameramen": map.Cameramen = ParseLayer<CameramanEntity>("cameramen", yaml, map.Cameramen, inPlace); break;
            case "assembly_components": map.AssemblyComponents = ParseLayer<AssemblyComponentEntity>("assembly_components", yaml, map.AssemblyComponents, inPlace); break;
            case "assembly_steps": map.AssemblySteps = ParseLayer<AssemblyStepEntity>("assembly_steps", yaml, map.AssemblySteps, inPlace); break;
            case "assembly_media": map.AssemblyMedia = ParseLayer<AssemblyMediaEntity>("assembly_media", yaml, map.AssemblyMedia, inPlace); break;
            case "assembly_instructions": map.AssemblyInstructions = ParseLayer<AssemblyInstructionsEntity>("assembly_instructions", yaml, map.AssemblyInstructions, inPlace); break;
            case "assembly_animations": map.AssemblyAnimations = ParseLayer<AssemblyAnimationEntity>("assembly_animations", yaml, map.AssemblyAnimations, inPlace); break;
            case "assembly_camera_poses": map.AssemblyCameraPoses = ParseLayer<AssemblyCameraPoseEntity>("assembly_camera_poses", yaml, map.AssemblyCameraPoses, inPlace); break;
        }
    }

    /// <summary>
    /// Builds or updates scene state from one already-parsed layer. Names without a case, and the
    /// cases that only break, do nothing here.
    /// </summary>
    public static void ApplyLayer(string name)
    {
        Map map = App.Settings.map;
        switch (name)
        {
            case "frames":
                {
                    // The first pass makes sure every frame key and every RelativeTo target exists
                    // before any reparenting. Without it, a frame could reference a RelativeTo
                    // frame that appears later in the dictionary.
                    foreach (var frame in map.Frames)
                    {
                        CreateFramesTree(frame.Key);
                        if (frame.Value.RelativeTo != null)
                        {
                            CreateFramesTree(frame.Value.RelativeTo);
                        }
                    }

                    foreach (var frame in map.Frames)
                    {
                        Transform currentChild = CreateFramesTree(frame.Key);
                        Transform parentFrame;
                        // If reading the parent throws, the frame is logged and skipped, and its
                        // pose is left unchanged.
                        try
                        {
                            parentFrame = currentChild.parent;
                        }
                        catch (Exception)
                        {
                            Debug.Log("Missing parent of '" + frame.Key + "'");
                            continue;
                        }
                        // The frame is moved under its RelativeTo frame for now, so the local pose
                        // set below is taken relative to that frame.
                        if (frame.Value.RelativeTo != null)
                        {
                            Transform newParent = CreateFramesTree(frame.Value.RelativeTo);
                            currentChild.parent = newParent;
                        }

                        Vector3 position = frame.Value.Pose.ToUnityPosition();
                        switch (frame.Value.Unit)
                        {
                            case null:
                            case "meters":
                                break;

                            case "tiles":
                                // parentKey is the key up to its last '/': "map_0/tile_3_4" gives
                                // "map_0". A key with no '/' gives LastIndexOf -1, clamped to 0,
                                // so parentKey is "" and must match a tile map with an empty key.
                                string parentKey = frame.Key.Substring(0, Math.Max(frame.Key.LastIndexOf('/'), 0));
                                if (!map.TileMaps.ContainsKey(parentKey))
                                {
                                    AppConsole.LogError($"Frame '{frame.Key}' uses 'unit=tiles' so it was expected to be a direct child of a TileMap with key '{parentKey}' but no such TileMap was found.");
                                    continue;
                                }
                                TileSizeEntity tileSize = map.TileMaps[parentKey].TileSize;
                                // Tile units place the frame at the centre of a tile. With pose
                                // X=2, Y=1 and a tile size of 0.5, lx = 2.5*0.5 = 1.25 and ly =
                                // 1.5*0.5 = 0.75, which then go through the same ToUnity
                                // conversion. The pose rotation is still applied below.
                                float lx = (frame.Value.Pose.X + 0.5f) * tileSize.X;
                                float ly = (frame.Value.Pose.Y + 0.5f) * tileSize.Y;
                                position = new Vector3(lx, ly, 0).ToUnity();
                                break;

                            default:
                                AppConsole.LogError($"Frame unit '{frame.Value.Unit}' not recognized. Supported are ['meters', 'tiles'].");
                                // An unknown unit still places the frame at the converted origin
                                // with the pose's rotation; the loop does not skip it.
                                position = Vector3.zero.ToUnity();
                                break;
                        }
                        currentChild.SetLocalPositionAndRotation(position, frame.Value.Pose.ToUnityRotation());
                        // Restoring the original parent keeps the world pose worked out relative
                        // to RelativeTo, so the frame stays in its key's hierarchy but is
                        // positioned against the other frame. When RelativeTo is null, this
                        // reassigns the same parent.
                        if (parentFrame != null)
                        {
                            currentChild.parent = parentFrame;
                        }
                    }
                    break;
                }

            case "tile_maps":
                {
                    foreach (var tileMap in map.TileMaps)
                    {
                        // Only creates the frame for each tile map; tile size data is read from
                        // map.TileMaps when tiles and tile-unit frames are applied.
                        CreateFramesTree(tileMap.Key);
                    }
                    break;
                }

            case "tiles":
                {
                    foreach (var tile in map.Tiles)
                    {
                        // The tile's frame is created before the tile map check, so it exists in
                        // the scene even when the tile is skipped.
                        Transform parentFrame = CreateFramesTree(tile.Key);
                        string parentKey = tile.Key.Substring(0, Math.Max(tile.Key.LastIndexOf('/'), 0));
                        if (!map.TileMaps.ContainsKey(parentKey))
                        {
                            AppConsole.LogError($"Tile '{tile.Key}' was expected to be a direct child of a TileMap with key '{parentKey}' but no such TileMap was found.");
                            continue;
                        }
                        TileSizeEntity tileSize = map.TileMaps[parentKey].TileSize;

                        // Tile types with no prefab name are skipped without a log.
                        string prefabName = TileEntity.GetPrefabName(tile.Value.Type);
                        if (prefabName == null)
                        {
                            continue;
                        }

                        // Instantiate with a parent places the prefab in the frame's local space.
                        // The child is named "self", a pattern every object created in this method
                        // follows, which marks the visual under each frame.
                        GameObject go = Instantiate(Resources.Load(prefabName, typeof(GameObject)), parentFrame) as GameObject;
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Ground"]);
                        // Scales the prefab to the tile map's tile size on X and Z, and leaves
                        // height at 1.
                        go.transform.localScale = new Vector3(tileSize.X, 1, tileSize.Y);
                    }
                    break;
                }

            case "traffic_signs":
                {
                    foreach (var item in map.TrafficSigns)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        // Every traffic sign uses the same prefab; the entry key lets
                        // SignBehaviour find its own entity.
                        GameObject go = Instantiate(Resources.Load("Signs/TrafficSign", typeof(GameObject)), parentFrame) as GameObject;
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Elements"]);
                        go.GetComponent<SignBehaviour>().key = item.Key;
                    }
                    break;
                }

            case "vehicles":
                {
                    foreach (var item in map.Vehicles)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        // The configuration chooses the prefab, and it is also copied onto the
                        // RobotAbs component. A configuration with no prefab name skips the
                        // vehicle; its frame has already been created.
                        string prefabName = VehicleEntity.GetPrefabName(item.Value.Configuration);
                        if (prefabName == null)
                        {
                            continue;
                        }
                        GameObject go = Instantiate(Resources.Load(prefabName, typeof(GameObject)), parentFrame) as GameObject;
                        go.name = "self";
                        // Unlike most other entity types, the Unity layer is not set here, so the
                        // object keeps the layers from its prefab.
                        RobotAbs behavior = go.GetComponent<RobotAbs>();
                        behavior.key = item.Key;
                        behavior.configuration = item.Value.Configuration;
                    }
                    break;
                }

            case "watchtowers":
                {
                    foreach (var item in map.Watchtowers)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        string prefabName = WatchtowerEntity.GetPrefabName(item.Value.Configuration);
                        if (prefabName == null)
                        {
                            continue;
                        }
                        GameObject go = Instantiate(Resources.Load(prefabName, typeof(GameObject)), parentFrame) as GameObject;
                        go.name = "self";
                        RobotAbs behavior = go.GetComponent<RobotAbs>();
                        behavior.key = item.Key;
                        behavior.configuration = item.Value.Configuration;
                    }
                    break;
                }

            case "traffic_lights":
                {
                    foreach (var item in map.TrafficLights)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        string prefabName = TrafficLightEntity.GetPrefabName(item.Value.Configuration);
                        if (prefabName == null)
                        {
                            continue;
                        }
                        GameObject go = Instantiate(Resources.Load(prefabName, typeof(GameObject)), parentFrame) as GameObject;
                        go.name = "self";
                        RobotAbs behavior = go.GetComponent<RobotAbs>();
                        behavior.key = item.Key;
                        behavior.configuration = item.Value.Configuration;
                    }
                    break;
                }

            case "citizens":
                {
                    // The citizen prefab is loaded once before the loop and reused for every
                    // citizen.
                    GameObject prefab = Resources.Load(CitizenEntity.prefabID, typeof(GameObject)) as GameObject;
                    foreach (var item in map.Citizens)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        GameObject go = Instantiate(prefab, parentFrame);
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Elements"]);
                        go.GetComponent<CollidableElement>().key = item.Key;
                    }
                    break;
                }

            // Cameras and the other cases that only break are parsed into the map but create
            // nothing in the scene here.
            case "cameras":
                {
                    break;
                }

            case "physical_cameras":
                {
                    break;
                }

            case "time_of_flights":
                {
                    break;
                }

            case "imus":
                {
                    break;
                }

            case "billboards":
                {
                    GameObject prefab = Resources.Load(BillboardEntity.prefabID, typeof(GameObject)) as GameObject;
                    foreach (var item in map.Billboards)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        GameObject go = Instantiate(prefab, parentFrame);
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Elements"]);
                        go.GetComponent<BillboardBehavior>().key = item.Key;
                    }
                    break;
                }

            case "terrain":
                {
                    break;
                }

            case "street_lights":
                {
                    foreach (var item in map.StreetLights)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        // The model picks the prefab path through StreetLightEntity.GetPrefabID.
                        GameObject go = Instantiate(
                            Resources.Load(StreetLightEntity.GetPrefabID(item.Value.Model), typeof(GameObject)),
                            parentFrame
                        ) as GameObject;
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Elements"]);
                        go.GetComponent<StreetLightBehavior>().key = item.Key;
                    }
                    break;
                }

            case "laboratories":
                {
                    foreach (var item in map.Laboratories)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        // A laboratory with no entry in the frames layer is moved to a default
                        // local position; one with a frame entry keeps the pose that layer set.
                        // This check reads map.Frames, so frames must be parsed first for it to
                        // take effect.
                        if (!map.Frames.ContainsKey(item.Key))
                        {
                            parentFrame.localPosition = LaboratoryEntity.defaultPosition;
                        }
                        GameObject go = Instantiate(
                            Resources.Load(LaboratoryEntity.GetPrefabID(item.Value.Model), typeof(GameObject)),
                            parentFrame
                        ) as GameObject;
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Elements"]);
                        go.GetComponent<LaboratoryBehavior>().key = item.Key;
                    }
                    break;
                }

            case "ground_tags":
                {
                    foreach (var item in map.GroundTags)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        // The tag size scales X and Z equally: a size of 0.1 gives a local scale
                        // of (0.1, 1, 0.1).
                        var size = item.Value.Size;
                        // The ground tag prefab name does not depend on the entry, so a null
                        // result skips every tag.
                        string prefabName = GroundTagEntity.GetPrefabName();
                        if (prefabName == null)
                        {
                            continue;
                        }
                        GameObject go = Instantiate(Resources.Load(prefabName, typeof(GameObject)), parentFrame) as GameObject;
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Ground"]);
                        go.transform.localScale = new Vector3(size, 1, size);
                        go.GetComponent<GroundTagBehaviour>().key = item.Key;
                    }
                    break;
                }

            case "vehicle_tags":
                {
                    break;
                }

            case "lights":
                {
                    break;
                }

            case "wheels":
                {
                    break;
                }

            case "frozen_frames":
                {
                    break;
                }

            case "decorations":
                {
                    break;
                }

            case "markers":
                {
                    foreach (var item in map.Markers)
                    {
                        MarkerBehavior marker;
                        // A marker already known to MarkersManager is updated in place. A missing
                        // marker is created only when the entry's action is ADD; with any other
                        // action nothing is created.
                        if (!MarkersManager.TryGetMarker(item.Key, out marker))
                        {
                            if (item.Value.Action == MarkerAction.ADD)
                            {
                                Transform parentFrame = CreateFramesTree(item.Key);
                                // A marker type with no prefab creates nothing, but its frame has
                                // already been made.
                                UnityEngine.Object prefab = MarkersManager.GetPrefab(item.Value.Type);
                                if (prefab != null)
                                {
                                    GameObject go = Instantiate(prefab, parentFrame) as GameObject;
                                    go.name = "self";
                                    go.SetLayerRecursively(App.unityLayers["Marker"]);
                                    marker = go.GetComponent<MarkerBehavior>();
                                    marker.key = item.Key;
                                    MarkersManager.Add(item.Key, marker);
                                }
                            }
                        }
                        // Runs for both existing and new markers, so a new marker gets its first
                        // update from the same entry that created it.
                        if (marker != null)
                        {
                            MarkersManager.Update(marker, item.Value);
                        };
                    }
                    break;
                }

            case "renderer_assignments":
                {
                    // Looks up this renderer's entry by rendererID, falling back to an empty
                    // RendererAssignment, and passes its Entities to Update on
                    // App.Settings.assignedRobots.
                    App.Settings.assignedRobots.Update(map.RendererAssignments.Get(App.Settings.rendererID, new RendererAssignment()).Entities);
                    break;
                }

            case "renderer_mode":
                {
                    // The "*" entry is a wildcard default for every renderer. An entry under this
                    // renderer's own ID overrides it, and with neither present the Interactive
                    // value of a new RendererMode is used.
                    var defaultSet = map.RendererMode.Get("*", new RendererMode());
                    App.Settings.interactive = map.RendererMode.Get(App.Settings.rendererID, defaultSet).Interactive;
                    break;
                }

            case "rendering_configuration":
                {
                    break;
                }

            case "sensor_gates":
                {
                    break;
                }

            case "cameramen":
                {
                    foreach (var item in map.Cameramen)
                    {
                        Transform parentFrame = CreateFramesTree(item.Key);
                        // A cameraman with no entry in the frames layer is moved to a default
                        // local position, the same rule as for laboratories.
                        if (!map.Frames.ContainsKey(item.Key))
                        {
                            parentFrame.localPosition = CameramanEntity.defaultPosition;
                        }
                        GameObject go = Instantiate(
                            Resources.Load(CameramanEntity.GetPrefabName(item.Value.Configuration), typeof(GameObject)),
                            parentFrame
                        ) as GameObject;
                        go.name = "self";
                        go.SetLayerRecursively(App.unityLayers["Elements"]);
                        go.GetComponent<RobotAbs>().key = item.Key;
                    }
                    break;
                }

            case "engine_configuration":
                {
                    var configMap = map.EngineConfiguration;
                    // Only the "engine" entry is read. When it is missing, engineMode keeps its
                    // previous value after the error is logged.
                    if (!configMap.ContainsKey("engine"))
                    {
                        AppConsole.LogError("Missing key 'engine' in the 'engine_configuration' layer. Things will not work as expected.");
                        break;
                    }
                    App.Settings.engineMode = configMap["engine"].Mode;
                    AppConsole.LogInfo($"Engine Mode set to: {App.Settings.engineMode}");
                    break;
                }

            case "assembly_components":
            case "assembly_steps":
            case "assembly_media":
            case "assembly_instructions":
            case "assembly_animations":
            case "assembly_camera_poses":
                {
                    break;
                }
        }
    }
}
