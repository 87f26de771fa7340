/*
 * Builds the application's settings from JSON or from a page URL's query string. FromURL splits
 * the query into key/value pairs. A base64 "config" value is decoded to UTF-8 JSON and passed to
 * FromJson; otherwise the individual parameters fill a new instance whose field initializers serve
 * as defaults. A missing map name returns null, and numbers or booleans that fail to parse are
 * logged and reset to their defaults.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;

[Serializable]
public class ApplicationConfiguration
{
    public string mapName;

    public string mapLocation = System.IO.Path.Combine(Application.dataPath, "Resources", "Maps");

    public int startStep = 0;

    public int stopStep = -1;

    public int frameRate = 60;

    public bool showTutorial = true;

    public static ApplicationConfiguration FromJson(string json)
    {
        return JsonUtility.FromJson<ApplicationConfiguration>(json);
    }

    public static ApplicationConfiguration FromURL(string url)
    {
        AppConsole.LogInfo($"URL: {url}");
        // With no "?", IndexOf gives -1, so the whole URL is treated as the query string.
        String qs = url.Substring(url.IndexOf("?") + 1);
        AppConsole.LogInfo($"\tQuery String: {qs}");
        // Each pair is split at its first '=' only, so "a=b=c" maps a to "b=c". A key without '='
        // maps to an empty string, and for a repeated key the first occurrence wins.
        var parameters = qs.Split('&').Select(p => p.Split('=', 2)).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First().ElementAtOrDefault(1) ?? "");
        AppConsole.LogInfo($"\tParameters[{parameters.Count}]: " + string.Join(", ", parameters.Keys));

        // When present, "config" takes precedence and every other parameter is ignored.
        if (parameters.TryGetValue("config", out string b64Config))
        {
            AppConsole.LogInfo($"\tBase64 Configuration: {b64Config}");
            var jsonConfig = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(b64Config));
            AppConsole.LogInfo($"\tJSON Configuration: {jsonConfig}");
            return ApplicationConfiguration.FromJson(jsonConfig);
        }
        else
        {
            var config = new ApplicationConfiguration();

            if (!parameters.ContainsKey("map_name"))
            {
                AppConsole.LogError("The 'map_name' parameter is missing from the URL query string.");
                return null;
            }
            config.mapName = parameters["map_name"];
            if (parameters.TryGetValue("map_location", out string mapLocation))
            {
                config.mapLocation = mapLocation;
            }
            if (parameters.TryGetValue("start_step", out string startStep) && !int.TryParse(startStep, out config.startStep))
            {
                AppConsole.LogError("The 'start_step' parameter is not a valid integer.");
            }
            if (parameters.TryGetValue("stop_step", out string stopStep) && !int.TryParse(stopStep, out config.stopStep))
            {
                AppConsole.LogError("The 'stop_step' parameter is not a valid integer.");
                // A failed TryParse writes 0 into the field, so the default is restored from a new
                // instance. startStep needs no reset because its default is already 0.
                config.stopStep = new ApplicationConfiguration().stopStep;
            }
            if (parameters.TryGetValue("frame_rate", out string frameRate) && !int.TryParse(frameRate, out config.frameRate))
            {
                AppConsole.LogError("The 'frame_rate' parameter is not a valid integer.");
                config.frameRate = new ApplicationConfiguration().frameRate;
            }
            if (parameters.TryGetValue("show_tutorial", out string showTutorial) && !bool.TryParse(showTutorial.ToTitle(), out config.showTutorial))
            {
                AppConsole.LogError("The 'show_tutorial' parameter is not a valid boolean.");
                // Likewise, a failed bool.TryParse leaves false rather than the default true.
                config.showTutorial = new ApplicationConfiguration().showTutorial;
            }

            return config;
        }
    }
}
