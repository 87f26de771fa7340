using System.IO;
using System.Linq;
using Dahomey.Cbor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives a laboratory map through the engine: riding into the entrance, the F prompt, frame
/// freezing, a calibration tool, refusal while busy, and exit. The sandbox scene is tested too.
/// </summary>
public class LaboratoryTests : RendererTest
{
    /// <summary>
    /// Keys as they appear in the map layers below. Only Vehicle is ever ridden into the laboratory
    /// and frozen.
    /// </summary>
    private const string Vehicle = "map_0/vehicle_0", Other = "map_0/vehicle_1";

    /// <summary>
    /// vehicle_0 stands at (1, 0.9), just outside lab_0 at (1, 1). Both vehicles are assigned to
    /// renderer_0. vehicle_0's camera gate starts closed, so any opening seen in the sandbox test
    /// comes from the sensor.
    /// </summary>
    private static readonly (string, string)[] Layers =
    {
        ("tile_maps", "tile_maps: {}\n"), ("tiles", "tiles: {}\n"),
        ("frames", "frames:\n  map_0:\n    pose: {x: 0, y: 0, z: 0, roll: 0, pitch: 0, yaw: 0}\n" +
            "  map_0/vehicle_0:\n    relative_to: map_0\n    pose: {x: 1, y: 0.9, z: 0, roll: 0, pitch: 0, yaw: 0}\n" +
            "  map_0/vehicle_1:\n    relative_to: map_0\n    pose: {x: 2, y: 0.9, z: 0, roll: 0, pitch: 0, yaw: 0}\n" +
            "  map_0/lab_0:\n    relative_to: map_0\n    pose: {x: 1, y: 1, z: 0, roll: 0, pitch: 0, yaw: 0}\n"),
        ("vehicles", "vehicles:\n  map_0/vehicle_0: {configuration: DB21M, id: vehicle_0}\n  map_0/vehicle_1: {configuration: DB21M, id: vehicle_1}\n"),
        ("laboratories", "laboratories:\n  map_0/lab_0: {active: true, model: A}\n"),
        ("renderer_assignments", "renderer_assignments:\n  renderer_0:\n    entities: [map_0/vehicle_0, map_0/vehicle_1]\n"),
        ("sensor_gates", "sensor_gates:\n  map_0/vehicle_0/camera_0: {open: false}\n"),
    };

    /// <summary>
    /// Makes a child placed in its parent's space. An inactive part stays hidden until the code
    /// under test shows it.
    /// </summary>
    private static GameObject Part(GameObject parent, string name, Vector3 at = default, bool active = true)
    {
        var part = new GameObject(name);
        // With false, localPosition below is relative to the parent and is not altered by the
        // parent's world pose.
        part.transform.SetParent(parent.transform, false);
        part.transform.localPosition = at;
        part.SetActive(active);
        return part;
    }

