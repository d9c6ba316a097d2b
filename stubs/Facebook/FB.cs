// Stand-in for the Facebook SDK for Unity (Facebook.Unity): a plain sign-in service. It
// initialises, signs in a fixed stand-in user with a stand-in token, and answers every call
// through its callback on a later frame; graph calls answer with JSON from the stand-in account
// (no likes, no friends, the posts it made). Nothing leaves this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.StandIn;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        internal const string UserId = "100000000000001";
        internal const string UserName = "Stand-in Player";
        private const string TokenPrefix = "standin-fb-token-";
        private static int _posts;

        /// <summary>App events and purchases the code logged, one line each.</summary>
        public static readonly List<string> LoggedEvents = new List<string>();

        static FB()
        {
            Engine.ResetHook += () =>
            {
                IsInitialized = false;
                AccessToken.CurrentAccessToken = null;
                _posts = 0;
                LoggedEvents.Clear();
            };
        }

        public static bool IsInitialized { get; private set; }

        /// <summary>The Facebook user an access token stands for (a back-end that links or signs
        /// in with a token resolves it so); a token not issued here stands for itself.</summary>
        public static string UserOf(string token)
        {
            return token != null && token.StartsWith(TokenPrefix, StringComparison.Ordinal) ? token.Substring(TokenPrefix.Length) : token;
        }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// onHideUnity is never called in this stub, while the SDK calls it when its own views
        /// cover or uncover the game; onInitComplete runs on a later frame.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null)
        {
            Engine.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp()
        {
            LoggedEvents.Add("fb_mobile_activate_app");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            LoggedEvents.Add(logEvent + (valueToSum.HasValue ? " " + valueToSum.Value.ToString(CultureInfo.InvariantCulture) : string.Empty) + Params(parameters));
        }

        public static void LogPurchase(float amount, string currency = null, Dictionary<string, object> parameters = null)
        {
            LoggedEvents.Add("fb_mobile_purchase " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency + Params(parameters));
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            var granted = (permissions ?? new[] { "public_profile" }).ToList();
            Engine.Post(() =>
            {
                var token = new AccessToken { UserId = UserId, TokenString = TokenPrefix + UserId, Permissions = granted };
                AccessToken.CurrentAccessToken = token;
                callback?.Invoke(Make(new { user_id = UserId, access_token = token.TokenString, permissions = granted }, null));
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>A Graph API call, answered from the stand-in account: "me", "me/friends",
        /// "me/likes" and POST "me/photos". The upload form (a WWWForm) is not read.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, object formData = null)
        {
            Engine.Post(() =>
            {
                var path = query.Split('?')[0].Trim('/');
                Result result;
                if (!IsLoggedIn) result = Make(null, "An active access token must be used to query information about the current user.");
                else if (method == HttpMethod.GET && path == "me") result = Make(new { id = UserId, name = UserName }, null);
                else if (method == HttpMethod.GET && (path == "me/friends" || path == "me/likes")) result = Make(new { data = new object[0] }, null);
                else if (method == HttpMethod.POST && path == "me/photos") result = Make(new { id = NextPostId(), post_id = UserId + "_" + _posts }, null);
                else result = Make(null, "Unsupported " + method + " request: " + path);
                callback?.Invoke(result);
            });
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            // No friend is picked in the stand-in's request dialog unless the code names them.
            var recipients = (to ?? Enumerable.Empty<string>()).ToList();
            Engine.Post(() =>
            {
                var result = Make(new { request = NextPostId(), to = recipients }, null);
                result.To = recipients;
                callback?.Invoke(result);
            });
        }

        /// <summary>
        /// The link, title and other arguments are ignored, and no share dialog appears. The share
        /// succeeds whenever someone is logged in, where the SDK lets the player cancel it.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            Share(callback);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "",
            Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Share(callback);
        }

        /// <summary>
        /// The answer here always has an empty url, whatever link opened the app.
        /// </summary>
        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            Engine.Post(() => callback?.Invoke(Make(new { url = string.Empty }, null)));
        }

        public static class Mobile
        {
            /// <summary>
            /// The answer here always has an empty url, so no deferred link ever arrives.
            /// </summary>
            public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback = null)
            {
                Engine.Post(() => callback?.Invoke(Make(new { url = string.Empty }, null)));
            }
        }

        private static void Share(FacebookDelegate<IShareResult> callback)
        {
            Engine.Post(() =>
            {
                if (!IsLoggedIn)
                {
                    callback?.Invoke(Make(null, "The user is not logged in."));
                    return;
                }
                var postId = UserId + "_" + NextPostId();
                var result = Make(new { postId }, null);
                result.PostId = postId;
                callback?.Invoke(result);
            });
        }

        private static string Params(Dictionary<string, object> parameters)
        {
            return parameters == null ? string.Empty : " " + JsonConvert.SerializeObject(parameters);
        }

        private static string NextPostId()
        {
            return (++_posts).ToString();
        }

        private static Result Make(object body, string error)
        {
            return new Result { Error = error, RawResult = JsonConvert.SerializeObject(body ?? new { error }) };
        }
    }
}
