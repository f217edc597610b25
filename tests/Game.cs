using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using views.ui;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game through the Player's own setup, with PlayerPrefs and the game server in fresh temporary files.
public abstract class Game : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets unused file names. A second
	/// Start within one test reuses them.
	/// </summary>
	protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
	readonly string serverFile = Path.Combine(Path.GetTempPath(), "playfab-" + Guid.NewGuid().ToString("N") + ".json");

	protected Main main => Player.main;
	protected AppController app => main.appController;
	protected datas.AppData data => main.appData;

	/// <summary>
	/// Environment variables are process-wide, which is why test parallelization is disabled for
	/// the assembly.
	/// </summary>
	protected void Start(string lang = "en_US.UTF-8")
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
		Environment.SetEnvironmentVariable("PLAYFAB_FILE", serverFile);
		Environment.SetEnvironmentVariable("LC_ALL", lang);
		Player.Setup();
	}

	/// <summary>
	/// File.Delete does nothing for a file that was never written.
	/// </summary>
	public void Dispose()
	{
		File.Delete(prefsFile);
		File.Delete(serverFile);
	}

	protected void Run(string commands)
	{
		// Each line is one Player.Command, so an empty string sends one empty command.
		foreach (string line in commands.Split('\n')) Player.Command(line);
	}

	// The three tutorials, each won by one drop of its piece.
	protected void PlayTutorials()
	{
		Run("frames 30\ndrag 540 320 540 700\nframes 300\ndrag 540 320 405 700\nframes 300\ndrag 540 320 540 700\nframes 300");
	}

	protected static string TextOf(string name)
	{
		// Only active objects count. First throws when none carries a Text, which fails the
		// calling test.
		return GameObject.all.Where(go => go.activeInHierarchy && go.name == name).SelectMany(go => go.Components).OfType<Text>().First().text;
	}

	protected static Sprite SpriteOf(string name)
	{
		return GameObject.all.First(go => go.activeInHierarchy && go.name == name).GetComponent<Image>().sprite;
	}

	// A standard game from the main menu, played by autoplay (Space) until it has scored minScore,
	// then ended through the pause popup's Restart; leaves the end screen open.
	protected void FinishGame(int minScore)
	{
		Run("click playButton\nframes 60\nkey Space");
		// The loop is capped at 5000 single frames so a game that never reaches minScore cannot
		// hang the test; the assert below then fails.
		for (int i = 0; i < 5000 && data.currentScreen == ScreenType.GAME_HUD && data.activeGameData.score < minScore; i++) Run("frames 1");
		Run("key Space\nframes 240");
		if (data.currentScreen == ScreenType.GAME_HUD) Run("click pauseButton\nframes 30\nclick restartButton\nframes 300");
		Assert.Equal(ScreenType.END_SCREEN, data.currentScreen);
	}

	// The running time challenge, played by autoplay until its time is over (autoplay then stops: it
	// moves each time the game waits, which is when the game would end); leaves its end screen open.
	protected void AutoplayTimeChallenge()
	{
		Run("key Space");
		for (int i = 0; i < 5000 && !data.currentGameData.timeChallengeIsOver; i++) Run("frames 1");
		Run("key Space\nframes 300");
		Assert.Equal(ScreenType.TC_END_SCREEN, data.currentScreen);
	}

	// The names of the events the game server kept for the logged-in player.
	protected static List<string> ServerEvents()
	{
		// Reads the private static field current by reflection. If it or Events is renamed,
		// GetField returns null and this fails at run time.
		object account = typeof(PlayFab.PlayFabClientAPI).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		var events = (List<KeyValuePair<string, Dictionary<string, object>>>)account.GetType().GetField("Events").GetValue(account);
		return events.Select(e => e.Key).ToList();
	}
}
