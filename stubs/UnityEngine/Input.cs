// Stand-in for the Unity engine: input. Nothing is pressed or touched unless a host says so through the
// stand-in's own methods SetKey, SetMouseButton, SetButton, SetTouches and the mousePosition setter.
// A press made between frames shows as "down" during the next frame, as Unity reads input at frame start.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, RightArrow = 275, LeftArrow = 276 }
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		// Per control: held now, and the frames in which it went down and up.
		class State
		{
			public bool held;
			public int down_frame = -1;
		}

		static readonly Dictionary<string, State> states_ = new Dictionary<string, State>();
		static Touch[] touches_ = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		public static int touchCount { get { return touches_.Length; } }
		public static Touch GetTouch(int index) { return touches_[index]; }

		public static bool GetKeyDown(KeyCode key) { return Down("key " + key); }
		public static bool GetMouseButton(int button) { return Held("mouse " + button); }
		public static bool GetMouseButtonDown(int button) { return Down("mouse " + button); }

		// Buttons of Unity's default input settings: "Jump" is the space key.
		public static bool GetButtonDown(string buttonName) { return Down("button " + buttonName) || (buttonName == "Jump" && GetKeyDown(KeyCode.Space)); }

		// The stand-in's own: for a host or a test to press and release.
		public static void SetKey(KeyCode key, bool held) { Set("key " + key, held); }
		public static void SetTouches(params Touch[] touches) { touches_ = touches == null ? new Touch[0] : (Touch[])touches.Clone(); }

		// Releases everything (between tests).
		public static void Reset()
		{
			states_.Clear();
			touches_ = new Touch[0];
			mousePosition = new Vector3(0f, 0f, 0f);
		}

		static State Get(string name)
		{
			if (!states_.TryGetValue(name, out State s))
				states_[name] = s = new State();
			return s;
		}

		static void Set(string name, bool held)
		{
			State s = Get(name);
			if (s.held == held)
				return;
			s.held = held;
			if (held)
				s.down_frame = NextFrame;
		}

		// While a frame's behaviours run, a change shows from the next frame.
		static int NextFrame { get { return Time.frameCount + 1; } }

		static bool Held(string name) { return states_.TryGetValue(name, out State s) && s.held; }
		static bool Down(string name) { return states_.TryGetValue(name, out State s) && s.down_frame == Time.frameCount; }
	}
}
