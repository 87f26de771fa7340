/*
 * Checks that loading a map places every kind of map element under its frame, keys it and dresses
 * it from the entries of its layers. AddPrefabs registers with Host, under each resource path, a
 * prefab with the child parts and component fields that the element behaviours read. Each test
 * calls AddPrefabs before it writes and loads the map, so the prefabs already exist when the
 * layers are applied. The tests write the layers with WriteMap and load them with LoadMap. They
 * then check the spawned "self" objects through Self, Texture and AssertCollidersUnder.
 */
using System.IO;
using System.Linq;
using Hjg.Pngcs;
using UnityEngine;
using Xunit;

public class MapElementsTests : RendererTest
{
    /// <summary>
    /// A tile_maps layer with an empty mapping: the required layer is present, but the map gets no
    /// tiles.
    /// </summary>
    private const string Base = "tile_maps: {}\n";

    // The prefabs of the map elements, built as the project's prefabs are, handed to Resources.
    private static void AddPrefabs()
    {
        // The sign gets two mesh parts, and only after that are its colliders gathered. Taking
        // them earlier would give an empty array, and AssertCollidersUnder would then fail on
        // NotEmpty.
        var sign = new GameObject("TrafficSign").AddComponent<SignBehaviour>();
        sign.humanGraphics = Part(sign.gameObject, "humanGraphics", true);
        sign.tagGraphics = Part(sign.gameObject, "tagGraphics", true);
        sign.colliders = sign.GetComponentsInChildren<Collider>();
        Host.SetResource("Signs/TrafficSign", sign.gameObject);

        var citizen = new GameObject("Citizen").AddComponent<CollidableElement>();
        Part(citizen.gameObject, "body", true);
        citizen.colliders = citizen.GetComponentsInChildren<Collider>();
        Host.SetResource("Duckie/Citizen", citizen.gameObject);

        // The panel part has a mesh, so it adds a renderer and a collider. The light part has no
        // mesh, so it adds neither.
        var billboard = new GameObject("Billboard").AddComponent<BillboardBehavior>();
        billboard.graphicsPanels.Add(Part(billboard.gameObject, "panel", true).GetComponent<MeshRenderer>());
        billboard.lights.Add(Part(billboard.gameObject, "light", false).AddComponent<Light>());
        billboard.colliders = billboard.GetComponentsInChildren<Collider>();
        Host.SetResource("Billboard", billboard.gameObject);

        var lamp = new GameObject("StreetLampA").AddComponent<StreetLightBehavior>();
        Part(lamp.gameObject, "pole", true);
        lamp.lights.Add(Part(lamp.gameObject, "bulb", false).AddComponent<Light>());
        lamp.colliders = lamp.GetComponentsInChildren<Collider>();
        Host.SetResource("StreetLampA", lamp.gameObject);

        var tag = new GameObject("GroundTag").AddComponent<GroundTagBehaviour>();
        tag.tagGraphics = Part(tag.gameObject, "tagGraphics", true);
        tag.colliders = tag.GetComponentsInChildren<Collider>();
        Host.SetResource("Autolab/GroundTag", tag.gameObject);

        // The laboratory's colliders field is never set, which is why the collider checks below
        // leave it out.
        var lab = new GameObject("LaboratoryA").AddComponent<LaboratoryBehavior>();
        lab.door = Part(lab.gameObject, "door", true);
        lab.UI = Part(lab.gameObject, "UI", false);
        // toolsUI and cancelUI are children of UI, so deactivating UI also hides them.
        lab.toolsUI = Part(lab.UI, "tools", false);
        lab.cancelUI = Part(lab.UI, "cancel", false);
        lab.doorOpenedPosition = Part(lab.gameObject, "doorOpened", false).transform;
        lab.doorClosedPosition = Part(lab.gameObject, "doorClosed", false).transform;
        lab.robotBaseFrame = Part(lab.gameObject, "robotBase", false).transform;
        Host.SetResource("LaboratoryA", lab.gameObject);

        // The mayor of the main scene; its PlayerMovement.Start would name it App.Mayor.
        var mayor = new GameObject("Mayor").AddComponent<PlayerMovement>();
        // Disabling the component keeps Host frames from running its Start and Update;
        // App.Mayor.gameObject is set by hand instead, for the laboratory's check at the end of
        // the first test.
        mayor.enabled = false;
        App.Mayor.gameObject = mayor.gameObject;
    }

    /// <summary>
    /// Builds a child whose local transform stays at zero, because SetParent is called with
    /// worldPositionStays false. The mesh flag adds the MeshRenderer that Texture reads and the
    /// MeshCollider that the collider lookups find.
    /// </summary>
    private static GameObject Part(GameObject parent, string name, bool mesh)
    {
        var part = new GameObject(name);
        part.transform.SetParent(parent.transform, false);
        if (mesh)
        {
            part.AddComponent<MeshRenderer>();
            part.AddComponent<MeshCollider>();
        }
        return part;
    }

