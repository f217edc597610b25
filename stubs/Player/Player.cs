// The host: plays Unity's part. It builds the scene as Unity would load it (References, then Main),
// runs frames and turns typed commands into input. It is the start of the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public static class Player
{
	public static readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "Data");

	public static global::Main main;

	// Builds the scene: References filled by the blank-scene rule and given the data files, then Main.
	public static void Setup()
	{
		foreach (GameObject go in GameObject.all.ToList()) UnityEngine.Object.Destroy(go);
		Application.quitRequested = false;

		references.References refs = new GameObject("References").AddComponent<references.References>();
		JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(dataFolder, "References.json")), refs);
		refs.locText.text = File.ReadAllText(Path.Combine(dataFolder, "Localization.txt"));
		refs.tutorials = Enumerable.Range(0, Constants.NUM_TUTORIALS)
			.Select(i => new TextAsset { name = "tutorial" + i, text = File.ReadAllText(Path.Combine(dataFolder, "Tutorials", "tutorial" + i + ".json")) })
			.ToArray();

		// One screen pixel is one world unit; the screen's centre is the world origin.
		Screen.height = Mathf.RoundToInt(2 * refs.cam.orthographicSize);
		// Unlike Unity, where Screen reports the display, here the screen is sized from the
		// camera: height is twice the orthographic size, rounded, and width is height × 9 / 16
		// with integer division, so a size of 960 gives 1080 × 1920.
		Screen.width = Screen.height * 9 / 16;

		main = new GameObject("Main").AddComponent<global::Main>();
		Frame.Run();
	}

	// Runs one typed command; false when the program should end.
	public static bool Command(string line)
	{
		string[] words = line.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		switch (words[0])
		{
			case "frames":
				Frames(int.Parse(words[1]));
				break;
			case "click":
				Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
				break;
			case "key":
				// Unity's GetKeyUp reports a released device key; here the key comes only from
				// this command, parsed without regard to case, and Frames clears it after the one
				// frame it runs.
				Input.keyUp = Enum.Parse<KeyCode>(words[1], true);
				Frames(1);
				break;
			case "drag":
				float[] p = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
				Drag(new Vector2(p[0], p[1]), new Vector2(p[2], p[3]));
				break;
			case "show":
				Show(words.Length > 1 ? words[1] : "");
				break;
			case "quit":
				return false;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
		}
		return !Application.quitRequested;
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count && !Application.quitRequested; i++)
		{
			Frame.Run();
			Input.keyUp = KeyCode.None;
			Input.mouseDown = Input.mouseUp = false;
		}
	}

	static void Click(string name, int k)
	{
		Button button = ActiveObjects()
			.Where(go => go.name == name || go.path.EndsWith("/" + name))
			.Select(go => go.Components.OfType<Button>().FirstOrDefault())
			.Where(b => b != null && b.enabled)
			.Skip(k - 1).FirstOrDefault();
		if (button == null) { Console.WriteLine("no active button " + name); return; }
		button.onClick.Invoke();
		Frames(1);
	}

	static void Drag(Vector2 from, Vector2 to)
	{
		Input.mousePosition = from;
		Input.mouseDown = true;
		Frames(1);
		for (int i = 1; i <= 10; i++)
		{
			Input.mousePosition = Vector2.Lerp(from, to, i / 10f);
			Frames(1);
		}
		Frames(30);
		Input.mouseUp = true;
		Frames(2);
	}

	static void Show(string filter)
	{
		foreach (GameObject go in ActiveObjects().Where(go => go.path.Contains(filter, StringComparison.OrdinalIgnoreCase)))
		{
			string what = null;
			foreach (Component c in go.Components)
			{
				if (c is Text text) what = "text \"" + text.text + "\"";
				else if (c is Image image && what == null) what = "image " + (image.sprite != null ? image.sprite.name : "-");
				else if (c is SpriteRenderer renderer && what == null) what = "sprite " + (renderer.sprite != null ? renderer.sprite.name : "-");
			}
			if (what == null) continue;
			Vector3 screen = Camera.main.WorldToScreenPoint(go.transform.position);
			Console.WriteLine(go.path + " (" + Mathf.RoundToInt(screen.x) + ", " + Mathf.RoundToInt(screen.y) + "): " + what);
		}
	}

	static IEnumerable<GameObject> ActiveObjects()
	{
		return GameObject.all.Where(go => go.activeInHierarchy).ToList();
	}

	public static void Main()
	{
		Setup();
		Console.WriteLine("screen " + Screen.width + "x" + Screen.height + "; world origin at the screen's centre");
		string line;
		while ((line = Console.ReadLine()) != null && Command(line)) { }
		// The app leaves the foreground, as a phone game ends.
		Frame.Pause(true);
	}
}
