/*
 * Tests the assembly viewer end to end against a scene built in code the way its scene file lays
 * it out. The scene holds a small robot model, the loaders, the director and its UI. Each scene
 * test writes a map folder of YAML layers, builds the scene, waits for loading to finish, then
 * presses the step buttons and checks parts, camera, notes, media and the inspector. Separate
 * tests cover reading settings from the page URL, the skip-and-log rules for bad map data,
 * culture-independent float parsing, and the toggle button with scroll zoom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class AssemblyTests : RendererTest
{
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR4nGP4z8DwH4YZkDkAm34L9XKwuTwAAAAASUVORK5CYII="; // 3x2, red

    /// <summary>
    /// Three components: chassis carries inspector properties, plate asks for a centred pivot, and
    /// wheel is plain. Both of the last two sit under top.
    /// </summary>
    private const string Components = "  chassis: {parts: [chassis], properties: {material: aluminium, weight: 120g}}\n"
        + "  plate: {parts: [top/plate], center_pivot: true}\n  wheel: {parts: [top/wheel]}\n";

    private const string Steps = "  step_1: {title: Mount the chassis and plate}\n  step_2: {title: Fit the wheel}\n";

    /// <summary>
    /// Each body starts with two spaces, so it nests under the layer's name as the YAML root key.
    /// </summary>
    private static (string, string) Layer(string name, string body) => (name, name + ":\n" + body);

    /// <summary>
    /// A RectTransform lets the UI components added later lay themselves out. Passing false to
    /// SetParent keeps local values, and a null parent leaves the object at the scene root.
    /// </summary>
    private static GameObject Go(string name, GameObject parent = null)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent?.transform, false);
        return go;
    }

    private static T Add<T>(string name, GameObject parent = null) where T : Component => Go(name, parent).AddComponent<T>();

    private static TextMeshProUGUI Text(string name, GameObject parent) => Add<TextMeshProUGUI>(name, parent);

    // A part of the robot model: a 2 cm box mesh around the given centre.
    private static void Part(GameObject parent, string name, Vector3 position, Vector3 center)
    {
        var part = Go(name, parent);
        part.transform.localPosition = position;
        // Bits 0, 1 and 2 of i pick each of the eight corners, and subtracting 0.01 centres them,
        // so every corner is center ± 0.01 per axis. For example, i = 5 gives bits (1, 0, 1) and
        // the corner center + (0.01, -0.01, 0.01).
        var box = Enumerable.Range(0, 8).Select(i => center + 0.02f * new Vector3(i & 1, (i >> 1) & 1, (i >> 2) & 1) - 0.01f * Vector3.one);
        part.AddComponent<MeshFilter>().mesh = new Mesh { vertices = box.ToArray() };
        part.AddComponent<MeshRenderer>();
    }

    /// <summary>
    /// Gives the collapse a panel, counter and text as its own children, plus the bounce effect on
    /// itself, so the director can fill and show it like the other two.
    /// </summary>
    private static ButtonSideCollapse Collapse(string name, GameObject ui)
    {
        var c = Add<ButtonSideCollapse>(name, ui);
        (c.sidePanel, c.counter, c.text, c.bounceScale) = (Go("panel", c.gameObject), Text("counter", c.gameObject), Text("text", c.gameObject), c.gameObject.AddComponent<BouncingScale>());
        return c;
    }

    // The assembly scene as its scene file holds it: the robot model under origin, the loaders, the UI and the director.
    private static AssemblyDirector BuildScene(string mapName)
    {
        // Registered as a resource so the inspector table can load this row by path and clone it
        // for each property.
        var row = Add<KeyValueTableRow>("KeyValueTableRow");
        (row.key, row.value) = (Text("key", row.gameObject), Add<TMP_InputField>("value", row.gameObject));
        Host.SetResource("UI/KeyValueTableRow", row.gameObject);

        var origin = new GameObject("origin");
        var robot = Go("robot", origin);
        // At rest the chassis is at world (0.1, 0, 0), top at (0, 0.05, 0), the wheel at (0.04,
        // 0.05, 0), and the plate's mesh is off its pivot by (0.02, 0.01, 0.03).
        Part(robot, "chassis", new Vector3(0.1f, 0, 0), Vector3.zero);
        var top = Go("top", robot);
        top.transform.localPosition = new Vector3(0, 0.05f, 0);
        Part(top, "plate", Vector3.zero, new Vector3(0.02f, 0.01f, 0.03f));
        Part(top, "wheel", new Vector3(0.04f, 0, 0), Vector3.zero);

        var data = Add<AssemblyData>("assembly");
        (data.mapName, data.robot, data.robotOutline, data.initialCameraFieldOfView) = (mapName, robot, new Texture2D(4, 4), 60);
        Add<AssemblyMainSceneLoader>("loader").assemblyData = data;
        Add<MapLoader>("MapLoader").origin = origin;
        Add<EventSystem>("EventSystem");

        var d = Add<AssemblyDirector>("director");
        (d.assemblyData, d.origin, d.animationSpeed, d.cameraFocalPoint) = (data, origin, 10f, Go("focal").transform);
        // Parenting the camera to the focal point lets the director move and orbit the camera by
        // moving that point.
        d.orbiterCamera = Add<Camera>("camera", d.cameraFocalPoint.gameObject);
        d.orbiterCamera.tag = "MainCamera";
        var ui = d.ui = Go("ui");
        (d.tutorialManager, d.stepsCounter, d.stepTitle, d.centralMessage) = (Add<UITutorialManager>("tutorial", ui), Text("counter", ui), Text("title", ui), Text("message", ui));
        (d.loaderSpinner, d.nextButtonLight, d.previousButtonLight, d.stepsSlider) = (Go("spinner", ui), Go("nextLight", ui), Go("previousLight", ui), Add<Slider>("slider", ui));
        (d.nextButton, d.previousButton) = (Add<Button>("next", ui), Add<Button>("previous", ui));
        // Wired here as the scene wires them, so the tests can press the buttons through onClick.
        d.nextButton.onClick.AddListener(d.NextStep);
        d.previousButton.onClick.AddListener(d.PreviousStep);
        (d.nextButtonPointer, d.previousButtonPointer) = (d.nextButton.gameObject.AddComponent<MouseHoverPointer>(), d.previousButton.gameObject.AddComponent<MouseHoverPointer>());
        (d.componentSelector, d.inspectorTable) = (Add<MultipartComponentSelection>("selector", ui), Add<InspectorTable>("inspector", ui));
        d.inspectorTable.gameObject.AddComponent<ContentSizeFitter>();
        (d.inspectorTable.body, d.inspectorTable.placeholder) = (Go("body", d.inspectorTable.gameObject), Go("placeholder", d.inspectorTable.gameObject));
        d.errorsPanel = Add<ErrorsPanel>("errors", ui);
        d.errorsPanel.text = Text("text", d.errorsPanel.gameObject);
        // Kept hidden so the tests can tell whether setup errors made the director show it.
        d.errorsPanel.gameObject.SetActive(false);
        d.robotOutlineImage = Add<Image>("outline", ui).gameObject;
        (d.infoCollapse, d.warningCollapse, d.dangerCollapse) = (Collapse("info", ui), Collapse("warning", ui), Collapse("danger", ui));
        var m = d.mediaSlideshow = Add<MediaSlideshow>("media", ui);
        (m.header, m.body, m.paginator, m.placeholder) = (Go("header", m.gameObject), Go("body", m.gameObject), Go("paginator", m.gameObject), Go("placeholder", m.gameObject));
        (m.canvas, m.templatePageBtn) = (Add<Image>("canvas", m.body).gameObject, Go("page", m.paginator));
        // The template page button stays inactive; it is only a source for clones.
        m.templatePageBtn.SetActive(false);
        return d;
    }

    // A map folder with the layers every map holds, the given ones and a PNG among its assets; returns the maps folder.
    private static string WriteAssemblyMap(string mapName, params (string, string)[] layers)
    {
        // The four extra layers are the ones every map holds, and REALTIME is the engine mode they
        // give.
        string maps = WriteMap(mapName, layers.Concat(new[] { Layer("frames", "  {}\n"), Layer("tile_maps", "  {}\n"), Layer("tiles", "  {}\n"), Layer("engine_configuration", "  engine: {mode: REALTIME}\n") }).ToArray());
        // Puts the PNG at <maps>/<mapName>/assets/step_1.png, the name the assembly_media layer
        // points to.
        File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(maps, mapName, "assets")).FullName, "step_1.png"), Convert.FromBase64String(Png));
        return maps;
    }

    private static Transform Find(AssemblyDirector d, string path) => d.assemblyData.robot.transform.Find(path);

    private static bool Shown(params Component[] cs) => cs.All(c => c.gameObject.activeInHierarchy);

    private static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"{expected} != {actual}");

    /// <summary>
    /// The director hides the spinner once loading ends. On timeout the assertion message carries
    /// every log line.
    /// </summary>
    private static void Ready(AssemblyDirector d) => Assert.True(Host.RunUntil(() => !d.loaderSpinner.activeSelf, 5), string.Join("\n", Logs()));

    [Fact]
    public void StepsThroughAnAssembly()
    {
        // Step 1 animates chassis and plate in two groups and has a camera pose. Step 2 animates
        // only the wheel, relative to its parent, with a start pose and no end pose.
        string maps = WriteAssemblyMap("assembly_test", Layer("assembly_components", Components), Layer("assembly_steps", Steps),
            Layer("assembly_media", "  step_1: {images: [step_1.png]}\n"),
            Layer("assembly_instructions", "  step_1: {infos: [{text: Use M3 screws}], dangers: [{text: Sharp edges}]}\n"),
            Layer("assembly_animations", "  step_1:\n    animations:\n"
                + "      - {components: [chassis], group: 0, start: {position: {z: '+0.2'}}, end: {position: {x: '-0.05'}}}\n"
                + "      - {components: [plate], group: 1, start: {position: {z: '+0.1'}}, end: {position: {y: '+0.02'}, orientation: {z: '+90'}}}\n"
                + "  step_2:\n    animations:\n      - {components: [wheel], relative_to: parent, start: {position: {x: '+0.1'}}}\n"),
            Layer("assembly_camera_poses", "  step_1: {focus: top/plate, zoom: 40, orientation: {x: 0, y: 30, z: 90}}\n"));
        // A desktop start: the map named by the scene's AssemblyData, under <dataPath>/Resources/Maps.
        Directory.Move(Path.Combine(maps, "assembly_test"), Path.Combine(Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources", "Maps")).FullName, "assembly_test"));
        var d = BuildScene("assembly_test");
        Ready(d);
        // Keys come in the order the components layer lists them.
        Assert.Equal(new[] { "chassis", "plate", "wheel" }, KB.knownComponents.Keys);
        var (chassis, plate, wheel) = (Find(d, "chassis"), Find(d, "top/plate"), Find(d, "top/wheel"));
        // Loading gives each part a MeshCollider and the Selectable tag, which the pointer
        // selection needs.
        Assert.True(chassis.GetComponent<MeshCollider>() != null && chassis.CompareTag("Selectable"));
        Near(Vector3.zero, plate.GetComponent<MeshFilter>().mesh.bounds.center); // centred pivot
        Assert.True(d.tutorialManager.gameObject.activeSelf);
        d.tutorialManager.TurnOff(); // the user closes the tutorial
        Host.Frame();
        // Before the first step the counter reads 0 of the step count, and every part is hidden.
        Assert.Equal(("Step 0 / 2", "Press on the right arrow to start the assembly"), (d.stepsCounter.text, d.centralMessage.text));
        Assert.True(Shown(d.centralMessage) && !chassis.gameObject.activeSelf);

        // With auto-focus on, each step moves the camera to the step's pose or to its parts.
        d.SetAutoFocus(true);
        d.nextButton.onClick.Invoke();
        // The next button is disabled while a step animates. Waiting for it to go off, then on
        // again, brackets the whole animation.
        Assert.True(Host.RunUntil(() => !d.nextButton.interactable, 1));
        Assert.True(Host.RunUntil(() => d.nextButton.interactable, 15), string.Join("\n", Logs()));
        Assert.Equal(("Step 1 / 2", "Mount the chassis and plate"), (d.stepsCounter.text, d.stepTitle.text));
        Assert.True(Shown(chassis, plate) && !wheel.gameObject.activeSelf && !Shown(d.centralMessage));
        // The chassis ends at its rest x of 0.1 plus the '-0.05' end offset, giving 0.05.
        Near(new Vector3(0.05f, 0, 0), chassis.position);
        // The map's y is the engine's z. The plate's '+0.02' in y moves it from its centred rest
        // (0.02, 0.06, 0.03) to z 0.05, and its z turn of '+90' becomes a y angle of 90.
        Near(new Vector3(0.02f, 0.06f, 0.05f), plate.position);
        Near(new Vector3(0, 90, 0), plate.rotation.eulerAngles);
        // The focus on top/plate uses the plate's centred rest position, not its animated end. The
        // zoom of 40 sets the field of view.
        Near(new Vector3(0.02f, 0.06f, 0.03f), d.cameraFocalPoint.position);
        Assert.InRange(d.orbiterCamera.fieldOfView, 39.99f, 40.01f);
        // Step 1 has infos and dangers but no warnings, so only those two collapses show.
        Assert.True(Shown(d.infoCollapse, d.dangerCollapse) && !Shown(d.warningCollapse));
        Assert.Equal(("1", "• Use M3 screws\n", "• Sharp edges\n"), (d.infoCollapse.counter.text, d.infoCollapse.text.text, d.dangerCollapse.text.text));
        Assert.True(d.mediaSlideshow.body.activeSelf && !d.mediaSlideshow.placeholder.activeSelf);
        var image = d.mediaSlideshow.canvas.GetComponent<Image>().overrideSprite.texture;
        // The media image is loaded from the PNG written into the map's assets.
        Assert.Equal((3, 2, new Color32(255, 0, 0, 255)), (image.width, image.height, image.GetPixels32()[0]));

        d.componentSelector.SendMessage("OnSelectionChange", chassis); // the host's pointer selects the part
        var rows = d.inspectorTable.body.GetComponentsInChildren<KeyValueTableRow>().Select(r => (r.key.text, r.value.text));
        // Rows start with the component's ID and then its properties with capitalised keys, in the
        // layer's order.
        Assert.Equal(new[] { ("ID", "chassis"), ("Material", "aluminium"), ("Weight", "120g") }, rows);
        Assert.False(d.inspectorTable.placeholder.activeSelf);

        // Step 2 has no camera pose: the camera centres on its wheel, away from the world origin.
        d.nextButton.onClick.Invoke();
        Assert.True(Host.RunUntil(() => !d.nextButton.interactable, 1));
        Assert.True(Host.RunUntil(() => d.nextButton.interactable, 15), string.Join("\n", Logs()));
        // The wheel's rest position: top's 0.05 in y plus its own 0.04 in x.
        Near(new Vector3(0.04f, 0.05f, 0), d.cameraFocalPoint.position);
        // An offset of a position and a quaternion keeps the part's scale.
        Near(Vector3.one, new GameObjectAnimation(wheel.gameObject, new Offset(Vector3.zero, Quaternion.identity)).StartLocalScale());
        // Two presses from step 2 reach step 0, which hides the parts and the notes again.
        d.previousButton.onClick.Invoke();
        d.previousButton.onClick.Invoke();
        Host.Frame();
        Assert.Equal(("Step 0 / 2", 0f), (d.stepsCounter.text, d.stepsSlider.value));
        Assert.True(!chassis.gameObject.activeSelf && !plate.gameObject.activeSelf && Shown(d.centralMessage) && !Shown(d.infoCollapse));
        Assert.True(d.mediaSlideshow.placeholder.activeSelf);
        // A clean run logs only info lines.
        Assert.DoesNotContain(Logs(), l => !l.StartsWith("[INFO]"));
    }

    [Fact]
    public void ReadsAnimationValuesWithAPointOnACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, so reading '+0.25' through the current culture would
        // go wrong. The values must still come out as written.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal((0.25f, -1.5f), (AnimationVector3.ParseFloat("+0.25"), AnimationVector3.ParseFloat("-1.5")));
        }
        finally
        {
            // Restored in finally so a failure here cannot leave the comma culture for other
            // tests.
            CultureInfo.CurrentCulture = culture;
        }
    }

    // The assembly scene's loader, started by a browser build at the given page URL.
    private static ApplicationConfiguration Configure(string url)
    {
        (App.status, AssemblyApplicationData.config, Application.absoluteURL) = (App.AppStatus.LOADED, null, url);
        // The loader reads the page URL during its first frame, and by then it has filled
        // AssemblyApplicationData.config.
        Add<AssemblyMainSceneLoader>("loader");
        Host.Frame();
        return AssemblyApplicationData.config;
    }

    [Fact]
    public void ConfiguresFromThePageURL()
    {
        // Every setting is given directly in the query string.
        var c = Configure("http://h/?map_name=DD24&map_location=https://maps.example/m&start_step=1&stop_step=2&frame_rate=30&show_tutorial=false");
        Assert.Equal(("DD24", "https://maps.example/m", 1, 2, 30, false), (c.mapName, c.mapLocation, c.startStep, c.stopStep, c.frameRate, c.showTutorial));
        // A successful configuration also sets the map source, the map name and location, the
        // frame rate, and moves the status to INITIALIZED.
        Assert.Equal((App.MapSource.REMOTE_HTTP, "DD24", "https://maps.example/m", 30, App.AppStatus.INITIALIZED),
            (App.Settings.mapSource, App.Settings.mapName, App.Settings.mapsLocation, Application.targetFrameRate, App.status));

        string json = "{\"mapName\": \"DB21\", \"mapLocation\": \"resources://\", \"stopStep\": 1}";
        c = Configure("http://h/?config=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json)));
        Assert.Equal(("DB21", 0, 1, 60, true, App.MapSource.BAKED_RESOURCES), (c.mapName, c.startStep, c.stopStep, c.frameRate, c.showTutorial, App.Settings.mapSource));

        // Without map_name no configuration is made, the error is logged and the status stays
        // LOADED.
        Assert.Null(Configure("http://h/?map_location=resources://&frame_rate=30"));
        Assert.Contains("[ERROR]: The 'map_name' parameter is missing from the URL query string.", Logs());
        Assert.Equal(App.AppStatus.LOADED, App.status);

        // Each unreadable value falls back to its default (stop step -1, frame rate 60, tutorial
        // shown) and is logged on its own.
        c = Configure("http://h/?map_name=m&stop_step=last&frame_rate=fast&show_tutorial=maybe");
        Assert.Equal(("m", -1, 60, true), (c.mapName, c.stopStep, c.frameRate, c.showTutorial));
        // Splitting on quotes takes the parameter's name, the text between the first pair.
        Assert.Equal(new[] { "stop_step", "frame_rate", "show_tutorial" }, Logs().Where(l => l.Contains("' parameter is not a valid")).Select(l => l.Split('\'')[1]));

        // A parameter given twice (the first counts) or without a value, and an address without a query string.
        c = Configure("http://h/?map_name=m&map_name=n&show_tutorial");
        Assert.Equal(("m", true), (c.mapName, c.showTutorial));
        Assert.Null(Configure("http://h/"));
        // Two: the URL without map_name earlier in this test and the bare address just before.
        Assert.Equal(2, Logs().Count(l => l.Contains("'map_name' parameter is missing")));
    }

    [Fact]
    public void AppliesTheAssemblyRules()
    {
        // A relativeTo other than 'parent' is logged and its animation skipped; 'parent' animates in the parent's frame.
        string maps = WriteAssemblyMap("rules", Layer("assembly_components", Components), Layer("assembly_steps", Steps),
            Layer("assembly_animations", "  step_1:\n    animations:\n      - {components: [wheel], relative_to: parent, start: {position: {x: '+0.1'}}}\n"
                + "      - {components: [chassis], relative_to: frame, start: {position: {x: '+0.1'}}}\n"));
        // The page URL points the loader at the written map folder and skips the tutorial.
        Application.absoluteURL = $"http://h/?map_name=rules&map_location={maps}&show_tutorial=false";
        var d = BuildScene("rules");
        Ready(d);
        var (chassis, wheel) = (Find(d, "chassis"), Find(d, "top/wheel"));
        d.nextButton.onClick.Invoke();
        // The wheel's start offset is applied in its parent's frame, and the animation ends with
        // the wheel back at its local rest (0.04, 0, 0).
        Assert.True(Host.RunUntil(() => wheel.gameObject.activeSelf && (wheel.localPosition - new Vector3(0.04f, 0, 0)).magnitude < 1e-3f, 10));
        Assert.Contains("[ERROR]: Unsupported relativeTo value of 'frame' in animation data.", Logs());
        // The chassis's only animation was skipped, so step 1 neither shows nor moves it from
        // (0.1, 0, 0).
        Assert.False(chassis.gameObject.activeSelf);
        Near(new Vector3(0.1f, 0, 0), chassis.position);

        // Setup's warnings and errors fill the errors panel and hide the tutorial: a missing part, an offset not of
        // the form '+<float>'/'-<float>', start and stop steps out of range (the full range is used instead).
        Host.Reset();
        // Reset clears the earlier scene. The status goes back to LOADED so the new loader starts
        // from the URL again.
        App.status = App.AppStatus.LOADED;
        // The ghost component names a part path absent from the robot. The chassis offset '0.1'
        // has no sign, which fails the whole animations layer.
        maps = WriteAssemblyMap("broken", Layer("assembly_components", Components + "  ghost: {parts: [no/such/part]}\n"), Layer("assembly_steps", Steps),
            Layer("assembly_animations", "  step_1:\n    animations:\n      - {components: [chassis], start: {position: {x: '0.1'}}}\n"));
        // The map has two steps, so steps 5 and 7 are both out of range.
        Application.absoluteURL = $"http://h/?map_name=broken&map_location={maps}&start_step=5&stop_step=7";
        d = BuildScene("broken");
        Ready(d);
        Assert.True(d.errorsPanel.gameObject.activeSelf && !d.tutorialManager.gameObject.activeSelf);
        // (The offset's own message, "Must be of the form ...", stays inside the YAML exception.)
        foreach (var line in new[] { "[WARNING]: Component 'ghost' part #0 not found", "[ERROR]: An invalid start step number was provided: 5.",
                "[ERROR]: An invalid final step number was provided: 7.", "[ERROR]: LayerDecodingException[assembly_animations]" })
            Assert.Contains("> " + line, d.errorsPanel.text.text);
        // Despite the errors the steps still work, starting before step 1.
        Assert.True(d.stepsSlider.value == 0 && Shown(d.centralMessage));
        // Three presses on a two-step map stop at the last step.
        for (int i = 0; i < 3; i++) d.nextButton.onClick.Invoke();
        Assert.Equal("Fit the wheel", d.stepTitle.text);
        d.previousButton.onClick.Invoke();
        // One step back from step 2 puts the slider on 1.
        Assert.Equal(1f, d.stepsSlider.value);
    }

    [Fact]
    public void ToggleButtonAndScrollZoom()
    {
        var toggle = Add<ToggleButton>("autoplay");
        toggle.signal = Add<Image>("signal", toggle.gameObject).gameObject;
        // Kept to show later that the toggle colours a copy of the material, not the shared one.
        var shared = toggle.signal.GetComponent<Image>().material;
        (toggle.onColor, toggle.offColor) = (new Color32(0, 255, 0, 255), new Color32(255, 0, 0, 255));
        var events = new List<string>();
        toggle.eventToggledWithState.AddListener(state => events.Add(state.ToString()));
        toggle.eventToggledOn.AddListener(() => events.Add("on"));
        toggle.eventToggledOff.AddListener(() => events.Add("off"));
        var button = toggle.gameObject.AddComponent<Button>();
        button.onClick.AddListener(toggle.OnChange);

        var orbit = Add<PanZoomOrbitCenter>("focal");
        var camera = orbit.mainCamera = Add<Camera>("camera", orbit.gameObject);
        camera.transform.localPosition = new Vector3(0, 0, -5);
        Host.Frame();
        // On its first frame the toggle reports its initial off state through both the state event
        // and the off event.
        Assert.Equal(new[] { "False", "off" }, events);
        var signal = toggle.signal.GetComponent<Image>().material;
        Assert.True(signal != shared && signal.color == toggle.offColor);
        button.onClick.Invoke();
        Assert.Equal((Color)toggle.onColor, signal.color);
        button.onClick.Invoke();
        Assert.Equal(new[] { "False", "off", "True", "on", "False", "off" }, events);
        // Colouring the copy leaves the shared material white.
        Assert.Equal(Color.white, shared.color);

        // Scrolling zooms towards the point under the mouse, within the field of view's limits.
        Input.mousePosition = new Vector3(1440, 700, 0);
        var pointed = orbit.GetPerspectivePos();
        // One scroll unit takes the field of view from 60 to 50, and no scroll leaves it there.
        // Large scrolls stop at the limits, 0.5 and 100. After each frame the world point under
        // the mouse is unchanged.
        foreach (var (scroll, fov) in new[] { (1f, 50f), (0f, 50f), (20f, 0.5f), (-20f, 100f) })
        {
            Input.SetAxis("Mouse ScrollWheel", scroll);
            Host.Frame();
            Assert.Equal(fov, camera.fieldOfView, 3);
            Near(pointed, orbit.GetPerspectivePos());
        }
        // Keeping that point under the mouse moves the orbit centre away from the origin.
        Assert.NotEqual(Vector3.zero, orbit.transform.position);
    }
}
