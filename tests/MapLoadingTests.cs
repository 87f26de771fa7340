/*
 * Checks that MapLoader brings a map to READY from a local folder, an HTTP server and baked
 * resources. It also checks where the tiles, the signs and the terrain end up, and which errors
 * keep the map from loading. MainScene fills the App.Settings fields the loader reads, builds the
 * loader with its origin and terrain objects and a SessionManager, and sets the status to
 * INITIALIZED. The next Host.Frame then runs the load. Serve stands up a small file server for the
 * REMOTE_HTTP case. The error tests redirect Console.Error and Logs to read the loader's messages
 * after each frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// MapLoader opens a map (local folder, HTTP, baked resources), applies its layers and sets READY.
public class MapLoadingTests : RendererTest
{
    /// <summary>
    /// The expected positions below are multiples of T: the centre of tile_1_0 has x = 1.5 × 0.585
    /// = 0.8775.
    /// </summary>
    private const float T = 0.585f; // the sample map's tile size

    // Scene 'main' as the example builds it, with the terrain objects the scene gives MapLoader.
    private static MapLoader MainScene(App.MapSource source, string mapsLocation, string mapName)
    {
        App.Settings.mapSource = source;
        App.Settings.mapsLocation = mapsLocation;
        App.Settings.mapName = mapName;
        // renderer_0 picks which renderer_assignments entry applies, and so what assignedRobots
        // holds after the load.
        App.Settings.rendererID = "renderer_0";
        // The four terrain objects and the origin are handed to the loader, and the tests later
        // read their transforms and active flags.
        var loader = new GameObject("MapLoader").AddComponent<MapLoader>();
        loader.origin = new GameObject("origin");
        loader.terrain0 = new GameObject("terrain0");
        loader.terrain90 = new GameObject("terrain90");
        loader.terrain180 = new GameObject("terrain180");
        loader.terrain270 = new GameObject("terrain270");
        loader.gameObject.AddComponent<SessionManager>();
        // The loader runs each frame while the status is INITIALIZED, so this status must be set
        // last.
        App.status = App.AppStatus.INITIALIZED;
        return loader;
    }

    // The curve tile prefab: a unit quad on the ground, which the tile layer scales by the tile size.
    private static void TilePrefab()
    {
        // The mesh has vertices only and spans 1×1 on x and z, so scaling it by (T, 1, T) gives a
        // T×T tile. Four such tiles then span 2T.
        var tile = new GameObject("TileCurve", typeof(MeshFilter), typeof(MeshRenderer));
        tile.GetComponent<MeshFilter>().mesh = new Mesh
        {
            vertices = new[] { new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f), new Vector3(0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 0.5f) }
        };
        Host.SetResource("Tiles/TileCurve", tile);
    }

    /// <summary>
    /// The tolerance of 1e-4 absorbs the float error from rotated tile frames.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, string what) =>
        Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{what}: expected {expected}, got {actual}");

    // Serves <root>/<path> for http://127.0.0.1:<port>/<path>; 404 for anything else.
    private static HttpListener Serve(string root, int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // GetContext blocks until a request arrives. Once the listener is closed it throws, and
        // the loop returns, ending the background task.
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                // The leading slash is trimmed so that Path.Combine does not treat the URL path as
                // rooted and drop root.
                string file = Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/'));
                if (File.Exists(file))
                {
                    byte[] body = File.ReadAllBytes(file);
                    // The length is set for HEAD requests as well, so they report the file's size
                    // without sending a body.
                    context.Response.ContentLength64 = body.Length;
                    if (context.Request.HttpMethod != "HEAD") context.Response.OutputStream.Write(body);
                }
                else context.Response.StatusCode = 404;
                // Closing sends the response; a 404 goes out with an empty body.
                context.Response.Close();
            }
        });
        return listener;
    }

    [Theory]
    [InlineData(App.MapSource.LOCAL_FILESYSTEM)]
    [InlineData(App.MapSource.REMOTE_HTTP)]
    [InlineData(App.MapSource.BAKED_RESOURCES)]
    public void LoadsTheSampleMapIntoTheScene(App.MapSource source)
    {
        string sample = Path.Combine(SampleMaps, "sample");
        string location = SampleMaps;
        HttpListener listener = null;
        if (source == App.MapSource.REMOTE_HTTP)
        {
            int port = Port();
            // The server's root is the parent of SampleMaps, so /maps/sample/<layer>.yaml resolves
            // to files under SampleMaps when that folder is named maps.
            listener = Serve(Path.GetDirectoryName(SampleMaps), port);
            location = $"http://127.0.0.1:{port}/maps";
        }
        if (source == App.MapSource.BAKED_RESOURCES)
        {
            // Baked maps are read from Resources/Maps/<name>. Only the YAML layers are copied
            // there, and the billboard asset is registered through Host, with no extension in its
            // path.
            string baked = Path.Combine(Application.dataPath, "Resources", "Maps", "sample");
            Directory.CreateDirectory(baked);
            foreach (string file in Directory.GetFiles(sample, "*.yaml"))
                File.Copy(file, Path.Combine(baked, Path.GetFileName(file)));
            Host.SetResource("Maps/sample/assets/billboards/duckie", new Texture2D(1, 1));
            // The location is left null for the baked source.
            location = null;
        }
        TilePrefab();
        var loader = MainScene(source, location, "sample");
        try
        {
            // A single frame performs the whole load. The finally block closes the listener even
            // when the load throws.
            Host.Frame();
        }
        finally
        {
            listener?.Close();
        }

        Assert.Equal(App.AppStatus.READY, App.status);
        Transform origin = loader.origin.transform;
        Transform tileMap = origin.Find("map_0/tile_map");
        Assert.Same(origin.Find("map_0"), tileMap.parent);

        // unit: tiles places a tile frame at the centre of its cell; yaw turns it about the vertical axis.
        Near(new Vector3(0.5f * T, 0, 0.5f * T), tileMap.Find("tile_0_0").position, "tile_0_0");
        // Tile (i, j) centres at ((i + 0.5)·T, 0, (j + 0.5)·T), so tile_1_0 is at (0.8775, 0,
        // 0.2925).
        Near(new Vector3(1.5f * T, 0, 0.5f * T), tileMap.Find("tile_1_0").position, "tile_1_0");
        Near(new Vector3(0.5f * T, 0, 1.5f * T), tileMap.Find("tile_0_1").position, "tile_0_1");
        Near(new Vector3(1.5f * T, 0, 1.5f * T), tileMap.Find("tile_1_1").position, "tile_1_1");
        // Yaw is compared to 2 decimal places: tile_1_0 is turned by 270° and tile_1_1 by 180°.
        Assert.Equal(270f, tileMap.Find("tile_1_0").eulerAngles.y, 2);
        Assert.Equal(180f, tileMap.Find("tile_1_1").eulerAngles.y, 2);

        // sign_0 stays a child of map_0 but stands 0.2 m ahead, 0.1 m left of tile_1_1, turned with it.
        Transform sign = origin.Find("map_0/sign_0");
        Assert.Same(origin.Find("map_0"), sign.parent);
        // Turned 180° with tile_1_1, both offsets point toward negative world axes: x = 0.8775 −
        // 0.2 = 0.6775 and z = 0.8775 − 0.1 = 0.7775.
        Near(new Vector3(1.5f * T - 0.2f, 0, 1.5f * T - 0.1f), sign.position, "sign_0");
        Assert.Equal(180f, sign.eulerAngles.y, 2);

        foreach (string key in new[] { "tile_0_0", "tile_1_0", "tile_0_1", "tile_1_1" })
        {
            Transform self = tileMap.Find(key + "/self");
            Assert.NotNull(self);
            Assert.NotNull(self.GetComponent<MeshRenderer>());
            // Each tile's mesh is scaled by the tile size on x and z, and its height scale stays
            // 1.
            Near(new Vector3(T, 1, T), self.localScale, key + " scale");
            Assert.Equal(App.unityLayers["Ground"], self.gameObject.layer);
        }

        // The world bounds hold the four tiles; the terrain stands around them as the terrain layer says.
        Near(new Vector3(T, 0, T), App.Settings.worldBounds.center, "bounds centre");
        Near(new Vector3(T, 0, T), App.Settings.worldBounds.extents, "bounds extents");
        // near = 2·0.585 + 1.5 = 2.67, middle = −(25 − 1.17)/2 = −11.915, far = −26.5.
        float near = 2 * T + 1.5f, middle = -(25f - 2 * T) * 0.5f, far = -26.5f;
        Near(new Vector3(near, 0, middle), loader.terrain0.transform.position, "terrain0");
        Near(new Vector3(middle, 0, far), loader.terrain90.transform.position, "terrain90");
        Near(new Vector3(far, 0, middle), loader.terrain180.transform.position, "terrain180");
        Near(new Vector3(middle, 0, near), loader.terrain270.transform.position, "terrain270");
        // Only terrain0 and terrain90 are expected to be active, as the sample map's terrain layer
        // gives them.
        Assert.Equal((true, true, false, false),
            (loader.terrain0.activeSelf, loader.terrain90.activeSelf, loader.terrain180.activeSelf, loader.terrain270.activeSelf));

        Assert.Equal(new[] { "map_0/vehicle_0" }, App.Settings.assignedRobots.ToArray());
        Assert.True(App.Settings.interactive);
        Assert.Equal(App.EngineMode.REALTIME, App.Settings.engineMode);
        if (source == App.MapSource.BAKED_RESOURCES)
            Assert.True(App.Settings.map.HasAsset("billboards", "duckie.png"), "the baked asset is there");
    }

    /// <summary>
    /// Frames for the error tests: map_0 at the origin, plus map_0/odd in the unit feet at (3, 4).
    /// </summary>
    private const string Frames = "frames:\n  map_0:\n    pose: {x: 0, y: 0, z: 0, roll: 0, pitch: 0, yaw: 0}\n" +
        "  map_0/odd:\n    unit: feet\n    pose: {x: 3, y: 4, z: 0, roll: 0, pitch: 0, yaw: 0}\n";
    private const string TileMaps = "tile_maps:\n  map_0/tile_map:\n    tile_size: {x: 0.585, y: 0.585}\n";
    private const string Tiles = "tiles:\n  map_0/tile_map/tile_0_0: {i: 0, j: 0, type: curve}\n";

    [Fact]
    public void MissingFoldersAndRequiredLayersStopTheLoadWithTheirMessages()
    {
        // The map folder exists with no layers in it, so the required layers can be added one at a
        // time.
        string maps = WriteMap("small");
        string missing = Path.Combine(maps, "nowhere");
        var loader = MainScene(App.MapSource.LOCAL_FILESYSTEM, null, "small");
        // Loader errors go to Console.Error, which is captured here and restored in finally.
        var errors = new StringWriter();
        TextWriter stderr = Console.Error;
        Console.SetError(errors);
        try
        {
            // The loader tries again at each frame while the status is INITIALIZED.
            void Fails(string message)
            {
                // The buffer is cleared first, so each message is matched against that frame's
                // output only. The map must still be INITIALIZED, with nothing under origin.
                errors.GetStringBuilder().Clear();
                Host.Frame();
                Assert.Contains(message, errors.ToString());
                Assert.Equal(App.AppStatus.INITIALIZED, App.status);
                Assert.Equal(0, loader.origin.transform.childCount);
            }
            Fails("Argument 'maps_dir' was not provided.");
            App.Settings.mapsLocation = missing;
            Fails($"The given 'maps_dir' [{missing}] does not exist.");
            App.Settings.mapsLocation = maps;
            App.Settings.mapName = null;
            Fails("Argument 'mapName' was not provided.");
            App.Settings.mapName = "nowhere";
            // The message joins the location and the map name with a forward slash.
            Fails($"The expected map location [{maps}/nowhere] does not exist.");
            App.Settings.mapName = "small";
            // The required layers are checked in the order frames, tile_maps, tiles, and each one
            // written clears exactly one failure.
            Fails("The required layer 'frames' does not exist.");
            File.WriteAllText(Path.Combine(maps, "small", "frames.yaml"), Frames);
            Fails("The required layer 'tile_maps' does not exist.");
            File.WriteAllText(Path.Combine(maps, "small", "tile_maps.yaml"), TileMaps);
            Fails("The required layer 'tiles' does not exist.");
            File.WriteAllText(Path.Combine(maps, "small", "tiles.yaml"), Tiles);
        }
        finally
        {
            Console.SetError(stderr);
        }
        // With all three required layers present, the next frame loads the map to READY.
        Host.Frame();
        Assert.Equal(App.AppStatus.READY, App.status);
    }

    [Fact]
    public void UndecodableLayersAndUnknownUnitsAreLogged()
    {
        // frames is required and does not decode ('pose: maybe'); terrain is optional and does not
        // decode either.
        string maps = WriteMap("small", ("frames", "frames:\n  map_0: {pose: maybe}\n"), ("tile_maps", TileMaps), ("tiles", Tiles),
            ("terrain", "terrain:\n  terrain_0: {visible: maybe}\n"));
        var loader = MainScene(App.MapSource.LOCAL_FILESYSTEM, maps, "small");
        // Two frames pass, yet the error below is logged only once, so the loader has to be
        // re-enabled before it tries again.
        Host.Frame();
        Host.Frame();

        // A required layer that does not decode stops the loader, once, before any layer is applied: the map is not READY.
        Assert.Single(Logs(), l => l.StartsWith("[ERROR]: LayerDecodingException[frames]: Failed to parse layer 'frames' from YAML string."));
        Assert.Equal(0, loader.origin.transform.childCount);
        Assert.Equal(App.AppStatus.INITIALIZED, App.status);

        // Decodable again and the loader enabled again, the map loads without the optional layer that does not decode;
        // a frame in an unknown unit is logged and put at its parent's origin.
        File.WriteAllText(Path.Combine(maps, "small", "frames.yaml"), Frames);
        loader.enabled = true;
        Host.Frame();
        Assert.Equal(App.AppStatus.READY, App.status);
        Assert.Contains(Logs(), l => l.StartsWith("[ERROR]: LayerDecodingException[terrain]: Failed to parse layer 'terrain' from YAML string."));
        Assert.Contains("[ERROR]: Frame unit 'feet' not recognized. Supported are ['meters', 'tiles'].", Logs());
        // The frame in feet, posed at (3, 4), ends up at its parent's origin.
        Near(Vector3.zero, loader.origin.transform.Find("map_0/odd").position, "map_0/odd");
        // With the terrain layer undecoded, terrain0 is left inactive.
        Assert.False(loader.terrain0.activeSelf);

        // Find with a prefix and no field gives the first entity under the prefix.
        Assert.Equal("map_0/odd", App.Settings.map.Find<FrameEntity>("Frames", "map_0", Tuple.Create<string, string>(null, null)).Item1);
    }
}
