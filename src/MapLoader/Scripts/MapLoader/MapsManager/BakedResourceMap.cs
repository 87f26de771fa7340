using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A map that is read from a directory of Unity Assets
/// </summary>
public class BakedResourceMap : Map {
    /// <summary>
    /// Maps are stored as Resources in the Maps directory.
    /// Each map is a folder on its own, with it's own name.
    /// In order to sucessfully read a map we need it's name.
    /// If we are given that, the map is considered valid.
    /// If a valid map still isn't there in runtime, that means
    /// that the maps were not baked into this build correctly,
    /// and an exception is thrown.
    /// </summary>
    public BakedResourceMap() {
        // The constructor throws before anything else runs, so every other method can build paths
        // from App.Settings.mapName without a null check.
        if (App.Settings.mapName == null) {
            throw new System.ApplicationException("Argument 'mapName' was not provided.");
        }

        // Resources paths are relative to a Resources folder, so this is "Maps/<mapName>" inside
        // the built resources, not a file system path.
        string mapLocation = System.IO.Path.Combine("Maps", App.Settings.mapName);
        
        // For every map we check if the frames layer is present, not any other specific layer.
        // This is done so we can extend this check for any other layer if we need to, and also
        // because the frames layer is required when using map_loader and most other programs.
        // Just checking straight away if the given map is on the correct directory is not a valid
        // approach, since it can lead to undefined behaviours.
        string mapFramesLayerPath = System.IO.Path.Combine(mapLocation, "frames.yaml").RemoveFileExtension();
        // Resources.Load takes paths without an extension, hence the RemoveFileExtension call. A
        // missing resource gives null, which the UnityEngine.Object bool conversion treats as
        // false.
        if (!Resources.Load(mapFramesLayerPath)) {
            throw new System.ApplicationException(
                "The expected map location [" + mapLocation + "] is expected to contain a valid map. The presence " +
                "of the required 'frames' layer was checked on the resource path '" + mapFramesLayerPath + "' and the check failed as the " +
                "resource could not be loaded."
            );
        }
    }

    /// <summary>
    /// Read an asset's contents
    /// If the asset doesn't exist, null is returned
    /// </summary>
    /// <param name="assetPath">The path to the asset</param>
    public override byte[] ReadAsset(string assetPath) {
        // The extension is removed before loading, so "textures/a.png" is looked up as
        // "assets/textures/a". A missing asset returns null here, whereas LocalMap's read throws.
        TextAsset bytesAsset = Resources.Load<TextAsset>(GetAssetResourcePath(assetPath).RemoveFileExtension());
        if (bytesAsset == null) {
            return null;
        }
        return bytesAsset.bytes;
    }

    public override string ReadAssetAsString(string assetPath) {
        TextAsset bytesAsset = Resources.Load<TextAsset>(GetAssetResourcePath(assetPath).RemoveFileExtension());
        if (bytesAsset == null) {
            return null;
        }
        // Unlike ReadAsset, this returns the asset decoded as text rather than its raw bytes.
        return bytesAsset.text;
    }

    /// <summary>
    /// Check whether an asset exists
    /// </summary>
    /// <param name="assetPath">The asset to check</param>
    /// <returns>True if the asset exists, false otherwise</returns>
    public override bool HasAsset(string assetPath) {
        string file = GetAssetResourcePath(assetPath);
        return Resources.Load(file.RemoveFileExtension()) != null;
    }

    /// <summary>
    /// Reads an asset from this maps assets
    /// This is the same as calling map.ReadAsset(Path.Combine(key, assetName))
    /// </summary>
    /// <param name="key"></param>
    /// <param name="assetName"></param>
    public override byte[] ReadAsset(string key, string assetName) {
        return ReadAsset(System.IO.Path.Combine(key, assetName));
    }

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
    /// <returns>The layer's contents or null if the operation failed</returns>
    public override string LoadLayer(string layer) {
        // The layer name is used as is, because resource paths carry no extension. "frames" loads
        // "Maps/<mapName>/frames". A missing layer gives null, not LayerNotFoundException.
        var bytesAsset = Resources.Load<TextAsset>(System.IO.Path.Combine("Maps", App.Settings.mapName, layer));
        if (bytesAsset == null) {
            return null;
        }

        return bytesAsset.text;
    }


    private string GetAssetResourcePath(string assetPath) {
        return System.IO.Path.Combine("Maps", App.Settings.mapName, "assets", assetPath);
    }

    private string GetAssetResourcePath(string key, string assetName) {
        return GetAssetResourcePath(System.IO.Path.Combine(key, assetName));
    }

    /// <summary>
    /// Unity Resources load methods only allow reading text files,
    /// since textures are baked beforehand. This is the only way
    /// I found to wrap and object into a Unity Resource
    /// </summary>
    public class ByteArray : Object {}
}
