/*
 * Every frame, sets the configured target frame rate and vSync count again whenever they differ
 * from the engine's values. It also copies the current frame delta and physics step into public
 * fields so they can be inspected.
 */
using System;
using UnityEngine;

public class TargetFrameRate : MonoBehaviour
{
	public int target_frame_rate = 60;

	/// <summary>
	/// 0 turns vSync off; 1 to 3 wait that many vertical blanks per frame.
	/// </summary>
	[Range(0, 3)]
	public int vSync;
	public float delta_time_;
	public float fixed_delta_time_;

	void Start()
	{
	}

	void Update()
	{
		if (Application.targetFrameRate != target_frame_rate)
		{
			Application.targetFrameRate = target_frame_rate;
		}
		if (QualitySettings.vSyncCount != vSync)
		{
			QualitySettings.vSyncCount = vSync;
		}

		fixed_delta_time_ = Time.fixedDeltaTime;
		delta_time_ = Time.deltaTime;
	}
}
