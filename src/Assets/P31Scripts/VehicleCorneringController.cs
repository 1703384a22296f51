/*
 * Each frame, for a vehicle that is attached to its hinge and has valid lane items, this derives
 * how sharp the current corner is and how fast the vehicle may take it. It then decides whether
 * the vehicle drift-crashes, either by a timer over a fixed overflow (V1) or by an accumulated
 * stability value (V2). Momentum is updated first because its curve feeds the handling factor used
 * in the corner math. The crash, evaluation, assist and drag steps read the overflows computed
 * there. Most results go back onto the SlotVehicle: speed evaluation, error timer, corner
 * evaluation, handling stability, velocity and drag.
 */
using UnityEngine;

public class VehicleCorneringController : CustomMonoBehaviour {
	public enum CrashEvaluationType {
		// v1 uses a threshold between how much a racer can overflow without system a corner-crash is triggered.
		// falling edge crashes are triggered if cornering is active, and this "over-speed" is reached - experience an edge
		// and you crash.
		V1_EVALUATION_THRESHOLD_ = 0,
		
		// In v2 there is an accumulation function. As a racer goes faster than he should, it is evaluated when, if,
		// and how fast, he did so; this accumulates, and is weighted against the current direction of the racer,
		// y momentum, etc.
		V2_ACCUMULATED_STABILITY_ = 1
	};
	
	SlotVehicle vehicle_;
	
	bool is_accelerating;
	/// <summary>
	/// Corner sharpness in [0,1]: the angular movement of lane item 2 divided by the track's
	/// largest element angle, first without and then with the handling factor applied.
	/// </summary>
	float current_cornering_angle_factor_no_handling_factor_;
	float current_cornering_angle_factor;
	/// <summary>
	/// Never below 0.0001, so it can safely divide speed. It is 2.0 on near-straight sections, so
	/// speed must exceed 2.0 there to overflow.
	/// </summary>
	float allowed_cornering_speed_factor_;
	/// <summary>
	/// Both overflows are clamped to [0,1]; zero means the vehicle is within its allowed corner
	/// speed.
	/// </summary>
	float speed_evaluation_factor_overflow;
	float crash_evaluation_factor_overflow;
	/// <summary>
	/// V2 accumulator: it rises while the crash overflow is positive, decays otherwise, and above 1
	/// triggers a drift crash; resetStability sets it back to zero.
	/// </summary>
	float stability_factor_;
	
	public CrashEvaluationType crash_type_ = CrashEvaluationType.V2_ACCUMULATED_STABILITY_;

	
	/// <summary>
	/// Maps one minus stability to a weight on corner evaluation; the default linear curve gives
	/// full weight at zero stability.
	/// </summary>
	public AnimationCurve corner_eval_stability_translation_ = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
	
	
	public float AllowedCorneringSpeedFactor {
		get { return allowed_cornering_speed_factor_; }
	}
	
	public void setVehicle(SlotVehicle vehicle) {
		vehicle_ = vehicle;
	}
	
	public void resetStability() {
		stability_factor_ = 0.0f;
	}
	
	// Per frame logic
	void Update() {
		// Nothing runs until setVehicle has supplied a vehicle.
		if (vehicle_ == null) return;
		if (vehicle_.my_hinge_joint_ == null || vehicle_.current_state_ != CarState.ATTACHED ||
			!vehicle_.reg_vehicle_.current_laneitems_valid_)
			return;

		// Order matters: momentum sets the handling modifier before the corner factors call
		// getHandlingFactor, and every later step reads values computed by
		// updateCorneringParameters this frame.
		updateMomentum();
		updateCorneringParameters();
		if (vehicle_.crash_debug_graph_ != null) vehicle_.crash_debug_graph_.sample_pos_ = vehicle_.speed_evaluation_factor;
		switch (crash_type_) {
			case CrashEvaluationType.V1_EVALUATION_THRESHOLD_: updateCrashConditions(); break;
			case CrashEvaluationType.V2_ACCUMULATED_STABILITY_: updateStabilizationCrashConditions(); break;
		}
		updateCorneringEvaluation();
		updateBreakAssist();
		updateDragAndPenalty();
	}
	
