/*
 * Plays looping engine sounds for a slot vehicle, with volume and pitch following the simulated
 * motor RPM and a derived engine load. init finds the SlotVehicle on the parent and the
 * VehicleRoot on the grandparent, loads a sound container through Resources, builds looping
 * sources for the on-load and off-load sets, and copies smoothing and load settings from the
 * container. Each Update call (or updateRaceIntro) smooths rpm_ and load_ in calculateRpmAndLoad.
 * updateEngine then sets every source's volume from its RPM crossfade window, the load weight and
 * the mixer factors, and sets its pitch from rpm_. While updates are off, the car is detached or
 * the car is eliminated, reset lowers the volumes instead.
 */
using UnityEngine;

public class VehicleEngineSoundRPM : MonoBehaviour {

	/// <summary>
	/// Set by init from the parent; Update does nothing while this is null.
	/// </summary>
	private SlotVehicle slot_vehicle_;
	private VehicleRoot vehicle_root_;
	/// <summary>
	/// Overwritten by init; when true, updateRPM switches load weighting off while the throttle is
	/// pressed and on otherwise.
	/// </summary>
	public bool	use_dynamic_load_;

	/// <summary>
	/// Array sizes for engine_on_ and engine_off_; createAudioSource stores each source at the
	/// index (int)selector, so every SoundFile value used must be below these counts.
	/// </summary>
	private int engine_on_num_loops_ = 4;
	private int engine_off_num_loops_ = 4;

	/// <summary>
	/// Entries stay null where the container has no definition or clip; updateEngine and reset skip
	/// null entries.
	/// </summary>
	public SoundFileDefinition[] engine_on_;
	public SoundFileDefinition[] engine_off_;

	private int frame_counter_ = 0;
	/// <summary>
	/// Starts true so that the first frames after init stay silent, just as after a detach.
	/// </summary>
	private bool was_detached_ = true;
	/// <summary>
	/// Smoothed RPM including the min_rpm_ offset; both the crossfade windows and the pitch read
	/// it.
	/// </summary>
	private float rpm_ = 0.0f;
	public float min_rpm_ = 0.0f; //modify the min rpm if the engine should start at higher rpm
	
	public float engine_pitch_       = 1f;
	public float engine_pitch_min_   = 1f;
	public float engine_pitch_max_   = 1f;
	public float engine_fade_in_volume_  = 1f;

	/// <summary>
	/// When true, the turbo pitch bonus falls by turbo_pitch_fade_out_step_ per call after nitro
	/// ends; when false it drops back to engine_pitch_ at once.
	/// </summary>
	private bool  use_turbo_pitch_fade_out_ = true;
	public float max_turbo_pitch_increase_  = 0.1f;
	private float turbo_pitch_fade_in_step_  = 0.0007f;
	private float turbo_pitch_fade_out_step_  = 0.002f;
	private float turbo_pitch_stop_   = 1f;
	/// <summary>
	/// Base pitch plus the current turbo bonus, kept at or above engine_pitch_ by
	/// calculateAutoPitch.
	/// </summary>
	private float main_pitch_ = 1f;

	[System.Serializable]
	public class RPMParams{

		/// <summary>
		/// When true, calculateRpmAndLoad picks the smoothing factor by the current gear instead of
		/// rpm_smooth_.
		/// </summary>
		public bool	use_rpm_smooth_per_gear_ = false;

		public float rpm_smooth_ = 0.14f;

		public float rpm_smooth_1st_gear_ = 0.14f;
		public float rpm_smooth_1st_gear_down_ = 0.01f;
		public float rpm_smooth_2nd_gear_ = 0.14f;
		public float rpm_smooth_3rd_gear_ = 0.14f;
		public float rpm_smooth_4th_gear_ = 0.14f;
		public float rpm_smooth_5th_gear_ = 0.14f;
		public float rpm_smooth_6th_gear_ = 0.14f;
	}


    [System.Serializable]
    public class raceIntroParams
    {
		/// <summary>
		/// The scheduled time plus the random delay decide when the next race intro rev is chosen;
		/// intro_frame_counter_ counts the frames in which the RPM target is overridden.
		/// </summary>
		public float intro_gas_time_     = 0.0f; // internal 
        public float intro_next_gas_time_ = 0.0f; // internal 
        public float intro_rpm_          = 0.0f;
        public float intro_rpm_smooth_   = 0.0f;
        public float intro_load_smooth_  = 0.0f;
		public bool  intro_gas_triggered_ = false;
		public float intro_reset_gas_     = 0.0f;
		public int   intro_max_frames_    =  15;
		public int   intro_frame_counter_ = 0;
    }

