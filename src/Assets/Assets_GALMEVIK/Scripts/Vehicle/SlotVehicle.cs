/*
 * Simulates a slot-track vehicle as two physics bodies joined by a hinge joint: a guided rigidbody
 * that follows the lane and this vehicle's own body, which swings around the hinge pin. Each
 * FixedUpdate while ATTACHED applies motor force, braking and gradient drag to the guided body,
 * then torque to this body to make it drift. A separate render_pose transform is aligned to the
 * result. A crash destroys the hinge and moves through DETACHED, REPOSITION, RESPAWNING and back
 * to ATTACHED: Update counts down the crash timer, setFoundRespawningPosition snaps the body back
 * and rebuilds the hinge, and the next FixedUpdate reattaches. initializeVehicle must run before
 * Init, setSound and the per-frame updates, because they read the description, the cached
 * components and hinge_desc_ that it sets up. Game code subscribes to crash, respawn, overtake,
 * corner and lane-switch events through multicast delegates.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// initializeVehicle fetches this controller and calls setVehicle on it, so the attribute keeps the
/// component present on any object this script is added to.
/// </summary>
[RequireComponent(typeof(VehicleCorneringController))]
public class SlotVehicle : CamTarget 
{
    /// <summary>
    /// The body the hinge connects to and the one motor, brake, push and error-correction impulses
    /// act on. initializeVehicle logs an error if it is this object's own rigidbody.
    /// </summary>
    [HideInInspector]
    public Rigidbody guided_rigid_body_;
    [HideInInspector]
    public Transform guided_rigid_body_transform_;
    [HideInInspector]
    public HingeJoint my_hinge_joint_;
    [HideInInspector]
    public Transform my_transform_;
    [HideInInspector]
    public Rigidbody my_rigidbody_;
    [HideInInspector]
    public BoxCollider my_box_collider_;
    [HideInInspector]
    public VehicleCorneringController corner_controller_;
    [HideInInspector]
    public VehicleDescription core_vehicle_definition_;
    [HideInInspector]
    public EffectsDesc effect_params_;
    [HideInInspector]
    public CrashDesc crash_params_;
    [HideInInspector]
    public VehiclePhysicDesc physic_params_;
    [HideInInspector]
    public WheelDesc wheel_params_;
    /// <summary>
    /// Built from the description in initializeVehicle and refreshed from current_attributes_ there
    /// and whenever update_attributes_ is set. It supplies the velocity cap, crash forces and
    /// times, brake force and motor scaling used throughout.
    /// </summary>
    public VehicleProxyParams vehicle_params_;
    [HideInInspector]
    public Transform visibility_object_;

    /// <summary>
    /// The hinge anchor is placed at this transform's local position. While the vehicle is detached
    /// it is the point that respawn and air recovery move onto the guided body.
    /// </summary>
    public Transform pivot_pin_position;

    public GameObject sparks_prefab_;
    /// <summary>
    /// A single spark instance that spark() creates once and then moves and replays, but only when
    /// it is not already playing.
    /// </summary>
    private GameObject my_contact_spark;

    private Transform left_trail_position_;
    private Transform right_trail_position_;

    private TireEffects left_tire_smoke_;
    private TireEffects right_tire_smoke_;

    public Transform center_of_mass_;
    [HideInInspector]
    public Transform render_pose;

    private BikeSteeringAlignmentController bike_steering_controller_;

    private AudioSourceParameter asp_;
    private bool is_eliminated_;

    [HideInInspector]
    public VehicleSoundBehavior vehicle_sound_behavior_;
    private VehicleEngineSoundSTATE vehicle_engine_sound_state_;
    private VehicleEngineSoundRPM vehicle_engine_sound_rpm_;
    private BikeEngineSound vehicle_engine_bike_sound_;

    [HideInInspector]
    public OnGroundSoundBehavior on_ground_sound_behavior_;

    private Wheels wheels_;
    private TrackGuide track_helper_;

    private BailEffectsBase bail_effects_;
    private ShieldBooster shield_booster_;
    private NitroBooster nitro_booster_;

    /// <summary>
    /// One-shot request: the next Update reapplies current_attributes_ to vehicle_params_ and
    /// clears the flag.
    /// </summary>
    public bool update_attributes_;
    public AttributeValues current_attributes_;

    public ParticleSystem dust_emitter_;
    private MaterialSwitch[] ghost_materials_;
    private Material[] current_rim_effect_materials_;

    /// <summary>
    /// Counts down in updateGhostEffect once setFoundRespawningPosition starts it after a crash.
    /// While it is above zero the rim effect pulses, and when it runs out the standard materials
    /// and layer come back.
    /// </summary>
    private float ghost_timer_;
    /// <summary>
    /// Direction of the rim pulse. While true, rim_power_ falls; it flips at the 0.5 floor and the
    /// 3 ceiling.
    /// </summary>
    private bool rim_inc_ = true;
    private float rim_power_;

    /// <summary>
    /// Drives Update, FixedUpdate and the collision code. Change it through changeState, except
    /// where setVehicleToStartPos writes REPOSITION directly.
    /// </summary>
    public CarState current_state_;

	/// <summary>
	/// Seconds left before a detached vehicle is moved to REPOSITION. OnJointBreak sets it from the
	/// crash time, and Update lowers it while the guide mode is not AIR.
	/// </summary>
	private float crash_time_seconds_countdown_;

	/// <summary>
	/// Smoothed toward a target that is clamped to 0..1. It scales wheel friction and boosts motor
	/// input, and it is forced to 0 on upside-down alignment sections.
	/// </summary>
	public float slip_factor_;
    private float slip_damp; 


	/// <summary>
	/// Speed of the guided body, written once per attached FixedUpdate by updateBaseFactors.
	/// </summary>
	public float current_speed_;
    /// <summary>
    /// Previous speed minus new speed, so it is positive while slowing down. Example: 12 then 10
    /// gives 2.
    /// </summary>
    [HideInInspector]
    public float acceleration_;
    [HideInInspector]
    public float speed_factor_;

    [HideInInspector]
    public float angle_factor_;
    [HideInInspector]
    public float last_angle_;
    [HideInInspector]
    public float pivot_velocity_;
    [HideInInspector]
    public float pivot_velocity_dir_;

    [HideInInspector]
    public Vector3 error_correction_ = Vector3.zero;

	/// <summary>
	/// Set by testVehicleCollision when a contact push has been applied this step, and reset after
	/// driveModeForcePush each attached FixedUpdate. While set, braking, velocity damping, gradient
	/// drag and further pushes are skipped.
	/// </summary>
	private bool pushed_;

	private bool is_in_lane_transition_;

    /// <summary>
    /// getWarningFactor divides this by the allowed error time; resetVehicle clears it.
    /// </summary>
    [HideInInspector]
    public float error_allowance_timer_;

	private float car_visibility_timer_;

	private bool is_ai_controlled_;

	private bool drifting_;

    [HideInInspector]
    public bool cornering_assist_active_;

	private bool is_ghost_controlled;

	/// <summary>
	/// Seconds attached since the last reset. Push recovery, isCrashing (under 0.1 s counts as
	/// crashing) and getFinalCornerFactor read it, and setCrashMode and resetVehicle zero it.
	/// </summary>
	private float time_on_track_;
    [HideInInspector]
    public bool nitro_on_;
    [HideInInspector]
    public float corner_helper;
    [HideInInspector]
    public float time_in_corner_;
    [HideInInspector]
    public float corner_evaluation_;

    /// <summary>
    /// Lower bound for throttle in driveModeForcePush. updateAirMovement raises it to 1 while it
    /// realigns and drops it to 0 once it reattaches; resetVehicle zeroes it.
    /// </summary>
    private float min_go_factor_;

	private float crashing_speed_;
    public GameObject test_cornering_prefab_;
	private GameObject cornering_object_1, cornering_object_2;
    /// <summary>
    /// StartCrash sets this to 1 s. After the vehicle reattaches, FixedUpdate keeps a minimum speed
    /// while time_on_track_ is below it, then zeroes it. setFoundRespawningPosition reads it to
    /// decide on the ghost effect.
    /// </summary>
    [HideInInspector]
    public float push_recovery_time_;
	private float air_movement_update_time_;

    /// <summary>
    /// Stops the second vehicle of a collision pair from replaying the crash sound. Both vehicles
    /// set it, and Update clears it at the end of each frame.
    /// </summary>
    [HideInInspector]
	public bool car_impact_triggered_ = false;	

	public float current_momentum_;
    [HideInInspector]
    public float current_momentum_vel;
    /// <summary>
    /// Throttle smoothed toward 1 while go is above zero and toward 0 otherwise, clamped to 0..1.
    /// </summary>
    [HideInInspector]
    public float current_time_on_gass_smooth_;
    [HideInInspector]
    public float speed_evaluation_factor;

    private float current_time_on_gass_smooth_vel;

    [HideInInspector]
    public float tilt_factor_;
    [HideInInspector]
    public float bike_tilt_;

    public bool enable_non_accelerating_crashes_;

    //so we dont need to get component
    [HideInInspector]
    public Track track_;
    [HideInInspector]
    public RegisteredSlotVehicle reg_vehicle_;
    [HideInInspector]
    public int starting_lane_index_;
    [HideInInspector]
    public int starting_section_index_;

    /// <summary>
    /// Raw throttle from Accelerate. driveModeForcePush overwrites it with the nitro booster's
    /// acceleration while nitro is active.
    /// </summary>
    public float go_factor_;

    /// <summary>
    /// -1 for left and +1 for right, with the sign swapped when track_forward_ is false;
    /// StopLaneChange sets 0.
    /// </summary>
    [HideInInspector]
    public int lane_change_pending_;
    [HideInInspector]
    public float pending_lane_change_timer_;

    private bool incoming_lane_change_;
    
    //delegates to game
    private CollisionCallback collisionListener;
    private CaptureCallback captureListener;
	private CrashDelegate crash_delegate_;
	private VehicleDelegate respawn_delegate_;
	private VehicleRankChangeDelegate overtake_delegate_;
    private VehicleDelegate corner_evaluation_start_delegate_;
    private VehicleCornerEvaluateDelegate corner_evaluation_end_delegate_;
    private VehicleCornerEvaluateDelegate switch_evaluation_delegate_;
    private VehicleCornerEvaluateDelegate switch_incoming_delegate_;

    [HideInInspector]
    public DebugGraph engine_debug_graph_;
    [HideInInspector]
    public DebugGraph momentum_debug_graph_;
    [HideInInspector]
    public DebugGraph time_on_gas_debug_graph_;
    [HideInInspector]
    public DebugGraph crash_debug_graph_;

    [HideInInspector]
    public VehicleCollisionController collision_controller;

    public DebugDrawingParams debug_params_ = new DebugDrawingParams();

    /// <summary>
    /// Inspector toggles for debugging. The show_engine_debug_, show_momentum_curve_,
    /// show_crash_curve_ and time_on_gas_debug_ graphs are created only inside initializeVehicle,
    /// so changing those flags later adds no graph. current_debug_function_ is run by the Jump
    /// button while attached.
    /// </summary>
    [System.Serializable]
    public class DebugDrawingParams
    {
        public enum SpaceDebugFunction
        {
            BAIL,
            LANE_SWITCH,
            NONE,
        }

        public SpaceDebugFunction current_debug_function_;

        public bool show_wheel_normals_;
        public bool show_spline_sample_dir_;
        public bool show_lane_section_;
        public bool show_crash_reason_;
        public bool show_engine_debug_;
        public bool show_momentum_curve_;
        public bool show_crash_curve_;

        public bool DEBUG_show_corner_factor_;
        public bool DEBUG_use_quick_recovery;

        public bool time_on_gas_debug_ = true;
    }

    /// <summary>
    /// Snapshot of the configured hinge. It is needed because OnJointBreak destroys the joint, and
    /// every place that re-adds a HingeJoint restores it with toHingeJoint.
    /// </summary>
    [HideInInspector]
    public VehicleHingeDescription hinge_desc_ = new VehicleHingeDescription();


    private bool is_jumping_;

    /// <summary>
    /// Multiplier on the turbo activation sounds in setNitroActive.
    /// </summary>
    [HideInInspector]
    public float volume_shield_on_ = 1.0f;
    private float getVolumeShieldOn()
    {
        return volume_shield_on_;
    }

	[System.Serializable]
	public class SoundDebugParams  
	{
		public bool one_shots_ = true;
        public bool vehicle_engine_ = true;
        public bool on_ground_ = true;
		public bool on_default_ = true;
		public bool on_tarmac_ = true;
		public bool on_dust_ = true;
		public bool on_gravel_ = true;
		public bool on_wood_ = true;
		public bool on_crash_ = true;
		public bool drift_ = true;
		public bool shield_ = true;
		public bool brake_assist_ = true;
		public bool turbo_ = true;
	}

    [HideInInspector]
    public MotorSimulation motor_simulation_ = new MotorSimulation();

    public VehicleDescription getCoreVehicleDefinition()
    {
        return core_vehicle_definition_;
    }

    /// <summary>
    /// Name of the physics layer this object is on: setGhostEffect switches it to GhostVehicle and
    /// the end of the ghost timer switches it back.
    /// </summary>
    [HideInInspector]
    public string original_layer_name_ = "VehiclePhysic";

    private Vector3 alignment_vel_ = Vector3.zero;
    private Vector3 last_alignment_normal_ = Vector3.up;
    private Vector3 last_pos_delta = Vector3.zero;
    private Vector3 pos_alignment_vel_ = Vector3.zero;

    /// <summary>
    /// Fraction of the pending error_correction_ that Update applies each frame. Example: with 0.5
    /// and an error of 0.4 along x, the first frame moves 0.2 and 0.2 stays pending.
    /// </summary>
    [HideInInspector]
    public float error_compensation_factor_ = 1.0f;
    [HideInInspector]
    public float corner_helper_smoothing_vel_ = 0.1f;
    [HideInInspector]
    public int last_rank_ = -1;
    [HideInInspector]
    public float decelerating_penalty_factor_ = 0.6f;
    [HideInInspector]
    public float recovery_speed_factor_ = 0.2f;
    [HideInInspector]
    public float corner_helper_smoothing_ = 0.01f;
    [HideInInspector]
    [Range(0f, 1f)]
    public float corner_helper_min_velcap_ = 0.2f;
    [Range(0f, 1f)]
    [HideInInspector]
    public float corner_helper_max_factor_ = 0.8f;
    [Range(0f, 5f)]
    [HideInInspector]
    public float guide_factor_ = 1.0f;
    /// <summary>
    /// Degrees. In updateAirMovement it sets the most rotation per call (times guide_factor_) and
    /// the horizontal heading gap, or up-vector gap, above which the vehicle crashes or cannot
    /// recover.
    /// </summary>
    [HideInInspector]
    public float max_angle_delta_ = 15.0f;
    /// <summary>
    /// Seconds the vehicle must stay aligned and close to the guided body in updateAirMovement
    /// before it snaps back onto the hinge.
    /// </summary>
    [HideInInspector]
    public float recover_time_ = 0.4f;
    /// <summary>
    /// Maximum distance between pivot pin and guided body that counts as close enough to recover in
    /// updateAirMovement.
    /// </summary>
    [HideInInspector]
    public float recover_distance_ = 0.2f;
    [HideInInspector]
    public bool trigger_corner_nitro_ = true;
    [HideInInspector]
    public Vector3 last_applied_correction_ = Vector3.zero;
    [HideInInspector]
    public float current_down_momentum_time_damp_ = 0.33f;
    [HideInInspector]
    public float current_up_momentum_time_damp_ = 0.33f;
    /// <summary>
    /// Smooths the bike tilt percentage in calcRenderPose.
    /// </summary>
    public FloatDampedMultiDir damped_tilt_ = new FloatDampedMultiDir();
    /// <summary>
    /// Multiplied by current speed to set the guided body's drag when it is pushed back by a
    /// vehicle ahead in testVehicleCollision.
    /// </summary>
    [HideInInspector]
    public float vehicle_contact_drag = 80.0f;
    /// <summary>
    /// Drag set on the other vehicle's guided body when this crashed vehicle hits it.
    /// </summary>
    [HideInInspector]
    public float vehicle_bail_contact_drag = 80.0f;
    /// <summary>
    /// Drag set on this crashed vehicle's own body when it hits a running vehicle.
    /// </summary>
    [HideInInspector]
    public float bail_vehicle_contact_drag = 20.0f;
    /// <summary>
    /// Scale for the forward push a leading vehicle gets when hit from behind.
    /// </summary>
    [HideInInspector]
    public float contact_push_force_ = 1000.0f;
    /// <summary>
    /// Running peak impact force used to normalise impact volume in OnCollisionEnter. It is reset
    /// to 20 whenever it exceeds that, then raised to the current impact.
    /// </summary>
    [HideInInspector]
    public float max_impact_force_ = 20.0f;
    /// <summary>
    /// evaluateLaneChange divides pending_lane_change_timer_ by this to get a 0..1 score.
    /// </summary>
    [HideInInspector]
    public float max_lanechange_timer_ = 0.5f;

    /// <summary>
    /// Caches for the layer getters below. They hold a layer index from NameToLayer, compared
    /// against gameObject.layer, and 0 is read as not yet looked up.
    /// </summary>
    private static LayerMask __DUST_EMISION_LAYER_;
    private static LayerMask __ROAD_LAYER_;
    private static LayerMask __BAIL_LAYER_;
    private static LayerMask __VEICLE_LAYER_;
    private static LayerMask __ROADBLOCK_LAYER_;

    /// <summary>
    /// Copies the five fields one by one into the existing asp_, from the AI or player setup of the
    /// description. asp_ must already exist, which setSound ensures. Returns without change when
    /// there is no description.
    /// </summary>
    public void setAudioSourceParameters(bool is_ai)
    {
        if (core_vehicle_definition_ == null) return;

        if (is_ai)
        {
            asp_.min_dist_ = core_vehicle_definition_.audio_desc_.ad_setup_ai_.asp_.min_dist_;
            asp_.max_dist_ = core_vehicle_definition_.audio_desc_.ad_setup_ai_.asp_.max_dist_;
            asp_.priority_ = core_vehicle_definition_.audio_desc_.ad_setup_ai_.asp_.priority_;
            asp_.volume_ = core_vehicle_definition_.audio_desc_.ad_setup_ai_.asp_.volume_;
            asp_.doppler_level_ = core_vehicle_definition_.audio_desc_.ad_setup_ai_.asp_.doppler_level_;
        }
        else
        {
            asp_.min_dist_ = core_vehicle_definition_.audio_desc_.ad_setup_.asp_.min_dist_;
            asp_.max_dist_ = core_vehicle_definition_.audio_desc_.ad_setup_.asp_.max_dist_;
            asp_.priority_ = core_vehicle_definition_.audio_desc_.ad_setup_.asp_.priority_;
            asp_.volume_ = core_vehicle_definition_.audio_desc_.ad_setup_.asp_.volume_;
            asp_.doppler_level_ = core_vehicle_definition_.audio_desc_.ad_setup_.asp_.doppler_level_;
        }
    }//setAudioSourceParameters

    public AudioSourceParameter getAudioSourceParameters()
    {
        return asp_;
    }//getAudioSourceParameters

    public bool isEliminated
    {
        get { return is_eliminated_; }
        set { is_eliminated_ = value; }
    }

    public VehicleSoundBehavior getVehicleSoundBehavior() { return vehicle_sound_behavior_; }
    public VehicleEngineSoundSTATE getVehicleEngineSound() { return vehicle_engine_sound_state_; }
    public VehicleEngineSoundRPM getVehicleEngineSoundRPM() { return vehicle_engine_sound_rpm_; }
    public BikeEngineSound getBikeEngineSound() { return vehicle_engine_bike_sound_; }
    public OnGroundSoundBehavior getOnGroundSoundBehavior() { return on_ground_sound_behavior_; }

	public Wheels getWheels()
	{
		return wheels_;
	}
	
	public TrackGuide getTrackGuide()
	{
		return track_helper_;
	}

    public void setTrackGuideEnabled(bool set_enabled)
    {
        if (track_helper_ == null) return;

        track_helper_.enabled = set_enabled;
    }

    public void setBailEffectsActive(bool set_enabled)
    {
        if (bail_effects_ == null) return;

        bail_effects_.gameObject.SetActive(set_enabled);
    }

	public BailEffectsBase getBailEffects()
	{
		return bail_effects_;
	}

    /// <summary>
    /// Returns 0 when there is no shield booster or shields are disabled in the description.
    /// Otherwise it stores the time on the booster, shows or hides the booster object, and returns
    /// the stored time.
    /// </summary>
    public float setShieldActive(bool set_enabled, float enable_time)
    {
        if (shield_booster_ == null || !core_vehicle_definition_.vehicle_effect_params_.enable_shield_effect_) return 0;

		shield_booster_.shield_active_time_ = enable_time;
		shield_booster_.gameObject.SetActive(set_enabled);

		return shield_booster_.shield_active_time_;
    }

	public float getShieldBoosterRemainingTime()
	{
		return shield_booster_ != null ? shield_booster_.shield_remaining_time_ : 0f;
	}

    /// <summary>
    /// Returns 0 when there is no nitro booster or nitro is disabled. Turbo sounds play only when a
    /// player vehicle enables nitro, with volume between 0.95 and 1.0 of the shield volume times
    /// the mixer level.
    /// </summary>
    public float setNitroActive(bool set_enabled)
    {
        if (nitro_booster_ == null || !core_vehicle_definition_.vehicle_effect_params_.enable_nitro_effect_ ) return 0;
		
		nitro_booster_.gameObject.SetActive(set_enabled);

        if (!is_ai_controlled_ && set_enabled)
        {
            if (vehicle_sound_behavior_ != null)
            {
                vehicle_sound_behavior_.triggerBackfire(false);
                vehicle_sound_behavior_.triggerSound("misc_act_turbo", 0.95f, 1.05f, (0.95f * volume_shield_on_ * SingletonManager.AudioMixer.vol_turbo_activate_), (1.0f * volume_shield_on_ * SingletonManager.AudioMixer.vol_turbo_activate_), asp_.priority_);
                vehicle_sound_behavior_.triggerSound("misc_act_turbo_lfe", 0.95f, 1.05f, (0.95f *volume_shield_on_ * SingletonManager.AudioMixer.vol_turbo_activate_lfe_), (1.0f * volume_shield_on_ * SingletonManager.AudioMixer.vol_turbo_activate_lfe_), asp_.priority_);
            }
        }

		return nitro_booster_.nitro_active_time_;
    }

	/// <summary>
	/// Unlike the shield getter, this does not test nitro_booster_ for null, so callers need a
	/// vehicle that initNitroEffects equipped.
	/// </summary>
	public float getNitroBoosterRemainingTime()
	{
		return nitro_booster_.nitro_remaining_time_;
	}

	public float getNitroBoosterActiveTime()
	{
		return nitro_booster_.nitro_active_time_;
	}

	public float getGhostTimer()
	{
		return ghost_timer_;
	}

    public float getRimEffectPower()
    {
        return rim_power_;
    }

	public void setTrackError(Vector3 set_error)
	{
		error_correction_ = set_error;
	}

	public Vector3 getTrackError()
	{
		return error_correction_;
	}

    [HideInInspector]
    public int starting_cp_index_ = 19;
    [HideInInspector]
    public bool track_forward_ = true;

	public float TimeUntilRespawn
	{
		get { return crash_time_seconds_countdown_; }
		set { crash_time_seconds_countdown_ = value; }
	}

	public float getDriftFactor() 
	{
		return slip_factor_;
	}

    public float getCurrentSpeed()
    {
        return current_speed_;
    }

    public float getCurrentAcceleration()
    {
        return acceleration_;
    }

	public void setIsChangingLane(bool is_changing_lane)
	{
		is_in_lane_transition_ = is_changing_lane;
	}
    
	public bool getIsChangingLane()
	{
		return is_in_lane_transition_;
	}

    /// <summary>
    /// Example: 0.3 s of accumulated error against 1.5 s allowed gives 0.2.
    /// </summary>
    public float getWarningFactor()
	{
        return error_allowance_timer_ / vehicle_params_.getAllowedErrorTime();
	}

	public bool isAIControlled
	{
		get { return is_ai_controlled_;}
		set { is_ai_controlled_ = value; }
	}

	public bool getIsDrifting()
	{
		return drifting_;
	}

    public bool isCorneringAssistActive
	{
        get { return cornering_assist_active_; }
        set { cornering_assist_active_ = value; }
	}

	public bool isGhostControlled
	{
		get { return is_ghost_controlled; }
		set { is_ghost_controlled = value; }
	}


	public float getTimeOnTrack()
	{
		return time_on_track_;
	}

    /// <summary>
    /// Average corner score per second of cornering, times the description's multiplier, clamped to
    /// 0..1. Example: evaluation 1.2 over 2 s with multiplier 1.5 gives 0.9. It is 0 when no corner
    /// time has accumulated or corner time is not below total time on track.
    /// </summary>
    public float getFinalCornerFactor()
    {
        return Mathf.Clamp01(time_in_corner_ <= 0f || time_in_corner_ >= time_on_track_ ? 0f : corner_evaluation_ / time_in_corner_ * physic_params_.corner_evaluation_multiplier_);
    }

	public float getAirMovementUpdateTime()
	{
		return air_movement_update_time_;
	}


    public Track getTrack()
    {
        return track_;
    }

    public RegisteredSlotVehicle getRegisteredSlotVehicle()
    {
        return reg_vehicle_;
    }
    
    /// <summary>
    /// The Add/Remove pairs combine multicast delegates, so adding the same method twice makes it
    /// run twice, and removing it takes out one instance.
    /// </summary>
    public void AddCollisionListener(CollisionCallback listener)
	{
        collisionListener += listener;
	}

	public void RemoveCollisionListener(CollisionCallback listener)
	{
        collisionListener -= listener;
	}

    public void AddCaptureListener(CaptureCallback listener)
    {
        captureListener += listener;
    }

    public void RemoveCaptureListener(CaptureCallback listener)
    {
        captureListener -= listener;
    }

	public void AddCrashDelegate(CrashDelegate function)
	{
		crash_delegate_ += function;
	}

	public void RemoveCrashDelegate(CrashDelegate function)
	{
		crash_delegate_ -= function;
	}

	public void AddRespawnDelegate(VehicleDelegate function)
	{
		respawn_delegate_ += function;
	}

	public void RemoveRespawnDelegate(VehicleDelegate function)
	{
		respawn_delegate_ -= function;
	}

	public void AddOvertakeDelegate(VehicleRankChangeDelegate function)
	{
		overtake_delegate_ += function;
	}

	public void RemoveOvertakeDelegate(VehicleRankChangeDelegate function)
	{
		overtake_delegate_ -= function;
	}

    /// <summary>
    /// Registers a start and end handler together. startCornerEvaluation fires the start handler;
    /// triggerHelpedMsg and resetCornerEvaluation fire the end handler.
    /// </summary>
    public void AddCornerEvaluateDelegate(VehicleDelegate cornerstart_function, VehicleCornerEvaluateDelegate cornerend_function)
    {
        corner_evaluation_start_delegate_ += cornerstart_function;
        corner_evaluation_end_delegate_ += cornerend_function;
    }

    public void RemoveCornerEvaluateDelegate(VehicleDelegate cornerstart_function, VehicleCornerEvaluateDelegate cornerend_function)
    {
        corner_evaluation_start_delegate_ -= cornerstart_function;
        corner_evaluation_end_delegate_ -= cornerend_function;
    }

    public void AddSwitchEvaluateDelegate(VehicleCornerEvaluateDelegate switch_evaluation_delegate)
    {
        switch_evaluation_delegate_ += switch_evaluation_delegate;
    }

    public void RemoveSwitchEvaluateDelegate(VehicleCornerEvaluateDelegate switch_evaluation_delegate)
    {
        switch_evaluation_delegate_ -= switch_evaluation_delegate;
    }

    public void AddSwitchIncomingEvaluateDelegate(VehicleCornerEvaluateDelegate switch_incoming_delegate)
    {
        switch_incoming_delegate_ += switch_incoming_delegate;
    }

    /// <summary>
    /// Assigns the description's AI or player parameter object to asp_ directly rather than copying
    /// fields. It needs core_vehicle_definition_ and its audio description to be set.
    /// </summary>
    public void setupAudioSourceParameter(bool is_ai)
    {
        if (is_ai)
        {
            asp_ = core_vehicle_definition_.audio_desc_.ad_setup_ai_.asp_;
        }
        else
        {
            asp_ = core_vehicle_definition_.audio_desc_.ad_setup_.asp_;
        }
    }

    /// <summary>
    /// asp_ is replaced first, so a vehicle without an audio description still has parameters to
    /// read. Players also get an on-ground sound object. Every vehicle with audio gets a general
    /// sound behaviour and either a bike or an RPM engine sound, each on a new child object.
    /// </summary>
    public void setSound(bool is_ai)
    {
        asp_ = new AudioSourceParameter();
        if (core_vehicle_definition_ == null || core_vehicle_definition_.audio_desc_ == null) return;

        setupAudioSourceParameter(is_ai);

        if (!is_ai)
        {
            GameObject behavior_on_ground = new GameObject("SOUND_OnGroundSoundBehavior");
            on_ground_sound_behavior_ = behavior_on_ground.AddComponent<OnGroundSoundBehavior>();
            on_ground_sound_behavior_.transform.parent = this.transform;

            on_ground_sound_behavior_.init();
        }

        GameObject behavior = new GameObject("SOUND_VehicleSoundBehavior");
        vehicle_sound_behavior_ = behavior.AddComponent<VehicleSoundBehavior>();
        vehicle_sound_behavior_.transform.parent = this.transform;

        vehicle_sound_behavior_.init(is_ai);

        if (core_vehicle_definition_.audio_desc_.is_bike_)
        {
            GameObject vehicle_bike_engine = new GameObject("SOUND_EngineBike");
            vehicle_engine_bike_sound_ = vehicle_bike_engine.AddComponent<BikeEngineSound>();
            vehicle_engine_bike_sound_.transform.parent = this.transform;

            vehicle_engine_bike_sound_.init(is_ai);
        }
        else
        {
            GameObject engine_rpm = new GameObject("SOUND_EngineRPM");
            vehicle_engine_sound_rpm_ = engine_rpm.AddComponent<VehicleEngineSoundRPM>();
            vehicle_engine_sound_rpm_.transform.parent = this.transform;

            vehicle_engine_sound_rpm_.init(is_ai);
        }
    }

    /// <summary>
    /// Lets each sound component unload its resources before dropping the reference. It is safe to
    /// repeat because each reference is tested for null and then cleared.
    /// </summary>
    public void UnloadResources()
    {
        if (on_ground_sound_behavior_ != null)
        {
            on_ground_sound_behavior_.UnloadResources();
        }
        on_ground_sound_behavior_ = null;

        if (vehicle_engine_sound_rpm_ != null)
        {
            vehicle_engine_sound_rpm_.UnloadResources();
        }
        vehicle_engine_sound_rpm_ = null;

        if (vehicle_sound_behavior_ != null)
        {
            vehicle_sound_behavior_.UnloadResources();
        }
        vehicle_sound_behavior_ = null;

        if (vehicle_engine_bike_sound_ != null)
        {
            vehicle_engine_bike_sound_.UnloadResources();
        }
        vehicle_engine_bike_sound_ = null;
    }

    public void RemoveSwitchIncomingEvaluateDelegate(VehicleCornerEvaluateDelegate switch_incoming_delegate)
    {
        switch_incoming_delegate_ -= switch_incoming_delegate;
    }


	// Use this for initialization
	void Start () 
	{
        // Dust stays off until a crashing vehicle touches the dust-emission layer in
        // OnCollisionEnter.
        if (dust_emitter_)
        {
            dust_emitter_.enableEmission = false;         
        }

	}

	public static float upper_guide_cap_ = 0.99f;

	public bool enable_momentum_ = true;

	/// <summary>
	/// Main setup, which must run before Init and the update loops. It caches the description's
	/// parameter groups and components, builds collision, trail, tire and visibility helpers under
	/// render_pose, configures the hinge from the wheel description, resets the vehicle, applies
	/// upgrades and optional debug graphs, and sizes the box collider.
	/// </summary>
	public void initializeVehicle(VehicleDescription description, float[] upgrade_values)
	{
        core_vehicle_definition_ = description;

        vehicle_params_ = new VehicleProxyParams(core_vehicle_definition_);
        effect_params_ = core_vehicle_definition_.vehicle_effect_params_;
        crash_params_ = core_vehicle_definition_.crash_params_;
        wheel_params_ = core_vehicle_definition_.physic_desc_.wheel_desc_;
        physic_params_ = core_vehicle_definition_.physic_desc_;

        // Init replaces this scene search with the track it is given.
        track_ = FindObjectOfType(typeof(Track)) as Track;

        if (guided_rigid_body_ == rigidbody)
        {
            Debug.LogError(" guided_rigid_body_ == itself !!");
        }

		// guided_rigid_body_ must be assigned before this call; the transforms and components
		// cached here are used every frame afterwards.
		guided_rigid_body_transform_ = guided_rigid_body_.transform;
		my_transform_ = transform;
		my_hinge_joint_ = hingeJoint;
		my_rigidbody_ = rigidbody;
		my_box_collider_ = collider as BoxCollider;
		corner_controller_ = CustomMonoBehaviour.GetComponent<VehicleCorneringController>(gameObject, true);
        corner_controller_.setVehicle(this);

		if(!render_pose)
		{
            Debug.LogError(name + " has no render_pose!");
		}
		else
		{
            // Colliders go on the child named Chasis, or on render_pose itself when there is no
            // such child.
            GameObject chasis = CustomMonoBehaviour.getChildByName(render_pose.gameObject, "Chasis");
            if (!chasis)
            {
                chasis = render_pose.gameObject;
            }
            collision_controller = chasis.AddComponent<VehicleCollisionController>();
            collision_controller.SetupVehicleColliders(this);
		}
		
		// Each lookup fills the field only if it is still empty. The error is logged both when the
		// child is missing and when the field was already set.
		GameObject obj_left =  CustomMonoBehaviour.getChildByName(render_pose.gameObject, "LeftTrail" );
		if(!left_trail_position_ && obj_left)
		{
			left_trail_position_ = obj_left.transform;
		}
        else
        {
            Debug.LogError(" cannot not find LeftTrail");
        }

        GameObject obj_right = CustomMonoBehaviour.getChildByName(render_pose.gameObject, "RightTrail");
		if(!right_trail_position_ && obj_right)
		{
			right_trail_position_ = obj_right.transform;
		}
		else
		{
			Debug.LogError(" cannot not find RightTrail");
		}

        // Tire effects are added as new components on the tire children and receive this vehicle,
        // so they can later be switched by environment type and drift state.
        GameObject obj_right_tire = CustomMonoBehaviour.getChildByName(render_pose.gameObject, "RightTire");
		if(!right_tire_smoke_ && obj_right_tire != null)
		{
            right_tire_smoke_ = obj_right_tire.AddComponent<TireEffects>();
            right_tire_smoke_.set(this);
			right_tire_smoke_.startTireEffects();
		}
		else
		{
            StaticDbg.__LOG(" cannot not find RightTire");
		}

        GameObject obj_left_tire = CustomMonoBehaviour.getChildByName(render_pose.gameObject, "LeftTire");
        if (!left_tire_smoke_ && obj_left_tire != null)
        {
            left_tire_smoke_ = obj_left_tire.AddComponent<TireEffects>();
            left_tire_smoke_.set(this);
            left_tire_smoke_.startTireEffects();
        }
        else
        {
            StaticDbg.__LOG(" cannot not find LeftTire");
        }

        GameObject vis_object = CustomMonoBehaviour.getChildByName(render_pose.gameObject, "VisibilityObject");
        if (!visibility_object_ && vis_object != null)
        {
            visibility_object_ = vis_object.transform;
        }

		// Limits are mirrored around zero from the wheel description's maximum angle. Example: 30
		// gives -30..30, applied only when use_max_angle_ is on.
		JointLimits limits = my_hinge_joint_.limits;
		limits.max = wheel_params_.max_joint_angle;
		limits.min = -wheel_params_.max_joint_angle;
        // The connected body is cleared while the limits change and reconnected afterwards, so the
        // joint is rebuilt against the guided body with the new settings.
        my_hinge_joint_.connectedBody = null;
		my_hinge_joint_.limits = limits;
		my_hinge_joint_.useLimits = wheel_params_.use_max_angle_;
        my_hinge_joint_.connectedBody = guided_rigid_body_;
        // A tiny offset along the pin's forward axis is added to the pin position.
        my_hinge_joint_.anchor = pivot_pin_position.transform.localPosition + pivot_pin_position.forward * 0.0001f;

        // Taken after configuration so that every later hinge rebuild reproduces these limits and
        // this anchor.
        hinge_desc_.fromHingeJoint(hingeJoint);

		wheels_ = GetComponentInChildren<Wheels>();
		if(wheels_)
		{
			wheels_.setWheels(wheel_params_);
        }

        // Clears the timers, smoothing velocities and error state, and returns guide mode to
        // COMPLETE if the vehicle is already registered.
        resetVehicle();

        if (core_vehicle_definition_.physic_desc_.vehicle_motor_ == null)
        {
            Debug.LogError(name + " has no motor description!");
        }

        motor_simulation_.motor_desc_ = core_vehicle_definition_.physic_desc_.vehicle_motor_;

		// Upgrade values overwrite the base attributes element by element. Array.Copy throws if
		// upgrade_values has fewer entries than attribute_values_.
		current_attributes_.set(core_vehicle_definition_.vehicle_attributes_);
		System.Array.Copy(upgrade_values, current_attributes_.attribute_values_, current_attributes_.attribute_values_.Length);

        vehicle_params_.updateVehicleParams(ref current_attributes_.attribute_values_);

        if (debug_params_.show_engine_debug_)
        {
            engine_debug_graph_ = new DebugGraph("motor rpm ", ref core_vehicle_definition_.physic_desc_.vehicle_motor_.rpm_torque_curve_);
            GLDebugGraph.addDebugGraph(ref engine_debug_graph_);
        }

        if (debug_params_.show_momentum_curve_)
        {
            momentum_debug_graph_ = new DebugGraph("mementum ", ref core_vehicle_definition_.physic_desc_.crash_momentum_);
            GLDebugGraph.addDebugGraph(ref momentum_debug_graph_);
        }

        if (debug_params_.show_crash_curve_)
        {
            crash_debug_graph_ = new DebugGraph("crash ", ref core_vehicle_definition_.crash_params_.angle_speed_crash_factor_);
            GLDebugGraph.addDebugGraph(ref crash_debug_graph_);
        }

        if (debug_params_.time_on_gas_debug_)
        {
            time_on_gas_debug_graph_ = new DebugGraph("time_ongass ", ref core_vehicle_definition_.physic_desc_.crash_momentum_);
            GLDebugGraph.addDebugGraph(ref time_on_gas_debug_graph_);
        }

		// Moves the physics centre of mass to the marker's local position when one is assigned.
		if(center_of_mass_)
		{
			rigidbody.centerOfMass = center_of_mass_.localPosition;
		}

        my_box_collider_.center = core_vehicle_definition_.vehicle_renderables_.box_center_;
        my_box_collider_.size = core_vehicle_definition_.vehicle_renderables_.box_size_;
        // Only motocross bikes get the steering alignment controller that calcRenderPose feeds
        // each frame.
        if (physic_params_.vehicle_type == VehicleType.Motocross_Bike)
        {
            bike_steering_controller_ = new BikeSteeringAlignmentController();
            bike_steering_controller_.setObjects(render_pose);
        }
	}

    /// <summary>
    /// Call this after initializeVehicle: it logs an error if the description is missing, but it
    /// still stores the track and builds effects.
    /// </summary>
    public void Init(Track current_track)
    {
        if (core_vehicle_definition_ == null)
        {
            Debug.LogError("Init(Track current_track) called to earley");
        }

        track_ = current_track;

        initEffects();
    }

    /// <summary>
    /// Track guide, bail trail, shield and nitro are each created only if not already present, so
    /// repeated calls do not duplicate them.
    /// </summary>
    void initEffects()
    {
        initTrackGuideEffect();

        if (bail_effects_ == null && core_vehicle_definition_ && core_vehicle_definition_.vehicle_effect_params_.enable_baileffects_ && core_vehicle_definition_.vehicle_effect_params_.bail_trail_prefab_)
        {
            initBailEffects(core_vehicle_definition_.vehicle_effect_params_.bail_trail_prefab_);
        }

        initShieldEffects();
        initNitroEffects();
    }

    /// <summary>
    /// Only player vehicles get a track guide. It is parented to the vehicle's parent rather than
    /// the vehicle, and a prefab without a TrackGuide component is destroyed straight away.
    /// </summary>
    public void initTrackGuideEffect()
    {
        if ( !is_ai_controlled_ && core_vehicle_definition_ && core_vehicle_definition_.vehicle_effect_params_.enable_track_guide_ && core_vehicle_definition_.vehicle_effect_params_.track_guide_prefab_ && track_helper_ == null)
		{
            GameObject inst = Instantiate(core_vehicle_definition_.vehicle_effect_params_.track_guide_prefab_) as GameObject;
			
			track_helper_ = inst.GetComponent<TrackGuide>();
            
            if (!track_helper_)
			{
                Logger.LogError(Developer.CYBETIX, "vehicle initEffects effect_params.track_guide_prefab_ does not have a track guide component!");
                DestroyImmediate(inst);
			}
            else
            {
                track_helper_.transform.parent = transform.parent;
            }
		}
    }

    /// <summary>
    /// The bail effect gets both trail transforms found in initializeVehicle and sits beside the
    /// vehicle under the same parent. A prefab without a BailEffectsBase is destroyed and the field
    /// stays null.
    /// </summary>
    public void initBailEffects(GameObject bail_prefab)
    {
        GameObject inst2 = Instantiate(bail_prefab) as GameObject;
        
        bail_effects_ = inst2.GetComponent<BailEffectsBase>();
        
        if (!bail_effects_)
        {
            Logger.LogError(Developer.CYBETIX, "vehicle initEffects" + bail_prefab.name + " does not have a BailEffects component!");
            DestroyImmediate(inst2);
            bail_effects_ = null;
        }
        else
        {
            bail_effects_.transform.parent = transform.parent;
            bail_effects_.setup(new Transform[] { left_trail_position_, right_trail_position_ }, this);
        }
    }

    /// <summary>
    /// Nitro is not instantiated: it looks for an existing child named nitro under render_pose.
    /// That child is destroyed if it lacks a NitroBooster.
    /// </summary>
    public void initNitroEffects()
    {
        if (core_vehicle_definition_ && core_vehicle_definition_.vehicle_effect_params_.enable_nitro_effect_ && nitro_booster_ == null)
        {
            GameObject inst3 = CustomMonoBehaviour.getChildByName(render_pose.gameObject, "nitro");
            if (inst3)
            {
                nitro_booster_ = inst3.GetComponent<NitroBooster>();
                if (!nitro_booster_)
                {
                    Logger.LogError(Developer.CYBETIX, "vehicle initEffects does not have a NitroBooster component!");
                    DestroyImmediate(inst3);
                    inst3 = null;
                }
                else
                {
                    nitro_booster_.setup(this);
                }
            }
            else
            {
                StaticDbg.__LOG("Can't find nitro");
            }
        }
    }

    public void initCaptureEffects()
    {

    }

    /// <summary>
    /// The shield is instantiated at the render pose, parented to it, and hidden at once with a
    /// stored time of 10 s.
    /// </summary>
    public void initShieldEffects()
    {
        if (core_vehicle_definition_ && core_vehicle_definition_.vehicle_effect_params_.enable_shield_effect_ && core_vehicle_definition_.vehicle_effect_params_.shield_effect_prefab_ && shield_booster_ == null)
        {
            GameObject inst = Instantiate(core_vehicle_definition_.vehicle_effect_params_.shield_effect_prefab_, render_pose.position, render_pose.rotation) as GameObject;

            shield_booster_ = inst.GetComponent<ShieldBooster>();

            if (!shield_booster_)
            {
                Logger.LogError(Developer.CYBETIX, "vehicle initEffects effect_params.capture_point_prefab_ does not have a CapturePoint component!");
                DestroyImmediate(inst);
                inst = null;
            }
            else
            {
                shield_booster_.transform.parent = render_pose;
                shield_booster_.setup(this);
                setShieldActive(false, 10.0f); 
            }
        }
    }

    /// <summary>
    /// Strips physics detail for AI. Wheels are disabled and dropped, gravity is switched off, the
    /// hinge spring is turned on and the track guide is hidden. The hinge is snapshotted again so
    /// that rebuilt joints keep the spring.
    /// </summary>
    public void forceAiTunedown()
    {
        if (wheels_ == null)
        {
            wheels_ = GetComponentInChildren<Wheels>();
        }

        if (wheels_)
        {
            wheels_.gameObject.SetActive(false);
            wheels_ = null;
        }

        if (my_rigidbody_)
        {
            my_rigidbody_.useGravity = false;
            
        }

        if (my_hinge_joint_)
		{
            my_hinge_joint_.useSpring = true;
		}

		if (getTrackGuide() != null)
		{
			getTrackGuide().gameObject.SetActive(false);
        }

        is_ai_controlled_ = true;

        if (my_hinge_joint_)
        {
            hinge_desc_.fromHingeJoint(my_hinge_joint_);
        }
	}

    /// <summary>
    /// Ghost vehicles get a hinge rebuilt from hinge_desc_ if none exists, have crashes disabled
    /// and then get the AI tune-down.
    /// </summary>
    public void setGhostFirstFrame()
    {
        if (!my_hinge_joint_)
        {
            if (my_hinge_joint_ == null) my_hinge_joint_ = gameObject.AddComponent<HingeJoint>();

            hinge_desc_.toHingeJoint(my_hinge_joint_);

            my_hinge_joint_.connectedBody = guided_rigid_body_;
        }

        vehicle_params_.crash_enabled_ = false;
        forceAiTunedown();
    }

    // Update is called once per frame
	void Update ()
	{
        // A zero frame time, as when the game is paused, skips all per-frame logic.
        if (Time.deltaTime == 0f) return;

        if (track_)
        {
            // The registration is looked up again whenever its lane items become invalid; without
            // one, nothing below runs.
            if (reg_vehicle_ == null || !reg_vehicle_.current_laneitems_valid_)
            {
                reg_vehicle_ = track_.getRegisteredSlotVehicle(this);
            }
        }

        if (reg_vehicle_ == null) return;

        //Jump start
        if (reg_vehicle_.current_lane_items_ != null && reg_vehicle_.current_laneitems_valid_)
        {
            // Jump and land sounds fire only on changes. The first frame on a speed-dependent
            // point plays the jump sound, and the first frame off one plays the landing sound; a
            // detached vehicle stays silent.
            if (reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].control_point_.point_type_ == LaneControlPointType.SPEED_DEPENDENT_)
            {

                if (!is_jumping_)
                {
                    // AI vehicles pass 128 instead of 0 as the last triggerSound argument.
                    int breaker = 0;
                    if (is_ai_controlled_)
                        breaker = 128;

                    //jumpstart logic
                    if (vehicle_sound_behavior_ != null && current_state_ != CarState.DETACHED)
                    {
                        vehicle_sound_behavior_.triggerSound(("misc_jump"), 1.2f, 1.5f, asp_.volume_ * SingletonManager.AudioMixer.vol_jump_, asp_.volume_ * SingletonManager.AudioMixer.vol_jump_, breaker);
                    }
                }

                is_jumping_ = true;
            }
            else //jumpland logic
            {
                if (is_jumping_)
                {
                    is_jumping_ = false;

                    int breaker = 0;
                    if (is_ai_controlled_)
                        breaker = 128;

                    if (vehicle_sound_behavior_ != null && current_state_ != CarState.DETACHED)
                    {
                        vehicle_sound_behavior_.triggerSound(("misc_land"), 0.95f, 1.1f, asp_.volume_ * SingletonManager.AudioMixer.vol_land_, asp_.volume_ * SingletonManager.AudioMixer.vol_land_, breaker);
                    }
                }
            }
        }
        
        if ( update_attributes_ )
        {
            vehicle_params_.updateVehicleParams(ref current_attributes_.attribute_values_);
            update_attributes_ = false;
        }

        switch (current_state_)
        {
		case CarState.DETACHED:

                if (reg_vehicle_.guide_mode_ != GuideMode.AIR)
                {
                    // While time is scaled below 1 the countdown uses RealTime.deltaTime instead
                    // of the scaled Time.deltaTime. The countdown is frozen while the guide mode
                    // is AIR.
                    crash_time_seconds_countdown_ -= Time.timeScale < 1.0f ? RealTime.deltaTime : Time.deltaTime;
                    if (crash_time_seconds_countdown_ < 0f)
                    {
                        changeState(CarState.REPOSITION);	// tell track to reposition the vehicle on it
                    }
                }

			break;
		case CarState.ATTACHED:
        
            // The Jump button runs the debug action chosen in debug_params_.
            if (Input.GetButtonDown("Jump"))
            {
                processDebugFunction();
            }
                processAirFriction();
            break;
		default:
			break;
        }

		if(wheels_)
		{
			wheels_.updateWheels();
        }
		
		if(render_pose != null)
		{
			calcRenderPose();
        }

        // Once the cornering particles have run longer than the boost time, they stop, and so does
        // the nitro they switched on when corner nitro is enabled.
        if (cornering_object_1 && (cornering_object_1.particleSystem.time > vehicle_params_.GetCorneringBoostTime()))
        {
            cornering_object_1.particleSystem.enableEmission = false;
            cornering_object_1.particleSystem.Stop();
            if (trigger_corner_nitro_)
            {
                setNitroActive(false);
            }
        }

        if (cornering_object_2 && (cornering_object_2.particleSystem.time > vehicle_params_.GetCorneringBoostTime()))
        {
            cornering_object_2.particleSystem.enableEmission = false;
            cornering_object_2.particleSystem.Stop();
        }



		// Pending error correction moves both bodies by the same step, which keeps the hinge
		// geometry intact. Example: error 0.5 with factor 1 is cleared in one frame. A step of
		// 0.001 or less is not applied but is still subtracted from the pending error.
		if( !VectorUtils.isZero(error_correction_) )
		{
            last_applied_correction_ = error_correction_;

			Vector3 step = error_correction_ * error_compensation_factor_;
			
			if(!VectorUtils.isZero(step) && step.magnitude > 0.001f)
			{
				guided_rigid_body_.MovePosition(guided_rigid_body_.position + step);
				my_rigidbody_.MovePosition(my_rigidbody_.position + step);
            }
			
			error_correction_ -= step;
        }
			// Cleared every frame so the next collision can play its impact sound again.
			car_impact_triggered_ = false;
    }

    /// <summary>
    /// Coroutine that switches rotation constraints, hinge spring and gravity together; gravity
    /// ends up on exactly when the spring is off. When val is false it ORs in the X and Z rotation
    /// freezes; otherwise it ANDs the constraints with each of those flags in turn.
    /// </summary>
    System.Collections.IEnumerator setFreezeRot(bool val, bool set_spring_grav)
    {
        // time is a fresh local holding one fixed step, so for any fixed step under 0.5 s the
        // coroutine waits one frame before it applies anything.
        float time = 0.0f;
        time += Time.fixedDeltaTime;
        if (time < 0.5)
        {
            yield return 0;
        }
        if (!val)
        {
            my_rigidbody_.constraints = my_rigidbody_.constraints | RigidbodyConstraints.FreezeRotationX;
            my_rigidbody_.constraints = my_rigidbody_.constraints |= RigidbodyConstraints.FreezeRotationZ;
        }
        else
        {
            my_rigidbody_.constraints = my_rigidbody_.constraints & RigidbodyConstraints.FreezeRotationX;
            my_rigidbody_.constraints = my_rigidbody_.constraints & RigidbodyConstraints.FreezeRotationZ;
        }
        if (my_hinge_joint_)
        {
            my_hinge_joint_.useSpring = set_spring_grav;
        }
        my_rigidbody_.useGravity = !set_spring_grav;
    }

	void FixedUpdate ()
	{
        if (core_vehicle_definition_ == null || reg_vehicle_ == null) return;
        if (Time.deltaTime == 0f) return;

        // A vehicle placed by setFoundRespawningPosition is reattached here on the next physics
        // step.
        if (current_state_ == CarState.RESPAWNING)
        {
			respawnVehicle();
        }

		if(time_on_track_ != 0f)
		{
			// Inside this branch push_recovery_time_ / time_on_track_ is above 1, so Lerp clamps
			// it and the speed floor is the velocity cap times recovery_speed_factor_. Example:
			// cap 50 and factor 0.2 give at least 10 along the guided forward direction.
			if(time_on_track_ < push_recovery_time_)
			{
                float velocity = Mathf.Max(guided_rigid_body_.velocity.magnitude, Mathf.Lerp(0.0f, vehicle_params_.getVelocityCap() * recovery_speed_factor_, (push_recovery_time_ / time_on_track_)));

                guided_rigid_body_.velocity = guided_rigid_body_transform_.forward * velocity;
				crashing_speed_ = 0;	
			}
			else
			{
				push_recovery_time_ = 0;
			}
		}

        // A kinematic guided body receives no forces, so the rest of the step is skipped.
        if (guided_rigid_body_.isKinematic) return;

		if(current_state_ == CarState.ATTACHED)
		{

            // Normal ground sections freeze X/Z rotation, while unfreeze, upside-down and air
            // sections release it. last_freezrot_set_ makes sure the coroutine starts only when
            // the choice changes.
            if (reg_vehicle_ != null && !reg_vehicle_.CurrentTrackSection().track_section_type_.unfreeze_rot_ && !reg_vehicle_.CurrentTrackSection().track_section_type_.upside_down_alignment_section_ && reg_vehicle_.guide_mode_ != GuideMode.AIR)
            {
                if (last_freezrot_set_ == true)
                {
                    StartCoroutine(setFreezeRot(false, false));
                }
                last_freezrot_set_ = false;

            }
            else
            {
                if (last_freezrot_set_ == false)
                {
                    StartCoroutine(setFreezeRot(true, reg_vehicle_ != null ? !reg_vehicle_.CurrentTrackSection().track_section_type_.unfreeze_rot_ : true));
                }
                last_freezrot_set_ = true;

            }

            // This runs first because driveModeForcePush, updateDriftBehaviour and calcRenderPose
            // all read speed_factor_ and angle_factor_.
            updateBaseFactors();
			
			driveModeForcePush();

			updateDriftBehaviour();
			
			updateGhostEffect();

            Vector3 current_velocity = guided_rigid_body_.velocity;
            // The cap check uses the speed measured before this step's push, so it limits speed
            // gained on the previous step.
            if (current_speed_ > vehicle_params_.getVelocityCap())
            {
				guided_rigid_body_.velocity = Vector3.Normalize(current_velocity) * vehicle_params_.getVelocityCap();
            }

			// requires two consecutive frames of contact with another vehicle to not behave normally.
			pushed_ = false;
			
			time_on_track_ += Time.fixedDeltaTime;

            // Tire effects follow the current section's environment; both fall back to STANDARD_
            // when the vehicle is not registered.
            TrackEnviromentType track_enviroment_type = TrackEnviromentType.STANDARD_;

            if(getRegisteredSlotVehicle() != null)
            {
                track_enviroment_type = getRegisteredSlotVehicle().current_lane_items_[(int)LaneItem.CURRENT].track_section_.getSectionType().enviroment_type_;
            }

            if (left_tire_smoke_ != null)
            {
                left_tire_smoke_.updateTrackEnviromentType(track_enviroment_type);
			}

            if (right_tire_smoke_ != null)
            {
                right_tire_smoke_.updateTrackEnviromentType(track_enviroment_type);
            }
		}
		else
		{
            
            // Rotation is released when the vehicle leaves the attached state, and the tires are
            // switched to CRASH effects.
            if(last_freezrot_set_ == false)
            {
			    StartCoroutine(setFreezeRot(true, false));
                last_freezrot_set_ = true;
            }
           
            if (left_tire_smoke_ != null)
            {
                left_tire_smoke_.stopDriftEffects();
            }

            if (right_tire_smoke_ != null)
            {
                right_tire_smoke_.stopDriftEffects();
            }

            // During the START guide mode the guided body is held in place.
            if( reg_vehicle_ != null && reg_vehicle_.guide_mode_ == GuideMode.START )
            {
                guided_rigid_body_.velocity = Vector3.zero;
            }

			if(left_tire_smoke_ != null && getRegisteredSlotVehicle() != null)
			{
				left_tire_smoke_.updateTrackEnviromentType(TrackEnviromentType.CRASH);
			}

			if(right_tire_smoke_ != null && getRegisteredSlotVehicle() != null)
			{
				right_tire_smoke_.updateTrackEnviromentType(TrackEnviromentType.CRASH);
			}

        }
	}

    /// <summary>
    /// Keeps a vehicle in the air converging on its guided body. It crashes the vehicle when either
    /// velocity is zero, when speed falls outside a section's window between two non-normal points,
    /// or when the horizontal headings differ by more than max_angle_delta_. Otherwise it turns the
    /// velocity toward the guide, pulls toward the pin, and snaps back onto the hinge after
    /// recover_time_ of staying close and aligned.
    /// </summary>
    private void updateAirMovement()
    {
        // Degrees per call, not per second. Example: 15 with guide_factor_ 1 lets the velocity
        // turn at most 15 degrees each call.
        float calc_angle_per_sec = max_angle_delta_ * guide_factor_;

        Vector3 target_dir = (guided_rigid_body_.velocity);
        Vector3 my_dir = rigidbody.velocity;
        // The target keeps this body's vertical velocity, so only the horizontal heading is
        // steered.
        target_dir.y = my_dir.y;

        if (VectorUtils.isZero(target_dir) || VectorUtils.isZero(my_dir))
        {
            reg_vehicle_.guide_mode_ = GuideMode.COMPLETE;
            AirCollisionCrash();
            return;
        }

        float target_dir_magnitude = guided_rigid_body_.velocity.magnitude;

        if (reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].control_point_.point_type_ != LaneControlPointType.NORMAL_POINT_ && reg_vehicle_.current_lane_items_[(int)LaneItem.NEXT].control_point_.point_type_ != LaneControlPointType.NORMAL_POINT_)
        {
            float section_lower_cap = reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].track_section_.track_section_type_.lower_speed_cap_;
            float section_upper_cap = reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].track_section_.track_section_type_.upper_speed_cap_;

            // An upper cap of positive infinity means the section sets no speed window.
            if (section_upper_cap != float.PositiveInfinity)
            {
                if (target_dir_magnitude > section_upper_cap || target_dir_magnitude < section_lower_cap)
                {
                    reg_vehicle_.guide_mode_ = GuideMode.COMPLETE;
                    AirCollisionCrash();
                    return;
                }
            }
        }
        Vector3 flat_target_dir = target_dir.normalized;
        flat_target_dir.y = 0.0f;
        Vector3 flat_my_dir = my_dir.normalized;
        flat_my_dir.y = 0.0f;
        if (Vector3.Angle(flat_target_dir, flat_my_dir) > max_angle_delta_)
        {
            reg_vehicle_.guide_mode_ = GuideMode.COMPLETE;
            AirCollisionCrash();
            return;
        }

		Vector3 offset = rigidbody.velocity;
		offset.y = 0;

		// The guided body takes this body's horizontal speed along its own forward axis, so the
		// two bodies move at matching speed.
		guided_rigid_body_.velocity = guided_rigid_body_.transform.forward * (offset.magnitude);

		rigidbody.velocity = Vector3.RotateTowards(base.rigidbody.velocity.normalized, target_dir.normalized, (Mathf.Deg2Rad * calc_angle_per_sec), base.rigidbody.velocity.magnitude) * base.rigidbody.velocity.magnitude;
        Vector3 angular = rigidbody.angularVelocity;
        angular.y = 0;
        rigidbody.angularVelocity = angular;
		
		Vector3 new_forward = Vector3.RotateTowards(transform.forward, guided_rigid_body_.transform.forward, (Mathf.Deg2Rad * calc_angle_per_sec), float.MaxValue);

        new_forward.y = transform.forward.y;

        // The horizontal gap from pivot pin to guided body, scaled by guide_factor_ and the fixed
        // step, with y replaced by 0.1. The same vector is added as a velocity change to both
        // bodies.
        Vector3 calc_error_vec = (guided_rigid_body_transform_.position) - (pivot_pin_position.position);
        calc_error_vec *= guide_factor_ * Time.fixedDeltaTime;
        calc_error_vec.y = 0f + .1f;

        if (!VectorUtils.isZero(calc_error_vec))
        {
            my_rigidbody_.AddForce(calc_error_vec, ForceMode.VelocityChange);

            AddForce(calc_error_vec);
        }

        // Recovery needs a section that is not a bump jump, up vectors within max_angle_delta_,
        // and pin-to-guide distance under recover_distance_. air_movement_update_time_ accumulates
        // only while all three hold.
        if (isInJumpSection() == false && Vector3.Angle(transform.up, guided_rigid_body_.transform.up) < max_angle_delta_ && Vector3.Distance(pivot_pin_position.transform.position, guided_rigid_body_.transform.position) < recover_distance_)
        {
            air_movement_update_time_ += Time.fixedDeltaTime;
            
            transform.LookAt(transform.position + new_forward);

            min_go_factor_ = 1.0f;

            if (air_movement_update_time_ > recover_time_)
            {
                transform.LookAt(transform.position + transform.forward, guided_rigid_body_.transform.up);

                Quaternion new_rotation = guided_rigid_body_transform_.rotation;
                Vector3 target_drag_pos = guided_rigid_body_transform_.position;

                //force align, but make sure hinge joint is connected

                my_transform_.rotation = new_rotation;
                // After rotation the body is moved so the pin lands on the guided body, 0.1
                // higher. Example: guide at (10,0,5) and pin offset (0,0,1) put the origin at
                // (10,0.1,4).
                Vector3 pos_after_rot = pivot_pin_position.position - my_transform_.position;
                my_transform_.position = my_transform_.position + (target_drag_pos - my_transform_.position) - pos_after_rot + Vector3.up * 0.1f;

                if (my_hinge_joint_ == null) my_hinge_joint_ = gameObject.AddComponent<HingeJoint>();

                hinge_desc_.toHingeJoint(my_hinge_joint_);

                my_hinge_joint_.connectedBody = guided_rigid_body_;
                respawnVehicle();

                min_go_factor_ = 0.0f;
                
                bail_effects_.endBailEffects();
                reg_vehicle_.guide_mode_ = GuideMode.COMPLETE;
            }
        }
    }

	/// <summary>
	/// Example: cap 40 and speed 30 give speed_factor_ 0.75. A hinge angle of -12 with limit 30
	/// gives angle_factor_ 0.4; without a hinge both angle values are 0.
	/// </summary>
	private void updateBaseFactors()
	{
        //calculate speed
        float mag = Vector3.Magnitude(guided_rigid_body_.velocity);
        acceleration_ = current_speed_ - mag;
        current_speed_ = mag;
        speed_factor_ = current_speed_ / vehicle_params_.getVelocityCap();

        if (my_hinge_joint_)
        {
            angle_factor_ = Mathf.Clamp01(Mathf.Abs(my_hinge_joint_.angle) / my_hinge_joint_.limits.max);
            last_angle_ = my_hinge_joint_.angle;
        }
        else
        {
            angle_factor_ = 0.0f;
            last_angle_ = 0.0f;
        }
	}

	private void updateDriftBehaviour()
	{
        if (!my_hinge_joint_) return;

        float next_value;
        // Target slip is the pin swing speed relative to the maximum joint velocity, times the
        // drift curve evaluated at momentum times speed_factor_, clamped to 0..1. Example: swing 3
        // of max 6 with curve value 0.8 gives 0.4.
        float spd_factor = Mathf.Clamp01(Mathf.Abs(pivot_velocity_) / vehicle_params_.getMaxJointVelocity() * vehicle_params_.evaluateDriftCurve(Mathf.Clamp01( core_vehicle_definition_.physic_desc_.crash_momentum_.Evaluate ( current_momentum_ ) * speed_factor_ ) )  );

        if (spd_factor > slip_factor_)
        {
            // Rising slip passes 0.1 * Time.deltaTime as SmoothDamp's elapsed time, so the damper
            // advances a tenth of a frame per call. Falling slip uses the default Time.deltaTime
            // with the down time.
            next_value = Mathf.SmoothDamp(slip_factor_, spd_factor, ref slip_damp, wheel_params_.t_up_slip_damp_, Mathf.Infinity, 0.1f * Time.deltaTime);
        }
        else
        {
            next_value = Mathf.SmoothDamp(slip_factor_, spd_factor, ref slip_damp, wheel_params_.t_down_slip_damp_);	
        }

        slip_factor_ = next_value;
		
        float track_forward_lateral_slip = 1.0f;

        if (reg_vehicle_ != null)
        {
            // The lane item at index 1 supplies the section. Upside-down alignment sections cancel
            // slip; snow and ice take lateral slip from the section's speed curve once speed is
            // over 1 and throttle is positive.
            TrackSectionDesc section_desc = reg_vehicle_.current_lane_items_[1].track_section_.getSectionType();
            if (section_desc.upside_down_alignment_section_)
            {
                slip_factor_ = 0.0f;
            }
            else if( current_speed_ > 1.0f && go_factor_ > 0.0f )
            {
                if(section_desc.enviroment_type_ == TrackEnviromentType.SNOW ||
                    section_desc.enviroment_type_ == TrackEnviromentType.ICE)
                {
                    track_forward_lateral_slip = (section_desc.speed_slip_trans_.Evaluate(current_speed_));
                }
            }
        }

		if(wheels_)
		{
			wheels_.setWheelFrictionScale(slip_factor_, track_forward_lateral_slip);
        }

		drifting_ = false;
        // It counts as a drift only with hinge angle over 12% of the limit, slip over 0.5 or
        // reduced lateral grip, and speed over 60% of the cap. Tire smoke starts only if it is not
        // already playing and stops on every other step.
        if (current_state_ == CarState.ATTACHED && angle_factor_ > 0.12f)      // make sure its not just bad cornering
		{
            if ((slip_factor_ > 0.5f || track_forward_lateral_slip < 1f) && speed_factor_ > 0.6f)
            {
                drifting_ = true;
                if (left_tire_smoke_ != null)
                {
                    if (!left_tire_smoke_.isPlayingDrift())
                    {
                        left_tire_smoke_.startDriftEffects();
                    }
                }

                if (right_tire_smoke_ != null)
                {
                    if (!right_tire_smoke_.isPlayingDrift())
                    {
                        right_tire_smoke_.startDriftEffects();
                    }
                }
            }
        }

        if (!drifting_)
        {
            if (left_tire_smoke_ != null)
            {
                left_tire_smoke_.stopDriftEffects();
            }

            if (right_tire_smoke_ != null)
            {
                right_tire_smoke_.stopDriftEffects();
            }
        }

		float angle_calculated = Vector3.Angle(transform.forward, guided_rigid_body_transform_.forward);

        // The sign is +1 when the guided body's forward points to this body's right, -1 otherwise.
        int inverse = Vector3.Dot(transform.right, guided_rigid_body_transform_.forward) > 0 ? 1 : -1;
		
		pivot_velocity_dir_ = inverse;

		// True when pivot_velocity_ is zero or has the same sign as that direction, which selects
		// the swing-under multiplier; the opposite sign selects swing-over.
		if(Mathf.Abs(pivot_velocity_) * inverse == pivot_velocity_)
		{
            // Example: speed factor 0.8, swing 2, angle 10 and multiplier 0.1 give torque 1.6,
            // which is applied. A magnitude of 1 or less is ignored, and the factor over 0.016667
            // scales the impulse to a 60 Hz step.
            float torque = speed_factor_ * pivot_velocity_ * angle_calculated * wheel_params_.swing_under_multiplier_;

            if(Mathf.Abs(torque) > 1f)
            {
                base.rigidbody.AddTorque(Vector3.up * torque * (Time.fixedDeltaTime / 0.016667f), ForceMode.VelocityChange);
            }
		}
		else
		{
            float torque = speed_factor_ * pivot_velocity_ * angle_calculated * wheel_params_.swing_over_multiplier_;

            if (Mathf.Abs(torque) > 1f)
            {
                base.rigidbody.AddTorque(Vector3.up * torque * (Time.fixedDeltaTime / 0.016667f), ForceMode.VelocityChange);
            }
		}
	}

	private void updateGhostEffect()
	{
		if(ghost_timer_ <= 0)
		{
			return;
        }
		
		ghost_timer_ -= Time.fixedDeltaTime;

        // Power drops 4 per second while rim_inc_ is true and rises otherwise, bouncing between
        // 0.5 and 3. One sweep takes 2.5 / 4 = 0.625 s.
        rim_power_ -= rim_inc_ ? Time.fixedDeltaTime * 4 : -Time.fixedDeltaTime * 4;
        
        if(rim_power_ <= 0.5f)
        {
            rim_inc_ = false;
            rim_power_ = .5f;
        }
        else if (rim_power_ >= 3f)
        {
            rim_inc_ = true;
            rim_power_ = 3;
        }

        // current_rim_effect_materials_ is filled by setGhostMaterial through the setGhostEffect
        // call made before the timer starts.
        for (int i = 0; i < current_rim_effect_materials_.Length; ++i)
        {
            if (current_rim_effect_materials_[i] != null)
            {
                current_rim_effect_materials_[i].SetFloat("_RimPower", rim_power_);
            }
        }

		if(ghost_timer_ <= 0f)
		{
			Vector3 my_pos = my_transform_.position;
			// Ghosting is extended by 0.2 s while any other registered vehicle is within 2 m, so
			// solid collisions never resume inside another car.
			for(int i=0;i<track_.registered_vehicles_.Length;++i)
			{
				if(track_.registered_vehicles_[i].slot_vehicle_ != this &&
                   track_.registered_vehicles_[i].slot_vehicle_.my_transform_ != null &&
					Mathf.Abs(Vector3.Distance(track_.registered_vehicles_[i].slot_vehicle_.my_transform_.position, my_pos))  <= 2f)
				{
					ghost_timer_ = 0.2f;
					return;
				}
			}

            rim_power_ = 0;
            GameObject mCHildObj = CustomMonoBehaviour.getChildByName(render_pose.gameObject, getCoreVehicleDefinition().vehicle_renderables_.root_renderable_);
            if (!mCHildObj)
            {
                mCHildObj = render_pose.gameObject;
            }

			// Renderers named in the ghost switches get their standard material back; missing
			// children are skipped.
			for (int i = 0; i < ghost_materials_.Length; ++i )
			{
                GameObject obj = CustomMonoBehaviour.getChildByName(mCHildObj.gameObject, ghost_materials_[i].game_object_name_);
                if (!obj)
                {
                    continue;
                }

                MeshRenderer crespawn = obj.GetComponent<MeshRenderer>();
                if (crespawn)
                {
                    crespawn.material = ghost_materials_[i].std_material_;
                }
            }

            original_layer_name_ = "VehiclePhysic";
            gameObject.layer = LayerMask.NameToLayer(original_layer_name_);
		}
	}

    private void changeState(CarState to_state)
    {
        // Setting the current state again is a no-op.
        if (to_state == current_state_)
        {
            return;
        }
        current_state_ = to_state;
    }

    /// <summary>
    /// Only acts in REPOSITION. It rotates and moves this body so the pivot pin sits on the guided
    /// body, zeroes velocities of non-kinematic bodies, and rebuilds the hinge from hinge_desc_. It
    /// also ends bail and dust effects and asks the guide to rebuild, then leaves the vehicle in
    /// RESPAWNING for FixedUpdate to reattach.
    /// </summary>
    public void setFoundRespawningPosition()
	{
        if (current_state_ != CarState.REPOSITION)
        {
            return;
        }
        Quaternion new_rotation = guided_rigid_body_transform_.rotation;
        Vector3 target_drag_pos = guided_rigid_body_transform_.position;

		//force align, but make sure hinge joint is connected
	
		my_transform_.rotation = new_rotation;
		Vector3 pos_after_rot = pivot_pin_position.position - my_transform_.position;
		my_transform_.position = my_transform_.position + (target_drag_pos - my_transform_.position) - pos_after_rot;

        if (!guided_rigid_body_.isKinematic)
        {
            guided_rigid_body_.velocity = Vector3.zero;
            guided_rigid_body_.angularVelocity = Vector3.zero;
        }

        if (!my_rigidbody_.isKinematic)
        {
            my_rigidbody_.velocity = Vector3.zero;
            my_rigidbody_.angularVelocity = Vector3.zero;
        }

        if (my_hinge_joint_ == null) my_hinge_joint_ = gameObject.AddComponent<HingeJoint>();

        hinge_desc_.toHingeJoint(my_hinge_joint_);

        my_hinge_joint_.connectedBody = guided_rigid_body_;

        // A player vehicle coming back from a crash, marked by a pending push recovery time, turns
        // ghostly for shield_recovery_time_ unless its shield is active. The pulse starts at 0.5
        // and rising.
        if (!is_ai_controlled_ && !shield_booster_.isActive() && push_recovery_time_ > 0)
        {
            setGhostEffect(0.0f);
            ghost_timer_ = physic_params_.shield_recovery_time_;
            rim_inc_ = false;
            rim_power_ = .5f;
        }

        if (bail_effects_) bail_effects_.endBailEffects();

        if (dust_emitter_ && dust_emitter_.enableEmission)
        {
            dust_emitter_.enableEmission = false;
        }

        if (track_helper_)
        {
            track_helper_.rebuild_buffer_ = true;
        }

        changeState(CarState.RESPAWNING);
	}


	/// <summary>
	/// Runs from FixedUpdate in RESPAWNING and from air recovery. setCrashMode(false) resets the
	/// vehicle, then the render pose is realigned and the state set to ATTACHED before respawn
	/// listeners are told.
	/// </summary>
	private void respawnVehicle()
	{
        setCrashMode(false);
        calcRenderPose();
        changeState(CarState.ATTACHED);
        if (respawn_delegate_ != null) respawn_delegate_.Invoke(this);

        error_correction_ = Vector3.zero;

        corner_controller_.resetStability();
	}

	/// <summary>
	/// Returns false, changing nothing, unless the vehicle is attached and crashes are enabled; the
	/// return value lets callers apply impulses and notify listeners only for a crash that actually
	/// started. It records the crash speed, detaches, arms 1 s of push recovery, plays the crash
	/// sound (not mixer-scaled for bikes) and calls crash listeners.
	/// </summary>
	private bool StartCrash(CrashType crash_reason)
	{
        if (current_state_ != CarState.ATTACHED || !vehicle_params_.crashingEnabled()) // if you are already crashing no need to reset crash effect information
            return false;

		StaticDbg.__LOG(crash_reason.ToString());

        crashing_speed_ = current_speed_;
		detatchVehicle();

        push_recovery_time_ = 1.0f;

		if(vehicle_sound_behavior_)
		{
            if (core_vehicle_definition_.audio_desc_.is_bike_)
            {
                vehicle_sound_behavior_.triggerSound(("misc_crash"), 0.9f, 1.1f, asp_.volume_, asp_.volume_, asp_.priority_ );
            }
            else
            {
                vehicle_sound_behavior_.triggerSound(("misc_crash"), 0.9f, 1.1f, asp_.volume_ * SingletonManager.AudioMixer.vol_impact_, asp_.volume_ * SingletonManager.AudioMixer.vol_impact_, (asp_.priority_));
            }
		}

		if(crash_delegate_ != null)
		{
			crash_delegate_.Invoke(this, crash_reason);	
		}

        return true;
    }

    private void detatchVehicle()
    {
        // The break force is lowered to 0 before the break handler is called directly.
        if (my_hinge_joint_ && my_hinge_joint_.breakForce != 0f)
        {
            my_hinge_joint_.breakForce = 0f;
        }

        OnJointBreak();
    }
    
    public void SpeedDependantCrash()
	{
		StartCrash(CrashType.SPEED_DEPENDANT_CRASH);
    }
    
    public void AirCollisionCrash()
    {
        StartCrash(CrashType.AIR_COLLISION_CRASH);
    }
    
    public void LaneChangeCrash(SlotVehicle lane_changing_vehicle, Collision collision_info)
    {
        if (StartCrash(CrashType.LANECHANGE_CRASH))
        {
            // The impulse acts at the first contact point raised or lowered to the guided body's
            // height, so collision_info needs at least one contact. Example: other speed 30 with
            // crash multiplier 100 gives 3 times the direction of relative velocity plus up.
            Vector3 me = collision_info.contacts[0].point;
            me.y = guided_rigid_body_transform_.position.y;
            base.rigidbody.AddForceAtPosition((Vector3.Normalize(collision_info.relativeVelocity) + Vector3.up) * (lane_changing_vehicle.current_speed_) * vehicle_params_.getVehicleCrashMulti() / 1000f, me);

            if (collisionListener != null) collisionListener.Invoke(CollisionType.LANE_CHANGE_COLLISION, lane_changing_vehicle);
        }
	}

    /// <summary>
    /// Used when the two vehicles are more than 3 sections apart, for example lapped cars. Each
    /// crashes with a purely upward impulse scaled by the other's speed.
    /// </summary>
    public void VehicleCollisionCrossOverCrash(SlotVehicle other_vehicle, Collision collision_info)
    {
        Vector3 me = collision_info.contacts[0].point;
        me.y = guided_rigid_body_transform_.position.y;
        if (StartCrash(CrashType.VEHICLE_COLLISION_CRASH))
        {
            base.rigidbody.AddForceAtPosition((Vector3.up) * (other_vehicle.current_speed_) * vehicle_params_.getVehicleCrashMulti() / 1000f, me);

            if (collisionListener != null) collisionListener.Invoke(CollisionType.STANDARD_VEHICLE_COLLISION, other_vehicle);
        }

        // The first vehicle of the pair to reach this point sets the flag on both, so the mirrored
        // call on the other vehicle skips its impact sound.
        if (car_impact_triggered_) return;

		other_vehicle.car_impact_triggered_ = true;
		car_impact_triggered_ = true;

        if (vehicle_sound_behavior_)
        {
            if (core_vehicle_definition_.audio_desc_.is_bike_)
            {
                vehicle_sound_behavior_.triggerSound(("misc_crash"), 0.9f, 1.1f, asp_.volume_, asp_.volume_, asp_.priority_);
            }
            else
            {
                vehicle_sound_behavior_.triggerSound(("misc_crash"), 0.9f, 1.1f, asp_.volume_ * SingletonManager.AudioMixer.vol_impact_, asp_.volume_ * SingletonManager.AudioMixer.vol_impact_, (asp_.priority_));
            }
        }
    }

    /// <summary>
    /// Like the crossover crash but with no impulse; listeners are told only if the crash actually
    /// started.
    /// </summary>
    public void VehicleCollisionCrash(SlotVehicle other_vehicle, Collision collision_info)
    {
		Vector3 me = collision_info.contacts[0].point;
		me.y = guided_rigid_body_transform_.position.y;
        if (StartCrash(CrashType.VEHICLE_COLLISION_CRASH) )
		{
            if (collisionListener != null) collisionListener.Invoke(CollisionType.STANDARD_VEHICLE_COLLISION, other_vehicle);
		}

        if (car_impact_triggered_) return;

        other_vehicle.car_impact_triggered_ = true;
        car_impact_triggered_ = true;

        if (vehicle_sound_behavior_)
        {
            if (core_vehicle_definition_.audio_desc_.is_bike_)
            {
                vehicle_sound_behavior_.triggerSound(("misc_crash"), 0.9f, 1.1f, asp_.volume_, asp_.volume_, asp_.priority_);
            }
            else
            {
                vehicle_sound_behavior_.triggerSound(("misc_crash"), 0.9f, 1.1f, asp_.volume_ * SingletonManager.AudioMixer.vol_impact_, asp_.volume_ * SingletonManager.AudioMixer.vol_impact_, (asp_.priority_));
            }
        }
    }

    public void DriftCrash()
	{
        StartCrash(CrashType.DRIFT_CRASH);
	}

    public void ExternalCollisionCrash()
	{
        StartCrash(CrashType.EXTERNAL_COLLISION_CRASH);
	}

    public void pathErrorCrash()
    {
    }
	
	/// <summary>
	/// Leaving crash mode fully resets the vehicle. Entering it zeroes time on track, which makes
	/// isCrashing true, and starts bail effects.
	/// </summary>
	private void setCrashMode(bool Crashing)
	{
        if (!Crashing)
        {
            resetVehicle();
            return;
        }
		
		time_on_track_ = 0;

		if(bail_effects_)
		{
            bail_effects_.startBailEffects();
		}
	}

    /// <summary>
    /// Clears smoothing velocities, error state, timers and the throttle floor. Guide mode goes
    /// back to COMPLETE so the lane follower is not left in AIR or START after a crash.
    /// </summary>
    public void resetVehicle()
    {
        min_go_factor_ = 0f;
        slip_damp = 0.0f;
        alignment_vel_ = Vector3.zero;
        last_alignment_normal_ = Vector3.up;
        pos_alignment_vel_ = Vector3.zero;
        error_correction_ = Vector3.zero;
        error_allowance_timer_ = 0.0f;
        time_on_track_ = 0.0f;
		
		//back to safe recoverable settings
		if(reg_vehicle_ != null)
		{
			reg_vehicle_.guide_mode_ = GuideMode.COMPLETE;
		}
    }

    /// <summary>
    /// With nitro active the throttle is also stored on the booster, and driveModeForcePush reads
    /// it back from there.
    /// </summary>
    public void Accelerate(float factor)
    {
        go_factor_ = factor;

        if (nitro_booster_ && nitro_booster_.isActive() )
        {
            nitro_booster_.CurrentAcceleration = go_factor_;
        }
    }

	public void StartLaneChange(bool left)
	{
		// Example: a left change on a track driven backwards gives +1. Only player vehicles that
		// are not detached play the click.
		lane_change_pending_ = left ? -1 : 1;

		if(track_forward_ == false)	
		{
			lane_change_pending_ = -lane_change_pending_;
        }

        if (current_state_ != CarState.DETACHED && !is_ai_controlled_)
        {
            SingletonManager.SoundTools.playSoundOneShot("lane_change", 0, SingletonManager.AudioMixer.vol_lane_change_, false, 1.0f, 1.0f);    
        }
	}

    public void StopLaneChange()
    {
        lane_change_pending_ = 0;
        if (current_state_ != CarState.DETACHED && !is_ai_controlled_)
        {
            SingletonManager.SoundTools.playSoundOneShot("lane_change", 0, SingletonManager.AudioMixer.vol_lane_change_, false, 1.0f, 1.0f);
        }
     }

	/// <summary>
	/// Skips the remaining crash countdown; it does nothing unless the vehicle is detached.
	/// </summary>
	public void RespawnVehicle()
	{
		if(current_state_ != CarState.DETACHED)
			return;	

		TimeUntilRespawn = 0;

		changeState(CarState.REPOSITION);
	}

    /// <summary>
    /// Capture listeners run before the vehicle's parent object is deactivated.
    /// </summary>
    public void OnVehicleCaptured()
    {
        if (captureListener != null) captureListener.Invoke();

        transform.parent.gameObject.SetActive(false);
    }

    public void setVehicleToStartPos(VehicleStartPoint point)
    {
        if (track_ == null) return;

        Vector3 position = point.transform.position;
        bool is_flipped_flip = point.getSectionIsFlipped();

        starting_section_index_ = point.getSectionId();
        // On flipped sections lane 1 becomes 0 and any other lane id becomes 1. getClosestCpIndex
        // also snaps position to that control point.
        starting_lane_index_ = is_flipped_flip ? (point.lane_id_ == 1 ? 0 : 1) : point.lane_id_;
        starting_cp_index_ = track_.track_sections_[starting_section_index_].track_section_lanes_[starting_lane_index_].getClosestCpIndex(point.transform.position, out position);

        RegisteredSlotVehicle temp = track_.getRegisteredSlotVehicle(this);

        track_.setLaneItems(temp, null);

        // Tracing both values of track_forward_, the double sign change leaves the guided body
        // facing the start point's right axis, with up taken from the next lane position.
        Vector3 mforward = !track_forward_ ? point.transform.right : -point.transform.right;
        Vector3 up_next = temp.getNextLanePosition().transform.up;

        mforward = track_forward_ ? mforward : -mforward;

        guided_rigid_body_transform_.position = position;
        guided_rigid_body_transform_.LookAt(guided_rigid_body_transform_.position - mforward, up_next);

        // The state is written directly so setFoundRespawningPosition accepts the call and moves
        // the vehicle to RESPAWNING.
        current_state_ = CarState.REPOSITION;

        setFoundRespawningPosition();
    }

    public void SetAirState()
    {
    }

    /// <summary>
    /// The first ranking is only recorded. Later changes report new minus old rank, so moving from
    /// 3rd to 2nd passes -1.
    /// </summary>
    public void setRanking(int new_rank, SlotVehicle vehicle_overtook)
    {
        if (last_rank_ != -1 && last_rank_ != new_rank)
        {
            if(overtake_delegate_ != null) overtake_delegate_.Invoke(this, vehicle_overtook, new_rank - last_rank_);   
        }

        last_rank_ = new_rank;
    }

    public void startCornerEvaluation()
    {
        if ( corner_evaluation_start_delegate_ != null) corner_evaluation_start_delegate_.Invoke(this);
    }

    public void triggerHelpedMsg()
    {
        if(corner_evaluation_end_delegate_ != null) corner_evaluation_end_delegate_.Invoke(this, -1.0f);
    }

    /// <summary>
    /// Any cornering help during the corner scores 0. Listeners get the score, effects play only
    /// for a positive score, and the corner counters are cleared for the next corner.
    /// </summary>
    public void resetCornerEvaluation()
    {
        float factor = getFinalCornerFactor();

        if (corner_helper != 0)
        {
            factor = 0.0f;
        }
        if (corner_evaluation_end_delegate_ != null) corner_evaluation_end_delegate_.Invoke(this, factor);

        if ( factor > 0f )
        {
            triggerCorneringEffects(factor);
        }

        time_in_corner_ = 0f;
        corner_evaluation_ = 0f;
        corner_helper = 0.0f;
    }

    /// <summary>
    /// Listeners hear only changes of state: 1 when an incoming lane change ends, 0 when it starts.
    /// </summary>
    public void incomingLaneChangeOff()
    {
        if (incoming_lane_change_ && switch_incoming_delegate_ != null) switch_incoming_delegate_.Invoke(this, 1.0f);
        incoming_lane_change_ = false;
    }

    public void incomingLaneChangeOn()
    {
        if (!incoming_lane_change_ && switch_incoming_delegate_ != null) switch_incoming_delegate_.Invoke(this, 0.0f);
        incoming_lane_change_ = true;
    }

    public void evaluateLaneChange()
    {
        // Example: 0.2 s pending with a 0.5 s maximum gives 0.4; anything at or above the maximum
        // gives 1.
        float factor = Mathf.Clamp01(pending_lane_change_timer_ / max_lanechange_timer_);

        if (switch_evaluation_delegate_ != null) switch_evaluation_delegate_.Invoke(this, factor);
        
        pending_lane_change_timer_ = 0.0f;

        if(track_helper_ != null)
        {
            track_helper_.rebuild_buffer_ = true;
        }
    }

    /// <summary>
    /// Scores at or above the perfect threshold turn on nitro and two looping particle objects at
    /// the trail points, parented beside the nitro. They are created once and replayed; Update
    /// stops them after the boost time.
    /// </summary>
    public void triggerCorneringEffects(float factor)
    {
        if (factor >= CorneringEvaluator.PERFECT_CORNER)
        {
            if (test_cornering_prefab_ && nitro_booster_ != null)
            {
                if (trigger_corner_nitro_)
                {
                    setNitroActive(true);
                }

                if (cornering_object_1 == null)
                {
                    cornering_object_1 = Instantiate(test_cornering_prefab_, right_trail_position_.transform.position, nitro_booster_.transform.rotation) as GameObject;
                    cornering_object_1.transform.parent = nitro_booster_.transform.parent;

                    cornering_object_1.particleSystem.loop = true;
                }

                if (cornering_object_2 == null)
                {
                    cornering_object_2 = Instantiate(test_cornering_prefab_, left_trail_position_.transform.position, nitro_booster_.transform.rotation) as GameObject;
                    cornering_object_2.transform.parent = nitro_booster_.transform.parent;

                    cornering_object_2.particleSystem.loop = true;
                }

                
				
                cornering_object_1.particleSystem.Play();
                cornering_object_1.particleSystem.enableEmission = true;
                cornering_object_2.particleSystem.Play();
                cornering_object_2.particleSystem.enableEmission = true;
            }
		}
    }

    /// <summary>
    /// Does nothing when the description has no ghost material switches. Transparency 0 uses a
    /// matching rim material where one exists; otherwise the ghost material is used. The vehicle
    /// moves to the GhostVehicle layer.
    /// </summary>
    public void setGhostEffect(float initial_transparency)
    {
        if (core_vehicle_definition_ == null || getCoreVehicleDefinition().vehicle_renderables_.ghost_material_switches_.Length <= 0)
        {
            return;
        }

		GameObject mCHildObj = CustomMonoBehaviour.getChildByName(render_pose.gameObject, getCoreVehicleDefinition().vehicle_renderables_.root_renderable_);
		if(!mCHildObj)
		{
			mCHildObj = render_pose.gameObject;
        }

        if (ghost_materials_ == null || ghost_materials_.Length <= 0)
        {
            setGhostMaterial();
        }

        for (int i = 0; i < ghost_materials_.Length; ++i)
        {
            GameObject obj = CustomMonoBehaviour.getChildByName(mCHildObj.gameObject, ghost_materials_[i].game_object_name_);
            if (!obj)
            {
                continue;
            }

            MeshRenderer crespawn = obj.GetComponent<MeshRenderer>();
            if (crespawn)
            {
                crespawn.material = initial_transparency == 0 && current_rim_effect_materials_ != null && i < current_rim_effect_materials_.Length && current_rim_effect_materials_[i] != null ? current_rim_effect_materials_[i] : ghost_materials_[i].material_;
                crespawn.material.SetFloat("_Transparency", initial_transparency);
            }
        }

		original_layer_name_ = "GhostVehicle";
		gameObject.layer = LayerMask.NameToLayer("GhostVehicle");
    }

    /// <summary>
    /// Returns the materials currently on each named renderer. Entries stay null where the child or
    /// its MeshRenderer is missing, and null is returned when there are no ghost switches.
    /// </summary>
    public MaterialSwitch[] getGhostMaterials()
    {
        if (core_vehicle_definition_ == null || getCoreVehicleDefinition().vehicle_renderables_.ghost_material_switches_.Length <= 0)
        {
            return null;
        }

        GameObject mCHildObj = CustomMonoBehaviour.getChildByName(render_pose.gameObject, getCoreVehicleDefinition().vehicle_renderables_.root_renderable_);
        if (!mCHildObj)
        {
            mCHildObj = render_pose.gameObject;
        }

        if (ghost_materials_ == null || ghost_materials_.Length <= 0)
        {
            setGhostMaterial();
        }

        MaterialSwitch[] ret = new MaterialSwitch[ghost_materials_.Length];

        for (int i = 0; i < ghost_materials_.Length; ++i)
        {
            GameObject obj = CustomMonoBehaviour.getChildByName(mCHildObj.gameObject, ghost_materials_[i].game_object_name_);
            if (!obj)
            {
                continue;
            }

            MeshRenderer crespawn = obj.GetComponent<MeshRenderer>();
            if (crespawn)
            {
                ret[i] = new MaterialSwitch();
                ret[i].game_object_name_ = ghost_materials_[i].game_object_name_;
                ret[i].material_ = crespawn.material;
            }
        }

        return ret;
    }

    /// <summary>
    /// Switch entries are copied into new objects, so overrideGhostMaterial changes only this
    /// vehicle's list. Rim materials are the description's own array.
    /// </summary>
    void setGhostMaterial()
    {
        if (ghost_materials_ == null || ghost_materials_.Length <= 0)
        {
            MaterialSwitch[] ghosts = getCoreVehicleDefinition().vehicle_renderables_.ghost_material_switches_;

            ghost_materials_ = new MaterialSwitch[ghosts.Length];
            for (int i = 0; i < ghosts.Length; ++i)
            {
                ghost_materials_[i] = new MaterialSwitch();
                ghost_materials_[i].game_object_name_ = ghosts[i].game_object_name_;
                ghost_materials_[i].material_ = ghosts[i].material_;
                ghost_materials_[i].std_material_ = ghosts[i].std_material_;
            }
        }

        if (current_rim_effect_materials_ == null)
        {
            current_rim_effect_materials_ = getCoreVehicleDefinition().vehicle_renderables_.rim_effect_material_;
        }
    }

    /// <summary>
    /// Only the first ghost entry is replaced, and only when the list is non-empty and the override
    /// is not null.
    /// </summary>
    public void overrideGhostMaterial(MaterialSwitch override_mat)
    {
        setGhostMaterial();

        if (ghost_materials_ != null && ghost_materials_.Length > 0 && override_mat != null)
        {
            ghost_materials_[0] = override_mat;
        }
    }

	private void driveModeForcePush()
	{
        // The throttle floor raises input while recovering in air. Nitro replaces both with its
        // stored acceleration times the cornering boost power.
        float go = Mathf.Max(go_factor_, min_go_factor_);
        
        if (nitro_booster_ != null && nitro_booster_.isActive())
        {
            go_factor_ = nitro_booster_.CurrentAcceleration;
            go = go_factor_ * vehicle_params_.GetCorneringBoostPower();
        }

        current_time_on_gass_smooth_ = Mathf.Clamp01(Mathf.SmoothDamp(current_time_on_gass_smooth_, go > 0 ? 1.0f : 0f, ref current_time_on_gass_smooth_vel, physic_params_.current_time_on_gass_smooth_time_damp_));

        if (time_on_gas_debug_graph_ != null)
        {
            time_on_gas_debug_graph_.sample_pos_ = current_time_on_gass_smooth_;
        }

        Vector3 last_vel = guided_rigid_body_.velocity;

        // Motor input speed is offset by 1 minus the motor scale, and throttle is raised by slip
        // times the drift boost factor. Example: speed 20, scale 0.8, throttle 1, slip 0.5 and
        // boost 0.2 give inputs 20.2 and 1.1.
        motor_simulation_.Update(current_speed_ + (1.0f - vehicle_params_.getMotorScale()),
            go + (slip_factor_ * physic_params_.drift_boost_factor_),
            true, Time.fixedDeltaTime);


		if (engine_debug_graph_ != null)
		{
            engine_debug_graph_.sample_pos_ = motor_simulation_.getInternalRPM();
		}
        
        float motor_force = getMotorForce();

        // Forward force depends on raw go_factor_, not the floored go, and is blocked while
        // test_jump_time_ is running.
        if (go_factor_ > 0.0f && test_jump_time_ <= 0f)
        {
            Vector3 add_force = Vector3.Normalize(guided_rigid_body_transform_.forward) * motor_force;
            if (motor_force > 0f)
            {
                AddForce(add_force);
            }
        }
        else if (current_speed_ > 1f && !pushed_)
        {
            // Without throttle and at speed over 1, braking grows with the next control point's
            // angular movement relative to the track maximum, scaled by speed, the corner curve
            // and grip left over from slip. In a jump it equals the whole speed. The total is
            // applied at 60%.
            IndexedLanePosition[] temp = track_.getIndexedPositionsOfVehicle(this);
            float decell_factor = 0.0f;

            if (test_jump_time_ > 0.0f )
            {
                decell_factor = current_speed_;
            }
            else if (temp != null)
            {
                float angular_factor = Mathf.Clamp01(temp[(int)LaneItem.NEXT].control_point_.angular_movement_factor_ / track_.max_element_delta_angle_);
                decell_factor = angular_factor * physic_params_.cornering_deceleration_increase_ * current_speed_ * physic_params_.corner_decell_curve_.Evaluate(speed_factor_) * (1.0f - slip_factor_);
            }

            Vector3 add_force = guided_rigid_body_transform_.forward * (vehicle_params_.getBreakForce() + decell_factor) * Time.fixedDeltaTime;

            AddForce(-add_force * 0.6f);
        }
        else if ( !pushed_)
        {
            // At speed 1 or below with no throttle, velocity is cut to 60% each step.
            guided_rigid_body_.velocity = guided_rigid_body_.velocity * 0.6f;
        }

		// gradient push
		float grad_drag = 0.0f;
        if (!pushed_ && (int)reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].control_point_.point_type_ == (int)LaneControlPointType.NORMAL_POINT_ && reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].track_section_.getSectionType().allow_drag_)
		{
            // The rise to the next control point times speed becomes drag, only on normal points
            // in sections that allow it. Example: 0.5 m rise at speed 20 gives 10, times weight
            // 0.1 gives 1.0, then capped at grad_drag_max_.
            grad_drag = (reg_vehicle_.current_lane_items_[(int)LaneItem.NEXT].getControlPointPosition().y - reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].getControlPointPosition().y) * current_speed_;
		}
        float final_grad = Mathf.Clamp(grad_drag * grad_drag_weight_, 0.0f, grad_drag_max_);
        if (guided_rigid_body_.drag == 0)
        {
            grad_drag_last_ = 0f;
        }
        // Only this step's gradient share replaces last step's, leaving drag set by pushes intact.
        // When drag is already 0 the old share is forgotten first.
        guided_rigid_body_.drag = Mathf.Clamp(guided_rigid_body_.drag - grad_drag_last_ + final_grad, 0.0f, float.MaxValue);
        grad_drag_last_ = final_grad;
	}

	/// <summary>
	/// Holds the last freeze choice so setFreezeRot starts only when it changes.
	/// </summary>
	private bool last_freezrot_set_ = false;

	public float grad_drag_last_ = 0.0f;
	
	public float grad_drag_weight_ = 0.1f;
	public float grad_drag_max_ = 1.0f;
	public float up_align_test_ = 2.0f;

    /// <summary>
    /// Seconds spent on a speed-dependent point, accumulated in processAirFriction. While above 0
    /// it blocks motor force and makes braking equal to the full speed.
    /// </summary>
    [HideInInspector]
    public float test_jump_time_ = 0.0f;

	
	/// <summary>
	/// Places render_pose 0.05 above the guided body while attached, and above the pivot pin
	/// otherwise. It then blends its heading toward this body and re-orthogonalises forward against
	/// up before LookAt.
	/// </summary>
	public void calcRenderPose()
	{
        Transform aligned_object = current_state_ == CarState.ATTACHED ? guided_rigid_body_transform_ : pivot_pin_position;

		Transform applied_transform = my_transform_;

		render_pose.position = aligned_object.position + Vector3.up * 0.05f;
        
		// Slerp clamps its factor to 1, so 333 * deltaTime reaches 1 at any frame longer than 3 ms
		// and the heading snaps.
		Vector3 forward_alignment = Vector3.Slerp(render_pose.forward, applied_transform.forward, 333 * Time.deltaTime);
        Vector3 upward_alignment = applied_transform.up;

		if(physic_params_.vehicle_type != VehicleType.Standard_Car_)
		{
			// Tilt grows with pin swing times speed factor cubed, clamped to the cap. Example:
			// swing 2, speed factor 0.5, factor 20 and cap 30 give 5, which is 1/6 of the cap
			// before damping.
			bike_tilt_ = Mathf.Clamp(pivot_velocity_ * speed_factor_ * speed_factor_ * speed_factor_ * physic_params_.bike_tilt_target_factor_, -physic_params_.bike_tilt_target_cap_, physic_params_.bike_tilt_target_cap_);

			float percentage = bike_tilt_ / physic_params_.bike_tilt_target_cap_;
			
			tilt_factor_ = damped_tilt_.Update(percentage);

			Vector3 morph_cross = Vector3.Cross(forward_alignment, upward_alignment) * (tilt_factor_ >= 0 ? 1 : -1);

			if(physic_params_.vehicle_type == VehicleType.Motocross_Bike)
			{
				forward_alignment = Vector3.Slerp(forward_alignment, morph_cross, Mathf.Abs(tilt_factor_) * physic_params_.bike_drift_slerp_factor_cap_);
			}

			upward_alignment = Vector3.Slerp(upward_alignment, morph_cross, Mathf.Abs(tilt_factor_) * physic_params_.bike_tilt_slerp_factor_cap_);
			
			Vector3 right = Vector3.Cross(forward_alignment, upward_alignment);
			// Right and up are rebuilt from the bent forward so the three axes stay perpendicular.
			Vector3 bike_up = -(Vector3.Cross(forward_alignment, right));

			upward_alignment = bike_up;
		}

        if (reg_vehicle_ != null)
        {
            bool jump_vehicle = reg_vehicle_.current_lane_items_[1].control_point_.point_type_ == LaneControlPointType.SPEED_DEPENDENT_ && reg_vehicle_.current_lane_items_[1].control_point_.point_type_ == LaneControlPointType.SPEED_DEPENDENT_;

            if (jump_vehicle)
            {
                // On speed-dependent points up follows slowly at up_align_test_ * deltaTime (about
                // 0.033 at 60 fps); elsewhere 100 * deltaTime snaps it.
                upward_alignment = Vector3.Slerp(render_pose.up, upward_alignment, up_align_test_ * Time.deltaTime);
                // -(f x u) x u equals f minus its component along u, so forward is projected onto
                // the plane perpendicular to up.
                forward_alignment = -(Vector3.Cross(Vector3.Cross(forward_alignment, upward_alignment), upward_alignment));
            }
            else
            {
                upward_alignment = Vector3.Slerp(render_pose.up, upward_alignment, 100 * Time.deltaTime);
                forward_alignment = -(Vector3.Cross(Vector3.Cross(forward_alignment, upward_alignment), upward_alignment));
            }
        }

		render_pose.LookAt(render_pose.position + forward_alignment, upward_alignment);

        if (bike_steering_controller_ != null)
        {
            bike_steering_controller_.alignObjects(aligned_object.forward, upward_alignment);
        }
	}

    public bool isInJumpSection()
    {
        if (reg_vehicle_ == null) return false;

        return reg_vehicle_.current_lane_items_[1].control_point_.point_type_ == LaneControlPointType.BUMP_JUMP_;
    }

	/// <summary>
	/// True when this vehicle has covered more race distance, so the other vehicle is behind.
	/// </summary>
	private bool contactBehindMe(SlotVehicle collision_info)
	{
		return reg_vehicle_.current_race_distance_ > collision_info.reg_vehicle_.current_race_distance_;
	}

	/// <summary>
	/// Handles a contact with the first SlotVehicle among the contacts, ignoring pushes already
	/// made this step and vehicles that are crashing. Outcomes in order: both crash when more than
	/// 3 sections apart; this vehicle crashes on a strong impact or a shielded other; a lane-change
	/// crash; a forward push when hit from behind; otherwise a backward push with drag.
	/// </summary>
	private void testVehicleCollision(Collision collision_info)
	{
        if (pushed_) 
            return;

		if(collision_info.contacts.Length <= 0|| vehicle_params_ == null || guided_rigid_body_ == null || reg_vehicle_ == null)
			return;

		SlotVehicle slot_vehicle = null;
		for (int i = 0; i < collision_info.contacts.Length; ++i)
		{
			slot_vehicle = collision_info.contacts[i].otherCollider.GetComponent<SlotVehicle>();
			if(slot_vehicle)
			{
				break;
			}
		}

		if(!slot_vehicle || slot_vehicle.vehicle_params_ == null || slot_vehicle.reg_vehicle_ == null || slot_vehicle.guided_rigid_body_ == null || slot_vehicle.isCrashing())
			return;

        // Speed counts half when throttle is under 0.33.
        float go = current_speed_ * (go_factor_ < 0.33f ? 0.5f : 1.0f);
        float slave_go = slot_vehicle.current_speed_ * (slot_vehicle.go_factor_ < 0.33f ? 0.5f : 1.0f);

        float slave_mass = slave_go * slot_vehicle.vehicle_params_.getMassFactor();
        float my_mass = go * vehicle_params_.getMassFactor();
        // The other vehicle's weighted speed minus this one's. Example: mine 20 x mass 1 = 20 and
        // other 15 x mass 2 = 30 give 10, which crashes against a crash force of 8 (6 for AI).
        float total_mass = slave_mass - my_mass;
        float total_vel = slave_go - go ;

        bool race_crossover_crash = Mathf.Abs(reg_vehicle_.CurrentTrackSection().GetSectionIndex() - slot_vehicle.reg_vehicle_.CurrentTrackSection().GetSectionIndex()) > 3;

        if(race_crossover_crash)
        {
            VehicleCollisionCrossOverCrash(slot_vehicle, collision_info);
            slot_vehicle.VehicleCollisionCrossOverCrash(this, collision_info);
            return;
        }

		float crash_force = vehicle_params_.getVehicleCrashForce();
		
		if(is_ai_controlled_)
			crash_force *= 0.75f;

		bool is_standard_crash = total_mass > crash_force || slot_vehicle.getShieldBoosterRemainingTime() > 0.0f;

		if(is_standard_crash)
		{
			VehicleCollisionCrash(slot_vehicle, collision_info);
			return;
		}
		
		// True when the other vehicle is changing lane while behind this one in race distance.
		bool one_is_pushing = slot_vehicle.getIsChangingLane() && slot_vehicle.reg_vehicle_.current_race_distance_ - reg_vehicle_.current_race_distance_ < 0.0f;
		
		if(one_is_pushing)
		{
			LaneChangeCrash(slot_vehicle, collision_info);
			return;
		}
		else if(!pushed_ && contactBehindMe(slot_vehicle))
		{
            // Example: a speed gap of 0.5, push force 1000 and a 0.02 s step give a forward
            // velocity change of 10; gaps at or above 1 count as 1.
            Vector3 position_diff = guided_rigid_body_.transform.forward * Mathf.Min(1.0f, Mathf.Abs(total_vel)) * contact_push_force_ * Time.fixedDeltaTime;
			AddForce(position_diff);
			pushed_ = true;
		}
		else if(!pushed_)
		{
            // The car behind is pushed back in proportion to relative speed and gets drag
            // proportional to its own speed.
            Vector3 position_diff = (guided_rigid_body_.transform.forward) * collision_info.relativeVelocity.magnitude * 33.0f * Time.fixedDeltaTime;
			AddForce(-position_diff);
			guided_rigid_body_.drag = Mathf.Max(0f, vehicle_contact_drag * current_speed_);
			pushed_ = true;
		}

        spark(collision_info.contacts[0].point + my_rigidbody_.velocity * Time.fixedDeltaTime, my_transform_.rotation);
	}

	/// <summary>
	/// A crashed body that hits a running vehicle gets drag and a push along that vehicle's forward
	/// of at least 1 unit, and the running vehicle's guide gets drag too.
	/// </summary>
	private void testCrashedVehicleCollision(Collision collision_info)
	{
        SlotVehicle other_vehicle = null;
        for (int i = 0; i < collision_info.contacts.Length; ++i)
        {
            other_vehicle = collision_info.contacts[i].otherCollider.GetComponent<SlotVehicle>();
            if (other_vehicle)
            {
                break;
            }
        }
		
		if(!other_vehicle || other_vehicle.guided_rigid_body_transform_ == null)
			return;

		if(other_vehicle.guided_rigid_body_)
		{
            other_vehicle.guided_rigid_body_.drag = Mathf.Max(0f, vehicle_bail_contact_drag);
		}
		my_rigidbody_.drag = Mathf.Max(0f, bail_vehicle_contact_drag);
		
		my_rigidbody_.AddForce(other_vehicle.guided_rigid_body_transform_.forward * Mathf.Clamp(collision_info.relativeVelocity.magnitude, 1f, float.MaxValue), ForceMode.VelocityChange);
	}
	
	/// <summary>
	/// Crashes only when attached and when the impact speed exceeds the barrier threshold. The
	/// crash lift acts at the contact point at guided height; sparks play either way.
	/// </summary>
	private void testBarrierCollision(Collision collision_info)
	{
        if (collision_info.relativeVelocity.magnitude > vehicle_params_.getBarrierCrashForce() && current_state_ == CarState.ATTACHED)
        {
            ExternalCollisionCrash();

            Vector3 me = collision_info.contacts[0].point;
            me.y = guided_rigid_body_transform_.position.y;
            my_rigidbody_.AddForceAtPosition(Vector3.up * vehicle_params_.getBarrierCrashMulti(), me);
        }

        spark(collision_info.contacts[0].point + my_rigidbody_.velocity * Time.fixedDeltaTime, my_transform_.rotation);
	}

    /// <summary>
    /// Sparks appear a little ahead of the contact, offset by one physics step of this body's
    /// velocity.
    /// </summary>
    void spark(Vector3 pos, Quaternion rot)
    {
        if (my_contact_spark == null)
        {
            my_contact_spark = Instantiate(effect_params_.sparks_prefab_, pos, rot) as GameObject;
        }
        else if (!my_contact_spark.particleSystem.isPlaying)
        {
            my_contact_spark.transform.position = pos;
            my_contact_spark.transform.rotation = rot;
            my_contact_spark.particleSystem.Play();
        }
    }

    /// <summary>
    /// Example: external torque 500, power 2 and scale 1 give 1.0, applied as a velocity change.
    /// </summary>
    public float getMotorForce()
    {
        return motor_simulation_.getExternalMotorTorque() * vehicle_params_.getMotorPower() * vehicle_params_.getMotorScale() / 1000f;
    }

    public float getDeccelerationFactor()
    {
        return vehicle_params_.getBreakForce();
    }

    /// <summary>
    /// Advances the lane buffer until the target distance lies between lane items 1 and 2, then
    /// places the guided body on the Hermite spline through items 0 to 3. A next distance of 0
    /// marks the track end, and 1000 advances at most prevent an endless loop.
    /// </summary>
    public void setVehicleAtRaceDistance(float race_distance)
    {
        if (reg_vehicle_ == null) return;
        
        float my_position = reg_vehicle_.current_lane_items_[1].getDistanceInRace();
        float my_next_position = reg_vehicle_.current_lane_items_[2].getDistanceInRace();

        //track end
        if (my_next_position == 0f) {
            my_next_position = track_.total_race_distance_;
        }

        int loops = 0;
        while (my_position > race_distance || my_next_position <= race_distance)
        {
            track_.setNextBufferSegments(reg_vehicle_);

            my_position = reg_vehicle_.current_lane_items_[1].getDistanceInRace();
            my_next_position = reg_vehicle_.current_lane_items_[2].getDistanceInRace();

            //track end
            if (my_next_position == 0f)
            {
                my_next_position = my_position + reg_vehicle_.current_lane_items_[1].track_section_.getSectionType().track_section_distance_;
            }

            loops++;
            if (loops > 1000)
            {
                break;
            }
        }

        // Example: items at 100 and 120 with target 105 give 0.25; the gap is floored at 1e-05.
        float factor = Mathf.Clamp01((race_distance - my_position) / System.Math.Max( 1e-05f, my_next_position - my_position));

        Vector3 p0 = reg_vehicle_.current_lane_items_[0].getControlPointPosition();
		Vector3 p1 = reg_vehicle_.current_lane_items_[1].getControlPointPosition();
		Vector3 p2 = reg_vehicle_.current_lane_items_[2].getControlPointPosition();
		Vector3 p3 = reg_vehicle_.current_lane_items_[3].getControlPointPosition();

        Vector3 spline_loc = VectorUtils.getHermitePoint(factor, p0, p1, p2, p3);
        // Forward comes from a finite difference of 0.0001 along the spline; up is blended between
        // the two bracketing control points.
        Vector3 spline_loc_forward = VectorUtils.getHermitePoint(factor + 0.0001f, p0, p1, p2, p3);
		Vector3 render_up = Vector3.Lerp(reg_vehicle_.current_lane_items_[1].control_point_.transform.up, reg_vehicle_.current_lane_items_[2].control_point_.transform.up, factor);
		
		reg_vehicle_.last_factor_ = 0.0f;
		reg_vehicle_.fixed_position_ = true;
        Vector3 determined_forward = spline_loc_forward - spline_loc;

		if(VectorUtils.isZero(determined_forward))
		{
			determined_forward = guided_rigid_body_transform_.forward;
        }
		if(VectorUtils.isZero(render_up))
		{
			determined_forward = guided_rigid_body_transform_.up;
        }

		guided_rigid_body_transform_.position =  spline_loc;
		guided_rigid_body_transform_.LookAt(guided_rigid_body_transform_.position + (spline_loc_forward - spline_loc), render_up);

        calcRenderPose();

        Debug.DrawLine(spline_loc, spline_loc + Vector3.up * 3, Color.red);
    }
    
    /// <summary>
    /// A vehicle counts as crashing when it is not attached, not in air and without running bail
    /// crash time, or in its first 0.1 s on track. testVehicleCollision ignores vehicles in that
    /// window.
    /// </summary>
    public bool isCrashing()
    {
        if ( reg_vehicle_ == null ) return false;
        return 
            ((current_state_ != CarState.ATTACHED &&
            reg_vehicle_.guide_mode_ != GuideMode.AIR &&
            (bail_effects_ == null || bail_effects_.crash_time_ <= 0.0f)) || (time_on_track_ < 0.1f));
    }

    public float getCurrentVelocity()
    {
        if (guided_rigid_body_ != null && vehicle_params_ != null)
        {
            // Fraction of the velocity cap, 0 without a guided body or parameters.
            float factor = current_speed_ / vehicle_params_.getVelocityCap();
            return factor;
        }
        return 0.0f;
    }

    public float getCrashFactor()
    {
        if (my_hinge_joint_)
        {
            return slip_factor_;
        }
        return 0.0f;
    }

	void processDebugFunction()
	{
		switch(debug_params_.current_debug_function_)
		{
			case DebugDrawingParams.SpaceDebugFunction.BAIL:
				StartCrash(CrashType.USER_INITIATED_CRASH);
				break;
			case DebugDrawingParams.SpaceDebugFunction.LANE_SWITCH:
				// The switch goes left only if LeftArrow was pressed in the same frame.
				StartLaneChange( Input.GetKeyDown(KeyCode.LeftArrow) );
				break;
		}
	}

    void OnCollisionEnter(Collision collision_info)
    {
        // Impact force is measured only for detached vehicles and player vehicles; attached AI
        // vehicles use 0.
        float force_mag = current_state_ == CarState.DETACHED || !isAIControlled ? collision_info.impactForceSum.magnitude : 0.0f;
        //if player is detatched from vehicle
        if (current_state_ == CarState.DETACHED)
        {
            if (vehicle_sound_behavior_)
            {
                // The reference peak drops back to 20 before this hit can raise it. Example: force
                // 10 against 20 gives half volume, never below the mixer minimum.
                if (max_impact_force_ > 20.0f)
                {
                    max_impact_force_ = 20.0f;
                }

                if (force_mag > max_impact_force_)
                {
                    max_impact_force_ = force_mag;
                }
                float magnitude = Mathf.Clamp01(force_mag / Mathf.Max(max_impact_force_, 0.001f));
                int impact_val = UnityEngine.Random.Range(0, vehicle_sound_behavior_.impact_sound_names_.Count);

                float volume = asp_.volume_ * magnitude;
                volume *= SingletonManager.AudioMixer.vol_impact_;
                if (volume < SingletonManager.AudioMixer.min_vol_impact_)
                {
                    volume = SingletonManager.AudioMixer.min_vol_impact_;
                }
                vehicle_sound_behavior_.triggerSound(vehicle_sound_behavior_.impact_sound_names_[impact_val], 0.9f, 1.1f, volume, volume, (asp_.priority_));

            }
        }
        else if (collision_info.gameObject.layer == getRoadBlockLayerMask())
        {
            ExternalCollisionCrash();
        }
        
        if ( !isAIControlled )
        {
            for (int i = 0; i < collision_info.contacts.Length; ++i)
            {
                if (getVehicleLayerMask() != collision_info.contacts[i].otherCollider.gameObject.layer)
                {
                    continue;
                }

                SlotVehicle other_vehicle = collision_info.contacts[i].otherCollider.GetComponent<SlotVehicle>();

                if (other_vehicle)
                {
                    float max = 20.0f;

                    // Example: force 10 gives factor 0.5, so bumper and side sounds span the mixer
                    // level up to that level plus 0.2.
                    float factor = Mathf.Clamp(force_mag / max, -1.0f, 1.0f);

                    if (vehicle_sound_behavior_ != null)
                    {
                        float min_volume_ = SingletonManager.AudioMixer.vol_impact_;
                        float max_volume_ = Mathf.Min(min_volume_ + 0.2f, SingletonManager.AudioMixer.vol_impact_ + factor);

                        vehicle_sound_behavior_.triggerSound("misc_imp_bumper", 0.9f, 1.1f, min_volume_, max_volume_, asp_.priority_);
                        vehicle_sound_behavior_.triggerSound("misc_imp_side", 0.9f, 1.1f, min_volume_, max_volume_, asp_.priority_);
                    }
                    break;
                }
            }
        }

        // Dust turns on only for a crashing vehicle touching the dust layer; OnCollisionStay then
        // keeps the emitter at the contact.
        if (dust_emitter_ != null && isCrashing() && collision_info.gameObject.layer == getDustEmisionLayerMask())
        {
            dust_emitter_.enableEmission = true;
        }

        // Passing the first contact on to OnCollisionStay gives it the same per-contact handling
        // as later frames.
        OnCollisionStay(collision_info);
    }

    /// <summary>
    /// Returns a layer index wrapped in a LayerMask, which is what the gameObject.layer comparisons
    /// in this class need.
    /// </summary>
    public static LayerMask getDustEmisionLayerMask()
    {
        if (__DUST_EMISION_LAYER_ == 0)
        {
            __DUST_EMISION_LAYER_ = (LayerMask)LayerMask.NameToLayer("DustEmission");
        }
        return __DUST_EMISION_LAYER_;
    }

    public static LayerMask getRoadLayerMask()
    {
        if (__ROAD_LAYER_ == 0)
        {
            __ROAD_LAYER_ = (LayerMask)LayerMask.NameToLayer("RoadPhysic");
        }
        return __ROAD_LAYER_;
    }

    public static LayerMask getBailLayerMask()
    {
        if (__BAIL_LAYER_ == 0)
        {
            __BAIL_LAYER_ = (LayerMask)LayerMask.NameToLayer("BailPhysic");
        }
        return __BAIL_LAYER_;
    }

    public static LayerMask getVehicleLayerMask()
    {
        if (__VEICLE_LAYER_ == 0)
        {
            __VEICLE_LAYER_ = (LayerMask)LayerMask.NameToLayer("VehiclePhysic");
        }
        return __VEICLE_LAYER_;
    }

    public static LayerMask getRoadBlockLayerMask()
    {
        if (__ROADBLOCK_LAYER_ == 0)
        {
            __ROADBLOCK_LAYER_ = (LayerMask)LayerMask.NameToLayer("RoadBlockPhysic");
        }
        return __ROADBLOCK_LAYER_;
    }

    /// <summary>
    /// Chooses by layer pair: same non-bail layer means vehicle contact; bail on vehicle means
    /// crashed contact; dust places the emitter; bail on road gets a small lift along the guided
    /// up; bail on bail is pushed by relative velocity times 33.
    /// </summary>
    void OnCollisionStay(Collision collision_info)
    {
        LayerMask my_layer_mask = gameObject.layer;
        LayerMask contact_layer_mask = collision_info.gameObject.layer;

        if (contact_layer_mask == my_layer_mask && my_layer_mask != getBailLayerMask())
        {
            testVehicleCollision(collision_info);
        }
        else if (my_layer_mask == getBailLayerMask() && contact_layer_mask == getVehicleLayerMask())
        {
            testCrashedVehicleCollision(collision_info);
        }
        else if (dust_emitter_ != null && isCrashing() && dust_emitter_.enableEmission && contact_layer_mask == getDustEmisionLayerMask())
        {
            ContactPoint[] contacts = collision_info.contacts;
            dust_emitter_.transform.position = Utils.getAvPosition(ref contacts);
            dust_emitter_.transform.up = Vector3.up;
        }
        else if (my_layer_mask == getBailLayerMask() && contact_layer_mask == getRoadLayerMask())
        {
            my_rigidbody_.AddForce(guided_rigid_body_transform_.up * Time.fixedDeltaTime, ForceMode.VelocityChange);
        }
        else if (my_layer_mask == getBailLayerMask() && contact_layer_mask == getBailLayerMask())
        {
            my_rigidbody_.AddForce(collision_info.relativeVelocity * 33.0f, ForceMode.VelocityChange);
        }
    }

    void OnCollisionExit(Collision collision_info)
    {
        if (dust_emitter_ != null && collision_info.gameObject.layer == getDustEmisionLayerMask())
        {
            dust_emitter_.enableEmission = false;
        }
    }

    /// <summary>
    /// Runs when the engine breaks the joint and when detatchVehicle calls it; a second call while
    /// detached does nothing. It starts the crash countdown, destroys the hinge (hinge_desc_ keeps
    /// its settings) and enters crash mode.
    /// </summary>
    void OnJointBreak()
    {
        if (current_state_ == CarState.DETACHED)
        {
            return;
        }
        crash_time_seconds_countdown_ = vehicle_params_.getVehicleCrashTime();
        changeState(CarState.DETACHED);

        if (my_hinge_joint_)
        {
            Destroy(my_hinge_joint_);
            my_hinge_joint_ = null;
        }

        setCrashMode(true);
    }

	/// <summary>
	/// The camera follows the guided body while attached, so crashes do not shake it. Otherwise it
	/// follows this body.
	/// </summary>
	public override Transform getCamTarget()
	{
		return current_state_ == CarState.ATTACHED && guided_rigid_body_transform_ != null ? guided_rigid_body_transform_ : (my_transform_ == null ? transform : my_transform_);
	}

	public override void OnObjectNotVisible()
	{
        // The indicator plays once time out of view exceeds the cap. Visibility time is raised
        // while hidden and lowered while visible by one fixed step per call rather than reset.
        if (car_visibility_timer_ > core_vehicle_definition_.vehicle_effect_params_.visibility_effect_time_cap_ && visibility_object_ && visibility_object_.particleSystem && !visibility_object_.particleSystem.isPlaying)
		{
			visibility_object_.particleSystem.Play();
		}

        car_visibility_timer_ += Time.fixedDeltaTime;
	}
	
	public override void OnObjectVisible()
	{
		if(visibility_object_ && visibility_object_.particleSystem && !visibility_object_.particleSystem.isStopped)
		{
			visibility_object_.particleSystem.Stop();
		}

        car_visibility_timer_ -= Time.fixedDeltaTime;
	}

    /// <summary>
    /// VelocityChange ignores mass, so every force passed here is a direct velocity delta on the
    /// guided body.
    /// </summary>
    private void AddForce(Vector3 force)
    {
        guided_rigid_body_.AddForce(force, ForceMode.VelocityChange);
    }

    private void processAirFriction()
    {
        if (reg_vehicle_ == null) return;

        // While the lane item at index 1 is speed-dependent, jump time accumulates; anywhere else
        // it is zero.
        bool jump_vehicle = reg_vehicle_.current_lane_items_[1].control_point_.point_type_ == LaneControlPointType.SPEED_DEPENDENT_ && reg_vehicle_.current_lane_items_[1].control_point_.point_type_ == LaneControlPointType.SPEED_DEPENDENT_;

        if (jump_vehicle)
        {
            test_jump_time_ += Time.deltaTime;

        }
        else
        {
            test_jump_time_ = 0f;
        }
    }
}
