/*
 * Fades in two fixed looping background sources: a basic background in slot 0 and a stadium crowd
 * in slot 1. Start creates each one muted if its clip is set. Update waits 20 frames and skips
 * while a scene is loading, and zeroes both volumes when restart_fade_ is set. Each frame it then
 * starts stopped sources and raises their volume by 0.006, up to the entry volume times the
 * mixer's after-race and background-scene factors.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class BasicSoundScene : MonoBehaviour 
{
	public SoundTools.AudioSourceInfo ac_basic_background_info_;
	public SoundTools.AudioSourceInfo ac_stadion_crowd_info_;

	private Audio_SourceDetail[]  audio_sources_d_;
	private int frame_counter_ = 0;

	public bool restart_fade_ = false;

	private float  fade_in_step_ = 0.006f;

	// Use this for initialization
	void Start () 
	{
		// A slot stays null when its clip is unset; Update skips null slots.
		audio_sources_d_ = new Audio_SourceDetail[2];

		if(ac_basic_background_info_.audioClip_ != null)
		{
			audio_sources_d_[0] = new Audio_SourceDetail();

			audio_sources_d_[0].as_info_ = ac_basic_background_info_;
			audio_sources_d_[0].audio_source = SingletonManager.SoundTools.createAudioSource(audio_sources_d_[0].as_info_.audioClip_, gameObject, audio_sources_d_[0].as_info_);

			audio_sources_d_[0].audio_source.volume = 0f;
		}

		if(ac_stadion_crowd_info_.audioClip_ != null)
		{
			audio_sources_d_[1] = new Audio_SourceDetail();

			audio_sources_d_[1].as_info_ = new SoundTools.AudioSourceInfo();
			audio_sources_d_[1].as_info_ = ac_stadion_crowd_info_;

			audio_sources_d_[1].audio_source = SingletonManager.SoundTools.createAudioSource(audio_sources_d_[1].as_info_.audioClip_, gameObject, audio_sources_d_[1].as_info_);
			audio_sources_d_[1].audio_source.volume = 0f;
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if(audio_sources_d_ == null)
			return;

		if(frame_counter_ < 20)
		{
			frame_counter_++;
			return;
		}

		if(SceneManager.loading_)
			return;


		// Setting this flag restarts both fades from silence on the next eligible update; the flag
		// then clears itself.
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
					audio_sources_d_[ii].audio_source.volume += fade_in_step_;
					
					// Clamping stops the fade at the target, and a lowered mixer factor pulls the
					// volume down to the new target at once.
					if(audio_sources_d_[ii].audio_source.volume > (audio_sources_d_[ii].as_info_.volume * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.vol_background_scene_))
					{
						audio_sources_d_[ii].audio_source.volume = audio_sources_d_[ii].as_info_.volume * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.vol_background_scene_;
					}
				}
			}
		}
	}
}
