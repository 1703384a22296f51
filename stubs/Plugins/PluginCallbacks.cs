// Stand-in plumbing shared by the plug-in stand-ins: answers that the real plug-ins send back from the
// native side a frame later are queued here and raised from a hidden component on the next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PluginStandIns
{
	internal sealed class PluginCallbacks : MonoBehaviour
	{
		static PluginCallbacks instance_;
		static readonly List<Action> queue_ = new List<Action>();

		public static void Post(Action action)
		{
			if (action == null)
				return;
			queue_.Add(action);
			if (instance_ == null)
			{
				GameObject go = new GameObject("PluginCallbacks");
				go.hideFlags = HideFlags.HideAndDontSave;
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance_ = go.AddComponent<PluginCallbacks>();
			}
		}

		void Update()
		{
			// one at a time, so that answers after one that throws still come on the next frame
			int count = queue_.Count;
			for (int i = 0; i < count && queue_.Count > 0; ++i)
			{
				Action action = queue_[0];
				queue_.RemoveAt(0);
				action();
			}
		}

		void OnDestroy()
		{
			if (instance_ == this)
			{
				instance_ = null;
				queue_.Clear();
			}
		}
	}
}