	public RPMParams rpm_params_;
	/// <summary>
	/// Smoothed load, clamped to 0..1 at the end of calculateRpmAndLoad.
	/// </summary>
	private float load_ = 0.0f;

	[System.Serializable]
	public class LOADParams{
		/// <summary>
		/// load_scale_ is subtracted from 10 to give the gain on the RPM gap; the min/max pairs are
		/// the load windows that updateRPM maps to on-load and off-load volume.
		/// </summary>
		public float load_smooth_ = 0.14f;
		public float load_scale_ = 5.0f;

		public float load_min_on_ = 0.25f;
		public float load_max_on_ = 0.75f;
		public float load_min_off_ = 0.25f;
		public float load_max_off_ = 0.75f;
	}

	public LOADParams load_params_;
	
	public AudioDescSetup ad_setup_;
	public  raceIntroParams race_intro_params_;

	/// <summary>
	/// Loaded once and kept across later init calls until UnloadResources sets it back to null.
	/// </summary>
	private VehicleEngineSoundContainer engine_sound_container_ = null;

	/// <summary>
	/// After this the reference is null, so Update stops and the next init loads the container
	/// again.
	/// </summary>
	public void UnloadResources()
	{
		if(engine_sound_container_ != null)
		{
			engine_sound_container_.UnloadAudioClips();
			engine_sound_container_ = null;
		}
	}

	private void Start () {
	}

	/// <summary>
	/// Adds a SoundFileDefinition and an AudioSource to this GameObject, picks the RPMDef for the
	/// selector and load set, scales its RPM thresholds and stores the result in engine_on_ or
	/// engine_off_. A missing definition or clip returns early, so that slot stays null.
	/// </summary>
	private void createAudioSource(SoundFile selector, bool engine_on)
	{
		SoundFileDefinition sfx = gameObject.AddComponent<SoundFileDefinition>();
		
		sfx.audioSource_ = new AudioSource();
		sfx.audioSource_ = gameObject.AddComponent<AudioSource>();
		sfx.audioSource_.transform.parent = slot_vehicle_.transform;
		sfx.audioSource_.transform.position = slot_vehicle_.transform.position;
		
		setupAudioSource(sfx.audioSource_, ad_setup_.asp_.min_dist_, ad_setup_.asp_.max_dist_, ad_setup_.asp_.priority_, ad_setup_.asp_.doppler_level_);
		
		RPMDef rpm_def = ScriptableObject.CreateInstance<RPMDef>();
		
		if(engine_on == false)
		{	
			switch(selector)
			{
				case SoundFile.IDLE:
					if(engine_sound_container_.rpm_definition_.rpm_def_off_idle_ == null)
						return;
					
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_off_idle_;
					break;
				case SoundFile.LOW:
					if(engine_sound_container_.rpm_definition_.rpm_def_off_low_ == null)
						return;
					
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_off_low_;
					break;
				case SoundFile.MID:
					if(engine_sound_container_.rpm_definition_.rpm_def_off_mid_ == null)
						return;
					
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_off_mid_;
					break;
				case SoundFile.HIGH:
					if(engine_sound_container_.rpm_definition_.rpm_def_off_high_ == null)
						return;
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_off_high_;
					break;
			}
		}
		else
		{
			switch(selector)
			{
				case SoundFile.IDLE:
					if(engine_sound_container_.rpm_definition_.rpm_def_on_idle_ == null)
						return;
					
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_on_idle_;
					break;
				case SoundFile.LOW:
					if(engine_sound_container_.rpm_definition_.rpm_def_on_low_ == null)
						return;
					
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_on_low_;
					break;
				case SoundFile.MID:
					if(engine_sound_container_.rpm_definition_.rpm_def_on_mid_ == null)
						return;
					
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_on_mid_;
					break;
				case SoundFile.HIGH:
					if(engine_sound_container_.rpm_definition_.rpm_def_on_high_ == null)
						return;
					rpm_def = engine_sound_container_.rpm_definition_.rpm_def_on_high_;
					break;
			}
		}
		
		// With use_actual_engine_, the thresholds are scaled by the motor's
		// max_rpm_perc_change_per_sec_ over the RPM the sounds were designed for. For example,
		// 8000 over 10000 gives 0.8, so a crossfade start of 5000 becomes 4000.
		float rpm_percentage = 1.0f;
		if(engine_sound_container_.use_actual_engine_)
		{
			rpm_percentage = slot_vehicle_.motor_simulation_.motor_desc_.max_rpm_perc_change_per_sec_ / engine_sound_container_.engine_designed_for_max_rpm_;
		}
		
		if(rpm_def.audioClip_ == null)
			return;
		
		sfx.audioSource_.clip = rpm_def.audioClip_;
		
		if(sfx.audioSource_.clip == null)
			return;
		
		
		
		sfx.fade_in_ = rpm_def.fade_in_;
		sfx.cross_fadein_start_ = rpm_def.cross_fade_in_start_ * rpm_percentage;
		sfx.cross_fadein_end_ = rpm_def.cross_fade_in_end_ * rpm_percentage;
		sfx.fade_out_ = rpm_def.fade_out_;
		sfx.cross_fadeout_start_ = rpm_def.cross_fade_out_start_ * rpm_percentage;
		sfx.cross_fadeout_end_ = rpm_def.cross_fade_out_end_ * rpm_percentage;
		sfx.pitch_reference_ = rpm_def.pitch_reference_ * rpm_percentage;
		sfx.pitch_at_min_ = rpm_def.pitch_at_min_;
		sfx.target_volume_ = rpm_def.volume_;
	
		// Sources start silent and stopped; updateEngine starts playback once a source's computed
		// volume is nonzero.
		sfx.audioSource_.loop = true;
		sfx.audioSource_.volume = 0f;
		sfx.audioSource_.playOnAwake = false;
		sfx.audioSource_.Stop();
		setupAudioSource(sfx.audioSource_, ad_setup_.asp_.min_dist_, ad_setup_.asp_.max_dist_, ad_setup_.asp_.priority_, ad_setup_.asp_.doppler_level_);
	
		int index = (int) selector;
		
		if(engine_on == true)
		{
			engine_on_[index] = sfx;
		}
		else
		{
			engine_off_[(int) selector] = sfx;
		}
	}
	
