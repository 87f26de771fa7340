/*
 * Captures one frame from this node's camera each time the gate opens. OnGateOpen hands
 * textureRect to CameraOn. When the pipeline finishes that camera, OnEndCameraRendering can run
 * the distortion material into textureDist. It then reads the result into canvas, publishes it in
 * frameRaw, sets newFrameEvent and calls CameraOff. GetFrame pairs the latest pixels with the
 * session id, or returns null before the first capture.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

public class CameraNodeSync : CameraNodeAbs
{
    private RenderTexture textureRect;
    private RenderTexture textureDist;
    private Texture2D canvas;

    public Color32[] frameRaw;

    protected void Start()
    {
        base.Start();

        // The pipeline raises this event for every camera it renders, so OnEndCameraRendering must
        // filter on cameraComponent, and OnDestroy unsubscribes.
        RenderPipelineManager.endCameraRendering += OnEndCameraRendering;

        textureRect = new RenderTexture((int)sizeRect.width, (int)sizeRect.height, 24, colorFormat);
        textureDist = new RenderTexture((int)sizeFinal.width, (int)sizeFinal.height, 24, colorFormat);
        canvas = new Texture2D((int)sizeFinal.width, (int)sizeFinal.height, colorFormat, 0, TextureCreationFlags.None);

        textureRect.antiAliasing = 2;
        textureDist.antiAliasing = 2;
    }

    protected void OnDestroy()
    {
        RenderPipelineManager.endCameraRendering -= OnEndCameraRendering;
        base.OnDestroy();
        textureRect.Release();
        textureDist.Release();
    }

    void OnEndCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (camera != cameraComponent)
            return;

        RenderTexture sceneTexture = renderingConfiguration.LensDistortion ? textureDist : textureRect;

        // ReadPixels copies from whichever render texture is active, so the previous one is saved
        // here and restored right after the read.
        var current = RenderTexture.active;
        if (renderingConfiguration.LensDistortion)
            Graphics.Blit(textureRect, textureDist, distortionMaterial, 0);
        RenderTexture.active = sceneTexture;
        canvas.ReadPixels(sizeFinal, 0, 0, false);
        RenderTexture.active = current;

        frameRaw = canvas.GetPixels32();
        newFrameEvent.Set();

        CameraOff();
    }

    protected override void OnGateOpen()
    {
        CameraOn(textureRect);
    }

    protected override System.Tuple<uint, Color32[]> GetFrame()
    {
        if (frameRaw == null)
            return null;

        return new System.Tuple<uint, Color32[]>(App.sessionID, frameRaw);
    }
}
