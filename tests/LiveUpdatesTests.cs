using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using NetMQ;
using NetMQ.Sockets;
using UnityEngine;
using Xunit;

public class LiveUpdatesTests : RendererTest
{
    private const string Sign = "map_0/sign_0";

    // A frames layer placing the sample map's sign at (x, y, z) meters from its tile.
    private static string SignAt(float x, float y, float z) =>
        $"frames:\n  {Sign}:\n    relative_to: map_0/tile_map/tile_1_1\n    unit: meters\n" +
        $"    pose: {{x: {x}, y: {y}, z: {z}, roll: 0, pitch: 0, yaw: 0}}\n";

    // Where the sign's world position should be for that pose (the map's z is the engine's y).
    private static Vector3 ExpectedSign(float x, float y, float z) =>
        App.Settings.map._transforms["map_0/tile_map/tile_1_1"].TransformPoint(new Vector3(x, z, y));

    /// <summary>
    /// Near compares within a tenth of a millimetre.
    /// </summary>
    private static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-4f;

    private static Vector3 SignPosition => App.Settings.map._transforms[Sign].position;

    /// <summary>
    /// A fragment with no layer has an empty payload; the tests send it on the 'complete' topic to
    /// close a session.
    /// </summary>
    private static SessionFrame Fragment(uint session, string layer = null, string content = null) => new SessionFrame
    {
        SessionId = session,
        Payload = layer == null ? new byte[0] : new MapLayer { Name = layer, Content = content }.Serialize()
    };

    /// <summary>
    /// One fragment followed by its 'complete', so the session becomes ready to apply.
    /// </summary>
    private static void Send(SessionManager manager, uint session, string layer, string content)
    {
        manager.AddSessionFrame("layer", "session_updates", Fragment(session, layer, content));
        manager.AddSessionFrame("layer", "complete", Fragment(session));
    }

    [Fact]
    public void EngineUpdatesArriveThroughDataIn()
    {
        var engine = StartEngine(SampleMaps + "/sample");
        LoadMap(SampleMaps, "sample");
        ConnectData(engine);
        // The sign is not already at the target pose, so the later check shows the update moved
        // it.
        Assert.False(Near(SignPosition, ExpectedSign(0.4f, 0.3f, 0.05f)));

        // The subscriber may join after the first publications (slow joiner): publish until one arrives.
        uint session = 0;
        for (int attempt = 0; attempt < 10 && App.sessionID == 0; attempt++)
        {
            // Each attempt publishes a new session, and the wait below looks for the ID of the
            // last one.
            session = engine.PublishSession(("frames", SignAt(0.4f, 0.3f, 0.05f)));
            Host.RunUntil(() => App.sessionID != 0, 1);
        }
        Assert.True(Host.RunUntil(() => App.sessionID == session, 2), $"session {App.sessionID}, expected {session}");
        Assert.True(Near(SignPosition, ExpectedSign(0.4f, 0.3f, 0.05f)), $"sign at {SignPosition}");

        // A layer published as a plain update, outside a session, changes the map without changing
        // App.sessionID.
        engine.PublishUpdate("lights", "lights:\n  map_0/light_0: {name: lamp, type: point, intensity: 2, range: 5, angle: 0, color: white}\n");
        Assert.True(Host.RunUntil(() => App.Settings.map.Lights.ContainsKey("map_0/light_0"), 5));
        Assert.Equal((2f, 5f), (App.Settings.map.Lights["map_0/light_0"].Intensity, App.Settings.map.Lights["map_0/light_0"].Range));
        Assert.Equal(session, App.sessionID);
    }

