/*
 * Holds inspector-set settings for one sound: its AudioSource, pitch reference and tuning values,
 * and optional fade-in and fade-out ranges with a target volume.
 */
using UnityEngine;

public class SoundFileDefinition : MonoBehaviour
{
	public	AudioSource									audioSource_;

	// pitch control
	public	float										pitch_reference_;
	public	float										pitch_at_min_;
	public	float										fine_tune_;

	// fadein
	public	bool										fade_in_;
	public	float										cross_fadein_start_;
	public	float										cross_fadein_end_;

	// fadeout
	public	bool										fade_out_;
	public	float										cross_fadeout_start_;
	public	float										cross_fadeout_end_;
	public	float										target_volume_;
}
