using trackManagerSetting;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This script plays the sound stuff of the car depending on the current speed.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class OnGroundSoundBehavior : MonoBehaviour
{
	// the sound container that holds all nessecary data
	VehicleOnGroundSoundContainer onground_sound_container_ = null;

	// audio sources for on ground sounds
	Audio_Source_OnGround[] on_ground_ = null;

	// audio sources for drifting arrays
	DriftDefine[] drift_ = null;
	public class DriftDefine
	{
		public Audio_Source as_drift_ground_ = null;
		public AudioClip[] ac_drift_start_ = null;
	}

    private Stack<AudioClip> pending_audio_clips_ = new Stack<AudioClip>(10);
    private Stack<float> oneshot_volume_stack_ = new Stack<float>(10);

	// the current sound material id
	public SoundMaterialID sm_id_ = SoundMaterialID.SM_DEFAULT;

	// the crosslink slot device for the vehicle
	SlotVehicle slot_vehicle_ = null;

	VehicleRoot vehicle_root_ = null;

	// default audiosource parameter
	AudioSourceParameter asp_;

	// crash sound material id
	int sm_id_crash_ = (int)SoundMaterialID.SM_CRASH;

	// a counter to reset the detached property, to fix a timing issue
	public int frame_counter_ = 0;

    /// <summary>
    /// With the container gone, Update returns at once, so the sources made by init keep their last
    /// state until init runs again.
    /// </summary>
    public void UnloadResources()
    {
        if (onground_sound_container_ != null)
        {
            onground_sound_container_.UnloadAudioClips();
            onground_sound_container_ = null;
        }
    }

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start ()
	{

	}
    private bool use_cornering_assist_ = false;
    public bool useCorneringAssist { get { return use_cornering_assist_; } set { use_cornering_assist_ = value; } }

	/// <summary>
	/// Inits the on ground sounds. Should be called when a vehicle is instantiated.
	/// </summary>
	public void init()
	{
		/// default audio source parameter
		asp_ = new AudioSourceParameter();

		/// create on ground array
		on_ground_ = new Audio_Source_OnGround[10];

		// create drift array
		drift_ = new DriftDefine[10];

        // Both arrays are indexed by (int)SoundMaterialID, so every id used must be below 10. This
        // expects a SlotVehicle on the parent and a VehicleRoot above that. Without either, or
        // without the loaded container, the arrays stay empty and Update does nothing.
        slot_vehicle_ = transform.parent.GetComponent<SlotVehicle>();
        if (slot_vehicle_ == null)
		{
			return;
		}

		vehicle_root_ = slot_vehicle_.transform.parent.GetComponent<VehicleRoot>();
        if (vehicle_root_ == null)
		{
			return;
		}

        onground_sound_container_ = (VehicleOnGroundSoundContainer)Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.onground_sound_container_path_);
      
		if (onground_sound_container_ == null)
		{
			return;
		}
		
		/// create driftsounds		
		Drift d = onground_sound_container_.drift_;		
		
		// on tarmac 
		DriftDefine df = createDriftDefine(d.drift_on_tarmac_.ac_drift_,d.drift_on_tarmac_.ac_drift_start_);		
		// createDriftDefine never returns null. A material's slot stays null, and it has no drift
		// sound, when its drift clip list is null or empty. Wood and crash get no drift entry.
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_TARMAC] = df;	
				}
			}
		}
		
		// on dust
		df = createDriftDefine(d.drift_on_dust_.ac_drift_,d.drift_on_dust_.ac_drift_start_);		
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_DUST] = df;	
				}
			}
		}
		
		// on gravel
		df = createDriftDefine(d.drift_on_gravel_.ac_drift_,d.drift_on_gravel_.ac_drift_start_);		
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_GRAVEL] = df;	
				}
			}
		}
		
		// metal
		df = createDriftDefine(d.drift_on_metal_.ac_drift_,d.drift_on_metal_.ac_drift_start_);		
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_METAL] = df;
				}
			}
		}

		// default
		df = createDriftDefine(d.drift_on_default_.ac_drift_,d.drift_on_default_.ac_drift_start_);
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_DEFAULT] = df;
				}
			}
		}
		
		// snow
		df = createDriftDefine(d.drift_on_snow_.ac_drift_,d.drift_on_snow_.ac_drift_start_);
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_SNOW] = df;
				}
			}
		}
		
		// ice
		df = createDriftDefine(d.drift_on_ice_.ac_drift_,d.drift_on_ice_.ac_drift_start_);
		if (df != null)
		{
			if (df.as_drift_ground_ != null)
			{
				if (df.as_drift_ground_.audio_source != null)
				{
					drift_[(int)SoundMaterialID.SM_ICE] = df;
				}
			}
		}
		
		/// create on ground sounds
		OnGround og = onground_sound_container_.on_ground_;
		
		// A material with no clips keeps a null slot and is silent on that ground.
		Audio_Source_OnGround aso_og = createAudioSourceOnGround(og.on_default_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_DEFAULT] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_tarmac_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_TARMAC] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_dust_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_DUST] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_gravel_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_GRAVEL] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_wood_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_WOOD] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_metal_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_METAL] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_crash_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_CRASH] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_snow_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_SNOW] = aso_og;
			}
		}
		
		aso_og = createAudioSourceOnGround(og.on_ice_,true);		
		if (aso_og != null)
		{
			if (aso_og.audio_source != null)
			{
				on_ground_[(int)SoundMaterialID.SM_ICE] = aso_og;
			}
		}		
	}

	/// <summary>
	/// Creates the drift definition.
	/// </summary>
	/// <returns>
	/// Filled driftDefinition.
	/// </returns>
	/// <param name='ac_drift'>
	/// Audioclip drifting.
	/// </param>
	/// <param name='ac_drift_start'>
	/// Audioclip drifting start.
	/// </param>
	DriftDefine createDriftDefine(AudioClip[] ac_drift,AudioClip[] ac_drift_start)
	{
		DriftDefine df = new DriftDefine();
		df.as_drift_ground_ = createAudioSourceWithRandomAudioClip(ac_drift,true);
		df.ac_drift_start_ = ac_drift_start;
		return df;		
	}
	
	/// <summary>
	/// Creates the audio source.
	/// </summary>
	/// <returns>
	/// The audio source.
	/// </returns>
	/// <param name='audio_clips'>
	/// My audio clips.
	/// </param>
	/// <param name='loop'>
	/// Loop the sound?
	/// </param>
	Audio_Source createAudioSourceWithRandomAudioClip(AudioClip[] audio_clips,bool loop)
	{		
		// check if audio_clips is ok
		if (audio_clips == null)
			return null;
		else if (audio_clips.Length == 0)
			return null;
		
		// create temp class
		Audio_Source as_temp = new Audio_Source();

		// set volume to zero
		as_temp.volume = 0;
		
		// The new AudioSource sits on this object, so its transform is this object's own. Every
		// source created moves this whole object under the slot vehicle, at its position.
		as_temp.audio_source = gameObject.AddComponent<AudioSource>();
		as_temp.audio_source.transform.parent = slot_vehicle_.transform;
		as_temp.audio_source.transform.position = slot_vehicle_.transform.position;		 
		
		// One clip is picked per source at creation (the upper bound is exclusive) and kept for
		// this object's life.
		int rnd = Random.Range(0,audio_clips.Length);
		as_temp.audio_source.clip = audio_clips[rnd];			
		as_temp.audio_source.loop = loop;
		as_temp.audio_source.playOnAwake = false;
		as_temp.audio_source.Stop();
		as_temp.audio_source.volume = 0;

		setupAudioSource(as_temp.audio_source,
			asp_.min_dist_,
			asp_.max_dist_,
			asp_.priority_,
			asp_.doppler_level_);

		return as_temp;		
	}

	/// <summary>
	/// Creates the audio source on ground.
	/// </summary>
	/// <returns>
	/// The audio source.
	/// </returns>
	/// <param name='og_params'>
	/// On Ground container.
	/// </param>
	/// <param name='loop'>
	/// Loop Audioclip.
	/// </param>
	Audio_Source_OnGround createAudioSourceOnGround(OnGroundParams og_params, bool loop)
	{							
		if (og_params == null)
			return null;
		else if (og_params.audio_clips_ == null)
			return null;
		else if (og_params.audio_clips_.Length <= 0)
			return null;
					
		// create temp class
		Audio_Source_OnGround aso_temp = new Audio_Source_OnGround();
						
		// set volume to zero
		aso_temp.volume = 0;
		aso_temp.min_pitch = og_params.min_pitch_;
		aso_temp.max_pitch = og_params.max_pitch_;

		aso_temp.audio_source = gameObject.AddComponent<AudioSource>();
		aso_temp.audio_source.transform.parent = slot_vehicle_.transform;
		aso_temp.audio_source.transform.position = slot_vehicle_.transform.position;
		int rnd = Random.Range(0,og_params.audio_clips_.Length);
		aso_temp.audio_source.clip = og_params.audio_clips_[rnd];
		aso_temp.audio_source.loop = loop;
		aso_temp.audio_source.volume = 0;
		setupAudioSource(aso_temp.audio_source,
			asp_.min_dist_,
			asp_.max_dist_,
			asp_.priority_,
			asp_.doppler_level_);
		
		aso_temp.ac_on_enter_ = og_params.audio_clips_on_enter_;		
		return aso_temp;
	}
	
	/// <summary>
	/// Sets up the audio source with the 3d parameters
	/// </summary>
	/// <param name='audio_source'>
	/// Audio source.
	/// </param>
	/// <param name='min_dist'>
	/// Minimum dist.
	/// </param>
	/// <param name='max_dist'>
	/// Max dist.
	/// </param>
	/// <param name='priority'>
	/// Priority.
	/// </param>
	/// <param name='doppler_level'>
	/// Doppler level.
	/// </param>
	void setupAudioSource(AudioSource audio_source,float min_dist,float max_dist,int priority,float doppler_level)
	{
		if (audio_source == null)
			return;
		
		audio_source.minDistance = min_dist;
		audio_source.maxDistance = max_dist;
		audio_source.dopplerLevel = doppler_level;
		audio_source.priority = priority;			
	}

    public float fade_in_step_ = 0.2f;
    public float fade_out_step_ = 0.05f;
	
	public System.Boolean drift_start_triggered_ = false;
	/// <summary>
	/// Update the drifting sound if we want.
	/// </summary>
	/// <param name='sm_type'>
	/// Material type.
	/// </param>
	/// <param name='valid_material'>
	/// Is the material valid for drifting?
	/// </param>
	void updateOnGroundDrift(int sm_type, bool valid_material)
	{
		if (drift_[sm_type] == null)
			return;
		
		if (drift_[sm_type].as_drift_ground_ == null)
			return;
		
		setupAudioSource(drift_[sm_type].as_drift_ground_.audio_source,
			asp_.min_dist_,
			asp_.max_dist_,
			asp_.priority_,
			asp_.doppler_level_);
		
		float drift_pitch_max = onground_sound_container_.drift_.drift_on_tarmac_.drift_pitch_max_;
		float drift_pitch_min = onground_sound_container_.drift_.drift_on_tarmac_.drift_pitch_min_;
		float temp_pitch = 0;
		float drifting_speed_diviser = 0;
		float fade_in_step = onground_sound_container_.drift_.drift_on_tarmac_.drift_fade_in_step_;
		float fade_out_step = onground_sound_container_.drift_.drift_on_tarmac_.drift_fade_out_step_;
		
		// Cornering assist overrides the container's fade-in with 0.2 per frame, which reaches
		// volume 1 in 5 frames.
		if (useCorneringAssist)
			fade_in_step = 0.2f;
		
		// get driftsound
		Audio_Source as_drift_ground = drift_[sm_type].as_drift_ground_;
		
		// check if valid material
		if (valid_material == false)
		{
			// fade out drift sound
			as_drift_ground.volume -= fade_out_step_;
			if (as_drift_ground.volume < 0.0f)
			{
				as_drift_ground.volume = 0.0f;
			}
			// The stored volume runs from 0 to asp_.volume_; the AudioSource gets it times the
			// mixer's drift and after-race factors.
			as_drift_ground.audio_source.volume = as_drift_ground.volume * SingletonManager.AudioMixer.vol_drift_ * SingletonManager.AudioMixer.vol_after_race_;
            if (as_drift_ground.audio_source.volume <= 0)
            {
                as_drift_ground.audio_source.Stop();
            }
			return;
		}		
		
		// With cornering assist, the drift sound plays whenever was_detached_ is clear, drifting
		// or not.
		if (slot_vehicle_.getIsDrifting() || (useCorneringAssist && !was_detached_))
		{			
			// increase drift sound volume		
			if (as_drift_ground.volume <= 0 && !drift_start_triggered_)
			{
				// play drift enter drift sound
				drift_start_triggered_ = true;
				AudioClip[] oneshots = drift_[sm_type].ac_drift_start_;
				if (oneshots != null)
				{
					if (oneshots.Length > 0)
					{
						int rndshot = Random.Range(0,oneshots.Length);								
						// One-shots play on the AudioSource this class requires, at priority 128,
						// the middle of Unity's 0–256 range.
						audio.transform.parent = slot_vehicle_.transform;
						audio.transform.position = slot_vehicle_.transform.position;								
						setupAudioSource(audio,
							asp_.min_dist_,
							asp_.max_dist_,
							128,
							asp_.doppler_level_);								
							
						audio.PlayOneShot(oneshots[rndshot],asp_.volume_ * SingletonManager.SoundTools.getSoundVolume() * SingletonManager.AudioMixer.vol_drift_enter_ * SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.main_vol_);
					}
				}
				// set pitch if first ground material touch
				as_drift_ground.audio_source.pitch = drift_pitch_min; 
            }									
				
			// start audio clip with fade in
			if (as_drift_ground.audio_source.isPlaying == false)			
			{
                SingletonManager.SoundTools.PlayAudioSource(as_drift_ground.audio_source);
			}
			
			// fade in drift sound
			as_drift_ground.volume += fade_in_step;


            if (as_drift_ground.volume > asp_.volume_)
			{				
				as_drift_ground.volume = asp_.volume_;
			}
			
			as_drift_ground.audio_source.volume = as_drift_ground.volume * SingletonManager.AudioMixer.vol_drift_ * SingletonManager.AudioMixer.vol_after_race_;
			
			// modify pitch of drifting sound
            temp_pitch = drift_pitch_min + (slot_vehicle_.getCurrentVelocity()) / 100f * 10f;
			
			// Pitch rises 0.1 per unit of velocity from the minimum: a minimum of 0.8 at velocity
			// 5 gives 1.3, capped at the maximum.
			if (temp_pitch > drift_pitch_max)
			{	
				temp_pitch = drift_pitch_max;
			}	
			as_drift_ground.audio_source.pitch = temp_pitch;

		}
		else// we are not drifting
		{	
			drift_start_triggered_ = false;
			// fade out drift sound
			as_drift_ground.volume -= fade_out_step;
			
			if (as_drift_ground.volume < 0.0f)
			{	
				as_drift_ground.volume = 0.0f;
			}
			
			as_drift_ground.audio_source.volume = as_drift_ground.volume * SingletonManager.AudioMixer.vol_drift_ * SingletonManager.AudioMixer.vol_after_race_;
			
			// stop drift sound
            if (as_drift_ground.audio_source.volume <= 0.0f)
            {
                as_drift_ground.audio_source.Stop();
            }
			
			// restore pitch value
			temp_pitch = as_drift_ground.audio_source.pitch;
			temp_pitch -= drifting_speed_diviser;
			if (temp_pitch < drift_pitch_min)
			{
				temp_pitch = drift_pitch_min;
			}
			
			as_drift_ground.audio_source.pitch = temp_pitch;
		}
	}

	bool raised_section_ = false;

	


	public bool was_detached_ = true;
	
	void triggerOnEnter(Audio_Source_OnGround audio_source_og)
	{
		// No enter sound plays while was_detached_ is set. Update still marks it played, so
		// touching a ground during that time uses up its enter sound.
		if (was_detached_)
			return;

		if (audio_source_og.ac_on_enter_ != null 
			&& audio_source_og.ac_on_enter_.Length > 0)
		{
			int size = audio_source_og.ac_on_enter_.Length;
			int rnd = Random.Range(0,size);

			setupAudioSource(audio,asp_.min_dist_,asp_.max_dist_,128,asp_.doppler_level_);									

            audio.transform.parent = slot_vehicle_.transform;
            audio.transform.position = slot_vehicle_.transform.position;
			audio.PlayOneShot(audio_source_og.ac_on_enter_[rnd],asp_.volume_*SingletonManager.SoundTools.getSoundVolume()*SingletonManager.AudioMixer.vol_on_ground_enter_*SingletonManager.AudioMixer.vol_after_race_*SingletonManager.AudioMixer.main_vol_);
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update ()
	{

		if (onground_sound_container_ == null)
			return;
		

		// The material is re-read every frame from lane item 1 of the registered vehicle, so that
		// list needs at least two items. With no registered vehicle it is the default.
		sm_id_ = SoundMaterialID.SM_DEFAULT;
				
		if (slot_vehicle_.getRegisteredSlotVehicle() != null)
		{
			sm_id_ = slot_vehicle_.getRegisteredSlotVehicle().current_lane_items_[1].track_section_.getSectionType().sound_material_id_;
		}
				
		if (sm_id_ == SoundMaterialID.SM_BRIDGE)
		{
			// raised_section_ latches: it is set on an unflipped bridge and cleared only on a
			// flipped one, so the metal sound carries on over later sections until then.
			if (slot_vehicle_.getRegisteredSlotVehicle().current_lane_items_[1].track_section_.section_is_flipped_ == false)
			{
				if (raised_section_ == false)
				{
					raised_section_ = true;					
				}
			}
			else 
			{
				if(raised_section_ == true)
					raised_section_ = false;
			}
		}
				
		// Bridges always sound as metal.
		if (raised_section_ || sm_id_ == SoundMaterialID.SM_BRIDGE)
		{			
			sm_id_ = SoundMaterialID.SM_METAL;
		}

		/// get the sound parameters from vehicle
		asp_.min_dist_ = slot_vehicle_.getAudioSourceParameters().min_dist_;
		asp_.max_dist_ = slot_vehicle_.getAudioSourceParameters().max_dist_;
		asp_.doppler_level_ = slot_vehicle_.getAudioSourceParameters().doppler_level_;
		asp_.volume_ = slot_vehicle_.getAudioSourceParameters().volume_;
		asp_.priority_ = slot_vehicle_.getAudioSourceParameters().priority_;

		// do the bool hack
		if (was_detached_ && slot_vehicle_.current_state_ != CarState.DETACHED)
		{			
			frame_counter_++;
			if (frame_counter_ > 10)
			{	
				was_detached_ = false;
				frame_counter_ = 0;
			}
		}
		
		// check for crash
		if (slot_vehicle_.current_state_ == CarState.DETACHED)
		{			
			sm_id_ = SoundMaterialID.SM_CRASH;							
			was_detached_ = true;					
		}
		else 
		{
			// HACK: disable the crash sound container
			if (on_ground_[sm_id_crash_] != null) 
			{
				if (on_ground_[sm_id_crash_].audio_source != null) 
				{
					on_ground_[sm_id_crash_].volume = 0;
					on_ground_[sm_id_crash_].audio_source.volume = 0;
				}
			}
		}
				
		// foreach of on_container						
		int icPass = (int)sm_id_; //we _MUST_ call on_ground_1 time
		for (int i = 0; i < on_ground_.Length; i++)
		{
			// check audio source
			if (on_ground_[i] == null)
				continue;			
			if (on_ground_[i].audio_source == null)
				continue;			
			
			// music pass?
			bool pass = true;
			// From a crash until was_detached_ clears, every entry but crash is kept from fading
			// in, so the ground loop is silent during those frames.
			if (was_detached_)
			{
				if (i != sm_id_crash_)
				{
					pass = false;
				}
			}
			
			// set it up
			setupAudioSource(on_ground_[i].audio_source,
							 asp_.min_dist_,
							 asp_.max_dist_,
							 asp_.priority_,
							 asp_.doppler_level_);
			
			// check of onEnter is dirty
			if (i == icPass)
			{
				// on_enter_played resets whenever another material is current, so each change of
				// ground plays the enter sound once.
				if (on_ground_[i].on_enter_played == false)
				{
					triggerOnEnter(on_ground_[i]);
					on_ground_[i].on_enter_played = true;
				}
			}
			else 
			{
				on_ground_[i].on_enter_played = false;
			}
			

			// crash sound
			if (i == icPass && pass == true)
			{
				/// crash sound is now real time update.
				on_ground_[i].volume += fade_in_step_;
				
				// The volume fades in by fade_in_step_ per frame up to asp_.volume_: with 0.2 and
				// volume 1 that is 5 frames. Fading out at 0.05 takes 20.
				if (on_ground_[i].volume > asp_.volume_)
				{					
					on_ground_[i].volume = asp_.volume_;
				}
				
				if (sm_id_ == SoundMaterialID.SM_CRASH)
				{ //crash
                    // Crash loudness follows the dust particle count, capped at 100: 50 particles
                    // give half volume, and no emitter gives silence.
                    float max_dust = 100f;
					float temp_dust = 0;				
					if (slot_vehicle_.dust_emitter_ != null)
					{
						temp_dust = slot_vehicle_.dust_emitter_.particleCount;
					}
					
					if (temp_dust > max_dust)
					{
						temp_dust = max_dust;
					}

					if (on_ground_[i].audio_source.isPlaying == false)
					{
                        SingletonManager.SoundTools.PlayAudioSource(on_ground_[i].audio_source);
					}
					
					float dust_factor = temp_dust / max_dust;
					on_ground_[i].audio_source.volume = on_ground_[i].volume * dust_factor * SingletonManager.AudioMixer.vol_on_ground_ * SingletonManager.AudioMixer.vol_after_race_;
				}
				else
				{
					/// start audio clip		
					if (on_ground_[i].audio_source.isPlaying == false)			
					{
                        SingletonManager.SoundTools.PlayAudioSource(on_ground_[i].audio_source);
					}
					
					/// pitch the sound as well
					float pfactor = slot_vehicle_.speed_factor_;
					// Pitch and volume both follow speed_factor_: with a minimum of 0.8 and a
					// maximum of 1.6, factor 0.5 gives pitch 1.2, and factor 0 is silent.
					on_ground_[i].audio_source.pitch = on_ground_[i].min_pitch + (on_ground_[i].max_pitch - on_ground_[i].min_pitch) * pfactor;
					on_ground_[i].audio_source.volume = on_ground_[i].volume * pfactor * SingletonManager.AudioMixer.vol_on_ground_ * SingletonManager.AudioMixer.vol_after_race_;
				}
			}
			else
			{									
				on_ground_[i].volume -= fade_out_step_;
				if (on_ground_[i].volume < 0.0f)
				{					
					on_ground_[i].volume = 0.0f;
				}

                /// pitch the sound as well
                float pfactor = slot_vehicle_.speed_factor_;
                // Fading entries keep tracking speed, so their pitch follows the car while they
                // die away.
                on_ground_[i].audio_source.pitch = on_ground_[i].min_pitch + (on_ground_[i].max_pitch - on_ground_[i].min_pitch) * pfactor;
                on_ground_[i].audio_source.volume = on_ground_[i].volume * pfactor * SingletonManager.AudioMixer.vol_on_ground_ * SingletonManager.AudioMixer.vol_after_race_;

                // The source is stopped only once the mixed volume reaches 0; as the current
                // material it is started again.
                if (on_ground_[i].audio_source.volume <= 0)
				{
					if (on_ground_[i].audio_source.isPlaying == true)
					{
						on_ground_[i].audio_source.Stop();
					}
				}
			}
						
			// valid for playing drifting 
			bool valid_match = false;
			// The drift sound is valid only on the current material and after was_detached_
			// clears; every other material's drift loop fades out.
			if (i == icPass)
			{
				if (was_detached_ != true)
				{
					valid_match = true;
				}
			}
			
			
			// audio drift in case of useCornering Assist
			// update drift sound
 			updateOnGroundDrift(i,valid_match);
		}
	}
}
