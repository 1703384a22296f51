/*
 * Drives a vehicle's looping engine sounds from the motor simulation's RPM, with per-layer
 * switches and optional debug graphs. init finds the parent SlotVehicle and its parent
 * VehicleRoot, loads an engine sound container through Resources, copies its smoothing and load
 * settings, and builds up to eight AudioSources split into an engine-on and an engine-off
 * dictionary. Each Update, while enabled and not detached, updateRPM smooths the RPM, derives a
 * smoothed load from how far the target RPM leads the smoothed one, and turns it into on and off
 * crossfade volumes for updateEngine, which sets each layer's volume, play state and pitch. Update
 * does nothing until init has created both dictionaries, and setAudioSourceParameters reads
 * vehicle_root_ and ad_setup_, so it also needs init first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Vehicle engine sound rpm_ debug.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class VehicleEngineSoundRPM_Debug : MonoBehaviour {
	
	public SlotVehicle slot_vehicle_ = null; // parent slot_vehicle
	public VehicleRoot vehicle_root_ = null; // holds the descriptions for the audio

	/// <summary>
	/// Holds only the selectors whose definition and clip existed when createAudioSource ran, so a
	/// missing layer is simply absent rather than silent.
	/// </summary>
	private Dictionary<SoundFileSelector_Debug, SoundFileDefinition> engine_on_;
	private Dictionary<SoundFileSelector_Debug, SoundFileDefinition> engine_off_;
	/// <summary>
	/// Counts the muted frames that follow a switch back from disabled or detached; Update clears
	/// it once it passes 10.
	/// </summary>
	public int frame_counter_ = 0;

	#region DEBUG VARIABLES

	// debug_engine parameters
	[System.Serializable]
	public class DebugEngine
	{
		/// <summary>
		/// Each flag gates one selector through checkUpdateEngineSection; a false flag makes
		/// updateEngine force that layer's volume to 0 every frame.
		/// </summary>
		public bool on_idle_ = true;
		public bool on_low_ = true;
		public bool on_mid_ = true;
		public bool on_high_ = true;
		public bool off_idle_ = true;
		public bool off_low_ = true;
		public bool off_mid_ = true;
		public bool off_high_ = true;
	};
	
	// load parameters
	[System.Serializable]
	public class LOADParams
	{
		/// <summary>
		/// load_smooth_ is the fraction of the gap to the new load that load_ closes per frame;
		/// updateRPM multiplies the RPM lead by (10 - load_scale_), so the default 5 gives a factor
		/// of 5. The min and max pairs bound the on and off crossfade windows. init overwrites all
		/// six from the container.
		/// </summary>
		public float load_smooth_ = 0.14f;
		public float load_scale_ = 5.0f;
		public float load_min_on_ = 0.25f;
		public float load_max_on_ = 0.75f;
		public float load_min_off_ = 0.25f;
		public float load_max_off_ = 0.75f;
	}
	
	// rpm_ parameters
	[System.Serializable]
	public class RPMParams
	{
		/// <summary>
		/// When enabled, updateRPM picks the smoothing by gear index: index 0 uses the 1st gear
		/// values (the down value when go_factor_ is not positive), indices 5 and 6 both use the
		/// 6th gear value, and any other index uses rpm_smooth_.
		/// </summary>
		public bool use_rpm_smooth_per_gear_ = false;
		public float rpm_smooth_ = 0.14f;
		public float rpm_smooth_1st_gear_ = 0.14f;
		public float rpm_smooth_1st_gear_down_ = 0.01f;
		public float rpm_smooth_2nd_gear_ = 0.14f;
		public float rpm_smooth_3rd_gear_ = 0.14f;
		public float rpm_smooth_4th_gear_ = 0.14f;
		public float rpm_smooth_5th_gear_ = 0.14f;
		public float rpm_smooth_6th_gear_ = 0.14f;
	}

	// race_intro parameters
	[System.Serializable]
	public class raceIntroParams
	{
		/// <summary>
		/// The intro fields are timing state for updateRPM: a trigger time plus a random wait
		/// decides when to pick a new random target RPM and smoothing.
		/// </summary>
		public float intro_gas_time_ = 0.0f;
		public float intro_next_gas_time_ = 0.0f;
		public float intro_rpm_ = 0.0f;
		public float intro_rpm_smooth_ = 0.0f;
		public float intro_load_smooth_ = 0.0f;
		/// <summary>
		/// Number of updateRPM calls that use the intro override after each new pick. Because
		/// intro_frame_counter_ starts at 0, the first 15 calls after init also take it even with
		/// the intro off, using intro_rpm_ 0 and intro_rpm_smooth_ 0, which holds rpm_ where it is.
		/// </summary>
		public int intro_max_frames_ = 15;
		public bool intro_gas_triggered_ = false;
		public float intro_reset_gas_ = 0.0f;
		public int intro_frame_counter_ = 0;
	}

	/// <summary>
	/// Smoothed RPM shared by updateRPM and updateEngine; it includes min_rpm_ and starts there
	/// after init.
	/// </summary>
	float rpm_ = 0.0f;
	public float min_rpm_ = 0.0f;
	public RPMParams rpm_params_ = null;
	public DebugEngine debug_engine_ = null;
	/// <summary>
	/// Smoothed engine load, clamped to 0..1 in updateRPM, where 0.5 means the target RPM equals
	/// the smoothed RPM.
	/// </summary>
	float load_ = 0.0f;
	public LOADParams load_params_ = null;
	public AudioDescSetup ad_setup_ = null;
	public raceIntroParams race_intro_params_ = null;
	/// <summary>
	/// Starts true, so after init the first enabled Update calls still mute the engine before
	/// updateRPM begins.
	/// </summary>
	public bool was_detached_ = true;

	// - set default = from engine sound container
	public float engine_pitch_ = 1.0f;
	/// <summary>
	/// Copied from the container in init, but setEnginePitch reads the container's values directly
	/// and not these fields.
	/// </summary>
	public float engine_pitch_min_ = 1.0f;
	public float engine_pitch_max_ = 1.0f;

	// debug load graph
	private AnimationCurve load_curve_ = new AnimationCurve( 
		new Keyframe( 0.0f, 1.0f ), 
		new Keyframe( 0.5f, 0.0f ),
		new Keyframe( 1.0f, 1.0f ));
		  
	private DebugGraph load_debug_graph_ = null;
	public bool show_load_debug_graph_ = false;
		
	// debug load total graph
	private AnimationCurve load_vol_curve_ = new AnimationCurve( 
		new Keyframe( 0.0f, 1.0f ), 
		new Keyframe( 0.5f, 0.0f ),
		new Keyframe( 1.0f, 1.0f ));
		  
	private DebugGraph load_vol_debug_graph_ = null;
	/// <summary>
	/// Defaults to true, so init registers the load_vol graph unless it was turned off beforehand.
	/// </summary>
	public bool show_load_vol_debug_graph_ = true;

	#endregion DEBUG VARIABLES
	
	// engine sound container
	private VehicleEngineSoundContainer engine_sound_container_ = null;

	// de/activate update rpm_
	public bool update_engine_sound_rpm_ = false;
	
	// race_intro
	private bool race_intro_sound_enabled_ = false;

	#region MONOBEHAVIOUR

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
		
	}

	/// <summary>
	/// Adds a SoundFileDefinition and an AudioSource to this GameObject, copies the matching RPM
	/// definition into it and stores it under its selector. On any early return both components
	/// stay on the GameObject but go into neither dictionary. Dictionary.Add throws on a selector
	/// already present, so each selector can be created once per dictionary; init makes fresh
	/// dictionaries before its calls.
	/// </summary>
	void createAudioSource(SoundFileSelector_Debug selector)
	{
		SoundFileDefinition sfd = gameObject.AddComponent<SoundFileDefinition>();
		sfd.audioSource_ = gameObject.AddComponent<AudioSource>();
		// The AudioSource shares this GameObject's transform, so these two lines parent and place
		// this whole object at the vehicle, on every call.
		sfd.audioSource_.transform.parent = slot_vehicle_.transform;
		sfd.audioSource_.transform.position = slot_vehicle_.transform.position;

		// prepare temporary rpm_ definition
		RPMDef temp_def = ScriptableObject.CreateInstance<RPMDef>();
		bool engine_on = false;
		// Each case leaves when its definition is missing; the ON cases also mark the source for
		// the engine-on dictionary.
		switch(selector)
		{
			case SoundFileSelector_Debug.OFF_IDLE:
				if (engine_sound_container_.rpm_definition_.rpm_def_off_idle_ == null)
					return;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_off_idle_;
				break;
			case SoundFileSelector_Debug.OFF_LOW:
				if (engine_sound_container_.rpm_definition_.rpm_def_off_low_ == null)
					return;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_off_low_;
				break;
			case SoundFileSelector_Debug.OFF_MID:
				if (engine_sound_container_.rpm_definition_.rpm_def_off_mid_ == null)
					return;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_off_mid_;
				break;
			case SoundFileSelector_Debug.OFF_HIGH:
				if (engine_sound_container_.rpm_definition_.rpm_def_off_high_ == null)
					return;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_off_high_;
				break;
			case SoundFileSelector_Debug.ON_IDLE:
				if (engine_sound_container_.rpm_definition_.rpm_def_on_idle_ == null)
					return;
				engine_on = true;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_on_idle_;
				break;
			case SoundFileSelector_Debug.ON_LOW:
				if (engine_sound_container_.rpm_definition_.rpm_def_on_low_ == null)
					return;
				engine_on = true;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_on_low_;
				break;
			case SoundFileSelector_Debug.ON_MID:
				if (engine_sound_container_.rpm_definition_.rpm_def_on_mid_ == null)
					return;
				engine_on = true;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_on_mid_;
				break;
			case SoundFileSelector_Debug.ON_HIGH:
				if (engine_sound_container_.rpm_definition_.rpm_def_on_high_ == null)
					return;
				engine_on = true;
				temp_def = engine_sound_container_.rpm_definition_.rpm_def_on_high_;
				break;
		}

		// start with initial volume
		if (selector == SoundFileSelector_Debug.ON_IDLE)
			sfd.audioSource_.volume = 1.0f;
		
		// Scales the definition's RPM points to the actual motor. With use_actual_engine_ on, a
		// max of 8000 against a designed max of 10000 gives 0.8, so a crossfade point at 5000
		// becomes 4000; otherwise the points stay as authored.
		float dividend = 1.0f;
		if (engine_sound_container_.use_actual_engine_)
			dividend = slot_vehicle_.motor_simulation_.motor_desc_.max_rpm_perc_change_per_sec_ / engine_sound_container_.engine_designed_for_max_rpm_;
		
		// check if valid audio clip
		if (temp_def.audioClip_ == null)
			return;

		// prepare audioSource
		sfd.audioSource_.clip = temp_def.audioClip_;
		sfd.fade_in_ = temp_def.fade_in_;
		sfd.cross_fadein_start_ = temp_def.cross_fade_in_start_ * dividend;
		sfd.cross_fadein_end_ = temp_def.cross_fade_in_end_ * dividend;
		sfd.fade_out_ = temp_def.fade_out_;
		sfd.cross_fadeout_start_ = temp_def.cross_fade_out_start_ * dividend;
		sfd.cross_fadeout_end_ = temp_def.cross_fade_out_end_ * dividend;
		sfd.pitch_reference_ = temp_def.pitch_reference_ * dividend;
		// pitch_at_min_ is a pitch ratio rather than an RPM, so it is copied without scaling.
		sfd.pitch_at_min_ = temp_def.pitch_at_min_;
		sfd.target_volume_ = temp_def.volume_;
		sfd.audioSource_.loop = true;
		// Overrides the 1.0 set above for ON_IDLE, so every source starts silent and stopped until
		// updateEngine raises its volume.
		sfd.audioSource_.volume = 0.0f;
		sfd.audioSource_.playOnAwake = false;
		sfd.audioSource_.Stop();
		
		// copy audio source parameters not accessible at script creation time
		setupAudioSource(sfd.audioSource_, ad_setup_.asp_.min_dist_, ad_setup_.asp_.max_dist_, ad_setup_.asp_.priority_, ad_setup_.asp_.doppler_level_);

		// check if audio clip is valid
		if (sfd.audioSource_.clip == null)
			return;
		
		// add to sounds dictionary, with selector
		if (engine_on)
			engine_on_.Add(selector, sfd);
		else
			engine_off_.Add(selector, sfd);
	}
	
	/// <summary>
	/// With random true the pitch is drawn between the container's min and max; either way it reads
	/// engine_sound_container_, so init must have loaded it. The result scales every later pitch in
	/// calculateAutoPitch.
	/// </summary>
	public void setEnginePitch(bool random)
	{
		if (random == false)
			engine_pitch_ = engine_sound_container_.engine_pitch_;
		else
			engine_pitch_ = Random.Range(engine_sound_container_.engine_pitch_min_, engine_sound_container_.engine_pitch_max_);
	}
	
	/// <summary>
	/// Expects this object's parent to carry SlotVehicle and that one's parent VehicleRoot.
	/// Resources.Load runs only while no container is cached, so repeat calls reuse the first one.
	/// </summary>
	public void init() 
	{
		// init helper classes
		race_intro_params_ = new raceIntroParams();
		ad_setup_ = new AudioDescSetup();
		
		// init slot_vehicle and make sure it exists
		slot_vehicle_ = transform.parent.GetComponent<SlotVehicle>();
		// Returning here or on a missing container leaves the dictionaries null, which keeps
		// Update a no-op.
		if (slot_vehicle_ == null)
			return;
		
		// init vehicle_root_ and make sure it exists
		vehicle_root_ = slot_vehicle_.transform.parent.GetComponent<VehicleRoot>();
		if (vehicle_root_ == null)
			return;
		
		// if not existing load engine sound container
		if (engine_sound_container_ == null)
			engine_sound_container_ = (VehicleEngineSoundContainer)Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.vehicle_engine_path_);
		
		// if engine_sound_container_ not existing return
		if (engine_sound_container_ == null)
			return;

		// init engine 
		engine_on_ = new Dictionary<SoundFileSelector_Debug, SoundFileDefinition>();
		// Creating the dictionaries and parameter objects anew on each init discards earlier
		// inspector edits to them.
		engine_off_ = new Dictionary<SoundFileSelector_Debug, SoundFileDefinition>();
		debug_engine_ = new DebugEngine();
		load_params_ = new LOADParams();
		rpm_params_ = new RPMParams();

		// create the audio sources and clips
		min_rpm_ = engine_sound_container_.min_rpm_;
		// Starting at the clip floor means the smoothing in updateRPM begins from idle rather than
		// zero.
		rpm_ = min_rpm_;
		
		// create audio source for every rpm_
		createAudioSource(SoundFileSelector_Debug.ON_IDLE);
		createAudioSource(SoundFileSelector_Debug.ON_LOW);
		createAudioSource(SoundFileSelector_Debug.ON_MID);
		createAudioSource(SoundFileSelector_Debug.ON_HIGH);
		createAudioSource(SoundFileSelector_Debug.OFF_IDLE);
		createAudioSource(SoundFileSelector_Debug.OFF_LOW);
		createAudioSource(SoundFileSelector_Debug.OFF_MID);
		createAudioSource(SoundFileSelector_Debug.OFF_HIGH);
		// These copies replace the class defaults and any inspector values with the container's
		// settings.
		engine_pitch_ = engine_sound_container_.engine_pitch_;
		engine_pitch_min_ = engine_sound_container_.engine_pitch_min_;
		engine_pitch_max_ = engine_sound_container_.engine_pitch_max_;
		rpm_params_.rpm_smooth_ = engine_sound_container_.rpm_params_.rpm_smooth_;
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

		// The graphs are registered only by the flag values at init time; later flag changes only
		// stop or resume sampling.
		if (show_load_debug_graph_)
		{
			load_debug_graph_ = new DebugGraph("load", ref load_curve_);
			GLDebugGraph.addDebugGraph(ref load_debug_graph_);
		}
		if (show_load_vol_debug_graph_)
		{
			load_vol_debug_graph_ = new DebugGraph("load_vol", ref load_vol_curve_);
			GLDebugGraph.addDebugGraph(ref load_vol_debug_graph_);
		}
	}

	// mute all engine sounds
	void reset()
	{
		// Lowers every volume by 0.05 per call without stopping playback; since Unity keeps
		// AudioSource volume within 0 to 1, a source at full volume reaches silence after 20
		// calls.
		foreach (KeyValuePair<SoundFileSelector_Debug, SoundFileDefinition> item in engine_off_)
		{
			if (item.Value.audioSource_ != null)
				item.Value.audioSource_.volume = item.Value.audioSource_.volume - 0.05f;
		}
		foreach (KeyValuePair<SoundFileSelector_Debug, SoundFileDefinition> item in engine_on_)
		{
			if (item.Value.audioSource_ != null)
				item.Value.audioSource_.volume = item.Value.audioSource_.volume - 0.05f;
		}
	}

	#endregion /* MONOBEHAVIOUR */

	#region PROPERTIES

	/// <summary>
	/// De/Activate the engine sound update.
	/// </summary>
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

	#endregion

	#region PRIVATE METHODS

	/// <summary>
	/// Calculates the pitch.
	/// </summary>
	/// <returns>The pitch.</returns>
	/// <param name="rpm">RPM.</param>
	/// <param name="p_at_min">P at minimum.</param>
	/// <param name="p_reference">P reference.</param>
	float calculateAutoPitch(float rpm, float p_at_min, float p_reference) 
	{
		// Linear pitch: p_at_min at rpm 0 and 1.0 at p_reference, then scaled by engine_pitch_.
		// With p_at_min 0.5, p_reference 8000 and rpm 4000: 4000 * 0.5 / 8000 + 0.5 = 0.75.
		float pitch = ((rpm * (1.0f - p_at_min)) / p_reference) + p_at_min;
		pitch *= engine_pitch_;
		return pitch;
	}
	
	/// <summary>
	/// Calculate the fade value.
	/// </summary>
	float calculateFadeValue(float rpm, float start, float end)
	{
		float value = 0.0f;
		float end_start = end - start;
		// Equals (rpm - start) / (end - start): 0 at start, 1 at end, not clamped, and start equal
		// to end divides by zero. Start 1000, end 2000, rpm 1500 gives 0.5.
		value = (rpm + end_start - end) / end_start;
		
		return value;
	}
	
	/// <summary>
	/// switch 
	/// </summary>
	bool checkUpdateEngineSection(SoundFileSelector_Debug selector) 
	{
		// Any selector without a case reads as disabled.
		switch(selector)
		{
			case SoundFileSelector_Debug.OFF_IDLE:			
				return debug_engine_.off_idle_;
			case SoundFileSelector_Debug.OFF_LOW:			
				return debug_engine_.off_low_;
			case SoundFileSelector_Debug.OFF_MID:			
				return debug_engine_.off_mid_;
			case SoundFileSelector_Debug.OFF_HIGH:			
				return debug_engine_.off_high_;
			case SoundFileSelector_Debug.ON_IDLE:			
				return debug_engine_.on_idle_;
			case SoundFileSelector_Debug.ON_LOW:			
				return debug_engine_.on_low_;
			case SoundFileSelector_Debug.ON_MID:			
				return debug_engine_.on_mid_;
			case SoundFileSelector_Debug.ON_HIGH:			
				return debug_engine_.on_high_;
			default: 
				return false;
		}
	}
	
	void setupAudioSource(AudioSource audio_source, float min_dist, float max_dist, int priority, float doppler_level)
	{
		// A null source is skipped, so callers need no check of their own.
		if (audio_source == null)
			return;
		
		audio_source.minDistance = min_dist;
		audio_source.maxDistance = max_dist;
		audio_source.dopplerLevel = doppler_level;
		audio_source.priority = priority;
	}

	/// <summary>
	/// UPDATE ENGINE
	/// </summary>
	void updateEngine(Dictionary<SoundFileSelector_Debug, SoundFileDefinition> engine, float load_vol)
	{
		// The crossfade values from updateRPM can fall outside 0..1, so they are clamped here
		// before scaling volume.
		if (load_vol < 0.0f)
			load_vol = 0.0f;
		if (load_vol > 1.0f)
			load_vol = 1.0f;
		
		// debug_engine_
		foreach (KeyValuePair<SoundFileSelector_Debug, SoundFileDefinition> item in engine)
		{
			// A disabled layer is muted but not stopped, and its pitch is left as it was.
			if (checkUpdateEngineSection(item.Key) == false)
			{
				item.Value.audioSource_.volume = 0.0f;
				continue;
			}
			
			// calculate engine fading
			float engine_fade = 1.0f;
			// The fade-in test comes first, so a layer below its fade-in end never fades out, even
			// if its fade-out start is lower. With fade-out 6000 to 7000 and rpm 6250, the fade is
			// 1 - 0.25 = 0.75.
			if (rpm_ < item.Value.cross_fadein_end_)
			{
				if (item.Value.fade_in_)
					engine_fade = calculateFadeValue(rpm_, item.Value.cross_fadein_start_, item.Value.cross_fadein_end_);
			}
			else if (rpm_ > item.Value.cross_fadeout_start_)
			{
				if (item.Value.fade_out_)
					engine_fade = 1 + (calculateFadeValue(rpm_, item.Value.cross_fadeout_start_, item.Value.cross_fadeout_end_) * -1);
			}
			
			// copy audio source parameters to audio sources
			setupAudioSource(item.Value.audioSource_, ad_setup_.asp_.min_dist_, ad_setup_.asp_.max_dist_, ad_setup_.asp_.priority_, ad_setup_.asp_.doppler_level_);
			
			// set transition_volume_ = crossfade * engine_load_vol * target_volume * sfd.target_volume_ (vehicle audio volume)
			item.Value.audioSource_.volume = engine_fade * load_vol * item.Value.target_volume_ * ad_setup_.asp_.volume_;
			
			// play or stop audio_source
			if (item.Value.audioSource_.volume != 0.0f)
			{
				// Playback starts only when the computed volume is non-zero and stops once it
				// reaches zero, so silent layers cost no voice.
				if (item.Value.audioSource_.isPlaying == false)
					SingletonManager.SoundTools.PlayAudioSource(item.Value.audioSource_);
			}
			else
			{
				if (item.Value.audioSource_.isPlaying)
					item.Value.audioSource_.Stop();
			}

			// pitch transition         
			// set pitch for audio_source
			item.Value.audioSource_.pitch = calculateAutoPitch(rpm_, item.Value.pitch_at_min_, item.Value.pitch_reference_);
		}

		// With the graph shown it records the clamped load_vol. Since updateEngine runs for the on
		// and then the off dictionary, the later call's value is the one left in the graph.
		if (load_vol_debug_graph_ != null && show_load_vol_debug_graph_)
		{
			load_vol_debug_graph_.sample_pos_ = load_vol;
		}
		else
		{	// copy the highest value from all RPM items, to display the 
			// actual value used from all RPM items 
			ArrayList list = new ArrayList();
			// The selector list follows the setup flags, not the dictionary passed in, so keys
			// that are absent from it are skipped; the sample ends as the volume of the last
			// listed selector found.
			if (ad_setup_.engine_load_.use_engine_on_load_)
			{
				list.Add(SoundFileSelector_Debug.ON_IDLE);
				list.Add(SoundFileSelector_Debug.ON_LOW);
				list.Add(SoundFileSelector_Debug.ON_MID);
				list.Add(SoundFileSelector_Debug.ON_HIGH);
			}
			else if (ad_setup_.engine_load_.use_engine_off_load_)
			{
				list.Add(SoundFileSelector_Debug.OFF_IDLE);
				list.Add(SoundFileSelector_Debug.OFF_LOW);
				list.Add(SoundFileSelector_Debug.OFF_MID);
				list.Add(SoundFileSelector_Debug.OFF_HIGH);
			}
			
			for (int i = 0; i < list.Count; ++i)
			{
				if (load_vol_debug_graph_ != null && engine.ContainsKey((SoundFileSelector_Debug)list[i]))
					load_vol_debug_graph_.sample_pos_ = engine[(SoundFileSelector_Debug)list[i]].audioSource_.volume;
			}
		}
	}

	// fade out engine sounds
	void fadeOut(Dictionary<SoundFileSelector_Debug, SoundFileDefinition> engine)
	{
		// Drops each volume by 0.01 per call without stopping playback, so a source at full volume
		// needs 100 frames to reach silence.
		foreach (KeyValuePair<SoundFileSelector_Debug, SoundFileDefinition> item in engine)
		{
			if (item.Value.audioSource_ != null)
				item.Value.audioSource_.volume = item.Value.audioSource_.volume - 0.01f;
		}
	}

	/// <summary>
	/// Updates the RPM.
	/// </summary>
	void updateRPM() 
	{
		float rpm = slot_vehicle_.motor_simulation_.getInternalRPM();
		// The motor's max_rpm_perc_change_per_sec_ serves here as the RPM ceiling for the intro
		// range, the last-gear test and the load scaling.
		float max_rpm = slot_vehicle_.motor_simulation_.motor_desc_.max_rpm_perc_change_per_sec_;
		float rpm_smooth = rpm_params_.rpm_smooth_;
		if (rpm_params_.use_rpm_smooth_per_gear_ == true)
		{
			switch (slot_vehicle_.motor_simulation_.getCurrentGear())
			{
				case 0:
					if (slot_vehicle_.go_factor_ > 0)
						rpm_smooth = rpm_params_.rpm_smooth_1st_gear_;
					else
						rpm_smooth = rpm_params_.rpm_smooth_1st_gear_down_;
					break;
				case 1:
					rpm_smooth = rpm_params_.rpm_smooth_2nd_gear_;
					break;
				case 2:
					rpm_smooth = rpm_params_.rpm_smooth_3rd_gear_;
					break;
				case 3:
					rpm_smooth = rpm_params_.rpm_smooth_4th_gear_;
					break;
				case 4:
					rpm_smooth = rpm_params_.rpm_smooth_5th_gear_;
					break;
				case 5:
					rpm_smooth = rpm_params_.rpm_smooth_6th_gear_;
					break;
				case 6:
					rpm_smooth = rpm_params_.rpm_smooth_6th_gear_;
					break;
				default:
					rpm_smooth = rpm_params_.rpm_smooth_;
					break;
			}
		}

		if (enableRaceIntroSound)
		{
                // Once the random wait since the last trigger has passed, a new target RPM is
                // drawn within 2000 below the ceiling, a smoothing between the 1st and 6th gear
                // values is chosen, and the frame counter restarts. The block below then re-arms
                // at once with a new wait of 0 to 1 second.
                if ((race_intro_params_.intro_gas_time_ + race_intro_params_.intro_next_gas_time_) < Time.time)
                {
                    if (race_intro_params_.intro_gas_triggered_ == true)
                    {
                        race_intro_params_.intro_gas_triggered_ = false;
                        race_intro_params_.intro_rpm_ = UnityEngine.Random.Range(max_rpm - 2000, max_rpm );
                        race_intro_params_.intro_rpm_smooth_ = UnityEngine.Random.Range(rpm_params_.rpm_smooth_1st_gear_, rpm_params_.rpm_smooth_6th_gear_);
                        race_intro_params_.intro_frame_counter_ = 0;
                    }
                }
                
                if (race_intro_params_.intro_gas_triggered_ == false)
                {
                    race_intro_params_.intro_gas_triggered_ = true;
                    race_intro_params_.intro_gas_time_ = Time.time;
                    race_intro_params_.intro_next_gas_time_ = UnityEngine.Random.Range(0.0f, 1.0f);
                }
		}
		// For up to intro_max_frames_ calls after each pick, the intro target and smoothing
		// replace the simulation's values.
		if (race_intro_params_.intro_frame_counter_ < race_intro_params_.intro_max_frames_)
		{
			race_intro_params_.intro_frame_counter_++;
			rpm = race_intro_params_.intro_rpm_;
            rpm_smooth = race_intro_params_.intro_rpm_smooth_;
		}		
		
		bool last_gear = false;
		// On the top gear an RPM at or above the ceiling is pushed 100 higher, which moves it past
		// crossfade points placed at the ceiling.
		if (slot_vehicle_.motor_simulation_.getCurrentGear() == slot_vehicle_.motor_simulation_.getNumGears())
		{
			last_gear = true;
			// workaround for activating highest audioclip, if currently on highest gear
			if (rpm >= max_rpm)
				rpm = rpm + 100;
		}
		
		// add mim rpm_ of audio clips to simulation rpm_
		rpm = rpm + min_rpm_;
		
		// s3 = s2 + d * p
		rpm_ = rpm_ + ((rpm - rpm_) * rpm_smooth);
		
		// Load compares the target with the already updated rpm_. With a ceiling of 10000, a lead
		// of 1000 and load_scale_ 5: 0.1 * 5 + 0.5 = 1.0; a steady RPM gives 0.5 and falling RPM
		// gives less.
		float load_temp = 0.5f;
		float load_rpm = rpm - rpm_;
		load_rpm = load_rpm / max_rpm;
		load_temp = 0.5f + (load_rpm * (10 - load_params_.load_scale_));
		// s3 = s2 + d * p
		load_ = load_ + ((load_temp - load_) * load_params_.load_smooth_);

		// Clamping keeps the next frame's smoothing from starting outside 0..1.
		if (load_ < 0.0f)
			load_ = 0.0f;
		if (load_ > 1.0f)
			load_ = 1.0f;

		// Calculate Crossfade volume for engine on
		float engine_on_crossfade = 1.0f;
		// Equals (load_ - min) / (max - min); with 0.25 and 0.75, a load of 0.5 gives 0.5 and 0.75
		// gives 1. Equal bounds divide by zero.
		if (ad_setup_.engine_load_.use_load_)
		{	
			float diff = load_params_.load_max_on_ - load_params_.load_min_on_;
			engine_on_crossfade = (load_ + diff - load_params_.load_max_on_) / diff;
		}
		
		// update the engine on section
		if (ad_setup_.engine_load_.use_engine_on_load_)
		{
			// When the on layers are turned off in the setup they fade out gradually instead of
			// cutting.
			updateEngine(engine_on_, engine_on_crossfade);
		}
		else
		{
			fadeOut(engine_on_);
		}
		
		// Calculate Crossfade volume for engine off
		float engine_off_crossfade = 1.0f;
		if (ad_setup_.engine_load_.use_load_)
		{
			float diff = load_params_.load_max_off_ - load_params_.load_min_off_;
			engine_off_crossfade = (load_ + diff - load_params_.load_max_off_) / diff;
			// The off layers get the inverse ramp, so they are loudest at low load. With bounds
			// 0.25 and 0.75, a load of 0.25 gives 1 and 0.75 gives 0.
			engine_off_crossfade = 1 + (engine_off_crossfade * -1);
		}
		// update the engine off section
		if (ad_setup_.engine_load_.use_engine_off_load_)
		{
			updateEngine(engine_off_, engine_off_crossfade);
		}
		else
		{
			fadeOut(engine_off_);
		}
	}

	#endregion /* PRIVATE METHODS */

	#region PUBLIC METHODS

	/// <summary>
	/// Sets the audio source parameters.
	/// </summary>
	/// <param name="is_ai">If set to <c>true</c> is ai.</param>
	public void setAudioSourceParameters(bool is_ai) 
	{
		// Copies distance, doppler, volume and priority from the vehicle, then takes the on, off
		// and load flags from the AI or player audio setup.
		ad_setup_.asp_.min_dist_ = slot_vehicle_.getAudioSourceParameters().min_dist_;
		ad_setup_.asp_.max_dist_ = slot_vehicle_.getAudioSourceParameters().max_dist_;
		ad_setup_.asp_.doppler_level_ = slot_vehicle_.getAudioSourceParameters().doppler_level_;
		ad_setup_.asp_.volume_ = slot_vehicle_.getAudioSourceParameters().volume_;
		ad_setup_.asp_.priority_ = slot_vehicle_.getAudioSourceParameters().priority_;
		
		// disable engine on for running engine  
		if (is_ai)
		{
			ad_setup_.engine_load_.use_engine_off_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_ai_.engine_load_.use_engine_off_load_;
			ad_setup_.engine_load_.use_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_ai_.engine_load_.use_load_;
			ad_setup_.engine_load_.use_engine_on_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_ai_.engine_load_.use_engine_on_load_;
		}
		else
		{
			ad_setup_.engine_load_.use_engine_on_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_.engine_load_.use_engine_on_load_;
			ad_setup_.engine_load_.use_engine_off_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_.engine_load_.use_engine_off_load_;
			ad_setup_.engine_load_.use_load_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_.engine_load_.use_load_;
		}
	}
	
	public bool enableRaceIntroSound 
	{
		get 
		{
			return race_intro_sound_enabled_;
		}
		set 
		{
			race_intro_sound_enabled_ = value;
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update() 
	{	
		// safety check slot_vehicle and engine sounds
		if (slot_vehicle_ == null || engine_on_ == null || engine_off_ == null)
			return;
		
		// copy audio source parameters from audio desc
		if (slot_vehicle_.isAIControlled == false)
		{
			// Only non-AI vehicles refresh these every frame; AI vehicles keep the values set by
			// setAudioSourceParameters.
			ad_setup_.asp_.min_dist_ = slot_vehicle_.getAudioSourceParameters().min_dist_;
			ad_setup_.asp_.max_dist_ = slot_vehicle_.getAudioSourceParameters().max_dist_;
			ad_setup_.asp_.doppler_level_ = slot_vehicle_.getAudioSourceParameters().doppler_level_;
			ad_setup_.asp_.volume_ = slot_vehicle_.getAudioSourceParameters().volume_;
			ad_setup_.asp_.priority_ = slot_vehicle_.getAudioSourceParameters().priority_;
		}

		// debug load
		if (load_debug_graph_ != null && show_load_debug_graph_)
			load_debug_graph_.sample_pos_ = load_;
		
		// if disabled
		if (updateVehicleEngineSoundRPM == false  
		    || slot_vehicle_.current_state_ == CarState.DETACHED)
		{
			// mute all engines
			reset();
			// Marking detached makes the next enabled frames run the muted window before updateRPM
			// resumes.
			was_detached_ = true;
			return;
		}
		else
		{
			// The counter reaches 11 on the eleventh enabled frame, which clears the flag, and
			// reset still runs on that frame, so updateRPM starts on the twelfth.
			if (was_detached_)
			{
				frame_counter_++;
				// reset fading after detached for about 10 frames
				if (frame_counter_ > 10)
				{
					was_detached_ = false;
					frame_counter_ = 0;
				}
				// mute all engines
				reset();
			}
			else
			{
				// if never detached
				frame_counter_ = 0;
			
				// calculate rpm_
				updateRPM();
			}
		}
	}

	#endregion /* PUBLIC METHODS */

}
