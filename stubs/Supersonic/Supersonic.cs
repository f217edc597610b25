// Stand-in for the Supersonic (ironSource) ads SDK for Unity: `Supersonic.Agent` and the static
// `SupersonicEvents`. Rewarded video is available once initialised and a shown video completes
// (rewarded, then closed); interstitials and banners are only recorded in the public static counters.
using System;

public class Supersonic
{
	static readonly SupersonicAgent agent = new SupersonicAgent();

	public static SupersonicAgent Agent { get { return agent; } }

	// What was asked, for tests and the host.
	public static int interstitialsShown;
	public static int bannersShown;
}

public class SupersonicAgent
{
	bool rewardedVideoInitialized;
	bool interstitialInitialized;

	public void validateIntegration()
	{
		UnityEngine.Debug.Log("[ads] integration validated");
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		rewardedVideoInitialized = true;
		SupersonicEvents.RewardedVideoAvailabilityChanged(true);
	}

	public bool isRewardedVideoAvailable()
	{
		return rewardedVideoInitialized;
	}

	public void showRewardedVideo()
	{
		if (!rewardedVideoInitialized)
		{
			SupersonicEvents.RewardedVideoAdShowFailed(new SupersonicError("No ads to show"));
			return;
		}
		UnityEngine.Debug.Log("[ads] rewarded video shown");
		// Both events are raised inside this call, before it returns; the SDK raises them later,
		// once the video has been watched.
		SupersonicEvents.RewardedVideoAdRewarded();
		SupersonicEvents.RewardedVideoAdClosed();
	}

	public void initInterstitial(string appKey, string userId)
	{
		interstitialInitialized = true;
	}

	public bool isInterstitialReady()
	{
		return interstitialInitialized;
	}

	public void showInterstitial()
	{
		Supersonic.interstitialsShown++;
		UnityEngine.Debug.Log("[ads] interstitial shown");
	}

	public void displayBanner()
	{
		Supersonic.bannersShown++;
		UnityEngine.Debug.Log("[ads] banner shown");
	}

	/// <summary>
	/// Does nothing here, while the SDK's hideBanner takes the shown banner off the screen;
	/// bannersShown is not lowered.
	/// </summary>
	public void hideBanner() { }
}

public class SupersonicError
{
	readonly string description;

	public SupersonicError(string description)
	{
		this.description = description;
	}

	public string getDescription()
	{
		return description;
	}
}

public static class SupersonicEvents
{
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<SupersonicError> onRewardedVideoAdShowFailedEvent;

	internal static void RewardedVideoAvailabilityChanged(bool available)
	{
		onRewardedVideoAvailabilityChangedEvent?.Invoke(available);
	}

	internal static void RewardedVideoAdRewarded()
	{
		onRewardedVideoAdRewardedEvent?.Invoke();
	}

	internal static void RewardedVideoAdClosed()
	{
		onRewardedVideoAdClosedEvent?.Invoke();
	}

	internal static void RewardedVideoAdShowFailed(SupersonicError error)
	{
		onRewardedVideoAdShowFailedEvent?.Invoke(error);
	}
}