	void updateCorneringParameters() {
		IndexedLanePosition[] cur_state = vehicle_.reg_vehicle_.current_lane_items_;
		if (cur_state == null || !vehicle_.reg_vehicle_.current_laneitems_valid_) return;

		// Example: an angular movement of 0.3 over a max angle of 0.6 gives 0.5; with a handling
		// factor of 1.2 the handled factor is 0.6.
		current_cornering_angle_factor_no_handling_factor_ = Mathf.Clamp01(cur_state[2].control_point_.angular_movement_factor_ /
			vehicle_.track_.max_element_delta_angle_);
		current_cornering_angle_factor = Mathf.Clamp01(
			cur_state[2].control_point_.angular_movement_factor_ * vehicle_.vehicle_params_.getHandlingFactor() /
			vehicle_.track_.max_element_delta_angle_);
		// Below 0.1 sharpness the curve is skipped and 2.0 is used.
		allowed_cornering_speed_factor_ = Mathf.Max(0.0001f,
			current_cornering_angle_factor > 0.1 ? vehicle_.vehicle_params_.evaluateSpeedAngle(current_cornering_angle_factor) : 2.0f);
		
		// Above 1 means going faster than the corner allows; for example, a speed factor of 1.0
		// over an allowed 0.8 gives 1.25.
		vehicle_.speed_evaluation_factor = vehicle_.speed_factor_ / allowed_cornering_speed_factor_;
		
		speed_evaluation_factor_overflow = Mathf.Clamp01(vehicle_.speed_factor_ / allowed_cornering_speed_factor_ - 1.0f);
		
		// Subtracts a margin that grows as corners get gentler; for example, overflow 0.25,
		// sharpness 0.6 and divisor 0.5 give 0.25 - 0.4 × 0.5 = 0.05.
		crash_evaluation_factor_overflow = Mathf.Clamp01(speed_evaluation_factor_overflow -
			(1.0f - current_cornering_angle_factor) * vehicle_.physic_params_.cornering_threshold_overflow_div_);
	}

	void updateMomentum() {
		if (vehicle_.enable_momentum_) {
			// is_accelerating is refreshed only while momentum is enabled; otherwise it keeps its
			// last value, which the V1 crash check and the assist read.
			is_accelerating = vehicle_.go_factor_ > 0.0f;
			// Damps toward 1 while the throttle is held and toward 0 off it, using separate rise
			// and fall times and half the frame time as the step.
			vehicle_.current_momentum_ = Mathf.SmoothDamp(vehicle_.current_momentum_, is_accelerating ? 1.0f : 0.0f,
				ref vehicle_.current_momentum_vel,
				is_accelerating ? vehicle_.current_up_momentum_time_damp_ : vehicle_.current_down_momentum_time_damp_,
				999.0f, Time.deltaTime * 0.5f);
			if (vehicle_.momentum_debug_graph_ != null) vehicle_.momentum_debug_graph_.sample_pos_ = vehicle_.current_momentum_;
			// The momentum curve scales handling through getHandlingFactor; with momentum disabled
			// the modifier stays neutral at 1.
			vehicle_.vehicle_params_.handling_momentum_modifier_ =
				vehicle_.core_vehicle_definition_.physic_desc_.crash_momentum_.Evaluate(vehicle_.current_momentum_);
		}
		else {
			vehicle_.vehicle_params_.handling_momentum_modifier_ = 1.0f;
		}
	}
	
	void updateCrashConditions() {
		if (vehicle_.isCorneringAssistActive || vehicle_.getRimEffectPower() > 0.0f) return; // not allowed to crash when cornering assist is active
		// Angle in degrees between the guided body and the vehicle body; exceeding the max joint
		// angle counts as a drift.
		float relative_absolute_rotation = Vector3.Angle(vehicle_.guided_rigid_body_transform_.forward, vehicle_.my_transform_.forward);
		TrackSectionDesc section_desc = vehicle_.reg_vehicle_.CurrentTrackSection().getSectionType();

		// The max-angle crash applies only on sections that are neither upside-down aligned nor
		// lane-changing.
		if ((is_accelerating || vehicle_.enable_non_accelerating_crashes_) && vehicle_.wheel_params_.crash_at_max_angle_) {
			if (!section_desc.upside_down_alignment_section_ && !section_desc.allow_lane_changes_ &&
				relative_absolute_rotation > vehicle_.wheel_params_.max_joint_angle) {

				vehicle_.DriftCrash();
				return;
			}
		}

		if ((is_accelerating || vehicle_.enable_non_accelerating_crashes_ || vehicle_.test_jump_time_ > 0.0f) &&
			allowed_cornering_speed_factor_ < SlotVehicle.upper_guide_cap_ && crash_evaluation_factor_overflow > 0.0f) {
			// factor over 1.0 is a drift, dependent on handling if we cross-track by accident

			vehicle_.error_allowance_timer_ += vehicle_.speed_evaluation_factor * Time.fixedDeltaTime;
			// The timer grows by speed evaluation times the fixed step. For example, 1.25 × 0.02 =
			// 0.025 per frame crosses an allowed error time of 0.5 after 20 frames. When not
			// overflowing, the timer drains by the fixed step per frame and is then snapped to
			// zero.
			bool has_reach_valid_time = vehicle_.error_allowance_timer_ > vehicle_.vehicle_params_.getAllowedErrorTime();
			// A crash also needs enough pivot velocity after 0.1 s in the corner, unless a test
			// jump is running.
			bool has_correct_pivot_velocity =
				vehicle_.test_jump_time_ > 0.0f ||
				(Mathf.Abs(vehicle_.pivot_velocity_) >
				vehicle_.physic_params_.minimum_pivot_velocity_b4_crash_ && vehicle_.time_in_corner_ > 0.1f);
			if (has_reach_valid_time && has_correct_pivot_velocity) {
				vehicle_.DriftCrash();
				// Cleared so the next crash needs a fresh buildup.
				vehicle_.error_allowance_timer_ = 0.0f;
			}
		} else {
			// quick reset
			if (vehicle_.error_allowance_timer_ > 0.0f)
				vehicle_.error_allowance_timer_ -= Time.fixedDeltaTime;
			else vehicle_.error_allowance_timer_ = 0.0f;
		}
	}
	
