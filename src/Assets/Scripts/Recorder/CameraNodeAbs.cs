/*
 * Base for sensor nodes that capture images from a Unity camera and stream them as JPEG. Start
 * builds the camera from this key's map entry and rendering configuration, optionally loads
 * lens-distortion UV maps, and launches a background worker thread. A subclass supplies GetFrame
 * and sets newFrameEvent when a frame is ready. The worker then fetches that frame, encodes it at
 * sizeFinal and sends it with its session id, unless the sensor is already over its target
 * frequency. Update switches the camera off each frame unless renderOnDisplay is set.
 */
using System;
using System.Threading;
using Pngcs.Unity;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Experimental.Rendering;

public abstract class CameraNodeAbs : SensorNodeAbs
{
    protected CameraEntity cameraObj;
    public bool renderOnDisplay;

    protected RenderingConfiguration renderingConfiguration = new();

    /// <summary>
    /// Size the camera renders at. It becomes the physical camera's size when lens distortion is
    /// set up, while sizeFinal stays the map camera's size and is the size frames are encoded at.
    /// </summary>
    protected Rect sizeRect;
    protected Rect sizeFinal;

    protected Camera cameraComponent;

    private static readonly int LensMapU = Shader.PropertyToID("_LensMapU");
    private static readonly int LensMapV = Shader.PropertyToID("_LensMapV");

    protected Material distortionMaterial;
    protected GraphicsFormat colorFormat;

    /// <summary>
    /// A subclass sets this when a frame is ready. Being auto-reset, each Set wakes one WaitOne in
    /// the worker, and a wait that times out returns false.
    /// </summary>
    protected readonly AutoResetEvent newFrameEvent = new(false);

    private Thread worker;
    /// <summary>
    /// Written by OnDestroy on the main thread and read by the worker loop, hence volatile.
    /// </summary>
    private volatile bool destroyed;

    private readonly float farClippingPlane = 20.0F;
    private readonly DateTime epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    protected abstract Tuple<uint, Color32[]> GetFrame();

