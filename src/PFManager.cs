/*
 * Wraps the PlayFab client API in static methods for login, account info, Facebook linking, user
 * data, title data, statistics, leaderboards, friends, events, receipt validation and server time.
 * Except for Initialize, the two login methods and IsLoggedIn, every public method checks
 * IsLoggedIn first. Most report failure to the caller at once; SetUserData, GetUserStatistics and
 * WritePlayerEvent simply return. Many methods park the caller's callback in a static event field
 * that a private result or error handler invokes later, while others pass lambdas that close over
 * the delegate. A successful login fills playFabId, which later requests and ranking lookups send.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;
using PlayFab;
using UnityEngine.Purchasing;
using Newtonsoft.Json;
using datas;

public static class PFManager
{
    /// <summary>
    /// Title ID given both to PlayFabSettings in Initialize and to each login request's TitleId.
    /// </summary>
    private static string gameID = "YOUR_TITLE_ID";
	/// <summary>
	/// Holds "-" until LoginResultHandler stores the ID from a successful login; GetAccountInfo,
	/// GetUserData and GetRankingInStatistics send this value.
	/// </summary>
	public static string playFabId = "-";
    /// <summary>
    /// Set together with hasTitleData by the title data handlers: filled and true on success, null
    /// and false on error.
    /// </summary>
    public static Dictionary<string, string> titleData;
    public static bool hasTitleData;
    public static bool hasLeaderboard;
    /// <summary>
    /// Replaced with the server list by GetFriendsListResultHandler and left unchanged when that
    /// request fails.
    /// </summary>
    public static List<FriendInfo> friends;
    public static UserAccountInfo accountInfo;
    /// <summary>
    /// Copied from the login result; GetAccountInfoResultHandler uses it to give a new
    /// Facebook-linked account a display name.
    /// </summary>
    public static bool newlyCreated = false;
    public static AppData appData;
    /// <summary>
    /// Last position read for the TIME_CHALLENGE_TEST entry; it keeps its previous value if a later
    /// response lacks that entry.
    /// </summary>
    public static int numPlayersForTimeChallenge;
    /// <summary>
    /// Callback slots are filled by the public methods and read by the private handlers. Each new
    /// call overwrites its slot, so if two requests of one kind overlap, both responses reach the
    /// most recent callback.
    /// </summary>
    private static event Action<bool> loginCallbackAction;
    private static event Action<bool> facebookLinkCallbackAction;
    private static event Action<bool> getTitleCallback;
    private static event Action<bool> getLeaderboardCallback;
    private static event Action<bool> getFriendsCallback;
    private static event Action<bool> setNameCallback;
    private static event Action<bool> writePlayerEventCallback;
    private static event Action<bool> getAccountInfoAction;
    private static event Action<List<StatisticValue>> getUserStatisticsCallback;
    private static event Action<bool, Dictionary<string, UserDataRecord>> getUserDataCallbackAction;
    /// <summary>
    /// Guard for SetUserData: true from sending until the result or error handler clears it, and
    /// while it is true, further calls are dropped, not queued.
    /// </summary>
    public static bool isSettingUserData;
    /// <summary>
    /// Custom ID used for login instead of the device identifier when Constants.isDebugging is
    /// true.
    /// </summary>
    public static string debugUserDeviceId = "your_name";
    /// <summary>
    /// PlayFab ID whose leaderboard position GetTimeChallengeDailyPlayerCount reports as the player
    /// count.
    /// </summary>
    public static string TIME_CHALLENGE_TEST = "A028B38CCFCF5D8";
    
    // ================================
    // Methods        

    public static void Initialize(AppData appData)
    {
        // Stores the AppData that GetTitleDataResultHandler writes settings into, so this must run
        // before GetTitleData returns any of those keys.
        PFManager.appData = appData;
        PlayFabSettings.TitleId = gameID;
    }
    /// <summary>
    /// Logs in with the ID from GetUniqueDeviceId; the outcome reaches the stored callback through
    /// LoginResultHandler or LoginErrorHandler.
    /// </summary>
    public static void LoginWithCustomID(Action<bool> loginCallbackAction)
    {
        // CreateAccount = true makes the first login for an unknown ID create the account, which
        // the result reports through NewlyCreated.
        PFManager.loginCallbackAction = loginCallbackAction;
        // Login to playfab
        var request = new LoginWithCustomIDRequest
        {
            TitleId = gameID,
            CreateAccount = true,
            CustomId = GetUniqueDeviceId()
        };
        PlayFabClientAPI.LoginWithCustomID(request, LoginResultHandler, LoginErrorHandler);
    }
    /// <summary>
    /// Same flow as LoginWithCustomID, keyed by a Facebook access token instead of the device ID.
    /// </summary>
    public static void LoginWithFacebookToken(string accessToken, Action<bool> loginCallbackAction)
    {
        PFManager.loginCallbackAction = loginCallbackAction;
        // Login to playfab
        var request = new LoginWithFacebookRequest
        {
            TitleId = gameID,
            CreateAccount = true,
            AccessToken = accessToken
        };
        PlayFabClientAPI.LoginWithFacebook(request, LoginResultHandler, LoginErrorHandler);
    }
    /// <summary>
    /// Stores the ID and the new-account flag before invoking the callback, so the callback already
    /// sees playFabId and newlyCreated set.
    /// </summary>
    private static void LoginResultHandler(LoginResult result)
    {
        playFabId = result.PlayFabId;
        newlyCreated = result.NewlyCreated;
        loginCallbackAction.Invoke(true);
    }
    private static void LoginErrorHandler(PlayFabError error)
    {
        loginCallbackAction.Invoke(false);
    }

    /// <summary>
    /// Fetches the logged-in account's info into accountInfo; when logged out, the callback gets
    /// false at once and is not stored.
    /// </summary>
    public static void GetAccountInfo(Action<bool> getAccountInfoAction)
    {
        if (!PFManager.IsLoggedIn())
        {
            getAccountInfoAction.Invoke(false);
            return;
        }
        PFManager.getAccountInfoAction = getAccountInfoAction;
        GetAccountInfoRequest request = new GetAccountInfoRequest()
        {
            PlayFabId = playFabId
        };
        PlayFabClientAPI.GetAccountInfo(request, GetAccountInfoResultHandler, GetAccountInfoErrorHandler); 
    }
    private static void GetAccountInfoResultHandler(GetAccountInfoResult result)
    {
        accountInfo = result.AccountInfo;
        // Only a newly created account with Facebook info gets its display name set to the
        // Facebook full name. SetName receives a null callback, which replaces any stored name
        // callback, and this handler reports true without waiting for the rename.
        if (newlyCreated && (result.AccountInfo.FacebookInfo != null))
        {
            SetName(result.AccountInfo.FacebookInfo.FullName, null);
        }
        getAccountInfoAction.Invoke(true);
    }
    private static void GetAccountInfoErrorHandler(PlayFabError error)
    {
        Debug.LogWarning("An error occured getting account info: " + error.ErrorMessage);        
        getAccountInfoAction.Invoke(false);
    }

    public static void LinkFacebookID(string accessToken, Action<bool> facebookLinkCallbackAction)
    {
        if (!PFManager.IsLoggedIn())
        {
            Debug.LogWarning("Can not link facebook id. Playfab is not logged in at the moment.");
            facebookLinkCallbackAction.Invoke(false);
            return;
        }
        PFManager.facebookLinkCallbackAction = facebookLinkCallbackAction;
        // ForceLink = true asks PlayFab to link the token even when it is already linked to
        // another account.
        LinkFacebookAccountRequest request = new LinkFacebookAccountRequest()
        {
            AccessToken = accessToken,
            ForceLink = true
        };
        PlayFabClientAPI.LinkFacebookAccount(request, LinkFacebookAccountResultHandler, LinkFacebookAccountErrorHandler);
    }
    private static void LinkFacebookAccountResultHandler(LinkFacebookAccountResult result)
    {
        facebookLinkCallbackAction.Invoke(true);
    }
    private static void LinkFacebookAccountErrorHandler(PlayFabError error)
    {
        Debug.LogWarning("Linking Facebook Account failed: " + error.ErrorMessage);
        facebookLinkCallbackAction.Invoke(false);
    }

    //================================
    // Private methods

    // Get unique device ID
    private static string GetUniqueDeviceId()
    {
        // In debug builds every device logs in as debugUserDeviceId; otherwise Unity's device
        // identifier is used.
        if(Constants.isDebugging)
        {
            return debugUserDeviceId;
        }
        return SystemInfo.deviceUniqueIdentifier;
    }

    // Set userdata
    public static void SetUserData(Dictionary<string, string> data)
    {
        if (!PFManager.IsLoggedIn()) return;      // Return if not logged in
        if (isSettingUserData) return;              // Return if is already setting user data

        // Set before sending so that calls made while this request is pending are dropped; the
        // handlers below clear it on both outcomes.
        isSettingUserData = true;
        Debug.Log("Setting user data");
        var request = new UpdateUserDataRequest
        {
            Data = data
        };
        // The caller gets no callback; success or failure shows only through the flag and the
        // warning log.
        PlayFabClientAPI.UpdateUserData(request, SetUserDataResultHandler, SetUserDataErrorHandler);
    }

    private static void SetUserDataErrorHandler(PlayFabError error)
    {
        isSettingUserData = false;
        Debug.LogWarning("Got error setting user data: " + error.ErrorMessage);
    }

    private static void SetUserDataResultHandler(UpdateUserDataResult result)
    {
        isSettingUserData = false;
    }

    /// <summary>
    /// The callback gets (true, records by key) or (false, null) and may itself be null, since
    /// every invoke here is null-conditional.
    /// </summary>
    public static void GetUserData(List<string> keys, Action<bool, Dictionary<string, UserDataRecord>> getUserDataCallbackAction)
    {
        if (!IsLoggedIn())
        {
            Debug.Log("Can not get user data. PlayFab is not logged in at the moment.");
            getUserDataCallbackAction?.Invoke(false, null);
            return;
        }
        PFManager.getUserDataCallbackAction = getUserDataCallbackAction;

        var request = new GetUserDataRequest
        {
            PlayFabId = playFabId,
            Keys = keys
        };

        PlayFabClientAPI.GetUserData(request, GetUserDataResultHandler, GetUserDataErrorHandler);

    }
    private static void GetUserDataErrorHandler(PlayFabError error)
    {
        Debug.LogWarning("Got error retrieving user data: " + error.ErrorMessage);
        // Errors reach the callback as (false, null), the same shape as the logged-out case.
        getUserDataCallbackAction?.Invoke(false, null);
    }
    private static void GetUserDataResultHandler(GetUserDataResult result)
    {
		Debug.Log("Got user data");
        getUserDataCallbackAction?.Invoke(true, result.Data);
    }
    
    // ================================
    // Custom game data

    // Get custom title data
    public static void GetTitleData(Action<bool> getTitleCallback)
    {
        // When logged out, the callback gets false and any cached titleData is left as it was.
        if (!PFManager.IsLoggedIn())
        {
            getTitleCallback.Invoke(false);
            return;
        }
        PFManager.getTitleCallback = getTitleCallback;
        var request = new GetTitleDataRequest();

        PlayFabClientAPI.GetTitleData(request, GetTitleDataResultHandler, GetTitleDataErrorHandler);
    }
    private static void GetTitleDataResultHandler(GetTitleDataResult result)
    {
        // The full dictionary is cached in titleData, and the keys below are also copied into
        // appData; a missing key leaves the existing appData value unchanged.
        titleData = result.Data;
        hasTitleData = true;

        string value;
        // show interstitial
        bool hasValue = titleData.TryGetValue("ShowInterstitial", out value);
        if (hasValue)
        {
            // This is an exact, case-sensitive match: "true" gives true, while "True" or "1" give
            // false.
            appData.showInterstitial = value == "true";
        }
        // show banner
        hasValue = titleData.TryGetValue("ShowBanner", out value);
        if (hasValue)
        {
            appData.showBanner = value == "true";
        }
        // version
        hasValue = titleData.TryGetValue("Version", out value);
        if (hasValue)
        {
            appData.pfVersion = value;
        }
        // numSessionsBeforeAd
        hasValue = titleData.TryGetValue("NumSessionsBeforeAd", out value);
        if (hasValue)
        {
            // int.Parse throws FormatException on a non-integer value such as "3.5", which stops
            // this handler before the callback runs.
            appData.numSessionsBeforeAd = int.Parse(value);
        }
        // minSessionTimeBetweenAds
        hasValue = titleData.TryGetValue("MinSessionTimeBetweenAds", out value);
        if (hasValue)
        {
            appData.minSessionTimeBetweenAds = int.Parse(value);
        }
        // offsetCharactersForErrorReport
        hasValue = titleData.TryGetValue("OffsetCharactersForErrorReport", out value);
        if (hasValue)
        {
            appData.offsetCharactersForErrorReport = int.Parse(value);
        }
        // Config
        hasValue = titleData.TryGetValue("Config", out value);
        if (hasValue)
        {
            // Config holds a JSON TitleConfig object; only these four of its fields are copied
            // into appData.
            TitleConfig tConfig = JsonConvert.DeserializeObject<TitleConfig>(value);
            appData.startBoostCost = tConfig.startBoostCost;
            appData.startBoostPower = tConfig.startBoostPower;
            appData.videoCoinReward = tConfig.videoCoinReward;
            appData.timeChallengeDuration = tConfig.timeChallengeDuration;
        }

        // Reached only if every parse above succeeded.
        getTitleCallback.Invoke(true);
    }
    private static void GetTitleDataErrorHandler(PlayFabError error)
    {
        Debug.LogWarning("Got error getting titleData: " + error.ErrorMessage);
        // Clearing the cache on error means hasTitleData false and titleData null always go
        // together after a failure.
        hasTitleData = false;
        titleData = null;
        getTitleCallback.Invoke(false);
    }

    // ================================
    // Player Statistics

    // Set player statistics
    public static void SetUserStatistics(List<string> statistics, List<int> values, SetUserStatisticsDelegate del)
    {
        if (!PFManager.IsLoggedIn())
        {
            del(false);
            return;
        }

        var request = new UpdatePlayerStatisticsRequest();
        request.Statistics = new List<StatisticUpdate>();

        // Pairs names and values by index, so values needs at least statistics.Count entries. For
        // example, names ["A","B"] with values [10,20] send A=10 and B=20, while a shorter values
        // list throws ArgumentOutOfRangeException.
        for(int i = 0, l = statistics.Count; i < l; i++)
        {
            StatisticUpdate stat = new StatisticUpdate();
            stat.StatisticName = statistics[i];
            stat.Value = values[i];
            request.Statistics.Add(stat);
        }
        // The delegate is captured by these lambdas, so this method shares no callback slot with
        // other calls.
        PlayFabClientAPI.UpdatePlayerStatistics(request, (UpdatePlayerStatisticsResult obj) =>
        {
            del(true);
        }, (PlayFabError error) =>
        {
            del(false);
            Debug.LogWarning("Got error setting user statistics: " + error.ErrorMessage);
        });
    }
    private static void SetUserStatisticsResultHandler(UpdatePlayerStatisticsResult result)
    {
        return;
    }
    private static void SetUserStatisticsErrorHandler(PlayFabError error)
    {
        return;
    }
    // Get player statistics
    public static void GetUserStatistics(Action<List<StatisticValue>> getUserStatisticsCallback)
    {
        // When logged out, this returns without calling the callback at all.
        if (!PFManager.IsLoggedIn()) return;

        PFManager.getUserStatisticsCallback = getUserStatisticsCallback;
        var request = new GetPlayerStatisticsRequest();
        // Only these four statistics are requested; the callback gets the returned list, or null
        // on error.
        request.StatisticNames = new List<string> { StatisticNames.ALL_TIME_SCORES, StatisticNames.WEEKLY_SCORES, StatisticNames.NUM_SESSIONS, StatisticNames.TC_ALL_TIME };
        PlayFabClientAPI.GetPlayerStatistics(request, GetUserStatisticsResultHandler, GetUserStatisticsErrorHandler);
        
    }
    private static void GetUserStatisticsResultHandler(GetPlayerStatisticsResult result)
    {
        getUserStatisticsCallback.Invoke(result.Statistics);
    }
    private static void GetUserStatisticsErrorHandler(PlayFabError error)
    {
        Debug.LogWarning("Got error getting user statistics: " + error.ErrorMessage);
        getUserStatisticsCallback.Invoke(null);
    }

    // Get friends list
    public static void GetFriendsList(Action<bool> getFriendsCallback)
    {
        if (!PFManager.IsLoggedIn())
        {
            Debug.LogWarning("Can not get friends list when not logged in.");
            getFriendsCallback.Invoke(false);
            return;
        }

        PFManager.getFriendsCallback = getFriendsCallback;
        // Facebook and Steam friends are requested along with PlayFab friends; the result replaces
        // friends before the callback reports true.
        GetFriendsListRequest request = new GetFriendsListRequest()
        {
            IncludeFacebookFriends = true,
            IncludeSteamFriends = true
        };
        PlayFabClientAPI.GetFriendsList(request, GetFriendsListResultHandler, GetFriendsListErrorHandler);
    }
    private static void GetFriendsListResultHandler(GetFriendsListResult result)
    {
        friends = result.Friends;
        getFriendsCallback.Invoke(true);
    }
    private static void GetFriendsListErrorHandler(PlayFabError error)
    {
        Debug.Log("Failed to return friends: " + error.ErrorMessage);
        getFriendsCallback.Invoke(false);
    }

    // Get Friend Leaderboard

    public static void GetFriendLeaderboard(string statisticName, LeaderboardHandlerDelegate del)
    {
        if (!PFManager.IsLoggedIn())
        {
            Debug.LogWarning("Can not get friend leaderboard without being logged in.");
            del(statisticName, false, null);
            return;
        }

        // Asks for up to 20 friend entries around the player. The statistic name is passed back to
        // the delegate, so one handler can serve several boards.
        var request = new GetFriendLeaderboardAroundPlayerRequest()
        {
            StatisticName = statisticName,
            MaxResultsCount = 20
        };

        PlayFabClientAPI.GetFriendLeaderboardAroundPlayer(request, (GetFriendLeaderboardAroundPlayerResult result) =>
        {
            del(statisticName, true, result.Leaderboard);

        }, (PlayFabError error) =>
        {
            Debug.LogWarning("Couldn't get friend leaderboard: " + error.ErrorMessage);
            del(statisticName, false, null);
        });
    }

    ///
    /// USER DATA
    ///

    // Set name
    public static void SetName(string name, Action<bool> setNameCallback)
    {
        // setNameCallback may be null, as when GetAccountInfoResultHandler renames a new account,
        // so every invoke here is null-conditional.
        if (!PFManager.IsLoggedIn())
        {
            Debug.LogWarning("Can not set name without being logged in.");
            setNameCallback?.Invoke(false);
            return;
        }

        PFManager.setNameCallback = setNameCallback;
        var request = new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = name
        };

        PlayFabClientAPI.UpdateUserTitleDisplayName(request, SetNameResultHandler, SetNameErrorHandler);
    }
    private static void SetNameResultHandler(UpdateUserTitleDisplayNameResult result)
    {
        setNameCallback?.Invoke(true);
    }
    private static void SetNameErrorHandler(PlayFabError error)
    {
        Debug.LogWarning("An error occured while setting Player Title Display Name: " + error.ErrorMessage);
        setNameCallback?.Invoke(false);
    }

    ///
    /// EVENT
    ///

    // Write PlayerEvent
    public static void WritePlayerEvent(string eventName, Dictionary<string, object> body, Action<bool> writePlayerEventCallback = null)
    {
        // When logged out, nothing is sent and the callback is not called.
        if (!PFManager.IsLoggedIn()) return;

        if (body != null)
        {
            // body must not already hold "platform" or "os", or Dictionary.Add throws
            // ArgumentException. Because the caller's dictionary is changed in place, pass a fresh
            // one for each event.
            body.Add("platform", Application.platform);
            body.Add("os", SystemInfo.operatingSystem);
        }
        
        PFManager.writePlayerEventCallback = writePlayerEventCallback;
        WriteClientPlayerEventRequest request = new WriteClientPlayerEventRequest()
        {
            EventName = eventName,
            Body = body
        };

        PlayFabClientAPI.WritePlayerEvent(request, WritePlayerEventResultHandler, WritePlayerEventErrorHandler);
    }
    private static void WritePlayerEventResultHandler(WriteEventResponse response)
    {
        writePlayerEventCallback?.Invoke(true);
    }
    private static void WritePlayerEventErrorHandler(PlayFabError error)
    {
        writePlayerEventCallback?.Invoke(false);
        Debug.LogWarning("Event failed to be written: " + error.ErrorMessage);
    }

    ///
    /// Validate Receipt
    ///
    public static void ValidateIosReceipt(Product product, string receiptData, string currencyCode, int purchasePrice, ValidatePurchaseDelegate del) {

        if (!PFManager.IsLoggedIn())
        {
            Debug.LogWarning("PF not logged in.");
            del(product, false, "pf not logged in");
            return;
        }

        var request = new ValidateIOSReceiptRequest
        {
            ReceiptData = receiptData,
            CurrencyCode = currencyCode,
            PurchasePrice = purchasePrice
        };

        PlayFabClientAPI.ValidateIOSReceipt(request, (ValidateIOSReceiptResult result) =>
        {
            del(product, true, "success");

        }, (PlayFabError error) =>
        {
            // An error result whose code is Success is treated as a successful validation.
            if (error.Error == PlayFabErrorCode.Success)
            {
                del(product, true, "success");
            }
            else if (error.Error == PlayFabErrorCode.ReceiptAlreadyUsed)
            {
                // A receipt that was already used still counts as validated, reported with the
                // message "already used".
                del(product, true, "already used");
            }
            else
            {
                Debug.LogWarning("Validation Fail: " + error.ErrorMessage + " " + error.Error.ToString());
                del(product, false, error.ErrorMessage + " " + error.Error.ToString());
            }
        });
    }

    /// <summary>
    /// Same flow as ValidateIosReceipt for Google Play, but PurchasePrice is uint here and
    /// ReceiptAlreadyUsed falls into the failure branch.
    /// </summary>
    public static void ValidateAndroidReceipt(Product product, string receiptJson, string signature, string currencyCode, uint purchasePrice, ValidatePurchaseDelegate del)
    {
        if (!PFManager.IsLoggedIn())
        {
            Debug.LogWarning("PF not logged in.");
            del(product, false, "pf not logged in.");
            return;
        }

        var request = new ValidateGooglePlayPurchaseRequest
        {
            ReceiptJson = receiptJson,
            Signature = signature,
            CurrencyCode = currencyCode,
            PurchasePrice = purchasePrice
        };

        PlayFabClientAPI.ValidateGooglePlayPurchase(request, (ValidateGooglePlayPurchaseResult result) =>
        {
            del(product, true, "success");

        }, (PlayFabError error) =>
        {
            if (error.Error == PlayFabErrorCode.Success)
            {
                del(product, true, "success");
            }
            else
            {
                Debug.LogWarning("Validation Fail: " + error.ErrorMessage + " " + error.Error.ToString());
                del(product, false, error.ErrorMessage + " " + error.Error.ToString());
            }
        });
    }
    // Utility
    public static bool IsLoggedIn()
    {
        // Reads the SDK's own login state rather than playFabId, which is never reset here.
        return PlayFabClientAPI.IsClientLoggedIn();
    }

    public static void GetTime(GetTimeDelegate del)
    {
        if (!IsLoggedIn())
        {
            Debug.LogWarning("PF not logged in.");
            // Both failure paths pass a default DateTime, so callers must check the bool before
            // using the time.
            del(false, new System.DateTime());
            return;
        }

        var request = new GetTimeRequest();

        PlayFabClientAPI.GetTime(request, (GetTimeResult result) =>
        {
            del(true, result.Time);
        }, (PlayFabError error) =>
        {
            del(false, new System.DateTime());
        });
    }

    public static void GetTimeChallengeDailyPlayerCount(GetTimeChallengePlayerCountDelegate del)
    {
        
        if (!IsLoggedIn())
        {
            del(false, 0);
            return;
        }


        // Requests a one-entry window around TIME_CHALLENGE_TEST on the time challenge statistic,
        // and the loop takes that entry's Position as the count. For example, if the entry comes
        // back at Position 57, the delegate gets 57.
        var request = new GetLeaderboardAroundPlayerRequest();
        request.MaxResultsCount = 1;
        request.PlayFabId = TIME_CHALLENGE_TEST;
        request.StatisticName = StatisticNames.TIME_CHALLENGE;

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, (result) =>
        {
            for(int i = 0; i < result.Leaderboard.Count; i++)
            {              
                if (result.Leaderboard[i].PlayFabId == TIME_CHALLENGE_TEST)
                {
                    numPlayersForTimeChallenge = result.Leaderboard[i].Position;
                }
            }
            
            // If the entry was absent, the delegate gets the value left from an earlier call, or 0
            // if none has succeeded.
            del(true, numPlayersForTimeChallenge);

        }, (PlayFabError error) =>
        {
            Debug.Log("Error getting num players in daily time challenge.");
            del(false, 0);
        });
    }

    public static void GetRankingInStatistics(string statName, GetStatRankingDelegate del)
    {
        if (!IsLoggedIn())
        {
            del(false, 0);
            return;
        }

        // Same one-entry lookup, centred on the logged-in player; position stays 0 when the player
        // has no entry for the statistic.
        var request = new GetLeaderboardAroundPlayerRequest();
        request.MaxResultsCount = 1;
        request.PlayFabId = playFabId;
        request.StatisticName = statName;
        int position = 0;
        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, (result) =>
        {
            for (int i = 0; i < result.Leaderboard.Count; i++)
            {
                if (result.Leaderboard[i].PlayFabId == playFabId)
                {
                    position = result.Leaderboard[i].Position;
                }
            }
            del(true, position);

        }, (PlayFabError error) =>
        {
            Debug.LogWarning("Error getting ranking in statistic.");
            del(false, 0);
        });
    }
}
