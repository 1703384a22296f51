/*
 * Crash effects for a slot vehicle. setup caches the trail anchors and a Slowmo. startBailEffects
 * spawns trails under the anchors, starts slow motion for non-AI vehicles and notes whether the
 * crash began on jump control points. endBailEffects removes the trails and finishes slow motion.
 * While a crash runs, FixedUpdate spins the rigidbody with curve-shaped torque and sets drag from
 * speed; before a crash, it samples the spin strength from the pivot.
 */
using UnityEngine;

public class BailEffects : BailEffectsBase {
	/// <summary>
	/// Roll curves are sampled at crash_time_ divided by the vehicle crash time, so 0..1 spans the
	/// whole bail; the defaults fall from 1 to 0.
	/// </summary>
	public AnimationCurve crash_roll_x_ = AnimationCurve.Linear(0, 1, 1, 0);
	public AnimationCurve crash_roll_y_ = AnimationCurve.Linear(0, 1, 1, 0);
	public AnimationCurve crash_roll_z_ = AnimationCurve.Linear(0, 1, 1, 0);
	/// <summary>
	/// Drag curves are sampled at speed / 40; with the defaults, 20 m/s gives angular drag 1 and
	/// linear drag 1.5.
	/// </summary>
	public AnimationCurve angular_drag_curve = AnimationCurve.Linear(0, 1, 1, 1);
	public AnimationCurve linear_drag_curve = AnimationCurve.Linear(0, 1, 1, 2);

	public GameObject bail_trail_prefab_;
	public Transform[] trail_positions_;
	private TrailRenderer[] active_trails_;

	public float fade_time_ = 1.0f;
	public Color respawn_fade_color_ = Color.grey;
	public float fov_time_ = 1.0f;
	public float fov_target_ = 55.0f;

	private Slowmo crash_slowmo_;

	/// <summary>
	/// Signed spin strength taken from the pivot before the crash; it is zeroed while the
	/// registered vehicle is in air guide mode.
	/// </summary>
	private float bail_angle_;
	private bool bailed_from_jump_;

	void FixedUpdate() {
		if ( crash_active_ ) {
			if ( vehicle_.getRegisteredSlotVehicle() != null && vehicle_.getRegisteredSlotVehicle().guide_mode_ == GuideMode.AIR ) {
				bail_angle_ = 0.0f;
			}

			Vector3 local_angle = vehicle_.transform.right * bail_angle_;
			Vector3 upwards = vehicle_.transform.up;
			// Torque grows with speed: 20 m/s gives 1.0, so bail_angle_ 2 with every curve at 1
			// yields (-2, 2, -2) before the deltaTime / 0.33 scaling.
			float current_force_factor = vehicle_.rigidbody.velocity.magnitude * 0.05f;
			float total_bail_time = vehicle_.vehicle_params_.getVehicleCrashTime() - 0.0f;
			float curved_roll_y = crash_roll_y_.Evaluate( crash_time_ / total_bail_time );
			float curved_roll_z = crash_roll_z_.Evaluate( crash_time_ / total_bail_time );
			float curved_roll_x = crash_roll_x_.Evaluate( crash_time_ / total_bail_time );
			Vector3 angle_change = new Vector3( -bail_angle_ * current_force_factor * curved_roll_x, bail_angle_ * current_force_factor * curved_roll_y, -bail_angle_ * current_force_factor * curved_roll_z );
			// Crashes that started on jump points get no added torque, only the drag changes.
			if ( !bailed_from_jump_ ) {
				vehicle_.rigidbody.AddRelativeTorque( angle_change * Time.deltaTime / 0.33f, ForceMode.Acceleration );
			}
			crash_time_ += Time.deltaTime;
			float speed_factor = ( VectorUtils.isZero( vehicle_.rigidbody.velocity ) ) ? 0.0f : vehicle_.rigidbody.velocity.magnitude / 40.0f;
			vehicle_.rigidbody.angularDrag = Mathf.Max( 0.0f, angular_drag_curve.Evaluate( speed_factor ) );
			vehicle_.rigidbody.drag = Mathf.Max( 0.0f, linear_drag_curve.Evaluate( speed_factor ) );
		}
		else if ( !crash_active_ && vehicle_ && vehicle_.hingeJoint ) {
			// Sampled only outside a crash, so the value used during the bail is the last one
			// taken before startBailEffects.
			bail_angle_ = vehicle_.pivot_velocity_ * -vehicle_.pivot_velocity_dir_;
		}
	}

