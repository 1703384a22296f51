/*
 * Drives a vehicle's engine sound from five clip groups: accelerate, first-gear accelerate,
 * decelerate, decelerate in air and idle. init must run first: it finds the SlotVehicle on the
 * parent and the VehicleRoot above it, loads the sound container through Resources, and fills
 * engine_sound_ with one slot per BikeEngineState. It starts every source looping at volume zero.
 * FixedUpdate (also reached through updateRaceIntro) refreshes the parameters, fakes throttle
 * blips during the race intro, and hands off to updateClipReplacementMethod or updateHUMAN. Those
 * methods switch sounds by raising a volume or muting it, not by stopping playback. A closing pass
 * rescales every audible source by the mixer, parameter and shield volumes.
 */
using System;
using UnityEngine;

public class BikeEngineSound : MonoBehaviour
{
	/// <summary>
	/// Set in setAudioSourceParameter; for AI, init picks a random pitch and updateHUMAN holds the
	/// accelerating sound briefly after the throttle is released.
	/// </summary>
	private bool is_ai_;

	/// <summary>
	/// While false, or while the vehicle is DETACHED, FixedUpdate skips the state logic and mutes
	/// every slot except DECELERATE.
	/// </summary>
	private bool do_update_;

	public AudioSourceParameter asp_;

	private BikeEngineSoundContainer bike_engine_sound_container_;

	private SlotVehicle slot_vehicle_;

	private VehicleRoot vehicle_root_;

	/// <summary>
	/// One entry per state, indexed by (int)BikeEngineState, filled in init; the update methods
	/// also read slots by fixed index: 0 with ACCELERATE, 1 with ACCELERATE_1ST and 4 with IDLE.
	/// </summary>
	private BikeSoundFileDefinition[] engine_sound_;

	private bool race_intro_sound_enabled_;

	/// <summary>
	/// Armed on every throttle frame; the first frame without throttle consumes it to start exactly
	/// one decelerate clip.
	/// </summary>
	private bool decel_;

	/// <summary>
	/// Index of the current accelerate clip or source, advanced cyclically each time the previous
	/// accelerate sound nears its end.
	/// </summary>
	private int current_accel_;

	/// <summary>
	/// Random index picked when deceleration starts; it is read again afterwards to decide when to
	/// switch over to idle.
	/// </summary>
	private int current_decel_;

	private int current_idle_;

	private int current_accel_1st_;

	/// <summary>
	/// Random index picked on the first frame after active updates stop.
	/// </summary>
	private int current_decel_air_;

	/// <summary>
	/// Armed by every active FixedUpdate; the first inactive frame consumes it to play one
	/// decelerate clip.
	/// </summary>
	private bool decelerate_air_;

	/// <summary>
	/// True while the bike counts as starting from (near) standstill, so the next throttle plays a
	/// first-gear clip before any accelerate clip.
	/// </summary>
	private bool start_1st_gear_ = true;

	private int old_gear_;

	/// <summary>
	/// Container base pitch, or a random value between its min and max for AI; playSound applies it
	/// on every start.
	/// </summary>
	public float engine_pitch_;

	/// <summary>
	/// Only set for AI; while it is true, releasing the throttle keeps the accelerating sound until
	/// 70% of the current clip has played.
	/// </summary>
	public bool wait_for_clip_to_finish_;

	public int race_intro_counter_;

	/// <summary>
	/// Holds the intro throttle simulation: the last blip time, the delay to the next blip and the
	/// frames left with gas held.
	/// </summary>
	public VehicleEngineSoundRPM.raceIntroParams race_intro_params_;

	/// <summary>
	/// Target multiplier for slot_vehicle_.volume_shield_on_ while a shield is active or the
	/// vehicle is detached; otherwise the target is 1.
	/// </summary>
	public float volume_shield_on_percentage_ = 0.45f;