    // The robot and laboratory prefabs, and the main scene's mayor, camera and message panel.
    private static (PlayerMovement, MessagePanelBehavior) BuildScene()
    {
        var robot = new GameObject("DB21").AddComponent<RobotDB21>();
        robot.colliders = new Collider[] { robot.gameObject.AddComponent<MeshCollider>() };
        Host.SetResource("Robots/DB21", robot.gameObject);

        var lab = new GameObject("LaboratoryA").AddComponent<LaboratoryBehavior>();
        lab.door = Part(lab.gameObject, "door");
        lab.doorClosedPosition = Part(lab.gameObject, "doorClosed").transform;
        lab.doorOpenedPosition = Part(lab.gameObject, "doorOpened", new Vector3(0, 0.05f, 0)).transform;
        // The base frame is raised and yawed 10 degrees, so Reached also proves the robot took the
        // frame's rotation.
        lab.robotBaseFrame = Part(lab.gameObject, "robotBase", new Vector3(0, 0.05f, 0)).transform;
        lab.robotBaseFrame.localRotation = Quaternion.Euler(0, 10, 0);
        lab.UI = Part(lab.gameObject, "UI");
        lab.toolsUI = Part(lab.UI, "tools");
        // Starts hidden: it is expected to appear only while a tool is in use.
        lab.cancelUI = Part(lab.UI, "cancel", active: false);
        var entrance = Part(lab.gameObject, "entrance", new Vector3(0, 0, -0.1f)).AddComponent<LaboratoryEntranceBehavior>();
        entrance.laboratory = lab.gameObject;
        // The entrance is a trigger collider; the tests raise OnTriggerEnter themselves through
        // SendMessage.
        entrance.gameObject.AddComponent<MeshCollider>().isTrigger = true;
        var intrinsics = Part(lab.gameObject, "intrinsics", new Vector3(0.2f, 0.1f, 0)).AddComponent<IntrinsicsCalibrationUI>();
        (intrinsics.laboratory, intrinsics.ui, intrinsics.tool) = (lab, Part(lab.UI, "intrinsicsUI", active: false), Part(intrinsics.gameObject, "pattern"));
        // Storage matches the tool's own starting place, and usage lies 0.05 further towards -x.
        // The test relies on that when checking the tool moved left of its storage.
        intrinsics.storagePlace = Part(lab.gameObject, "intrinsicsStorage", new Vector3(0.2f, 0.1f, 0)).transform;
        intrinsics.usagePlace = Part(lab.gameObject, "intrinsicsUsage", new Vector3(0.15f, 0.1f, 0)).transform;
        var extrinsics = Part(lab.gameObject, "extrinsics", new Vector3(-0.2f, 0.1f, 0)).AddComponent<ExtrinsicsCalibrationUI>();
        (extrinsics.laboratory, extrinsics.tool, extrinsics.storagePlace, extrinsics.usagePlace) = (lab, Part(extrinsics.gameObject, "checkerboard"), extrinsics.transform, lab.robotBaseFrame);
        Host.SetResource("LaboratoryA", lab.gameObject);

        var keystroke = new GameObject("Keystroke").AddComponent<KeystrokeIconBehavior>();
        keystroke.textUI = keystroke.gameObject.AddComponent<Text>();
        Host.SetResource("UI/Keystroke", keystroke.gameObject);
        var panel = new GameObject("MessagePanel").AddComponent<MessagePanelBehavior>();
        panel.gameObject.AddComponent<CanvasGroup>();
        panel.container = Part(panel.gameObject, "container");
        panel.preText = Part(panel.container, "pre").AddComponent<Text>();
        panel.keystrokesPanel = Part(panel.container, "keystrokes").transform;
        panel.postText = Part(panel.container, "post").AddComponent<Text>();

        // The tag lets Camera.main find this camera.
        new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
        var mayor = new GameObject("Mayor").AddComponent<PlayerMovement>();
        mayor.controller = mayor.gameObject.AddComponent<CharacterController>();
        mayor.mayorHead = Part(mayor.gameObject, "head", new Vector3(0, 0.02f, 0));
        mayor.mayorBody = Part(mayor.gameObject, "body");
        mayor.firstPersonView = Part(mayor.mayorHead, "firstPersonView");
        mayor.thirdPersonView = Part(mayor.gameObject, "thirdPersonView", new Vector3(0, 0.3f, -0.5f));
        mayor.birdView = new GameObject("BirdView");
        mayor.birdView.transform.position = new Vector3(0, 10, 0);
        return (mayor, panel);
    }

    /// <summary>
    /// True when any request sent to the engine on frame:/freeze decodes, from CBOR, to this key
    /// and frozen state.
    /// </summary>
    private static bool Freeze(Engine engine, string key, bool frozen) => engine.Requests.Any(r =>
        r.Topic == "frame:/freeze" && Cbor.Deserialize<FrameFreezeRequestMessage>(r.Payload) is var m && m.Key == key && m.Frozen == frozen);

