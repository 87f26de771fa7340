/*
 * Startup driver for a renderer process. Start reads launch options from the page URL query or,
 * failing that, the process command line, and requires a token. It then fills App.Settings from
 * the options, saved player preferences and editor overrides, and starts the control connector.
 * Update then walks a join sequence one status at a time: join the network, fetch a zipped
 * context, unpack it into a temporary maps folder, confirm readiness, start the data connectors
 * and load the "main" scene. Reply callbacks only store results and set the next status, and
 * Update acts on that status on a later frame.
 */
using UnityEngine;
using System;
using System.IO;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Dahomey.Cbor;
using UnityEngine.SceneManagement;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;
using Newtonsoft.Json;


public class AppLauncher : MonoBehaviour
{
    /// <summary>
    /// Start applies these after the command line when running in the editor, so a non-blank value
    /// here wins.
    /// </summary>
    [Header("Editor Only")]
    public string editorOnlyRendererID;
    public string editorOnlyEngineHostname;
    public bool editorOnlyProfiling = false;

    /// <summary>
    /// Panels in display order; UpdateLoadingScreen matches a step name against each panel's name
    /// and recolours that panel and the one after it.
    /// </summary>
    [Header("Loader")]
    public LoadingPanel[] loadingPanels;

    [System.Serializable]
    public struct LoadingPanel {
        public string name;
        public GameObject target;
    }

    /// <summary>
    /// One recognised option. Any of keys selects it, and the value is stored under dest.
    /// numArguments is how many values follow the key, with 0 making it a flag stored as true. A
    /// non-null defaultValue is stored when the key never appears.
    /// </summary>
    private class Argument
    {
        public readonly string[] keys;
        public readonly string dest;
        public readonly bool required;
        public readonly object defaultValue;
        public readonly int numArguments;

        public Argument(string[] keys, string dest, bool required=false, object defaultValue=null, int numArguments=1)
        {
            this.keys = keys;
            this.dest = dest;
            this.required = required;
            this.defaultValue = defaultValue;
            this.numArguments = numArguments;
        }
    }

    /// <summary>
    /// Start runs the value of such an option through float.TryParse and throws when it fails.
    /// </summary>
    private class FloatArgument : Argument
    {
        public FloatArgument(string[] keys, string dest, bool required=false, object defaultValue=null, int numArguments=1) :
            base(keys, dest, required, defaultValue, numArguments)
        { }
    }

    /// <summary>
    /// Start runs the value of such an option through int.TryParse and throws when it fails.
    /// </summary>
    private class IntArgument : Argument
    {
        public IntArgument(string[] keys, string dest, bool required=false, object defaultValue=null, int numArguments=1) :
            base(keys, dest, required, defaultValue, numArguments)
        { }
    }

    /// <summary>
    /// VerifyToken compares DeviceId with the lowercase hex SHA-256 of the machine id, unless
    /// IsStaff or IsSuperuser is true.
    /// </summary>
    private class TokenData
    {
        [JsonPropertyAttribute("device_id")]
        public string DeviceId { get; set; }
        [JsonPropertyAttribute("is_staff")]
        public bool IsStaff { get; set; }
        [JsonPropertyAttribute("is_subscribed")]
        public bool IsSubscribed { get; set; }
        [JsonPropertyAttribute("is_superuser")]
        public bool IsSuperuser { get; set; }
        [JsonPropertyAttribute("subscription_exp")]
        public string SubscriptionExp { get; set; }
    }

    /// <summary>
    /// VerifyToken reads Exp in the "yyyy-MM-dd/HH:mm" format and compares it with the current UTC
    /// time.
    /// </summary>
    private class Token
    {
        [JsonPropertyAttribute("data")]
        public TokenData Data { get; set; }
        [JsonPropertyAttribute("exp")]
        public string Exp { get; set; }
        [JsonPropertyAttribute("scope")]
        public string[] Scope { get; set; }
        [JsonPropertyAttribute("uid")]
        public int Uid { get; set; }
    }

