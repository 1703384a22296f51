/*
 * Plays the incidental sounds of one vehicle: impacts, jump and landing, and for a player vehicle
 * also turbo, backfire and shield. init must run first. It finds the SlotVehicle on the parent and
 * the VehicleRoot on the grandparent, and picks the AI or player AudioSourceParameter. It then
 * loads the sound containers through Resources and registers clip arrays by name, plus dedicated
 * AudioSources for some sounds. triggerSound plays a named sound on its dedicated source, or
 * queues it as a one-shot that Update plays on this object's own AudioSource once the clip is
 * ready. Each frame Update refreshes asp_ from the vehicle, and for non-AI vehicles it fades the
 * shield and turbo loops in and out, all scaled by the AudioMixer levels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// The required AudioSource is the one reached through `audio`, on which queued one-shots are
/// played.
/// </summary>
[RequireComponent (typeof(AudioSource))]
public class VehicleSoundBehavior : MonoBehaviour {
	
	/// <summary>
	/// Written only in updateShieldEffect: it becomes true once the shield has under one second
	/// left and false while one second or more remains.
	/// </summary>
	private bool end_shield_boost_warning_ = true; 
	/// <summary>
	/// Latch that makes the end-of-turbo sound and backfire fire once per boost. It is cleared
	/// while more than one second of boost remains and set after the sounds fire.
	/// </summary>
	private bool end_boost_waring_ = true;
	private bool sound_effects_enabled_;

	public VehicleRoot vehicle_root_;
	public SlotVehicle slot_vehicle_;
	
	private int update_couter_ = 0;

	/// <summary>
	/// Holds only looping sounds plus the "misc_act_shield" and "misc_backfire" names. A value can
	/// be null when the clip array was null or empty, which is why every reader checks for null.
	/// </summary>
	private Dictionary<string, AudioSource> as_misc_ = new Dictionary<string, AudioSource>();
	/// <summary>
	/// Every registered sound name has an entry here. Names without a dedicated source are played
	/// through the one-shot queue.
	/// </summary>
	private Dictionary<string, AudioClip[]> ac_misc_ = new Dictionary<string, AudioClip[]>();

	public List<string> impact_sound_names_ = new List<string>();
	/// <summary>
	/// Replaced every Update by the vehicle's current parameters, so the value chosen in init
	/// applies only until the first frame.
	/// </summary>
	public AudioSourceParameter asp_;

	private VehicleMiscSoundContainer misc_sound_container_ = null;
	
	private VehicleEngineSoundContainer engine_sound_container_ = null;
	private BikeEngineSoundContainer bike_sound_container_ = null;
	
	private bool was_detached_ = true;

	[Serializable]
	private class OneShot : IEquatable<OneShot> {
		public AudioClip audio_clip_ = null;
		public float volume_ = 1.0f;
		public float pitch_ = 1.0f;
		public int priority_ = 128;

		public OneShot(AudioClip clip, float volume, float pitch, int priority) {
			this.audio_clip_ = clip;
			this.volume_ = volume;
			this.pitch_ = pitch;
			this.priority_ = priority;
		}

		public bool Equals(OneShot other) {
			if (other == null) {
				return false;
			}
			return this.audio_clip_ == other.audio_clip_;
		}
	}
	/// <summary>
	/// The two stacks are pushed and popped together so their tops always belong to the same
	/// request. The clip stack lets a pending clip be detected quickly. Being stacks, the newest
	/// request is played first. The capacity of 10 is an initial size, not a limit.
	/// </summary>
	private Stack<OneShot> pending_one_shots_ = new Stack<OneShot>(10);
	private Stack<AudioClip> pending_one_shot_audio_clips_ = new Stack<AudioClip>(10);
	
	private void setDopplerLevel(AudioSource tmp, float doppler_level)
	{
		if(tmp == null) return;
		tmp.dopplerLevel = doppler_level;
	}

	/// <summary>
	/// Unlike setDopplerLevel, this and setPriority need a non-null source.
	/// </summary>
	private void setMinDistance(AudioSource tmp, float min_distance)
	{
		tmp.minDistance = min_distance;
	}
	
	private void setPriority(AudioSource tmp, int priority)
	{
		tmp.priority = priority;
	}

	/// <summary>
	/// Picks one clip at random once; a looping source keeps playing that same clip. The integer
	/// Random.Range excludes its upper bound, so with 3 clips the index is 0, 1 or 2.
	/// </summary>
	private AudioSource createAudioSourceUsingRandomAudioClip(AudioClip[] audio_clips, bool loop) 
	{
		if(audio_clips == null) return null;
		if(audio_clips.Length <= 0) return null;
		
		int max_len = audio_clips.Length;
		int audio_source_index = UnityEngine.Random.Range(0, max_len);

		AudioSource tmp = new AudioSource();
		// A component's transform is its GameObject's transform, so the next two lines parent and
		// position this whole object at the vehicle.
		tmp = this.gameObject.AddComponent<AudioSource>();
		tmp.transform.parent = this.slot_vehicle_.transform;
		tmp.transform.position = this.slot_vehicle_.transform.position;
		tmp.clip = audio_clips[audio_source_index];

		setupAudioSource (tmp, this.asp_.min_dist_, this.asp_.max_dist_, this.asp_.priority_, this.asp_.doppler_level_, loop);
		
		return tmp;
	}
	
	/// <summary>
	/// Volume comes from asp_.volume_ rather than from a parameter. Stop makes sure a newly set-up
	/// source is silent until it is triggered explicitly.
	/// </summary>
	public void setupAudioSource(AudioSource audio_source, float min_dist, float max_dist, int priority, float doppler_level, bool loop)
	{
		audio_source.loop = loop;
		audio_source.rolloffMode = AudioRolloffMode.Logarithmic;
		audio_source.minDistance = min_dist;
		audio_source.maxDistance = max_dist;
		audio_source.priority = priority;
		audio_source.dopplerLevel = doppler_level;
		audio_source.volume = this.asp_.volume_;
		audio_source.playOnAwake = false;
		audio_source.Stop();
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate name, so each name may be registered only once per
	/// init. Non-looping names other than the two listed get no dedicated source.
	/// </summary>
	private void addMiscAudioClips(string s_name, AudioClip[] ac_clips, bool loop)
	{
		ac_misc_.Add(s_name, ac_clips);
		if(loop || s_name == "misc_act_shield" || s_name == "misc_backfire") {
			as_misc_.Add(s_name, createAudioSourceUsingRandomAudioClip(ac_clips, loop));
		}
	}

	/// <summary>
	/// Each early return leaves the setup partial. Update checks that the containers are loaded, so
	/// nothing plays until init has completed up to loading the engine or bike container.
	/// </summary>
	public void init(bool is_ai)
	{
		slot_vehicle_ = transform.parent.GetComponent<SlotVehicle>();
		if(slot_vehicle_ == null) return;
		vehicle_root_ = slot_vehicle_.transform.parent.GetComponent<VehicleRoot>();
		if(vehicle_root_ == null) return;

		asp_ = new AudioSourceParameter();
		
		if(is_ai == true) {
			asp_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_ai_.asp_;
		}else{
			asp_ = vehicle_root_.vehicle_description_.audio_desc_.ad_setup_.asp_;
		}
		misc_sound_container_ = (VehicleMiscSoundContainer)(object)Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.misc_sound_container_path_);
		if(misc_sound_container_ == null) {
			return;
		}

		// Fresh collections let init run again without duplicate-key exceptions from
		// addMiscAudioClips.
		as_misc_ = new Dictionary<string, AudioSource>();
		ac_misc_ = new Dictionary<string, AudioClip[]>();
		impact_sound_names_ = new List<string>();

		impact_sound_names_.Add("misc_imp_bonnet");
		impact_sound_names_.Add("misc_imp_bumper");
		impact_sound_names_.Add("misc_imp_front");
		impact_sound_names_.Add("misc_imp_roof");
		impact_sound_names_.Add("misc_imp_side");
		ImpactSounds impact = misc_sound_container_.impact_;
		
		addMiscAudioClips("misc_imp_bonnet", impact.imp_bonnet_, false);
		addMiscAudioClips("misc_imp_bumper", impact.imp_bumper_, false);
		addMiscAudioClips("misc_imp_front", impact.imp_front_, false);
		addMiscAudioClips("misc_imp_roof", impact.imp_roof_, false);
		addMiscAudioClips("misc_imp_side", impact.imp_side_, false);
		addMiscAudioClips("misc_crash", impact.crash_, false);
		
		addMiscAudioClips("misc_land", impact.land_, false);
		addMiscAudioClips("misc_jump", impact.jump_, false);
		
		AudioClipsTurbo turbo;
		// Turbo and backfire clips come from whichever engine container matches the is_bike_ flag.
		if(!vehicle_root_.vehicle_description_.audio_desc_.is_bike_) {
			engine_sound_container_ = (VehicleEngineSoundContainer)(object)Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.vehicle_engine_path_);
			if(engine_sound_container_ == null) {
				return;
			}
			turbo = engine_sound_container_.turbo_;
		}else{
			bike_sound_container_ = (BikeEngineSoundContainer)(object)Resources.Load(vehicle_root_.vehicle_description_.audio_desc_.vehicle_engine_path_);
			if(bike_sound_container_ == null) {
				return;
			}
			turbo = bike_sound_container_.turbo_;
		}
		
		// Turbo, backfire and shield sounds are registered only for the player. An AI vehicle
		// therefore has no turbo or shield sources, and its backfire settings keep their field
		// values (40, false, false unless changed in the Inspector).
		if(!is_ai) {
			addMiscAudioClips("misc_act_turbo", turbo.activate_turbo_, false);
			addMiscAudioClips("misc_act_turbo_lfe", turbo.activate_turbo_lfe_, false);
			addMiscAudioClips("misc_turbo_A", turbo.turbo_loop_A_, true);
			addMiscAudioClips("misc_turbo_B", turbo.turbo_loop_B_, true);
			
			backfire_trigger_percentage_ = vehicle_root_.vehicle_description_.audio_desc_.backfire_.backfire_trigger_percentage_;
			use_backfire_on_decel_ = vehicle_root_.vehicle_description_.audio_desc_.backfire_.use_backfire_on_decel_;
			use_backfire_ = vehicle_root_.vehicle_description_.audio_desc_.backfire_.use_backfire_;
			addMiscAudioClips("misc_backfire", turbo.backfire_, false);

			EffectSounds effects = misc_sound_container_.effects_;
			addMiscAudioClips("misc_shield", effects.shield_, true);
			addMiscAudioClips("misc_explosion", effects.explosion_, false);
			
			audio.playOnAwake = false;
		}
	}

	private void Start() 
	{
	}

	/// <summary>
	/// After this, Update returns at its container checks until init loads the containers again.
	/// </summary>
	public void UnloadResources()
	{
		if(engine_sound_container_ != null) {
			engine_sound_container_.UnloadAudioClips();
			engine_sound_container_ = null;
		}

		if(bike_sound_container_ != null) {
			bike_sound_container_.UnloadAudioClips();
			bike_sound_container_ = null;
		}
	
		if(misc_sound_container_ != null) {
			misc_sound_container_.UnloadAudioClips();
			misc_sound_container_ = null;
		}
	}

	public void setSoundEffectsEnabled(bool v)
	{
		this.sound_effects_enabled_ = v;
	}
	
	/// <summary>
	/// A clip that is still waiting in the queue is rejected, so repeated triggers within the same
	/// frames do not stack up copies of one sound.
	/// </summary>
	private void playVehicleAudioSourceOneShot(AudioClip audio_clip, float volume, float pitch, int priority) 
	{
		// Put sounds into a queue so they don't override
		OneShot one_shot = new OneShot(audio_clip, volume, pitch, priority);
		if(!(pending_one_shot_audio_clips_.Contains(audio_clip))) {
			pending_one_shot_audio_clips_.Push(audio_clip);
			pending_one_shots_.Push(one_shot);
		}else{
			StaticDbg.__LOG("CLIP ALREADY PLAYING!!!");
		}
	}

	/// <summary>
	/// Sounds with a dedicated source restart on it with a freshly chosen random clip. That path
	/// uses asp_.priority_ instead of the priority argument. Other sounds are queued as one-shots.
	/// In both paths the volume is random between min_vol and vol, then scaled by the mixer: with
	/// 0.5 to 0.8 and a fully faded after-race factor of 0.14, the result is about 0.07 to 0.112.
	/// </summary>
	public void triggerSound(string name, float min_pitch, float max_pitch, float min_vol, float vol, int priority)
	{
		if(as_misc_.ContainsKey(name) && as_misc_[name] != null) {
			AudioSource tmp = as_misc_[name];
			tmp.minDistance = this.asp_.min_dist_;
			tmp.maxDistance = this.asp_.max_dist_;
			tmp.priority = this.asp_.priority_;
			tmp.dopplerLevel = this.asp_.doppler_level_;
			tmp.volume = UnityEngine.Random.Range(min_vol, vol);
			tmp.volume *= SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.main_vol_;
			tmp.pitch = UnityEngine.Random.Range(min_pitch, max_pitch);
			if(ac_misc_.ContainsKey(name)) {
				AudioClip[] tmp_c = ac_misc_[name];
				int rnd = UnityEngine.Random.Range(0, tmp_c.Length);
				tmp.clip = tmp_c[rnd];
			}
			SingletonManager.SoundTools.PlayAudioSource(tmp);
		}else{
			if(!ac_misc_.ContainsKey(name)) return;
			if(ac_misc_[name].Length <= 0) return;
			
			int rnd = UnityEngine.Random.Range(0, ac_misc_[name].Length);
			float rnd_vol = UnityEngine.Random.Range(min_vol, vol);
			if(rnd_vol > vol) rnd_vol = vol;
			rnd_vol *= SingletonManager.AudioMixer.vol_after_race_ * SingletonManager.AudioMixer.main_vol_;
			float rnd_pitch = UnityEngine.Random.Range(min_pitch, max_pitch);

			playVehicleAudioSourceOneShot(ac_misc_[name][rnd], rnd_vol, rnd_pitch, priority);
		}
	}

	/// <summary>
	/// Lowers each dedicated source by 0.1 per call. A subtraction below zero is stored by the
	/// AudioSource as 0, so the equality test stops it: for example 0.25, 0.15, 0.05, then 0 and
	/// Stop.
	/// </summary>
	private void resetVehicleSoundBehavior()
	{
		string name = "misc_act_shield";
		if(as_misc_.ContainsKey(name) && as_misc_[name] != null) {
			as_misc_[name].volume -= 0.1f;
			if(as_misc_[name].volume == 0) as_misc_[name].Stop();
		}

		name = "misc_backfire";
		if(as_misc_.ContainsKey(name) && as_misc_[name] != null) {
			as_misc_[name].volume -= 0.1f;
			if(as_misc_[name].volume == 0) as_misc_[name].Stop();
		}
	}

	/// <summary>
	/// While shield time remains, the loop starts and rises by 0.01 per frame to a cap of
	/// asp_.volume_ * vol_shield_ * vol_after_race_. With 1 * 0.426 * 1 it reaches 0.426 in about
	/// 43 frames. Afterwards it drops by 0.08 per frame and stops on the sixth frame.
	/// </summary>
	private void updateShieldEffect()
	{
		if(!as_misc_.ContainsKey("misc_shield")) return;
		if(as_misc_["misc_shield"] == null) return;;
		as_misc_["misc_shield"].priority = this.asp_.priority_;
		as_misc_["misc_shield"].minDistance = this.asp_.min_dist_;
		as_misc_["misc_shield"].maxDistance = this.asp_.max_dist_;
		as_misc_["misc_shield"].dopplerLevel = this.asp_.doppler_level_;

		if(slot_vehicle_.getShieldBoosterRemainingTime() < 1) {
			if(end_shield_boost_warning_ == false) {
				end_shield_boost_warning_ = true;
			}
		}else{
			end_shield_boost_warning_ = false;
		}
		
		if(slot_vehicle_.getShieldBoosterRemainingTime() > 0) {
			if(as_misc_["misc_shield"].isPlaying == false) {
				SingletonManager.SoundTools.PlayAudioSource(as_misc_["misc_shield"]);
			}
			
			float as_volume = as_misc_["misc_shield"].volume;
			as_misc_["misc_shield"].volume = as_volume += 0.01f;
			if(as_volume > this.asp_.volume_ * SingletonManager.AudioMixer.vol_shield_ * SingletonManager.AudioMixer.vol_after_race_) as_volume = this.asp_.volume_ * SingletonManager.AudioMixer.vol_shield_ * SingletonManager.AudioMixer.vol_after_race_;
			as_misc_["misc_shield"].volume = as_volume;
		}else{
			float as_volume = as_misc_["misc_shield"].volume;
			as_misc_["misc_shield"].volume = as_volume -= 0.08f;
			as_misc_["misc_shield"].volume = as_volume;
			if(as_volume <= 0.0f) {
				as_misc_["misc_shield"].Stop();
				as_volume = 0;
			}
		}
	}

	/// <summary>
	/// The integer Random.Range gives 0 to 99, so the trigger percentage is a direct chance: 40
	/// fires about 40% of the time, 100 always and 0 never. Priority 0 is the most important in
	/// Unity, which gives the player's backfire precedence over an AI vehicle's.
	/// </summary>
	public void triggerBackfire(bool is_decel_)
	{
		if(!use_backfire_) return;
		if(is_decel_ == true && !use_backfire_on_decel_) return;

		int priority = 0;
		if(slot_vehicle_.isAIControlled == true) {
			priority = 128;
		}
		
		int rnd = UnityEngine.Random.Range(0, 100);
		if(rnd < backfire_trigger_percentage_) {
			// Minimum and maximum volume are the same, so only the pitch (0.8 to 1.1) varies.
			float vol_backfire = this.asp_.volume_*SingletonManager.AudioMixer.vol_backfire_*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_after_race_;
			this.triggerSound("misc_backfire", 0.8f, 1.1f, vol_backfire, vol_backfire, priority);
		}
	}
	
	public int backfire_trigger_percentage_ = 40;
	public bool use_backfire_on_decel_ = false;
	public bool use_backfire_ = false;
	// ONLY USE FOR PLAYER
	private void updateTurboEffect()
	{
		if(!as_misc_.ContainsKey("misc_turbo_A") || !as_misc_.ContainsKey("misc_turbo_B")) return;
		if(as_misc_["misc_turbo_A"] == null || as_misc_["misc_turbo_B"] == null) return;
		
		float boost_remaining_warning = 1.0f;
		
		// Above one second left, both loops play. A loop that starts gets a random start pitch of
		// 0.75 to 0.92, and its volume rises by 0.03 per frame up to its cap. With asp_ volume 1,
		// shield factor 1, vol_turbo_loop_ 0.417 and after-race 1, the cap is 0.375 for A and
		// 0.2502 for B.
		if(slot_vehicle_.getNitroBoosterRemainingTime() > boost_remaining_warning) {
			end_boost_waring_ = false;
			
			if(!as_misc_["misc_turbo_A"].isPlaying) { 
				SingletonManager.SoundTools.PlayAudioSource(as_misc_["misc_turbo_A"]);
				turbo_A_start_pitch_ = UnityEngine.Random.Range(0.75f, 0.92f);
			}
			
			if(!as_misc_["misc_turbo_B"].isPlaying) { 
				SingletonManager.SoundTools.PlayAudioSource(as_misc_["misc_turbo_B"]);
				turbo_B_start_pitch_ = UnityEngine.Random.Range(0.75f, 0.92f);
			}

			float as_volume_a = as_misc_["misc_turbo_A"].volume;
			float as_volume_b = as_misc_["misc_turbo_B"].volume;
			as_volume_a += 0.03f;
			as_volume_b += 0.03f;
			
			float vol = SingletonManager.AudioMixer.vol_after_race_;
			if(as_volume_a > (this.asp_.volume_ - turbo_A_volume_reduce_)*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_turbo_loop_*vol) as_volume_a = (this.asp_.volume_ - turbo_A_volume_reduce_)*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_turbo_loop_*vol;
			if(as_volume_b > (this.asp_.volume_ - turbo_B_volume_reduce_)*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_turbo_loop_*vol) as_volume_b = (this.asp_.volume_ - turbo_B_volume_reduce_)*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_turbo_loop_*vol;

			as_misc_["misc_turbo_A"].volume = as_volume_a;
			as_misc_["misc_turbo_B"].volume = as_volume_b;
			
			/* Pitch change depending on boost remaining */
			float pitch_prozent = (slot_vehicle_.getNitroBoosterActiveTime() - slot_vehicle_.getNitroBoosterRemainingTime()) / slot_vehicle_.getNitroBoosterActiveTime();
			as_misc_["misc_turbo_A"].pitch = turbo_A_start_pitch_ + pitch_prozent;
			as_misc_["misc_turbo_B"].pitch = turbo_B_start_pitch_ + pitch_prozent;
		}else{
			// In the last second, the backfire and the turbo activation sound fire once, and then
			// the pitch of both loops falls by 0.01 per frame.
			if(end_boost_waring_ == false) {
				this.triggerBackfire(false);
				this.triggerSound("misc_act_turbo", 0.95f, 1.05f, 0.95f*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_turbo_activate_, 1.0f*slot_vehicle_.volume_shield_on_*SingletonManager.AudioMixer.vol_turbo_activate_, this.asp_.priority_);	
				end_boost_waring_ = true;
			}
			
			if(slot_vehicle_.getNitroBoosterRemainingTime() <= 0) {
				// Once the boost is over, A's volume falls by 0.03 per frame and B copies it, so
				// both fade out together. When the volume goes below zero, both stop and their
				// pitch returns to 1.
				float as_volume_a = as_misc_["misc_turbo_A"].volume;
				as_volume_a -= 0.03f;
				if(as_volume_a < 0.0f) {
					as_misc_["misc_turbo_A"].Stop();
					as_misc_["misc_turbo_A"].pitch = 1.0f;
					as_misc_["misc_turbo_B"].Stop();
					as_misc_["misc_turbo_B"].pitch = 1.0f;
					as_volume_a = 0;
				}
				as_misc_["misc_turbo_A"].volume = as_volume_a;
				as_misc_["misc_turbo_B"].volume = as_volume_a;
			}
			
			as_misc_["misc_turbo_B"].pitch -= 0.01f;
			as_misc_["misc_turbo_A"].pitch -= 0.01f;
		}
	}
	

	private void updateEffects()
	{
		updateShieldEffect();
		updateTurboEffect();
	}

	/// <summary>
	/// Copies the current asp_ values, including volume, onto every non-null dedicated source.
	/// </summary>
	private void setupAudioSources()
	{
		foreach(KeyValuePair<string, AudioSource> entry in this.as_misc_) {
			if(entry.Value == null) continue;
			entry.Value.minDistance = this.asp_.min_dist_;
			entry.Value.maxDistance = this.asp_.max_dist_;
			entry.Value.dopplerLevel = this.asp_.doppler_level_;
			entry.Value.priority = this.asp_.priority_;
			entry.Value.volume = this.asp_.volume_;
		}
	}

	/// <summary>
	/// Plays at most one queued sound per call, and only the newest. A top entry whose clip is not
	/// ready yet stays in place and holds back the older entries until it can play.
	/// </summary>
	private void processPendingAudio()
	{
		if(pending_one_shots_.Count > 0) {
			OneShot current_pending_one_shot = pending_one_shots_.Peek();
			AudioClip current_pending_audio_clip = pending_one_shot_audio_clips_.Peek();
			
			if(current_pending_one_shot != null && current_pending_one_shot.audio_clip_ != null) {
				if(current_pending_one_shot.audio_clip_.isReadyToPlay) {
					pending_one_shots_.Pop();
					pending_one_shot_audio_clips_.Pop();
					audio.pitch = current_pending_one_shot.pitch_;
					audio.volume = current_pending_one_shot.volume_;
					audio.minDistance = this.asp_.min_dist_;
					audio.maxDistance = this.asp_.max_dist_;
					audio.dopplerLevel = this.asp_.doppler_level_;
					audio.priority = current_pending_one_shot.priority_;
					
					audio.transform.parent = this.slot_vehicle_.transform;
					audio.transform.position = this.slot_vehicle_.transform.position;

					// The volume scale passed here is the request volume times the global sound
					// setting. PlayOneShot multiplies this scale by the source volume set above.
					audio.PlayOneShot(current_pending_one_shot.audio_clip_, current_pending_one_shot.volume_*SingletonManager.SoundTools.getSoundVolume());
				}
			}
		}

	}
	/// <summary>
	/// The start pitches are replaced with random values whenever a turbo loop starts. The
	/// reductions are taken off asp_.volume_ before the other factors when each loop's volume cap
	/// is computed.
	/// </summary>
	public float turbo_A_start_pitch_ = 0.9f;
	public float turbo_B_start_pitch_ = 0.9f;
	public float turbo_A_volume_reduce_ = 0.1f;
	public float turbo_B_volume_reduce_ = 0.4f;
	private void Update() 
	{
		if(vehicle_root_ == null || slot_vehicle_ == null) return;
		if(vehicle_root_.vehicle_description_.audio_desc_.is_bike_) {
			if(bike_sound_container_ == null || misc_sound_container_ == null) return;
		}else{
			if(engine_sound_container_ == null || misc_sound_container_ == null) return;
		} 
		
		// Taking the parameters from the vehicle each frame keeps distance, priority and volume up
		// to date in every method below.
		asp_ = slot_vehicle_.getAudioSourceParameters();
		
		// The queue is drained before the state checks, so queued sounds still play for AI,
		// eliminated or detached vehicles.
		processPendingAudio();

			if(!slot_vehicle_.isAIControlled) {
				updateEffects();
			}

		// No surprises - just remove audio soundbehaviour
		if(slot_vehicle_.isEliminated == true) {
			resetVehicleSoundBehavior();
			return;
		}
		
		// A detached vehicle fades out its dedicated backfire source through the reset, and its
		// detach tracking is reset.
		if(slot_vehicle_.current_state_ == CarState.DETACHED) {
			this.resetVehicleSoundBehavior();
			was_detached_ = true;
			update_couter_ = 0;

			return;
		}
	}
}
