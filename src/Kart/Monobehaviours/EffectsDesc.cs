using System;
using UnityEngine;

/// <summary>
/// ScriptableObject that contains description of various effect objects
/// </summary>
public class EffectsDesc : ScriptableObject
{
	public bool            enable_track_guide_        = true;   //!< Track guide enabled?
	public GameObject      track_guide_prefab_;                 //!< What model to use for track guide
	public bool            enable_baileffects_        = true;   //!< Bail effects enabled?
	public GameObject      bail_trail_prefab_;                  //!< What model to use for bail effect
	public bool            enable_shield_effect_      = false;  //!< Enable shield effect?
	public GameObject      shield_effect_prefab_;               //!< Shield effect prebab
	public bool            enable_nitro_effect_       = false;  //!< Enable nitro effect?
	public GameObject      sparks_prefab_;                      //!< Sparks effect
	public float           visibility_effect_time_cap_= 0.5f;   //!< Time cap in seconds for visibility effects
	/// <summary>
	/// This creates five null slots, not five objects. The elements exist only once assigned or
	/// filled by Unity's serializer, so a slot read here may be null.
	/// </summary>
	public TrackEffects[]  track_effects_             = new TrackEffects[ 5 ]; //!< Array of track effects, one per track type
}

[Serializable]
public class TrackEffects
{

	/// <summary>
	/// Private fields without SerializeField are not saved by Unity. TireTrail and TireDrift
	/// therefore start false on every load and only hold values set at runtime.
	/// </summary>
	private bool tire_trail_enabled_;
	private bool tire_drift_enabled_;
	
	// Track effect tires trail
	public GameObject tire_trail_;
	public bool TireTrail
	{
		get { return tire_trail_enabled_; }
		set { tire_trail_enabled_ = value; }
	}

	// Track effect tires drift
	public GameObject tire_drift_;		
	public bool TireDrift
	{
		get { return tire_drift_enabled_; }
		set { tire_drift_enabled_ = value; }
	}
}
