using System;
using UnityEngine;

/// <summary>
/// ScriptableObject class that carries engine audio decsription
/// </summary>
public class AudioDesc : ScriptableObject
{
	/// <summary>
	/// Unity serializes fields by name, so renaming a field here drops the value already stored in
	/// existing AudioDesc assets.
	/// </summary>
	public AudioDescSetup ad_setup_ai_ = new AudioDescSetup(); 
	public AudioDescSetup ad_setup_    = new AudioDescSetup();    //!< Audio Description Setup 
	
	public bool is_bike_;	// is this audio for a bike?
	public Backfire backfire_ = new Backfire();	// backfire setup
	public String vehicle_engine_path_;	// Vehicle engine sounds path
	public String misc_sound_container_path_;
	public String onground_sound_container_path_;
	public float asphalt_drift_pitch = 1f;
	public bool use_real_slotcar_audio_;
	
}

/// <summary>
/// Serializable lets Unity store these fields inside the owning AudioDesc asset instead of as a
/// separate asset.
/// </summary>
[Serializable]
public class Backfire
{
	public bool use_backfire_;	// do we want backfire on or off?
	public bool use_backfire_on_decel_;
	/// <summary>
	/// Whole-number percentage, so the default 30 means thirty out of a hundred, not 0.3.
	/// </summary>
	public int backfire_trigger_percentage_ = 30;	// percentage at which the backfire will occur	
}
[Serializable]
public class EngineLoadOnOff
{
	public bool use_dynamic_load_;
	public bool use_engine_on_load_  = true;
	public bool use_engine_off_load_ = true;
	public bool use_load_            = true;
}

/// <summary>
/// Both members have initializers, so a newly created setup never holds null sub-objects.
/// </summary>
[Serializable]
public class AudioDescSetup
{
	public AudioSourceParameter asp_ = new AudioSourceParameter();    //!< Parameters that will be spplied to the AudioSource
	public EngineLoadOnOff engine_load_ = new EngineLoadOnOff();
}
