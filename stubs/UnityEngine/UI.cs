// Stand-in for the Unity UI packages (UnityEngine.UI, TextMeshPro), UnityEvents, the event system
// and UnityWebRequest (real HTTP), as far as the Duckiematrix scripts call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToList()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in listeners.ToList()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current
        {
            get => Host.LiveObjects().Select(o => o.GetComponent<EventSystem>()).FirstOrDefault(e => e != null);
        }

        // No window: the pointer is never over a UI element.
        public bool IsPointerOverGameObject() => false;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        private static readonly Material defaultMaterial = new Material();

        public Color color = Color.white;
        [SerializeField] private Material assignedMaterial;

        // With none assigned, the default UI material, shared by every graphic.
        public Material material { get => assignedMaterial != null ? assignedMaterial : defaultMaterial; set => assignedMaterial = value; }
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public Sprite overrideSprite;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        private float current;

        public float minValue;
        public float maxValue = 1f;

        public float value
        {
            get => current;
            set => current = Mathf.Clamp(value, minValue, maxValue);
        }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        public FitMode verticalFit;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text = "";
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    // Real HTTP through HttpClient; the request completes on its own.
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        private static readonly HttpClient client = new HttpClient();

        private readonly HttpMethod method;
        private readonly string url;
        private Task task;

        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone => task != null && task.IsCompleted;

        private UnityWebRequest(string url, HttpMethod method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, HttpMethod.Head);

        // Nothing native to release here.
        public void Dispose() { }

        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

        /// <summary>
        /// The request starts on the thread pool at once, and its outcome is read through isDone,
        /// result and downloadHandler. The operation returned is made without the task, unlike
        /// Unity's, whose isDone and completed follow the request.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            task = Task.Run(async () =>
            {
                try
                {
                    using var response = await client.SendAsync(new HttpRequestMessage(method, url));
                    downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                    responseCode = (long)response.StatusCode;
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                }
                catch (Exception)
                {
                    result = Result.ConnectionError;
                }
            });
            return new UnityWebRequestAsyncOperation();
        }
    }
}