    /// <summary>
    /// Writes an 8-bit RGB PNG without alpha, in the given size. Sample bytes are (row*40 + i) %
    /// 256, so row 1, byte 2 is 42. Only the image's width and height are checked.
    /// </summary>
    private static void WritePng(string file, int cols, int rows)
    {
        // The assets folder does not exist yet, so it is created before the PNG writer opens the
        // file.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        var writer = FileHelper.CreatePngWriter(file, new ImageInfo(cols, rows, 8, false), true);
        for (int row = 0; row < rows; row++)
        {
            var line = new ImageLine(writer.ImgInfo);
            for (int i = 0; i < cols * 3; i++) line.Scanline[i] = (row * 40 + i) % 256;
            writer.WriteRow(line, row);
        }
        writer.End();
    }

    /// <summary>
    /// Each element is placed under the transform of its frame key, in a child named "self".
    /// </summary>
    private static Transform Self(string key) => App.Settings.origin.Find(key + "/self");

    /// <summary>
    /// Gives the name of the part's main texture, which the tests compare with resource paths.
    /// </summary>
    private static string Texture(GameObject graphics) => graphics.GetComponent<MeshRenderer>().material.mainTexture.name;

    /// <summary>
    /// NotEmpty keeps the All check from passing on an empty array. Every collider under the
    /// element must map back to its key in the map's _colliders table.
    /// </summary>
    private static void AssertCollidersUnder(string key, Transform self)
    {
        var colliders = self.GetComponentsInChildren<Collider>();
        Assert.NotEmpty(colliders);
        Assert.All(colliders, c => Assert.Equal(key, App.Settings.map._colliders[c.gameObject]));
    }

    [Fact]
    public void ElementsArePlacedKeyedAndDressedFromTheMap()
    {
        AddPrefabs();
        // map_0 sits at the origin. Each of the six element frames is relative to it, and frame i
        // is at x = i + 1, y = 2, z = 0.5, so lab_0 (i = 5) is at x = 6.
        string maps = WriteMap("town", ("tile_maps", Base), ("tiles", "tiles: {}\n"),
            ("frames", "frames:\n  map_0:\n    pose: {x: 0, y: 0, z: 0, roll: 0, pitch: 0, yaw: 0}\n" + string.Concat(
                new[] { "sign_0", "citizen_0", "billboard_0", "lamp_0", "tag_0", "lab_0" }.Select((k, i) =>
                    $"  map_0/{k}:\n    relative_to: map_0\n    pose: {{x: {i + 1}, y: 2, z: 0.5, roll: 0, pitch: 0, yaw: 0}}\n"))),
            ("traffic_signs", "traffic_signs:\n  map_0/sign_0: {type: sign_stop, family: 36h11, id: 7}\n"),
            ("citizens", "citizens:\n  map_0/citizen_0: {}\n"),
            ("billboards", "billboards:\n  map_0/billboard_0: {lights: true, graphics: ad.png}\n"),
            ("street_lights", "street_lights:\n  map_0/lamp_0: {model: A}\n"),
            ("ground_tags", "ground_tags:\n  map_0/tag_0: {size: 0.25, id: 301, family: 36h11}\n"),
            ("laboratories", "laboratories:\n  map_0/lab_0: {active: true, model: A}\n"),
            ("lights", "lights:\n" +
                "  map_0/lamp_0/light_0: {name: bulb, type: point, intensity: 2.5, range: 3, angle: 0, color: red}\n" +
                "  map_0/billboard_0/light_0: {name: spot, type: spot, intensity: 1.5, range: 2, angle: 30, color: '#0000FF'}\n"));
        // Puts the billboard's graphics at town/assets/billboards/ad.png as a 5×3 image.
        WritePng(Path.Combine(maps, "town", "assets", "billboards", "ad.png"), 5, 3);

        LoadMap(maps, "town");
        Assert.Equal(App.AppStatus.READY, App.status);
        // One more frame, so the spawned behaviours have run Start before the checks.
        Host.Frame();

        string[] keys = { "map_0/sign_0", "map_0/citizen_0", "map_0/billboard_0", "map_0/lamp_0", "map_0/tag_0", "map_0/lab_0" };
        for (int i = 0; i < keys.Length; i++)
        {
            Transform self = Self(keys[i]);
            Assert.NotNull(self);
            Assert.Same(App.Settings.map._transforms[keys[i]], self.parent);
            // The map's y becomes Unity's z and the map's z becomes Unity's y. So sign_0 (i = 0),
            // with pose (1, 2, 0.5), lands at (1, 0.5, 2).
            Assert.Equal(new Vector3(i + 1, 0.5f, 2), self.position);
            // The ground tag goes on the Ground layer and every other element on Elements. The
            // layer is checked on self and on every descendant.
            int layer = keys[i] == "map_0/tag_0" ? App.unityLayers["Ground"] : App.unityLayers["Elements"];
            Assert.All(self.GetComponentsInChildren<Transform>(), t => Assert.Equal(layer, t.gameObject.layer));
        }
        // Only the first five keys; the laboratory's key is checked on its own below.
        foreach (var key in keys.Take(5))
        {
            Assert.Equal(key, Self(key).GetComponent<CollidableElement>().key);
            AssertCollidersUnder(key, Self(key));
        }

        var sign = Self("map_0/sign_0").GetComponent<SignBehaviour>();
        // The tag texture is named from the family and the id, with the id padded to five digits:
        // 7 gives 00007. The type sign_stop maps to HumanTextures/stop.
        Assert.Equal("AprilTags/tag36h11_00007", Texture(sign.tagGraphics));
        Assert.Equal("Signs/HumanTextures/stop", Texture(sign.humanGraphics));

        var billboard = Self("map_0/billboard_0").GetComponent<BillboardBehavior>();
        var graphics = billboard.graphicsPanels[0].material.mainTexture;
        // The panel's texture is ad.png, decoded at its written size of 5×3.
        Assert.Equal((5, 3), (graphics.width, graphics.height));
        // The values come from the entry map_0/billboard_0/light_0, where the colour '#0000FF'
        // becomes Color.blue.
        Assert.Equal((Color.blue, 1.5f, 2f), (billboard.lights[0].color, billboard.lights[0].intensity, billboard.lights[0].range));

        var lamp = Self("map_0/lamp_0").GetComponent<StreetLightBehavior>().lights[0];
        Assert.Equal((Color.red, 2.5f, 3f), (lamp.color, lamp.intensity, lamp.range));

        var tag = Self("map_0/tag_0").GetComponent<GroundTagBehaviour>();
        Assert.Equal("AprilTags/tag36h11_00301", Texture(tag.tagGraphics));
        // size 0.25 scales x and z only; the height stays 1.
        Assert.Equal(new Vector3(0.25f, 1, 0.25f), tag.transform.localScale);

        var lab = Self("map_0/lab_0").GetComponent<LaboratoryBehavior>();
        Assert.Equal("map_0/lab_0", lab.key);
        Assert.False(lab.UI.activeSelf); // Start found the mayor, then cleared the laboratory

        // A later lights layer without the lamp's light: the lamp goes dark at the next frame.
        MapLoaderUtils.ParseLayer("lights", "lights:\n  map_0/other/light_0: {name: x, type: point, intensity: 1, range: 1, angle: 0, color: red}\n", inPlace: false);
        Host.Frame();
        Assert.Equal(0f, lamp.intensity);
    }