    [Fact]
    public void SessionsWaitForCompleteAndApplyLowestFirstOneAFrame()
    {
        var manager = LoadMap(SampleMaps, "sample").GetComponent<SessionManager>();
        Assert.Same(manager, App.sessionManager);
        var logs = Logs();

        // Fragments of sessions 1 and 2 wait for their 'complete'.
        manager.AddSessionFrame("layer", "session_updates", Fragment(1, "frames", SignAt(1, 0, 0)));
        manager.AddSessionFrame("layer", "session_updates", Fragment(2, "frames", SignAt(2, 0, 0)));
        Host.RunFor(0.1f);
        Assert.Equal(0u, App.sessionID);
        // Until a 'complete' arrives, nothing is applied and the sign keeps the pose the sample
        // map gives it.
        Assert.True(Near(SignPosition, ExpectedSign(0.2f, 0.1f, 0)));

        // Session 2 completes first, yet session 1 is applied first, and one session a frame.
        manager.AddSessionFrame("layer", "complete", Fragment(2));
        // Both sessions are complete before the next frame, so the order of their 'complete'
        // messages does not decide which is applied first.
        manager.AddSessionFrame("layer", "complete", Fragment(1));
        Host.Frame();
        Assert.Equal(1u, App.sessionID);
        Assert.True(Near(SignPosition, ExpectedSign(1, 0, 0)));
        Host.Frame();
        Assert.Equal(2u, App.sessionID);
        Assert.True(Near(SignPosition, ExpectedSign(2, 0, 0)));
        Assert.DoesNotContain(logs, l => l.Contains("should not have happened"));

        // A session received twice, a fragment of a past session and one on an unknown topic are logged; the others go on.
        Send(manager, 3, "frames", SignAt(3, 0, 0));
        Send(manager, 3, "frames", SignAt(3, 0, 0));
        manager.AddSessionFrame("layer", "bogus", Fragment(4, "frames", SignAt(9, 9, 9)));
        // Session 2 was already applied, so a new fragment for it is out of order and logged.
        manager.AddSessionFrame("layer", "session_updates", Fragment(2, "frames", SignAt(8, 8, 8)));
        Send(manager, 4, "frames", SignAt(4, 0, 0));
        // Session 4 is still applied despite the bad messages around it, and its fragment on the
        // 'bogus' topic changes nothing.
        Assert.True(Host.RunUntil(() => App.sessionID == 4, 2));
        Assert.True(Near(SignPosition, ExpectedSign(4, 0, 0)));
        Assert.Contains(logs, l => l.Contains("Received the session #3 twice"));
        Assert.Contains(logs, l => l.Contains("Received data on the topic 'bogus' we don't recognize."));
        Assert.Contains(logs, l => l.Contains("fragment for session #2, expected either #3 or #4. This should not have happened."));
    }

    [Fact]
    public void DataInSkipsAPayloadThatIsNotCbor()
    {
        LoadMap(SampleMaps, "sample");
        var logs = Logs();
        // A bare publisher stands in for the engine, so payloads the engine would not send can be
        // used.
        using var publisher = new PublisherSocket();
        int port = Port();
        publisher.Bind($"tcp://127.0.0.1:{port}");
        App.Settings.dataIn = new NetworkEndpoint { Type = "data_in", Protocol = "tcp", Port = port };
        DataInConnector.Start();
        // Gives the subscriber time to connect before the first publications.
        Thread.Sleep(300);

        uint session = 0;
        for (int attempt = 0; attempt < 10 && App.sessionID == 0; attempt++)
        {
            // A topic frame is '<protocol>:/<topic>'. Each round sends a payload that is not CBOR,
            // a topic of another protocol, then a complete new session.
            publisher.SendMoreFrame("layer:/session_updates").SendFrame(Encoding.ASCII.GetBytes("this is not CBOR"));
            publisher.SendMoreFrame("weather:/today").SendFrame(Fragment(99, "frames", SignAt(9, 9, 9)).Serialize());
            session++;
            publisher.SendMoreFrame("layer:/session_updates").SendFrame(Fragment(session, "frames", SignAt(5, 0, 0)).Serialize());
            publisher.SendMoreFrame("layer:/complete").SendFrame(Fragment(session).Serialize());
            Host.RunUntil(() => App.sessionID != 0, 1);
        }
        Assert.True(Host.RunUntil(() => App.sessionID == session, 2), $"session {App.sessionID}, expected {session}");
        Assert.True(Near(SignPosition, ExpectedSign(5, 0, 0)));
        // The raw bytes are logged as text when decoding fails.
        Assert.Contains(logs, l => l.Contains("Could not decode message, raw data is 'this is not CBOR'"));
        // A topic of an unknown protocol is passed over with its payload.
        Assert.DoesNotContain(logs, l => l.StartsWith("[ERROR]") || l.Contains("partial incoming message"));
    }

    // A marker prefab as the engine's asset is: the type's behaviour, its coloured mesh as a child.
    private static GameObject MarkerPrefab<T>(string type) where T : MarkerBehavior
    {
        var prefab = new GameObject(type);
        var mesh = new GameObject("mesh", typeof(MeshRenderer));
        mesh.transform.SetParent(prefab.transform, false);
        // Registering the child renderer in coloredMeshes is how the marker's colour reaches its
        // mesh.
        prefab.AddComponent<T>().coloredMeshes.Add(mesh.GetComponent<MeshRenderer>());
        // Stored under the resource path the map loads marker prefabs from, keyed by type name.
        Host.SetResource("UI/Markers/" + type, prefab);
        return prefab;
    }

