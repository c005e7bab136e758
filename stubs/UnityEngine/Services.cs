// Stand-in for the engine's services (UnityEngine): time, screen, application, assets, player
// preferences, input, logging and random numbers. Host setters are marked as such.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public sealed class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public sealed class Screen
	{
		public static int width { get; private set; } = 1024;
		public static int height { get; private set; } = 768;
		public static bool fullScreen { get; private set; }
		public static bool showCursor = true;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public sealed class Application
	{
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }

		/// <summary>
		/// Host setting: the folder of the player preferences; the working folder unless set.
		/// </summary>
		public static string persistentDataPath { get; set; } = Directory.GetCurrentDirectory();

		/// <summary>
		/// Scenes are not in the source: loading one destroys every root object not kept by
		/// DontDestroyOnLoad, except registered assets, and records the level.
		/// </summary>
		public static void LoadLevel(int index)
		{
			Engine.LoadLevel();
			loadedLevel = index;
			loadedLevelName = null;
		}

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel();
			loadedLevelName = name;
		}

		public static void Quit()
		{
			Engine.quitRequested = true;
		}
	}

	public sealed class Resources
	{
		internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			Object asset;
			return assets.TryGetValue(path, out asset) ? asset : null;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		/// <summary>
		/// Host side: registers an asset. A game object leaves the scene and becomes a prefab: it
		/// gets no messages, and its clones are active. Build it inactive so that nothing awakes.
		/// </summary>
		public static void Add(string path, Object asset)
		{
			var go = asset as GameObject;
			if (go != null)
			{
				go.isAsset = true;
				go.activeSelf = true;
			}
			assets[path] = asset;
		}
	}

	/// <summary>
	/// Kept in PlayerPrefs.json under Application.persistentDataPath, written by Save.
	/// </summary>
	public sealed class PlayerPrefs
	{
		internal static Dictionary<string, string> values;

		private static string path
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(path)
						? LitJson.JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(path))
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		public static string GetString(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static int GetInt(string key)
		{
			int value;
			return int.TryParse(GetString(key), out value) ? value : 0;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value.ToString();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(path, LitJson.JsonMapper.ToJson(Values));
		}
	}

	/// <summary>
	/// The host sets keys, buttons and the pointer; a key let go reads as up for one frame.
	/// </summary>
	public sealed class Input
	{
		private static HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
		private static HashSet<KeyCode> up = new HashSet<KeyCode>();
		private static readonly bool[] buttons = new bool[3];

		public static Vector3 mousePosition;

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return buttons[button];
		}

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				held.Add(key);
			else
				held.Remove(key);
		}

		public static void SetMouseButton(int button, bool down)
		{
			buttons[button] = down;
		}

		internal static void NextFrame()
		{
			up = new HashSet<KeyCode>(heldBefore);
			up.ExceptWith(held);
			heldBefore = new HashSet<KeyCode>(held);
		}

		internal static void Clear()
		{
			held.Clear();
			heldBefore.Clear();
			up.Clear();
			Array.Clear(buttons, 0, buttons.Length);
			mousePosition = new Vector3(0f, 0f, 0f);
		}
	}

	public sealed class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message, Object context)
		{
			Console.Error.WriteLine("Error: " + message);
		}
	}

	public sealed class Random
	{
		private static readonly System.Random random = new System.Random();

		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}

	/// <summary>
	/// Editor drawing: nothing draws here.
	/// </summary>
	public sealed class Gizmos
	{
		public static Color color;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;

		public RequireComponent(Type requiredComponent)
		{
			type = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		M = 109,
		S = 115,
		W = 119,
		RightAlt = 307,
		LeftAlt = 308,
	}

	public enum SystemLanguage
	{
		Bulgarian = 4, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9, English = 10, Finnish = 12,
		French = 14, German = 15, Hugarian = 18, Italian = 21, Japanese = 22, Korean = 23,
		Norwegian = 25, Polish = 26, Portuguese = 27, Romanian = 28, Russian = 30, Spanish = 34,
		Swedish = 35, Thai = 36, Turkish = 37, Unknown = 42,
	}
}