	/// <summary>
	/// Fraction of the remaining gap closed per FixedUpdate; going from 1 toward 0.45, the first
	/// step gives 1 + (0.45 - 1) * 0.09 = 0.9505.
	/// </summary>
	private float volume_shield_on_smooth_active_ = 0.09f;

	private float volume_shield_on_smooth_inactive_ = 0.09f;

	public bool doUpdate
	{
		get
		{
			return do_update_;
		}
		set
		{
			do_update_ = value;
		}
	}

	/// <summary>
	/// Enabling also forces do_update_ on so the intro revs are heard; disabling leaves do_update_
	/// unchanged.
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
			if (race_intro_sound_enabled_)
			{
				do_update_ = true;
			}
		}
	}

	private void setAudioSourceParameter(bool is_ai)
	{
		is_ai_ = is_ai;
		asp_ = slot_vehicle_.getAudioSourceParameters();
		if (bike_engine_sound_container_ == null)
		{
			return;
		}
	}

	/// <summary>
	/// Copies distance, doppler and priority from asp_; a null source is ignored.
	/// </summary>
	private void setupAudioSource(AudioSource audio_source)
	{
		if (audio_source == null)
		{
			return;
		}
		audio_source.minDistance = asp_.min_dist_;
		audio_source.maxDistance = asp_.max_dist_;
		audio_source.dopplerLevel = asp_.doppler_level_;
		audio_source.priority = asp_.priority_;
	}

	/// <summary>
	/// Picks the clip array for the state and adds a BikeSoundFileDefinition component. It then
	/// adds either one AudioSource per clip or, in replacement mode, a single source that starts on
	/// the first clip. Each source starts playing at volume zero, and the definition is stored in
	/// engine_sound_[(int)state]. In per-clip mode an empty clip array yields a definition with no
	/// sources.
	/// </summary>
	private void createAudioSource(BikeEngineState state, bool loop, float pitch, bool use_clip_replacement_method)
	{
		AudioClip[] clips = null;
		int source_count = 0;
		BikeSoundFileDefinition bikeSoundFileDefinition = base.gameObject.AddComponent<BikeSoundFileDefinition>();
		switch (state)
		{
		case BikeEngineState.ACCELERATE:
			source_count = bike_engine_sound_container_.bike_engine_.accelerate_.Length;
			clips = bike_engine_sound_container_.bike_engine_.accelerate_;
			break;
		case BikeEngineState.ACCELERATE_1ST:
			source_count = bike_engine_sound_container_.bike_engine_.accelerate_1st_.Length;
			clips = bike_engine_sound_container_.bike_engine_.accelerate_1st_;
			break;
		case BikeEngineState.DECELERATE:
			source_count = bike_engine_sound_container_.bike_engine_.decelerate_.Length;
			clips = bike_engine_sound_container_.bike_engine_.decelerate_;
			break;
		case BikeEngineState.DECELERATE_AIR:
			source_count = bike_engine_sound_container_.bike_engine_.decelerate_air_.Length;
			clips = bike_engine_sound_container_.bike_engine_.decelerate_air_;
			break;
		case BikeEngineState.IDLE:
			source_count = bike_engine_sound_container_.bike_engine_.idle_.Length;
			clips = bike_engine_sound_container_.bike_engine_.idle_;
			break;
		}
		if (use_clip_replacement_method)
		{
			// Replacement mode keeps one source per state; playSoundClipReplacementMethod later
			// swaps its clip.
			source_count = 1;
			bikeSoundFileDefinition.audioSources_ = new AudioSource[1];
			for (int i = 0; i < source_count; i++)
			{
				bikeSoundFileDefinition.audioSources_[i] = new AudioSource();
				bikeSoundFileDefinition.audioSources_[i] = base.gameObject.AddComponent<AudioSource>();
				// The source's transform is this GameObject's own, so this moves this object under
				// the vehicle, to the vehicle's position.
				bikeSoundFileDefinition.audioSources_[i].transform.parent = slot_vehicle_.transform;
				bikeSoundFileDefinition.audioSources_[i].transform.position = slot_vehicle_.transform.position;
				bikeSoundFileDefinition.audioSources_[i].clip = clips[i];
				bikeSoundFileDefinition.audioSources_[i].playOnAwake = true;
				bikeSoundFileDefinition.audioSources_[i].loop = loop;
				// Starting silently keeps every source running, so playSound only has to rewind
				// and raise the volume.
				bikeSoundFileDefinition.audioSources_[i].volume = 0f;
				bikeSoundFileDefinition.audioSources_[i].Play();
				bikeSoundFileDefinition.audioSources_[i].pitch = pitch;
				bikeSoundFileDefinition.audioSources_[i].dopplerLevel = asp_.doppler_level_;
				bikeSoundFileDefinition.audioSources_[i].priority = asp_.priority_;
				bikeSoundFileDefinition.audioSources_[i].minDistance = asp_.min_dist_;
				bikeSoundFileDefinition.audioSources_[i].maxDistance = asp_.max_dist_;
				setupAudioSource(bikeSoundFileDefinition.audioSources_[i]);
			}
			engine_sound_[(int)state] = bikeSoundFileDefinition;
			return;
		}
		bikeSoundFileDefinition.audioSources_ = new AudioSource[source_count];
		for (int j = 0; j < source_count; j++)
		{
			bikeSoundFileDefinition.audioSources_[j] = new AudioSource();
			bikeSoundFileDefinition.audioSources_[j] = base.gameObject.AddComponent<AudioSource>();
			bikeSoundFileDefinition.audioSources_[j].transform.parent = slot_vehicle_.transform;
			bikeSoundFileDefinition.audioSources_[j].transform.position = slot_vehicle_.transform.position;
			bikeSoundFileDefinition.audioSources_[j].clip = clips[j];
			bikeSoundFileDefinition.audioSources_[j].playOnAwake = true;
			bikeSoundFileDefinition.audioSources_[j].loop = loop;
			bikeSoundFileDefinition.audioSources_[j].volume = 0f;
			bikeSoundFileDefinition.audioSources_[j].Play();
			bikeSoundFileDefinition.audioSources_[j].pitch = pitch;
			bikeSoundFileDefinition.audioSources_[j].dopplerLevel = asp_.doppler_level_;
			bikeSoundFileDefinition.audioSources_[j].priority = asp_.priority_;
			bikeSoundFileDefinition.audioSources_[j].minDistance = asp_.min_dist_;
			bikeSoundFileDefinition.audioSources_[j].maxDistance = asp_.max_dist_;
			setupAudioSource(bikeSoundFileDefinition.audioSources_[j]);
		}
		engine_sound_[(int)state] = bikeSoundFileDefinition;
	}

	/// <summary>
	/// Returns early, leaving engine_sound_ unset, when the parent has no SlotVehicle, the
	/// grandparent has no VehicleRoot or the container fails to load. In those cases the container
	/// stays null and FixedUpdate does nothing.
	/// </summary>
	public void init(bool is_ai)
	{
		race_intro_params_ = new VehicleEngineSoundRPM.raceIntroParams();
		// Starting at 1 means the first intro frame decrements it to 0 and the next one clears
		// intro_gas_triggered_.
		race_intro_params_.intro_frame_counter_ = 1;
		slot_vehicle_ = base.transform.parent.GetComponent<SlotVehicle>();
		if (slot_vehicle_ == null)
		{
			return;
		}
		vehicle_root_ = slot_vehicle_.transform.parent.GetComponent<VehicleRoot>();
		if (vehicle_root_ == null)
		{
			return;
		}
		if (bike_engine_sound_container_ == null)
		{
			// Only loaded when no container is cached, so a later init reuses the one already
			// loaded.
			bike_engine_sound_container_ = (BikeEngineSoundContainer)Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.vehicle_engine_path_);
		}
		if (bike_engine_sound_container_ == null)
		{
			return;
		}
		setAudioSourceParameter(is_ai);
		engine_pitch_ = bike_engine_sound_container_.engine_pitch_;
		if (is_ai_)
		{
			engine_pitch_ = UnityEngine.Random.Range(bike_engine_sound_container_.engine_pitch_min_, bike_engine_sound_container_.engine_pitch_max_);
		}
		bool loop = true;
		// Five slots, one for each createAudioSource call below.
		engine_sound_ = new BikeSoundFileDefinition[5];
		createAudioSource(BikeEngineState.ACCELERATE, loop, engine_pitch_, bike_engine_sound_container_.use_clip_replacement_method_);
		createAudioSource(BikeEngineState.ACCELERATE_1ST, loop, engine_pitch_, bike_engine_sound_container_.use_clip_replacement_method_);
		createAudioSource(BikeEngineState.DECELERATE, loop, engine_pitch_, bike_engine_sound_container_.use_clip_replacement_method_);
		createAudioSource(BikeEngineState.DECELERATE_AIR, loop, engine_pitch_, bike_engine_sound_container_.use_clip_replacement_method_);
		createAudioSource(BikeEngineState.IDLE, loop, engine_pitch_, bike_engine_sound_container_.use_clip_replacement_method_);
	}

	/// <summary>
	/// After this, FixedUpdate returns early because the container is null; the added AudioSources
	/// stay on the object, and init would load the container again.
	/// </summary>
	public void UnloadResources()
	{
		if (bike_engine_sound_container_ != null)
		{
			bike_engine_sound_container_.UnloadAudioClips();
			bike_engine_sound_container_ = null;
		}
	}

	/// <summary>
	/// Moves actual_value a fixed fraction toward the target per call; for example, actual 1,
	/// target 0.45 and factor 0.09 give 0.9505.
	/// </summary>
	private float smoothValue(float actual_value, float target_value, float smooth_factor)
	{
		actual_value += (target_value - actual_value) * smooth_factor;
		return actual_value;
	}

	/// <summary>
	/// The smoothed volume_shield_on_ is multiplied into every audible engine source at the end of
	/// FixedUpdate.
	/// </summary>
	private void setShieldOnVolume()
	{
		if (slot_vehicle_.getShieldBoosterRemainingTime() > 0.09f || slot_vehicle_.current_state_ == CarState.DETACHED)
		{
			slot_vehicle_.volume_shield_on_ = smoothValue(slot_vehicle_.volume_shield_on_, volume_shield_on_percentage_, volume_shield_on_smooth_active_);
		}
		else
		{
			slot_vehicle_.volume_shield_on_ = smoothValue(slot_vehicle_.volume_shield_on_, 1f, volume_shield_on_smooth_inactive_);
		}
	}

	/// <summary>
	/// Puts the chosen clip on the state's single source, rewinds it and calls Play, which the new
	/// clip needs. Pitch stays as set at creation. current_audio_clip must be a valid index into
	/// that state's clip array.
	/// </summary>
	private void playSoundClipReplacementMethod(BikeEngineState state, int current_audio_clip)
	{
		switch (state)
		{
		case BikeEngineState.ACCELERATE:
			engine_sound_[(int)state].audioSources_[0].clip = bike_engine_sound_container_.bike_engine_.accelerate_[current_audio_clip];
			break;
		case BikeEngineState.ACCELERATE_1ST:
			engine_sound_[(int)state].audioSources_[0].clip = bike_engine_sound_container_.bike_engine_.accelerate_1st_[current_audio_clip];
			break;
		case BikeEngineState.DECELERATE:
			engine_sound_[(int)state].audioSources_[0].clip = bike_engine_sound_container_.bike_engine_.decelerate_[current_audio_clip];
			break;
		case BikeEngineState.DECELERATE_AIR:
			engine_sound_[(int)state].audioSources_[0].clip = bike_engine_sound_container_.bike_engine_.decelerate_air_[current_audio_clip];
			break;
		case BikeEngineState.IDLE:
			engine_sound_[(int)state].audioSources_[0].clip = bike_engine_sound_container_.bike_engine_.idle_[current_audio_clip];
			break;
		}
		int state_index = (int)state;
		engine_sound_[state_index].audioSources_[0].volume = asp_.volume_;
		engine_sound_[state_index].audioSources_[0].time = 0f;
		engine_sound_[state_index].audioSources_[0].dopplerLevel = asp_.doppler_level_;
		engine_sound_[state_index].audioSources_[0].priority = asp_.priority_;
		engine_sound_[state_index].audioSources_[0].minDistance = asp_.min_dist_;
		engine_sound_[state_index].audioSources_[0].maxDistance = asp_.max_dist_;
		engine_sound_[state_index].audioSources_[0].Play();
		engine_sound_[state_index].is_playing_ = true;
	}

	/// <summary>
	/// Calls no Play: the source has been looping silently since creation, so rewinding it and
	/// raising its volume makes it audible from the start.
	/// </summary>
	private void playSound(BikeEngineState state, int current_audio_source)
	{
		int state_index = (int)state;
		engine_sound_[state_index].audioSources_[current_audio_source].volume = asp_.volume_;
		engine_sound_[state_index].audioSources_[current_audio_source].time = 0f;
		engine_sound_[state_index].audioSources_[current_audio_source].dopplerLevel = asp_.doppler_level_;
		engine_sound_[state_index].audioSources_[current_audio_source].priority = asp_.priority_;
		engine_sound_[state_index].audioSources_[current_audio_source].minDistance = asp_.min_dist_;
		engine_sound_[state_index].audioSources_[current_audio_source].maxDistance = asp_.max_dist_;
		engine_sound_[state_index].audioSources_[current_audio_source].pitch = engine_pitch_;
		engine_sound_[state_index].is_playing_ = true;
	}

	/// <summary>
	/// Mutes every source of the state without stopping playback, and marks the slot as not
	/// playing.
	/// </summary>
	private void stopSound(BikeEngineState state)
	{
		for (int i = 0; i < engine_sound_[(int)state].audioSources_.Length; i++)
		{
			engine_sound_[(int)state].audioSources_[i].volume = 0f;
			// A slot with no sources keeps its previous is_playing_.
			engine_sound_[(int)state].is_playing_ = false;
		}
	}

	private void updateGearSwitch()
	{
		if (slot_vehicle_.go_factor_ > 0f)
		{
			if (slot_vehicle_.motor_simulation_.getCurrentGear() == 1 && !engine_sound_[1].is_playing_)
			{
				current_accel_1st_ = UnityEngine.Random.Range(0, bike_engine_sound_container_.bike_engine_.accelerate_1st_.Length);
				playSound(BikeEngineState.ACCELERATE_1ST, current_accel_1st_);
			}
			if (old_gear_ != slot_vehicle_.motor_simulation_.getCurrentGear())
			{
				stopSound(BikeEngineState.ACCELERATE_1ST);
				current_accel_++;
				if (current_accel_ >= bike_engine_sound_container_.bike_engine_.accelerate_.Length)
				{
					current_accel_ = bike_engine_sound_container_.bike_engine_.accelerate_.Length;
				}
				playSound(BikeEngineState.ACCELERATE_1ST, current_accel_1st_);
			}
			old_gear_ = slot_vehicle_.motor_simulation_.getCurrentGear();
		}
		else
		{
			BikeEngineState state = BikeEngineState.DECELERATE_AIR;
			BikeEngineState silenced_state = BikeEngineState.DECELERATE;
			if (enableRaceIntroSound)
			{
				state = BikeEngineState.DECELERATE;
				silenced_state = BikeEngineState.DECELERATE_AIR;
			}
			stopSound(BikeEngineState.ACCELERATE);
			stopSound(BikeEngineState.ACCELERATE_1ST);
			stopSound(silenced_state);
		}
	}

	/// <summary>
	/// Throttle logic for containers that keep one source per state; intro gas counts as throttle.
	/// </summary>
	private void updateClipReplacementMethod()
	{
		if (slot_vehicle_.go_factor_ > 0f || race_intro_params_.intro_gas_triggered_)
		{
			// Muting the idle slot clears its is_playing_, so the next throttle release can start
			// idle again.
			stopSound(BikeEngineState.DECELERATE);
			stopSound(BikeEngineState.DECELERATE_AIR);
			stopSound(BikeEngineState.IDLE);
			decel_ = true;
			// After the first-gear start, accelerate waits until the first-gear clip passes 90%;
			// for example, with a 2 s clip it switches after 1.8 s.
			if (!start_1st_gear_)
			{
				if (engine_sound_[1].is_playing_ && engine_sound_[1].audioSources_[0].time < engine_sound_[1].audioSources_[0].clip.length * 0.9f)
				{
					stopSound(BikeEngineState.ACCELERATE);
					return;
				}
				stopSound(BikeEngineState.ACCELERATE_1ST);
				if (engine_sound_[0].is_playing_)
				{
					if (engine_sound_[0].audioSources_[0].time < engine_sound_[0].audioSources_[0].clip.length * 0.9f)
					{
						return;
					}
					stopSound(BikeEngineState.ACCELERATE);
				}
				if (!engine_sound_[0].is_playing_)
				{
					// Wraps around: with 3 accelerate clips, index 2 advances to 0.
					current_accel_++;
					if (current_accel_ >= bike_engine_sound_container_.bike_engine_.accelerate_.Length)
					{
						current_accel_ = 0;
					}
					playSoundClipReplacementMethod(BikeEngineState.ACCELERATE, current_accel_);
				}
			}
			else if (start_1st_gear_)
			{
				start_1st_gear_ = false;
				current_accel_1st_++;
				if (current_accel_1st_ >= bike_engine_sound_container_.bike_engine_.accelerate_1st_.Length)
				{
					current_accel_1st_ = 0;
				}
				playSoundClipReplacementMethod(BikeEngineState.ACCELERATE_1ST, current_accel_1st_);
			}
		}
		else
		{
			// Near standstill the next throttle starts over with a first-gear clip.
			if (slot_vehicle_.current_speed_ <= 0.4f)
			{
				start_1st_gear_ = true;
			}
			// Decelerate-in-air is the normal release sound; during the race intro the plain
			// decelerate slot is used and the other one is muted.
			BikeEngineState state = BikeEngineState.DECELERATE_AIR;
			BikeEngineState silenced_state = BikeEngineState.DECELERATE;
			if (enableRaceIntroSound)
			{
				state = BikeEngineState.DECELERATE;
				silenced_state = BikeEngineState.DECELERATE_AIR;
			}
			stopSound(BikeEngineState.ACCELERATE);
			stopSound(BikeEngineState.ACCELERATE_1ST);
			stopSound(silenced_state);
			if (decel_)
			{
				decel_ = false;
				current_decel_ = UnityEngine.Random.Range(0, (state == BikeEngineState.DECELERATE_AIR) ? bike_engine_sound_container_.bike_engine_.decelerate_air_.Length : bike_engine_sound_container_.bike_engine_.decelerate_.Length);
				playSoundClipReplacementMethod(state, current_decel_);
			}
			// Once the decelerate clip passes 90% and idle is not yet on, it is muted and idle
			// clip 0 starts.
			if (!engine_sound_[4].is_playing_ && engine_sound_[(int)state].audioSources_[0].time > engine_sound_[(int)state].audioSources_[0].clip.length * 0.9f)
			{
				engine_sound_[4].is_playing_ = true;
				stopSound(state);
				playSoundClipReplacementMethod(BikeEngineState.IDLE, 0);
			}
		}
	}

	/// <summary>
	/// Same decisions as updateClipReplacementMethod, but each clip has its own source, so indices
	/// select sources and wrap by source count.
	/// </summary>
	private void updateHUMAN()
	{
		if (slot_vehicle_.go_factor_ > 0f || race_intro_params_.intro_gas_triggered_)
		{
			if (is_ai_)
			{
				wait_for_clip_to_finish_ = true;
			}
			stopSound(BikeEngineState.DECELERATE);
			stopSound(BikeEngineState.DECELERATE_AIR);
			stopSound(BikeEngineState.IDLE);
			decel_ = true;
			if (!start_1st_gear_)
			{
				// Checks the playback time of the current first-gear source specifically, since
				// every other source in the slot is muted.
				if (engine_sound_[1].is_playing_ && engine_sound_[1].audioSources_[current_accel_1st_].time < engine_sound_[1].audioSources_[current_accel_1st_].clip.length * 0.9f)
				{
					stopSound(BikeEngineState.ACCELERATE);
					return;
				}
				stopSound(BikeEngineState.ACCELERATE_1ST);
				if (engine_sound_[0].is_playing_)
				{
					if (engine_sound_[0].audioSources_[current_accel_].time < engine_sound_[0].audioSources_[current_accel_].clip.length * 0.9f)
					{
						return;
					}
					stopSound(BikeEngineState.ACCELERATE);
				}
				if (!engine_sound_[0].is_playing_)
				{
					current_accel_++;
					if (current_accel_ >= engine_sound_[0].audioSources_.Length)
					{
						current_accel_ = 0;
					}
					playSound(BikeEngineState.ACCELERATE, current_accel_);
				}
			}
			else if (start_1st_gear_)
			{
				start_1st_gear_ = false;
				current_accel_1st_++;
				if (current_accel_1st_ >= engine_sound_[1].audioSources_.Length)
				{
					current_accel_1st_ = 0;
				}
				playSound(BikeEngineState.ACCELERATE_1ST, current_accel_1st_);
			}
		}
		else
		{
			// Outside the race intro, an AI releasing the throttle returns early until 70% of the
			// current clip has played; the standstill re-arm below waits too.
			if (!enableRaceIntroSound && is_ai_ && wait_for_clip_to_finish_)
			{
				if (start_1st_gear_)
				{
					float finish_time = engine_sound_[1].audioSources_[current_accel_1st_].clip.length * 0.7f;
					float time = engine_sound_[1].audioSources_[current_accel_1st_].time;
					if (time < finish_time)
					{
						return;
					}
					wait_for_clip_to_finish_ = false;
				}
				else
				{
					float finish_time = engine_sound_[0].audioSources_[current_accel_].clip.length * 0.7f;
					float time = engine_sound_[0].audioSources_[current_accel_].time;
					if (time < finish_time)
					{
						return;
					}
					wait_for_clip_to_finish_ = false;
				}
			}
			if (slot_vehicle_.current_speed_ <= 0.4f)
			{
				start_1st_gear_ = true;
			}
			BikeEngineState state = BikeEngineState.DECELERATE_AIR;
			BikeEngineState silenced_state = BikeEngineState.DECELERATE;
			if (enableRaceIntroSound)
			{
				state = BikeEngineState.DECELERATE;
				silenced_state = BikeEngineState.DECELERATE_AIR;
			}
			stopSound(BikeEngineState.ACCELERATE);
			stopSound(BikeEngineState.ACCELERATE_1ST);
			stopSound(silenced_state);
			if (decel_)
			{
				decel_ = false;
				// Random source among the chosen decelerate slot's sources.
				current_decel_ = UnityEngine.Random.Range(0, engine_sound_[(int)state].audioSources_.Length);
				playSound(state, current_decel_);
			}
			// Uses current_decel_ because it is the only audible source in that slot.
			if (!engine_sound_[4].is_playing_ && engine_sound_[(int)state].audioSources_[current_decel_].time > engine_sound_[(int)state].audioSources_[current_decel_].clip.length * 0.9f)
			{
				engine_sound_[4].is_playing_ = true;
				stopSound(state);
				playSound(BikeEngineState.IDLE, 0);
			}
		}
	}

	/// <summary>
	/// Runs one FixedUpdate step whenever called, on top of Unity's own FixedUpdate calls.
	/// </summary>
	public void updateRaceIntro()
	{
		FixedUpdate();
	}

	private void FixedUpdate()
	{
		if (slot_vehicle_ == null || bike_engine_sound_container_ == null)
		{
			return;
		}
		// Parameters are fetched again every step, so changes on the vehicle apply right away.
		asp_ = slot_vehicle_.getAudioSourceParameters();
		setShieldOnVolume();
		if (enableRaceIntroSound)
		{
			if (race_intro_params_.intro_frame_counter_ == 0)
			{
				race_intro_params_.intro_gas_triggered_ = false;
			}
			race_intro_params_.intro_frame_counter_--;
			// Blips are spaced by a random 0 to 1 second delay. Each blip sets 2 to 9 frames of
			// held gas. With 5, the gas is on for the trigger frame and the next five calls, and
			// is cleared on the sixth call, when the counter reaches 0.
			if (race_intro_params_.intro_gas_time_ + race_intro_params_.intro_next_gas_time_ <= Time.time)
			{
				race_intro_params_.intro_gas_triggered_ = true;
				race_intro_params_.intro_gas_time_ = Time.time;
				race_intro_params_.intro_next_gas_time_ = UnityEngine.Random.Range(0f, 1f);
				race_intro_params_.intro_frame_counter_ = UnityEngine.Random.Range(2, 10);
			}
		}
		else
		{
			race_intro_params_.intro_gas_triggered_ = false;
		}
		// Leaving active updates plays one decelerate clip and mutes the rest. DECELERATE is left
		// unmuted here, so that clip keeps playing. In replacement mode the slot has one source,
		// so the index is always 0.
		if (!do_update_ || slot_vehicle_.current_state_ == CarState.DETACHED)
		{
			if (decelerate_air_)
			{
				decelerate_air_ = false;
				current_decel_air_ = UnityEngine.Random.Range(0, engine_sound_[2].audioSources_.Length);
				if (bike_engine_sound_container_.use_clip_replacement_method_)
				{
					playSoundClipReplacementMethod(BikeEngineState.DECELERATE, current_decel_air_);
				}
				else
				{
					playSound(BikeEngineState.DECELERATE, current_decel_air_);
				}
			}
			start_1st_gear_ = true;
			stopSound(BikeEngineState.DECELERATE_AIR);
			stopSound(BikeEngineState.IDLE);
			stopSound(BikeEngineState.ACCELERATE);
			stopSound(BikeEngineState.ACCELERATE_1ST);
		}
		else
		{
			if (bike_engine_sound_container_.use_clip_replacement_method_)
			{
				updateClipReplacementMethod();
			}
			else
			{
				updateHUMAN();
			}
			// Armed so that the next inactive frame plays its single decelerate clip.
			decelerate_air_ = true;
		}
		// Only sources with volume above zero are scaled, so muted ones stay silent; for example,
		// 0.8 × 1 × 0.45 × 1 = 0.36. A product of 0 leaves the source counted as muted until it is
		// started again.
		for (int i = 0; i < engine_sound_.Length; i++)
		{
			for (int j = 0; j < engine_sound_[i].audioSources_.Length; j++)
			{
				if (engine_sound_[i].audioSources_[j].volume > 0f)
				{
					engine_sound_[i].audioSources_[j].volume = SingletonManager.AudioMixer.vol_engine_ * asp_.volume_ * slot_vehicle_.volume_shield_on_ * SingletonManager.AudioMixer.vol_after_race_;
				}
			}
		}
	}
}
