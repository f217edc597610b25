// Stand-in for the Unity engine: assets, rendering and sound components, input, time, the app and its saved prefs.
// Nothing is drawn or heard; the host sets the input and screen of each frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	// Blank: only its size is kept.
	public class Texture2D : Object
	{
		public readonly int width, height;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object
	{
		// A sprite over part of a texture, named after the texture.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { name = texture.name };
		}
	}

	public class TextAsset : Object
	{
		public string text = "";
	}

	public class RenderTexture : Object { }

	public class RuntimeAnimatorController : Object { }

	public class AudioClip : Object
	{
		public float length;
	}

	// Plays a clip for the clip's length in frame time.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1, pitch = 1, time;
		public bool mute, loop, isPlaying;

		public void Play() { time = 0; isPlaying = true; }

		public void Stop() { isPlaying = false; }

		internal void Advance(float dt)
		{
			if (!isPlaying) return;
			time += dt * pitch;
			float length = clip == null ? 0 : clip.length;
			if (time >= length)
			{
				if (loop && length > 0) time %= length;
				else isPlaying = false;
			}
		}
	}

	// Takes triggers; nothing is animated.
	public class Animator : Behaviour
	{
		public float speed = 1;
		public RuntimeAnimatorController runtimeAnimatorController;

		public static int StringToHash(string name)
		{
			return name.GetHashCode();
		}

		public void SetTrigger(string name) { }

		public void SetTrigger(int id) { }
	}

	public class SpriteRenderer : Behaviour
	{
		public Sprite sprite;
		public Color color = Color.white;
		public int sortingOrder, sortingLayerID;
	}

	public class Canvas : Behaviour { }

	public class CanvasGroup : Behaviour
	{
		public float alpha = 1;
	}

	// Orthographic; world and screen map through its size and position and the screen size.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		// The first camera created among the scene's live objects.
		public static Camera main => GameObject.all.SelectMany(go => go.Components).OfType<Camera>().FirstOrDefault();

		public float aspect => (float)Screen.width / Screen.height;

		float UnitsPerPixel => 2 * orthographicSize / Screen.height;

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			return new Vector3((p.x - Screen.width / 2f) * UnitsPerPixel + transform.position.x, (p.y - Screen.height / 2f) * UnitsPerPixel + transform.position.y, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			return new Vector3((p.x - transform.position.x) / UnitsPerPixel + Screen.width / 2f, (p.y - transform.position.y) / UnitsPerPixel + Screen.height / 2f, p.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 s = WorldToScreenPoint(p);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, p.z);
		}
	}

	public class SpaceAttribute : Attribute
	{
		public SpaceAttribute(float height) { }
	}

	public static class Screen
	{
		public static int width = 1080, height = 1920;
	}

	// The device: its id is kept in PlayerPrefs as a new device would make it once.
	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (!PlayerPrefs.HasKey("deviceUniqueIdentifier")) PlayerPrefs.SetString("deviceUniqueIdentifier", Guid.NewGuid().ToString("N"));
				return PlayerPrefs.GetString("deviceUniqueIdentifier");
			}
		}

		public static string operatingSystem => Environment.OSVersion.ToString();
	}

	public static class Time
	{
		public static float deltaTime = 1f / 60f;
	}

	public enum KeyCode { None, Escape, Space, C, F, O, P, X, Alpha1, Alpha2, LeftArrow, RightArrow, UpArrow }

	// Holds what the host sets for the current frame.
	public static class Input
	{
		public static Vector3 mousePosition;
		public static bool mouseDown, mouseUp;
		public static KeyCode keyUp;

		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

		public static bool GetKeyUp(KeyCode key) { return key != KeyCode.None && keyUp == key; }
	}

	public enum SystemLanguage { English, Turkish, German, French, Spanish, Italian, Portuguese, Russian, Chinese, ChineseSimplified, ChineseTraditional, Japanese, Korean, Unknown }

	public enum RuntimePlatform { LinuxPlayer }

	public static class Application
	{
		public static int targetFrameRate;
		public static bool quitRequested;

		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;

		public static void Quit() { quitRequested = true; }

		public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

		// Follows the process's language setting (LC_ALL, else LANG).
		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LC_ALL");
				if (string.IsNullOrEmpty(lang)) lang = Environment.GetEnvironmentVariable("LANG") ?? "";
				switch (lang.Length >= 2 ? lang.Substring(0, 2).ToLowerInvariant() : "")
				{
					case "en": return SystemLanguage.English;
					case "tr": return SystemLanguage.Turkish;
					case "de": return SystemLanguage.German;
					case "fr": return SystemLanguage.French;
					case "es": return SystemLanguage.Spanish;
					case "it": return SystemLanguage.Italian;
					case "pt": return SystemLanguage.Portuguese;
					case "ru": return SystemLanguage.Russian;
					case "zh": return SystemLanguage.Chinese;
					case "ja": return SystemLanguage.Japanese;
					case "ko": return SystemLanguage.Korean;
					default: return SystemLanguage.Unknown;
				}
			}
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	// Kept in a JSON file: $PLAYERPREFS_FILE, else playerprefs.json in the working folder.
	public static class PlayerPrefs
	{
		static string loadedFrom;
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get
			{
				string file = FilePath;
				if (values == null || loadedFrom != file)
				{
					loadedFrom = file;
					values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static string GetString(string key) { return Values.TryGetValue(key, out string value) ? value : ""; }

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}

	// Crash reports of the last run: none here.
	public class CrashReport
	{
		public string text;
		public static CrashReport[] reports => new CrashReport[0];
		public static void RemoveAll() { }
	}

	public static class WWW
	{
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}