    /// <summary>
    /// Unity's Vector3 == already tolerates differences below about 1e-5. The angle check covers
    /// the rotation.
    /// </summary>
    private static bool Reached(Transform t, Transform target) =>
        t.position == target.position && Quaternion.Angle(t.rotation, target.rotation) == 0;

    [Fact]
    public void ARiddenVehicleEntersTheLaboratoryUsesAToolAndLeaves()
    {
        // The scene and prefabs are registered before the map that uses them is loaded.
        var (mayor, panel) = BuildScene();
        string maps = WriteMap("town", Layers);
        StartEngine(Path.Combine(maps, "town"));
        ConnectData(engine);
        ControlOutConnector.Start();
        LoadMap(maps, "town");
        Assert.Equal(App.AppStatus.READY, App.status);
        Host.Frame();

        var robot = Map.GetMapEntity(Vehicle).GetComponent<RobotVehicleAbs>();
        var lab = Map.GetMapEntity("map_0/lab_0").GetComponent<LaboratoryBehavior>();
        var entrance = lab.GetComponentsInChildren<LaboratoryEntranceBehavior>().Single();
        // Kept to check that the robot is put back exactly here on exit.
        Vector3 outside = robot.transform.position;
        mayor.MountVehicle(robot.gameObject);
        Assert.Equal(App.View.DRIVER, App.Settings.currentView);

        // Another vehicle in the trigger is not the ride: no message.
        var other = Map.GetMapEntity(Other).GetComponent<RobotVehicleAbs>();
        // The mayor rides vehicle_0, so vehicle_1 entering must leave the prompt empty.
        entrance.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
        Host.RunFor(0.1f);
        Assert.Equal("", panel.postText.text);

        // The ridden vehicle drives into the entrance's trigger: the mayor is told to press F.
        entrance.SendMessage("OnTriggerEnter", robot.GetComponent<Collider>());
        Assert.True(Host.RunUntil(() => panel.postText.text == " to enter the Laboratory", 3));
        Assert.Equal("Press ", panel.preText.text);
        Assert.Equal(KeyCode.F, panel.keystrokesPanel.GetComponentsInChildren<KeystrokeIconBehavior>().Single().keyCode);

        // F: the engine freezes the frame, its frozen_frames update lets the robot in.
        Input.SetKey(KeyCode.F, true);
        Assert.True(Host.RunUntil(lab.IsBusy, 5));
        Input.SetKey(KeyCode.F, false);
        Assert.True(Freeze(engine, Vehicle, true));
        // The renderer's own frozen_frames entry must follow the request, as the robot only enters
        // after it.
        Assert.True(App.Settings.map.FrozenFrames[Vehicle].Frozen);
        // The UI appears once the door has opened and the robot has reached the base frame, which
        // can take many seconds.
        Assert.True(Host.RunUntil(() => lab.UI.activeSelf, 15));
        Assert.True(Reached(robot.transform, lab.robotBaseFrame));
        Assert.True(Reached(lab.door.transform, lab.doorOpenedPosition));
        Assert.Equal(App.View.LABORATORY, App.Settings.currentView);
        Assert.DoesNotContain(Logs(), l => l.Contains("Control OUT Connector: Mailman"));

        // The intrinsics tool: picked up, its X slider moves the pattern, closed it goes back.
        var tool = lab.GetComponentsInChildren<IntrinsicsCalibrationUI>().Single();
        tool.PickUpTool();
        Assert.Same(tool, lab.activeTool);
        Assert.Equal((false, true, true), (lab.toolsUI.activeSelf, lab.cancelUI.activeSelf, tool.ui.activeSelf));
        tool.OnSliderX(50);
        Assert.Equal(new Vector3(0.25f, 0.10f - 0.15f, 0), tool.tool.transform.localPosition);
        Host.RunFor(0.3f);
        // After 0.3 s the tool is moving towards usage, at smaller x, and shrinking.
        Assert.True(tool.transform.localScale.x < 1 && tool.transform.position.x < tool.storagePlace.position.x);
        lab.CloseTool();
        Assert.Null(lab.activeTool);
        Assert.Equal((true, false, false), (lab.toolsUI.activeSelf, lab.cancelUI.activeSelf, tool.ui.activeSelf));
        // The pattern snaps back at once. The tool itself glides back to storage at full scale.
        Assert.Equal(tool.originalPosition, tool.tool.transform.localPosition);
        Assert.True(Host.RunUntil(() => Reached(tool.transform, tool.storagePlace) && tool.transform.localScale == Vector3.one, 8));

        // A second robot, ridden into the entrance while the laboratory is busy, is refused.
        mayor.MountVehicle(other.gameObject);
        entrance.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
        Input.SetKey(KeyCode.F, true);
        Host.RunFor(0.3f);
        Input.SetKey(KeyCode.F, false);
        Assert.Contains("Laboratory is busy!", string.Join("\n", Logs()));
        // A refused robot must not get its frame frozen.
        Assert.False(Freeze(engine, Other, true));

        // Exit: the robot goes back where it stood, the door closes, the frame is released.
        lab.ExitLaboratory();
        Assert.True(Host.RunUntil(() => !lab.IsBusy(), 15));
        Assert.Equal(outside, robot.transform.position);
        Assert.True(Reached(lab.door.transform, lab.doorClosedPosition));
        Assert.False(lab.UI.activeSelf);
        Assert.Equal(App.View.DRIVER, App.Settings.currentView);
        // Unfreezing comes back from the engine, so it is waited for and not expected at once.
        Assert.True(Host.RunUntil(() => !App.Settings.map.FrozenFrames[Vehicle].Frozen, 5));
        Assert.True(Freeze(engine, Vehicle, false));
    }

