/*
 * Drives the settings, robots, renderer, info bar, ping and frame-rate panels in a test host and
 * checks what they show, store and apply. Helpers build the UI by hand: Wire fills a component's
 * public Text fields, Slider attaches a typed ValueSliderUI to a child Slider with a range, and
 * BuildPanels links the three toggle buttons to each other's panels and to a UIController on the
 * mayor object. Each test sets App.Settings statics first, then builds, then advances frames with
 * Host.Frame or Host.RunUntil between actions and assertions. Sliders and Set share one fixed
 * slider order, and the value arrays in the tests follow it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using S = App.Settings;

/// <summary>
/// WriteMap, LoadMap, StartEngine and SampleMaps are called unqualified and come from the
/// RendererTest base. Each test builds its own objects.
/// </summary>
public class PanelsTests : RendererTest
{
    // Gives each unset public Text field of a component a Text on a child, as the scene wires them.
    private static T Wire<T>(GameObject go) where T : Component
    {
        // Reuses a T already on the object and adds one only when none is found.
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        // Only instance public fields whose declared type is exactly Text are filled, and a field
        // that already holds a Text is left as it is. Each new child is named after its field, so
        // fpsText gets a child called 'fpsText'.
        foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(Text)))
            if (f.GetValue(c) == null) f.SetValue(c, Child(go, f.Name).AddComponent<Text>());
        return c;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        // The RectTransform makes the child a UI element. Passing false to SetParent keeps its
        // local defaults instead of converting them from a world position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Creates a child named after T that holds a Slider with the given range. The T component gets
    /// that slider and a 'Value' Text child. The Slider is returned so the tests can set and read
    /// its value directly.
    /// </summary>
    private static Slider Slider<T>(GameObject panel, float min, float max) where T : ValueSliderUI
    {
        var go = Child(panel, typeof(T).Name);
        var slider = go.AddComponent<Slider>();
        (slider.minValue, slider.maxValue) = (min, max);
        var ui = go.AddComponent<T>();
        (ui.slider, ui.value) = (slider, Child(go, "Value").AddComponent<Text>());
        return slider;
    }

    /// <summary>
    /// Panels start inactive by default, like closed panels. The info bar test passes true for its
    /// resource templates.
    /// </summary>
    private static GameObject Panel(string name, bool active = false)
    {
        var panel = new GameObject(name, typeof(RectTransform));
        panel.SetActive(active);
        return panel;
    }

    // The settings, robots and renderer toggles of scene 'main', their panels closed.
    private static (SettingsPanelUI, RobotsPanelUI, RendererPanelUI) BuildPanels()
    {
        var (settings, robots, renderer) = (Panel("SettingsPanel"), Panel("RobotsPanel"), Panel("RendererPanel"));
        var s = Wire<SettingsPanelUI>(new GameObject("SettingsButton"));
        (s.settingsPanel, s.robotsPanel, s.rendererPanel, s.mayor, s.birdView) = (settings, robots, renderer, new GameObject("Mayor"), new GameObject("BirdView"));
        // The Camera sits on the same object as BirdViewBehavior. The settings test later reads
        // birdViewFieldOfView from that behavior.
        s.birdView.AddComponent<BirdViewBehavior>().birdViewCamera = s.birdView.AddComponent<Camera>();
        var field = Child(settings, "TargetFrameRate");
        s.targetFrameRateInputField = field.AddComponent<TMP_InputField>();
        field.AddComponent<TargetFrameRateInputFieldUI>().inputField = s.targetFrameRateInputField;
        // This slider's range is the indices of QualitySettings.names, so its value is a level
        // index, not a name. The tests expect 'Medium' to land at 2 and 'Low' at 1.
        s.qualitySlider = Slider<QualitySliderUI>(settings, 0, QualitySettings.names.Length - 1);
        s.cameraJPEGQualitySlider = Slider<CameraJPEGQualitySliderUI>(settings, 1, 100);
        s.mouseSensitivitySlider = Slider<MouseSensitivitySliderUI>(settings, 1, 10);
        s.firstPersonViewFieldOfViewSlider = Slider<FirstPersonViewFieldOfViewSliderUI>(settings, 30, 120);
        s.thirdPersonViewFieldOfViewSlider = Slider<ThirdPersonViewFieldOfViewSliderUI>(settings, 30, 120);
        s.birdViewFieldOfViewSlider = Slider<BirdViewFieldOfViewSliderUI>(settings, 30, 120);
        // The UIController receives the same three panels, with the settings button's object as
        // its settingsButton.
        var uic = s.mayor.AddComponent<UIController>();
        (uic.settingsButton, uic.settingsPanel, uic.robotsPanel, uic.rendererPanel) = (s.gameObject, settings, robots, renderer);
        var r = new GameObject("RobotsButton").AddComponent<RobotsPanelUI>();
        (r.robotsPanel, r.settingsPanel, r.rendererPanel, r.rectTransform) = (robots, settings, renderer, (RectTransform)robots.transform);
        var rp = Wire<RendererPanelUI>(new GameObject("RendererButton"));
        (rp.rendererPanel, rp.settingsPanel, rp.robotsPanel) = (renderer, settings, robots);
        // The MainCamera tag is what lets Camera.main find this camera when the settings test
        // checks its fieldOfView.
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        return (s, r, rp);
    }

    /// <summary>
    /// This order gives each position in Set and in the assertions its meaning: quality, JPEG
    /// quality, mouse sensitivity, then first-person, third-person and bird-view field of view.
    /// </summary>
    private static Slider[] Sliders(SettingsPanelUI s) => new[] { s.qualitySlider, s.cameraJPEGQualitySlider, s.mouseSensitivitySlider,
        s.firstPersonViewFieldOfViewSlider, s.thirdPersonViewFieldOfViewSlider, s.birdViewFieldOfViewSlider };

    /// <summary>
    /// Sets the rate text and the first values.Length sliders in Sliders order. Later sliders keep
    /// their values, so Set(s, "5") changes only the rate.
    /// </summary>
    private static void Set(SettingsPanelUI s, string rate, params float[] values)
    {
        s.targetFrameRateInputField.text = rate;
        for (int i = 0; i < values.Length; i++) Sliders(s)[i].value = values[i];
    }

    [Fact]
    public void SettingsAreSavedAppliedCancelledAndResetToFactory()
    {
        // What the launcher read from the preferences of an earlier save.
        (S.targetFrameRate, S.quality, S.cameraJPEGQuality, S.mouseSensitivity) = (45, "Medium", 60, 5);
        (S.firstPersonViewFieldOfView, S.thirdPersonViewFieldOfView, S.birdViewFieldOfView) = (65, 85, 55);
        var (s, _, _) = BuildPanels();
        // Mouse sensitivity and the first- and third-person fields of view are read back from this
        // PlayerMovement after saving.
        var player = s.mayor.AddComponent<PlayerMovement>();
        Host.Frame();
        s.TogglePanel();
        Host.Frame();
        // Opening the panel copies the App.Settings values into the controls. Quality 'Medium'
        // shows as slider index 2, and the other values show as they were set.
        Assert.True(s.settingsPanel.activeSelf);
        Assert.Equal("45", s.targetFrameRateInputField.text);
        Assert.Equal(new float[] { 2, 60, 5, 65, 85, 55 }, Sliders(s).Select(x => x.value));

        (S.currentView, App.Mayor.pointOfView) = (App.View.MAYOR, App.PointOfView.FIRST_PERSON);
        // With the mayor in first-person view, saving moves the main camera to the first-person
        // field of view, 70, which is checked below.
        Set(s, "30", 1, 50, 7, 70, 90, 50);
        s.SaveState();
        PlayerPrefs.Reload();
        // Quality is left out of this list because it is stored by name, as the next assertion
        // checks.
        var keys = new[] { "targetFrameRate", "cameraJPEGQuality", "mouseSensitivity", "firstPersonViewFieldOfView", "thirdPersonViewFieldOfView", "birdViewFieldOfView" };
        Assert.Equal(new[] { 30, 50, 7, 70, 90, 50 }, keys.Select(k => PlayerPrefs.GetInt(k, -1))); // as the launcher reads them
        Assert.Equal("Low", PlayerPrefs.GetString("quality"));
        // Saving also applies the values at once: the frame rate, quality level index 1 and the
        // JPEG quality in App.Settings.
        Assert.Equal((30, 1, 50), (Application.targetFrameRate, QualitySettings.GetQualityLevel(), S.cameraJPEGQuality));
        Assert.Equal((7, 70, 90, 50), (player.mouseSensitivity, player.firstPersonViewFieldOfView, player.thirdPersonViewFieldOfView, s.birdView.GetComponent<BirdViewBehavior>().birdViewFieldOfView));
        Assert.Equal(70f, Camera.main.fieldOfView);

        // Cancel puts back what was captured; nothing is saved.
        Set(s, "45", 4, 90, 2, 100, 40, 110);
        // Reset returns to the last saved values (30, Low, 50, 7, 70, 90, 50), not to the
        // 45/Medium values from before the first save.
        s.Reset();
        Assert.Equal("30", s.targetFrameRateInputField.text);
        Assert.Equal(new float[] { 1, 50, 7, 70, 90, 50 }, Sliders(s).Select(x => x.value));

        // A rate under 10 is saved as 10; one that is not a number falls back to the previous one.
        S.currentView = App.View.AVIATOR;
        // In AVIATOR view the main camera ends at 50, the saved bird-view field of view, and not
        // at the first-person 70.
        Set(s, "5");
        s.SaveState();
        PlayerPrefs.Reload();
        // The clamp of 5 to 10 shows in three places: the rewritten input text, the stored
        // preference and the applied Application.targetFrameRate.
        Assert.Equal(("10", 10, 10, 50f), (s.targetFrameRateInputField.text, PlayerPrefs.GetInt("targetFrameRate"), Application.targetFrameRate, Camera.main.fieldOfView));
        // 'fast' does not parse, so both the text and the applied rate stay at the previous 10.
        Set(s, "fast");
        s.SaveState();
        Assert.Equal(("10", 10), (s.targetFrameRateInputField.text, Application.targetFrameRate));

        // Quality is compared by the name at the slider's index. Skip(1) drops the quality slider
        // from the array comparison against the S.Default constants.
        s.ResetToFactorySettings();
        Assert.Equal((S.DefaultTargetFrameRate.ToString(), S.DefaultQuality), (s.targetFrameRateInputField.text, QualitySettings.names[(int)s.qualitySlider.value]));
        Assert.Equal(new float[] { S.DefaultCameraJPEGQuality, S.DefaultMouseSensitivity, S.DefaultFirstPersonViewFieldOfView, S.DefaultThirdPersonViewFieldOfView, S.DefaultBirdViewFieldOfView },
            Sliders(s).Skip(1).Select(x => x.value));
    }

    [Fact]
    public void InfoBarListsAssignedRobotsWithTheirSensorsAndTheRendererPanelShowsTheSystem()
    {
        // The IMU's name 'imu' matches the name in the map's imus entries.
        var robot = new GameObject("DB21");
        robot.AddComponent<RobotDB21>().imus = new[] { new RobotAbs.IMU { name = "imu", target = Child(robot, "imu") } };
        // Each object is registered as a resource under the path the code under test loads by
        // name.
        Host.SetResource("Robots/DB21", robot);
        // The RobotPanel template is active and already wired, so every copy made from it carries
        // the Text fields that the assertions read.
        Host.SetResource("UI/RobotPanel", Wire<RobotsPanelUI>(Panel("RobotPanel", true)).gameObject);
        Host.SetResource("UI/RobotPanelSeparator", Panel("RobotPanelSeparator", true));
        Host.SetResource("UI/SensorPanel", Wire<SensorPanelUI>(Panel("SensorPanel", true)).gameObject);

        var infoBar = Wire<InfoBar>(new GameObject("InfoBar", typeof(RectTransform)));
        infoBar.robotsPanelContent = Child(infoBar.gameObject, "Content");
        var fps = Wire<FrameRatePanelUI>(new GameObject("FrameRatePanel"));
        var renderer = Wire<RendererPanelUI>(new GameObject("RendererPanel"));
        // Builds one vehicles entry with configuration DB21M. Note that vehicle_10 sits between
        // vehicle_1 and vehicle_2 in the layer.
        string vehicle(string n) => $"  map_0/{n}: {{configuration: DB21M}}\n";
        // This renderer is renderer_0, as checked below. Only vehicle_1 and vehicle_10 are
        // assigned to it, so two robot panels are expected, not three.
        string maps = WriteMap("panels",
            ("frames", "frames:\n  map_0: {pose: {x: 0, y: 0, z: 0, roll: 0, pitch: 0, yaw: 0}}\n"),
            ("tile_maps", "tile_maps:\n  map_0/tile_map: {tile_size: {x: 0.585, y: 0.585}}\n"),
            ("tiles", "tiles:\n  map_0/tile_map/tile_0_0: {i: 0, j: 0, type: straight}\n"),
            ("vehicles", "vehicles:\n" + vehicle("vehicle_1") + vehicle("vehicle_10") + vehicle("vehicle_2")),
            ("imus", "imus:\n  map_0/vehicle_1/imu: {name: imu, frequency: 20}\n  map_0/vehicle_10/imu: {name: imu, frequency: 30}\n"),
            ("renderer_assignments", "renderer_assignments:\n  renderer_0: {entities: [map_0/vehicle_1, map_0/vehicle_10]}\n"));
        LoadMap(maps, "panels");

        // The sensor's values are written directly so the formatting can be checked: 18.44 Hz
        // shows as 18.4, and a bandwidth of 2500 shows as 2.5 kB/s.
        var sensor = S.map._sensors["map_0/vehicle_1/imu"];
        (sensor.currentFrequency, sensor.bandwidth, sensor.messageCount) = (18.44f, 2500f, 7);
        RobotsPanelUI[] panels = null;
        // Waits, with a limit of 3, until there are two robot panels and each has at least one
        // sensor panel whose count text is no longer empty.
        Assert.True(Host.RunUntil(() => (panels = infoBar.robotsPanelContent.GetComponentsInChildren<RobotsPanelUI>()).Length == 2
            && panels.All(p => p.GetComponentsInChildren<SensorPanelUI>().Any(x => x.countText.text != "")), 3));
        Assert.Equal(("Host: 127.0.0.1", "Map: panels", "Robots: 2"), (infoBar.connectorText.text, infoBar.mapText.text, infoBar.robotsPanelText.text));
        Assert.StartsWith("Time: 00:00:", infoBar.timeText.text);
        // Content has three children but only two robot panels, so one child is not a
        // RobotsPanelUI.
        Assert.Equal(3, infoBar.robotsPanelContent.transform.childCount);

        // The panel is picked by robot name, not by position, so the order in which panels were
        // added does not matter.
        var first = panels.Single(p => p.robotName.text == "map_0/vehicle_1");
        Assert.Equal(("Vehicle", "DB21M"), (first.robotType.text, first.robotConfiguration.text));
        var sensorPanel = Assert.Single(first.GetComponentsInChildren<SensorPanelUI>());
        Assert.Equal(("IMU", "imu"), (sensorPanel.typeText.text, sensorPanel.nameText.text));
        Assert.Equal(("18.4 Hz / 20 Hz", "2.5 kB/s", "7"), (sensorPanel.frequencyText.text, sensorPanel.bandwidthText.text, sensorPanel.countText.text));
        // vehicle_10's IMU never had a current frequency set, so it shows 0 Hz against its
        // configured 30 Hz.
        Assert.Equal("0 Hz / 30 Hz", Assert.Single(panels.Single(p => p != first).GetComponentsInChildren<SensorPanelUI>()).frequencyText.text);

        Assert.Equal(("renderer_0", Application.version, SystemInfo.operatingSystem), (renderer.rendererIDText.text, renderer.rendererVersionText.text, renderer.operatingSystemText.text));
        // Requires at least two digits, so the host's frame rate must be 10 Hz or more.
        Assert.Matches(@"^Frame Rate: \d{2,} Hz$", fps.fpsText.text);
    }

    [Fact]
    public void PingPanelShowsTheRoundTripToTheEngine()
    {
        // The engine is started on the sample map, and the control-out connector is started before
        // the panel is created and the map is loaded.
        StartEngine(Path.Combine(SampleMaps, "sample"));
        ControlOutConnector.Start();
        var ping = Wire<PingPanelUI>(new GameObject("PingPanel"));
        LoadMap(SampleMaps, "sample");
        Assert.True(Host.RunUntil(() => ping.pingText.text != "", 5));
        // Accepts whole or fractional milliseconds, for example 'Ping: 3 ms' or 'Ping: 2.75 ms'.
        Assert.Matches(@"^Ping: \d+(\.\d+)? ms$", ping.pingText.text);
    }

    [Fact]
    public void OpeningOnePanelClosesTheOthersAndEscapeOrLockingTheCursorClosesThem()
    {
        var (s, r, rp) = BuildPanels();
        var (settings, robots, renderer) = (s.settingsPanel, r.robotsPanel, rp.rendererPanel);
        LoadMap(SampleMaps, "sample");

        r.TogglePanel();
        Host.Frame();
        Assert.True(robots.activeSelf);
        // Opening settings closes robots at once, with no frame in between.
        s.TogglePanel();
        Assert.Equal((true, false, false), (settings.activeSelf, robots.activeSelf, renderer.activeSelf));
        // Opening renderer closes settings, so the next settings toggle reopens it and closes
        // renderer again.
        rp.TogglePanel();
        s.TogglePanel();
        Assert.Equal((true, false, false), (settings.activeSelf, robots.activeSelf, renderer.activeSelf));

        // Escape closes the open panel and puts back the captured settings.
        Host.Frame();
        s.targetFrameRateInputField.text = "15";
        // Escape is held for one frame and released on the next, and one more frame runs before
        // the assertions.
        Input.SetKey(KeyCode.Escape, true);
        Host.Frame();
        Input.SetKey(KeyCode.Escape, false);
        Host.Frame();
        Assert.False(settings.activeSelf);
        // The edited rate '15' is dropped, as it is with Reset.
        Assert.NotEqual("15", s.targetFrameRateInputField.text);

        // Locking the cursor closes whichever panel is open.
        foreach (var (toggle, panel) in new (Action, GameObject)[] { (s.TogglePanel, settings), (r.TogglePanel, robots), (rp.TogglePanel, renderer) })
        {
            // The cursor is unlocked before each toggle so the panel stays open. Locking the
            // cursor then closes that panel within one frame.
            Cursor.lockState = CursorLockMode.None;
            toggle();
            Host.Frame();
            Assert.True(panel.activeSelf);
            Cursor.lockState = CursorLockMode.Locked;
            Host.Frame();
            Assert.False(panel.activeSelf);
        }
    }
}
