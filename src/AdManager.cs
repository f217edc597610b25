/*
 * Wraps the Supersonic agent for rewarded videos, interstitials and a banner, and keeps the ad
 * state the game reads. Initialize subscribes four rewarded-video handlers once, then starts both
 * ad types with the device id. ShowRewardVideo holds one pending handler. The SDK's rewarded event
 * only sets a flag, and the closed or show-failed event passes SUCCESS or FAILED to that handler
 * through FinishRewardVideo. Availability changes are copied into isVideoAvailable before
 * videoAvailabilityChangedEvent fires. isBannerShown lets HideBanner skip the SDK call when no
 * banner was shown.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using datas;

/// <summary>
/// Ads over the Supersonic SDK: rewarded videos, interstitials and the banner.
/// Callers check appData.adsRemoved before showing interstitials and banners.
/// </summary>
public static class AdManager
{
    private const string APP_KEY = "4c1b5a7d";

    public static bool isVideoAvailable;

    //Fired whenever rewarded video availability changes; read isVideoAvailable.
    public static UnityEvent videoAvailabilityChangedEvent = new UnityEvent();

    private static bool isInitialized;
    private static bool isBannerShown;

    private static Action<WatchVideoResultEnum> rewardVideoHandler;
    private static bool rewardVideoRewarded;

    // ================================
    // Init

    public static void Initialize()
    {
        // The guard stops repeated Initialize calls from subscribing the handlers twice, which
        // would deliver each result twice; the SDK init calls below still run on every call.
        if (!isInitialized)
        {
            SupersonicEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedHandler;
            SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedHandler;
            SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedHandler;
            SupersonicEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedHandler;
            isInitialized = true;
        }

        string userId = SystemInfo.deviceUniqueIdentifier;
        Supersonic.Agent.initRewardedVideo(APP_KEY, userId);
        Supersonic.Agent.initInterstitial(APP_KEY, userId);
    }

    // ================================
    // Rewarded Video

    public static void ShowRewardVideo(Action<WatchVideoResultEnum> handler)
    {
        // Both the cached flag and the SDK are asked; when either says no, the handler gets FAILED
        // at once and nothing is stored.
        if (!isVideoAvailable || !Supersonic.Agent.isRewardedVideoAvailable())
        {
            Debug.LogWarning("Rewarded video is not available.");
            if (handler != null)
            {
                handler(WatchVideoResultEnum.FAILED);
            }
            return;
        }

        // Only one handler is held; a second show before the first ad closes replaces it, and the
        // earlier handler is then never called.
        rewardVideoHandler = handler;
        rewardVideoRewarded = false;
        Supersonic.Agent.showRewardedVideo();
    }

    private static void RewardedVideoAvailabilityChangedHandler(bool available)
    {
        isVideoAvailable = available;
        videoAvailabilityChangedEvent.Invoke();
    }

    private static void RewardedVideoAdRewardedHandler()
    {
        // Only marks the reward; the result is delivered when the ad closes, so an ad closed
        // without this event counts as FAILED.
        rewardVideoRewarded = true;
    }

    private static void RewardedVideoAdClosedHandler()
    {
        FinishRewardVideo(rewardVideoRewarded ? WatchVideoResultEnum.SUCCESS : WatchVideoResultEnum.FAILED);
    }

    private static void RewardedVideoAdShowFailedHandler(SupersonicError error)
    {
        Debug.LogWarning("Rewarded video failed: " + error.getDescription());
        FinishRewardVideo(WatchVideoResultEnum.FAILED);
    }

    private static void FinishRewardVideo(WatchVideoResultEnum result)
    {
        // Handler and flag are cleared before the call, so a show started from inside the handler
        // begins with fresh state and a later closed or failed event finds no handler.
        Action<WatchVideoResultEnum> handler = rewardVideoHandler;
        rewardVideoHandler = null;
        rewardVideoRewarded = false;

        if (handler != null)
        {
            handler(result);
        }
    }

    // ================================
    // Interstitial

    public static void ShowInterstitialAd()
    {
        if (Supersonic.Agent.isInterstitialReady())
        {
            Supersonic.Agent.showInterstitial();
        }
        else
        {
            Debug.Log("Interstitial is not ready.");
        }
    }

    // ================================
    // Banner

    public static void ShowBanner()
    {
        Supersonic.Agent.displayBanner();
        isBannerShown = true;
    }

    public static void HideBanner()
    {
        // Without an earlier ShowBanner call the SDK is not asked to hide anything; IapManager
        // calls this once ads are removed.
        if (!isBannerShown)
        {
            return;
        }

        Supersonic.Agent.hideBanner();
        isBannerShown = false;
    }
}