    [Fact]
    public void TheLaboratorySandboxLoadsItsMapOpensAGateAtItsFrequencyAndRides()
    {
        var (mayor, _) = BuildScene();
        // The sandbox loader is given only the name "lab", so the written map is moved under the
        // data path's Maps folder.
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "Maps"));
        Directory.Move(Path.Combine(WriteMap("lab", Layers), "lab"), Path.Combine(Application.dataPath, "Maps", "lab"));

        var scene = new GameObject("Sandbox");
        var loader = scene.AddComponent<SandboxLaboratorySceneLoader>();
        (loader.rendererID, loader.connectorHostname, loader.mapName) = ("renderer_0", "127.0.0.1", "lab");
        (loader.vehicleID, loader.laboratoryID) = (Vehicle, "map_0/lab_0");
        scene.AddComponent<MapLoader>().origin = new GameObject("origin");
        var sensor = new GameObject("Sensor").AddComponent<SandboxFixedFrequencySensor>();
        (sensor.frequency, sensor.sensor) = (20, Vehicle + "/camera_0");

        Assert.True(Host.RunUntil(() => App.status == App.AppStatus.READY, 5));
        Assert.Contains("Data OUT Connector: connected to tcp://127.0.0.1:0", string.Join("\n", Logs()));

        // The gate is opened about 20 times a second: close it whenever it is found open.
        var gate = App.Settings.map.SensorGates[sensor.sensor];
        int openings = 0;
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 1000)
        {
            if (gate.Open) { openings++; gate.Open = false; }
            System.Threading.Thread.Sleep(5);
        }
        Assert.InRange(openings, 12, 22);

        // One frame lets the loaded scene settle before riding.
        Host.Frame();
        loader.BtnRide();
        var vehicle = Map.GetMapEntity(Vehicle);
        Assert.Same(vehicle.GetComponent<RobotVehicleAbs>(), App.Mayor.ride);
        Assert.Same(vehicle, mayor.transform.parent);
        Assert.Equal(App.View.DRIVER, App.Settings.currentView);
    }
}
