// Stand-in for NGUI: NGUITools (children, activation, sound volume) and RealTime (time that ignores Time.timeScale).
using UnityEngine;

public static class NGUITools
{
	public static float soundVolume { get; set; } = 1f;

	public static GameObject AddChild(GameObject parent)
	{
		var go = new GameObject();
		Attach(parent, go);
		return go;
	}

	// A copy of the prefab under the parent, at its origin, on its layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = (GameObject)Object.Instantiate(prefab);
		Attach(parent, go);
		return go;
	}

	static void Attach(GameObject parent, GameObject go)
	{
		if (parent == null)
			return;
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null)
			go.SetActive(state);
	}

	public static bool GetActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}
}

public static class RealTime
{
	static int frame_ = -1;
	static float last_time_;
	static float delta_time_;

	// The unscaled length of the current frame, from the real time between the frames it was asked in.
	public static float deltaTime
	{
		get
		{
			int frame = Time.frameCount;
			if (frame != frame_)
			{
				float now = Time.realtimeSinceStartup;
				// Asked only every few frames, this averages over them, unlike NGUI's
				// Time.unscaledDeltaTime.
				if (frame_ < 0 || frame < frame_)
					delta_time_ = Time.timeScale > 0f ? Time.deltaTime / Time.timeScale : 0f;
				else
					delta_time_ = (now - last_time_) / (frame - frame_);
				frame_ = frame;
				last_time_ = now;
			}
			return delta_time_;
		}
	}
}