    // Converts the arguments of the page URL into command-line arguments.
    private string[] ParseWebGLURLArguments()
    {
        // Arguments to be returned.
        var args = new List<string>();

        // Check if the current url has arguments.
        string url = Application.absoluteURL;
        // Only the text after the first '?' is read. With no query the result stays empty, and
        // Start falls back to the process command line.
        if(url != null && url != "" && url.Contains("?"))
        {
            // Split the url by `?`, go right.
            int qmarkIndex = url.IndexOf("?");
            // Example: "?e=host1&profiler&x=1" splits into "e=host1", "profiler" and "x=1". The
            // unknown key x is dropped, giving ["--engine-hostname", "host1", "--profiler"].
            string[] url_args = url[(qmarkIndex+1)..url.Length].Split("&");
            foreach(string url_arg in url_args)
            {
                // Empty pieces, from "&&" or a trailing '&', are skipped.
                if (url_arg != "")
                {
                    // Split url argument into key:value
                    string[] url_keyVal = url_arg.Split("=");

                    // Get key.
                    string key = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(url_keyVal[0]);

                    // Take care of weird encodings.
                    string cmdline_arg = null;
                    // Short and underscore spellings map to the same long option names that the
                    // option table in Start matches.
                    if (
                        key == "id" ||
                        key == "renderer-id" ||
                        key == "renderer_id"
                    ) cmdline_arg = "--renderer-id";
                    else if (
                        key == "k" ||
                        key == "key" ||
                        key == "renderer-key" ||
                        key == "renderer_key"
                    ) cmdline_arg = "--renderer-key";
                    else if (
                        key == "e" ||
                        key == "engine-hostname" ||
                        key == "engine_hostname" 
                    ) cmdline_arg = "--engine-hostname";
                    else if (
                        key == "profiler"
                    ) cmdline_arg = "--profiler";
                    else if (
                        key == "tutorial"
                    ) cmdline_arg = "--tutorial";
                    else if (
                        key == "token"
                    ) cmdline_arg = "--token";


                    if (cmdline_arg != null)
                    {
                        args.Add(cmdline_arg);
                        // A key with no '=' or an empty value adds only the option name. Only the
                        // text between the first and second '=' becomes the value.
                        if (url_keyVal.Length > 1 && url_keyVal[1] != "")
                        {
                            string val = UnityEngine.Networking.UnityWebRequest.UnEscapeURL(url_keyVal[1]);
                            args.Add(val);
                        }
                    }
                }
            }
        }

        return args.ToArray();    
    }

    /// <summary>
    /// Start reads this table in order. Renderer ID, key and token have no default and stay unset
    /// when absent. Engine hostname falls back to "localhost", and both flags default to false.
    /// </summary>
    private readonly List<Argument> arguments = new List<Argument>{
        new Argument(new string[] {"-id", "--renderer-id"}, "renderer_id", required:false),
        new Argument(new string[] {"-k", "--key", "--renderer-key"}, "renderer_key", required:false),
        new Argument(new string[] {"-e", "--engine-hostname"}, "engine_hostname", required:false, defaultValue:"localhost"),
        new Argument(new string[] {"--profiler"}, "profiler", required:false, defaultValue:false, numArguments:0),
        new Argument(new string[] {"--tutorial"}, "tutorial", required:false, defaultValue:false, numArguments:0),
        new Argument(new string[] {"--token"}, "token", required:false),
    };

