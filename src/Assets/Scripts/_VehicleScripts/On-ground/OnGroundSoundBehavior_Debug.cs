/*
 * Drives a vehicle's ground-contact and drift sounds every frame. init must run before Update: it
 * finds the parent SlotVehicle and its VehicleRoot, loads the vehicle's
 * VehicleOnGroundSoundContainer, and creates a looping, silent AudioSource for each surface
 * material for rolling and for drifting. These are kept in two dictionaries keyed by
 * SoundMaterialID. Update takes the current material from the track section under the vehicle, or
 * the crash material while detached. It fades that material's loop in and every other loop out,
 * scaling pitch and volume by speed. Short one-shots play on the required AudioSource when a
 * material is entered or a drift starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The component's own AudioSource, reached through audio, plays only one-shots; the looping sounds
/// live on AudioSources added in init.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class OnGroundSoundBehavior_Debug : MonoBehaviour
{
	/// <summary>
	/// Per-material drift sound: a looping source plus start clips, one of which is picked at
	/// random and played once whenever a drift begins from silence.
	/// </summary>
	public class DriftDefine
	{
		public Audio_Source		as_drift_ground_;
		public AudioClip[]		ac_drift_start_;
	}

	/// <summary>
	/// A material gets an entry only when its clips produced an AudioSource, so lookups must go
	/// through ContainsKey or iteration.
	/// </summary>
	private Dictionary< SoundMaterialID, Audio_Source_OnGround >	on_ground_;
	private Dictionary< SoundMaterialID, DriftDefine >				drift_;

	private SlotVehicle					slot_vehicle_;
	private VehicleRoot					vehicle_root_;

	/// <summary>
	/// Refreshed from the SlotVehicle at the start of every Update; sources created in init get
	/// whatever a new AudioSourceParameter holds.
	/// </summary>
	private AudioSourceParameter		asp_;

	public	SoundMaterialID				sm_id_;

	/// <summary>
	/// Per-frame volume steps for the ground loops; fade_out_step_ is also used when a drift loop's
	/// material is no longer current.
	/// </summary>
	public	float						fade_in_step_	=	0.2f;
	public	float						fade_out_step_	=	0.05f;

	private Stack< AudioClip >			pending_audio_clips_	=	new Stack< AudioClip >( 10 );
	private Stack< float >				oneshot_volume_stack_	=	new Stack< float >( 10 );

	/// <summary>
	/// Starts true, so ground loops stay silent until the vehicle has been out of the DETACHED
	/// state for more than ten Update calls; set again whenever the vehicle is DETACHED.
	/// </summary>
	public	bool						was_detached_			=	true;
	private bool						jump_					=	false;


	/// <summary>
	/// Counts Update calls since the vehicle left DETACHED; it is reset only when it passes 10, not
	/// when the vehicle detaches again.
	/// </summary>
	public	int							frame_counter_			=	0;

	VehicleOnGroundSoundContainer		onground_sound_container_;


	// properties
	private	bool						use_cornering_assist_	=	false;
	/// <summary>
	/// When true, drift sounds also play while the vehicle is simply attached to the track, and
	/// drift fade-in uses a fixed 0.2 step.
	/// </summary>
	public	bool						useCorneringAssist
	{
		get
		{
			return use_cornering_assist_;
		}
		set
		{
			use_cornering_assist_	=	value;
		}
	}

	// Use this for initialization
	void Start ()
	{
	}

	/// <summary>
	/// Each early return leaves both dictionaries empty, so no loops are created. Every material
	/// gets its own AudioSource component on this object, so calling init again adds a further set.
	/// </summary>
	public void init()
	{
		asp_		=	new AudioSourceParameter();
		// at the beginning, we only initialize the dictionaries
		// the audio sources are created when needed
		on_ground_	= new Dictionary< SoundMaterialID, Audio_Source_OnGround >();
		drift_		= new Dictionary< SoundMaterialID, DriftDefine >();

		// try to get the slot vehicle
		slot_vehicle_	=	transform.parent.GetComponent< SlotVehicle >();
		if ( slot_vehicle_ == null )
		{
			return;
		}

		vehicle_root_	=	slot_vehicle_.transform.parent.GetComponent< VehicleRoot >();
		if ( vehicle_root_ == null )
		{
			return;
		}

		// sound container
		if ( onground_sound_container_ == null )
		{
			// load onground_sound_container
			onground_sound_container_	=	(VehicleOnGroundSoundContainer) Resources.Load( vehicle_root_.vehicle_description_.audio_desc_.onground_sound_container_path_ );

		}

		// early out
		if ( onground_sound_container_ == null )
		{
			return;
		}
		// cache onground and drift
		Drift			d	=	onground_sound_container_.drift_;
		OnGround		og	=	onground_sound_container_.on_ground_;

		// drift
		DriftDefine dd		=	createDriftDefine
								(
									d.drift_on_tarmac_.ac_drift_,
									d.drift_on_tarmac_.ac_drift_start_
								);
		if
		(
			dd						!=	null &&
			dd.as_drift_ground_		!=	null &&
			dd.as_drift_ground_.audio_source	!=	null
		)
		{
			drift_.Add( SoundMaterialID.SM_TARMAC, dd );
		}
		dd					=	createDriftDefine
								(
									d.drift_on_dust_.ac_drift_,
									d.drift_on_dust_.ac_drift_start_
								);
		if
		(
			dd						!=	null &&
			dd.as_drift_ground_		!=	null &&
			dd.as_drift_ground_.audio_source	!=	null
		)
		{
			drift_.Add( SoundMaterialID.SM_DUST, dd );
		}
		dd					=	createDriftDefine
								(
									d.drift_on_gravel_.ac_drift_,
									d.drift_on_gravel_.ac_drift_start_
								);
		if
		(
			dd						!=	null &&
			dd.as_drift_ground_		!=	null &&
			dd.as_drift_ground_.audio_source	!=	null
		)
		{
			drift_.Add( SoundMaterialID.SM_GRAVEL, dd );
		}
		dd					=	createDriftDefine
								(
									d.drift_on_metal_.ac_drift_,
									d.drift_on_metal_.ac_drift_start_
								);
		if
		(
			dd						!=	null &&
			dd.as_drift_ground_		!=	null &&
			dd.as_drift_ground_.audio_source	!=	null
		)
		{
			drift_.Add( SoundMaterialID.SM_METAL, dd );
		}
		dd					=	createDriftDefine
								(
									d.drift_on_default_.ac_drift_,
									d.drift_on_default_.ac_drift_start_
								);
		if
		(
			dd						!=	null &&
			dd.as_drift_ground_		!=	null &&
			dd.as_drift_ground_.audio_source	!=	null
		)
		{
			drift_.Add( SoundMaterialID.SM_DEFAULT, dd );
		}

		// on ground
		Audio_Source_OnGround	aso	=	createAudioSourceOnGround
		(
			og.on_default_,
			true
		);
		// Rolling sounds also cover wood and crash; the crash loop is scaled by dust particles in
		// Update rather than by speed.
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_DEFAULT, aso );
		}
		aso		=	createAudioSourceOnGround
		(
			og.on_tarmac_,
			true
		);
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_TARMAC, aso );
		}
		aso		=	createAudioSourceOnGround
		(
			og.on_dust_,
			true
		);
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_DUST, aso );
		}
		aso		=	createAudioSourceOnGround
		(
			og.on_gravel_,
			true
		);
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_GRAVEL, aso );
		}
		aso		=	createAudioSourceOnGround
		(
			og.on_wood_,
			true
		);
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_WOOD, aso );
		}
		aso		=	createAudioSourceOnGround
		(
			og.on_metal_,
			true
		);
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_METAL, aso );
		}
		aso		=	createAudioSourceOnGround
		(
			og.on_crash_,
			true
		);
		if ( aso != null && aso.audio_source != null )
		{
			on_ground_.Add( SoundMaterialID.SM_CRASH, aso );
		}
	}

	/// <summary>
	/// The drift loop clip is chosen once, at random, from ac_drift; the start clips are kept whole
	/// and picked from at each drift start.
	/// </summary>
	private DriftDefine createDriftDefine( AudioClip[] ac_drift, AudioClip[] ac_drift_start )
	{
		DriftDefine dd					=	new DriftDefine();

		dd.as_drift_ground_				=	createAudioSourceWithRandomAudioClip( ac_drift, true );
		dd.ac_drift_start_				=	ac_drift_start;

		return dd;
	}

	/// <summary>
	/// Returns null for an empty clip array. Otherwise the source is added to this game object,
	/// stopped, silent and not playing on awake, and gets the current asp_ distance, priority and
	/// doppler values.
	/// </summary>
	private Audio_Source createAudioSourceWithRandomAudioClip( AudioClip[] audio_clips, bool loop )
	{
		// early out
		if ( audio_clips.Length == 0 )
		{
			return null;
		}

		// create the audio source
		Audio_Source	a_source	=	new Audio_Source();

		// volume at audiosource creation = off
		a_source.volume					=	0.0f;

		// new audiosource
		a_source.audio_source			=	gameObject.AddComponent< AudioSource >();

		// set position
		a_source.audio_source.transform.parent	=	slot_vehicle_.transform;
		// The AudioSource shares this game object's transform, so these lines set this object's
		// parent and position to the SlotVehicle's.
		a_source.audio_source.transform.position =	slot_vehicle_.transform.position;

		// clip
		int index						=	Random.Range( 0, audio_clips.Length );
		// Random.Range with int bounds excludes the upper one, so index is always a valid position
		// in audio_clips.
		a_source.audio_source.clip		=	audio_clips[ index ];


		a_source.audio_source.loop		=	loop;
		a_source.audio_source.playOnAwake = false;
		a_source.audio_source.Stop();

		a_source.audio_source.volume	=	0.0f;

		// set min_dist, max_dist, priority, doppler
		setupAudioSource(
					a_source.audio_source,
					asp_.min_dist_,
					asp_.max_dist_,
					asp_.priority_,
					asp_.doppler_level_ );

		return (a_source);
	}

	/// <summary>
	/// Returns null for null params or no clips. Besides the looping source, it copies the
	/// material's pitch range and on-enter clips. Unlike the drift source, playOnAwake is not
	/// changed here.
	/// </summary>
	private Audio_Source_OnGround createAudioSourceOnGround( OnGroundParams og_params, bool loop )
	{
		// early out
		if ( og_params == null )
		{
			return ( null );
		}

		// early out: no audioclips specified
		if ( og_params.audio_clips_.Length <= 0 )
		{
			return (null);
		}

		// create the audio source
		Audio_Source_OnGround	a_source	=	new Audio_Source_OnGround();

		// volume at audiosource creation = off
		a_source.volume					=	0.0f;
		a_source.min_pitch				=	og_params.min_pitch_;
		a_source.max_pitch				=	og_params.max_pitch_;

		// new audiosource
		a_source.audio_source			=	gameObject.AddComponent< AudioSource >();

		// set position
		a_source.audio_source.transform.parent	=	slot_vehicle_.transform;
		a_source.audio_source.transform.position =	slot_vehicle_.transform.position;

		// clip
		int index						=	Random.Range( 0, og_params.audio_clips_.Length );
		a_source.audio_source.clip		=	og_params.audio_clips_[ index ];

		a_source.audio_source.loop		=	loop;
		a_source.audio_source.volume	=	0.0f;


		// set min_dist, max_dist, priority, doppler
		setupAudioSource(
					a_source.audio_source,
					asp_.min_dist_,
					asp_.max_dist_,
					asp_.priority_,
					asp_.doppler_level_ );

		a_source.ac_on_enter_			=	og_params.audio_clips_on_enter_;

		return (a_source);
	}

	/// <summary>
	/// Called with the latest asp_ values both at creation and every frame, so changes to the
	/// vehicle's audio parameters reach all sources; a null source is ignored.
	/// </summary>
	void setupAudioSource( AudioSource audio_source, float min_dist, float max_dist, int priority, float doppler_level )
	{
		if ( audio_source == null )
		{
			return;
		}
		
		audio_source.minDistance	=	min_dist;
		audio_source.maxDistance	=	max_dist;
		audio_source.dopplerLevel	=	doppler_level;

		audio_source.priority		=	priority;
	}

	/// <summary>
	/// Advances one drift loop by one frame. Pitch limits and fade steps are read from the tarmac
	/// drift entry whatever sm_type is. A material that is not current fades out by fade_out_step_
	/// and stops once it reaches zero.
	/// </summary>
	private	void updateOnGroundDrift( SoundMaterialID sm_type, 	bool valid_material )
	{
		// early out
		if ( drift_.ContainsKey( sm_type ) == false )
		{
			return;
		}

		// variables
		float			pitch_max			=	onground_sound_container_.drift_.drift_on_tarmac_.drift_pitch_max_;
		float			pitch_min			=	onground_sound_container_.drift_.drift_on_tarmac_.drift_pitch_min_;
		float			fade_out_step		=	onground_sound_container_.drift_.drift_on_tarmac_.drift_fade_out_step_;
		float			fade_in_step		=	onground_sound_container_.drift_.drift_on_tarmac_.drift_fade_in_step_;

		// Cornering assist overrides the configured fade-in with 0.2 per frame.
		if ( useCorneringAssist == true )
		{
			fade_in_step	=	0.2f;
		}

		Audio_Source	drift_source		=	drift_[ sm_type ].as_drift_ground_;

		// when not valid material --> fadeout drift
		if ( valid_material == false )
		{
			drift_source.volume	-=	fade_out_step_;
			if ( drift_source.volume < 0.0f )
			{
				drift_source.volume	=	0.0f;
			}

			drift_source.audio_source.volume	=	drift_source.volume;
			if ( drift_source.audio_source.volume  <= 0.0f )
			{
				drift_source.audio_source.Stop();
			}
			
			return;
		}

		if ( slot_vehicle_.getIsDrifting() == true || ( useCorneringAssist == true && was_detached_ == false ) )
		{
			// A volume of zero marks the start of a new drift: a random start clip plays once and
			// the loop's pitch is reset to its minimum.
			if ( drift_source.volume <= 0.0f )
			{
				DriftDefine	dd	=	drift_[ sm_type ];

				AudioClip[]	drift_start_audioclips	= dd.ac_drift_start_;
				if ( drift_start_audioclips != null && drift_start_audioclips.Length > 0 )
				{
					int							index	=	Random.Range( 0, drift_start_audioclips.Length );

					// set position
					audio.transform.parent	=	slot_vehicle_.transform;
					audio.transform.position=	slot_vehicle_.transform.position;

					setupAudioSource(
						audio,
						asp_.min_dist_,
						asp_.max_dist_,
						asp_.priority_,
						asp_.doppler_level_ );

					// One-shot volume is the vehicle volume times the global sound volume times
					// the after-race mixer factor.
					audio.PlayOneShot( drift_start_audioclips[ index ], asp_.volume_ * SingletonManager.SoundTools.getSoundVolume() * SingletonManager.AudioMixer.vol_after_race_ );
				}

				drift_source.audio_source.pitch	=	pitch_min;
			}

			// The loop is started only when idle, so it is not restarted every frame.
			if ( drift_source.audio_source.isPlaying == false )
			{
				SingletonManager.SoundTools.PlayAudioSource( drift_source.audio_source );
			}

			// fade-in drift
			drift_source.volume		+=	fade_in_step;

			// limit it
			if ( drift_source.volume > asp_.volume_ )
			{
				drift_source.volume	=	asp_.volume_;
			}

			drift_source.audio_source.volume	=	drift_source.volume;

			// set pitch
			float			pitch	=	pitch_min	+	( ( slot_vehicle_.getCurrentVelocity() / 100.0f ) * 10.0f );
			// Pitch rises by a tenth of the velocity: with pitch_min 0.8 and velocity 5 it is 1.3,
			// then capped at pitch_max.
			if ( pitch > pitch_max )
			{
				pitch	=	pitch_max;
			}

			drift_source.audio_source.pitch	=	pitch;
		}
		else
		{
			// Neither drifting nor assisted: the loop fades out and stops at zero, and its pitch
			// is only held at or above pitch_min.
			drift_source.volume		-=	fade_out_step;
			if ( drift_source.volume < 0.0f )
			{
				drift_source.volume	=	0.0f;
			}

			// set volume
			drift_source.audio_source.volume	=	drift_source.volume;

			if ( drift_source.audio_source.volume <= 0.0f )
			{
				drift_source.audio_source.Stop();
			}

			// set pitch
			float	pitch	=	drift_source.audio_source.pitch;
			
			pitch			-=	 0.0f;

			if ( pitch < pitch_min )
			{
				pitch		=	pitch_min;
			}

			drift_source.audio_source.pitch	=	pitch;
		}		
	}

	/// <summary>
	/// Plays one random on-enter clip of a material on the required AudioSource. It is skipped
	/// while was_detached_ is set or when the material has no on-enter clips. Unlike the drift
	/// start, the after-race mixer factor is not applied.
	/// </summary>
	private void triggerOnEnter( Audio_Source_OnGround audio_source_og )
	{
		// early out
		if ( was_detached_ )
		{
			return;
		}

		if
		(
			audio_source_og.ac_on_enter_					==	null ||
			audio_source_og.ac_on_enter_.Length				<=	0
		)
		{
			return;
		}
		// play a random audioclip out of the list
		int	count				=	audio_source_og.ac_on_enter_.Length;
		int	random_index		=	Random.Range ( 0, count );

		setupAudioSource(
						audio,
						asp_.min_dist_,
						asp_.max_dist_,
						asp_.priority_,
						asp_.doppler_level_ );

		audio.transform.parent	=	slot_vehicle_.transform;
		audio.transform.position=	slot_vehicle_.transform.position;

		audio.PlayOneShot( audio_source_og.ac_on_enter_[ random_index ],  asp_.volume_ * SingletonManager.SoundTools.getSoundVolume() );
	}

	// Update is called once per frame
	void Update ()
	{
		// The material is rebuilt every frame: SM_DEFAULT, unless a registered slot vehicle
		// reports the sound material of the track section in its second lane item.
		sm_id_ = SoundMaterialID.SM_DEFAULT;

		// Get current ground-contact from track section:
		if (slot_vehicle_.getRegisteredSlotVehicle() != null)
		{
			// Case: SlotVehicle got ground contact (via opponent logic)
			sm_id_ = slot_vehicle_.getRegisteredSlotVehicle().current_lane_items_[1].track_section_.getSectionType().sound_material_id_;
		}


		// Copies the vehicle's audio parameters into asp_ so the setupAudioSource calls and volume
		// limits below use this frame's values.
		asp_.min_dist_		=	slot_vehicle_.getAudioSourceParameters().min_dist_;
		asp_.max_dist_		=	slot_vehicle_.getAudioSourceParameters().max_dist_;
		asp_.doppler_level_	=	slot_vehicle_.getAudioSourceParameters().doppler_level_;
		asp_.volume_		=	slot_vehicle_.getAudioSourceParameters().volume_;
		asp_.priority_		=	slot_vehicle_.getAudioSourceParameters().priority_;

		// All audio sources get stopped for sometime after detach state, otherwise they drop in again from ground audio
		if (was_detached_ && slot_vehicle_.current_state_ != CarState.DETACHED)
		{
			frame_counter_++; // countdown to restore ground audio after start-of-race

			// Trace: after the vehicle leaves DETACHED, the counter reaches 11 on the eleventh
			// frame, which clears was_detached_ and resets the counter.
			if (frame_counter_ > 10)
			{
				// Start-of-race counter
				was_detached_ = false;
				frame_counter_ = 0;
			}
		}

		// Variant: Enforce crash state sound (happens always when detached during race)
		if (slot_vehicle_.current_state_ == CarState.DETACHED)
		{
			// Detaching forces the crash material and restarts the hold on the other ground loops.
			sm_id_ = SoundMaterialID.SM_CRASH;

			was_detached_ = true;
		}
		else
		{
			// Reset audio output for crash sound
			if (on_ground_.ContainsKey(SoundMaterialID.SM_CRASH))
			{
				// Outside the detached state, the crash loop is silenced at once each frame
				// instead of fading, and then stopped in the fade-out branch below.
				if (on_ground_[SoundMaterialID.SM_CRASH].audio_source != null)
				{
					on_ground_[SoundMaterialID.SM_CRASH].volume = 0.0f;
					on_ground_[SoundMaterialID.SM_CRASH].audio_source.volume = 0.0f;
				}
			}
		}


		// on ground sound
		foreach ( KeyValuePair< SoundMaterialID, Audio_Source_OnGround >	kvp in on_ground_ )
		{
			bool valid_state = true;
			// While was_detached_ is set, only the crash loop may fade in; every other loop takes
			// the fade-out branch, even for the current material.
			if (was_detached_ == true && kvp.Key != SoundMaterialID.SM_CRASH)
			{
				valid_state = false;
			}


			// apply update
			// min_dist, max_dist, priority, doppler
			setupAudioSource(
						kvp.Value.audio_source,
						asp_.min_dist_,
						asp_.max_dist_,
						asp_.priority_,
						asp_.doppler_level_ );

			// check if a new material was detected
			if ( kvp.Key == sm_id_ )
			{
				// on_enter_played makes the on-enter clip fire once per visit to a material. It is
				// set even when triggerOnEnter returns early, so a material entered while detached
				// gets no on-enter clip until it is left and entered again.
				if ( kvp.Value.on_enter_played == false )
				{
					// trigger on_enter
					triggerOnEnter( kvp.Value );
					kvp.Value.on_enter_played = true;
				}
			}
			else
			{
				kvp.Value.on_enter_played = false;
			}

			if ( kvp.Key == sm_id_ && valid_state == true )
			{
				kvp.Value.volume += fade_in_step_;

				// limit it
				if ( kvp.Value.volume > asp_.volume_ )
				{
					kvp.Value.volume	=	asp_.volume_;
				}

				// Case: Special handling for crash
				if ( sm_id_ == SoundMaterialID.SM_CRASH && kvp.Key == SoundMaterialID.SM_CRASH )
				{
					// Threshold particles to reach full sound
					float treshold = 100;

					// Access particle count
					float particle_count = 0;
					// Crash loudness follows the dust emitter's particle count, capped at 100: 50
					// particles give t = 0.5, so half the faded volume, and no emitter means
					// silence.
					if (slot_vehicle_.dust_emitter_ != null)
						particle_count = slot_vehicle_.dust_emitter_.particleCount;

					if (particle_count > treshold)
						particle_count = treshold;


					// Enable sound
					if (kvp.Value.audio_source.isPlaying == false)
					{
						SingletonManager.SoundTools.PlayAudioSource( kvp.Value.audio_source );
					}
					
					// Adjust volume
					float t = (particle_count / treshold);
					kvp.Value.audio_source.volume = kvp.Value.volume * t;
				}
				else
				{
					if (kvp.Value.audio_source.isPlaying == false)
					{
						SingletonManager.SoundTools.PlayAudioSource( kvp.Value.audio_source );
					}

					// update pitch
					float	v	=	slot_vehicle_.getCurrentSpeed()	/	vehicle_root_.vehicle_description_.physic_desc_.max_speed_;

					// v is the current speed as a fraction of the vehicle's max speed. With a
					// pitch range of 0.8 to 1.2 and v 0.5, the pitch is 1.0 and the volume is half
					// the faded value, so a stopped vehicle is silent.
					kvp.Value.audio_source.pitch	=	kvp.Value.min_pitch	+	(	kvp.Value.max_pitch	-	kvp.Value.min_pitch	)	 * v;

					kvp.Value.audio_source.volume	=	kvp.Value.volume	*	v;
				}
			}
			else
			{
				// Loops that are not current keep following speed for pitch and volume while their
				// faded volume drops, and are stopped once silent.
				kvp.Value.volume -= fade_out_step_;
				if ( kvp.Value.volume < 0 )
				{
					kvp.Value.volume = 0;
				}

				// update pitch
				float v = slot_vehicle_.getCurrentSpeed() / vehicle_root_.vehicle_description_.physic_desc_.max_speed_;

				kvp.Value.audio_source.pitch = kvp.Value.min_pitch + ((kvp.Value.max_pitch - kvp.Value.min_pitch)) * v;

				kvp.Value.audio_source.volume = kvp.Value.volume * v;

				if ( kvp.Value.audio_source.volume <= 0.0f && kvp.Value.audio_source.isPlaying )
				{
					kvp.Value.audio_source.Stop();
				}
			}
		}

		// drift
		foreach(KeyValuePair< SoundMaterialID, DriftDefine > kvp in drift_ )
		{
			// A drift loop may sound only for the current material and only after the detach hold
			// has ended; all other drift loops fade out.
			bool valid_material = false;

			// check if a new material was detected
			if (kvp.Key == sm_id_ && was_detached_ == false)
			{
				valid_material	=	true;
			}

			updateOnGroundDrift( kvp.Key, valid_material );

			// Drift loops are given this frame's distance, priority and doppler values after their
			// volume and pitch are updated.
			setupAudioSource(
				kvp.Value.as_drift_ground_.audio_source,
				asp_.min_dist_,
				asp_.max_dist_,
				asp_.priority_,
				asp_.doppler_level_ );
		}
	}
}
