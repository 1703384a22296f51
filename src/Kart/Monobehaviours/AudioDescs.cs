using System;
using UnityEngine;

/// <summary>
/// Settings for RPM sound, both ON and OFF gas.
/// Settings are per gear!
/// </summary>
[Serializable]
public class RPMParams
{
	public bool    use_rpm_smooth_per_gear_      = false; //!< Use per gear smoothing? or generic one
	public float   rpm_smooth_                   = 0.14f; //!< Generic AV smooth time
	public float   rpm_smooth_1st_gear_          = 0.14f; //!< 1st gear AV smooth time
	public float   rpm_smooth_1st_gear_down_     = 0.01f; //!< 1st gear nice sound when car is stopped
	public float   rpm_smooth_2nd_gear_          = 0.14f; //!< 2nd gear AV smooth time
	public float   rpm_smooth_3rd_gear_          = 0.14f; //!< 3rd gear AV smooth time
	public float   rpm_smooth_4th_gear_          = 0.14f; //!< 4th gear AV smooth time
	public float   rpm_smooth_5th_gear_          = 0.14f; //!< 5th gear AV smooth time
	public float   rpm_smooth_6th_gear_          = 0.14f; //!< 6th gear AV smooth time
}

/// <summary>
/// When to load engine sounds and when to fade them out
/// </summary>
[Serializable]
public class LOADParams
{
	public float         load_smooth_ = 0.14f; //!< Time in seconds to smooth engine load
	public float         load_scale_  =  5.0f; //!< Multiply load with this factor
	public float         load_min_on_ = 0.25f; //!< Tweak load treshold
	public float         load_max_on_ = 0.75f; //!< Tweak load treshold
	public float         load_min_off_ = 0.25f; //!< Tweak load treshold
	public float         load_max_off_ = 0.75f; //!< Tweak load treshold
}

/// <summary>
/// Defines which audioclips RPMSound.cs class uses to reproduce engine sounds
/// </summary>
[Serializable]
public class RPMDefinition
{
	public RPMDef rpm_def_off_idle_; //!< Engine OFF gas idle sound
	public RPMDef rpm_def_off_low_;  //!< Engine OFF gas low sound
	public RPMDef rpm_def_off_mid_;  //!< Engine OFF gas mid sound
	public RPMDef rpm_def_off_high_; //!< Engine OFF gas high sound
	public RPMDef rpm_def_on_idle_;  //!< Engine ON gas idle sound
	public RPMDef rpm_def_on_low_;   //!< Engine ON gas low sound
	public RPMDef rpm_def_on_mid_;   //!< Engine ON gas mid sound
	public RPMDef rpm_def_on_high_;  //!< Engine ON gas high sound

	/// <summary>
	/// Release a handle of each audioclip used within this engine
	/// </summary>
	public void UnloadAudioClips()
	{
		// Each slot is checked on its own, so a definition with only some sounds assigned can
		// still be released.
		if( rpm_def_off_idle_ != null )
		{
			if( rpm_def_off_idle_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_off_idle_.audioClip_ );
			// Clear the reference only after unloading. Once the slot is null, its clip can no
			// longer be reached to unload it.
			rpm_def_off_idle_ = null;
		}
		if( rpm_def_off_low_ != null )
		{
			if( rpm_def_off_low_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_off_low_.audioClip_ );
			rpm_def_off_low_ = null;
		}
		if( rpm_def_off_mid_ != null )
		{
			if( rpm_def_off_mid_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_off_mid_.audioClip_ );
			rpm_def_off_mid_ = null;
		}
		if( rpm_def_off_high_ != null )
		{
			if( rpm_def_off_high_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_off_high_.audioClip_ );
			rpm_def_off_high_ = null;
		}
		if( rpm_def_on_idle_ != null )
		{
			if( rpm_def_on_idle_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_on_idle_.audioClip_ );
			rpm_def_on_idle_ = null;
		}
		if( rpm_def_on_low_ != null )
		{
			if( rpm_def_on_low_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_on_low_.audioClip_ );
			rpm_def_on_low_ = null;
		}
		if( rpm_def_on_mid_ != null )
		{
			if( rpm_def_on_mid_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_on_mid_.audioClip_ );
			rpm_def_on_mid_ = null;
		}
		if( rpm_def_on_high_ != null )
		{
			if( rpm_def_on_high_.audioClip_ != null )
				Resources.UnloadAsset( rpm_def_on_high_.audioClip_ );
			rpm_def_on_high_ = null;
		}
	}
}

/// <summary>
/// Asset holding the impact and effect clip groups. Each group releases its own arrays.
/// </summary>
public class VehicleMiscSoundContainer : ScriptableObject
{
	public ImpactSounds impact_   = new ImpactSounds();
	public EffectSounds   effects_ = new EffectSounds();

