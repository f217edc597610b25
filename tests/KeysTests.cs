/*
 * Drives the game by keys: Escape on each screen and the test keys for coins, theme, language,
 * speed, the time-challenge statistic and autoplay. Autoplay, the time multiplier and the language
 * are static and outlive a test, so both tests put them back in finally blocks.
 */
using datas;
using UnityEngine;
using views.ui;
using Xunit;

public class KeysTests : Game
{
	[Fact]
	public void EscapeClosesThePopupLeavesTheGameReturnsFromTheEndScreenAndQuitsOnTheMainMenu()
	{
		Start();
		PlayTutorials();
		Run("click optionsButton\nframes 30\nkey Escape\nframes 30");
		Assert.False(data.HasActivePopup());
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);

		// One drop in a new game makes piecesPlayed 1; Escape then leaves to the main menu, and
		// the asserts show the same GameData object is resumed by Play.
		Run("click playButton\nframes 60\ndrag 270 320 180 700\nframes 60\nkey Escape\nframes 30");
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
		GameData kept = data.activeGameData;
		Assert.Equal(1, kept.piecesPlayed);
		Run("click playButton\nframes 60");
		Assert.Same(kept, data.currentGameData);
		Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);

		try
		{
			// Space turns autoplay on for 10 frames and off; after the game has scored, Restart
			// ends it and leads to the end screen.
			Run("key Space\nframes 10\nkey Space\nframes 240\nclick pauseButton\nframes 30\nclick restartButton\nframes 300");
		}
		finally
		{
			Constants.autoPlayIsOn = false;
		}
		Assert.Equal(ScreenType.END_SCREEN, data.currentScreen);
		Run("key Escape\nframes 30");
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
		Assert.Null(data.oldGameData);
		Assert.False(Application.quitRequested);

		// Escape on the main menu calls Application.Quit, which here only sets quitRequested.
		Run("key Escape");
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void TestKeysChangeThemeLanguageSpeedCoinsSendAStatisticAndPlayByThemselves()
	{
		Start();
		PlayTutorials();
		try
		{
			// From 0 coins after the tutorials, each Alpha1 adds 200 (600) and the asserted 550
			// shows Alpha2 takes away 50.
			Run("key Alpha1\nkey Alpha1\nkey Alpha1\nkey Alpha2");
			Assert.Equal(550, data.coins);
			// Click picks the second active, enabled buyWithCoins button; 550 coins pay the 500 it
			// costs.
			Run("click themeButton\nframes 30\nclick buyWithCoins 2\nframes 5\nkey Escape\nframes 30");
			Assert.Equal(ThemeType.LIGHT, data.themeType);
			Run("key C");
			Assert.Equal(ThemeType.DARK, data.themeType);
			Run("key C");
			Assert.Equal(ThemeType.LIGHT, data.themeType);

			// Two X presses land on Turkish, checked through a menu text.
			Run("key X\nkey X");
			Assert.Equal(LanguageID.TR, data.languageID);
			Assert.Equal("STANDART", TextOf("standardTabText"));

			// From the default, four RightArrow presses give 8×; one LeftArrow halves it to 4×,
			// UpArrow resets to 1× and five LeftArrow reach 0.1×.
			Run("key RightArrow\nkey RightArrow\nkey RightArrow\nkey RightArrow");
			Assert.Equal(8f, Constants.timeMultiplier);
			float timer = data.appSessionTimer;
			Run("frames 60");
			// 60 frames of 1/60 s are one second, which at 8× adds 8 to the session timer,
			// compared to 2 decimal places.
			Assert.Equal(timer + 8f, data.appSessionTimer, 2);
			Run("key LeftArrow");
			Assert.Equal(4f, Constants.timeMultiplier);
			Run("key UpArrow");
			Assert.Equal(1f, Constants.timeMultiplier);
			Run("key LeftArrow\nkey LeftArrow\nkey LeftArrow\nkey LeftArrow\nkey LeftArrow");
			Assert.Equal(0.1f, Constants.timeMultiplier);
			Run("key UpArrow");

			// The count of time-challenge players and this player's rank among them: a player without
			// the statistic would rank after all who have it.
			Run("key P");
			int count = PFManager.numPlayersForTimeChallenge, rank = -1;
			Assert.True(count >= 1);
			// The callback must run before the assert, or rank stays -1 and falls outside the
			// range.
			PFManager.GetRankingInStatistics(StatisticNames.TIME_CHALLENGE, (ok, r) => rank = r);
			Assert.InRange(rank, 0, count - 1);

			// Autoplay plays pieces by itself until Space stops it.
			Run("click playButton\nframes 60\nkey Space\nframes 30\nkey Space\nframes 120");
			int played = data.activeGameData.piecesPlayed;
			Assert.True(played > 10);
			Run("frames 120");
			Assert.Equal(played, data.activeGameData.piecesPlayed);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
			Constants.timeMulIndex = 4;
			Constants.timeMultiplier = Constants.timeMultiplierTable[Constants.timeMulIndex];
			LM.SelectLanguage(LanguageID.EN);
		}
	}

	/// <summary>
	/// Replaying the tutorials from Options goes straight to the game HUD at tutorial 0; after the
	/// third drop tutorialGameData is cleared and the main menu returns.
	/// </summary>
	[Fact]
	public void TheOptionsTutorialButtonReplaysTheTutorialsToTheMainMenu()
	{
		Start();
		PlayTutorials();
		Run("click optionsButton\nframes 30\nclick tutorialButton\nframes 30");
		Assert.False(data.HasActivePopup());
		Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);
		Assert.Equal(0, data.tutorialGameData.tutorialID);
		Assert.Equal("Drag the piece under the board to make 3 blocks of one colour touch", TextOf("tutorialText"));
		Run("drag 540 320 540 700\nframes 300");
		Assert.Equal(1, data.tutorialGameData.tutorialID);
		Run("drag 540 320 405 700\nframes 300");
		Assert.Equal(2, data.tutorialGameData.tutorialID);
		Run("drag 540 320 540 700\nframes 300");
		Assert.Null(data.tutorialGameData);
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
	}
}
