/*
 * Mirrors a light entry from the map settings, found by key, onto a Unity light and the mesh that
 * shows the LED. Start sets the light type once and caches the renderer and shader property IDs.
 * Update re-reads the entry each frame and pushes its color, intensity and range into both the
 * light and the mesh material.
 */
using UnityEngine;
using System.Collections.Generic;

public class LEDNode : MonoBehaviour
{
    public string key;
    public GameObject container;
    public Light ledLight;
    private LightEntity lightObj;

    private MeshRenderer lightMesh;
    private int lightMeshColorPropertyID;
    private int lightMeshGlowColorPropertyID;
    private int lightMeshIntensityPropertyID;

    /// <summary>
    /// Maps the entity's type string to Unity's LightType. A string not in this table leaves the
    /// light's type as it was.
    /// </summary>
    private readonly Dictionary<string, LightType> lightTypes = new()
    {
        { "point", LightType.Point },
        { "spot", LightType.Spot },
        { "directional", LightType.Directional },
        { "area", LightType.Area }
    };

    void Start()
    {
        App.Settings.map.Lights.TryGetValue(key, out lightObj);
        if (lightObj != null && lightTypes.TryGetValue(lightObj.Type, out var lightType))
        {
            ledLight.type = lightType;
        }
        lightMesh = container.GetComponent<MeshRenderer>();
        lightMeshColorPropertyID = Shader.PropertyToID("_LightColor");
        lightMeshGlowColorPropertyID = Shader.PropertyToID("_GlowColor");
        lightMeshIntensityPropertyID = Shader.PropertyToID("_LightIntensity");
    }

    void Update()
    {
        App.Settings.map.Lights.TryGetValue(key, out lightObj);

        if (lightObj == null)
            return;

        // An intensity at or below 0.01 turns off both the mesh and the light and skips the
        // remaining updates.
        lightMesh.enabled = lightObj.Intensity > 0.01f;
        ledLight.enabled = lightMesh.enabled;

        if (!lightMesh.enabled)
            return;

        Color color = Colors.GetColor(lightObj.Color.Trim());

        ledLight.color = color;
        ledLight.intensity = lightObj.Intensity;
        ledLight.range = lightObj.Range;

        lightMesh.material.SetColor(lightMeshColorPropertyID, color);
        lightMesh.material.SetColor(lightMeshGlowColorPropertyID, color);
        // The glow uses five times the entity intensity, so an intensity of 0.4 sets the shader
        // value to 2.0.
        lightMesh.material.SetFloat(lightMeshIntensityPropertyID, 5.0f * lightObj.Intensity);
    }
}