	public override void setup( Transform[] trail_positions, SlotVehicle vehicle ) {
		base.setup( trail_positions, vehicle );

		trail_positions_ = trail_positions;
		// do trails
		if ( trail_positions_.Length > 0 ) {
			active_trails_ = new TrailRenderer[trail_positions_.Length];
		}

		crash_slowmo_ = GetComponent<Slowmo>();
	}

	public override void startBailEffects() {
		base.startBailEffects();

		Vector3 skid_effect_weight = Vector3.zero;
		// check for emittiong trails:
		for ( uint i = 0; i < trail_positions_.Length; i++ ) {
			if ( !trail_positions_[i] || active_trails_[i] ) {
				continue;
			}
			Vector3 spawn_pos = trail_positions_[i].transform.position + skid_effect_weight;
			GameObject skid_object = GameObject.Instantiate( bail_trail_prefab_, spawn_pos, trail_positions_[i].transform.rotation ) as GameObject;
			active_trails_[i] = skid_object.GetComponent<TrailRenderer>();
			// A spawned object without a TrailRenderer is destroyed and leaves its slot null.
			if ( !active_trails_[i] ) {
				GameObject.Destroy( skid_object );
				continue;
			}
			skid_object.transform.parent = trail_positions_[i].transform;
		}

		if ( crash_slowmo_ && !vehicle_.isAIControlled ) {
			crash_slowmo_.enabled = true;
		}

		// True only when both the current and the previous lane control points are non-normal
		// points.
		bailed_from_jump_ = (
			vehicle_.reg_vehicle_.current_lane_items_[(int)LaneItem.CURRENT].control_point_.point_type_ != LaneControlPointType.NORMAL_POINT_ &&
			vehicle_.reg_vehicle_.current_lane_items_[(int)LaneItem.PREV].control_point_.point_type_ != LaneControlPointType.NORMAL_POINT_ );
	}

	public override void endBailEffects() {
		// don't end effects if the player's guide mode is about to be air
		bool bail_mode_will_be_air = (vehicle_.getRegisteredSlotVehicle() == null) ? false : vehicle_.getRegisteredSlotVehicle().guide_mode_ == GuideMode.AIR;
		// Returns early when no crash is running, unless the registered vehicle is in air guide
		// mode.
		if ( !crash_active_ && !bail_mode_will_be_air ) {
			return;
		}
		base.endBailEffects();
		for ( uint i = 0; i < trail_positions_.Length; i++ ) {
			if ( active_trails_[i] ) {
				GameObject.Destroy( active_trails_[i].gameObject );
			}
			// Clearing each slot lets the next startBailEffects spawn fresh trails.
			active_trails_[i] = null;
		}

		if ( crash_slowmo_ && crash_slowmo_.enabled ) {
			crash_slowmo_.FinishEvent();
		}

		if ( crash_active_ && !vehicle_.isAIControlled && Camera.main && !bail_mode_will_be_air ) {
			CameraFade.StartAlphaFade( respawn_fade_color_, true, fade_time_, 0.1f );
			TweenFOV fov_filter = Camera.main.gameObject.GetComponent<TweenFOV>();
			if ( fov_filter == null ) {
				fov_filter = Camera.main.gameObject.AddComponent<TweenFOV>();
			}
			fov_filter.to = fov_target_;
			fov_filter.from = Camera.main.fieldOfView;
			fov_filter.duration = fov_time_;
		}
	}
}
