/*
 * Defines engine sound data. VehicleEngineSoundContainer is a ScriptableObject asset that holds
 * the engine type, RPM and load parameters, pitch limits and a turbo clip set. The serializable
 * classes below group clips and per-gear values so they can be stored as fields inside assets.
 * Unloading runs from the container downward: first the turbo clips, then rpm_definition_ releases
 * its own. AudioClipsTurbo is also used by BikeEngineSoundContainer.
 */
using UnityEngine;

public class VehicleEngineSoundContainer : ScriptableObject
{
	public EngineType engine_type_;

	public float min_rpm_;

	public LOADParams load_params_ = new LOADParams();

	public RPMParams rpm_params_ = new RPMParams();
	
	public RPMDefinition rpm_definition_ = new RPMDefinition();

	public bool use_actual_engine_ = true;

	public float engine_designed_for_max_rpm_ = 16000.0f;

	public float engine_pitch_ = 1.0f;

	public float engine_pitch_min_ = 0.9f;

	public float engine_pitch_max_ = 1.1f;

	public AudioClipsTurbo turbo_ = new AudioClipsTurbo();
	
	/// <summary>
	/// Each part is null-checked, so a container with a missing turbo set or RPM definition can
	/// still be unloaded.
	/// </summary>
	public void UnloadAudioClips()
	{
		if(turbo_ != null)
			turbo_.UnloadAudioClips();
				
		if (rpm_definition_ != null)
			rpm_definition_.UnloadAudioClips();
	}
}


[System.Serializable]
public class AudioClipsTurbo
{
	public AudioClip[] activate_turbo_ = null;
	public AudioClip[] activate_turbo_lfe_ = null;
	public AudioClip[] turbo_loop_A_ = null;
	public AudioClip[] turbo_loop_B_ = null;
	public AudioClip[] backfire_ = null;

	/// <summary>
	/// Unloads every non-null clip in the five arrays, skipping null arrays.
	/// </summary>
	public void UnloadAudioClips()
	{
		if(activate_turbo_ != null)
		{
			for(int i = 0; i < activate_turbo_.Length; i++)
				if(activate_turbo_[i] != null)
					Resources.UnloadAsset(activate_turbo_[i]);
		}

		if(activate_turbo_lfe_ != null)
		{
			for(int i = 0; i < activate_turbo_lfe_.Length; i++)
				if(activate_turbo_lfe_[i] != null)
					Resources.UnloadAsset(activate_turbo_lfe_[i]);
		}

		if(turbo_loop_A_ != null)
		{
			for(int i = 0; i < turbo_loop_A_.Length; i++)
				if(turbo_loop_A_[i] != null)
					Resources.UnloadAsset(turbo_loop_A_[i]);
		}

		if(turbo_loop_B_ != null)
		{
			for(int i = 0; i < turbo_loop_B_.Length; i++)
				if(turbo_loop_B_[i] != null)
					Resources.UnloadAsset(turbo_loop_B_[i]);
		}

		if(backfire_ != null)
		{
			for(int i = 0; i < backfire_.Length; i++)
				if(backfire_[i] != null)
					Resources.UnloadAsset(backfire_[i]);
		}
		
		// Clearing the arrays after unloading means a second call finds nothing to release, and
		// the fields no longer point at unloaded clips.
		activate_turbo_ = null;
		activate_turbo_lfe_ = null;
		turbo_loop_A_ = null;
		turbo_loop_B_ = null;
		backfire_ = null;
	}
}

[System.Serializable]
public class AudioClipD2Approach
{
	public AudioClip[] acceleration_ = null;
	public AudioClip[] deceleration_ = null;
	public AudioClip[] idle_new_ = null;
	public AudioClip[] loop_new_ = null;
	
	public AudioClip frequency_test_accel_ = null;
	public AudioClip frequency_test_decel_ = null;
}

[System.Serializable]
public class AudioClipForStateApproach
{
	public AudioClip[] accel_1st_ = null;
	public AudioClip[] accel_2nd_ = null;
	public AudioClip[] accel_3rd_ = null;
	public AudioClip[] accel_4th_ = null;
	public AudioClip[] accel_5th_ = null;
	public AudioClip[] accel_6th_ = null;
	public AudioClip[] decel_1st_ = null;
	public AudioClip[] decel_2nd_ = null;
	public AudioClip[] decel_3rd_ = null;
	public AudioClip[] decel_4th_ = null;
	public AudioClip[] decel_5th_ = null;
	
	public AudioClip[] idle_ = null;
	public AudioClip[] loop_ = null;
}

/// <summary>
/// Start and stop values are paired for each gear, accelerating and decelerating. The default
/// accelerating ranges overlap: 1st stops at 2.705 while 2nd starts at 1.66. The decelerating
/// ranges all stop at 8.273, with start values falling from 4.741 for 1st to 0 for 6th.
/// </summary>
[System.Serializable]
public class StartStopParams
{
	public float accel_1st_start_value_ = 0.0f;
	public float accel_1st_stop_value_ = 2.705f;

	public float accel_2nd_start_value_ = 1.66f;
	public float accel_2nd_stop_value_ = 3.868f;

	public float accel_3rd_start_value_ = 2.73f;
	public float accel_3rd_stop_value_ = 5.19f;
	
	public float accel_4th_start_value_ = 4.0f;
	public float accel_4th_stop_value_ = 6.824f;
	
	public float accel_5th_start_value_ = 4.919f;
	public float accel_5th_stop_value_ = 8.2f;
	
	public float accel_6th_start_value_ = 6.202f;
	public float accel_6th_stop_value_ = 12.141f;

	public float decel_1st_start_value_ = 4.741f;
	public float decel_1st_stop_value_ = 8.273f;
	
	public float decel_2nd_start_value_ = 3.5f;
	public float decel_2nd_stop_value_ = 8.273f;
	
	public float decel_3rd_start_value_ = 2.5f;
	public float decel_3rd_stop_value_ = 8.273f;
						
	public float decel_4th_start_value_ = 1.354f;
	public float decel_4th_stop_value_ = 8.273f;
	
	public float decel_5th_start_value_ = 0.5f;
	public float decel_5th_stop_value_ = 8.273f;

	public float decel_6th_start_value_ = 0.0f;
	public float decel_6th_stop_value_ = 8.273f;
}
