// Stand-in for the Facebook Unity SDK (Facebook.Unity): init succeeds; login gives one local test
// account (id, name, token) whose token the PlayFab stand-in reads back. The token is kept in the
// device's storage (PlayerPrefs), so a new start is still logged in. A profile picture is a blank
// texture of the asked size named after its user.
// Callbacks are called at once.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public class AccessToken
    {
        // The local test account.
        internal const string TestUserId = "100000000000001";
        internal const string TestUserName = "Test User";
        internal const string TestToken = "EAAtest" + TestUserId;

        internal const string PrefsKey = "Facebook.AccessToken";

        // The token kept on the device, if any.
        public static AccessToken CurrentAccessToken
        {
            get
            {
                string token = PlayerPrefs.GetString(PrefsKey);
                return token == "" ? null : new AccessToken(token);
            }
        }

        public string TokenString { get; private set; }

        internal AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        // For the PlayFab stand-in: the Facebook user a token was issued to.
        internal static bool TryRead(string token, out string userId, out string name)
        {
            bool valid = token == TestToken;
            userId = valid ? TestUserId : null;
            name = valid ? TestUserName : null;
            return valid;
        }
    }

    public static class FB
    {
        private class Result : ILoginResult, IGraphResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public Texture2D Texture { get; set; }
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            if (IsInitialized) PlayerPrefs.SetString(AccessToken.PrefsKey, AccessToken.TestToken);
            callback?.Invoke(new Result { Error = IsInitialized ? null : "FB.Init must be called first" });
        }

        // Graph API: only profile pictures ("/{id}/picture?...&width=W&height=H"); they need a login.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Match picture = Regex.Match(query ?? "", @"^/(\w+)/picture\?.*width=(\d+)&height=(\d+)");
            Result result = new Result();
            if (!IsLoggedIn) result.Error = "An active access token must be used to query information";
            else if (method != HttpMethod.GET || !picture.Success) result.Error = "Unsupported request: " + query;
            else result.Texture = new Texture2D(int.Parse(picture.Groups[2].Value), int.Parse(picture.Groups[3].Value)) { name = "picture_" + picture.Groups[1].Value };
            callback?.Invoke(result);
        }
    }
}
