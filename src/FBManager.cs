/*
 * Wraps Facebook SDK init, login with profile, email and friends read permissions, and profile
 * picture requests, reporting each outcome through a callback rather than a return value. Login
 * needs an initialized SDK, and a picture also needs a logged-in user; without these, each method
 * calls back with failure straight away. isLoggingIn is true only between a login request and its
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;

public static class FBManager
{
    public static bool isLoggingIn;
    private static readonly List<string> readPermissions = new List<string> { "public_profile", "email", "user_friends" };

    #region Init

    public static void Initialize(Action<bool> initCallback)
    {
        if (FB.IsInitialized)
        {
            // An SDK that is already initialized gets no second FB.Init, and the callback is given
            // true at once.
            initCallback?.Invoke(true);
            return;
        }
        FB.Init(() =>
        {
            if (!FB.IsInitialized)
            {
                Debug.LogWarning("Failed to initialize the Facebook SDK.");
            }
            initCallback?.Invoke(FB.IsInitialized);
        });
    }

    #endregion

    #region Login

    public static bool IsLoggedIn()
    {
        return FB.IsInitialized && FB.IsLoggedIn;
    }

    public static void Login(Action<bool> loginCallback)
    {
        if (!FB.IsInitialized)
        {
            Debug.LogWarning("Can not log in to Facebook before it is initialized.");
            loginCallback?.Invoke(false);
            return;
        }
        isLoggingIn = true;
        FB.LogInWithReadPermissions(readPermissions, (ILoginResult result) =>
        {
            isLoggingIn = false;
            // Success needs no error, no cancel and a logged-in SDK after the call; a cancel gives
            // false without a warning.
            bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && FB.IsLoggedIn;
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogWarning("Facebook login failed: " + result.Error);
            }
            loginCallback?.Invoke(success);
        });
    }

    #endregion

    #region Pictures

    public static void GetPictureByID(string facebookId, int width, int height, PictureHandlerDelegate pictureHandler)
    {
        if (string.IsNullOrEmpty(facebookId) || !IsLoggedIn())
        {
            pictureHandler?.Invoke(facebookId, false, null);
            return;
        }
        // For id 123 at 64 by 64 the query is "/123/picture?type=square&width=64&height=64".
        string query = "/" + facebookId + "/picture?type=square&width=" + width + "&height=" + height;
        FB.API(query, HttpMethod.GET, (IGraphResult result) =>
        {
            if (!string.IsNullOrEmpty(result.Error))
            {
                Debug.LogWarning("Couldn't get the picture of " + facebookId + ": " + result.Error);
                pictureHandler?.Invoke(facebookId, false, null);
                return;
            }
            Texture2D texture = result.Texture;
            // The sprite covers the whole returned texture, with its pivot at the centre.
            pictureHandler?.Invoke(facebookId, true, Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
        });
    }

    #endregion
}