	void updateStabilizationCrashConditions() {
		// Angle in radians from the pivot velocity: 1 gives 0 and 0 gives about 1.571. A larger
		// angle speeds growth and slows decay.
		float pivot_velocity_angle = Mathf.Acos(vehicle_.pivot_velocity_);
		if (crash_evaluation_factor_overflow > 0.0f) {
			// Growth per second is capped. For example, angle 1.571, overflow 0.25 and weight 2
			// give 0.785/s; a cap of 0.5 limits this to 0.5/s, which crosses 1 after about two
			// seconds of overflow from zero.
			stability_factor_ +=
				Mathf.Min(pivot_velocity_angle * speed_evaluation_factor_overflow * vehicle_.physic_params_.stability_overflow_weight_ *
					Time.deltaTime, vehicle_.physic_params_.stability_inc_cap_ * Time.deltaTime);
		}
		else if (stability_factor_ > 0.0f) {
			// Proportional decay: the step shrinks as stability approaches zero, and a large pivot
			// angle can cancel it.
			stability_factor_ -= (vehicle_.physic_params_.stability_cooldown_ - vehicle_.physic_params_.stability_cooldown_piv_weight_ *
				pivot_velocity_angle) * stability_factor_ * Time.deltaTime;
		}
		if (!vehicle_.isAIControlled && SingletonManager.GameScene.ingame_ui_.speedbar_ != null) {
			SingletonManager.GameScene.ingame_ui_.speedbar_.SetMarker(stability_factor_);
		}

		// Stored handling stability feeds getHandlingFactor, so the next frame's corner sharpness
		// reflects built-up instability.
		vehicle_.vehicle_params_.handling_stability_ = Mathf.Lerp(0.1f, vehicle_.physic_params_.stability_handling_impact_,
			vehicle_.crash_params_.stability_translation_curve_.Evaluate(stability_factor_));

		// Only values above 1 crash; the accumulator is not cleared here.
		if (stability_factor_ > 1.0f)
			vehicle_.DriftCrash();
	}
	
	void updateCorneringEvaluation() {
		// the higher value means the corner is less sharp, so we should faster
		float lazy_allowed_cornering_speed_factor =
			Mathf.Max(0.0001f, current_cornering_angle_factor_no_handling_factor_ > 0.05f ?
				vehicle_.vehicle_params_.evaluateSpeedAngle(current_cornering_angle_factor_no_handling_factor_) : 2.0f);
		float use_factor = vehicle_.speed_evaluation_factor;
		// Corner detection uses the handling-free sharpness with a 0.05 threshold, so handling
		// changes do not alter which segments count as corners.
		if (lazy_allowed_cornering_speed_factor < 1.0f) {
			if (vehicle_.time_in_corner_ <= 0.0f) {
				// A time_in_corner_ at or below zero marks entry into a new corner.
				vehicle_.startCornerEvaluation();
			}
			// Weights speed evaluation by the stability curve, so unstable driving scores less per
			// second.
			vehicle_.corner_evaluation_ += use_factor * corner_eval_stability_translation_.Evaluate(1.0f - stability_factor_) *
				Time.deltaTime;
			vehicle_.time_in_corner_ += Time.deltaTime;
		}
		else {
			if (vehicle_.time_in_corner_ > 0.0f) {
				// Leaving a corner resets the evaluation once, while time_in_corner_ is still
				// positive.
				vehicle_.resetCornerEvaluation();
			}
		}
	}
		
