/*
 * Fades in looping menu background audio. Start builds a silent source only when a clip is set.
 * Update skips while SceneManager.loading_ is set and waits more than five frames. It then starts
 * playback through SoundTools and adds 0.01 volume per frame, capped at max_volume_.
 */
using UnityEngine;

public class MenuSoundSceneBehavior : MonoBehaviour
{
	public AudioClip basic_background_audio_clip_;

	private AudioSource basic_background_;

	private int frame_counter_;

	public float max_volume_ = 0.5f;

	private void Start()
	{
		if (basic_background_audio_clip_ != null)
		{
			basic_background_ = base.gameObject.AddComponent<AudioSource>();
			basic_background_.playOnAwake = false;
			basic_background_.loop = true;
			basic_background_.priority = 128;
			basic_background_.volume = 0f;
			basic_background_.clip = basic_background_audio_clip_;
			basic_background_.minDistance = 200f;
			basic_background_.maxDistance = 500f;
			basic_background_.dopplerLevel = 0f;
		}
	}

	private void Update()
	{
		if (SceneManager.loading_)
		{
			return;
		}
		if (basic_background_ == null)
		{
			return;
		}
		if (!basic_background_.isPlaying)
		{
			frame_counter_++;
			if (frame_counter_ > 5)
			{
				SingletonManager.SoundTools.PlayAudioSource(basic_background_);
			}
			else
			{
				return;
			}
		}
		// With the default cap of 0.5, full volume is reached 50 frames after playback starts.
		basic_background_.volume += 0.01f;
		if (basic_background_.volume > max_volume_)
		{
			basic_background_.volume = max_volume_;
		}
	}
}
