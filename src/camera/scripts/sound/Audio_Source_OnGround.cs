/*
 * Plain data holder for an audio source, on-enter clips, volume, an on-enter flag and a pitch
 * range.
 */
using UnityEngine;

public class Audio_Source_OnGround
{
	public AudioSource audio_source;

	public AudioClip[] ac_on_enter_;

	public float volume;

	public bool on_enter_played = true;

	public float min_pitch = 0.9f;

	public float max_pitch = 1.1f;
}