	/// <summary>
	/// Null checks skip groups that were set to null in the asset or from code.
	/// </summary>
	public void UnloadAudioClips()
	{
		if( impact_ != null )
			impact_.unloadAudioClips();
		if( effects_ != null )
			effects_.unloadAudioClips();
	}
}

[Serializable]
public class ImpactSounds
{
	public AudioClip[] crash_;
	public AudioClip[] imp_bonnet_;
	public AudioClip[] imp_bumper_;
	public AudioClip[] imp_front_;
	public AudioClip[] imp_roof_;
	public AudioClip[] imp_side_;
	public AudioClip[] jump_;
	public AudioClip[] land_;
	
	/// <summary>
	/// Each released array is set to null, so this object keeps no reference to clips that
	/// SoundTools has unloaded.
	/// </summary>
	public void unloadAudioClips()
	{
		// Without SoundTools, nothing is released and no array is cleared, so a later call can
		// still unload everything.
		if (SingletonManager.SoundTools == null)
			return;

		if (crash_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(crash_);
			crash_ = null;
		}
		if (imp_bonnet_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(imp_bonnet_);
			imp_bonnet_ = null;
		}
	
		SingletonManager.SoundTools.unloadAudioClips(imp_bumper_);
		imp_bumper_ = null;
		SingletonManager.SoundTools.unloadAudioClips(imp_front_);
		imp_front_ = null;
		SingletonManager.SoundTools.unloadAudioClips(imp_roof_);
		imp_roof_ = null;
		SingletonManager.SoundTools.unloadAudioClips(imp_side_);
		imp_side_ = null;
		SingletonManager.SoundTools.unloadAudioClips(jump_);
		jump_ = null;
		SingletonManager.SoundTools.unloadAudioClips(land_);
		land_ = null;
	}

}

[Serializable]
public class EffectSounds
{
	public AudioClip[] activate_shield_;
	public AudioClip[] shield_;
	public AudioClip[] explosion_;
	
	/// <summary>
	/// Same contract as ImpactSounds: nothing happens without SoundTools, and each array is nulled
	/// after it is handed over.
	/// </summary>
	public void unloadAudioClips()
	{
		if (SingletonManager.SoundTools == null)
			return;

		SingletonManager.SoundTools.unloadAudioClips(activate_shield_);
		activate_shield_ = null;
		SingletonManager.SoundTools.unloadAudioClips(shield_);
		shield_ = null;
		SingletonManager.SoundTools.unloadAudioClips(explosion_);
		explosion_ = null;
	}
}

/// <summary>
/// Asset holding the per-surface rolling sounds and the drift sounds. Each part releases its own
/// clips.
/// </summary>
public class VehicleOnGroundSoundContainer : ScriptableObject
{
	public OnGround on_ground_  = new OnGround();
	public Drift    drift_      = new Drift();

	public void UnloadAudioClips()
	{
		if( on_ground_ != null )
			on_ground_.UnloadAudioClips();
		if( drift_ != null )
			drift_.UnloadAudioClips();
	}
}

[Serializable]
public class Drift
{
	public DriftParams drift_on_tarmac_  = new DriftParams();
	public DriftParams drift_on_gravel_  = new DriftParams();
	public DriftParams drift_on_dust_    = new DriftParams();
	public DriftParams drift_on_metal_   = new DriftParams();
	public DriftParams drift_on_default_ = new DriftParams();
	public DriftParams drift_on_snow_    = new DriftParams();
	public DriftParams drift_on_ice_     = new DriftParams();

	/// <summary>
	/// For every surface, both the looping clips and the start clips are released. The DriftParams
	/// is then dropped, which also discards its pitch and fade settings.
	/// </summary>
	public void UnloadAudioClips()
	{
		if (SingletonManager.SoundTools == null)
			return;

		// Unload both arrays before nulling drift_on_tarmac_. Once it is null, its arrays are
		// unreachable.
		if( drift_on_tarmac_ != null )
		{
			SingletonManager.SoundTools.unloadAudioClips(drift_on_tarmac_.ac_drift_);
			drift_on_tarmac_.ac_drift_ = null;
			SingletonManager.SoundTools.unloadAudioClips(drift_on_tarmac_.ac_drift_start_);
			drift_on_tarmac_.ac_drift_start_ = null;
			drift_on_tarmac_ = null;
		}
		SingletonManager.SoundTools.unloadAudioClips(drift_on_gravel_.ac_drift_);
		drift_on_gravel_.ac_drift_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_gravel_.ac_drift_start_);
		drift_on_gravel_.ac_drift_start_ = null;
		drift_on_gravel_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_dust_.ac_drift_);
		drift_on_dust_.ac_drift_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_dust_.ac_drift_start_);
		drift_on_dust_.ac_drift_start_ = null;
		drift_on_dust_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_metal_.ac_drift_);
		drift_on_metal_.ac_drift_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_metal_.ac_drift_start_);
		drift_on_metal_.ac_drift_start_ = null;
		drift_on_metal_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_default_.ac_drift_);
		drift_on_default_.ac_drift_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_default_.ac_drift_start_);
		drift_on_default_.ac_drift_start_ = null;
		drift_on_default_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_ice_.ac_drift_);
		drift_on_ice_.ac_drift_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_ice_.ac_drift_start_);
		drift_on_ice_.ac_drift_start_ = null;
		drift_on_ice_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_snow_.ac_drift_);
		drift_on_snow_.ac_drift_ = null;
		SingletonManager.SoundTools.unloadAudioClips(drift_on_snow_.ac_drift_start_);
		drift_on_snow_.ac_drift_start_ = null;
		drift_on_snow_ = null;
	}
}

