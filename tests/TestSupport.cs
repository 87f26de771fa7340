/*
 * Gives each renderer test a reset copy of the renderer's static state, its own port numbers and
 * fresh temporary folders. It also provides helpers to start an engine, write and load maps,
 * connect the data connectors and read the recorded logs. The constructor and Dispose both run
 * Reset, so a test starts from and leaves behind the same defaults, and Dispose also stops any
 * engine started through StartEngine. Test parallelization is turned off for the assembly because
 * every test shares this static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The renderer's static state is shared: each test starts from a fresh one, with its own ports.
public abstract class RendererTest : IDisposable
{
    /// <summary>
    /// Each test process starts from its own block of 20 ports. For process id 1234, 1234 % 200 =
    /// 34, so the base is 17100 + 34 × 20 = 17780.
    /// </summary>
    private static int nextPort = 17100 + (Environment.ProcessId % 200) * 20;

    /// <summary>
    /// The increment happens before the value is returned, so the first port handed out is the base
    /// plus one. Interlocked keeps the numbers distinct across threads.
    /// </summary>
    protected static int Port() => Interlocked.Increment(ref nextPort);


    /// <summary>
    /// Set by StartEngine and disposed in Dispose; it stays null in tests that start no engine.
    /// </summary>
    protected Engine engine;

    protected RendererTest()
    {
        Reset();
        // Both folders are new for each test, each named by its own GUID, so no files carry over.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "duckiematrix-tests", Guid.NewGuid().ToString());
        Application.dataPath = Path.Combine(Path.GetTempPath(), "duckiematrix-tests", Guid.NewGuid().ToString());
    }

    // An engine stand-in serving a map folder on ports of this test's own.
    protected Engine StartEngine(string mapFolder, string key = null, int capacity = int.MaxValue)
    {
        // The control, data-in and data-out ports are each fresh, and the engine's own log output
        // is discarded.
        engine = new Engine(mapFolder)
        {
            ControlPort = Port(), DataInPort = Port(), DataOutPort = Port(), Key = key, Capacity = capacity, Log = _ => { }
        };
        engine.Start();
        // The renderer reaches the engine through this hostname and control port, so the control
        // connector has to be started after this call.
        App.Settings.engineHostname = "127.0.0.1";
        App.Settings.connectorControlOutPort = engine.ControlPort;
        return engine;
    }

    // Writes a map folder of layer files (name, YAML) under a fresh maps folder; returns the maps folder.
    protected static string WriteMap(string mapName, params (string Layer, string Yaml)[] layers)
    {
        string maps = Path.Combine(Path.GetTempPath(), "duckiematrix-tests", Guid.NewGuid().ToString(), "maps");
        Directory.CreateDirectory(Path.Combine(maps, mapName));
        foreach (var (layer, yaml) in layers)
            File.WriteAllText(Path.Combine(maps, mapName, layer + ".yaml"), yaml);
        return maps;
    }

    // Builds scene 'main' as the example does and loads a map from a maps folder, as far as READY.
    protected static MapLoader LoadMap(string mapsLocation, string mapName, string rendererID = "renderer_0")
    {
        App.Settings.mapsLocation = mapsLocation;
        App.Settings.mapName = mapName;
        App.Settings.rendererID = rendererID;
        var loader = new GameObject("MapLoader").AddComponent<MapLoader>();
        loader.origin = new GameObject("origin");
        loader.gameObject.AddComponent<SessionManager>();
        // Setting INITIALIZED, with a MapLoader, an origin and a SessionManager in place, is what
        // starts the load. The five-second wait's result is ignored, so callers must check
        // App.status themselves.
        App.status = App.AppStatus.INITIALIZED;
        Host.RunUntil(() => App.status == App.AppStatus.READY, 5);
        return loader;
    }

    // Points the data connectors at the engine stand-in and starts them, as the launcher does.
    protected static void ConnectData(Engine engine)
    {
        App.Settings.dataIn = new NetworkEndpoint { Type = "data_in", Protocol = "tcp", Port = engine.DataInPort };
        App.Settings.dataOut = new NetworkEndpoint { Type = "data_out", Protocol = "tcp", Port = engine.DataOutPort };
        DataOutConnector.Start();
        DataInConnector.Start();
        // Gives the two connectors 300 ms after starting before the caller goes on to send or
        // expect data.
        Thread.Sleep(300);
    }

    /// <summary>
    /// Four levels up from the test build folder, then into example/maps.
    /// </summary>
    protected static string SampleMaps => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../example/maps"));

    // The logs the renderer records.
    protected static List<string> Logs()
    {
        AppConsole.record = true;
        return AppConsole.GetLogs();
    }

    public void Dispose()
    {
        // Reset runs first, so the connectors are stopped before the engine they talk to is
        // disposed.
        Reset();
        engine?.Dispose();
    }

    private static void Reset()
    {
        // The status stays TERMINATED while the connectors and host are stopped. It is set to
        // LOADED only afterwards, the state from which the launcher starts a join.
        App.status = App.AppStatus.TERMINATED;
        ControlOutConnector.Stop();
        DataOutConnector.Stop();
        DataInConnector.Stop();
        Host.Reset();
        App.status = App.AppStatus.LOADED;
        App.context = null;
        App.sessionID = 0;
        App.sessionManager = null;
        App.Settings.tutorial = App.Settings.interactive = false;
        App.Settings.map = null;
        App.Settings.origin = null;
        App.Settings.worldBounds = default;
        App.Settings.mapSource = App.MapSource.LOCAL_FILESYSTEM;
        App.Settings.mapName = App.Settings.rendererID = App.Settings.rendererKey = App.Settings.mapsLocation = null;
        App.Settings.dataIn = App.Settings.dataOut = null;
        App.Settings.currentView = App.View.NONE;
        App.Settings.engineHostname = "127.0.0.1";
        App.Settings.engineMode = App.EngineMode.UNKNOWN;
        App.Settings.cameraJPEGQuality = App.Settings.DefaultCameraJPEGQuality;
        Application.absoluteURL = "";
        Application.targetFrameRate = -1;
        QualitySettings.SetQualityLevel(3);
        SystemInfo.supportsAsyncGPUReadback = true;
        App.Mayor.gameObject = null;
        App.Mayor.ride = null;
        App.Mayor.pointOfView = App.PointOfView.THIRD_PERSON;
        UIClass.messagePanel = null;
        // Private static collections are cleared by reflection: the markers' two dictionaries, the
        // log lines, their per-level line index and the received-message counter. Otherwise these
        // would carry over between tests.
        foreach (var name in new[] { "prefabs", "markers" })
            ((System.Collections.IDictionary)typeof(MarkersManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        App.Settings.assignedRobots.Clear();
        var logs = typeof(AppConsole).GetField("logs", BindingFlags.NonPublic | BindingFlags.Static);
        ((List<string>)logs.GetValue(null)).Clear();
        ((Dictionary<string, List<int>>)typeof(AppConsole).GetField("levelToLinesNo", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        AppConsole.record = true;
        T2Profiler.enabled = false;
        typeof(ControlOutConnector).GetField("total_messages_received", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
    }
}