    void Start()
    {
        // Subscribed first, so closing the window goes through OnQuitWindowPressed even when
        // startup stops early.
        Application.wantsToQuit += OnQuitWindowPressed;

        // Create map to store parsed arguments.
        var parsed = new TypedDictionary();

        // Parse command line arguments.
        var cmdline_args = ParseWebGLURLArguments();
        // URL and process options are never merged: any recognised URL key makes the process
        // arguments ignored.
        if (cmdline_args.Length == 0)
            cmdline_args = System.Environment.GetCommandLineArgs();

        AppConsole.LogInfo("Arguments:");
        // Each option scans the whole argument array. The same key twice, or two aliases of one
        // option, therefore throws "Argument conflict".
        foreach (Argument arg in arguments)
        {
            string allkeys = string.Join("/", arg.keys);
            bool found = false;
            // The bound leaves room for the option's values. With 5 arguments and numArguments 1,
            // the last index checked is 3, so a key in last place with nothing after it is not
            // matched.
            for (int i = 0; i < cmdline_args.Length - arg.numArguments; i++)
            {
                if (arg.keys.Contains(cmdline_args[i]))
                {
                    if (parsed.Has(arg.dest))
                        throw new System.ApplicationException("Argument conflict: " + allkeys);
                    object value;
                    // A one-value option takes the next entry as it stands, even if it looks like
                    // another option.
                    if (arg.numArguments == 0)
                        value = true;
                    else if (arg.numArguments == 1)
                        value = cmdline_args[i + 1];
                    else
                        value = cmdline_args.Skip(i).Take(arg.numArguments).ToArray();

                    if (arg is FloatArgument)
                    {
                        if (float.TryParse((string) value, out float f))
                            value = f;
                        else 
                            throw new System.ArgumentException($"Argument {arg} must be a floating-point " + "number");
                    }
                    else if (arg is IntArgument)
                    {
                        if (int.TryParse((string) value, out int n))
                            value = n;
                        else 
                            throw new System.ArgumentException($"Argument {arg} must be an integer");
                    }

                    parsed.Set(arg.dest, value);
                    // Only the logged copy is masked; parsed keeps the full token. Example:
                    // "a-bc-def" logs as "a-bc-***", and a value with fewer than three
                    // dash-separated parts is starred in full.
                    if (arg.dest == "token") {
                        // hide token to logs
                        var parts = ((string) value).Split("-");
                        if (parts.Length > 2)
                            parts[2] = new string('*', parts[2].Length);
                        else
                            parts = new string[] { new string('*', ((string) value).Length) };
                        value = string.Join("-", parts);
                    }
                    AppConsole.LogInfo($"\t{arg.dest}: {value}");
                    found = true;
                }
            }

            // Defaults fill only options that were not found, and the required check runs after
            // them.
            if (arg.defaultValue != null && !found)
            {
                parsed.Set(arg.dest, arg.defaultValue);
                found = true;
            }

            if (arg.required && !found)
                throw new System.ApplicationException("Argument " + allkeys + " is required.");
        }

        // Store any settings we need.
        if (parsed.Get<string>("token", null) == null)
        {
            // Without a token the launch stops here: settings stay unfilled and the control
            // connector is never started.
            AppConsole.LogError("Obrinex Token was not provided.");
            App.Shutdown();
            return;
        }

        // These stay null when not given, except engine hostname, which has the "localhost"
        // default.
        App.Settings.rendererID = parsed.Get<string>("renderer_id", null);
        App.Settings.rendererKey = parsed.Get<string>("renderer_key", null);
        App.Settings.engineHostname = parsed.Get<string>("engine_hostname", null);

        App.Settings.tutorial = parsed.Get<bool>("tutorial", false);
        T2Profiler.enabled = parsed.Get<bool>("profiler", false);

        // Display and camera settings come from saved player preferences, with App.Settings
        // defaults for keys never saved.
        App.Settings.targetFrameRate = PlayerPrefs.GetInt("targetFrameRate", App.Settings.DefaultTargetFrameRate);
        App.Settings.quality = PlayerPrefs.GetString("quality", App.Settings.DefaultQuality);
        App.Settings.cameraJPEGQuality = PlayerPrefs.GetInt("cameraJPEGQuality", App.Settings.DefaultCameraJPEGQuality);
        App.Settings.mouseSensitivity = PlayerPrefs.GetInt("mouseSensitivity", App.Settings.DefaultMouseSensitivity);
        App.Settings.firstPersonViewFieldOfView = PlayerPrefs.GetInt("firstPersonViewFieldOfView", App.Settings.DefaultFirstPersonViewFieldOfView);
        App.Settings.thirdPersonViewFieldOfView = PlayerPrefs.GetInt("thirdPersonViewFieldOfView", App.Settings.DefaultThirdPersonViewFieldOfView);
        App.Settings.birdViewFieldOfView = PlayerPrefs.GetInt("birdViewFieldOfView", App.Settings.DefaultBirdViewFieldOfView);

        // Initialize status variables.
        QualitySettings.vSyncCount = 0;
        // vSync is turned off first because Unity ignores targetFrameRate while vSync is on.
        Application.targetFrameRate = App.Settings.targetFrameRate;

        // Map of editor presets
        // If it's Editor and the value is set, it overrides the command line.
        if (Application.isEditor)
        {
            // Blank or whitespace-only editor fields leave the command-line value in place.
            if (editorOnlyRendererID != null && editorOnlyRendererID.Trim().Length > 0)
                App.Settings.rendererID = editorOnlyRendererID;

            // This has to come before ControlOutConnector.Start, which builds its address from
            // engineHostname.
            if (editorOnlyEngineHostname != null && editorOnlyEngineHostname.Trim().Length > 0)
                App.Settings.engineHostname = editorOnlyEngineHostname;

            // Boolean switches from the UI
            T2Profiler.enabled = editorOnlyProfiling;
        }

        // Everything needed for launching has been loaded.
        ControlOutConnector.Start();
    }

