/*
 * Sets up a billboard's look once at start: picks a texture for every panel from the map's
 * billboard entry and turns each light on only if the map defines a matching light. A named
 * graphic is read as a PNG file when the map is a LocalMap holding that asset, and otherwise the
 * not-found texture is used. With no name given, or if graphics is still null, the default texture
 * is loaded.
 */
using System.Collections.Generic;
using Pngcs.Unity;
using UnityEngine;

public class BillboardBehavior : CollidableElement
{
    public List<MeshRenderer> graphicsPanels = new List<MeshRenderer>();
    public List<Light> lights = new List<Light>();

    private readonly string defaultGraphics = "default";
    private readonly string graphicsPattern = "Textures/billboard_";

    // Start is called before the first frame update
    private void Start()
    {
        base.Start();

        Texture2D graphics = null;

        if (App.Settings.map.Billboards[key].Graphics != null)
        {
            string graphics_name = App.Settings.map.Billboards[key].Graphics;

            // Both checks must hold, so a named asset on a non-local map also gets the not-found
            // texture.
            if (App.Settings.map.HasAsset("billboards", graphics_name) && App.Settings.map is LocalMap)
            {
                var localmap = App.Settings.map as LocalMap;
                string graphicsPath = localmap.GetAssetFilePath("billboards", graphics_name);
                graphics = PNG.Read(graphicsPath);
            }
            else
            {
                graphics = Resources.Load<Texture2D>(graphicsPattern + "asset_not_found");
            }
        }

        if (graphics == null)
            graphics = Resources.Load<Texture2D>(graphicsPattern + defaultGraphics);

        foreach (MeshRenderer panel in graphicsPanels)
            panel.material.mainTexture = graphics;

        for (int i = 0; i < lights.Count; i++)
        {
            Light l = lights[i];
            // turn all lights down, we will set the ones we use after
            l.intensity = 0;
            // For key "b1" and index 2 the map light looked up is "b1/light_2".
            string k = string.Format("{0}/light_{1}", key, i);
            if (App.Settings.map.Lights.TryGetValue(k, out LightEntity le))
            {
                l.color = Colors.GetColor(le.Color.Trim());
                l.intensity = le.Intensity;
                l.range = le.Range;
            }
        }
    }
}