    protected void Start()
    {
        base.Start();
        var sMap = App.Settings.map;

        colorFormat = renderingConfiguration.Hdr ? GraphicsFormat.R16G16B16A16_SFloat : GraphicsFormat.R8G8B8A8_SRGB;

        // Leaves cameraObj null when the map has no camera for this key, in which case no Camera
        // is added below.
        sMap.Cameras.TryGetValue(this.key, out cameraObj);
        if (cameraObj != null)
        {
            renderingConfiguration = sMap.RenderingConfiguration.Get(this.key, renderingConfiguration);

            cameraComponent = gameObject.AddComponent<Camera>();
            var cameraData = gameObject.AddComponent<UniversalAdditionalCameraData>();

            cameraComponent.nearClipPlane = 0.04F;
            cameraComponent.cameraType = CameraType.Game;

            cameraComponent.allowHDR = renderingConfiguration.Hdr;
            cameraComponent.allowMSAA = renderingConfiguration.AntiAliasing;
            cameraComponent.allowDynamicResolution = false;
            if (renderingConfiguration.AntiAliasing)
            {
                cameraData.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                cameraData.antialiasingQuality = AntialiasingQuality.High;
            }

            if (renderingConfiguration.Hdr || renderingConfiguration.AntiAliasing)
            {
                cameraData.renderPostProcessing = true;
            }

            // Setting the clipping planes
            cameraComponent.farClipPlane = farClippingPlane;

            // Set rendering options
            cameraData.renderShadows = renderingConfiguration.Shadows;

            // Converting both sizes to float avoids integer division; for example, 640 by 480
            // gives 1.333 rather than 1.
            cameraComponent.aspect = Convert.ToSingle(cameraObj.Width) / Convert.ToSingle(cameraObj.Height);

            sizeRect = new Rect(0, 0, cameraObj.Width, cameraObj.Height);
            sizeFinal = new Rect(0, 0, cameraObj.Width, cameraObj.Height);

            if (!renderOnDisplay)
            {
                cameraComponent.targetDisplay = -1;
            }
            else
            {
                cameraComponent.targetDisplay = 7;
            }

            // Do not render certain layers even if they are enabled in the camera
            cameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("Mayor"));
            // NameToLayer returns -1 for an undefined layer name, and 1 << -1 in C# equals 1 <<
            // 31, so an undefined name clears bit 31 instead.
            cameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("Marker"));
            cameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("Gizmos"));
            cameraComponent.cullingMask &= ~(1 << LayerMask.NameToLayer("Cameraman"));

            sMap.PhysicalCameras.TryGetValue(this.key, out PhysicalCameraEntity pCamera);
            bool uvMapsProvided = (
                App.Settings.map.HasAsset(this.key, "lens_texture_u.png")
                && App.Settings.map.HasAsset(this.key, "lens_texture_v.png")
            );
            if (renderingConfiguration.LensDistortion)
            {
                // Distortion needs the physical camera entry, both U and V maps, and a LocalMap,
                // because LocalMap is what resolves the asset file paths here.
                if (pCamera != null && uvMapsProvided && App.Settings.map is LocalMap localMap)
                {
                    // VerticalFov is in radians; for example, 1.0 becomes about 57.3 degrees for
                    // fieldOfView.
                    cameraComponent.fieldOfView = pCamera.VerticalFov * Mathf.Rad2Deg;
                    sizeRect = new Rect(0, 0, pCamera.Width, pCamera.Height);

                    distortionMaterial = Resources.Load<Material>("Materials/LensDistortionMaterial");
                    Texture2D unityTextureMapU = PNG.Read(localMap.GetAssetFilePath(this.key, "lens_texture_u.png"));
                    Texture2D unityTextureMapV = PNG.Read(localMap.GetAssetFilePath(this.key, "lens_texture_v.png"));
                    distortionMaterial.SetTexture(LensMapU, unityTextureMapU);
                    distortionMaterial.SetTexture(LensMapV, unityTextureMapV);
                }
                else
                {
                    AppConsole.LogWarning(
                        $"The rendering configuration for camera '{this.key}' requires lens distortion but"
                        + $" either the information about the camera in the 'physical_camera' layer or the"
                        + $" UV maps are missing. Lens distortion will be disabled for this camera.");
                    // Clearing the flag in the live configuration makes capture code that reads it
                    // skip the distortion pass for this camera.
                    renderingConfiguration.LensDistortion = false;
                }
            }
        }

        // Start worker for image handling
        worker = new Thread(ImageWorkerFcn)
        {
            IsBackground = true,
        };

        // The worker starts even when no camera was found. IsBackground keeps it from holding the
        // process open at exit.
        worker.Start();
    }

    protected void Update()
    {
        if (renderOnDisplay)
        {
            // Renders on display so always in rendering
            return;
        }

        // Switching off comes before base.Update, so a CameraOn made during that call is not
        // undone until the next Update.
        CameraOff();
        base.Update();
    }

    protected void OnDestroy()
    {
        // Stop the image worker, then free its event
        destroyed = true;
        // Join waits until the loop sees destroyed, which takes at most one 100 ms wait plus any
        // encode in progress. Disposing the event only afterwards keeps the worker from waiting on
        // a disposed handle.
        worker?.Join();
        newFrameEvent.Dispose();
    }

    protected void CameraOff()
    {
        cameraComponent.targetTexture = null;
        cameraComponent.enabled = false;
    }

    protected void CameraOn(RenderTexture rTexture)
    {
        cameraComponent.targetTexture = rTexture;
        cameraComponent.enabled = true;
    }

    private void ImageWorkerFcn()
    {
        byte[] jpeg = null;
        // getEvent carries the previous WaitOne result, so GetFrame is called only after a signal
        // and not on the first pass.
        var getEvent = false;

        while (!App.IsShutdown() && !destroyed)
        {
            // Try to get processed frame
            if (getEvent)
            {
                var frame = GetFrame();
                if (frame != null)
                {
                    var sessionId = frame.Item1;
                    var c32Frame = frame.Item2;
                    // Encode into JPEG
                    try
                    {
                        jpeg = ImageConversion.EncodeArrayToJPG(c32Frame, colorFormat, (uint)sizeFinal.width, (uint)sizeFinal.height, 0, App.Settings.cameraJPEGQuality);
                    }
                    catch (Exception e)
                    {
                        AppConsole.LogError(e.Message);
                        // On failure jpeg stays null, so nothing is sent, and OpenGate is called
                        // just as GetFrame does for a failed request.
                        OpenGate();
                    }

                    if (jpeg != null)
                    {
                        // Send JPEG
                        SendCameraFrame(sessionId, ref jpeg);
                    }
                }

                // Clean it
                jpeg = null;
            }

            // The 100 ms timeout lets the loop recheck shutdown and destroyed even when no frames
            // arrive.
            getEvent = newFrameEvent.WaitOne(100);
        }
    }

    private void SendCameraFrame(uint sessionID, ref byte[] jpeg)
    {
        if (sensorInfo.stopwatch.IsRunning)
        {
            // Rate implied by the stopwatch's elapsed time: 50 ms gives 20 Hz, and 0 ms gives
            // float infinity. The frame is dropped when the updated rate would exceed the
            // configured frequency.
            var calculatedHz = 1000.0F / sensorInfo.stopwatch.ElapsedMilliseconds;
            if (sensorInfo.GetUpdatedFrequency(sensorInfo.currentFrequency, calculatedHz) > sensorInfo.frequency)
            {
                // Skip this frame
                return;
            }
        }

        var timestamp = (DateTime.UtcNow - epoch);
        DataOutConnector.SendBlob("sensor", key, sessionID, jpeg, timestamp.TotalSeconds);

        sensorInfo.AddMessage(jpeg.Length);
    }
}