    /// <summary>
    /// Expects a dash-separated token whose second part is Base58 (Bitcoin alphabet) JSON and whose
    /// third part is a signature over those bytes. It checks the ECDSA signature with SHA-1 against
    /// the embedded public key, then parses the JSON. Users who are neither staff nor superuser
    /// also need a matching device id, the subscribed flag and an unexpired Exp. Each failure logs,
    /// calls App.Shutdown and returns before any later check. A token with fewer than three parts
    /// throws instead.
    /// </summary>
    void VerifyToken(string tokenString)
    {
        var parts = tokenString.Split("-");
        var dataBytes = SimpleBase.Base58.Bitcoin.Decode(parts[1]).ToArray();
        var signatureBytes = SimpleBase.Base58.Bitcoin.Decode(parts[2]).ToArray();
        var keyReader = new PemReader(new StringReader(
@"-----BEGIN PUBLIC KEY-----
        MEkwEwYHKoZIzj0CAQYIKoZIzj0DAQEDMgAEHIqMBPGB2tzRgrMKhQSkEiKQ317qmsEAqq1
        CS86oV1vjHYVq6FLvtnDsuWzbW2Nz
        -----END PUBLIC KEY-----"));
        var key = (ECPublicKeyParameters)keyReader.ReadObject();
        // PLAIN-ECDSA expects the signature as raw r and s values concatenated, not DER-encoded.
        var verifier = SignerUtilities.GetSigner("SHA-1withPLAIN-ECDSA");
        verifier.Init(false, key);
        verifier.BlockUpdate(dataBytes, 0, dataBytes.Length);
        if (!verifier.VerifySignature(signatureBytes))
        {
            AppConsole.LogError("Obrinex Token is invalid.");
            App.Shutdown();
            return;
        }
        var tokenDataString = Encoding.UTF8.GetString(dataBytes);
        var launchToken = JsonConvert.DeserializeObject<Token>(tokenDataString);
        if (launchToken == null)
        {
            AppConsole.LogError("Obrinex Token is 'null'.");
            App.Shutdown();
            return;
        }
        var dataJson = launchToken.Data;
        if (dataJson == null)
        {
            AppConsole.LogError("Obrinex Token data is 'null'.");
            App.Shutdown();
            return;
        }
        if (!dataJson.IsStaff && !dataJson.IsSuperuser)
        {
            // Reads the first line of /etc/machine-id, so this branch throws where that file does
            // not exist.
            var machineId = File.ReadAllLines("/etc/machine-id")[0];
            var bytes = Encoding.UTF8.GetBytes(machineId);
            var mid = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(bytes)).Replace("-", "").ToLower();
            if (dataJson.DeviceId != mid)
            {
                AppConsole.LogError("Device limit exceeded.");
                App.Shutdown();
                return;
            }

            if (!dataJson.IsSubscribed)
            {
                AppConsole.LogError("User is not subscribed to Obrinex Plus.");
                App.Shutdown();
                return;
            }
            // ParseExact gives a time of unspecified kind, and comparing it with UtcNow treats Exp
            // as UTC. Text that does not match the format throws.
            DateTime expiryDate = DateTime.ParseExact(launchToken.Exp, "yyyy-MM-dd/HH:mm", CultureInfo.InvariantCulture);
            if (DateTime.UtcNow > expiryDate)
            {
                AppConsole.LogError("Subscription to Obrinex Plus has expired.");
                App.Shutdown();
                return;
            }
        }
    }

    /// <summary>
    /// Panels before the target get a white image. The target gets a white image on success or dark
    /// red on failure, and its text turns light grey. The panel right after the target also gets
    /// light-grey text, then the loop returns and later panels are untouched. Example: panels
    /// initialization, join, context with target "join" failed gives initialization white, join red
    /// and context grey text. An unknown target only whitens every image.
    /// </summary>
    void UpdateLoadingScreen(string target, bool success)
    {
        bool last = false;
        var success_color = Colors.GetColor("#C8C8C8");
        var failure_color = Colors.GetColor("#9D0000");
        foreach (var pair in loadingPanels)
        {
            if (last)
            {
                pair.target.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().color = success_color;
                return;
            }
                    
            pair.target.GetComponent<UnityEngine.UI.Image>().color = Color.white;
            if (pair.name == target)
            {
                pair.target.GetComponent<UnityEngine.UI.Image>().color = success ? Color.white : failure_color;
                pair.target.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().color = success_color;
                last = true;
            }

        }
    }

    /////////////////////
    // Joining Sequence
    /////////////////////

    void OnNetworkJoined(string _, string key, byte[] data)
    {
        // Runs on the control connector's thread and only records settings and status. Any other
        // key leaves the status at JOINING.
        switch (key)
        {
            case "joined":
            {
                AppConsole.LogInfo("JOINING: The engine sent us the network description.");
                var network = Cbor.Deserialize<NetworkJoined>(data);
                // The engine's id replaces the one from the options and goes into every later
                // request.
                App.Settings.rendererID = network.Id;
                foreach (var endpoint in network.Endpoints)
                {
                    AppConsole.LogDebug($"Received description for network endpoint " +
                                        $"{endpoint.Type}: '{endpoint.GetURI()}'");

                    // Endpoints of other types are only logged. A later endpoint of the same type
                    // overwrites an earlier one.
                    switch (endpoint.Type)
                    {
                        case "data_in":
                            App.Settings.dataIn = endpoint;
                            break;
                        case "data_out":
                            App.Settings.dataOut = endpoint;
                            break;
                    }
                }
                App.status = App.AppStatus.JOINED;
                break;
            }
            case "full":
            {
                AppConsole.LogInfo("REJECTED: The engine reports that the network is full.");
                // REJECTED stays in place, and Update keeps marking the join panel as failed on
                // every frame.
                App.status = App.AppStatus.REJECTED;
                break;
            }
            case "unauthenticated":
            {
                AppConsole.LogInfo("REJECTED: The engine reports that a key is needed.");
                App.status = App.AppStatus.REJECTED;
                break;
            }
        }
    }

    void JoinNetwork()
    {
        // send JOIN message
        var request = new NetworkJoin()
        {
            Id = App.Settings.rendererID,
            Key = App.Settings.rendererKey,
            Role = NetworkUser.RENDERER,
            Location = System.Environment.MachineName
        };
        byte[] data = request.Serialize();
        ControlOutConnector.SendAsync("network", "join", data, OnNetworkJoined);
        // SendAsync returns before any reply, and leaving LOADED here stops Update from sending a
        // second join on the next frame.
        App.status = App.AppStatus.JOINING;
    }

    void OnContext(string _, string key, byte[] data)
    {
        if (key == "set")
        {
            var response = Cbor.Deserialize<ContextResponse>(data);
            App.context = response.Data;
            App.Settings.mapName = response.Name;
            App.status = App.AppStatus.CONTEXT_DOWNLOADED;
        }
    }

    void GetContext()
    {
        var request = new ContextRequest()
        {
            Id = App.Settings.rendererID
        };
        byte[] data = request.Serialize();
        ControlOutConnector.SendAsync("context", "get", data, OnContext);
        // Leaving JOINED stops Update from requesting the context again while the reply is
        // pending.
        App.status = App.AppStatus.WAITING_FOR_CONTEXT;
    }

    void UnpackContext()
    {
        // Each call uses a fresh random folder, so extraction never meets files from earlier runs,
        // which ZipFile.ExtractToDirectory would refuse to overwrite.
        string path = Path.Combine(Path.GetTempPath(), "duckiematrix", Path.GetRandomFileName());
        Directory.CreateDirectory(path);

        string contextArchive = Path.Combine(path, "context.zip");
        using (FileStream stream = new FileStream(contextArchive, FileMode.Create))
            stream.Write(App.context, 0, App.context.Length);

        // The layout is <temp>/<random>/maps/<mapName>. mapsLocation points at maps, so the map is
        // later found by its name.
        string mapsDir = Path.Combine(path, "maps"),
               mapDir = Path.Combine(mapsDir, App.Settings.mapName);

        AppConsole.LogDebug($"Temporary directory is: {mapsDir}");

        Directory.CreateDirectory(mapsDir);
        Directory.CreateDirectory(mapDir);
        ZipFile.ExtractToDirectory(contextArchive, mapDir);

        App.Settings.mapSource = App.MapSource.LOCAL_FILESYSTEM;
        App.Settings.mapsLocation = mapsDir;

        // Unpacking is synchronous, so the next frame already moves on to ConfirmNetworkReady.
        App.status = App.AppStatus.CONTEXT_UNPACKED;
    }

    void OnNetworkReady(string _, string key, byte[] data)
    {
        // Any key other than "ready" counts as a rejection.
        if (key == "ready")
        {
            App.status = App.AppStatus.INITIALIZING;
        } else {
            AppConsole.LogError("An error occurred while confirming the render role"
                              + " with the engine.");
            App.status = App.AppStatus.REJECTED;
        }
    }

    void ConfirmNetworkReady()
    {
        var request = new NetworkReady()
        {
            Id = App.Settings.rendererID,
            Key = App.Settings.rendererKey,
            Role = NetworkUser.RENDERER
        };
        var data = request.Serialize();
        ControlOutConnector.SendAsync("network", "ready", data, OnNetworkReady);
        // Leaving CONTEXT_UNPACKED stops Update from sending the ready request twice.
        App.status = App.AppStatus.WAITING_FOR_READY;
    }

    IEnumerator LoadMainSceneAsync()
    {
        // Start loading the 'main' scene asynchronously.
        var asyncLoad = SceneManager.LoadSceneAsync("main");

        // Wait until it has loaded.
        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    void Update()
    {
        // Once shutdown has begun, neither the join steps nor Escape handling run here.
        if (App.IsShutdown())
            return;

        // Escape pressed, shut down the app.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            App.Shutdown();
            return;
        }

        // Each case moves the status on within the same frame, so every step runs once. REJECTED
        // is the exception and repaints on every frame.
        switch (App.status)
        {
            case App.AppStatus.LOADED:
                UpdateLoadingScreen("initialization", true);
                JoinNetwork();
                break;
            case App.AppStatus.JOINED:
                UpdateLoadingScreen("join", true);
                GetContext();
                break;
            case App.AppStatus.REJECTED:
                UpdateLoadingScreen("join", false);
                break;
            case App.AppStatus.CONTEXT_DOWNLOADED:
                UpdateLoadingScreen("context", true);
                UnpackContext();
                break;
            case App.AppStatus.CONTEXT_UNPACKED:
                UpdateLoadingScreen("unpack", true);
                ConfirmNetworkReady();
                break;
            case App.AppStatus.INITIALIZING:
                UpdateLoadingScreen("duckie", true);
                DataOutConnector.Start();
                DataInConnector.Start();
                // Set before the coroutine starts, so the next frame neither restarts the
                // connectors nor loads the scene again.
                App.status = App.AppStatus.INITIALIZED;
                StartCoroutine(LoadMainSceneAsync());
                break;
        }
    }

    /// <summary>
    /// Unity quits only when this returns true. A first close request is cancelled and starts the
    /// app's own shutdown. Once the status is SHUTTING_DOWN or a later value in enum order, the
    /// close goes through.
    /// </summary>
    private static bool OnQuitWindowPressed()
    {
        // App shutdown triggered by `Escape` press?
        if (App.status >= App.AppStatus.SHUTTING_DOWN)
        {
            return true;
        }
        // canceled from editor X button or `Escape` was pressed:
        // begin app shutdown, blocking editor shutdown
        App.Shutdown();
        return false;
    }
}
