/*
 * Applies a global volume setting every frame and provides volume levels for each kind of game
 * sound, kept as Inspector-tunable fields in the 0 to 1 range. In Awake it hands itself to
 * SingletonManager. Other code reads these levels through that manager: VehicleSoundBehavior
 * multiplies its clip volumes by main_vol_, vol_after_race_ and the per-sound levels. Update sets
 * the listener volume and drives vol_after_race_, which stays at 1 during a race and fades toward
 * a lower target once race_end_ is set.
 */
using UnityEngine;

public class AudioMixer : MonoBehaviour {
	/// <summary>
	/// While true, Update lowers vol_after_race_ each frame; when false, Update holds it at 1.
	/// </summary>
	public bool race_end_;
	[Range(0.0f, 1.0f)]	public float vol_music_ = 1.000f;
	[Range(0.0f, 1.0f)]	public float main_vol_ = 1.000f;
	[Range(0.0f, 1.0f)]	public float vol_engine_ = 0.779f;
	[Range(0.0f, 1.0f)]	public float vol_engine_ai_ = 0.675f;
	[Range(0.0f, 1.0f)]	public float vol_engine_race_intro_ = 0.485f;
	[Range(0.0f, 1.0f)]	public float vol_on_ground_ = 0.8f;
	[Range(0.0f, 1.0f)]	public float vol_on_ground_enter_ = 0.746f;
	[Range(0.0f, 1.0f)]	public float vol_drift_ = 0.823f;
	[Range(0.0f, 1.0f)]	public float vol_drift_enter_ = 0.85f;
	[Range(0.0f, 1.0f)]	public float vol_turbo_loop_ = 0.417f;
	[Range(0.0f, 1.0f)]	public float vol_turbo_activate_ = 0.531f;
	[Range(0.0f, 1.0f)]	public float vol_turbo_activate_lfe_ = 0.8f;
	[Range(0.0f, 1.0f)]	public float vol_shield_ = 0.426f;
	[Range(0.0f, 1.0f)]	public float vol_impact_ = 0.6f;
	[Range(0.0f, 1.0f)]	public float min_vol_impact_ = 0.776f;
	[Range(0.0f, 1.0f)]	public float vol_fixed_audio_sources_ = 0.598f;
	[Range(0.0f, 1.0f)]	public float vol_jump_ = 0.8f;
	[Range(0.0f, 1.0f)]	public float vol_land_ = 0.8f;
	[Range(0.0f, 1.0f)]	public float vol_backfire_ = 0.6f;

	/// <summary>
	/// Overwritten by Update every frame, so it is read as a fade factor rather than set as a
	/// tuning value.
	/// </summary>
	public float vol_after_race_ = 1.0f;

	[Range(0.0f, 1.0f)] public float vol_after_race_target_ = 0.14f;
	/// <summary>
	/// The fade subtracts this amount once per frame, not per second, so how long the fade takes
	/// depends on frame rate.
	/// </summary>
	[Range(0.0f, 0.1f)] public float vol_after_race_fade_out_step_ = 0.1f;

	[Range(0.0f, 1.0f)]	public float vol_menu_car_intro_ = 0.43f;
	[Range(0.0f, 1.0f)]	public float vol_menu_car_intro_start_ = 0.6f;
	[Range(0.0f, 1.0f)]	public float vol_menu_car_intro_curve_ = 0.5f;

	[Range(0.0f, 1.0f)]	public float vol_lane_change_ = 0.642f;
	[Range(0.0f, 1.0f)]	public float vol_count_down_ = 0.88f;
	[Range(0.0f, 1.0f)]	public float vol_go_ = 0.9f;
	[Range(0.0f, 1.0f)]	public float default_button_vol_ = 0.7f;
	[Range(0.0f, 2.0f)]	public float default_button_pitch_ = 1.0f;

	[Range(0.0f, 1.0f)]	public float vol_medal_ = 0.6f;

	[Range(0.0f, 1.0f)]	public float vol_cornering_assits_ = 0.581f;
	[Range(0.0f, 1.0f)]	public float vol_level_up_ = 0.57f;

	[Range(0.0f, 1.0f)]	public float vol_background_scene_ = 1.0f;

	[Range(0.0f, 1.0f)]	public float vol_warning_ = 0.5f;

	[Range(0.0f, 1.0f)]	public float vol_reward_sequence_ = 1.0f;

	[Range(0.0f, 1.0f)]	public float diamonds_vol_ = 0.51f;
	[Range(0.0f, 3.0f)]	public float diamonds_pitch_ = 1.40f;
	[Range(-1.0f, 1.0f)]	public float diamonds_pitch_decreased_ = 0.23f;

	[Range(0.0f, 1.0f)]	public float buy_vol_ = 0.5f;
	[Range(0.0f, 1.0f)]	public float upgrade_vol_ = 0.8f;
	[Range(0.0f, 1.0f)]	public float add_powerup_vol_ = 0.8f;
	[Range(0.0f, 1.0f)]	public float battery_vol_ = 1.0f;
	[Range(0.0f, 1.0f)]	public float battery_recharge_vol_ = 1.0f;
	[Range(0.0f, 1.0f)]	public float diamond_drop_vol_ = 1.0f;
	[Range(0.0f, 1.0f)]	public float show_event_info_vol_ = 1.0f;
	[Range(0.0f, 1.0f)]	public float show_racer_info_vol_ = 1.0f;

	[Range(0.0f, 1.0f)]	public float purchase_diamonds_vol_ = 0.8f;
	[Range(0.5f, 1.5f)]	public float purchase_diamonds_pitch_ = 1.0f;

	[Range(0.0f, 1.0f)]	public float last_lap_vol_ = 0.7f;

	void Awake()
	{
		// Awake runs before any Start, so the mixer is registered before other components look it
		// up in their own Start or Update.
		SingletonManager.setAudioMixer(this);
	}

	// Use this for initialization
	void Start () 
	{
	}

	private void setAfterRaceVol(float vol)
	{
		// The next Update overwrites this value, either with 1 or with the faded value.
		vol_after_race_ = vol;
	}

	void Update()
	{
		// The listener volume is the global sound setting scaled by main_vol_. For example, 0.8 *
		// 1.0 gives 0.8 for all audio heard.
		UnityEngine.AudioListener.volume = SingletonManager.SoundTools.getSoundVolume()*main_vol_;
	
		if(race_end_) {
			// With the defaults (step 0.1, target 0.14) the factor goes 1.0, 0.9, … 0.2, and on
			// the ninth frame 0.1 is clamped up to 0.14.
			vol_after_race_ -= vol_after_race_fade_out_step_;
			if(vol_after_race_ < vol_after_race_target_) vol_after_race_ = vol_after_race_target_;
		}else{
			vol_after_race_ = 1.0f;
		}
	}
}
