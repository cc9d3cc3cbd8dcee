// Stand-in for the Unity engine's environment: Debug, Application, Screen, Input, SystemInfo, PlayerPrefs, Random, AndroidJNI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always false here, while Unity returns true in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		/// <summary>
		/// These draw nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		/// <summary>
		/// Settable here and starts as LinuxPlayer, while Unity's platform is read-only and reports
		/// the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static string loadedLevelName { get; private set; } = "";
		public static string dataPath { get { return AppContext.BaseDirectory; } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static string temporaryCachePath { get { return Path.GetTempPath(); } }
		public static string persistentDataPath
		{
			// Unity builds this path from the company and product names; here it comes from the
			// WEST_DATA_PATH environment variable, or else a West folder under the temp path, and
			// the folder is created on every read.
			get
			{
				string path = Environment.GetEnvironmentVariable("WEST_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "West");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// There are no scenes: loading a level only records and logs its name; the objects stay as they are.
		public static void LoadLevel(string name) { loadedLevelName = name; Debug.Log("LoadLevel: " + name); }
		/// <summary>
		/// Like LoadLevel, this only logs; no objects are loaded.
		/// </summary>
		public static void LoadLevelAdditive(string name) { Debug.Log("LoadLevelAdditive: " + name); }
		/// <summary>
		/// Only logs; nothing is opened, unlike Unity.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		/// <summary>
		/// Only logs; the process keeps running, unlike Unity, which quits the player.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

	public static class Screen
	{
		/// <summary>
		/// Settable fixed values here, while Unity's width, height and dpi are read-only and come
		/// from the real display.
		/// </summary>
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static float dpi { get; set; } = 160f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	// No input device: no touches, no buttons pressed, the mouse at the origin.
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { return new Touch(); }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// Fixed values here, while Unity reports the actual hardware; the device identifier is the
		/// same on every machine.
		/// </summary>
		public static int graphicsMemorySize { get { return 1024; } }
		public static int systemMemorySize { get { return 2048; } }
		public static int maxTextureSize { get { return 4096; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static string deviceUniqueIdentifier { get { return "headless-device"; } }
		public static string deviceModel { get { return "Headless"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
	}

	public static class AndroidJNI
	{
		/// <summary>
		/// Returns 0 without touching any Java VM; on Android, Unity attaches the thread to it.
		/// </summary>
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
	}

	// Kept in PlayerPrefs.json in persistentDataPath; written on every change.
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store s_Store;
		static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions { IncludeFields = true };
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Data
		{
			get
			{
				if (s_Store == null)
					s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), s_Options) : new Store();
				return s_Store;
			}
		}

		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Data, s_Options)); }
		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); Save(); }
		public static void DeleteAll() { s_Store = new Store(); Save(); }
		public static void SetInt(string key, int value) { DeleteKeyQuiet(key); Data.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { DeleteKeyQuiet(key); Data.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { DeleteKeyQuiet(key); Data.strings[key] = value; Save(); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		static void DeleteKeyQuiet(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }
	}

	public static class Random
	{
		static System.Random s_Rng = new System.Random();
		static int s_Seed;
		public static int seed { get { return s_Seed; } set { InitState(value); } }
		public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }
		/// <summary>
		/// NextDouble never returns 1, so value and the float Range exclude their upper bound,
		/// while Unity's include it.
		/// </summary>
		public static float value { get { return (float)s_Rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) { return min < max ? s_Rng.Next(min, max) : min; }
		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
		public static Vector2 insideUnitCircle
		{
			get
			{
				Vector2 v;
				do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
				return v;
			}
		}
	}
}
