using UnityEngine;

/// <summary>
/// One clip's RPM band, pitch mapping and cross-fade ranges. All values come from the asset; the
/// defaults are zero except volume.
/// </summary>
public class RPMDef : ScriptableObject 
{
	// audioclip
	public AudioClip audioClip_;
	
	// RPM Range
	public float rpm_start_ = 0.0f;
	public float rpm_end_ = 0.0f;

	// Pitch reference
	public float pitch_reference_ = 0.0f;
	
	// Pitch at RPM=0
	public float pitch_at_min_ = 0.0f;

	// Fine tune
	public float fine_tune_ = 0.0f;

	// Blending in
	public bool fade_in_ = false;
	public float cross_fade_in_start_ = 0f;
	public float cross_fade_in_end_ = 0f;

	// Blending out
	public bool fade_out_ = false;
	public float cross_fade_out_start_ = 0f;
	public float cross_fade_out_end_ = 0f;

	// Volume
	public float volume_ = 1.0f;
}
