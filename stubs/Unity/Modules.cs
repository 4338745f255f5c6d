// Stand-in for Unity's modules that the scripts call: UI, EventSystems, Video, SceneManagement
// and Networking. WWW and UnityWebRequest make real HTTP requests; STANDIN_SERVER (a base URL)
// points the code's *.example hosts at a server on this machine, path and query kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
        public Font font;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content;
        public Vector2 velocity;
        public float verticalNormalizedPosition;
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>While disabled, the host delivers no tap.</summary>
    public class EventSystem : Behaviour { }

    public class StandaloneInputModule : Behaviour { }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        public bool isPrepared { get; private set; }
        public Texture texture { get; private set; }

        /// <summary>
        /// Preparation finishes inside this call, so isPrepared and texture are set at once.
        /// Unity's VideoPlayer prepares in the background, and isPrepared only turns true on a
        /// later frame.
        /// </summary>
        public void Prepare()
        {
            isPrepared = true;
            // One texture per player; it shows whatever clip the player holds.
            if (texture == null) texture = new Texture2D(256, 256);
            texture.name = clip == null ? "video" : clip.name;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public GameObject[] GetRootGameObjects() { return Engine.roots.Select(t => t.gameObject).ToArray(); }
    }

    public static class SceneManager
    {
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return Engine.activeScene; }

        /// <summary>The scene loads at the start of the next frame, built by its registered builder.</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestScene(sceneName); }

        internal static void Reset() { activeSceneChanged = null; }

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next)
        {
            if (activeSceneChanged != null) activeSceneChanged(previous, next);
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        string _url, _method, _body;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest { _url = uri, _method = "POST", _body = formData.Encode() };
        }

        /// <summary>
        /// The request runs to completion before this returns, blocking the caller, and the
        /// operation it hands back is already done. Unity sends asynchronously, and isDone stays
        /// false until the response arrives.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Http.Response r = Http.Send(_method, _url, _body);
            downloadHandler.text = r.text;
            error = r.error;
            isNetworkError = r.status == 0;
            isHttpError = r.status >= 400;
            return new UnityWebRequestAsyncOperation { isDone = true };
        }

        public void Dispose() { }
    }

    internal static class Http
    {
        internal struct Response { public int status; public string text, error; }

        /// <summary>
        /// Every request here fails after five seconds, reported as a network error with status 0.
        /// Unity's UnityWebRequest has a timeout of 0 by default, which means it never times out.
        /// </summary>
        static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>The URL with a *.example host pointed at STANDIN_SERVER when that is set.</summary>
        internal static string Resolve(string url)
        {
            string server = Environment.GetEnvironmentVariable("STANDIN_SERVER");
            var uri = new Uri(url);
            return string.IsNullOrEmpty(server) || !uri.Host.EndsWith(".example") ? url : server.TrimEnd('/') + uri.PathAndQuery;
        }

        internal static Response Send(string method, string url, string form)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), Resolve(url));
                if (form != null) request.Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage response = _client.Send(request);
                string text = response.Content.ReadAsStringAsync().Result;
                int status = (int)response.StatusCode;
                return new Response { status = status, text = text, error = status >= 400 ? status + " " + response.ReasonPhrase : null };
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is AggregateException)
            {
                return new Response { status = 0, text = string.Empty, error = (e.InnerException ?? e).Message };
            }
        }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> _fields = new List<string>();
        public void AddField(string fieldName, string value) { _fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        internal string Encode() { return string.Join("&", _fields); }
    }

    /// <summary>A GET request, made when the object is created.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        /// <summary>
        /// The download completes inside the constructor, so progress is always 1 and keepWaiting
        /// is always false. Unity's WWW downloads in the background while a coroutine yields on it.
        /// </summary>
        public WWW(string url)
        {
            Networking.Http.Response r = Networking.Http.Send("GET", url, null);
            text = r.text;
            error = r.error;
        }

        public string text { get; }
        public string error { get; }
        public float progress { get { return 1f; } }
        public override bool keepWaiting { get { return false; } }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
        public void Dispose() { }
    }
}
