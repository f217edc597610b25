/*
 * Checks the game modes: the time challenge unlocked by score, the pause popup, and the start
 * boost. Standard games are played by autoplay through Game.FinishGame, then left for the main
 * menu. Autoplay is static and is switched off in finally blocks, since a failed assert would
 * otherwise leave it on for later tests.
 */
using System;
using System.IO;
using datas;
using references;
using views.ui;
using Xunit;

public class ModesTests : Game
{
	static GameHudReferences Hud => References.instance.gameHud.GetComponent<GameHudReferences>();

	void PlayStandardGame(int minScore)
	{
		// FinishGame leaves the end screen open; the back button and 90 frames return to the main
		// menu.
		FinishGame(minScore);
		Run("click endScreen/backButton\nframes 90");
	}

	[Fact]
	public void TimeChallengeUnlocksAtTheScoreAndEndsAfterSixtySeconds()
	{
		// A second server file that this player never used; pointing PLAYFAB_FILE at it later
		// makes the server lose the session. It is not one of Game's files, so this test deletes
		// it.
		string lostServer = Path.Combine(Path.GetTempPath(), "playfab-" + Guid.NewGuid().ToString("N") + ".json");
		try
		{
			Start();
			PlayTutorials();
			MainMenuReferences menu = References.instance.mainMenu.GetComponent<MainMenuReferences>();
			// Until the unlock score the menu shows the disabled button, whose click opens the
			// unlock popup.
			Assert.False(menu.timeChallengeButton.gameObject.activeSelf);
			Run("click timeChallengeDisabledButton\nframes 30");
			Assert.True(app.IsPopupOpen(PopupType.UNLOCK_MODE));
			Assert.Equal("SCORE 1000 POINTS IN A STANDARD GAME TO UNLOCK THE TIME CHALLENGE", TextOf("description"));
			Run("click unlockModePopup/closeButton\nframes 30");
			Assert.False(app.IsPopupOpen(PopupType.UNLOCK_MODE));

			while (data.highScore < Constants.TIME_CHALLENGE_UNLOCK_SCORE_AMOUNT) PlayStandardGame(Constants.TIME_CHALLENGE_UNLOCK_SCORE_AMOUNT);
			Assert.True(menu.timeChallengeButton.gameObject.activeSelf);
			Assert.False(menu.timeChallengeDisabledButton.gameObject.activeSelf);

			// The timer waits for the first drop, then counts down in the HUD.
			Run("click timeChallengeButton\nframes 120");
			Assert.Equal(GameMode.TIME_CHALLENGE, data.currentGameData.gameMode);
			Assert.Equal("60", Hud.timerText.text);
			// At least the 120 frames after the release, 2 seconds at 1/60 s each, run on the
			// timer, so 60 falls below 59; the HUD shows timeLeft truncated to an int.
			Run("drag 270 320 540 700\nframes 120");
			Assert.True(data.currentGameData.timeLeft < 59f);
			Assert.Equal(((int)data.currentGameData.timeLeft).ToString(), Hud.timerText.text);

			// The finished game moves to oldGameData; its end screen shows its score, pieces,
			// blocks and a rank out of a player count.
			AutoplayTimeChallenge();
			GameData played = data.oldGameData;
			TCEndScreenReferences end = References.instance.tcEndScreen.GetComponent<TCEndScreenReferences>();
			Assert.Equal(0f, played.timeLeft);
			Assert.True(played.score > 0);
			Assert.Equal(played.score.ToString(), end.scoreText.text);
			Assert.Equal(played.piecesPlayed.ToString(), end.piecesPlayedAmount.text);
			Assert.Equal(played.blocksDestroyed.ToString(), end.blocksDestroyedAmount.text);
			Assert.Matches("^RANK [1-9][0-9]*$", end.rankText.text);
			Assert.Matches("^OUT OF [1-9][0-9]* PLAYERS$", end.numPlayersText.text);
			Assert.Equal(played.score, data.tcHighScore);

			// A server that no longer knows the session gives no rank: the rank stays "-", the loading icon stops.
			Run("click tcEndScreen/tryAgainButton\nframes 60");
			Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);
			Assert.Equal(60f, data.currentGameData.timeLeft);
			// The switch happens after Try Again, so only this second challenge reports to a
			// server without the session.
			Environment.SetEnvironmentVariable("PLAYFAB_FILE", lostServer);
			AutoplayTimeChallenge();
			// With no rank answer the text stays "RANK -" and the loading icon is hidden.
			Assert.Equal("RANK -", end.rankText.text);
			Assert.True(end.rankText.gameObject.activeSelf);
			Assert.False(end.loadingIcon.gameObject.activeSelf);
			// The menu and the saved time-challenge high score keep the better of the two scores.
			int best = System.Math.Max(played.score, data.oldGameData.score);
			Run("click tcEndScreen/backButton\nframes 90");
			Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
			Assert.Equal(best.ToString(), menu.timeChallengeHighscoreText.text);

			// A fresh Start reads the saved best back from the prefs file.
			Start();
			Assert.Equal(best, data.tcHighScore);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
			File.Delete(lostServer);
		}
	}

	[Fact]
	public void ThePausePopupTogglesSoundRestartsAndLeaves()
	{
		try
		{
			Start();
			PlayTutorials();
			// Sound and music muted from the pause popup are checked again later in the options
			// popup, since both show the same settings.
			Run("click playButton\nframes 60\nclick pauseButton\nframes 30");
			Assert.True(app.IsPopupOpen(PopupType.PAUSE));
			Run("click soundButton\nclick musicButton\nclick pausePopup/closeButton\nframes 30");
			Assert.False(app.IsPopupOpen(PopupType.PAUSE));
			Assert.True(data.soundSettings.isSoundMuted && data.soundSettings.isMusicMuted);

			// Nothing scored: Restart gives a fresh game.
			GameData first = data.activeGameData;
			// With no score, Restart replaces activeGameData with a new object and stays in the
			// game.
			Run("click pauseButton\nframes 30\nclick restartButton\nframes 60");
			Assert.NotSame(first, data.activeGameData);
			Assert.Equal(ScreenType.GAME_HUD, data.currentScreen);

			// Opening themes from the pause popup closes the pause popup.
			Run("click pauseButton\nframes 30\nclick themeButton\nframes 30");
			Assert.True(app.IsPopupOpen(PopupType.THEME));
			Assert.False(app.IsPopupOpen(PopupType.PAUSE));
			Run("key Escape\nframes 30\nclick pauseButton\nframes 30\nclick homeButton\nframes 90");
			Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
			Run("click optionsButton\nframes 30");
			OptionsReferences options = References.instance.optionsPopup.GetComponent<OptionsReferences>();
			Assert.Same(data.theme.soundOff, options.soundButton.image.sprite);
			Assert.Same(data.theme.musicOff, options.musicButton.image.sprite);

			// Scored: Restart ends the game, and pausing is refused while it ends.
			Run("click optionsPopup/closeButton\nframes 30\nclick playButton\nframes 60\nkey Space\nframes 10\nkey Space\nframes 240");
			Assert.True(data.activeGameData.score > 0);
			// Once it has scored, Restart puts the game in ENDING, and a pause click 2 frames
			// later opens nothing.
			Run("click pauseButton\nframes 30\nclick restartButton\nframes 2");
			Assert.Equal(GameState.ENDING, data.currentGameData.state);
			Run("click pauseButton\nframes 2");
			Assert.False(app.IsPopupOpen(PopupType.PAUSE));
			Run("frames 300");
			Assert.Equal(ScreenType.END_SCREEN, data.currentScreen);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
		}
	}

	[Fact]
	public void TheStartBoostIsFreeOnceThenCostsCoinsOrAVideo()
	{
		try
		{
			Start();
			PlayTutorials();
			// Three standard games make three sessions; the fourth game's Play shows no start
			// boost offer yet.
			for (int i = 0; i < 3; i++) PlayStandardGame(600);
			Assert.Equal(3, data.numSessions);
			Run("click playButton\nframes 60");
			Assert.False(Hud.startBoostTutorial.activeSelf);
			Run("click pauseButton\nframes 30\nclick homeButton\nframes 90");
			PlayStandardGame(600);
			// One more game meets both conditions asserted here before the offer is expected.
			Assert.True(data.numSessions > data.numSessionsBeforeAd && data.highScore > 500);

			// The first boost is free; it plays startBoostPower pieces and refuses the pause meanwhile.
			Run("click playButton\nframes 60");
			Assert.True(Hud.startBoostTutorial.activeSelf);
			GameData game = data.activeGameData;
			// The free boost starts boosting at once, and a pause click during it opens nothing.
			Run("click startBoostFreeButton\nframes 30\nclick pauseButton\nframes 2");
			Assert.True(game.isStartBoosting);
			Assert.False(app.IsPopupOpen(PopupType.PAUSE));
			// The boost is polled for at most 1000 frames, 10 at a time; it must end having played
			// exactly startBoostPower pieces.
			for (int i = 0; i < 100 && game.isStartBoosting; i++) Run("frames 10");
			Assert.False(game.isStartBoosting);
			Assert.Equal(data.startBoostPower, game.piecesPlayed);

			// Later boosts: a rewarded video, or startBoostCost coins.
			Run("frames 60\nclick pauseButton\nframes 30\nclick restartButton\nframes 60");
			Assert.True(Hud.startBoostRealObject.activeSelf);
			// After the free boost the paid offer shows; the video button counts one rewarded
			// video and starts a boost.
			Run("click startBoostAdButton\nframes 2");
			Assert.True(data.activeGameData.isStartBoosting);
			Assert.Equal(1, data.rewardedVideosWatched);
			for (int i = 0; i < 100 && data.activeGameData.isStartBoosting; i++) Run("frames 10");
			// Alpha1 adds 200 coins so the coin button can pay.
			Run("frames 60\nclick pauseButton\nframes 30\nclick restartButton\nframes 60\nkey Alpha1\nframes 2");
			int coins = data.coins;
			Run("click startBoostCoinButton\nframes 2");
			Assert.True(data.activeGameData.isStartBoosting);
			// The coin boost takes exactly startBoostCost coins.
			Assert.Equal(coins - data.startBoostCost, data.coins);
		}
		finally
		{
			Constants.autoPlayIsOn = false;
		}
	}
}