	void updateDragAndPenalty() {
		// adjust drag values.
		if (vehicle_.my_hinge_joint_) {
			// The hinge angle, clamped to [0,500] and optionally scaled by the speed factor, is
			// the input for both friction curves.
			float evaluation_value = vehicle_.wheel_params_.use_speed_in_angle_to_friction_ ?
				Mathf.Clamp(vehicle_.my_hinge_joint_.angle, 0.0f, 500.0f) * vehicle_.speed_factor_ :
				Mathf.Clamp(vehicle_.my_hinge_joint_.angle, 0.0f, 500.0f);
			// A NaN input would otherwise pass into rigidbody drag, so it falls back to zero.
			if (float.IsNaN(evaluation_value)) evaluation_value = 0.0f;
			// Stability drag applies only where the allowed speed factor is at least 1, that is,
			// on gentle or straight sections.
			float stability_normal = (allowed_cornering_speed_factor_ >= 1.0f) ?
				(vehicle_.physic_params_.stability_drag_translation_.Evaluate(stability_factor_) *
					vehicle_.physic_params_.stability_drag_) : 0.0f;
			// Drag goes on the guided body and is never below zero; the vehicle body gets only
			// angular drag.
			vehicle_.guided_rigid_body_.drag = Mathf.Max(0.0f,
				vehicle_.wheel_params_.angle_to_friction_.Evaluate(evaluation_value) + stability_normal);
			vehicle_.my_rigidbody_.angularDrag = vehicle_.wheel_params_.angle_to_angular_friction_.Evaluate(evaluation_value);
			vehicle_.my_rigidbody_.drag = 0.0f;
		}
	}

	
	void updateBreakAssist() {
		if (vehicle_.on_ground_sound_behavior_ != null) {
			// Cleared every frame and set again only when the assist is applied.
			vehicle_.on_ground_sound_behavior_.useCorneringAssist = false;
		}
		// Only human-driven vehicles with cornering assist active and the throttle held are
		// helped.
		if (!vehicle_.isAIControlled && vehicle_.isCorneringAssistActive &&
			is_accelerating) {
			float corner_helper_s = (is_accelerating ? speed_evaluation_factor_overflow : crash_evaluation_factor_overflow) *
				vehicle_.physic_params_.corner_helper_multiplier_;
			// The message and sound fire once, on the frame corner_helper first leaves zero.
			if (corner_helper_s > 0.0f && vehicle_.corner_helper == 0.0f) {
				vehicle_.triggerHelpedMsg();
				SingletonManager.SoundTools.playSoundOneShot("cornering_assist", 0,
				                                             SingletonManager.AudioMixer.vol_cornering_assits_, false, 0.9f, 0.93f);
			}
			// corner_helper only grows within this method.
			vehicle_.corner_helper = Mathf.Max(vehicle_.corner_helper, corner_helper_s);
			if (vehicle_.corner_helper > 0.0f) {
				// The target speed is the allowed factor reduced by the helper amount, in
				// velocity-cap units. For example, allowed 0.8, helper 0.25 and cap 50 give 0.8 ×
				// 0.75 × 50 = 30, against a true maximum of 40.
				float self_regulation = (allowed_cornering_speed_factor_ -
					allowed_cornering_speed_factor_ * vehicle_.corner_helper) * vehicle_.vehicle_params_.getVelocityCap();
				float max_true_speed = allowed_cornering_speed_factor_ * vehicle_.vehicle_params_.getVelocityCap();
				/* use current velocity not speed_factor. speed factor can't decrease withoug mesing stuff up,
				we can't eval against this, and the error will continue to increase. */
				self_regulation = Mathf.SmoothDamp(vehicle_.current_speed_, self_regulation, ref vehicle_.corner_helper_smoothing_vel_,
					vehicle_.corner_helper_smoothing_);
				// Keeps the target between a minimum fraction of the cap and a multiple of the
				// true maximum.
				self_regulation = Mathf.Clamp(self_regulation, vehicle_.vehicle_params_.getVelocityCap() * vehicle_.corner_helper_min_velcap_,
					max_true_speed * vehicle_.corner_helper_max_factor_);
				// Velocity is only ever lowered to the target, never raised.
				if (vehicle_.current_speed_ >= self_regulation && self_regulation > 0.0f)
					vehicle_.guided_rigid_body_.velocity = vehicle_.guided_rigid_body_.transform.forward * self_regulation;
				vehicle_.isCorneringAssistActive = true;
				if (vehicle_.on_ground_sound_behavior_ != null) {
					vehicle_.on_ground_sound_behavior_.useCorneringAssist = true;
				}
			}
		}
	}
}