	/// <summary>
	/// Resetting main_pitch_ here also drops any turbo pitch bonus that is building up.
	/// </summary>
	public void setEnginePitch(bool random)
	{
		if(random == false)
		{
			engine_pitch_ = engine_sound_container_.engine_pitch_;
		}
		else
		{
			engine_pitch_ = Random.Range(engine_sound_container_.engine_pitch_min_, engine_sound_container_.engine_pitch_max_);
		}

		main_pitch_ = engine_pitch_;

	}
	
	/// <summary>
	/// Order matters here: the vehicle references must be found before setAudioSourceParameters,
	/// and the container must be loaded before createAudioSource. AI vehicles get only the on-load
	/// set. The parameter objects are replaced, so inspector values are overwritten by the
	/// container's values.
	/// </summary>
	public void init(bool is_ai)
	{
		slot_vehicle_ = transform.parent.GetComponent<SlotVehicle>();
		if(slot_vehicle_ == null)
		    return;
		
		vehicle_root_ = slot_vehicle_.transform.parent.GetComponent<VehicleRoot>();
		if(vehicle_root_ == null)
		    return;

		// A fresh intro state has intro_frame_counter_ at 0 and intro_rpm_smooth_ at 0, so the
		// next 15 calculateRpmAndLoad calls use a smoothing of 0 and hold rpm_ still.
		race_intro_params_ = new raceIntroParams();
		ad_setup_ = new AudioDescSetup();
		setAudioSourceParameters(is_ai);

		if(engine_sound_container_ == null)
		{
			engine_sound_container_ = (VehicleEngineSoundContainer) Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.vehicle_engine_path_);
		}
		if(engine_sound_container_ == null)
		    return;	    

		use_dynamic_load_ =false;
		if( !is_ai)
		   use_dynamic_load_ = ad_setup_.engine_load_.use_dynamic_load_;
		
