using Newtonsoft.Json;
using UnityEngine;

public class LocalMap : Map {
    public LocalMap() {
        // Both settings are checked here so later path building never meets null. maps_dir is
        // checked before mapName.
        string mapsLocation = App.Settings.mapsLocation ?? throw new System.ApplicationException("Argument 'maps_dir' was not provided.");
        if (!System.IO.Directory.Exists(mapsLocation)) {
            throw new System.ApplicationException("The given 'maps_dir' [" + mapsLocation + "] does not exist.");
        }

        if (App.Settings.mapName == null) {
            throw new System.ApplicationException("Argument 'mapName' was not provided.");
        }

        // This is only an existence check. The readers below build the same location with
        // Path.Combine.
        string mapLocation = mapsLocation + "/" + App.Settings.mapName;
        if (!System.IO.Directory.Exists(mapLocation)) {
            throw new System.ApplicationException("The expected map location [" + mapLocation + "] does not exist.");
        }
    }

    /// <summary>
    /// Read an asset's contents
    /// </summary>
    /// <param name="assetPath">The path to the asset</param>
    public override byte[] ReadAsset(string assetPath) {
        string file = GetAssetFilePath(assetPath);
        // A missing file throws instead of returning null, so callers that may miss should ask
        // HasAsset first.
        return System.IO.File.ReadAllBytes(file);
    }

    public override string ReadAssetAsString(string assetPath) {
        string file = GetAssetFilePath(assetPath);
        return System.IO.File.ReadAllText(file);
    }

    /// <summary>
    /// Check whether an asset exists
    /// </summary>
    /// <param name="assetPath">The asset to check</param>
    /// <returns>True if the asset exists, false otherwise</returns>
    public override bool HasAsset(string assetPath) {
        string file = GetAssetFilePath(assetPath);
        return System.IO.File.Exists(file);
    }

    /// <summary>
    /// Reads an asset from this maps assets
    /// This is the same as calling map.ReadAsset(Path.Combine(key, assetName))
    /// </summary>
    /// <param name="key"></param>
    /// <param name="assetName"></param>
    /// <returns></returns>
    public override byte[] ReadAsset(string key, string assetName) {
        return ReadAsset(System.IO.Path.Combine(key, assetName));
    }

    /// <summary>
    /// Reads an asset from this maps assets
    /// This is the same as calling map.ReadAsset(Path.Combine(key, assetName))
    /// </summary>
    /// <param name="key"></param>
    /// <param name="assetName"></param>
    /// <returns></returns>
    public override string ReadAssetAsString(string key, string assetName) {
        return ReadAssetAsString(System.IO.Path.Combine(key, assetName));
    }

    /// <summary>
    /// This is the same as calling map.HasAsset(Path.Combine(key, assetName))
    /// </summary>
    /// <param name="key"></param>
    /// <param name="assetName"></param>
    /// <returns></returns>
    public override bool HasAsset(string key, string assetName) {
        return HasAsset(System.IO.Path.Combine(key, assetName));
    }
    
    /// <summary>
    /// Reads a layer from the opened map
    /// </summary>
    /// <param name="layer">The layer to read</param>
    /// <returns>The layer's contents </returns>
    public override string LoadLayer(string layer) {
        // Layers are named without extension and ".yaml" is appended: "frames" reads
        // "<mapsLocation>/<mapName>/frames.yaml".
        string path = System.IO.Path.Combine(App.Settings.mapsLocation, App.Settings.mapName) + "/" + layer + ".yaml";

        if (!System.IO.File.Exists(path)) {
            // A missing layer throws rather than returning null, matching RemoteHTTPMap's handling
            // of a 404.
            throw new LayerNotFoundException(layer);
        }

        return System.IO.File.ReadAllText(path);
    }

    public string GetAssetFilePath(string key, string assetName) {
        return GetAssetFilePath(System.IO.Path.Combine(key, assetName));
    }

    /// <summary>
    /// Assets live in an "assets" folder beside the layer files. "textures/a.png" becomes
    /// "&lt;mapsLocation&gt;/&lt;mapName&gt;/assets/textures/a.png".
    /// </summary>
    public string GetAssetFilePath(string assetPath) {
        return System.IO.Path.Combine(
            App.Settings.mapsLocation, App.Settings.mapName, "assets", assetPath
        );
    }
}
