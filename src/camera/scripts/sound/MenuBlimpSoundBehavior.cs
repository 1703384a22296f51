/*
 * Fades in a looping blimp engine sound. Start adds a silent looping AudioSource only when a clip
 * is assigned. Update waits more than 30 frames before calling Play, then raises the volume by
 * 0.002 per frame, capped at max_volume_.
 */
using UnityEngine;

public class MenuBlimpSoundBehavior : MonoBehaviour
{
	public AudioClip blimp_engine_audio_clip_;

	private AudioSource blimp_audio_source_;

	private int frame_counter_;

	private float max_volume_ = 1f;

	private void Start()
	{
		if (blimp_engine_audio_clip_ != null)
		{
			blimp_audio_source_ = base.gameObject.AddComponent<AudioSource>();
			blimp_audio_source_.clip = blimp_engine_audio_clip_;
			blimp_audio_source_.playOnAwake = false;
			blimp_audio_source_.loop = true;
			blimp_audio_source_.volume = 0f;
			blimp_audio_source_.priority = 128;
			blimp_audio_source_.minDistance = 1f;
			blimp_audio_source_.maxDistance = 500f;
			blimp_audio_source_.dopplerLevel = 4f;
		}
	}

	private void Update()
	{
		if (blimp_audio_source_ == null)
		{
			return;
		}
		if (!blimp_audio_source_.isPlaying)
		{
			frame_counter_++;
			if (frame_counter_ > 30)
			{
				blimp_audio_source_.Play();
			}
			else
			{
				return;
			}
		}
		// Going from 0 to 1 at 0.002 per frame takes 500 frames after playback starts.
		blimp_audio_source_.volume += 0.002f;
		if (blimp_audio_source_.volume > max_volume_)
		{
			blimp_audio_source_.volume = max_volume_;
		}
	}
}