/// <summary>
/// Settings for one surface. The pitch values bound a range, 0.8 to 1.2 by default.
/// </summary>
[Serializable]
public class DriftParams
{
	public AudioClip[]      ac_drift_;                  //!< Sound that loops while drifting
	public AudioClip[]      ac_drift_start_;            //!< Sound played as you start to get a drift
	public float            drift_pitch_min_         = 0.8f;     //!< Drift sound pitch min value
	public float            drift_pitch_max_         = 1.2f;     //!< Drift sound pitch max value
	public float            drift_fade_in_step_      = 0.1f;     //!< Drift sound fade in speed
	public float            drift_fade_out_step_     = 0.05f;    //!<Drift sound fade out
}

[Serializable]
public class OnGround
{
	public OnGroundParams on_default_;  //!< Default road params
	public OnGroundParams on_tarmac_;   //!< Tarmac road params
	public OnGroundParams on_dust_;     //!< Dust road params
	public OnGroundParams on_gravel_;   //!< Gravel road params
	public OnGroundParams on_wood_;     //!< Wood road params
	public OnGroundParams on_metal_;    //!< Metal road params
	public OnGroundParams on_crash_;    //!< Crash sounds
	public OnGroundParams on_snow_;
	public OnGroundParams on_ice_;

	/// <summary>
	/// Every surface is null-checked, so surfaces left unassigned in the asset are skipped rather
	/// than touched.
	/// </summary>
	public void UnloadAudioClips()
	{
		if (SingletonManager.SoundTools == null)
			return;

		// Unload both clip arrays before nulling the surface entry, or they can no longer be
		// reached.
		if (on_default_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_default_.audio_clips_);
			on_default_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_default_.audio_clips_on_enter_);
			on_default_.audio_clips_on_enter_ = null;
			on_default_ = null;
		}
		if (on_tarmac_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_tarmac_.audio_clips_);
			on_tarmac_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_tarmac_.audio_clips_on_enter_);
			on_tarmac_.audio_clips_on_enter_ = null;
			on_tarmac_ = null;
		}
		if (on_dust_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_dust_.audio_clips_);
			on_dust_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_dust_.audio_clips_on_enter_);
			on_dust_.audio_clips_on_enter_ = null;
			on_dust_ = null;
		}
		if (on_gravel_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_gravel_.audio_clips_);
			on_gravel_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_gravel_.audio_clips_on_enter_);
			on_gravel_.audio_clips_on_enter_ = null;
			on_gravel_ = null;
		}
		if (on_wood_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_wood_.audio_clips_);
			on_wood_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_wood_.audio_clips_on_enter_);
			on_wood_.audio_clips_on_enter_ = null;
			on_wood_ = null;
		}
		if (on_metal_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_metal_.audio_clips_);
			on_metal_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_metal_.audio_clips_on_enter_);
			on_metal_.audio_clips_on_enter_ = null;
			on_metal_ = null;
		}
		if (on_crash_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_crash_.audio_clips_);
			on_crash_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_crash_.audio_clips_on_enter_);
			on_crash_.audio_clips_on_enter_ = null;
			on_crash_ = null;
		}
		if (on_snow_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_snow_.audio_clips_);
			on_snow_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_snow_.audio_clips_on_enter_);
			on_snow_.audio_clips_on_enter_ = null;
			on_snow_ = null;
		}
		if (on_ice_ != null)
		{
			SingletonManager.SoundTools.unloadAudioClips(on_ice_.audio_clips_);
			on_ice_.audio_clips_ = null;
			SingletonManager.SoundTools.unloadAudioClips(on_ice_.audio_clips_on_enter_);
			on_ice_.audio_clips_on_enter_ = null;
			on_ice_ = null;
		}
	}
}

/// <summary>
/// OnGround audio parameters
/// </summary>
[Serializable]
public class OnGroundParams
{
	public AudioClip[]      audio_clips_;           //!< Audio clips tu use
	public AudioClip[]      audio_clips_on_enter_;  //!< Audio clips tu use when entering this surface (next to audio_clips_)
	public float            min_pitch_ = 0.9f;        //!< Min pitch for this surface
	public float            max_pitch_ = 1.1f;        //!< Max pitch for this surface
}
