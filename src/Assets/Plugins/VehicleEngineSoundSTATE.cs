/*
 * Drives a vehicle's engine audio from its motor simulation. Each frame Update copies distance,
 * volume and priority settings from the SlotVehicle, and returns early for eliminated, detached,
 * just-reattached and ghost cars; otherwise it runs updateHUMANControlled. While throttle is
 * applied, looping per-gear acceleration clips in active_acceleration_ are cross-faded. While
 * coasting, a one-shot deceleration clip for the current gear plays and hands over to a looping
 * state-6 clip near its end. Fades are fixed volume steps per call, so their speed follows the
 * frame rate. The flags acceleration_is_playing_ and deceleration_is_playing_ and old_gear_ decide
 * when a new clip starts, and Start must run before Update does any work.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class VehicleEngineSoundSTATE : MonoBehaviour 
{
	private bool sound_effects_enabled_;
	private bool setup_ai_sources_;
	private bool use_real_slotcar_audio_;

	public VehicleRoot vehicle_root_;

	public List<string> impact_sound_names_;

	/// <summary>
	/// Per-state acceleration sources. getAccelAudio_SourceWithRandomClip hands out these same
	/// entries, so each state has one shared source whose clip is swapped rather than a new source
	/// per start.
	/// </summary>
	private Dictionary<int, Audio_Source> accel_;
	private Dictionary<int, AudioClip[]> acceleration_audio_clips_;
	/// <summary>
	/// Sources currently audible or fading, keyed by state. An entry leaves this map once
	/// fadeOutAcceleration drives its volume to zero.
	/// </summary>
	private Dictionary<int, Audio_Source> active_acceleration_;

	/// <summary>
	/// Per-state deceleration sources, shared in the same way as accel_.
	/// </summary>
	private Dictionary<int, Audio_Source> decel_;
	private Dictionary<int, AudioClip[]> deceleration_audio_clips_;
	/// <summary>
	/// Deceleration sources currently audible or fading, keyed by state; state 6 is the looping
	/// clip the one-shot clips hand over to.
	/// </summary>
	private Dictionary<int, Audio_Source> active_deceleration_;

	private int accel_state_clip_number_; //for non-real slotcar      
	private int decel_state_clip_number_; //for non-real slotcar      

	public SlotVehicle slot_vehicle_;
	private bool deceleration_is_playing_;
	private bool acceleration_is_playing_;
	private bool play_real_slotcar_start_ = true;

	private int real_slotcar_sound_loop_number_ = -1;

	/// <summary>
	/// Counts updates since leaving DETACHED; Update stays silent until it reaches 10.
	/// </summary>
	private int update_couter_;

	/// <summary>
	/// State whose acceleration source is faded in: a gear from the motor simulation, 7 after the
	/// top-gear clip runs out, or 2–4 during the race intro.
	/// </summary>
	private int accel_state_;
	/// <summary>
	/// Gear whose one-shot deceleration clip plays. The -1 set in Start matches no entry, so the
	/// first coast goes straight to the state-6 loop.
	/// </summary>
	private int decel_state_;

	/// <summary>
	/// Inverse of the time left in a deceleration clip when the crossover to state 6 starts; 0
	/// means it has not been computed yet.
	/// </summary>
	private float idle_fade_time_;

	/// <summary>
	/// Gear seen on the previous update; a difference restarts acceleration on the new gear.
	/// </summary>
	private int old_gear_;

	/// <summary>
	/// Per-vehicle pitch, randomised in Start and applied to every engine source.
	/// </summary>
	private float engine_pitch_ = 1.0f;

	private bool end_shield_boost_warning_ = true;
	private bool end_boost_waring_ = true;

	public float slow_motion_pitch_ = 1.0f;

	/// <summary>
	/// Starts true, so the first ten updates after spawning are skipped just as after a reattach.
	/// </summary>
	private bool was_detached_ = true;

	/// <summary>
	/// Parameters applied to each new source. Update overwrites them from the SlotVehicle every
	/// frame; existing sources pick up changes through setupActiveSoundSources or
	/// setupAudioSources.
	/// </summary>
	public AudioSourceParameter asp_; 

	/// <summary>
	/// Loaded in init. An engine_type_ of _NONE makes updateHUMANControlled fade everything out.
	/// </summary>
	private VehicleEngineSoundContainer engine_sound_container_;
	
	/// <summary>
	/// Ignores a null source; the two setters below have no such guard.
	/// </summary>
	void setDopplerLevel( AudioSource tmp, float doppler_level ) 
	{
		if( tmp == null )
			return;
		
		tmp.dopplerLevel = doppler_level;
	}
	
	/// <summary>
	/// Pitch is reapplied together with the distance, so engine sources keep engine_pitch_.
	/// </summary>
	void setMinDistance( AudioSource tmp, float min_distance, bool is_engine ) 
	{ 
		tmp.minDistance = min_distance;  
		if( is_engine )
			tmp.pitch = engine_pitch_;
	}
	
	void setPriority( AudioSource tmp, int priority ) 
	{
		tmp.priority = priority;
	}

	/// <summary>
	/// Returns an Audio_Source with no AudioSource attached when the dictionary is null, lacks id
	/// or has no clips. Otherwise it adds a new AudioSource to this GameObject, holding one
	/// randomly chosen clip for id.
	/// </summary>
	Audio_Source createAudio_SourceWithRandomAudioClipFromInt( Dictionary< int, AudioClip[] > audio_clips, int id, bool loop, bool is_engine )
	{
		Audio_Source tmp = new Audio_Source();
		if( audio_clips == null )
			return tmp;
		
		if( audio_clips.ContainsKey( id ) == false )
			return tmp;

		if( audio_clips[id].Length <= 0 )
			return tmp;

		tmp.audio_source = gameObject.AddComponent<AudioSource>();
		// A component's transform is its GameObject's transform, so this parents and moves this
		// whole object to the vehicle. All sources therefore share one position.
		tmp.audio_source.transform.parent = slot_vehicle_.transform;
		tmp.audio_source.transform.position = slot_vehicle_.transform.position;
		// Random.Range with int arguments excludes the maximum: with 3 clips, num is 0, 1 or 2.
		int num = Random.Range( 0, audio_clips[id].Length ); 
		tmp.audio_source.clip = audio_clips[id][num];
		setupAudioSource( tmp.audio_source, asp_.min_dist_, asp_.max_dist_, asp_.priority_, asp_.doppler_level_, loop, is_engine );
		return tmp;
	}
	
	/// <summary>
	/// One source per clip, all configured alike; returns null for a null or empty array.
	/// </summary>
	AudioSource[] createAudioSources( AudioClip[] audio_clips, bool loop, bool is_engine ) 
	{ 
		if( audio_clips == null )
			return null;
		
		if( audio_clips.Length <= 0 )
			return null;

		int num = audio_clips.Length;
		
		AudioSource[] audio_source = new AudioSource[num];
		
        for( int i = 0; i < num; ++i ) 
		{
			audio_source[i] = gameObject.AddComponent<AudioSource>();
			audio_source[i].transform.parent = slot_vehicle_.transform;
			audio_source[i].transform.position = slot_vehicle_.transform.position;
            audio_source[i].clip = audio_clips[i];
			setupAudioSource( audio_source[i], asp_.min_dist_, asp_.max_dist_, asp_.priority_, asp_.doppler_level_, loop, is_engine );
		}
		
		return audio_source;
	}
	
	/// <summary>
	/// Same as the per-clip version but creates a single source holding one random clip.
	/// </summary>
	AudioSource createAudioSourceUsingRandomAudioClip( AudioClip[] audio_clips, bool loop, bool is_engine ) 
	{         
		if( audio_clips == null )
			return null;
		
		if( audio_clips.Length <= 0 )
			return null;
		
		int num = audio_clips.Length;
		int n = Random.Range( 0, num ); 
		
		AudioSource audio_source = new AudioSource();
		audio_source = gameObject.AddComponent< AudioSource >();
		audio_source.transform.parent = slot_vehicle_.transform;
		audio_source.transform.position = slot_vehicle_.transform.position;
        audio_source.clip = audio_clips[n];		
		setupAudioSource( audio_source, asp_.min_dist_, asp_.max_dist_, asp_.priority_, asp_.doppler_level_, loop, is_engine );
		
        return audio_source;	
	}	

    /// <summary>
    /// Dictionary-by-name variant of createAudioSources; returns null when the name is absent or
    /// has no clips.
    /// </summary>
    AudioSource[] createAudioSourcesFromAudioClips( Dictionary<string, AudioClip[]> audio_clips, string name, bool loop, bool is_engine ) 
	{
		if( audio_clips == null )
			return null;
		
		if( audio_clips.ContainsKey( name ) == false )
			return null;
		
		if( audio_clips[name].Length <= 0 )
			return null;
		
		int num = audio_clips[name].Length;
		
		AudioSource[] audio_source = new AudioSource[num];
		
		for( int i = 0; i < num; ++i ) 
		{
			audio_source[i] = gameObject.AddComponent<AudioSource>();
			audio_source[i].transform.parent = slot_vehicle_.transform;
			audio_source[i].transform.position = slot_vehicle_.transform.position;
            audio_source[i].clip = audio_clips[name][i];
			setupAudioSource( audio_source[i], asp_.min_dist_, asp_.max_dist_, asp_.priority_, asp_.doppler_level_, loop, is_engine );
		}
		
        return audio_source;
	}
	
	/// <summary>
	/// Dictionary-by-name variant returning a single source with a random clip for name.
	/// </summary>
	AudioSource createAudioSourceWithRandomAudioClip( Dictionary<string, AudioClip[]> audio_clips, string name, bool loop, bool is_engine ) 
	{         
		if( audio_clips == null )
			return null;
		
		if( audio_clips.ContainsKey( name ) == false )
			return null;
		
		if( audio_clips[name].Length <= 0 )
			return null;

	 	AudioSource audio_source = new AudioSource();
		audio_source = gameObject.AddComponent<AudioSource>();
		audio_source.transform.parent = slot_vehicle_.transform;
		audio_source.transform.position = slot_vehicle_.transform.position;
		int n = Random.Range( 0, audio_clips[name].Length ); 
        audio_source.clip = audio_clips[name][n];

		setupAudioSource( audio_source, asp_.min_dist_, asp_.max_dist_, asp_.priority_, asp_.doppler_level_, loop, is_engine );
		
        return audio_source;
	}

	/// <summary>
	/// Shared configuration for every created source. Logarithmic rolloff between min_dist and
	/// max_dist; pitch is set only for engine sources.
	/// </summary>
	public void setupAudioSource( AudioSource audio_source, float min_dist, float max_dist, int priority, float doppler_level, bool loop, bool is_engine ) 
	{
		audio_source.loop = loop;
        audio_source.rolloffMode = AudioRolloffMode.Logarithmic;
		audio_source.minDistance = min_dist;
		audio_source.maxDistance = max_dist;
		audio_source.priority = priority;
		audio_source.dopplerLevel = doppler_level;     
		// New sources start at asp_.volume_; startAcceleration later sets 0 before fading in.
		audio_source.volume = asp_.volume_;
		if( is_engine )
			audio_source.pitch = engine_pitch_;
		// playOnAwake is cleared and Stop called, so a new source stays silent until a fade-in or
		// SoundTools starts it.
		audio_source.playOnAwake = false;
		audio_source.Stop();
	}

	private bool is_eliminated_ = false;
	public bool isEliminated { get { return is_eliminated_; } set { is_eliminated_ = value; } }
	
	/// <summary>
	/// Needs slot_vehicle_ already set. It recreates asp_ and the clip and active dictionaries, so
	/// calling it again drops any tracked sources from those maps; the clip dictionaries start
	/// empty here.
	/// </summary>
	public void init() 
	{
		if( slot_vehicle_ == null )
			return;
	
		asp_ = new AudioSourceParameter();
		setup_ai_sources_ = false;
		acceleration_audio_clips_ = new Dictionary< int, AudioClip[] >();
		active_acceleration_ = new Dictionary<int, Audio_Source>();
		active_deceleration_ = new Dictionary<int, Audio_Source>();
		deceleration_audio_clips_ = new Dictionary< int, AudioClip[] >();

		// VehicleRoot is looked up on the vehicle's parent; without it no sound container is
		// loaded.
		vehicle_root_ = slot_vehicle_.transform.parent.GetComponent<VehicleRoot>();
		if( vehicle_root_ == null )
			return;

		// Loaded only once. Resources.Load returns null for a missing path, which leaves the
		// container null.
		if( engine_sound_container_ == null ) 
			engine_sound_container_ = ( VehicleEngineSoundContainer ) Resources.Load( vehicle_root_.vehicle_description_.audio_desc_.vehicle_engine_path_ );
		
		if( engine_sound_container_ == null ) 
			return;
	}
	
	// Use this for initialization
	void Start () 
	{
		// Must precede init, which returns early without a SlotVehicle.
		slot_vehicle_ = transform.parent.GetComponent<SlotVehicle>();
        init();

		// Float Random.Range includes both ends, giving a pitch from 0.8 to 1.2.
		engine_pitch_ = 1.0f + Random.Range( -0.2f, 0.2f ); 

        accel_state_ = 0; 
		decel_state_ = -1;

		// Marking deceleration as already playing means the first coast starts no one-shot clip.
		// Because decel_state_ -1 is not in active_deceleration_, the state-6 loop plays at 0.6
		// instead.
		deceleration_is_playing_ = true;
		acceleration_is_playing_ = false;	
	}
	
	public void setSoundEffectsEnabled( bool v ) 
	{
		sound_effects_enabled_ = v;
	}
	
	/// <summary>
	/// Throws if the name is missing. An empty array makes Random.Range return 0, which is then out
	/// of range, so callers must pass a name that has clips.
	/// </summary>
	AudioClip getRandomAudioClip( string audio_clip_name, Dictionary<string, AudioClip[]> audio_clip_dict ) 
	{
		AudioClip[] clips = audio_clip_dict[audio_clip_name];
		int n = Random.Range( 0, clips.Length );

		AudioClip clip = null;
		clip = clips[n];
		return clip;
	}
	
	void updateRealSlotcarSound() 
    {
    }

    /// <summary>
    /// One fade step per call. Repeated every frame, it silences sources at full volume in about
    /// ten frames. The flags match Start, so the next coast starts no new one-shot clip.
    /// </summary>
    void resetVehicleSoundBehavior() 
	{           
		fadeOutAcceleration( true );
		fadeOutDeceleration();
		deceleration_is_playing_ = true;
		acceleration_is_playing_ = false;
	}
	
	/// <summary>
	/// Adds 0.2 per call to the current deceleration source; from 0 it reaches 0.6 on the third
	/// call.
	/// </summary>
	void fadeInDeceleration() 
	{
		if( active_deceleration_ == null )
			return;

		if( active_deceleration_.ContainsKey( decel_state_ ) && active_deceleration_[decel_state_].audio_source != null ) {
			float volume = active_deceleration_[decel_state_].audio_source.volume;
			volume += 0.2f;
			active_deceleration_[decel_state_].audio_source.volume = volume;
		}
	}
	
	void fadeOutDeceleration() 
	{
	
		if( active_deceleration_ == null )
			return;

		// Keys are gathered and removed after the loop, because changing a Dictionary while
		// enumerating it throws InvalidOperationException.
		ArrayList keys_for_deletion = new ArrayList();
		
		foreach( KeyValuePair<int, Audio_Source> kvp in active_deceleration_ ) 
		{
			// Entries with a null source are skipped and so never removed.
			if( kvp.Value.audio_source == null ) 
				continue;
				
			float volume = kvp.Value.audio_source.volume;
			volume -= 0.1f;
			kvp.Value.audio_source.volume = volume;
			
			// Each call lowers volume by 0.1: from 0.8 it takes about eight calls to reach zero
			// and be stopped.
			if( volume <= 0.0f ) 
			{
				kvp.Value.audio_source.Stop();
				keys_for_deletion.Add( kvp.Key );
			}
		}
		
		for( int i = 0; i < keys_for_deletion.Count; ++i ) 
		{
			int n = ( int ) keys_for_deletion[i];
			active_deceleration_.Remove( n );
		}
		
		keys_for_deletion.Clear();
	}
	
	/// <summary>
	/// With fade_all false, the current accel_state_ is spared, so it can rise while the previous
	/// gear's source falls.
	/// </summary>
	void fadeOutAcceleration( bool fade_all ) 
	{		
		if( active_acceleration_ == null )
			return;

		ArrayList keys_for_deletion = new ArrayList();
		
		if( fade_all ) 
		{
			foreach( KeyValuePair<int, Audio_Source> kvp in active_acceleration_ ) 
			{        
				if( kvp.Value.audio_source == null )
					continue;
	
				float volume = kvp.Value.audio_source.volume;
				volume -= 0.1f;
				kvp.Value.audio_source.volume = volume;
				
				if( volume <= 0.0f ) 
				{
					kvp.Value.audio_source.Stop();
					keys_for_deletion.Add( kvp.Key );
				}
			}
		}	
		else
		{
			foreach( KeyValuePair<int, Audio_Source> kvp in active_acceleration_ ) 
			{        
				if( kvp.Value.audio_source == null ) 
					continue;
				
				if( accel_state_ == kvp.Key )
					continue;
					
				float volume = kvp.Value.audio_source.volume;
				volume -= 0.1f;
				kvp.Value.audio_source.volume = volume;
				
				if( volume <= 0.0f ) 
				{
					kvp.Value.audio_source.Stop();
					keys_for_deletion.Add( kvp.Key );
				}
			}
		}
		
		for( int i = 0; i < keys_for_deletion.Count; ++i ) 
		{
			int n = ( int ) keys_for_deletion[i];
			active_acceleration_.Remove( n );
		}
		
		keys_for_deletion.Clear();		
	}

	/// <summary>
	/// Starts the current state's source if it is silent, then raises it by 0.2 per call, capped at
	/// asp_.volume_. With volume_ 0.8, a source starting at 0 is full after four calls.
	/// </summary>
	void fadeInAcceleration() 
	{
		if( active_acceleration_ == null )
			return;

		if( active_acceleration_.ContainsKey( accel_state_ ) ) 
		{
			if( active_acceleration_[accel_state_].audio_source != null ) 
			{
	            if( active_acceleration_[accel_state_].audio_source.isPlaying == false ) 
					SingletonManager.SoundTools.PlayAudioSource( active_acceleration_[accel_state_].audio_source );

				float volume = active_acceleration_[accel_state_].audio_source.volume;
				
				float f = 0.2f;
				
				// State 7 ramps more slowly: with volume_ 0.8 it needs nine calls (8 × 0.095 =
				// 0.76, then capped).
				if( accel_state_ == 7 )
					f = 0.095f;
				
				volume += f;
				
				if( volume > asp_.volume_ )
					volume = asp_.volume_;
					
				active_acceleration_[accel_state_].audio_source.volume = volume;	
			}
		}
	}

	/// <summary>
	/// Returns the shared accel_ entry for state after giving it a random clip, the loop flag and,
	/// for engines, engine_pitch_. When clips or the entry are missing it returns a fresh
	/// Audio_Source, which callers test through audio_source != null.
	/// </summary>
	Audio_Source getAccelAudio_SourceWithRandomClip( int state, bool loop, bool is_engine )
	{
		Audio_Source tmp = new Audio_Source();
		
		if( acceleration_audio_clips_.ContainsKey( state ) == false )
			return tmp;

		// Drawn before the empty-array check. Random.Range(0, 0) returns 0, so nothing throws
		// before the length test returns.
		int num = Random.Range( 0, acceleration_audio_clips_[state].Length );	
		if( accel_.ContainsKey( state ) == false )
			return tmp;

		if( acceleration_audio_clips_[state].Length <= 0 )
			return tmp;
		
		accel_[state].audio_source.clip = acceleration_audio_clips_[state][num];		
		accel_[state].audio_source.loop = loop;
		if( is_engine )
			accel_[state].audio_source.pitch = engine_pitch_;
		return accel_[state];
	}
	
	/// <summary>
	/// Same lookup as the acceleration version, against decel_ and deceleration_audio_clips_.
	/// </summary>
	Audio_Source getDecelAudio_SourceWithRandomClip( int state, bool loop, bool is_engine )
	{
		Audio_Source tmp = new Audio_Source();
		
		if( deceleration_audio_clips_.ContainsKey( state ) == false )
			return tmp;

		int num = Random.Range( 0, deceleration_audio_clips_[state].Length );	
		if( decel_.ContainsKey( state ) == false )
			return tmp;

		if( deceleration_audio_clips_[state].Length <= 0 )
			return tmp;
		
		decel_[state].audio_source.clip = deceleration_audio_clips_[state][num];
		decel_[state].audio_source.loop = loop;
		if( is_engine )
			decel_[state].audio_source.pitch = engine_pitch_;

		return decel_[state];
	}

	/// <summary>
	/// Sets accel_state_ even when state has no clips, in which case fadeInAcceleration finds
	/// nothing to raise.
	/// </summary>
	void startAcceleration( int state ) 
	{
		accel_state_ = state;

		if( acceleration_audio_clips_.ContainsKey( state ) ) 
		{
			// Only states absent from active_acceleration_ are pulled from accel_. A state still
			// fading out is reused, not duplicated.
			if( active_acceleration_.ContainsKey( state ) == false ) 
			{
				Audio_Source a = getAccelAudio_SourceWithRandomClip( state, true, true );
				if( a.audio_source != null )
					active_acceleration_.Add( state, a );
			}
			else if( slot_vehicle_.isAIControlled == false ) 
			{
				int n = Random.Range( 0, acceleration_audio_clips_[state].Length );	
				active_acceleration_[state].audio_source.clip = acceleration_audio_clips_[state][n];
			}

			if( active_acceleration_.ContainsKey( state ) ) 
			{
				// Rewinding and muting makes every start a fresh fade-in from zero.
				active_acceleration_[state].audio_source.time = 0.0f;
				active_acceleration_[state].audio_source.volume = 0.0f;
			}
		}		
	}

	public bool update_engine_sound_;
	public bool updateEngineSound { get { return update_engine_sound_; } set { update_engine_sound_ = value; } }
	
	/// <summary>
	/// Runs every frame for AI and human cars alike. Throttle (go_factor_ above 0 with cornering
	/// assist off) selects the acceleration branch; anything else selects coasting.
	/// </summary>
	void updateHUMANControlled() 
	{
		if( updateEngineSound == false || engine_sound_container_.engine_type_ == EngineType._NONE ) 
		{
			fadeOutAcceleration( true );
			fadeOutDeceleration();
			return;
		}
		
		if( slot_vehicle_.go_factor_ > 0.0f && slot_vehicle_.isCorneringAssistActive == false ) 
		{
			deceleration_is_playing_ = false;
				
			// At the top gear, once less than 0.3 s of the looping clip remains, control moves to
			// state 7. Its clip then fades in while the top-gear clip fades out, and accel_state_
			// stays 7 until the gear changes, since this test then fails.
			if( accel_state_ == slot_vehicle_.motor_simulation_.getNumGears() && acceleration_audio_clips_.ContainsKey( accel_state_ ) ) 
			{
				if( active_acceleration_.ContainsKey( accel_state_ ) == false ) 
				{
					Audio_Source a = getAccelAudio_SourceWithRandomClip( accel_state_, true, true );
					if( a.audio_source != null )
						active_acceleration_.Add( accel_state_, a );
				}
				
				if( active_acceleration_.ContainsKey( accel_state_ ) ) 
				{
					float length = active_acceleration_[accel_state_].audio_source.clip.length;
					float time = active_acceleration_[accel_state_].audio_source.time;

					if( length - time < 0.3f ) 	
						startAcceleration( 7 );	
				}
			}
			
			// A gear change since the last update restarts acceleration on the new gear;
			// fadeOutAcceleration(false) then lowers the old one.
			if( acceleration_is_playing_ && slot_vehicle_.motor_simulation_.getCurrentGear() != old_gear_ ) 
			{
				startAcceleration( slot_vehicle_.motor_simulation_.getCurrentGear() );
			} 
			
			if( acceleration_is_playing_ == false ) 
			{
				acceleration_is_playing_ = true;
	            startAcceleration( slot_vehicle_.motor_simulation_.getCurrentGear() );
			}
			
			// All three fades run on every throttle frame: the current state rises while other
			// acceleration states and any deceleration fall.
			fadeInAcceleration();			
			fadeOutAcceleration( false );
			fadeOutDeceleration();
			
			old_gear_ = slot_vehicle_.motor_simulation_.getCurrentGear();
		}
		else 
		{
			old_gear_ = -1;
			
			acceleration_is_playing_ = false;
			fadeOutAcceleration( true );
	
			// First coasting frame only: the current gear's one-shot clip is started muted and
			// raised by fadeInDeceleration at 0.2 per frame.
			if( deceleration_is_playing_ == false ) 
			{
				deceleration_is_playing_ = true;
				decel_state_ = slot_vehicle_.motor_simulation_.getCurrentGear();
			
				if( active_deceleration_.ContainsKey( decel_state_ ) == false ) 
				{
					Audio_Source a = getDecelAudio_SourceWithRandomClip( decel_state_, false, true );
					if( a.audio_source != null )
						active_deceleration_.Add( decel_state_, a );
				}
					
				if( active_deceleration_.ContainsKey( decel_state_ ) && active_deceleration_[decel_state_].audio_source != null ) 
				{
					active_deceleration_[decel_state_].audio_source.volume = 0.0f;
					SingletonManager.SoundTools.PlayAudioSource( active_deceleration_[decel_state_].audio_source );
				}
			}
			
			if( active_deceleration_.ContainsKey( decel_state_ ) ) 
			{
				if( active_deceleration_[decel_state_].audio_source == null )
					return;

				float length = active_deceleration_[decel_state_].audio_source.clip.length;
				float time = active_deceleration_[decel_state_].audio_source.time;
								
				// In the last 0.5 s the one-shot clip hands over to the state-6 loop. With 0.4 s
				// left on first entry, idle_fade_time_ becomes 2.5. At 0.2 s left the deceleration
				// volume is 0.5 and state 6 gets 0.1; at 0 s they reach 0 and 0.6.
				if( length - time < 0.5f ) 
				{
					// Computed on the first crossover while the field is still 0, then kept for
					// later crossovers.
					if( idle_fade_time_ == 0.0f ) 
						idle_fade_time_ = 1.0f/( length-time );

					if( active_deceleration_.ContainsKey( 6 ) == false ) 
					{
						Audio_Source a = getDecelAudio_SourceWithRandomClip( 6, true, true );
						if( a.audio_source != null )
							active_deceleration_.Add( 6, a );
					}
					
	                if( active_deceleration_[6].audio_source != null ) 
					{
						if( active_deceleration_[6].audio_source.isPlaying == false ) 
							SingletonManager.SoundTools.PlayAudioSource( active_deceleration_[6].audio_source );
						active_deceleration_[6].audio_source.volume = 0.6f - (length-time)*idle_fade_time_;
					}
					
					active_deceleration_[decel_state_].audio_source.volume = ( length - time )*idle_fade_time_;
					
					// Once its volume reaches zero the entry leaves active_deceleration_, and
					// later frames take the branch below.
					if( active_deceleration_[decel_state_].audio_source.volume <= 0.0f )
						active_deceleration_.Remove( decel_state_ );	
				}
			}
			else 
			{
				// No one-shot clip is tracked, so the state-6 loop is held at a fixed 0.6.
				if( active_deceleration_.ContainsKey( 6 ) == false ) 
				{
					Audio_Source a = getDecelAudio_SourceWithRandomClip( 6, true, true );
					if( a.audio_source != null )
						active_deceleration_.Add( 6, a );
				}
				
				if( active_deceleration_.ContainsKey( 6 ) ) 
				{
					if( active_deceleration_[6].audio_source.isPlaying == false ) 
						SingletonManager.SoundTools.PlayAudioSource( active_deceleration_[6].audio_source );
				    active_deceleration_[6].audio_source.volume = 0.6f;
				}
			}
			
			// Runs after the crossover sets its volume, so the deceleration source ends the frame
			// 0.2 above the computed value.
			fadeInDeceleration();
		}
		
		// Runs after both branches, so while coasting old_gear_ ends as the current gear rather
		// than -1.
		old_gear_ = slot_vehicle_.motor_simulation_.getCurrentGear();
	}
	
	/// <summary>
	/// Pushes current asp_ distance, priority and doppler settings into sources in the active maps,
	/// leaving volume to the fades.
	/// </summary>
	void setupActiveSoundSources() 
	{
		if( active_acceleration_ != null ) 
		{
			foreach( KeyValuePair< int, Audio_Source > kvp in active_acceleration_ ) 
			{
				if( kvp.Value.audio_source != null ) 
				{
					if( kvp.Value.audio_source == null ) 
					{
		                StaticDbg.__LOG( "active_acceleration_ " + kvp.Key );
						continue;
					}

					kvp.Value.audio_source.minDistance = asp_.min_dist_;
					kvp.Value.audio_source.maxDistance = asp_.max_dist_;
					kvp.Value.audio_source.priority = asp_.priority_;
					kvp.Value.audio_source.dopplerLevel = asp_.doppler_level_;
				}
			}
		}
		
		if( active_deceleration_ != null ) 
		{
			foreach( KeyValuePair<int, Audio_Source> kvp in active_deceleration_ ) 
			{
				if( kvp.Value.audio_source != null ) 
				{
					if( kvp.Value.audio_source == null ) 
					{
		                StaticDbg.__LOG( "active_deceleration_ " + kvp.Key );
						continue;
					}

					kvp.Value.audio_source.minDistance = asp_.min_dist_;
					kvp.Value.audio_source.maxDistance = asp_.max_dist_;
					kvp.Value.audio_source.priority = asp_.priority_;
					kvp.Value.audio_source.dopplerLevel = asp_.doppler_level_;
				}
			}
		}
	}

	/// <summary>
	/// Applies asp_ to every source in decel_ and accel_, including volume. A missing decel_ source
	/// is logged as an error, while a missing accel_ one is skipped silently.
	/// </summary>
	void setupAudioSources() 
	{
		foreach( KeyValuePair< int, Audio_Source > kvp in decel_ ) 
		{
			if( kvp.Value.audio_source == null ) 
			{
				Debug.LogError("setupAudioSources() - decel_ " + kvp.Key + " not valid!");
				continue;
			}
			
			kvp.Value.audio_source.minDistance = asp_.min_dist_;
			kvp.Value.audio_source.maxDistance = asp_.max_dist_;
			kvp.Value.audio_source.dopplerLevel = asp_.doppler_level_;
			kvp.Value.audio_source.priority = asp_.priority_;
			kvp.Value.audio_source.volume = asp_.volume_;
		}
	
		foreach( KeyValuePair< int, Audio_Source > kvp in accel_ ) 
		{
			if( kvp.Value.audio_source == null ) 
				continue;
			
			kvp.Value.audio_source.minDistance = asp_.min_dist_;
			kvp.Value.audio_source.maxDistance = asp_.max_dist_;
			kvp.Value.audio_source.dopplerLevel = asp_.doppler_level_;
			kvp.Value.audio_source.priority = asp_.priority_;
			kvp.Value.audio_source.volume = asp_.volume_;
		}
	}

	private bool race_intro_sound_enabled_;
	public bool enableRaceIntroSound { get { return race_intro_sound_enabled_; } set { race_intro_sound_enabled_ = value; } }

	public void setRaceIntroSoundEnabled() 
	{
		race_intro_sound_enabled_ = true;
	} 
	
	private float update_race_start_time_;
	private bool update_race_intro_started_;
		
	/// <summary>
	/// Mirrors updateHUMANControlled, with accel_state_ standing in for the motor gear. On the
	/// first call with the intro enabled it picks state 2, 3 or 4 (the int maximum 5 is excluded)
	/// and revs for 0.8 s; after that the coasting branch takes over.
	/// </summary>
	public void updateRaceIntro() 
	{
		bool use_engine_sound = true;
		
		if( update_race_intro_started_ == false && race_intro_sound_enabled_ ) 
		{
			accel_state_ = Random.Range( 2, 5 );
			update_race_start_time_ = Time.time + 0.8f;
			update_race_intro_started_ = true;
		}
		
		// With the intro disabled, the condition below also fails, so the coasting branch runs.
		if( update_race_start_time_ < Time.time && race_intro_sound_enabled_ )
			use_engine_sound = false;
		
		if( use_engine_sound && race_intro_sound_enabled_ ) 
		{

			deceleration_is_playing_ = false;
				
			// Unlike the human path, the handover to state 7 is tested at state 6.
			if( accel_state_ == 6 && acceleration_audio_clips_.ContainsKey( accel_state_ ) ) 
			{
				if( active_acceleration_.ContainsKey( accel_state_ ) == false ) 
				{
					Audio_Source a = getAccelAudio_SourceWithRandomClip( accel_state_, true, true );
					if( a.audio_source != null )
						active_acceleration_.Add( accel_state_, a );
				}
				
				if( active_acceleration_.ContainsKey( accel_state_ ) ) 
				{
					float length = active_acceleration_[accel_state_].audio_source.clip.length;
					float time = active_acceleration_[accel_state_].audio_source.time;
					
					if( length - time < 0.3f ) 	
						startAcceleration( 7 );	
				}
			}
			
			if( acceleration_is_playing_ && accel_state_ != old_gear_ ) 
			{
				startAcceleration( accel_state_ );
			}
			
			if( acceleration_is_playing_ == false ) 
			{
				acceleration_is_playing_ = true;
	            startAcceleration( accel_state_ );
			}
			
			fadeInAcceleration();
			fadeOutAcceleration( false );
			fadeOutDeceleration();
			
			old_gear_ = accel_state_;
		}
		else 
		{
			old_gear_ = -1;
			
			acceleration_is_playing_ = false;
			fadeOutAcceleration( true );
	
			if( deceleration_is_playing_ == false ) 
			{
				deceleration_is_playing_ = true;
				// Coasting uses the intro's chosen state as its gear.
				decel_state_ = accel_state_;
			
				if( active_deceleration_.ContainsKey( decel_state_ ) == false  ) 
				{
					Audio_Source a = getDecelAudio_SourceWithRandomClip( decel_state_, false, true );
					if( a.audio_source != null )
						active_deceleration_.Add( decel_state_, a );
				}
					
				if( active_deceleration_.ContainsKey( decel_state_ ) && active_deceleration_[decel_state_].audio_source != null ) 
				{
					active_deceleration_[decel_state_].audio_source.volume = 0.0f;
					SingletonManager.SoundTools.PlayAudioSource( active_deceleration_[decel_state_].audio_source );
				}
			}
			
			if( active_deceleration_.ContainsKey(decel_state_) ) 
			{
				if( active_deceleration_[decel_state_].audio_source == null )
					return;

				float length = active_deceleration_[decel_state_].audio_source.clip.length;
				float time = active_deceleration_[decel_state_].audio_source.time;
				
				if( length - time < 0.5f ) 
				{
					if( idle_fade_time_ == 0.0f ) 
						idle_fade_time_ = 1.0f/( length-time );
	
					if( active_deceleration_.ContainsKey(6) == false ) 
					{
						Audio_Source a = getDecelAudio_SourceWithRandomClip( 6, true, true );
						if( a.audio_source != null )
							active_deceleration_.Add( 6, a );
					}
					
	                if( active_deceleration_[6].audio_source != null ) 
					{
	                    if( active_deceleration_[6].audio_source.isPlaying == false ) 
							SingletonManager.SoundTools.PlayAudioSource( active_deceleration_[6].audio_source );
						active_deceleration_[6].audio_source.volume = 0.6f - (length-time)*idle_fade_time_;
					}

					active_deceleration_[decel_state_].audio_source.volume = ( length - time )*idle_fade_time_; 

					if( active_deceleration_[decel_state_].audio_source.volume <= 0.0f )
						active_deceleration_.Remove( decel_state_ );

				}
			}
			else 
			{
				if( active_deceleration_.ContainsKey(6) == false ) 
				{
					Audio_Source a = getDecelAudio_SourceWithRandomClip( 6, true, true );
					if( a.audio_source != null )
						active_deceleration_.Add( 6, a );
				}
				
				if( active_deceleration_.ContainsKey(6) ) 
				{
	                if( active_deceleration_[6].audio_source.isPlaying == false ) 
						SingletonManager.SoundTools.PlayAudioSource( active_deceleration_[6].audio_source );
				    active_deceleration_[6].audio_source.volume = 0.6f;
				}
			}
			
			fadeInDeceleration();
		}
		
		old_gear_ = accel_state_;
	}
	
	void Update() 
	{
		if( slot_vehicle_ == null )
			return;

		// Copied every frame. Existing sources receive these values only through the setup methods
		// above.
		asp_.min_dist_ = slot_vehicle_.getAudioSourceParameters().min_dist_;
		asp_.max_dist_ = slot_vehicle_.getAudioSourceParameters().max_dist_;
		asp_.doppler_level_ = slot_vehicle_.getAudioSourceParameters().doppler_level_;
		asp_.volume_ = slot_vehicle_.getAudioSourceParameters().volume_;
		asp_.priority_ = slot_vehicle_.getAudioSourceParameters().priority_;

		// Eliminated cars fade out every frame and skip the detach bookkeeping.
		if( is_eliminated_ ) {
        	resetVehicleSoundBehavior();
			return;
		}

		if( slot_vehicle_.current_state_ == CarState.DETACHED ) {
        	resetVehicleSoundBehavior();
			was_detached_ = true;
			update_couter_ = 0;
			return;
		}

		// After a detach, ten updates are skipped: calls with the counter at 0 through 9 return,
		// and the eleventh continues.
		if( was_detached_ ) {
			if( update_couter_ < 10 ) {
				++update_couter_;
				return;
			}	
			was_detached_ = false;
		}

		// Ghost cars are faded out only in time-trial mode; in other modes their sources are left
		// as they were.
		if( slot_vehicle_.isGhostControlled ) {
        	if( SingletonManager.GameScene.gamemode_.type_ == GameModeTypes.TIME_TRIAL )
        		resetVehicleSoundBehavior();
			return;
		}

		// Both branches end in the same update; human cars call updateRealSlotcarSound first.
		if( slot_vehicle_.isAIControlled ) {
			updateHUMANControlled();
		}	
		else {
        	updateRealSlotcarSound();
			updateHUMANControlled();
		}	
	}
}