		engine_on_ = new SoundFileDefinition[engine_on_num_loops_];
		engine_off_ = new SoundFileDefinition[engine_off_num_loops_];
		   
		load_params_ = new LOADParams();
		rpm_params_ = new RPMParams();

		min_rpm_ = engine_sound_container_.min_rpm_;
		// Starting rpm_ at the offset keeps the first load gap near zero, so load starts near 0.5.
		rpm_ = min_rpm_;

		createAudioSource(SoundFile.IDLE, true);
		createAudioSource(SoundFile.LOW, true);
		createAudioSource(SoundFile.MID, true);
		createAudioSource(SoundFile.HIGH, true);
		if( !is_ai)
		{
			createAudioSource(SoundFile.IDLE, false);
			createAudioSource(SoundFile.LOW, false);
			createAudioSource(SoundFile.MID, false);
			createAudioSource(SoundFile.HIGH, false);
		}


		engine_pitch_         = engine_sound_container_.engine_pitch_;
		main_pitch_  = engine_pitch_;
		engine_pitch_min_     = engine_sound_container_.engine_pitch_min_;
		engine_pitch_max_     = engine_sound_container_.engine_pitch_max_;
		

		//RPM
		rpm_params_.rpm_smooth_ = engine_sound_container_.rpm_params_.rpm_smooth_;
		
		
		//LOAD
		load_params_.load_smooth_ = engine_sound_container_.load_params_.load_smooth_;
		load_params_.load_scale_ = engine_sound_container_.load_params_.load_scale_;
		load_params_.load_min_on_ = engine_sound_container_.load_params_.load_min_on_;
		load_params_.load_max_on_ = engine_sound_container_.load_params_.load_max_on_;
		load_params_.load_min_off_ = engine_sound_container_.load_params_.load_min_off_;
		load_params_.load_max_off_ = engine_sound_container_.load_params_.load_max_off_;
		
