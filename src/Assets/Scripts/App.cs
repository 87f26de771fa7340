/*
 * Process-wide static state for the app: a lifecycle status, runtime settings, parameters for the
 * Mayor avatar, a table of Unity layer names and the current session data. Scene loaders write the
 * settings and move status to INITIALIZED, then act once status reaches READY. Shutdown and the
 * two status checks rely on the numeric order of AppStatus.
 */
using System.Collections.Generic;
using UnityEngine;

public static class App
{
    /// <summary>
    /// The numeric values carry meaning: IsShutdown compares with &gt;=, so every value from
    /// SHUTTING_DOWN (100) upward counts as shut down. Any new status must be placed in this order.
    /// </summary>
    public enum AppStatus
    {
        LOADED = 0,
        JOINED = 1,
        JOINING = 2,
        REJECTED = 3,
        WAITING_FOR_CONTEXT = 4,
        CONTEXT_DOWNLOADED = 5,
        CONTEXT_UNPACKED = 6,
        WAITING_FOR_READY = 7,
        INITIALIZING = 9,
        INITIALIZED = 10,
        READY = 20,
        SHUTTING_DOWN = 100,
        LEAVING_NETWORK = 101,
        UNPLUGGED = 102,
        TERMINATED = 110
    };

    public enum MapSource
    {
        LOCAL_FILESYSTEM,
        REMOTE_HTTP,
        BAKED_RESOURCES
    }

    public enum PointOfView
    {
        FIRST_PERSON,
        THIRD_PERSON
    }

    /// <summary>
    /// NONE (-2) is the starting value of Settings.currentView.
    /// </summary>
    public enum View
    {
        NONE = -2,
        PASSIVE = -1,
        SPECTATOR = 0,
        MAYOR = 1,
        AVIATOR = 2,
        DRIVER = 3,
        LABORATORY = 4
    }

    /// <summary>
    /// UNKNOWN (-1) is the default for Settings.engineMode.
    /// </summary>
    public enum EngineMode
    {
        UNKNOWN = -1,
        REALTIME = 0,
        GYM = 1
    }

    public static class Settings
    {
        public static bool tutorial = false;

        public static bool interactive = false;

        public static bool debug = false;

        public static Map map;

        public static Transform origin;

        public static Bounds worldBounds;

        public static MapSource mapSource = MapSource.LOCAL_FILESYSTEM;

        public static string mapName;

        public static string rendererID;

        public static string rendererKey;

        public static string mapsLocation;

        public static int targetFrameRate;

        public static string quality;

        public static int cameraJPEGQuality;

        public static NetworkEndpoint dataIn;

        public static NetworkEndpoint dataOut;

        public static int mouseSensitivity;

        public static int firstPersonViewFieldOfView;

        public static int thirdPersonViewFieldOfView;

        public static int birdViewFieldOfView;

        /// <summary>
        /// The readonly modifier fixes only the reference, so the set's contents can still change.
        /// Adding a robot that is already present has no effect.
        /// </summary>
        public static readonly HashSet<string> assignedRobots = new HashSet<string>();

        public static View currentView = View.NONE;

        /// <summary>
        /// These Default values are mutable statics, not constants, so code can change them at
        /// runtime.
        /// </summary>
        public static int DefaultTargetFrameRate = 60;

        public static string DefaultQuality = "High";

        public static int DefaultCameraJPEGQuality = 75;

        /// <summary>
        /// Negative, meaning downward. Mayor.AccelerationY reads this value when it is initialized.
        /// </summary>
        public static float gravity = -9.81f;

        public static class Keys
        {
            public static KeyCode forward = KeyCode.W;

            public static KeyCode left = KeyCode.A;

            public static KeyCode backward = KeyCode.S;

            public static KeyCode right = KeyCode.D;

            public static KeyCode changePointOfView = KeyCode.C;

            public static KeyCode changeCameraView = KeyCode.V;

            public static KeyCode mountDismountVehicle = KeyCode.E;

            public static KeyCode reset = KeyCode.R;

            public static KeyCode enterLaboratory = KeyCode.F;
        }

        /// <summary>
        /// By default the engine is reached on the loopback address, at the ports declared below.
        /// </summary>
        public static string engineHostname = "127.0.0.1";

        public static int connectorControlOutPort = 7502;

        public static int connectorWebSocketControlOutPort = 7503;

        public static int connectorWebSocketDataInPort = 7504;

        public static int connectorWebSocketDataOutPort = 7505;

        public static EngineMode engineMode = EngineMode.UNKNOWN;

        public static int DefaultMouseSensitivity = 3;

        public static int DefaultFirstPersonViewFieldOfView = 60;

        public static int DefaultThirdPersonViewFieldOfView = 80;

        public static int DefaultBirdViewFieldOfView = 60;

    }

    public static class Mayor
    {
        public static GameObject gameObject;

        public static RobotVehicleAbs ride;

        public static float walkingSpeed = 0.5f;

        public static float DragY = 8.81f;

        /// <summary>
        /// This static initializer runs once, so with the defaults the value is 8.81 + (-9.81) =
        /// -1.0. Changing gravity or DragY later does not update it.
        /// </summary>
        public static float AccelerationY = DragY + Settings.gravity;

        /// <summary>
        /// 0.033333335 s is about 1/30 s, roughly 30 commands per second.
        /// </summary>
        public static float publishCommandEverySecs = 0.033333335f;

        public static PointOfView pointOfView = PointOfView.THIRD_PERSON;
    }

    /// <summary>
    /// Maps layer names to Unity layer indices. Reading a name that is not listed with the indexer
    /// throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<string, int> unityLayers = new Dictionary<string, int> {
        // Use this layer to prevent raypinting
        { "No Sun", 3 },
        { "Ground", 6 },
        { "Calibration", 7 },
        { "CalibrationReal", 8 },
        { "Mayor", 9 },
        { "Robot", 10 },
        { "MayorIgnoreCollision", 11 },
        { "Marker", 12 },
        { "Gizmos", 13 },
        { "Cameraman", 14 },
        { "Elements", 15 },
    };

    // For ObriNex...
    public static SessionManager sessionManager = null;

    // The status of the application
    public static AppStatus status = AppStatus.LOADED;

    // Context data obtained after joining to the network
    public static byte[] context = null;

    // Identifier of this session is current running, 0 equals to no session
    public static uint sessionID = 0;

    /// <summary>
    /// Status is set before the "exit" scene starts loading asynchronously, so IsShutdown already
    /// returns true while the load is still in progress.
    /// </summary>
    public static void Shutdown()
    {
        status = AppStatus.SHUTTING_DOWN;
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("exit");
    }

    public static bool IsShutdown()
    {
        // True for SHUTTING_DOWN, LEAVING_NETWORK, UNPLUGGED and TERMINATED, because all four are
        // 100 or more.
        return status >= AppStatus.SHUTTING_DOWN;
    }

    public static bool IsTerminated()
    {
        // Unlike IsShutdown, this is true only for the final TERMINATED state.
        return status == AppStatus.TERMINATED;
    }
}
