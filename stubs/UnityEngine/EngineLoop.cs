// Stand-in for the Unity engine: the frame loop and the table of scenes. Both are the stand-in's own
// additions: Unity runs its loop and loads scenes from files itself; here the host steps the frames and
// registers a builder for each scene name that the game loads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> pending_destroy_ = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, Action>> scenes_ = new List<KeyValuePair<string, Action>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> pending_loads_ = new List<KeyValuePair<string, AsyncOperation>>();
		static float fixed_accumulator_;

		// Exceptions that the game's code threw into the loop; Unity logs them and goes on.
		public static readonly List<Exception> exceptions_ = new List<Exception>();

		public static void RegisterScene(string name, Action build)
		{
			scenes_.RemoveAll(s => s.Key == name);
			scenes_.Add(new KeyValuePair<string, Action>(name, build));
		}

		internal static int sceneCount { get { return scenes_.Count; } }

		internal static void LogException(Exception e)
		{
			exceptions_.Add(e);
			Console.Error.WriteLine("Exception: " + e);
		}

		// One frame: Start, fixed steps, Update, coroutines, LateUpdate, end of frame, destroys, scene loads.
		public static void Step(float delta_time)
		{
			Time.BeginFrame(delta_time);
			Each(mb =>
			{
				if (!mb.started_)
				{
					mb.started_ = true;
					MonoBehaviour.Message(mb, "Start");
				}
			});
			fixed_accumulator_ += Time.deltaTime;
			for (int i = 0; fixed_accumulator_ >= Time.fixedDeltaTime && i < 10; ++i)
			{
				fixed_accumulator_ -= Time.fixedDeltaTime;
				Time.in_fixed_step_ = true;
				Each(mb => { if (mb.started_) MonoBehaviour.Message(mb, "FixedUpdate"); });
				Physics.Simulate(Time.fixedDeltaTime);
				Time.in_fixed_step_ = false;
			}
			Each(mb => { if (mb.started_) MonoBehaviour.Message(mb, "Update"); });
			RunCoroutines(false);
			Each(mb => { if (mb.started_) MonoBehaviour.Message(mb, "LateUpdate"); });
			RunCoroutines(true);
			DestroyDue();
			LoadPending();
		}

		static void Each(Action<MonoBehaviour> call)
		{
			foreach (MonoBehaviour mb in behaviours_.ToArray())
				if (!mb.destroyed_ && mb.enabled && mb.gameObject.activeInHierarchy)
					call(mb);
		}

		static void RunCoroutines(bool end_of_frame)
		{
			foreach (MonoBehaviour mb in behaviours_.ToArray())
				foreach (Coroutine c in mb.coroutines_.ToArray())
					if (!c.done_ && c.Ready(end_of_frame))
						c.Run();
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pending_destroy_.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void DestroyDue()
		{
			foreach (var entry in pending_destroy_.ToArray())
			{
				if (entry.Value > Time.time)
					continue;
				pending_destroy_.Remove(entry);
				Object.DestroyImmediate(entry.Key);
			}
		}

		internal static AsyncOperation ScheduleLoad(string name)
		{
			var operation = new AsyncOperation();
			pending_loads_.Add(new KeyValuePair<string, AsyncOperation>(name, operation));
			return operation;
		}

		static void LoadPending()
		{
			foreach (var load in pending_loads_.ToArray())
			{
				pending_loads_.Remove(load);
				string name = load.Key;
				bool additive = name.StartsWith("+");
				name = name.TrimStart('+');
				int index = scenes_.FindIndex(s => s.Key == name);
				if (index < 0)
				{
					Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
					continue;
				}
				if (!additive)
				{
					foreach (GameObject go in GameObject.all_.ToArray())
						if (go.transform.parent == null && !go.dont_destroy_on_load_)
							go.DestroyNow();
					Application.loadedLevel = index;
					Application.loadedLevelName = name;
				}
				scenes_[index].Value();
				load.Value.isDone = true;
			}
		}

		// Destroys every object and starts time anew (between tests); the scene table stays. What a script makes
		// while it is destroyed (an OnDestroy that makes a manager anew) is destroyed too.
		public static void Reset()
		{
			for (int pass = 0; pass < 10 && GameObject.all_.Count > 0; ++pass)
				foreach (GameObject go in GameObject.all_.ToArray())
					if (go.transform.parent == null)
						go.DestroyNow();
			pending_destroy_.Clear();
			pending_loads_.Clear();
			exceptions_.Clear();
			fixed_accumulator_ = 0f;
			Time.Reset();
			Input.Reset();
		}
	}
}