		rpm_params_.use_rpm_smooth_per_gear_ = engine_sound_container_.rpm_params_.use_rpm_smooth_per_gear_;
		rpm_params_.rpm_smooth_1st_gear_ = engine_sound_container_.rpm_params_.rpm_smooth_1st_gear_;
		rpm_params_.rpm_smooth_1st_gear_down_ = engine_sound_container_.rpm_params_.rpm_smooth_1st_gear_down_;
		rpm_params_.rpm_smooth_2nd_gear_ = engine_sound_container_.rpm_params_.rpm_smooth_2nd_gear_;
		rpm_params_.rpm_smooth_3rd_gear_ = engine_sound_container_.rpm_params_.rpm_smooth_3rd_gear_;
		rpm_params_.rpm_smooth_4th_gear_ = engine_sound_container_.rpm_params_.rpm_smooth_4th_gear_;
		rpm_params_.rpm_smooth_5th_gear_ = engine_sound_container_.rpm_params_.rpm_smooth_5th_gear_;
		rpm_params_.rpm_smooth_6th_gear_ = engine_sound_container_.rpm_params_.rpm_smooth_6th_gear_;
		
	}
	
	/// <summary>
	/// Keeps computing RPM and load so that rpm_ tracks the motor while silent, and lowers every
	/// existing source by 0.05 per call.
	/// </summary>
	private void reset()
	{	
		calculateRpmAndLoad();
		
		int max_length = engine_on_num_loops_;
		
		if(engine_off_num_loops_ > engine_on_num_loops_)
			max_length = engine_off_num_loops_;
		
		for(int i = 0; i < max_length; i++)
		{
			if(engine_on_[i])
			{
				engine_on_[i].audioSource_.volume -= 0.05f;
			}       
			
			if(engine_off_[i])
            {
				engine_off_[i].audioSource_.volume -= 0.05f;
            }
		}
	}
	
	private void setEngineFadeInVolume()
	{
		if(slot_vehicle_.current_state_ == CarState.DETACHED)
		{
			engine_fade_in_volume_ = 0f;
		}
		else
		{
			engine_fade_in_volume_ += 0.07f;	
			
			if(engine_fade_in_volume_ > 1f)
			{
				engine_fade_in_volume_ = 1f;
			}
		}
	}

	/// <summary>
	/// While false, Update only runs reset, so the engine fades out and stays silent.
	/// </summary>
	public bool update_engine_sound_rpm_ = false;

	public bool updateVehicleEngineSoundRPM
	{
		get
		{
			return update_engine_sound_rpm_;
		}
		set
		{
			update_engine_sound_rpm_ = value;
		}
	}

	/// <summary>
	/// Pitch is linear in rpm: p_at_min at rpm 0 and 1.0 at p_reference, then multiplied by
	/// main_pitch_. For example, p_at_min 0.5, reference 6000 and rpm 3000 give 0.75. main_pitch_
	/// is stepped once per source per frame, so eight live sources move it eight steps in a frame.
	/// </summary>
	private float calculateAutoPitch(float rpm, float p_at_min, float p_reference)
	{
		if(slot_vehicle_.getNitroBoosterRemainingTime() > turbo_pitch_stop_)
		{
			main_pitch_ += turbo_pitch_fade_in_step_;

			// With the defaults, the bonus is capped at engine_pitch_ + 0.1, which takes about 143
			// steps of 0.0007 to reach; fading out at 0.002 per step takes 50 steps.
			if(main_pitch_ > (engine_pitch_ + max_turbo_pitch_increase_))
			{
				main_pitch_ = engine_pitch_ + max_turbo_pitch_increase_;	
			}
		}
		else if(use_turbo_pitch_fade_out_ == true)
		{
			main_pitch_ -= turbo_pitch_fade_out_step_;
		}
		else
		{
			main_pitch_ = engine_pitch_;
		}

		if(main_pitch_ < engine_pitch_)
		{
			main_pitch_ = engine_pitch_;
		}

		float pitch = rpm * (1.0f - p_at_min) / p_reference + p_at_min;

			pitch *=  main_pitch_;

		return pitch;
	}

	/// <summary>
	/// Reduces to (rpm - start) / (end - start) and is not clamped; end must differ from start. For
	/// example, start 2000, end 3000 and rpm 2500 give 0.5.
	/// </summary>
	private float calculateFadeValue(float rpm, float start, float end)
	{
		float fade = 0.0f;
		float t_factor = end - start;
		
		fade = (rpm + t_factor - end) / (t_factor); 
		
		return fade;
	}
	
	private void setupAudioSource(AudioSource audio_source, float min_dist, float max_dist, int priority, float doppler_level)
	{
	
		if(audio_source == null)
			return;
		
		audio_source.minDistance = min_dist;
		audio_source.maxDistance = max_dist;
		audio_source.dopplerLevel = doppler_level;
		audio_source.priority = priority;
	
	}
	
	/// <summary>
	/// Moves the value a fixed fraction of the remaining gap; from 0 toward 1 at 0.09 it gives
	/// 0.09, then 0.1719.
	/// </summary>
	private float smoothValue(float actual_value, float target_value, float smooth_factor)
	{
		actual_value += (target_value - actual_value)*smooth_factor;
		return actual_value;
	}
	
	public float volume_shield_on_percentage_ = 0.3f;
	private float volume_shield_on_smooth_active_ = 0.09f;
	private float volume_shield_on_smooth_inactive_ = 0.09f;

	private void setShieldOnVolume()
	{
		// While a shield is active or the car is detached, the shared volume factor eases toward
		// volume_shield_on_percentage_; otherwise it eases back to 1.
		if(slot_vehicle_.getShieldBoosterRemainingTime() > volume_shield_on_smooth_active_ || slot_vehicle_.current_state_ == CarState.DETACHED)
		{	
			slot_vehicle_.volume_shield_on_ = smoothValue(slot_vehicle_.volume_shield_on_, volume_shield_on_percentage_, volume_shield_on_smooth_active_);
		}
		else
		{
			slot_vehicle_.volume_shield_on_ = smoothValue(slot_vehicle_.volume_shield_on_, 1f, volume_shield_on_smooth_inactive_);
		}
	}
	
	/// <summary>
	/// Added per updateRPM call, so the volume goes from 0 to full in 34 calls at 0.03.
	/// </summary>
	public float engine_fade_in_volume_step_ = 0.03f;
	
	/// <summary>
	/// Computes each source's volume as a product of its crossfade weight, load weight, target
	/// volume and the global factors. A volume of exactly zero stops the source; any other value
	/// starts it if it is not playing.
	/// </summary>
	private void updateEngine(SoundFileDefinition[] engine, float load_vol)
	{
		if(load_vol < 0.0f)
			load_vol = 0.0f;
		if(load_vol > 1.0f)
			load_vol = 1.0f;

		for(int i = 0; i < engine.Length; i++)
		{
		
			if(engine[i] == null || engine[i].audioSource_ == null)
			{
				continue;
			}

            float fade_vol = 1.0f;
			
			// The fade-out test sits in the else branch, so a source is only faded out once rpm_
			// has reached its fade-in end. For example, a fade-out from 5000 to 6000 at rpm 5500
			// gives 1 - 0.5 = 0.5.
			if(rpm_ < engine[i].cross_fadein_end_)
			{
				if(engine[i].fade_in_ == true)
				{
					fade_vol = calculateFadeValue(rpm_, engine[i].cross_fadein_start_, engine[i].cross_fadein_end_);
				}
			}
			else
			{
				if(rpm_ > engine[i].cross_fadeout_start_)
				{
					if(engine[i].fade_out_ == true)
					{
						fade_vol = 1.0f + calculateFadeValue(rpm_, engine[i].cross_fadeout_start_, engine[i].cross_fadeout_end_) * (-1.0f);
					}
				}
			}
			
			// Reapplied every frame because Update refreshes ad_setup_.asp_ from the vehicle each
			// frame.
			setupAudioSource(engine[i].audioSource_, ad_setup_.asp_.min_dist_, ad_setup_.asp_.max_dist_, ad_setup_.asp_.priority_, ad_setup_.asp_.doppler_level_);
	
			engine[i].audioSource_.volume = fade_vol * load_vol * engine[i].target_volume_ * ad_setup_.asp_.volume_ * slot_vehicle_.volume_shield_on_ * engine_fade_in_volume_ * SingletonManager.AudioMixer.vol_engine_ * SingletonManager.AudioMixer.vol_after_race_;

			if(slot_vehicle_.isAIControlled == true)
			{
				engine[i].audioSource_.volume *= SingletonManager.AudioMixer.vol_engine_ai_;
			}

			if(race_intro_sound_enabled_)
			{
				engine[i].audioSource_.volume *= SingletonManager.AudioMixer.vol_engine_race_intro_;
			}

			if(engine[i].audioSource_.volume != 0)
			{
				if(engine[i].audioSource_.isPlaying == false)
				{
					SingletonManager.SoundTools.PlayAudioSource(engine[i].audioSource_);
				}
			}
			else
			{
				if(engine[i].audioSource_.isPlaying == true)
				{
					engine[i].audioSource_.Stop();
				}
			}

			engine[i].audioSource_.pitch = calculateAutoPitch(rpm_, engine[i].pitch_at_min_, engine[i].pitch_reference_);
		}
	}

	private void fadeOut(SoundFileDefinition[] engine)
	{
		for(int i = 0; i < engine.Length; i++)
		{
			if(engine[i] != null && engine[i].audioSource_ != null)
			{
				engine[i].audioSource_.volume -= 0.01f;
			}
		}
	}

	/// <summary>
	/// Produces the smoothed rpm_ and load_ that updateEngine uses. The target RPM comes from the
	/// motor, or from the race intro override, and then gets the min_rpm_ offset.
	/// </summary>
	private void calculateRpmAndLoad ()
	{
		float rpm = slot_vehicle_.motor_simulation_.getInternalRPM();
		float rpm_max = slot_vehicle_.motor_simulation_.motor_desc_.max_rpm_perc_change_per_sec_;

		float engine_smooth = rpm_params_.rpm_smooth_;

		if(rpm_params_.use_rpm_smooth_per_gear_)
		{
			int cur_gear = slot_vehicle_.motor_simulation_.getCurrentGear();

			// Gear 0 is treated as first gear; it uses the slower down value when go_factor_ is
			// not positive, and gear 6 reuses the sixth gear value.
			switch(cur_gear)
			{
				case 0:
					if(slot_vehicle_.go_factor_ > 0.0f)
					{
						engine_smooth = rpm_params_.rpm_smooth_1st_gear_;
					}
					else
					{
						engine_smooth = rpm_params_.rpm_smooth_1st_gear_down_;
					}
				break;
				case 1:
					engine_smooth = rpm_params_.rpm_smooth_2nd_gear_;
				break;
				case 2:
					engine_smooth = rpm_params_.rpm_smooth_3rd_gear_;
				break;
				case 3:
					engine_smooth = rpm_params_.rpm_smooth_4th_gear_;
				break;
				case 4:
					engine_smooth = rpm_params_.rpm_smooth_5th_gear_;
				break;
				case 5:
					engine_smooth = rpm_params_.rpm_smooth_6th_gear_;
				break;
				case 6:
					engine_smooth = rpm_params_.rpm_smooth_6th_gear_;
				break;
				default:
					engine_smooth = rpm_params_.rpm_smooth_;
				break;
			}
		}

        if (enableRaceIntroSound)
        {

            // After the random delay has passed, a new rev is chosen: a target within 2000 of
            // rpm_max and a smoothing between the first and sixth gear values. The frame counter
            // is reset, and the same call re-arms a new delay of 0 to 1 second.
            if((race_intro_params_.intro_gas_time_ + race_intro_params_.intro_next_gas_time_) <= Time.time)
            {
                if(race_intro_params_.intro_gas_triggered_)
                {
                    race_intro_params_.intro_gas_triggered_ = false;
                    race_intro_params_.intro_rpm_ = Random.Range(rpm_max-2000.0f, rpm_max);
                    race_intro_params_.intro_rpm_smooth_ = Random.Range(rpm_params_.rpm_smooth_1st_gear_, rpm_params_.rpm_smooth_6th_gear_);
                    race_intro_params_.intro_frame_counter_ = 0;
                }
            }
		
			if(!race_intro_params_.intro_gas_triggered_)
            {
                race_intro_params_.intro_gas_triggered_ = true;
                race_intro_params_.intro_gas_time_ = Time.time;
                race_intro_params_.intro_next_gas_time_ = Random.Range(0.0f, 1f); 
            }
        }

        // This override runs whether or not the intro is enabled, for the first intro_max_frames_
        // calls after the counter was reset.
        if(race_intro_params_.intro_frame_counter_ < race_intro_params_.intro_max_frames_)
		{
			race_intro_params_.intro_frame_counter_++;
			
			rpm = race_intro_params_.intro_rpm_;
			engine_smooth = race_intro_params_.intro_rpm_smooth_;
		}

		bool is_last_gear = false;
		
		// In the gear equal to the gear count, a target at or above rpm_max gets 100 more, so the
		// smoothed rpm_ can pass the maximum.
		if(slot_vehicle_.motor_simulation_.getCurrentGear() == slot_vehicle_.motor_simulation_.getNumGears())
		{
			is_last_gear = true;

			if(rpm >= rpm_max)
				rpm = rpm + 100.0f;
		}
		rpm += min_rpm_;
		
		// For example, rpm_ 1000, target 3000 and smoothing 0.14 give 1280.
		rpm_ += (rpm - rpm_) * engine_smooth;

		////////////////////// LOAD
		float load = 0.5f;
		// Load grows with the gap between the target and the smoothed RPM. A gap of 800 with
		// rpm_max 8000 and scale 5 gives 0.5 + 0.1 * 5 = 1.0; a falling RPM gives a load below
		// 0.5.
		float target_load = rpm - rpm_;

		target_load /= rpm_max;
		load = 0.5f + target_load * (10.0f - load_params_.load_scale_);

		// Any nitro time left forces full load.
		if(slot_vehicle_.getNitroBoosterRemainingTime() > 0.01f)
		{
			load = 1f;
		}

		
		load_ += (load - load_) * load_params_.load_smooth_;

		if(load_ < 0.0f)
			load_ = 0.0f;
		if(load_ > 1.0f)
			load_ = 1.0f;

	}
	/// <summary>
	/// Maps load_ through each window: the on-load weight is (load_ - min) / (max - min), so 0.5 in
	/// 0.25..0.75 gives 0.5, and the off-load weight is one minus its own mapping. With load
	/// weighting off, both weights are 1.
	/// </summary>
	private void updateRPM ()
	{
		calculateRpmAndLoad();		
		
		engine_fade_in_volume_ += engine_fade_in_volume_step_;
		
		if(engine_fade_in_volume_ > 1f)
		{
			engine_fade_in_volume_ = 1f;
		}
		
		if(use_dynamic_load_)
		{
			
			if(slot_vehicle_.go_factor_ > 0.0f)
			{
				ad_setup_.engine_load_.use_load_ = false;
			}
			else
			{
				ad_setup_.engine_load_.use_load_ = true;
			}
		}
		
		float load_vol_on = 1.0f;

		if(ad_setup_.engine_load_.use_load_)
		{
			
			float t = load_params_.load_max_on_ - load_params_.load_min_on_;
			load_vol_on = ( load_ + t - load_params_.load_max_on_) / t;
		}
		
		if(ad_setup_.engine_load_.use_engine_on_load_)
		{
			updateEngine(engine_on_, load_vol_on);
		}
		
		float load_vol_off = 1.0f;
		
		if(ad_setup_.engine_load_.use_load_)
		{	
			float t = load_params_.load_max_off_ - load_params_.load_min_off_;
			load_vol_off = ( load_ + t - load_params_.load_max_off_) / t;
			load_vol_off = 1.0f + load_vol_off * (-1.0f);
		}
		if(ad_setup_.engine_load_.use_engine_off_load_)
		{
			updateEngine(engine_off_, load_vol_off);
		}
	}

	/// <summary>
	/// Needs slot_vehicle_, vehicle_root_ and a non-null ad_setup_; AI vehicles take the engine
	/// load settings from the AI setup.
	/// </summary>
	public void setAudioSourceParameters(bool is_ai)
	{
		ad_setup_.asp_ = slot_vehicle_.getAudioSourceParameters();
		
		if(is_ai)
		{
			ad_setup_.engine_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_ai_.engine_load_;
		}
		else
		{
			ad_setup_.engine_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_.engine_load_;
		}
	}

	public bool race_intro_sound_enabled_ = false;

    /// <summary>
    /// Turning this on also turns on updateVehicleEngineSoundRPM; turning it off leaves that flag
    /// as it is.
    /// </summary>
    public bool enableRaceIntroSound
    {
		get
		{
			return race_intro_sound_enabled_;
		}
		set
		{
			race_intro_sound_enabled_ = value;

			if(race_intro_sound_enabled_)
			{
				updateVehicleEngineSoundRPM = true;
			}
		}
    }

    /// <summary>
    /// Runs the full per-frame step, so calling it in the same frame as Unity's Update applies the
    /// smoothing and volume steps twice.
    /// </summary>
    public void updateRaceIntro()
    {
        Update();
    }

	/// <summary>
	/// True when the throttle was positive on the last player frame; the next frame without
	/// throttle triggers one backfire and clears it.
	/// </summary>
	private bool gas_was_released_ = false;

	/// <summary>
	/// Refreshes the shield factor and the audio source parameters first. It then chooses between
	/// the silent reset path and the full RPM update, and runs the backfire check for player
	/// vehicles only.
	/// </summary>
	private void Update () {
		
		if(slot_vehicle_ == null || engine_sound_container_ == null)
			return;
		
		setShieldOnVolume();
		ad_setup_.asp_ = slot_vehicle_.getAudioSourceParameters();

        if ((updateVehicleEngineSoundRPM == false || slot_vehicle_.current_state_ == CarState.DETACHED) )
        {
		
			reset();
			was_detached_ = true;
			engine_fade_in_volume_ = 0f;
			return; 
		}


		// After a reattach, reset runs for 11 calls (the counter passes 10 on the 11th), and sound
		// resumes on the 12th call with the fade-in volume starting from 0.
		if(was_detached_ == true)
		{
			frame_counter_++;
			
			if(frame_counter_ > 10)
			{
				was_detached_ = false;
				frame_counter_ = 0;
			}
			
			reset();
				return;
		}
		
		frame_counter_ = 0;
		
		
		
		if(slot_vehicle_.isEliminated == true)
		{
			reset();
			return;
		}
	
		updateRPM();


		// AI vehicles never reach the backfire check.
		if(slot_vehicle_.isAIControlled)
			return;


		if(slot_vehicle_.go_factor_ > 0.0f)
		{
			gas_was_released_ = true;
		}
		else
		{
			if(gas_was_released_ == true)
			{
				gas_was_released_ = false;
				
				if(slot_vehicle_.vehicle_sound_behavior_)
				{
					slot_vehicle_.vehicle_sound_behavior_.triggerBackfire(true);
				}
			}
		}


	}
}
