/*
 * Checks how the mayor walks, jumps, switches views and flies to the bird view, and how it mounts
 * vehicles and sends drive commands. It also checks the tutorial message panel and the daylight
 * bloom threshold. BuildMain assembles the mayor with its views, the main camera, the bird view
 * and the UI controller. TownMap writes a two-tile map with two DB21 robots, and Enter takes the
 * app from READY into the MAYOR view. The tests steer through Input.SetKey and Host.Frame, RunFor
 * and RunUntil. They read the results from App.Settings, App.Mayor, the camera and engine.DataOut.
 */
using System;
using System.Linq;
using Dahomey.Cbor;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class MayorTests : RendererTest
{
    /// <summary>
    /// Places the child relative to its parent; the rotation defaults to identity.
    /// </summary>
    private static GameObject Child(GameObject parent, string name, Vector3 position = default, Quaternion? rotation = null)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.SetLocalPositionAndRotation(position, rotation ?? Quaternion.identity);
        return go;
    }

    // Scene 'main' as far as the mayor goes: the mayor and its views, the main camera, the bird view, the UI controller.
    private static PlayerMovement BuildMain()
    {
        // What the launcher reads from fresh preferences.
        (App.Settings.mouseSensitivity, App.Settings.firstPersonViewFieldOfView) = (App.Settings.DefaultMouseSensitivity, App.Settings.DefaultFirstPersonViewFieldOfView);
        (App.Settings.thirdPersonViewFieldOfView, App.Settings.birdViewFieldOfView) = (App.Settings.DefaultThirdPersonViewFieldOfView, App.Settings.DefaultBirdViewFieldOfView);
        // The mayor starts at (0.3, 0, 0.9), with its head 2 cm up.
        var mayor = new GameObject("Mayor");
        mayor.transform.position = new Vector3(0.3f, 0f, 0.9f);
        var head = Child(mayor, "Head", new Vector3(0f, 0.02f, 0f));
        var movement = mayor.AddComponent<PlayerMovement>();
        movement.controller = mayor.AddComponent<CharacterController>();
        (movement.groundChecks, movement.groundDistance) = (new[] { Child(mayor, "Ground Check").transform }, 0.01f);
        (movement.mayorHead, movement.mayorBody) = (head, Child(mayor, "Body"));
        movement.firstPersonView = Child(head, "First Person View", new Vector3(0f, 0.01f, 0.01f));
        // The third-person view sits 0.3 m up and 0.4 m back, pitched down by 35°.
        movement.thirdPersonView = Child(mayor, "Third Person View", new Vector3(0f, 0.3f, -0.4f), Quaternion.Euler(35f, 0f, 0f));
        // The tag lets Camera.main find this camera. The tests hold on to it and check its parent,
        // its position and its field of view.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        movement.birdView = new GameObject("Bird View");
        movement.birdView.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        var birdCamera = movement.birdView.AddComponent<Camera>();
        // The bird view's own camera stays off; the test expects the main camera to move to the
        // bird view's position.
        birdCamera.enabled = false;
        movement.birdView.AddComponent<BirdViewBehavior>().birdViewCamera = birdCamera;
        new GameObject("UI").AddComponent<UIController>().playerMovement = movement;
        return movement;
    }

    // Two tiles, two DB21 robots; renderer_0 is interactive and drives vehicle_0 only.
    private static string TownMap()
    {
        var tile = new GameObject("TileStraight");
        // Two opposite corners are enough to give the straight tile a unit-square bound.
        tile.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, 0.5f) } };
        tile.AddComponent<MeshRenderer>();
        Host.SetResource("Tiles/TileStraight", tile);
        var robot = new GameObject("DB21");
        // The robot prefab's only collider is on Body, which is the child that Body(vehicle)
        // finds.
        robot.AddComponent<RobotDB21>().colliders = new Collider[] { Child(robot, "Body").AddComponent<MeshCollider>() };
        Host.SetResource("Robots/DB21", robot);
        // Builds one frames entry. Tile frames use the unit tiles, so tile_0_1 is one tile along
        // y. The vehicles are in meters, 0.6 m apart on x.
        static string Frame(string key, string x, string y, string unit = "meters") =>
            $"  {key}: {{unit: {unit}, pose: {{x: {x}, y: {y}, z: 0, roll: 0, pitch: 0, yaw: 0}}}}\n";
        return WriteMap("town",
            ("frames", "frames:\n" + Frame("map_0", "0", "0") + Frame("map_0/tile_map", "0", "0") + Frame("map_0/tile_map/tile_0_0", "0", "0", "tiles") +
                       Frame("map_0/tile_map/tile_0_1", "0", "1", "tiles") + Frame("map_0/vehicle_0", "0.3", "0.3") + Frame("map_0/vehicle_1", "0.9", "0.3")),
            ("tile_maps", "tile_maps:\n  map_0/tile_map:\n    tile_size: {x: 0.585, y: 0.585}\n"),
            ("tiles", "tiles:\n  map_0/tile_map/tile_0_0: {i: 0, j: 0, type: straight}\n  map_0/tile_map/tile_0_1: {i: 0, j: 1, type: straight}\n"),
            ("vehicles", "vehicles:\n  map_0/vehicle_0: {configuration: DB21M, id: '0', color: blue}\n  map_0/vehicle_1: {configuration: DB21M, id: '1', color: red}\n"),
            ("renderer_assignments", "renderer_assignments:\n  renderer_0:\n    entities: [map_0/vehicle_0]\n"),
            ("renderer_mode", "renderer_mode:\n  renderer_0: {interactive: true}\n"),
            ("engine_configuration", "engine_configuration:\n  engine: {mode: REALTIME}\n"));
    }

    // A key goes down for a frame and comes up: GetKeyUp holds in the second frame.
    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Host.Frame();
        Input.SetKey(key, false);
        Host.Frame();
    }

    /// <summary>
    /// The default tolerance is 1 mm; callers pass a larger one where the camera only has to be
    /// close.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True(Vector3.Distance(expected, actual) < tolerance, $"expected {expected}, got {actual}");

    /// <summary>
    /// Drops the height so that movement is compared on the ground plane only.
    /// </summary>
    private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

    // Enters the mayor view from READY with Return.
    private static void Enter()
    {
        Host.Frame();
        Press(KeyCode.Return);
        // Return locks the cursor at once; the switch to the MAYOR view is given up to 5 s.
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(Host.RunUntil(() => App.Settings.currentView == App.View.MAYOR, 5));
        Host.RunFor(0.6f);
    }

    private static GameObject Vehicle(string key) => App.Settings.origin.Find(key + "/self").gameObject;

    private static Collider Body(GameObject vehicle) => vehicle.transform.Find("Body").GetComponent<Collider>();

    /// <summary>
    /// Each data-out frame carries a CBOR-encoded drive command.
    /// </summary>
    private static DriveKeyboardActionMessage Drive(SessionFrame frame) => Cbor.Deserialize<DriveKeyboardActionMessage>(frame.Payload);

    [Fact]
    public void MountsAVehicleAndDrivesItOnDataOutOnlyWhenAssigned()
    {
        // The engine is started and connected, so engine.DataOut collects whatever the renderer
        // publishes.
        var engine = StartEngine(System.IO.Path.Combine(SampleMaps, "sample"));
        ConnectData(engine);
        var mayor = BuildMain();
        var camera = Camera.main;
        LoadMap(TownMap(), "town");
        Assert.True(App.Settings.interactive);
        Enter();

        var vehicle = Vehicle("map_0/vehicle_0");
        // The mayor's trigger handler is called directly with the vehicle's Body collider, in
        // place of a physics contact.
        mayor.SendMessage("OnTriggerEnter", Body(vehicle));
        Press(KeyCode.E);
        // Mounting sets the ride, puts the mayor under the vehicle and puts the camera under the
        // mayor.
        Assert.Equal(App.View.DRIVER, App.Settings.currentView);
        Assert.Same(vehicle.GetComponent<RobotVehicleAbs>(), App.Mayor.ride);
        Assert.Same(vehicle.transform, mayor.transform.parent);
        Assert.Same(mayor.transform, camera.transform.parent);

        Input.SetKey(KeyCode.W, true);
        // W is held until at least three commands have gone out; after the release a zero command
        // must follow.
        Assert.True(Host.RunUntil(() => engine.DataOut.Count >= 3, 3));
        Input.SetKey(KeyCode.W, false);
        Assert.True(Host.RunUntil(() => engine.DataOut.Any(m => Drive(m.Frame).IsZero()), 3));
        Host.RunFor(0.5f);
        var sent = engine.DataOut.ToList();
        // Every command goes to the keyboard input topic of vehicle_0. All of them but the last
        // drive forward only.
        Assert.All(sent, m => Assert.Equal("input:/map_0/vehicle_0/keyboard", m.Topic));
        var drives = sent.Select(m => Drive(m.Frame)).ToList();
        Assert.True(drives.Take(drives.Count - 1).All(d => d.Forward && !d.Backward && !d.Left && !d.Right && !d.Reset));
        Assert.True(drives.Last().IsZero());

        // R released on a frame that publishes nothing goes out with the next command, once.
        System.Threading.Thread.Sleep(50);
        Host.Frame();
        Press(KeyCode.R);
        Assert.True(Host.RunUntil(() => engine.DataOut.Any(m => Drive(m.Frame).Reset), 3));
        Host.RunFor(0.3f);
        sent = engine.DataOut.ToList();
        // The reset flag goes out in exactly one command.
        Assert.Single(sent, m => Drive(m.Frame).Reset);

        Press(KeyCode.E);
        Assert.Equal(App.View.MAYOR, App.Settings.currentView);
        Assert.Null(App.Mayor.ride);
        Assert.Same(App.Settings.origin, mayor.transform.parent);
        // Dismounting leaves the mayor 0.3 m from the vehicle on the ground plane, checked to 3
        // decimals.
        Assert.Equal(0.3f, Vector3.Distance(Flat(vehicle.transform.position), Flat(mayor.transform.position)), 3);

        // The other robot is not this renderer's: riding it sends nothing.
        mayor.SendMessage("OnTriggerExit", Body(vehicle));
        var other = Vehicle("map_0/vehicle_1");
        mayor.SendMessage("OnTriggerEnter", Body(other));
        Press(KeyCode.E);
        Assert.Same(other.GetComponent<RobotVehicleAbs>(), App.Mayor.ride);
        Input.SetKey(KeyCode.W, true);
        Host.RunFor(0.5f);
        Input.SetKey(KeyCode.W, false);
        Host.RunFor(0.3f);
        // vehicle_1 is not among renderer_0's assigned entities, so no command is added.
        Assert.Equal(sent.Count, engine.DataOut.Count);
    }

    [Fact]
    public void WalksSwitchesPointOfViewAndFliesToTheBirdViewAndBack()
    {
        var mayor = BuildMain();
        var camera = Camera.main;
        LoadMap(TownMap(), "town");
        Enter();
        // 80° is the third-person field of view that the defaults give.
        Assert.Equal(80f, camera.fieldOfView);

        Vector3 start = mayor.transform.position, cameraStart = camera.transform.position;
        // The mayor should walk along the camera's forward direction, flattened.
        Vector3 ahead = Flat(camera.transform.forward).normalized;
        Input.SetKey(KeyCode.W, true);
        Host.RunFor(0.5f);
        Input.SetKey(KeyCode.W, false);
        Host.Frame();
        Vector3 walked = Flat(mayor.transform.position - start);
        // Walking must advance more than 5 cm along ahead and keep almost no sideways part. The
        // camera must move by the same flat offset.
        Assert.True(Vector3.Dot(walked, ahead) > 0.05f, $"walked {walked} along {ahead}");
        Assert.True(Vector3.Cross(walked, ahead).magnitude < 1e-3f, $"walked {walked} along {ahead}");
        Near(walked, Flat(camera.transform.position - cameraStart));

        // Standing on the map, the mayor jumps from the ground and comes back down, but gets no new lift in mid-air.
        // The release frame lasts 1/30 s, so that its rise leaves the 1 cm ground check.
        Assert.Equal((0f, 0f), (mayor.velocity.y, mayor.transform.position.y));
        Input.SetKey(KeyCode.Space, true);
        Host.Frame();
        Input.SetKey(KeyCode.Space, false);
        // A sleep of about 33 ms makes the next frame long enough for the rise to leave the 1 cm
        // ground check.
        System.Threading.Thread.Sleep(1000 / 30);
        Host.Frame();
        // The jump sets an upward velocity of 0.5.
        Assert.Equal(0.5f, mayor.velocity.y);
        Assert.True(Host.RunUntil(() => mayor.transform.position.y > 0.05f, 2));
        float rising = mayor.velocity.y;
        Press(KeyCode.Space);
        // A second Space in mid-air must not raise the velocity above what it already was.
        Assert.InRange(mayor.velocity.y, 0f, rising);
        // On landing the vertical velocity returns to 0, and the height ends between −5 cm and 1
        // cm.
        Assert.True(Host.RunUntil(() => mayor.velocity.y == 0f, 3));
        Assert.InRange(mayor.transform.position.y, -0.05f, 0.01f);

        Press(KeyCode.C);
        Assert.Equal(App.PointOfView.FIRST_PERSON, App.Mayor.pointOfView);
        // First person narrows the view to 60° and brings the camera to the first-person view,
        // within 5 cm.
        Assert.Equal(60f, camera.fieldOfView);
        Near(mayor.firstPersonView.transform.position, camera.transform.position, 0.05f);
        Press(KeyCode.C);
        Assert.Equal(App.PointOfView.THIRD_PERSON, App.Mayor.pointOfView);
        Assert.Equal(80f, camera.fieldOfView);

        Press(KeyCode.V);
        // V flies the main camera to the bird view, with a 60° field of view.
        Assert.True(Host.RunUntil(() => App.Settings.currentView == App.View.AVIATOR, 5));
        Near(mayor.birdView.transform.position, camera.transform.position);
        Assert.Equal(60f, camera.fieldOfView);
        Bounds world = App.Settings.worldBounds;
        Assert.True(world.extents.z > 0.5f);
        float height = camera.transform.position.y - world.center.y;
        // Half the vertical field of view is 30°, so the camera must be high enough to see the
        // map's depth. With extents.z = 0.585 that means a height of at least 0.585 / tan 30° ≈
        // 1.01.
        Assert.True(height * Math.Tan(30f * Mathf.Deg2Rad) >= world.extents.z);
        // The horizontal half-angle comes from the 60° vertical field of view and the camera's
        // aspect, and must cover extents.x.
        Assert.True(height * Math.Tan(Camera.VerticalToHorizontalFieldOfView(60f, camera.aspect) / 2f * Mathf.Deg2Rad) >= world.extents.x);
        Near(Flat(world.center), Flat(camera.transform.position));

        Press(KeyCode.V);
        // The third-person view's position is read right after V, and the camera must return to
        // it.
        Vector3 back = mayor.thirdPersonView.transform.position;
        Assert.True(Host.RunUntil(() => App.Settings.currentView == App.View.MAYOR, 5));
        Near(back, camera.transform.position);
        Host.RunFor(0.6f);
        Assert.Equal(80f, camera.fieldOfView);
    }

    [Fact]
    public void TutorialShowsQueuedKeystrokeMessagesOneAfterTheOther()
    {
        // Turning the tutorial on makes ShowKeystrokeMessage show its messages.
        App.Settings.tutorial = true;
        var keystroke = new GameObject("Keystroke");
        keystroke.AddComponent<KeystrokeIconBehavior>().textUI = Child(keystroke, "Text").AddComponent<Text>();
        // Each key in a message is shown by an instance of this keystroke prefab.
        Host.SetResource("UI/Keystroke", keystroke);
        var panelObject = new GameObject("Message Panel");
        var (group, panel) = (panelObject.AddComponent<CanvasGroup>(), panelObject.AddComponent<MessagePanelBehavior>());
        // The panel starts fully transparent, so the test can wait for the fade-in.
        group.alpha = 0f;
        panel.container = Child(panelObject, "Container");
        panel.preText = Child(panel.container, "Pre").AddComponent<Text>();
        panel.keystrokesPanel = Child(panel.container, "Keystrokes").transform;
        panel.postText = Child(panel.container, "Post").AddComponent<Text>();
        // After one frame the panel is registered as UIClass.messagePanel, with its container
        // hidden.
        Host.Frame();
        Assert.Same(panelObject, UIClass.messagePanel);
        Assert.False(panel.container.activeSelf);

        // Reads the label of each keystroke icon, in child order.
        string[] Icons() => panel.keystrokesPanel.Cast<Transform>().Select(k => k.GetComponent<KeystrokeIconBehavior>().textUI.text).ToArray();
        UIClass.ShowKeystrokeMessage("Press ", KeyCode.E, " to mount");
        // Two messages are queued: the first must show alone until it has faded in fully.
        UIClass.ShowKeystrokeMessage("Press ", new[] { KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D }, " to walk");
        Assert.True(Host.RunUntil(() => group.alpha >= 1f, 3));
        Assert.True(panel.container.activeSelf);
        Assert.Equal(("Press ", " to mount"), (panel.preText.text, panel.postText.text));
        Assert.Equal(new[] { "E" }, Icons());

        // The second message replaces the first, with its four icons, within 6 s.
        Assert.True(Host.RunUntil(() => panel.postText.text == " to walk" && group.alpha >= 1f, 6));
        Assert.True(panel.container.activeSelf);
        Assert.Equal(new[] { "W", "A", "S", "D" }, Icons());

        // Once the queue is empty, the container is hidden, the icons are removed and both texts
        // are cleared.
        Assert.True(Host.RunUntil(() => !panel.container.activeSelf && panel.keystrokesPanel.childCount == 0, 6));
        Assert.True(group.alpha <= 0f);
        Assert.Equal(("", ""), (panel.preText.text, panel.postText.text));
    }

    [Fact]
    public void DaylightSetsTheBloomThresholdFromTheSunWithinItsRange()
    {
        var bloom = new Bloom();
        var nature = new GameObject("Nature").AddComponent<Nature>();
        nature.sun = new GameObject("Sun");
        nature.postProcessingVolume = new GameObject("Post Processing").AddComponent<Volume>();
        nature.postProcessingVolume.profile = new VolumeProfile { components = { bloom } };

        // Pairs of sun pitch and the expected bloom threshold. Each frame lets Nature read the
        // sun, and the threshold is compared to 3 decimals.
        foreach (var (angle, threshold) in new[] { (-45f, 4.2f), (-80f, 3.733f), (50f, 4.8f) })
        {
            nature.sun.transform.rotation = Quaternion.Euler(angle, 30f, 0f);
            Host.Frame();
            Assert.Equal(threshold, bloom.threshold.value, 3);
        }
    }
}
