// Stand-in for the Unity engine: rendering, lights, meshes, textures and physics components for a
// program with no renderer and no physics engine. A camera renders a blank frame; rays hit nothing;
// a sphere touches only the ground; collision and trigger messages come only from the host
// (GameObject.SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        /// <summary>
        /// The aspect ratio is taken from Screen's size once, when the camera is made; Unity
        /// computes it from the screen or target texture until a script sets it.
        /// </summary>
        public float aspect = (float)Screen.width / Screen.height;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public CameraType cameraType = CameraType.Game;
        public bool allowHDR;
        public bool allowMSAA;
        public bool allowDynamicResolution;
        public int targetDisplay;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        // The enabled camera tagged "MainCamera".
        public static Camera main
        {
            get => Host.LiveObjects().Where(o => o.tag == "MainCamera").Select(o => o.GetComponent<Camera>())
                       .FirstOrDefault(c => c != null && c.enabled);
        }

        public static float VerticalToHorizontalFieldOfView(float verticalFieldOfView, float aspectRatio) =>
            2f * (float)Math.Atan(Math.Tan(verticalFieldOfView * Mathf.Deg2Rad / 2f) * aspectRatio) * Mathf.Rad2Deg;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            float x = (2f * pos.x / Screen.width - 1f) * tan * aspect, y = (2f * pos.y / Screen.height - 1f) * tan;
            return new Ray(transform.position, transform.forward + transform.right * x + transform.up * y);
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = { new Material() };
        private bool instanced;

        // The renderer's own copy of its material, made on first use as the engine does.
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterials.Length > 0)
                {
                    sharedMaterials[0] = Instantiate(sharedMaterials[0]);
                    instanced = true;
                }
                return sharedMaterials.FirstOrDefault();
            }
            set
            {
                sharedMaterials = new[] { value };
                instanced = true;
            }
        }

        public Material[] materials
        {
            get => sharedMaterials.ToArray();
            set => sharedMaterials = value.ToArray();
        }

        // World-space box around the mesh of the object's MeshFilter, or a point at its position.
        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.mesh;
                if (mesh == null || mesh.vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var box = new Bounds(transform.TransformPoint(mesh.vertices[0]), Vector3.zero);
                foreach (var v in mesh.vertices) box.Encapsulate(transform.TransformPoint(v));
                return box;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get => vertexArray.ToArray();
            set
            {
                vertexArray = value.ToArray();
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertexArray[0], Vector3.zero);
            foreach (var v in vertexArray) b.Encapsulate(v);
            bounds = b;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public class Material : Object
    {
        private Dictionary<int, object> properties = new Dictionary<int, object>();

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out var v) ? (Color)v : Color.white;
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(int nameID) => properties.TryGetValue(nameID, out var v) ? (float)v : 0f;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public Texture GetTexture(string name) => properties.TryGetValue(Shader.PropertyToID(name), out var v) ? (Texture)v : null;

        internal override Object CloneAsset()
        {
            var copy = (Material)MemberwiseClone();
            copy.properties = new Dictionary<int, object>(properties);
            return copy;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// Format, mip count and flags are ignored, so the texture always holds one Color32 per
        /// pixel and no mip levels; Unity allocates the requested format and, with MipChain, the
        /// mip chain.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags) : this(width, height) { }

        internal void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public Color32[] GetPixels32() => pixels.ToArray();

        public void SetPixels32(Color32[] colors) => pixels = colors.ToArray();

        // Reads the active render target, which no renderer ever draws on: blank pixels.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    pixels[(destY + y) * width + destX + x] = default;
        }

        /// <summary>
        /// Unity uploads the pixel changes to the GPU here; with no GPU there is nothing to upload,
        /// and GetPixels32 already returns what SetPixels32 stored.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public int antiAliasing = 1;

        /// <summary>
        /// Depth and format are ignored; only the size is kept, and no pixel storage exists.
        /// </summary>
        public RenderTexture(int width, int height, int depth, GraphicsFormat format)
        {
            this.width = width;
            this.height = height;
        }

        // Frees the texture's GPU memory; with no renderer there is none.
        public void Release() { }
    }

    public static class Graphics
    {
        // Copies a render target through a material; with no renderer both stay blank.
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Format and rowBytes are ignored, unlike Unity: the array must be a Color32[] holding at
        /// least width*height pixels, read as tightly packed RGBA rows.
        /// </summary>
        public static byte[] EncodeArrayToJPG(Array array, GraphicsFormat format, uint width, uint height, uint rowBytes = 0, int quality = 75)
        {
            var colors = (Color32[])array;
            var rgba = new byte[width * height * 4];
            for (int i = 0; i < width * height; i++)
            {
                rgba[i * 4] = colors[i].r;
                rgba[i * 4 + 1] = colors[i].g;
                rgba[i * 4 + 2] = colors[i].b;
                rgba[i * 4 + 3] = colors[i].a;
            }
            using var stream = new System.IO.MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(rgba, (int)width, (int)height,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.Resize(image.Width, image.Height);
            var colors = new Color32[image.Width * image.Height];
            // Pixels are copied in the file's order, top row first, whereas Unity's LoadImage puts
            // the image's bottom row at the start of the texture.
            for (int i = 0; i < colors.Length; i++)
                colors[i] = new Color32(image.Data[i * 4], image.Data[i * 4 + 1], image.Data[i * 4 + 2], image.Data[i * 4 + 3]);
            tex.SetPixels32(colors);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public struct LayerMask
    {
        private static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>
        /// Only the six built-in layer slots are known, so a layer name defined in a project's
        /// settings gives -1 here, where Unity gives its index.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(builtin, layerName);
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class MeshCollider : Collider { }

    public class CharacterController : Collider
    {
        // Moves the controller; with no physics engine nothing stands in the way.
        public void Move(Vector3 motion) => transform.position += motion;
    }

    // What the host sends with OnCollisionEnter.
    public class Collision
    {
        public GameObject gameObject { get; }

        public Collision(GameObject other) { gameObject = other; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Transform transform;
    }

    // No physics engine: rays hit nothing, and the only thing a sphere touches is the ground, the
    // plane at the origin's height (y = 0) on which the map lies, whatever the layer mask.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo, float.PositiveInfinity);

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => position.y - radius <= 0f;

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
    }

    public class ScriptableObject : Object { }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_SRGB = 8, R16G16B16A16_SFloat = 48 }

    [Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1 }
}

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> endCameraRendering;

        // Each enabled camera renders (a blank frame) after LateUpdate.
        internal static void RenderCameras(List<Camera> cameras)
        {
            foreach (var camera in cameras) endCameraRendering?.Invoke(new ScriptableRenderContext(), camera);
        }

        internal static void Reset() => endCameraRendering = null;
    }

    public struct AsyncGPUReadbackRequest
    {
        public bool hasError { get; internal set; }
        public bool done { get; internal set; }
    }

    // The read back frame is zeroed, as a camera with no renderer draws nothing; it completes at
    // the end of the frame. A readback the host makes fail (Host.FailReadbacks) completes with an
    // error and leaves its output as it was.
    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref Unity.Collections.NativeArray<T> output, Texture src,
            int mipIndex, Action<AsyncGPUReadbackRequest> callback) where T : struct
        {
            var target = output;
            Host.AtEndOfFrame(() =>
            {
                bool created = target.IsCreated, failed = Host.failingReadbacks > 0;
                if (failed) Host.failingReadbacks--;
                if (created && !failed) target.Clear();
                callback(new AsyncGPUReadbackRequest { hasError = !created || failed, done = true });
            });
            // The request returned here stays not done and without error; only the copy passed to
            // the callback reports completion, whereas Unity's returned request can be polled for
            // done.
            return new AsyncGPUReadbackRequest();
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public class VolumeParameter<T>
    {
        public T value;

        public VolumeParameter(T value) { this.value = value; }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class MinFloatParameter : VolumeParameter<float>
    {
        /// <summary>
        /// min is ignored, so a value below it is kept; Unity's MinFloatParameter clamps the value
        /// to the minimum.
        /// </summary>
        public MinFloatParameter(float value, float min) : base(value) { }
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter threshold = new MinFloatParameter(0.9f, 0f);
    }

    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2 }

    public enum AntialiasingQuality { Low = 0, Medium = 1, High = 2 }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public AntialiasingMode antialiasing;
        public AntialiasingQuality antialiasingQuality;
        public bool renderPostProcessing;
        public bool renderShadows = true;
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private sealed class Buffer
        {
            public T[] data;
            public bool disposed;
        }

        private readonly Buffer buffer;

        public NativeArray(int length, Allocator allocator) { buffer = new Buffer { data = new T[length] }; }
        public NativeArray(T[] array, Allocator allocator) { buffer = new Buffer { data = (T[])array.Clone() }; }

        public bool IsCreated => buffer != null && !buffer.disposed;
        public int Length => Data.Length;

        internal T[] Data => buffer == null || buffer.disposed ? throw new ObjectDisposedException("NativeArray") : buffer.data;

        internal void Clear() => Array.Clear(Data);

        public void CopyTo(T[] array) => Array.Copy(Data, array, Length);

        public void Dispose()
        {
            if (buffer != null) buffer.disposed = true;
        }
    }

    public struct NativeSlice<T> where T : struct
    {
        private readonly T[] data;
        private readonly NativeArray<T> source;

        public NativeSlice(NativeArray<T> array) { data = array.Data; source = array; }

        private NativeSlice(T[] data) { this.data = data; source = default; }

        public int Length => data.Length;

        /// <summary>
        /// The converted slice is a copy made now, so it does not follow later writes to the
        /// underlying array; in Unity SliceConvert gives a view over the same memory.
        /// </summary>
        public NativeSlice<U> SliceConvert<U>() where U : struct =>
            new NativeSlice<U>(System.Runtime.InteropServices.MemoryMarshal.Cast<T, U>(data).ToArray());

        public void CopyTo(T[] array) => Array.Copy(data, array, data.Length);

        public void CopyTo(NativeArray<T> array) => Array.Copy(data, array.Data, data.Length);
    }
}
