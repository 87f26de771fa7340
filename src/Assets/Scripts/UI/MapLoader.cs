/*
 * Loads the map once the app reaches INITIALIZED, then sets the app to READY. Update picks a map
 * backend from settings, and LoadMap parses every named layer in a fixed order and only then
 * applies them all. Update then takes the world bounds from the loaded tile maps, places four
 * terrain pieces around those bounds and sets physics layer collision rules. A missing required
 * layer throws. A required layer that fails to parse disables the component, which leaves the
 * status at INITIALIZED and the map unapplied.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using UnityEngine;

public class MapLoader : MonoBehaviour
{
    public GameObject origin;
    public GameObject terrain0;
    public GameObject terrain90;
    public GameObject terrain180;
    public GameObject terrain270;

    /// <summary>
    /// Both values feed the terrain placement formulas in Update: terrainSize sets the centring
    /// offset and terrainToMapBuffer the gap between the map edge and a terrain piece.
    /// </summary>
    private readonly float terrainSize          = 25.0f;
    private readonly float terrainToMapBuffer   = 1.5f;

    private void LoadMap()
    {
        Map map;

        if (App.Settings.mapSource == App.MapSource.LOCAL_FILESYSTEM)
        {
            AppConsole.LogInfo("Using local file system map source.");
            map = new LocalMap();
        }
        else if (App.Settings.mapSource == App.MapSource.REMOTE_HTTP)
        {
            AppConsole.LogInfo("Using remote HTTP map source.");
            map = new RemoteHTTPMap();
        }
        else if (App.Settings.mapSource == App.MapSource.BAKED_RESOURCES)
        {
            AppConsole.LogInfo("Using baked resources map source.");
            map = new BakedResourceMap();
        }
        else
            throw new Exception($"Unsupported map source '{App.Settings.mapSource}'");
            

        // The map is published in settings before any layer is read, because Update later reads
        // its TileMaps and Terrain through App.Settings.map.
        App.Settings.map = map;

        // OrderedDictionary keeps insertion order, so parsing and applying both run frames first,
        // then tile_maps and tiles, then the rest. The bool marks a layer as required; only those
        // first three are.
        OrderedDictionary layers = new OrderedDictionary
        {
            { "frames", true },

            { "tile_maps",  true },
            { "tiles",      true },

            { "traffic_signs", false },
            { "vehicles", false },
            { "watchtowers", false },
            { "traffic_lights", false },
            { "citizens", false },

            { "cameras", false },
            { "physical_cameras", false },
            { "time_of_flights", false },
            { "imus", false },

            { "ground_tags", false },
            { "vehicle_tags", false },

            { "decorations", false },
            { "lights", false },
            { "wheels", false },
            { "billboards", false },
            { "street_lights", false },
            { "laboratories", false },
            { "terrain", false },
            { "cameramen", false },

            { "assembly_components", false },
            { "assembly_steps", false },
            { "assembly_media", false },
            { "assembly_instructions", false },
            { "assembly_animations", false },
            { "assembly_camera_poses", false },

            { "renderer_assignments", false },
            { "renderer_mode", false },
            { "rendering_configuration", false },
            { "engine_configuration", false },

            { "sensor_gates", false },
        };

        foreach (string layer in layers.Keys)
        {
            string layerContents;
            // OrderedDictionary stores values as object, so the flag is cast back to bool.
            bool required = (bool) layers[layer];

            try
            {
                layerContents = map.LoadLayer(layer);
            }
            catch (LayerNotFoundException)
            {
                // A missing required layer aborts loading with an exception; a missing optional
                // layer becomes null and is simply not parsed.
                if (required)
                    throw new ApplicationException($"The required layer '{layer}' does not exist.");
                else
                    layerContents = null; // optional layer
            }

            if (layerContents != null)
            {
                try
                {
                    MapLoaderUtils.ParseLayer(layer, layerContents, false);
                }
                catch (Exception exception)
                {
                    AppConsole.LogError(exception.Message);
                    if (required)
                    {
                        enabled = false;
                        return;
                    }
                }
            }
        }

        // Application starts only after every layer has been parsed, in the same order, and
        // ApplyLayer is called even for layers that were missing.
        foreach (string layer in layers.Keys)
        {
            MapLoaderUtils.ApplyLayer(layer);
        }
    }

    /// <summary>
    /// Polled every frame until status is INITIALIZED. Once the load succeeds the status becomes
    /// READY, so later calls return at once.
    /// </summary>
    private void Update()
    {
        if (App.status != App.AppStatus.INITIALIZED)
            return;

        App.Settings.origin = origin.transform;

        LoadMap();
        // LoadMap clears enabled on a required parse failure, and Unity then stops calling Update
        // on this component.
        if (!enabled)
            return; // a required layer failed to parse: the map is not loaded

        // A default Bounds has its center at the origin and zero size, so the encapsulated result
        // always contains the world origin point as well as every tile map.
        Bounds worldBounds = new Bounds();
        foreach (KeyValuePair<string, TileMapEntity> item in App.Settings.map.TileMaps)
        {
            // Each tile map is found as a child of origin named by its dictionary key.
            worldBounds.Encapsulate(origin.transform.Find(item.Key).gameObject.GetMaxBounds());
        }
        App.Settings.worldBounds = worldBounds;

        // center + extents is the maximum corner. For example, tile maps spanning x 0..4 and z
        // 0..3 give x1 = 4 and z1 = 3.
        Vector3 corner = worldBounds.center + worldBounds.extents;
        float x1 = corner.x;
        float z1 = corner.z;

        // Placement only runs when all four terrain objects are assigned; only x and z are
        // changed, and each piece keeps its current y.
        if (terrain0 != null && terrain90 != null && terrain180 != null && terrain270 != null)
        {
            var origPosition0 = terrain0.transform.position.Copy();
            origPosition0.x = x1 + terrainToMapBuffer;
            // With terrainSize 25, x1 = 4 and z1 = 3, the pieces land at terrain0 (5.5, -11),
            // terrain90 (-10.5, -26.5), terrain180 (-26.5, -11) and terrain270 (-10.5, 4.5).
            origPosition0.z = -(terrainSize - z1) * 0.5f;
            terrain0.transform.position = origPosition0;

            var origPosition90 = terrain90.transform.position.Copy();
            origPosition90.x = -(terrainSize - x1) * 0.5f;
            origPosition90.z = -(terrainSize + terrainToMapBuffer);
            terrain90.transform.position = origPosition90;

            var origPosition180 = terrain180.transform.position.Copy();
            origPosition180.x = -(terrainSize + terrainToMapBuffer);
            origPosition180.z = -(terrainSize - z1) * 0.5f;
            terrain180.transform.position = origPosition180;

            var origPosition270 = terrain270.transform.position.Copy();
            origPosition270.x = -(terrainSize - x1) * 0.5f;
            origPosition270.z = z1 + terrainToMapBuffer;
            terrain270.transform.position = origPosition270;
            
            Dictionary<string, TerrainEntity> terrain = App.Settings.map.Terrain;

            // A piece is shown only if the map's terrain dictionary has its key and marks it
            // Visible; a missing key hides it.
            terrain0.SetActive(terrain.ContainsKey("terrain_0") && terrain["terrain_0"].Visible);
            terrain90.SetActive(terrain.ContainsKey("terrain_90") && terrain["terrain_90"].Visible);
            terrain180.SetActive(terrain.ContainsKey("terrain_180") && terrain["terrain_180"].Visible);
            terrain270.SetActive(terrain.ContainsKey("terrain_270") && terrain["terrain_270"].Visible);
        }

        // Unity layer indices are looked up by name in App.unityLayers, so these names must exist
        // there.
        Physics.IgnoreLayerCollision(App.unityLayers["Mayor"], App.unityLayers["MayorIgnoreCollision"]);
        Physics.IgnoreLayerCollision(App.unityLayers["Ground"], App.unityLayers["Robot"]);

        // READY is the status PlayerMovement.Update waits for before it handles any input.
        App.status = App.AppStatus.READY;
    }
}
