/*
 * Holds one named sound's play options, pitch range and volume settings.
 */
using UnityEngine;

public class triggerSoundInfo
{

	public bool get_new = false;
	public string name = string.Empty;
	public bool force_play = true;

	public float min_pitch = 1.0f;
	public float max_pitch = 1.0f;

	public float min_vol = 1.0f;
	public float volume = 1.0f;
}