    [Fact]
    public void FallbacksForUnknownSignsMissingGraphicsAndLaboratoriesWithoutFrame()
    {
        AddPrefabs();
        // Inputs for each fallback: a sign type with no human texture, a billboard whose file is
        // absent, a billboard with no graphics, and a laboratory with no frame and no model.
        string maps = WriteMap("town", ("tile_maps", Base), ("tiles", "tiles: {}\n"),
            ("frames", "frames:\n  map_0:\n    pose: {x: 0, y: 0, z: 0, roll: 0, pitch: 0, yaw: 0}\n"),
            ("traffic_signs", "traffic_signs:\n  map_0/sign_0: {type: sign_flying_ducks, family: 36h11, id: 12}\n"),
            ("billboards", "billboards:\n  map_0/billboard_0: {lights: false, graphics: missing.png}\n  map_0/billboard_1: {lights: false}\n"),
            ("laboratories", "laboratories:\n  map_0/lab_0: {active: true}\n"));
        // The billboards asset folder exists but is empty, so missing.png is absent from a folder
        // that is there.
        Directory.CreateDirectory(Path.Combine(maps, "town", "assets", "billboards"));

        LoadMap(maps, "town");
        Assert.Equal(App.AppStatus.READY, App.status);

        var sign = Self("map_0/sign_0").GetComponent<SignBehaviour>();
        Assert.Equal("Signs/HumanTextures/empty", Texture(sign.humanGraphics));
        Assert.Equal("AprilTags/tag36h11_00012", Texture(sign.tagGraphics));
        // An unknown type falls back to the 'empty' texture and logs the fact; the tag texture
        // still follows the id, 12.
        Assert.Contains(Logs(), l => l.Contains("Traffic sign 'sign_flying_ducks' not recognized. Using 'empty'."));

        var missing = Self("map_0/billboard_0").GetComponent<BillboardBehavior>();
        Assert.Equal("Textures/billboard_asset_not_found", missing.graphicsPanels[0].material.mainTexture.name);
        var plain = Self("map_0/billboard_1").GetComponent<BillboardBehavior>();
        Assert.Equal("Textures/billboard_default", plain.graphicsPanels[0].material.mainTexture.name);
        // lights: false leaves the billboard's light at intensity 0.
        Assert.Equal(0f, plain.lights[0].intensity);

        Transform lab = Self("map_0/lab_0");
        // With no frames entry, the laboratory's parent is placed at
        // LaboratoryEntity.defaultPosition. Its world position matches that too, so self sits at
        // the parent's origin.
        Assert.Equal(LaboratoryEntity.defaultPosition, lab.parent.localPosition);
        Assert.Equal(LaboratoryEntity.defaultPosition, lab.position);
        Assert.False(lab.GetComponent<LaboratoryBehavior>().UI.activeSelf);
    }
}
