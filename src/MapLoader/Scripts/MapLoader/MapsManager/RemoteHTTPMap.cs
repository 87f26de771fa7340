/*
 * Serves map layers and assets from an HTTP location, building each URL by joining mapsLocation,
 * mapName and either the layer file or an assets path with slashes. Each public method sends a
 * request through HEAD, GET or rawGET, which block the caller until the request is done, and then
 * acts on the status code. Code 200 yields the content or true. For ReadAsset and
 * ReadAssetAsString any other code throws, while HasAsset and LoadLayer treat 404 as absence.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class RemoteHTTPMap : Map {

    public override byte[] ReadAsset(string assetPath) {
        string url = GetAssetFileURL(assetPath);
        KeyValuePair<int, byte[]> res = rawGET(url);
        // Any other code, 404 included, throws rather than returning null.
        if (res.Key == 200) {
            return res.Value;
        }
        throw new System.ApplicationException("Failed to perform GET request for the asset '" + assetPath + "' at " +
            string.Format("the URL '{0}'. HTTP status code is: {1}", url, res.Key));
    }
    public override string ReadAssetAsString(string assetPath) {
        string url = GetAssetFileURL(assetPath);
        KeyValuePair<int, string> res = GET(url);
        if (res.Key == 200) {
            return res.Value;
        }
        throw new System.ApplicationException("Failed to perform GET request for the asset '" + assetPath + "' at " +
            string.Format("the URL '{0}'. HTTP status code is: {1}", url, res.Key));
    }


    public override bool HasAsset(string assetPath) {
        string url = GetAssetFileURL(assetPath);
        int retcode = HEAD(url);

        if (retcode == 200) {
            return true;
        }
        // 404 is the only code read as a missing asset; any code other than 200 or 404 throws.
        if (retcode == 404) {
            return false;
        }

        throw new System.ApplicationException("Failed to perform HEAD request for the asset '" + assetPath + "' at " +
            string.Format("the URL '{0}'. HTTP status code is: {1}", url, retcode));
    }

    public override string LoadLayer(string layer) {
        // With mapsLocation "base", mapName "city" and layer "frames" this gives
        // "base/city/frames.yaml".
        string url = string.Join("/", App.Settings.mapsLocation, App.Settings.mapName, layer + ".yaml");

        KeyValuePair<int, string> res = GET(url);
        if (res.Key == 200) {
            return res.Value;
        }
        // A missing layer raises LayerNotFoundException, which keeps it apart from other failures.
        if (res.Key == 404) {
            throw new LayerNotFoundException(layer);
        }
        throw new System.ApplicationException("Failed to load layer '" + layer + "' from remote source at URL " +
            string.Format("'{0}'. HTTP status code is: {1}", url, res.Key));
    }

    public override byte[] ReadAsset(string key, string assetName) {
        // Joined with "/" so the pair forms one URL path, e.g. "tiles" and "a.png" give
        // "tiles/a.png".
        string assetPath = string.Join("/", key, assetName);
        return ReadAsset(assetPath);
    }

    public override bool HasAsset(string key, string assetName) {
        string assetPath = string.Join("/", key, assetName);
        return HasAsset(assetPath);
    }

    public override string ReadAssetAsString(string key, string assetName) {
        string assetPath = string.Join("/", key, assetName);
        return ReadAssetAsString(assetPath);
    }

    private string GetAssetFileURL(string assetPath) {
        return string.Join("/",
            App.Settings.mapsLocation, App.Settings.mapName, "assets", assetPath
        );
    }
    
    private int HEAD(string url) {
        using UnityWebRequest request = UnityWebRequest.Head(url);
        request.SendWebRequest();
        // Spins until isDone, blocking the calling thread until the request ends.
        do {} while (!request.isDone);
        return (int)request.responseCode;
    }

    private KeyValuePair<int, string> GET(string url) {
        using UnityWebRequest request = UnityWebRequest.Get(url);
        request.SendWebRequest();
        do {} while(!request.isDone);
        // On failure the body is dropped and null travels with the code, so callers judge the
        // outcome only by the status.
        if (request.result == UnityWebRequest.Result.Success) {
            return new KeyValuePair<int, string>((int)request.responseCode, request.downloadHandler.text);
        }
        return new KeyValuePair<int, string>((int)request.responseCode, null);
    }
    private KeyValuePair<int, byte[]> rawGET(string url) {
        using UnityWebRequest request = UnityWebRequest.Get(url);
        request.SendWebRequest();
        do {} while(!request.isDone);

        if (request.result == UnityWebRequest.Result.Success) {
            // The raw downloaded bytes are returned, with no text decoding.
            return new KeyValuePair<int, byte[]>((int)request.responseCode, request.downloadHandler.data);
        }
        return new KeyValuePair<int, byte[]>((int)request.responseCode, null);
    }
}
