// Stand-in for the PlayFab client SDK's request and result models (PlayFab.ClientModels):
// only the members the game's PFManager and AppController use.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    /// <summary>
    /// In the PlayFab SDK these request and result classes derive from PlayFabRequestCommon and
    /// PlayFabResultCommon. In this stub they derive from nothing, so none of those base members
    /// exist here.
    /// </summary>
    public class LoginWithCustomIDRequest { public string TitleId; public bool? CreateAccount; public string CustomId; }
    public class LoginWithFacebookRequest { public string TitleId; public bool? CreateAccount; public string AccessToken; }
    public class LoginResult { public string PlayFabId; public bool NewlyCreated; }

    public class GetAccountInfoRequest { public string PlayFabId; }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }
    public class UserAccountInfo { public UserFacebookInfo FacebookInfo; }
    public class UserFacebookInfo { public string FacebookId; public string FullName; }

    public class LinkFacebookAccountRequest { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult { }

    public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { }
    public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UserDataRecord { public string Value; }

    public class GetTitleDataRequest { }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }

    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsResult { }
    public class GetPlayerStatisticsRequest { public List<string> StatisticNames; }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }
    public class StatisticValue { public string StatisticName; public int Value; }

    public class GetFriendsListRequest { public bool? IncludeFacebookFriends; public bool? IncludeSteamFriends; }
    public class GetFriendsListResult { public List<FriendInfo> Friends; }
    public class FriendInfo { public string FriendPlayFabId; public UserFacebookInfo FacebookInfo; }

    public class GetFriendLeaderboardAroundPlayerRequest { public string StatisticName; public int? MaxResultsCount; }
    public class GetFriendLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerRequest { public string StatisticName; public int? MaxResultsCount; public string PlayFabId; }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class PlayerLeaderboardEntry { public string PlayFabId; public string DisplayName; public int StatValue; public int Position; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { }

    public class WriteClientPlayerEventRequest { public string EventName; public Dictionary<string, object> Body; }
    public class WriteEventResponse { }

    public class ValidateIOSReceiptRequest { public string ReceiptData; public string CurrencyCode; public int PurchasePrice; }
    public class ValidateIOSReceiptResult { }
    public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; public string CurrencyCode; public uint? PurchasePrice; }
    public class ValidateGooglePlayPurchaseResult { }

    public class GetTimeRequest { }
    public class GetTimeResult { public DateTime Time; }
}
