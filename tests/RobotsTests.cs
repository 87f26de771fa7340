/*
 * Loads maps with hand-built robot prefabs through a test engine and checks robots, sensors,
 * lights, wheels, tags and cameras against the map, as well as what is published on data out.
 * Vehicle and the other builders register prefabs under Robots/<name>. Load writes map 'robots',
 * starts the engine on it, loads it and connects data, then republishes a session until
 * App.sessionID matches. The tests then publish further sessions, mostly opening sensor gates with
 * Gates, and Await picks the nth frame on a topic from engine.DataOut. Self finds each robot's
 * 'self' transform, and prefab parts are looked up by name beneath it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dahomey.Cbor;
using UnityEngine;
using Xunit;

public class RobotsTests : RendererTest
{
    private const string V0 = "map_0/vehicle_0";
    /// <summary>
    /// A 64x48 camera at 30 frames per second, with focal lengths of 60 and the principal point at
    /// (32, 24), the image centre.
    /// </summary>
    private const string Cam = "{name: '0', width: 64, height: 48, frame_rate: 30, camera_matrix: [[60, 0, 32], [0, 60, 24], [0, 0, 1]]}";

    /// <summary>
    /// Like the GameObject constructor with components, but the new object is parented without
    /// keeping its world position.
    /// </summary>
    private static GameObject Part(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // The DB21 prefab: sensor mounts, an LED (a light under a lit container), wheels, tags and a coloured body.
    private static GameObject Vehicle()
    {
        // The MeshCollider on the root is the only collider the robot lists.
        var root = new GameObject("DB21", typeof(MeshCollider));
        var robot = root.AddComponent<RobotDB21>();
        robot.colliders = new Collider[] { root.GetComponent<MeshCollider>() };
        robot.frameFootprint = Part("footprint", root).transform;
        robot.frameBase = Part("base", root).transform;
        robot.coloredMeshes = new List<MeshRenderer> { Part("body", root, typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
        // The mount names '0', 'imu', 'front' and 'front_left' match the name fields used in the
        // test layers.
        robot.cameras = new[] { new RobotAbs.Camera { name = "0", target = Part("camera", root) } };
        robot.imus = new[] { new RobotAbs.IMU { name = "imu", target = Part("imu", root) } };
        robot.timeOfFlightSensors = new[] { new RobotAbs.TimeOfFlight { name = "front", target = Part("tof", root) } };
        // The Light sits on 'light' under the 'led' object that carries the MeshRenderer, so the
        // tests reach them as 'led/light' and 'led'.
        robot.leds = new[] { new RobotAbs.Led { name = "front_left", target = Part("light", Part("led", root, typeof(MeshRenderer)), typeof(Light)) } };
        // The wheels have opposite directions: 1 on the left and -1 on the right.
        robot.wheels = new[] { new RobotVehicleAbs.Wheel { name = "left", direction = 1, target = Part("wheel_left", root) },
                               new RobotVehicleAbs.Wheel { name = "right", direction = -1, target = Part("wheel_right", root) } };
        robot.tags = new[] { "top", "back" }.Select(n => new RobotAbs.Tag { name = n, mount = Part("mount_" + n, root), tag = Part("tag_" + n, root, typeof(MeshRenderer)) }).ToArray();
        return root;
    }

    /// <summary>
    /// Builds one frames entry. For example, Frame(V0, "x: 1") gives '  map_0/vehicle_0:
    /// {relative_to: map_0, pose: {x: 1}}' followed by a newline; the tripled braces put a literal
    /// brace around the interpolated pose.
    /// </summary>
    private static string Frame(string key, string pose, string parent = "map_0") => $"  {key}: {{relative_to: {parent}, pose: {{{pose}}}}}\n";

    // Writes map 'robots' (a tile map, map_0's frames and the given layers), serves it and loads it up to READY.
    private void Load(string frames, params (string Name, string Body)[] layers)
    {
        // Each extra layer gets its own name as its top key. The frames layer always holds map_0
        // and its tile map before the given frames.
        string maps = WriteMap("robots", layers.Select(l => (l.Name, l.Name + ":\n" + l.Body)).Concat(new[] {
            ("frames", "frames:\n  map_0: {pose: {}}\n" + Frame("map_0/tile_map", "") + frames),
            ("tile_maps", "tile_maps:\n  map_0/tile_map: {tile_size: {x: 0.585, y: 0.585}}\n"), ("tiles", "tiles: {}\n") }).ToArray());
        StartEngine(maps + "/robots");
        LoadMap(maps, "robots");
        ConnectData(engine);
        uint id; // data in is joined once a session published now is applied
        // Each retry publishes a new session and waits up to 1 for App.sessionID to equal its id.
        do id = engine.PublishSession(("sensor_gates", "sensor_gates: {}\n"));
        while (!Host.RunUntil(() => App.sessionID == id, 1));
    }

    /// <summary>
    /// Opens gates only for vehicle_0's sensors. For example, Gates("imu_0") adds '
    /// map_0/vehicle_0/imu_0: {open: true}'.
    /// </summary>
    private static (string, string) Gates(params string[] sensors) => ("sensor_gates", "sensor_gates:\n" + string.Concat(sensors.Select(s => $"  {V0}/{s}: {{open: true}}\n")));

    /// <summary>
    /// Finds the loaded robot's transform by key, then its child 'self'.
    /// </summary>
    private static Transform Self(string key) => App.Settings.map._transforms[key].Find("self");

    /// <summary>
    /// Two vectors count as near when the length of their difference is below 1e-3.
    /// </summary>
    private static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-3f;

    private SessionFrame Await(string topic, int count = 1)
    {
        // Waits up to 5 for the count-th frame on the topic. On timeout, ElementAtOrDefault
        // returns null instead of throwing.
        Host.RunUntil(() => engine.DataOut.Count(d => d.Topic == topic) >= count, 5);
        return engine.DataOut.Where(d => d.Topic == topic).Select(d => d.Frame).ElementAtOrDefault(count - 1);
    }

    [Fact]
    public void VehicleSensorsPublishOnDataOutWhenTheirGatesOpen()
    {
        Host.SetResource("Robots/DB21", Vehicle());
        string[] both = { V0, "map_0/vehicle_1" };
        // vehicle_1 is assigned to renderer_1, so this renderer builds the robot and sensors only
        // for vehicle_0. vehicle_1 still gets its coloured body but no sensor nodes.
        Load(Frame(V0, "x: 1, y: 0.5, yaw: 0.05") + Frame("map_0/vehicle_1", "x: 2, y: 0.5"),
            ("vehicles", $"  {V0}: {{configuration: DB21M, color: red}}\n  map_0/vehicle_1: {{configuration: DB21M, color: blue}}\n"),
            ("cameras", string.Concat(both.Select(v => $"  {v}/camera_0: {Cam}\n"))),
            ("imus", string.Concat(both.Select(v => $"  {v}/imu_0: {{name: imu, frequency: 50}}\n"))),
            ("time_of_flights", string.Concat(both.Select(v => $"  {v}/tof_0: {{name: front, angle: 0.5, frequency: 10, maximum_distance: 1.25}}\n"))),
            ("renderer_assignments", $"  renderer_0: {{entities: [{V0}]}}\n  renderer_1: {{entities: [map_0/vehicle_1]}}\n"));

        var map = App.Settings.map;
        Assert.Equal(new[] { V0 }, map._robots.Keys);
        Assert.Equal(new[] { ("Camera", "0", 30f), ("Time-of-Flight", "front", 10f), ("IMU", "imu", 50f) },
            new[] { "camera_0", "tof_0", "imu_0" }.Select(s => map._sensors[V0 + "/" + s]).Select(s => (s.type, s.name, s.frequency)));
        // Three sensors in all, because vehicle_1's camera, IMU and time-of-flight sensor are not
        // registered.
        Assert.Equal(3, map._sensors.Count);
        Transform v0 = Self(V0), v1 = Self("map_0/vehicle_1");
        Assert.Equal((Color.red, Color.blue), (v0.Find("body").GetComponent<MeshRenderer>().material.color, v1.Find("body").GetComponent<MeshRenderer>().material.color));
        // Async readback is available here, so the camera gets CameraNodeAsync. The next test
        // turns async readback off.
        Assert.NotNull(v0.Find("camera").GetComponent<CameraNodeAsync>());
        Assert.Equal((0, 0, 0), (v1.GetComponentsInChildren<CameraNodeAbs>().Length, v1.GetComponentsInChildren<IMUNode>().Length, v1.GetComponentsInChildren<TimeOfFlightNode>().Length));

        uint session = engine.PublishSession(Gates("camera_0", "imu_0", "tof_0"));
        var jpeg = Await($"sensor:/{V0}/camera_0");
        // Only the image header is read to get its size, which is 64 by 48 as in Cam.
        var info = StbImageSharp.ImageInfo.FromStream(new System.IO.MemoryStream(jpeg.Payload)).Value;
        Assert.Equal((64, 48), (info.Width, info.Height));
        var imuFrame = Await($"sensor:/{V0}/imu_0");
        var imu = Cbor.Deserialize<IMUMessage>(imuFrame.Payload); // at rest: gravity only, along y (up)
        Assert.Equal(new[] { 0f, 9.81f, 0f, 0f, 0f, 0f }, new[] { imu.AX, imu.AY, imu.AZ, imu.WX, imu.WY, imu.WZ });
        var tof = Await($"sensor:/{V0}/tof_0");
        // The time-of-flight reading equals its configured maximum_distance, 1.25.
        Assert.Equal(1.25f, Cbor.Deserialize<FloatMessage>(tof.Payload).Value);
        // All three frames carry the id of the session that opened their gates.
        Assert.Equal(new[] { session, session, session }, new[] { jpeg.SessionId, imuFrame.SessionId, tof.SessionId });

        // Three readbacks in a row fail: each request goes back to the pool, and the camera captures again.
        Host.FailReadbacks(3);
        engine.PublishSession(Gates("camera_0"));
        // A second camera frame still arrives after the three failed readbacks.
        Assert.NotNull(Await($"sensor:/{V0}/camera_0", 2));

        // Between two frames the vehicle moves forward and turns across yaw 0 (Euler 357 to 3 degrees): the IMU follows.
        engine.PublishSession(("frames", "frames:\n" + Frame(V0, "x: 1.02, y: 0.5, yaw: -0.05")), Gates("imu_0"));
        // After the step from x 1 to 1.02 and the turn from yaw 0.05 to -0.05, AX and WY are both
        // positive.
        imu = Cbor.Deserialize<IMUMessage>(Await($"sensor:/{V0}/imu_0", 2).Payload);
        Assert.True(imu.AX > 0 && imu.WY > 0);
        // At rest, rolled: gravity in the sensor's own axes.
        engine.PublishSession(("frames", "frames:\n" + Frame(V0, "x: 1.02, y: 0.5, roll: 0.5")));
        Host.RunFor(0.1f);
        engine.PublishSession(Gates("imu_0"));
        imu = Cbor.Deserialize<IMUMessage>(Await($"sensor:/{V0}/imu_0", 3).Payload);
        // The expected value is gravity of 9.81 along world up, expressed in the IMU mount's local
        // axes. With a roll of 0.5, it no longer lies along AY alone.
        Assert.True(Near(new Vector3(imu.AX, imu.AY, imu.AZ), 9.81f * Self(V0).Find("imu").InverseTransformDirection(Vector3.up)));
        // Nothing at all is published for vehicle_1, which belongs to renderer_1.
        Assert.DoesNotContain(engine.DataOut, d => d.Topic.Contains("vehicle_1"));
    }

    [Fact]
    public void WithoutAsynchronousReadbackTheSynchronousReaderDeliversAJpeg()
    {
        // With async readback off, the camera gets CameraNodeSync, as asserted below.
        SystemInfo.supportsAsyncGPUReadback = false;
        Host.SetResource("Robots/DB21", Vehicle());
        Load(Frame(V0, "x: 1"), ("vehicles", $"  {V0}: {{configuration: DB21M}}\n"), ("cameras", $"  {V0}/camera_0: {Cam}\n"),
            ("renderer_assignments", $"  renderer_0: {{entities: [{V0}]}}\n"));
        var camera = Self(V0).Find("camera");
        Assert.NotNull(camera.GetComponent<CameraNodeSync>());

        uint session = engine.PublishSession(Gates("camera_0"));
        var jpeg = Await($"sensor:/{V0}/camera_0");
        Assert.Equal(session, jpeg.SessionId);
        var image = StbImageSharp.ImageResult.FromMemory(jpeg.Payload);
        Assert.Equal((64, 48), (image.Width, image.Height));
        // The Camera component is left disabled after the capture.
        Assert.False(camera.GetComponent<Camera>().enabled);
    }

    [Fact]
    public void WheelsLedsTagsAndTheGymPresenceSensorFollowTheMap()
    {
        Host.SetResource("Robots/DB21", Vehicle());
        // A green spot light 'front_left' with intensity 0.8. It is reused below with 0.8 replaced
        // by 0.005.
        string light = $"  {V0}/light_0: {{name: front_left, type: spot, intensity: 0.8, range: 2, angle: 1, color: green}}\n";
        // The wheel_left frame is relative to V0 and has a roll of 0.5. The map runs the engine in
        // GYM mode, and a 'presence' gate on V0 yields frames further down.
        Load(Frame(V0, "x: 1") + Frame(V0 + "/wheel_left", "y: 0.05, roll: 0.5", V0),
            ("vehicles", $"  {V0}: {{configuration: DB21M}}\n"), ("engine_configuration", "  engine: {mode: GYM}\n"),
            ("wheels", $"  {V0}/wheel_left: {{radius: 0.03}}\n  {V0}/wheel_right: {{radius: 0.03}}\n"), ("lights", light),
            ("vehicle_tags", $"  {V0}/tag_0: {{name: top, size: 0.05, id: 7, family: 36h11}}\n"));
        var v0 = Self(V0);
        Host.RunFor(0.1f);

        var left = v0.Find("wheel_left");
        // The roll, given in radians, becomes a rotation in degrees about local Z.
        Assert.True(left.localRotation == Quaternion.Euler(0, 0, 0.5f * Mathf.Rad2Deg));
        var mesh = v0.Find("led").GetComponent<MeshRenderer>();
        var led = v0.Find("led/light").GetComponent<Light>();
        var green = Colors.GetColor("green");
        // At intensity 0.8, both the light and the LED mesh are on.
        Assert.Equal((LightType.Spot, green, 0.8f, 2f, true, true), (led.type, led.color, led.intensity, led.range, led.enabled, mesh.enabled));
        // For intensity 0.8, the LED material gets _LightIntensity 4, and the light's green
        // becomes its _LightColor.
        Assert.Equal((green, 4f), (mesh.material.GetColor(Shader.PropertyToID("_LightColor")), mesh.material.GetFloat(Shader.PropertyToID("_LightIntensity"))));
        // Only tag 'top' is in vehicle_tags, so mount_back stays inactive.
        Assert.Equal((true, false), (v0.Find("mount_top").gameObject.activeSelf, v0.Find("mount_back").gameObject.activeSelf));
        var tag = v0.Find("tag_top");
        // The texture name combines family 36h11 with id 7 padded to five digits. The size 0.05
        // scales x and y, and z stays 1.
        Assert.Equal(("AprilTags/tag36h11_00007", new Vector3(0.05f, 0.05f, 1)), (tag.GetComponent<MeshRenderer>().material.mainTexture.name, tag.localScale));
        // No gates are open yet, so nothing has been published.
        Assert.Empty(engine.DataOut);

        // Dimming to 0.005 turns off both the light and the mesh. The new roll of 1.5 arrives in
        // the same session as the presence gate.
        uint session = engine.PublishSession(("frames", "frames:\n" + Frame(V0 + "/wheel_left", "y: 0.05, roll: 1.5", V0)),
            ("lights", "lights:\n" + light.Replace("0.8", "0.005")), Gates("presence"));
        var presence = Await($"sensor:/{V0}/presence");
        Assert.Equal(session, presence.SessionId);
        Assert.NotNull(Cbor.Deserialize<EmptyMessage>(presence.Payload));
        Assert.Equal((false, false), (mesh.enabled, led.enabled));
        Assert.True(left.localRotation == Quaternion.Euler(0, 0, 1.5f * Mathf.Rad2Deg));
        // Opening the gate again yields a second presence frame.
        engine.PublishSession(Gates("presence"));
        Assert.NotNull(Await($"sensor:/{V0}/presence", 2));
    }

    [Fact]
    public void WatchtowerAndCameramanPointTheirCameras()
    {
        Host.SetResource("Robots/DB21", Vehicle());
        // The WT19's camera hangs under cameraHolder, which the yaw in camera_0's frame turns.
        var tower = new GameObject("WT19").AddComponent<RobotWT19>();
        tower.frameFootprint = Part("footprint", tower.gameObject).transform;
        tower.cameraHolder = Part("holder", tower.gameObject).transform;
        tower.cameras = new[] { new RobotAbs.Camera { name = "0", target = Part("camera", tower.cameraHolder.gameObject) } };
        Host.SetResource("Robots/WT19", tower.gameObject);
        // The DC21's footprint and camera sit under 'mount', whose up vector is checked to point
        // at the followed robot.
        var dc = new GameObject("DC21").AddComponent<RobotDC21>();
        var mount = Part("mount", dc.gameObject);
        dc.frameFootprint = Part("footprint", mount).transform;
        dc.cameras = new[] { new RobotAbs.Camera { name = "0", target = Part("camera", mount) } };
        dc.coloredMeshes = new List<MeshRenderer> { Part("body", dc.gameObject, typeof(MeshRenderer)).GetComponent<MeshRenderer>() };
        Host.SetResource("Robots/DC21", dc.gameObject);
        Load(Frame(V0, "x: 1, y: 1") + Frame("map_0/watchtower_0", "x: 2") + Frame("map_0/watchtower_0/camera_0", "z: 0.3, yaw: 0.5", "map_0/watchtower_0") +
                Frame("map_0/cameraman_1", "x: -1, z: 1"),
            ("vehicles", $"  {V0}: {{configuration: DB21M}}\n"), ("watchtowers", "  map_0/watchtower_0: {configuration: WT19A}\n"),
            ("cameramen", $"  map_0/cameraman_0: {{configuration: DC21, color: yellow, follow: {V0}}}\n  map_0/cameraman_1: {{configuration: DC21, follow: {V0}}}\n"),
            ("cameras", string.Concat(new[] { "watchtower_0", "cameraman_0", "cameraman_1" }.Select(r => $"  map_0/{r}/camera_0: {Cam}\n"))));
        Host.RunFor(0.1f);

        var holder = Self("map_0/watchtower_0").Find("holder");
        // A yaw of 0.5 in the camera frame turns the holder about Unity's y axis.
        Assert.True(holder.localRotation == Quaternion.Euler(0, 0.5f * Mathf.Rad2Deg, 0));
        Transform c0 = Self("map_0/cameraman_0"), c1 = Self("map_0/cameraman_1");
        // cameraman_1's map z of 1 shows up as Unity y 1 at (-1, 1, 0). cameraman_0 has no frame
        // of its own and sits at (0, 0.5, 0).
        Assert.True(Near(new Vector3(0, 0.5f, 0), c0.position) && Near(new Vector3(-1, 1, 0), c1.position));
        Assert.Equal(Colors.GetColor("yellow"), c0.Find("body").GetComponent<MeshRenderer>().material.color);
        // Each mount's up vector points from the mount towards vehicle_0.
        foreach (var m in new[] { c0.Find("mount"), c1.Find("mount") })
            Assert.True(Near((Self(V0).position - m.position).normalized, m.up));
    }

    [Fact]
    public void CollisionsArePublishedAndLockFrameAsksTheEngineToFreeze()
    {
        Host.SetResource("Robots/DB21", Vehicle());
        Load(Frame(V0, "x: 1") + Frame("map_0/vehicle_1", "x: 2"),
            ("vehicles", $"  {V0}: {{configuration: DB21M}}\n  map_0/vehicle_1: {{configuration: DB21M}}\n"));
        // Control out is started after loading, ahead of the freeze requests below.
        ControlOutConnector.Start();
        var v0 = Self(V0);

        // The hit on vehicle_1 is published on collision:/<key> with the other robot's key. The
        // hit on 'rock' is only logged, as asserted below.
        v0.gameObject.SendMessage("OnCollisionEnter", new Collision(Self("map_0/vehicle_1").gameObject));
        v0.gameObject.SendMessage("OnCollisionEnter", new Collision(new GameObject("rock")));
        Assert.Equal("map_0/vehicle_1", Cbor.Deserialize<StringMessage>(Await($"collision:/{V0}").Payload).Value);
        Host.RunFor(0.3f);
        // After 0.3 there is still only one frame on data out, so the rock collision published
        // nothing.
        Assert.Single(engine.DataOut);
        Assert.Contains(Logs(), l => l.EndsWith($"{V0} collided with an UNKNOWN object named rock"));

        var robot = v0.GetComponent<RobotAbs>();
        // LockFrame is followed by a wait until the map's FrozenFrames shows V0 as frozen.
        robot.LockFrame();
        Assert.True(Host.RunUntil(() => App.Settings.map.FrozenFrames.Get(V0)?.Frozen == true, 5));
        robot.ReleaseFrame();
        // Two freeze requests in all, in order: one with Frozen true for the lock and one with
        // false for the release.
        Assert.True(Host.RunUntil(() => engine.Requests.Count(r => r.Topic == "frame:/freeze") == 2, 5));
        var requests = engine.Requests.Where(r => r.Topic == "frame:/freeze").Select(r => Cbor.Deserialize<FrameFreezeRequestMessage>(r.Payload));
        Assert.Equal(new[] { (V0, true), (V0, false) }, requests.Select(r => (r.Key, r.Frozen)));
        Assert.True(Host.RunUntil(() => ControlOutConnector.EverHeardFrom(), 2));
        Assert.DoesNotContain(Logs(), l => l.Contains("Control OUT Connector: Mailman"));
    }
}
