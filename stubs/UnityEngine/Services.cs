// Stand-in for the Unity engine: engine services (Debug, Screen, SystemInfo, QualitySettings, RenderSettings,
// PlayerPrefs, GL, Gizmos). Drawing calls are accepted and do nothing; settings keep what is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public enum AnisotropicFiltering { Disable = 0, Enable = 1, ForceEnable = 2 }
	public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }
	public enum ShadowProjection { CloseFit = 0, StableFit = 1 }
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
	public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + Text(message)); }
		public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }

		/// <summary>
		/// Draws nothing here, unlike Unity, which draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}

	// The setters are the stand-in's own, for a host to choose the screen size.
	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}

	// Describes a plain handheld device (the stand-in reports Android).
	public static class SystemInfo
	{
		public static string operatingSystem { get { return "Android OS (stand-in on " + Environment.OSVersion + ")"; } }
		public static string processorType { get { return "stand-in CPU"; } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// Graphics values here are fixed, while Unity reports those of the real device and GPU.
		/// </summary>
		public static int graphicsMemorySize { get { return 512; } }
		public static string graphicsDeviceName { get { return "stand-in GPU"; } }
		public static string graphicsDeviceVendor { get { return "stand-in"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "OpenGL ES 2.0 (stand-in)"; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static bool supportsShadows { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static int supportedRenderTargetCount { get { return 1; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
		public static string deviceUniqueIdentifier { get { return "stand-in-device-0001"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static string deviceModel { get { return "stand-in device"; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsVibration { get { return false; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static int maxTextureSize { get { return 4096; } }
	}

	public static class QualitySettings
	{
		static int level_ = 3;

		public static string[] names { get { return new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
		public static int GetQualityLevel() { return level_; }
		/// <summary>
		/// Only the clamped index is stored here, and applyExpensiveChanges is ignored. None of the
		/// settings below change, whereas Unity applies the chosen level's settings.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level_ = Mathf.Clamp(index, 0, names.Length - 1); }

		public static int antiAliasing { get; set; }
		public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
		public static BlendWeights blendWeights { get; set; } = BlendWeights.TwoBones;
		public static float lodBias { get; set; } = 1f;
		public static int masterTextureLimit { get; set; }
		public static int maximumLODLevel { get; set; }
		public static int maxQueuedFrames { get; set; } = -1;
		public static int particleRaycastBudget { get; set; } = 256;
		public static int pixelLightCount { get; set; } = 2;
		public static int shadowCascades { get; set; } = 1;
		public static float shadowDistance { get; set; } = 40f;
		public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
		public static bool softVegetation { get; set; }
		public static int vSyncCount { get; set; } = 1;
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static float haloStrength { get; set; } = 0.5f;
		public static float flareStrength { get; set; } = 1f;
		public static Material skybox { get; set; }
	}

	// Kept in the file "playerprefs.json" in Application.persistentDataPath: read on first use (again when that
	// folder changes) and written on every change and on Save.
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store_;
		static string file_;
		static readonly JsonSerializerOptions options_ = new JsonSerializerOptions { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

		static Store Prefs
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (store_ == null || file != file_)
				{
					file_ = file;
					store_ = File.Exists(file) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(file), options_) ?? new Store() : new Store();
				}
				return store_;
			}
		}

		public static void SetInt(string key, int value) { Remove(key); Prefs.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Prefs.strings[key] = value ?? ""; Save(); }

		public static int GetInt(string key, int defaultValue) { return Prefs.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { return Prefs.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Prefs.strings.TryGetValue(key, out string v) ? v : defaultValue; }

		public static bool HasKey(string key) { return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key); }

		public static void Save()
		{
			Store prefs = Prefs;
			File.WriteAllText(file_, JsonSerializer.Serialize(prefs, options_));
		}

		static void Remove(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}
	}

	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		/// <summary>
		/// These GL calls draw nothing here, unlike Unity, which renders the immediate-mode
		/// geometry.
		/// </summary>
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void TexCoord(Vector3 v) { }
		public static void LoadOrtho() { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		/// <summary>
		/// Draws nothing here, unlike Unity, which draws the sphere in the Scene view.
		/// </summary>
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
