// Stand-in for the Facebook SDK (sign-in). Login succeeds as a stand-in user whose profile and
// friends come from facebook.json; "/me?fields=…", "/me/picture…", "/me/friends" and
// "<id>/picture…" answer from it; without the email or user_friends permission the profile has no
// email and the friends list is empty. Answers arrive on the next frame, as the SDK's do.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IAppInviteResult : IResult { }
    public interface IAppRequestResult : IResult { }

    public interface IGraphResult : IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
        Texture2D Texture { get; }
    }

    class Result : ILoginResult, IAppInviteResult, IAppRequestResult, IGraphResult
    {
        public string RawResult { get; set; } = string.Empty;
        public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
        public Texture2D Texture { get; set; }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        static JsonElement? _user;

        static JsonElement User
        {
            get
            {
                if (_user == null)
                    using (Stream s = typeof(FB).Assembly.GetManifestResourceStream("facebook.json"))
                        _user = JsonDocument.Parse(s).RootElement.Clone();
                return _user.Value;
            }
        }

        /// <summary>Permissions the user declines at login, and graph paths that answer with an
        /// error; only a test's own call sets them.</summary>
        public static readonly HashSet<string> declined = new HashSet<string>(), failing = new HashSet<string>();

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
        /// <summary>
        /// This stub always returns an empty string, whereas the SDK returns the client token
        /// configured for the app.
        /// </summary>
        public static string ClientToken { get { return string.Empty; } }

        internal static void Reset()
        {
            IsInitialized = false;
            AccessToken.CurrentAccessToken = null;
            declined.Clear();
            failing.Clear();
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            Engine.NextFrame(() => onInitComplete());
        }

        /// <summary>
        /// This stub does nothing, whereas the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Engine.NextFrame(() =>
            {
                AccessToken.CurrentAccessToken = new AccessToken { UserId = User.GetProperty("id").GetString(), TokenString = Guid.NewGuid().ToString("N"), Permissions = permissions.Except(declined).ToList() };
                callback(new Result { RawResult = "{\"access_token\":\"" + AccessToken.CurrentAccessToken.TokenString + "\"}" });
            });
        }

        /// <summary>
        /// The method argument is ignored here. A path that matches no branch answers with an empty
        /// RawResult and dictionary instead of making a Graph request.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            var result = new Result();
            string path = query.Split('?')[0].Trim('/');
            bool granted(string permission) => AccessToken.CurrentAccessToken.Permissions.Contains(permission);
            if (failing.Contains(path))
            {
                result.ResultDictionary["error"] = "stand-in failure";
                result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
            }
            else if (path.EndsWith("/picture"))
            {
                result.Texture = new Texture2D(128, 128) { name = path };
                result.RawResult = "{\"picture\":\"" + path + "\"}";
            }
            else if (path == "me/friends")
            {
                result.RawResult = "{\"data\":" + (granted("user_friends") ? User.GetProperty("friends").GetRawText() : "[]") + "}";
            }
            else if (path == "me")
            {
                foreach (string key in new[] { "id", "name", "email" })
                    if (key != "email" || granted("email")) result.ResultDictionary[key] = User.GetProperty(key).GetString();
                result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
            }
            Engine.NextFrame(() => callback(result));
        }

        /// <summary>
        /// This stub shows no dialog, and only message, to and callback are used; filters,
        /// excludeIds, maxRecipients, data and title are ignored.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Engine.NextFrame(() => { if (callback != null) callback(new Result { RawResult = "{\"request\":\"" + message + "\",\"to\":" + JsonSerializer.Serialize(to) + "}" }); });
        }

        public static class Mobile
        {
            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                Engine.NextFrame(() => { if (callback != null) callback(new Result { RawResult = "{\"invited\":\"" + appLinkUrl + "\"}" }); });
            }
        }
    }
}
