// Stand-in for the Unity engine: Application. Levels load at the end of the frame from the scene table of EngineLoop.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string persistent_data_path_;

		// The folder of the save game: set by the host (the stand-in's own setter), else the environment
		// variable PERSISTENT_DATA_PATH, else a folder "persistent" in the working directory.
		public static string persistentDataPath
		{
			get
			{
				if (persistent_data_path_ == null)
					persistent_data_path_ = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ?? Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(persistent_data_path_);
				return persistent_data_path_;
			}
			set { persistent_data_path_ = value; }
		}

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		// Offline unless a host or test sets it (the stand-in's own setter), e.g. to reach the Parse stand-in.
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
		public static int targetFrameRate { get; set; } = -1;
		public static int levelCount { get { return EngineLoop.sceneCount; } }
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";

		public static void LoadLevel(string name) { EngineLoop.ScheduleLoad(name); }
		public static void LoadLevelAdditive(string name) { EngineLoop.ScheduleLoad("+" + name); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return EngineLoop.ScheduleLoad("+" + name); }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Debug.Log("Application.Quit"); }
	}

	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage
	{
		Chinese = 6, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23,
		Portuguese = 28, Russian = 30, Spanish = 34, ChineseSimplified = 40, Unknown = 42
	}
}
