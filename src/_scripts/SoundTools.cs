using System;
using UnityEngine;

using P31RestKit;

[Serializable]
public class AudioSourceParameter
{
	public float min_dist_ = 20.0f;
	public float max_dist_ = 400.0f;
	
	public int priority_ = 128;
	public float doppler_level_ = 0.4f;
	public float volume_ = 0.8f;
}

public class Audio_SourceDetail
{
	public AudioSource audio_source = null;                            // Actual audio source
	public SoundTools.AudioSourceInfo as_info_;
}

public class Audio_Source
{
	public AudioSource audio_source = null;                            // Actual audio source
	public float volume = 0.0f;
}
