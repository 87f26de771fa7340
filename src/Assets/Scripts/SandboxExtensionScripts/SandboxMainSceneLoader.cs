using System;
using System.IO;
using UnityEngine;

public class SandboxMainSceneLoader : MonoBehaviour
{
    public string rendererID;

    public string connectorHostname;

    public string mapName;

    private bool __loaded;
    protected void Start()
    {
        // NOTE: This scene might be extended by other scripts to configure aspects of the scene as needed, with sensors, sockets, physics parameters, etc.

        App.Settings.rendererID = rendererID;
        App.Settings.dataIn = new NetworkEndpoint()
        {
            Hostname = connectorHostname,
            Port = 0,
            Protocol = "tcp",
            Type = "data_in"
        };
        App.Settings.dataOut = new NetworkEndpoint()
        {
            Hostname = connectorHostname,
            Port = 0,
            Protocol = "tcp",
            Type = "data_out"
        };
        App.Settings.mapName = mapName.Trim().Length > 0 ? mapName : null;

        // Read map data from the local file system, the hosting application (this process) must have read access
        App.Settings.mapSource = App.MapSource.LOCAL_FILESYSTEM;
        // Build map location based on application's data path
        App.Settings.mapsLocation = Path.Combine(Application.dataPath, "Maps");

        DataOutConnector.Start();
        App.status = App.AppStatus.INITIALIZED;
    }
    protected virtual void Setup() { }
    protected void Update()
    {
        if (!__loaded && App.status == App.AppStatus.READY)
        {
            __loaded = true;
            Setup();
            OnMapLoaded();
        }
    }
    protected void OnMapLoaded() { }
}
