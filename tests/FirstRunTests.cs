/*
 * Checks a first launch: the three tutorials leading to the main menu, a drop that misses,
 * settings kept across a quit, and the menu in the system language. Each Start rebuilds the scene
 * but keeps the test's prefs file, so a second Start sees what the first run saved.
 */
using System;
using System.IO;
using views.ui;
using Xunit;

public class FirstRunTests : Game
{
	[Fact]
	public void NewPlayerGoesThroughTheThreeTutorialsToTheMainMenu()
	{
		Start();
		Assert.Equal(0, data.tutorialGameData.tutorialID);
		Assert.Equal("Drag the piece under the board to make 3 blocks of one colour touch", TextOf("tutorialText"));
		Run("frames 30\ndrag 540 320 540 700\nframes 300");
		Assert.Equal(1, data.tutorialGameData.tutorialID);
		Run("drag 540 320 405 700\nframes 300\ndrag 540 320 540 700\nframes 300");
		Assert.True(data.tutorialsFinished);
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);

		Start();
		Assert.Equal(ScreenType.MAIN_MENU, data.currentScreen);
	}

	[Fact]
	public void WhatThePlayerChangedIsSavedWhenTheProgramEnds()
	{
		Start();
		PlayTutorials();
		// Player.Main reads these lines from the console until quit, then calls Frame.Pause(true);
		// one Alpha1 press accounts for the 200 coins asserted after the restart.
		Console.SetIn(new StringReader("click optionsButton\nframes 30\nclick soundButton\nclick optionsPopup/closeButton\nframes 30\nkey Alpha1\nquit"));
		Player.Main();

		Start();
		Assert.True(data.soundSettings.isSoundMuted);
		Assert.Equal(200, data.coins);
	}

	[Fact]
	public void AMissedDropKeepsTheTutorial()
	{
		Start();
		// The same drag as the first tutorial's but ending at x 180, which the asserts treat as a
		// missed drop.
		Run("frames 30\ndrag 540 320 180 700\nframes 300");
		Assert.Equal(0, data.tutorialGameData.tutorialID);
		Assert.False(data.tutorialsFinished);
	}

	[Fact]
	public void TheSystemLanguageIsFollowed()
	{
		// Application.systemLanguage takes "de" from LC_ALL, so the menu texts are the German
		// ones.
		Start("de_DE.UTF-8");
		PlayTutorials();
		Assert.Equal("Mit Facebook verbinden", TextOf("facebookConnectText"));
		Assert.Equal("STANDARD", TextOf("standardTabText"));
		Assert.Equal("ZEITRENNEN", TextOf("timeChallengeTabText"));
	}
}
