// Stand-in for the Unity engine: Time, over the frames that the host steps.
namespace UnityEngine
{
	public static class Time
	{
		static float delta_time_;
		internal static bool in_fixed_step_;

		public static float deltaTime { get { return in_fixed_step_ ? fixedDeltaTime : delta_time_; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		/// <summary>
		/// The clock moves only when the host calls this, unlike Unity's engine loop.
		/// </summary>
		internal static void BeginFrame(float unscaled_delta)
		{
			frameCount++;
			realtimeSinceStartup += unscaled_delta;
			delta_time_ = unscaled_delta * timeScale;
			time += delta_time_;
		}

		internal static void Reset()
		{
			delta_time_ = 0f;
			time = 0f;
			realtimeSinceStartup = 0f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
