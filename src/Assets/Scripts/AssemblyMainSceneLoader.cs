/*
 * On Start it builds an ApplicationConfiguration, replacing it with one parsed from the page URL
 * when there is one. It then copies the values into App.Settings and AssemblyApplicationData and
 * marks the app INITIALIZED. Each frame, Update checks App.status, and the first time it is READY
 * it runs Setup and then OnMapLoaded, once only. The private helpers produce sample configurations
 * as JSON, as a query string, or as a URL carrying either one.
 */
using System;
using UnityEngine;

public class AssemblyMainSceneLoader : MonoBehaviour
{
    public AssemblyData assemblyData;

    private readonly string rendererID = "renderer_0";

    private bool __loaded;


    // Start is called before the first frame update
    protected void Start()
    {
        AppConsole.record = true;

        var config = new ApplicationConfiguration();

        if (assemblyData != null)
        {

            config.mapName = assemblyData.mapName;
        }
        // When a URL is present, the whole config is replaced, so the map name taken from
        // assemblyData is discarded.
        if (!string.IsNullOrEmpty(Application.absoluteURL))
        {
            config = ApplicationConfiguration.FromURL(Application.absoluteURL);
        }
        AppConsole.LogInfo("Application configuration:\n" + JsonUtility.ToJson(config));

        // --------------------------
        // Configure application for AssemblyXS

        App.Settings.rendererID = rendererID;

        App.Settings.mapsLocation = config.mapLocation;
        // A map name that is empty or only whitespace is stored as null.
        App.Settings.mapName = !string.IsNullOrWhiteSpace(config.mapName) ? config.mapName : null;
        if (config.mapLocation.StartsWith("http://") || config.mapLocation.StartsWith("https://"))
        {
            App.Settings.mapSource = App.MapSource.REMOTE_HTTP;
        }
        else if (config.mapLocation.StartsWith("resources://"))
        {
            App.Settings.mapSource = App.MapSource.BAKED_RESOURCES;
        }
        else
        {
            App.Settings.mapSource = App.MapSource.LOCAL_FILESYSTEM;
        }

        Application.targetFrameRate = config.frameRate;
        // Unity ignores targetFrameRate while vSync is on, so vSync is turned off for
        // config.frameRate to take effect.
        QualitySettings.vSyncCount = 0;

        AssemblyApplicationData.config = config;


        // --------------------------
        App.status = App.AppStatus.INITIALIZED;
    }
    protected void Update()
    {
        // The __loaded flag makes sure Setup and OnMapLoaded run only once, even though status
        // stays READY on later frames.
        if (!__loaded && App.status == App.AppStatus.READY)
        {
            __loaded = true;
            Setup();
            OnMapLoaded();
        }
    }
    protected void OnMapLoaded()
    {
    }
    private string TestApplicationConfigurationJson()
    {
        return @"
{
    ""map_location"": ""resources://"",
    ""map_name"": ""assembly_DD24"",
    ""start_step"": 0,
    ""stop_step"": -1,
    ""frame_rate"": 30
}
        ";
    }
    
    private string TestApplicationConfigurationQueryString()
    {
        return "map_location=resources://&map_name=assembly_DD24&start_step=0&stop_step=-1&frame_rate=60&show_tutorial=True";
    }
    /// <summary>
    /// With useBase64 set, the sample JSON is encoded as UTF-8 bytes, Base64-encoded and passed as
    /// the config parameter. Otherwise the query string is appended as it is.
    /// </summary>
    private string TestApplicationConfigurationURL(bool useBase64 = false)
    {
        if (useBase64)
        {
            string json = TestApplicationConfigurationJson();
            string b64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));
            return $"http://127.0.0.1:9000/?config={b64}";
        }
        else
        {
            string qs = TestApplicationConfigurationQueryString();
            return $"http://127.0.0.1:9000/?{qs}";
        }
    }
    
    protected void Setup() {}
}
