/*
 * Exercises ads, Facebook login, language switching and the rate button through the shared Game
 * harness: Start, PlayTutorials and FinishGame set up play, Run plays a script of clicks, keys and
 * frame counts, and TextOf and SpriteOf read what is on screen. Ad and sharing counters are
 * static, so each test reads them as baselines and asserts differences rather than absolute
 * values. Every test sets Constants.autoPlayIsOn back to false in a finally block, and tests that
 * set BillingRecord.paid clear it there too, so a failing assertion cannot leave either flag on
 * for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using datas;
using UnityEngine.Purchasing;
using views.ui;
using Xunit;

public class SocialTests : Game
{
	/// <summary>
	/// The trailing frames give the end screen time to hand over to the main menu before the next
	/// script step runs.
	/// </summary>
	const string BackToMenu = "click endScreen/backButton\nframes 100";

	// A time challenge from the main menu, played to its end, and back to the main menu.
	void PlayTimeChallenge()
	{
		Run("click timeChallengeButton\nframes 60");
		AutoplayTimeChallenge();
		Run("click tcEndScreen/backButton\nframes 100");
	}

	[Fact]
	public void WatchingAnAdFromTheMainMenuEarnsCoins()
	{
		try
		{
			Start();
			PlayTutorials();
			Run("click watchAdButton");
			// Before any game has been finished, the ad button gives no coins.
			Assert.Equal(0, data.coins);

			FinishGame(500);
			Run(BackToMenu);
			int coins = data.coins;
			Run("click watchAdButton\nframes 10");
			// Coins are read after returning to the menu, so only the video reward is measured,
			// not the coins the game itself earned.
			Assert.Equal(coins + data.videoCoinReward, data.coins);
			Assert.Equal(1, data.rewardedVideosWatched);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
		}
	}

	[Fact]
	public void AdsFollowTheSessionRulesUntilRemoved()
	{
		try
		{
			Start();
			PlayTutorials();
			// Baselines are read after the tutorials so that only ads caused by the games below
			// are counted.
			int interstitials = Supersonic.interstitialsShown, banners = Supersonic.bannersShown;
			FinishGame(1000);
			Run(BackToMenu);
			FinishGame(1);
			Run(BackToMenu);
			FinishGame(1);
			Run(BackToMenu);
			// Three finished sessions have shown no interstitial; the fourth, checked next, shows
			// the first one.
			Assert.Equal(interstitials, Supersonic.interstitialsShown);
			FinishGame(1);
			Assert.Equal(4, data.numSessions);
			Assert.Equal(interstitials + 1, Supersonic.interstitialsShown);
			Assert.Equal(banners, Supersonic.bannersShown);

			// The banner shows from the next game on; the ad waits minSessionTimeBetweenAds.
			Run(BackToMenu);
			// The time challenge also ends a session: the banner appears, but the interstitial
			// count stays put while the minimum time between ads has not passed.
			PlayTimeChallenge();
			Assert.Equal(banners + 1, Supersonic.bannersShown);
			Assert.Equal(interstitials + 1, Supersonic.interstitialsShown);

			// A new start keeps the sessions and starts the ad timer anew.
			Start();
			Assert.Equal(4, data.numSessions);
			FinishGame(1);
			Assert.Equal(banners + 2, Supersonic.bannersShown);
			Assert.Equal(interstitials + 2, Supersonic.interstitialsShown);

			Run(BackToMenu);
			// With paid set, the buy flow succeeds; it is cleared straight away so later starts do
			// not buy again.
			BillingRecord.paid = true;
			Run("click removeAdButton\nframes 30\nclick buyNowButton\nframes 30");
			BillingRecord.paid = false;
			Assert.True(data.adsRemoved);
			Start();
			FinishGame(1);
			// Once ads are removed, a finished game adds neither a banner nor an interstitial.
			Assert.Equal(banners + 2, Supersonic.bannersShown);
			Assert.Equal(interstitials + 2, Supersonic.interstitialsShown);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
			BillingRecord.paid = false;
		}
	}

	[Fact]
	public void FacebookConnectShowsThePlayerOnBothLeaderboards()
	{
		try
		{
			Start();
			PlayTutorials();
			FinishGame(1000);
			Run(BackToMenu);
			PlayTimeChallenge();
			Assert.Equal("Connect with Facebook", TextOf("facebookConnectText"));

			// Until the picture has come, the leaderboard shows no empty white image.
			float alpha = -1;
			// Records the first leaderboard image's alpha at the moment friends are loaded but the
			// picture is not; the initial -1 makes the test fail if that moment never happens.
			data.friendsChangedEvent.AddListener(() => { if (data.friendsLoaded && data.self.facebookPicture == null) alpha = main.appView.mainMenuScreen.highScoreViews[0].references.image.color.a; });
			Run("click facebookConnectButton\nframes 10");
			Assert.Equal(0f, alpha);
			Assert.Equal("Test User", TextOf("nameText"));
			Assert.Equal(data.highScore.ToString(), TextOf("scoreText"));
			Assert.Equal("picture_100000000000001", SpriteOf("image").name);
			Run("click timeChallengeTabButton\nframes 10");
			Assert.Equal(data.tcHighScore.ToString(), TextOf("scoreText"));
			Run("click standardTabButton\nframes 10");
			Assert.Equal(data.highScore.ToString(), TextOf("scoreText"));
			// Without different scores, the two tab checks above would pass even if the tabs did
			// not switch.
			Assert.NotEqual(data.highScore, data.tcHighScore);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
		}
	}

	[Fact]
	public void ProgressFollowsTheFacebookAccountToANewDevice()
	{
		// A fresh temporary prefs file acts as a second device with no saved game; it is deleted
		// in the finally block.
		string secondDevice = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
		try
		{
			Start();
			PlayTutorials();
			Run("click facebookConnectButton\nframes 10");
			FinishGame(1000);
			Run(BackToMenu);
			PlayTimeChallenge();
			Run("key Alpha1\nkey Alpha1\nkey Alpha1\nclick themeButton\nframes 30\nclick buyWithCoins 2\nframes 10\nclick themePopup/closeButton\nframes 30");
			BillingRecord.paid = true;
			Run("click removeAdButton\nframes 30\nclick buyNowButton\nframes 30");
			BillingRecord.paid = false;
			Run("frames 10");
			// Read after both purchases, so the new device must bring back the coins spent and the
			// paid removal.
			int coins = data.coins, highScore = data.highScore, tcHighScore = data.tcHighScore;
			Assert.True(app.IsThemeUnlocked(ThemeType.LIGHT));
			Assert.True(data.adsRemoved);

			// The login is kept in the saved game: a new start is still connected.
			Start();
			Run("frames 10");
			Assert.Equal("Test User", TextOf("nameText"));
			Assert.Equal(highScore.ToString(), TextOf("scoreText"));

			// A new device on the same game server: a new account until Facebook finds the linked one.
			Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", secondDevice);
			// Setup reloads the player from the file named by PLAYERPREFS_FILE, which does not
			// exist yet, so the assertions below see an empty account.
			Player.Setup();
			PlayTutorials();
			Assert.Equal(0, data.highScore);
			Assert.Equal(0, data.coins);
			Assert.False(data.adsRemoved);
			Run("click facebookConnectButton\nframes 10");
			Assert.Equal(coins, data.coins);
			Assert.Equal(highScore, data.highScore);
			Assert.Equal(tcHighScore, data.tcHighScore);
			Assert.True(app.IsThemeUnlocked(ThemeType.LIGHT));
			Assert.True(data.adsRemoved);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
			BillingRecord.paid = false;
			File.Delete(secondDevice);
		}
	}

	[Fact]
	public void TheSystemLanguageAndTheXKeyChangeTheTextsOfEveryScreen()
	{
		try
		{
			Start("tr_TR.UTF-8");
			Assert.Equal("Parçayı tahtanın altına sürükle, aynı renkten 3 blok birleşsin", TextOf("tutorialText"));
			PlayTutorials();

			// X goes through the eleven languages and back.
			HashSet<string> connectTexts = new HashSet<string>();
			// Eleven presses must give eleven different texts and end on the starting language.
			for (int i = 0; i < 11; i++)
			{
				Run("key X");
				connectTexts.Add(TextOf("facebookConnectText"));
			}
			Assert.Equal(11, connectTexts.Count);
			Assert.Equal("Facebook ile bağlan", TextOf("facebookConnectText"));

			// One more press moves from Turkish to French; each later X moves one language
			// further.
			Run("key X\nclick optionsButton\nframes 30\nclick tutorialButton\nframes 60");
			Assert.Equal("Fais glisser la pièce sous le plateau pour réunir 3 blocs d'une couleur", TextOf("tutorialText"));
			Run("click gameHud/backButton\nframes 100\nclick removeAdButton\nframes 30\nkey X");
			Assert.Equal("QUITAR ANUNCIOS", TextOf("title"));
			Run("click removeAdsPopup/closeButton\nframes 30\nclick themeButton\nframes 30\nkey X");
			Assert.Equal("o", TextOf("orText"));
			Assert.Equal("Prossimamente", TextOf("comingSoonText"));
			Run("click themePopup/closeButton\nframes 30");

			FinishGame(1);
			Run("key X");
			Assert.Equal("COMPARTILHE SUA MELHOR JOGADA", TextOf("shareText"));
		}
		finally
		{
			Constants.autoPlayIsOn = false;
		}
	}

	[Fact]
	public void TheRateButtonOpensTheStoreAndSendsItsEvent()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		try
		{
			Start();
			PlayTutorials();
			// Console output is captured here because the store URL is only visible as the OpenURL
			// line written there.
			Console.SetOut(output);
			Run("click rateButton");
		}
		finally
		{
			// Restored before the assertions run, so a failure cannot leave the console
			// redirected.
			Console.SetOut(console);
		}
		Assert.Contains("OpenURL: market://details?id=com.example.puzzlegame", output.ToString());
		Assert.Equal(EventNames.RATE_CLICKED, ServerEvents().Last());
	}
}
