/*
 * Captures camera frames through asynchronous GPU readback using a fixed pool of request slots.
 * OnGateOpen points the camera at a free slot's texture, queues a readback into the shared frame
 * array, and moves the slot to activeRequests. The readback callback copies the pixels into the
 * slot and sets newFrameEvent. The worker thread calls GetFrame, which hands back the oldest
 * slot's pixels once they are ready, or recycles the slot on error, and returns slots to
 * freeRequests. frameLock guards the shared array among the main thread, the callbacks and
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

/// <summary>
/// One pool slot. hasData marks copied pixels, hasErrors marks a failed or disposed readback, and
/// frameRaw is a managed buffer kept across reuses.
/// </summary>
public class CameraFrameRequest
{
    public bool hasData;
    public bool processed;
    public bool hasErrors;
    public uint sessionID;
    public readonly RenderTexture textureRect;
    public readonly RenderTexture textureDist;
    public Color32[] frameRaw;

    public CameraFrameRequest(Rect sizeRect, Rect sizeFinal, GraphicsFormat cFormat)
    {
        // Both textures get a 24-bit depth buffer and 2x MSAA. textureRect uses the render size
        // and textureDist uses the final output size.
        textureRect = new RenderTexture((int)sizeRect.width, (int)sizeRect.height, 24, cFormat);
        textureDist = new RenderTexture((int)sizeFinal.width, (int)sizeFinal.height, 24, cFormat);
        textureRect.antiAliasing = 2;
        textureDist.antiAliasing = 2;
    }

    public void Clean()
    {
        hasData = false;
        processed = false;
        hasErrors = false;
        sessionID = 0;
    }

    public void Acquire(uint sessID)
    {
        sessionID = sessID;
    }

    public void Release()
    {
        processed = true;
    }

    public void OnAsyncRequestCompleted(ref NativeArray<Color32> frame, AsyncGPUReadbackRequest req)
    {
        if (req.hasError)
        {
            hasErrors = true;
            return;
        }

        if (frame.Length == 0)
        {
            return;
        }

        // The buffer is reallocated only when the pixel count changes; for example, a 640 by 480
        // frame keeps reusing one 307200-element array.
        if (frameRaw == null || frame.Length != frameRaw.Length)
        {
            frameRaw = new Color32[frame.Length];
        }

        frame.CopyTo(frameRaw);
        hasData = true;
    }
}

public class CameraNodeAsync : CameraNodeAbs
{
    /// <summary>
    /// Three slots cap how many captures can be in flight; when all are active, OnGateOpen does
    /// nothing.
    /// </summary>
    protected readonly CameraFrameRequest[] requestsPool = new CameraFrameRequest[3];
    protected readonly Queue<CameraFrameRequest> freeRequests = new();
    protected readonly Queue<CameraFrameRequest> activeRequests = new();
    /// <summary>
    /// One native array receives every readback. It is sized cameraObj.Width by Height, which
    /// matches the texture read in both paths.
    /// </summary>
    private NativeArray<Color32> frame;
    private readonly System.Object frameLock = new();

    protected void Start()
    {
        // base.Start must run first so that cameraObj, sizeRect, sizeFinal and colorFormat are
        // set. Any existing array is disposed before reallocation so the Persistent allocation is
        // not leaked.
        base.Start();
        lock (frameLock)
        {
            var frameSize = (int)(cameraObj.Width * cameraObj.Height);
            if (frame.IsCreated)
            {
                frame.Dispose();
            }
            frame = new NativeArray<Color32>(frameSize, Allocator.Persistent);
        }
        // Create [requestsPool.Length] render/dist texture pairs and put them in the buffer
        for (var i = 0; i < requestsPool.Length; i++)
        {
            requestsPool[i] = new CameraFrameRequest(sizeRect, sizeFinal, colorFormat);
            freeRequests.Enqueue(requestsPool[i]);
        }
    }

    protected override void OnGateOpen()
    {
        // Check if there are free resources
        if (freeRequests.Count <= 0)
        {
            return;
        }

        // There are free resources, so getting it
        CameraFrameRequest request;
        // Count is checked without the lock, but only this method dequeues from freeRequests.
        lock (freeRequests)
        {
            request = freeRequests.Dequeue();
        }
        // Stamps the slot with the current session id, which GetFrame later returns with the
        // pixels.
        request.Acquire(App.sessionID);
        CameraOn(request.textureRect);

        if (renderingConfiguration.LensDistortion)
        {
            var oldRenderTexture = RenderTexture.active;
            Graphics.Blit(request.textureRect, request.textureDist, distortionMaterial);
            RenderTexture.active = oldRenderTexture;
            lock (frameLock)
            {
                // The callback rechecks IsCreated under frameLock because OnDestroy may have
                // disposed the array. A missing or disposed array marks the slot as failed, so
                // GetFrame recycles it.
                AsyncGPUReadback.RequestIntoNativeArray(ref frame, request.textureDist, 0, readbackRequest =>
                {
                    var eventSet = false;
                    lock (frameLock)
                    {
                        if (!frame.IsCreated)
                        {
                            request.hasErrors = true;
                        }
                        else
                        {
                            try
                            {
                                request.OnAsyncRequestCompleted(ref frame, readbackRequest);
                                eventSet = true;
                            }
                            catch (System.ObjectDisposedException)
                            {
                                request.hasErrors = true;
                            }
                        }
                    }
                    if (eventSet)
                    {
                        newFrameEvent.Set();
                    }

                });
            }
        }
        else
        {
            lock (frameLock)
            {
                AsyncGPUReadback.RequestIntoNativeArray(ref frame, request.textureRect, 0, readbackRequest =>
                {
                    var eventSet = false;
                    lock (frameLock)
                    {
                        if (!frame.IsCreated)
                        {
                            request.hasErrors = true;
                        }
                        else
                        {
                            try
                            {
                                request.OnAsyncRequestCompleted(ref frame, readbackRequest);
                                eventSet = true;
                            }
                            catch (System.ObjectDisposedException)
                            {
                                request.hasErrors = true;
                            }
                        }
                    }
                    if (eventSet)
                    {
                        newFrameEvent.Set();
                    }
                });
            }
        }

        // Use request
        lock (activeRequests)
        {
            // activeRequests keeps request order, so frames leave GetFrame in the order they were
            // requested.
            activeRequests.Enqueue(request);
        }
    }
    protected override Tuple<uint, Color32[]> GetFrame()
    {
        CameraFrameRequest request = null;
        lock (activeRequests)
        {
            if (activeRequests.Count > 0)
            {
                // Only the head is inspected. A later slot that is already complete waits behind
                // an unfinished head, and null is returned meanwhile.
                var data = activeRequests.Peek();
                if (data.hasErrors)
                {
                    request = activeRequests.Dequeue();
                    request.Clean();
                    lock (freeRequests)
                    {
                        freeRequests.Enqueue(request);
                    }
                    request = null;
                    OpenGate();
                }
                else if (data.hasData == true && !data.processed)
                {
                    request = activeRequests.Dequeue();
                }
            }
        }

        // If a frame is available, return it. Data exist even if request was removed
        if (request != null)
        {
            // sessionID is read before Clean zeroes it. frameRaw survives Clean, so the returned
            // array is the slot's own buffer.
            var sessionId = request.sessionID;
            request.Release();
            request.Clean();
            lock (freeRequests)
            {
                freeRequests.Enqueue(request);
            }
            return new Tuple<uint, Color32[]>(sessionId, request.frameRaw);
        }

        // No new data
        return null;
    }

    protected void OnDestroy()
    {
        // base.OnDestroy joins the worker before the native array is disposed under frameLock, so
        // later callbacks see IsCreated false and mark their slots failed.
        base.OnDestroy();
        try
        {
            lock (frameLock)
            {
                if (frame.IsCreated)
                {
                    frame.Dispose();
                }
            }
        }
        catch (System.ObjectDisposedException e)
        {
            Debug.LogWarning(string.Format("ObjectDisposedException during frame dispose: {0}", e));
        }
        catch (System.InvalidOperationException e)
        {
            Debug.LogWarning(string.Format("InvalidOperationException during frame dispose: {0}", e));
        }
        foreach (var request in requestsPool)
        {
            request.textureRect.Release();
            request.textureDist.Release();
        }
    }
}
