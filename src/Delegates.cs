/*
 * Every signature begins with a success flag; the leaderboard, purchase and picture callbacks also
 * pass back the statistic name, product or Facebook id of their request, so one handler can tell
 * which request answered.
 */
using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Purchasing;

// Callbacks of PFManager and FBManager.

public delegate void SetUserStatisticsDelegate(bool result);

public delegate void GetTimeChallengePlayerCountDelegate(bool result, int numPlayers);

public delegate void GetStatRankingDelegate(bool result, int ranking);

public delegate void LeaderboardHandlerDelegate(string statisticName, bool result, List<PlayerLeaderboardEntry> leaderboard);

public delegate void ValidatePurchaseDelegate(Product product, bool result, string message);

public delegate void GetTimeDelegate(bool result, DateTime time);

/// <summary>
/// The picture defaults to null, so a failed request can be reported without a sprite.
/// </summary>
public delegate void PictureHandlerDelegate(string facebookId, bool result, Sprite picture = null);
