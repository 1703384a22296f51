/*
 * Fades in looping background sources built from a list of AudioSourceInfo entries, optionally
 * only while this object moves. Start creates one muted source per entry that has a clip. Update
 * waits 20 frames and skips while a scene is loading. When restart_fade_ is set it zeroes all
 * volumes. Each frame it then starts stopped sources and raises their volume toward the entry
 * volume scaled by the mixer's after-race and background-scene factors. In moving mode,
 * updateOnlyWhenMoving fades the sources in or out instead.
 */
using UnityEngine;

public class BasicSoundScene_new : MonoBehaviour 
{
	public SoundTools.AudioSourceInfo[] audio_source_info_;
	public bool only_when_moving_;
	public bool only_when_visible_ ;
	/// <summary>
	/// Height threshold for only_when_visible_: sources count as visible only while this object's y
	/// is above it.
	/// </summary>
	public float position_y;

	private Audio_SourceDetail[]  audio_sources_d_;
	private int frame_counter_ = 0;

	public bool restart_fade_ = false;
	
	public float  fade_in_step_ = 0.006f;
	/// <summary>
	/// Position from the previous moving-mode update; it starts at the origin, so the first check
	/// counts as moving unless the object sits there.
	/// </summary>
	Vector3 old_pos_ = new Vector3();
		// Use this for initialization
	void Start () 
	{
		int num_sources = audio_source_info_.Length;
		audio_sources_d_ = new Audio_SourceDetail[num_sources];
		
		for(int ii=0; ii < num_sources; ii++)
		{
			if(audio_source_info_[ii].audioClip_ != null)
			{
				audio_sources_d_[ii] = new Audio_SourceDetail();
				audio_sources_d_[ii].as_info_ = new SoundTools.AudioSourceInfo();
				audio_sources_d_[ii].as_info_ = audio_source_info_[ii];
				audio_sources_d_[ii].audio_source = SingletonManager.SoundTools.createAudioSource(audio_sources_d_[ii].as_info_.audioClip_, gameObject, audio_sources_d_[ii].as_info_);
				// Sources start silent, and Update fades them in.
				audio_sources_d_[ii].audio_source.volume = 0f;
			}
		}
	}
	
	void updateOnlyWhenMoving(){
		bool visible = true;
		if(only_when_visible_){
			visible = false;
			Vector3 posi = gameObject.transform.position;
			if(posi.y > position_y){
				visible = true;
			}
		}

		for(int ii=0; ii < audio_sources_d_.Length; ii++)
		{
			if(old_pos_ != gameObject.transform.position && visible == true)
			{			
				if(audio_sources_d_[ii] != null && audio_sources_d_[ii].audio_source != null)
				{
					if(!audio_sources_d_[ii].audio_source.isPlaying)
					{
						SingletonManager.SoundTools.PlayAudioSource(audio_sources_d_[ii].audio_source);
					}
					
					if(audio_sources_d_[ii].audio_source.isPlaying)
					{
						// Moving mode uses each entry's own fade steps, while the normal path in
						// Update uses the component-wide fade_in_step_.
						audio_sources_d_[ii].audio_source.volume += audio_sources_d_[ii].as_info_.fade_in_step_;
						if(audio_sources_d_[ii].audio_source.volume > (audio_sources_d_[ii].as_info_.volume * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.vol_background_scene_))
						{
							audio_sources_d_[ii].audio_source.volume = audio_sources_d_[ii].as_info_.volume * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.vol_background_scene_;
						}
					}
				}
			}else{
				if(audio_sources_d_[ii] != null && audio_sources_d_[ii].audio_source != null && audio_sources_d_[ii].audio_source.isPlaying)
				{
					// Fading out only lowers the volume; the source keeps playing at zero, so
					// fading back in needs no restart.
					audio_sources_d_[ii].audio_source.volume -= audio_sources_d_[ii].as_info_.fade_out_step_;
					if(audio_sources_d_[ii].audio_source.volume <= 0.0f)
					{
						audio_sources_d_[ii].audio_source.volume = audio_sources_d_[ii].audio_source.volume = 0.0f;
					}
				}
			}
		}

		// Stored after the loop so every source compares against the same previous position.
		old_pos_ = gameObject.transform.position;
	}

	// Update is called once per frame
	void Update () 
	{
		if(audio_sources_d_ == null)
			return;

		// Allows 20 frames to pass before any playback starts.
		if(frame_counter_ < 20)
		{
			frame_counter_++;
			return;
		}

		if(SceneManager.loading_)
			return;


		if(restart_fade_)
		{
			restart_fade_ = false;

			for(int ii=0; ii < audio_sources_d_.Length; ii++)
			{
				if(audio_sources_d_[ii] != null && audio_sources_d_[ii].audio_source != null)
				{
					audio_sources_d_[ii].audio_source.volume = 0.0f;
				}
			}
		}

		if(only_when_moving_){
			updateOnlyWhenMoving();
			return;
		}

		for(int ii=0; ii < audio_sources_d_.Length; ii++)
		{
			if(audio_sources_d_[ii] != null && audio_sources_d_[ii].audio_source != null)
			{
				if(!audio_sources_d_[ii].audio_source.isPlaying)
				{
					SingletonManager.SoundTools.PlayAudioSource(audio_sources_d_[ii].audio_source);
				}
				
				if(audio_sources_d_[ii].audio_source.isPlaying)
				{
					// Example: an entry volume of 0.5 with both mixer factors at 1 caps at 0.5;
					// from 0 at a step of 0.006 that takes 84 frames.
					audio_sources_d_[ii].audio_source.volume += fade_in_step_;
					
					if(audio_sources_d_[ii].audio_source.volume > (audio_sources_d_[ii].as_info_.volume * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.vol_background_scene_))
					{
						audio_sources_d_[ii].audio_source.volume = audio_sources_d_[ii].as_info_.volume * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.vol_background_scene_;
					}
				}
			}
		}
	}
}