    private static void ApplyMarkers(string yaml)
    {
        // Parses the YAML as the markers layer, applies it, and runs two frames before the checks.
        MapLoaderUtils.ParseLayer("markers", "markers:\n" + yaml, true);
        MapLoaderUtils.ApplyLayer("markers");
        Host.Frame();
        Host.Frame();
    }

    /// <summary>
    /// A marker's object is the child named 'self' under its key's transform. Find gives null when
    /// there is none, and so does Marker.
    /// </summary>
    private static GameObject Marker(string key) => App.Settings.map._transforms[key].Find("self")?.gameObject;

    [Fact]
    public void MarkersAreAddedUpdatedHiddenShownAndRemoved()
    {
        LoadMap(SampleMaps, "sample");
        var logs = Logs();
        MarkerPrefab<MarkerBehavior>("Cube");
        MarkerPrefab<MarkerTrajectoryBehavior>("Trajectory");
        MarkerPrefab<MarkerTextBehavior>("Text");

        ApplyMarkers(
            "  map_0/marker_0: {type: CUBE, action: ADD, scale: {x: 1, y: 2, z: 3}, color: {r: 1, g: 0, b: 0, a: 1}}\n" +
            "  map_0/marker_1: {type: TRAJECTORY, action: ADD, scale: {x: 4, y: 5, z: 6}, color: {r: 0, g: 0, b: 1, a: 0.5}}\n" +
            "  map_0/marker_3: {type: TEXT, action: ADD, scale: {x: 7, y: 8, z: 9}, color: {r: 1, g: 1, b: 0, a: 1}}\n");
        var cube = Marker("map_0/marker_0");
        var trajectory = Marker("map_0/marker_1");
        Assert.NotNull(cube);
        Assert.Equal("map_0/marker_0", cube.GetComponent<MarkerBehavior>().key);
        Assert.Equal(MarkerEntity.MarkerType.TRAJECTORY, trajectory.GetComponent<MarkerTrajectoryBehavior>().type);
        // The map's y and z swap, as with poses: scale (1, 2, 3) becomes a local scale of (1, 3,
        // 2).
        Assert.Equal(new Vector3(1, 3, 2), cube.transform.localScale);
        Assert.Equal(new Color(1, 0, 0, 1), cube.GetComponentsInChildren<MeshRenderer>().Single().material.color);
        Assert.Equal(new Vector3(4, 6, 5), trajectory.transform.localScale);
        Assert.Equal(new Color(0, 0, 1, 0.5f), trajectory.GetComponentsInChildren<MeshRenderer>().Single().material.color);
        // A text marker is refreshed too.
        Assert.Equal(new Vector3(7, 9, 8), Marker("map_0/marker_3").transform.localScale);
        Assert.Equal(new Color(1, 1, 0, 1), Marker("map_0/marker_3").GetComponentsInChildren<MeshRenderer>().Single().material.color);

        // A later update changes the same marker.
        ApplyMarkers("  map_0/marker_0: {type: CUBE, action: ADD_OR_UPDATE, scale: {x: 2, y: 2, z: 2}, color: {r: 0, g: 1, b: 0, a: 1}}\n");
        // ADD_OR_UPDATE on an existing key changes the same object rather than making a new one.
        Assert.Same(cube, Marker("map_0/marker_0"));
        Assert.Equal(new Vector3(2, 2, 2), cube.transform.localScale);
        Assert.Equal(new Color(0, 1, 0, 1), cube.GetComponentsInChildren<MeshRenderer>().Single().material.color);

        ApplyMarkers("  map_0/marker_0: {type: CUBE, action: HIDE}\n");
        Assert.False(cube.activeSelf);
        ApplyMarkers("  map_0/marker_0: {type: CUBE, action: SHOW}\n");
        Assert.True(cube.activeSelf);
        ApplyMarkers("  map_0/marker_1: {type: TRAJECTORY, action: REMOVE}\n");
        // A destroyed Unity object compares as false, so this checks that REMOVE destroyed the
        // trajectory marker.
        Assert.False(trajectory);
        Assert.True(cube.activeSelf);
        // A removed marker added again comes back.
        ApplyMarkers("  map_0/marker_1: {type: TRAJECTORY, action: ADD, scale: {x: 1, y: 1, z: 1}, color: {r: 0, g: 0, b: 1, a: 1}}\n");
        Assert.True(Marker("map_0/marker_1"));

        // A marker of a type with no prefab is logged, and no marker is made.
        ApplyMarkers("  map_0/marker_2: {type: 9, action: ADD}\n");
        // The numeric type matches no prefab, so it is logged and skipped.
        Assert.Contains(logs, l => l.Contains("Received a marker of unknown type 9."));
        Assert.Null(Marker("map_0/marker_2"));
    }
}
