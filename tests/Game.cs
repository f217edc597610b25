using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game through the Player's own setup, with PlayerPrefs in a fresh temporary file.
public abstract class Game
{
	protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

	protected Main main => Player.main;
	protected AppController app => main.appController;
	protected datas.AppData data => main.appData;

	protected void Start(string lang = "en_US.UTF-8")
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
		Environment.SetEnvironmentVariable("LC_ALL", lang);
		Player.Setup();
	}

	protected void Run(string commands)
	{
		foreach (string line in commands.Split('\n')) Player.Command(line);
	}

	// The three tutorials, each won by one drop of its piece.
	protected void PlayTutorials()
	{
		Run("frames 30\ndrag 540 320 540 700\nframes 300\ndrag 540 320 405 700\nframes 300\ndrag 540 320 540 700\nframes 300");
	}

	protected static string TextOf(string name)
	{
		return GameObject.all.Where(go => go.activeInHierarchy && go.name == name).SelectMany(go => go.Components).OfType<Text>().First().text;
	}
}
