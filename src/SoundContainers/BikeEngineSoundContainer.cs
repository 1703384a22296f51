/*
 * Holds a bike's engine and turbo audio clip sets with pitch settings as a ScriptableObject asset.
 * Its clips are released through Resources.UnloadAsset on request.
 */
using UnityEngine;

public class BikeEngineSoundContainer : ScriptableObject
{
	public bool use_clip_replacement_method_ = false;
	public AudioClipsTurbo turbo_ = new AudioClipsTurbo();
	public AudioClipBikeEngine bike_engine_ = new AudioClipBikeEngine();
	
	public float engine_pitch_ = 1.0f;
	public float engine_pitch_min_ = 0.95f;
	public float engine_pitch_max_ = 1.05f;
	
	public void UnloadAudioClips()
	{
		if(turbo_ != null)
			turbo_.UnloadAudioClips();
	}
}

[System.Serializable]
public class AudioClipBikeEngine
{
	public AudioClip[] accelerate_ = null;
	public AudioClip[] accelerate_1st_ = null;
	public AudioClip[] decelerate_ = null;
	public AudioClip[] decelerate_air_ = null;
	public AudioClip[] idle_ = null;
	
	/// <summary>
	/// Goes through all five clip arrays, skipping null arrays and null entries, and unloads each
	/// clip. Unlike AudioClipsTurbo, it leaves the arrays assigned afterwards.
	/// </summary>
	public void UnloadAudioClips()
	{
		// accelerate
		if(accelerate_ != null)
		{
			for(int i = 0; i < accelerate_.Length; i++)
				if(accelerate_[i] != null)
					Resources.UnloadAsset(accelerate_[i]);
		}
		
		// accelerate_1st
		if(accelerate_1st_ != null)
		{
			for(int i = 0; i < accelerate_1st_.Length; i++)
				if(accelerate_1st_[i] != null)
					Resources.UnloadAsset(accelerate_1st_[i]);
		}
		
		// decelerate
		if(decelerate_ != null)
		{
			for(int i = 0; i < decelerate_.Length; i++)
				if(decelerate_[i] != null)
					Resources.UnloadAsset(decelerate_[i]);
		}
		
		
		// decelerate_air
		if(decelerate_air_ != null)
		{
			for(int i = 0; i < decelerate_air_.Length; i++)
				if(decelerate_air_[i] != null)
					Resources.UnloadAsset(decelerate_air_[i]);
		}

		// idle
		if(idle_ != null)
		{
			for(int i = 0; i < idle_.Length; i++)
				if(idle_[i] != null)
					Resources.UnloadAsset(idle_[i]);
		}
	}
}
