// Stand-in for the PlayFab client SDK: a game server of its own on this machine.
// Accounts (custom id or Facebook), user data, statistics, display names and events are kept in
// the JSON file that PLAYFAB_FILE names (default playfab.json): read at first use, written after
// each call that changes an account. Leaderboards are computed from the kept statistics; title data is empty.
// Callbacks are called at once (the real SDK calls them later, from its own update).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>
        /// This stub never reads the title id, while the real SDK refuses client calls when none is
        /// set.
        /// </summary>
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        Success,
        Unknown,
        InvalidParams,
        AccountNotFound,
        NotAuthenticated,
        InvalidFacebookToken,
        LinkedAccountAlreadyClaimed,
        InvalidReceipt,
        ReceiptAlreadyUsed
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        private class Account
        {
            public string PlayFabId, CustomId, FacebookId, FacebookName, DisplayName;
            public Dictionary<string, string> Data = new Dictionary<string, string>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
            public List<KeyValuePair<string, Dictionary<string, object>>> Events = new List<KeyValuePair<string, Dictionary<string, object>>>();
        }

        private class Refusal : Exception
        {
            public readonly PlayFabErrorCode Code;
            public Refusal(PlayFabErrorCode code, string message) : base(message) { Code = code; }
        }

        private static List<Account> accounts;
        private static Account current;
        private static string loadedFrom, saved;

        private static string FilePath => Environment.GetEnvironmentVariable("PLAYFAB_FILE") ?? "playfab.json";

        public static bool IsClientLoggedIn()
        {
            return current != null;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(false, () =>
            {
                if (string.IsNullOrEmpty(request.CustomId)) throw new Refusal(PlayFabErrorCode.InvalidParams, "CustomId is required");
                return Login(accounts.Find(a => a.CustomId == request.CustomId), request.CreateAccount == true, a => a.CustomId = request.CustomId);
            }, resultCallback, errorCallback);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(false, () =>
            {
                string id, name;
                ReadFacebookToken(request.AccessToken, out id, out name);
                return Login(accounts.Find(a => a.FacebookId == id), request.CreateAccount == true, a =>
                {
                    a.FacebookId = id;
                    a.FacebookName = name;
                    a.DisplayName = name;
                });
            }, resultCallback, errorCallback);
        }

        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                Account a = Find(request.PlayFabId);
                UserFacebookInfo facebook = a.FacebookId == null ? null : new UserFacebookInfo { FacebookId = a.FacebookId, FullName = a.FacebookName };
                return new GetAccountInfoResult { AccountInfo = new UserAccountInfo { FacebookInfo = facebook } };
            }, resultCallback, errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                string id, name;
                ReadFacebookToken(request.AccessToken, out id, out name);
                Account owner = accounts.Find(a => a.FacebookId == id);
                if (owner != null && owner != current)
                {
                    if (request.ForceLink != true) throw new Refusal(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This Facebook account is already linked to another player");
                    owner.FacebookId = null;
                    owner.FacebookName = null;
                }
                current.FacebookId = id;
                current.FacebookName = name;
                return new LinkFacebookAccountResult();
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                if (request.Data != null)
                {
                    foreach (KeyValuePair<string, string> pair in request.Data)
                    {
                        if (pair.Value == null) current.Data.Remove(pair.Key);
                        else current.Data[pair.Key] = pair.Value;
                    }
                }
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                Account a = Find(request.PlayFabId);
                Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
                foreach (KeyValuePair<string, string> pair in a.Data)
                {
                    if (request.Keys == null || request.Keys.Contains(pair.Key)) data[pair.Key] = new UserDataRecord { Value = pair.Value };
                }
                return new GetUserDataResult { Data = data };
            }, resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () => new GetTitleDataResult { Data = new Dictionary<string, string>() }, resultCallback, errorCallback);
        }

        // Statistics created by a client call aggregate as "Last": the new value replaces the old one.
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                if (request.Statistics == null || request.Statistics.Exists(s => string.IsNullOrEmpty(s.StatisticName)))
                {
                    throw new Refusal(PlayFabErrorCode.InvalidParams, "Statistics must be named");
                }
                foreach (StatisticUpdate update in request.Statistics) current.Statistics[update.StatisticName] = update.Value;
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                List<StatisticValue> values = new List<StatisticValue>();
                foreach (KeyValuePair<string, int> pair in current.Statistics)
                {
                    if (request.StatisticNames == null || request.StatisticNames.Contains(pair.Key))
                    {
                        values.Add(new StatisticValue { StatisticName = pair.Key, Value = pair.Value });
                    }
                }
                return new GetPlayerStatisticsResult { Statistics = values };
            }, resultCallback, errorCallback);
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // Facebook friends who have an account here: the Facebook stand-in's one test user has none.
            Call(true, () => new GetFriendsListResult { Friends = new List<FriendInfo>() }, resultCallback, errorCallback);
        }

        public static void GetFriendLeaderboardAroundPlayer(GetFriendLeaderboardAroundPlayerRequest request, Action<GetFriendLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The player and their friends (none, see GetFriendsList).
            Call(true, () => new GetFriendLeaderboardAroundPlayerResult
            {
                Leaderboard = Around(new List<Account> { current }, current, request.StatisticName, request.MaxResultsCount)
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () => new GetLeaderboardAroundPlayerResult
            {
                Leaderboard = Around(accounts, Find(request.PlayFabId), request.StatisticName, request.MaxResultsCount)
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                string name = request.DisplayName;
                if (name == null || name.Length < 3 || name.Length > 25) throw new Refusal(PlayFabErrorCode.InvalidParams, "DisplayName must be between 3 and 25 characters");
                current.DisplayName = name;
                return new UpdateUserTitleDisplayNameResult();
            }, resultCallback, errorCallback);
        }

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                if (string.IsNullOrEmpty(request.EventName)) throw new Refusal(PlayFabErrorCode.InvalidParams, "EventName is required");
                Dictionary<string, object> body = request.Body == null ? null : new Dictionary<string, object>(request.Body);
                current.Events.Add(new KeyValuePair<string, Dictionary<string, object>>(request.EventName, body));
                return new WriteEventResponse();
            }, resultCallback, errorCallback);
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                CheckReceipt(request.ReceiptData);
                return new ValidateIOSReceiptResult();
            }, resultCallback, errorCallback);
        }

        /// <summary>
        /// Here only the receipt's transaction id is looked up among completed billing records;
        /// signature, currency and price are not used, while PlayFab itself checks the purchase
        /// with the store.
        /// </summary>
        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () =>
            {
                CheckReceipt(request.ReceiptJson);
                return new ValidateGooglePlayPurchaseResult();
            }, resultCallback, errorCallback);
        }

        public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(true, () => new GetTimeResult { Time = DateTime.UtcNow }, resultCallback, errorCallback);
        }

        // ================================
        // Server side

        private static void Call<TResult>(bool needsLogin, Func<TResult> serve, Action<TResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            TResult result;
            Load();
            try
            {
                // Here a call made without a login reaches errorCallback as NotAuthenticated,
                // while the real SDK throws a PlayFabException from the call itself.
                if (needsLogin && current == null) throw new Refusal(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                result = serve();
            }
            catch (Refusal refusal)
            {
                errorCallback?.Invoke(new PlayFabError { Error = refusal.Code, ErrorMessage = refusal.Message });
                return;
            }
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(accounts);
            if (json != saved) File.WriteAllText(FilePath, saved = json);
            resultCallback?.Invoke(result);
        }

        // Reads the accounts when the file is first used (again when another file is named).
        private static void Load()
        {
            if (loadedFrom == FilePath) return;
            loadedFrom = FilePath;
            current = null;
            saved = File.Exists(loadedFrom) ? File.ReadAllText(loadedFrom) : null;
            // A new server holds the title's own counting account (the game's PFManager.TIME_CHALLENGE_TEST):
            // it has no statistic, so it ranks after every player who has one and its position counts them.
            accounts = saved != null ? Newtonsoft.Json.JsonConvert.DeserializeObject<List<Account>>(saved) : new List<Account> { new Account { PlayFabId = "A028B38CCFCF5D8" } };
        }

        private static LoginResult Login(Account account, bool createAccount, Action<Account> fill)
        {
            bool created = false;
            if (account == null)
            {
                if (!createAccount) throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
                ulong n = (ulong)accounts.Count + 1;
                account = new Account { PlayFabId = (0x3C1D5A7B9E2F4000UL + n * 0x9E3779B97F4A7C15UL).ToString("X16") };
                fill(account);
                accounts.Add(account);
                created = true;
            }
            current = account;
            return new LoginResult { PlayFabId = account.PlayFabId, NewlyCreated = created };
        }

        private static Account Find(string playFabId)
        {
            if (playFabId == null) return current;
            Account account = accounts.Find(a => a.PlayFabId == playFabId);
            if (account == null) throw new Refusal(PlayFabErrorCode.AccountNotFound, "User not found");
            return account;
        }

        private static void ReadFacebookToken(string token, out string facebookId, out string name)
        {
            if (!Facebook.Unity.AccessToken.TryRead(token, out facebookId, out name))
            {
                throw new Refusal(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token");
            }
        }

        // Players with the statistic ranked by value, highest first (position 0); a player without it
        // comes last with 0. Returns up to max entries (default 10) around the given player.
        private static List<PlayerLeaderboardEntry> Around(List<Account> players, Account player, string statisticName, int? max)
        {
            if (string.IsNullOrEmpty(statisticName)) throw new Refusal(PlayFabErrorCode.InvalidParams, "StatisticName is required");
            List<Account> ranked = players.Where(a => a.Statistics.ContainsKey(statisticName))
                .OrderByDescending(a => a.Statistics[statisticName]).ToList();
            if (!ranked.Contains(player)) ranked.Add(player);
            int count = Math.Max(1, Math.Min(max ?? 10, 100));
            int start = Math.Max(0, Math.Min(ranked.IndexOf(player) - (count - 1) / 2, ranked.Count - count));
            List<PlayerLeaderboardEntry> entries = new List<PlayerLeaderboardEntry>();
            for (int i = start; i < Math.Min(ranked.Count, start + count); i++)
            {
                int value;
                ranked[i].Statistics.TryGetValue(statisticName, out value);
                entries.Add(new PlayerLeaderboardEntry { PlayFabId = ranked[i].PlayFabId, DisplayName = ranked[i].DisplayName, StatValue = value, Position = i });
            }
            return entries;
        }

        // A receipt is valid only for a purchase the billing stand-in completed. The transaction id is
        // the Google Play purchase json's "orderId" (ReceiptJson); a Unity IAP receipt
        // ({"Store","TransactionID","Payload"}) gives its TransactionID; any other text is taken as the id.
        private static void CheckReceipt(string receipt)
        {
            string transactionId = TransactionIdOf(receipt);
            if (string.IsNullOrEmpty(transactionId) || !UnityEngine.Purchasing.BillingRecord.IsCompleted(transactionId))
            {
                throw new Refusal(PlayFabErrorCode.InvalidReceipt, "Receipt is not valid");
            }
        }

        private static string TransactionIdOf(string receipt)
        {
            if (string.IsNullOrEmpty(receipt)) return null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(receipt))
                {
                    JsonElement root = document.RootElement, value;
                    if (root.ValueKind != JsonValueKind.Object) return receipt;
                    if (root.TryGetProperty("orderId", out value) || root.TryGetProperty("TransactionID", out value)) return value.GetString();
                    if (root.TryGetProperty("json", out value) || root.TryGetProperty("Payload", out value)) return TransactionIdOf(value.GetString());
                    return null;
                }
            }
            catch (Exception e) when (e is JsonException || e is InvalidOperationException)
            {
                return receipt;
            }
        }
    }
}
