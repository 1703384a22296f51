/*
 * Runtime parameter set for one vehicle. Nine base values are copied from its description, then
 * adjusted by attribute multipliers and the description's ranges, while other getters read the
 * description directly. The cornering controller writes handling_stability_ and
 * handling_momentum_modifier_ each frame, and getHandlingFactor combines them with the base
 * handling.
 */
using UnityEngine;
using System;

[Serializable]
public class VehicleProxyParams {
	VehicleDescription vehicle_description_;
	
	/// <summary>
	/// Layout: 0 max speed, 1 motor power, 2 motor scale, 3 handling, 4 break force, 5 mass, 6
	/// error allowance, 7 boost time, 8 boost power. All entries read 0 until updateVehicleParams
	/// has run.
	/// </summary>
	float[] current_paramiter_values_ = new float[9];
	
	/* Modifiers for upgrades, setup parts etc. */
	[Range(1.0f, 100.0f)] public float mass_multi_ = 1.0f;
	public float handling_stability_;
	public float handling_modifier_ = 1.0f;
	public float handling_momentum_modifier_ = 1.0f;
	
	// Crashing
	public float crashtime_override_ = -1.0f;
	
	public bool crash_enabled_ = true;
	
	public VehicleProxyParams(VehicleDescription description) {
		vehicle_description_ = description;
	}
	
	public void updateVehicleParams(ref float[] attribute_values) {
		// Base values are restored first, so repeated calls do not compound multipliers.
		setBaseParamiters();
		float[] effect_multiplier;
		// Attribute values become per-parameter multipliers, which the ranges then apply to the
		// array passed by reference.
		vehicle_description_.vehicle_attributes_.CalcParamFacotors(out effect_multiplier, ref attribute_values);
		vehicle_description_.paramiter_ranges_.Evaluate(ref current_paramiter_values_, ref effect_multiplier);
	}
	
	void setBaseParamiters() {
		current_paramiter_values_[0] = vehicle_description_.physic_desc_.max_speed_;
		current_paramiter_values_[3] = vehicle_description_.physic_desc_.handling_factor_;
		current_paramiter_values_[1] = vehicle_description_.physic_desc_.motor_power_;
		current_paramiter_values_[2] = vehicle_description_.physic_desc_.motor_scale_;
		current_paramiter_values_[4] = vehicle_description_.physic_desc_.break_force_;
		current_paramiter_values_[5] = vehicle_description_.physic_desc_.mass_factor_;
		current_paramiter_values_[6] = vehicle_description_.crash_params_.error_allowance_;
		current_paramiter_values_[7] = vehicle_description_.physic_desc_.cornering_boost_time_;
		current_paramiter_values_[8] = vehicle_description_.physic_desc_.cornering_boost_power_;
	}
	
	public float getVelocityCap() { return current_paramiter_values_[0]; }
	public float getMotorScale() { return current_paramiter_values_[2]; }
	public float getMotorPower() { return current_paramiter_values_[1]; }
	public float getBreakForce() { return current_paramiter_values_[4]; }
	public float getMaxJointVelocity() { 
		return vehicle_description_.physic_desc_.wheel_desc_.max_joint_velocity_;
	}
	public float getMaxAngularVelocity() {
		return vehicle_description_.physic_desc_.wheel_desc_.max_angular_velocity_;
	}
	public float evaluateDriftCurve(float eval) {
		return vehicle_description_.physic_desc_.wheel_desc_.speed_drift_factor_.Evaluate(eval);
	}

	/// Crashing

	public bool crashingEnabled() {
		return crash_enabled_ && vehicle_description_.crash_params_.crashing_enabled_;
	}
	
	public float getVehicleCrashTime() {
		// -1 means no override; any other value, even a negative one, replaces the description's
		// cap.
		return (crashtime_override_ != -1.0f) ? crashtime_override_ : 
			vehicle_description_.crash_params_.crash_time_seconds_cap_;
	}
	public float getVehicleCrashForce() {
		return vehicle_description_.crash_params_.vehicle_crash_force_;
	}
	public float getBarrierCrashForce() {
		return vehicle_description_.crash_params_.barrier_crash_force_;
	}
	public float getVehicleCrashMulti() {
		return vehicle_description_.crash_params_.vehicle_crash_push_;
	}
	public float getBarrierCrashMulti() {
		return vehicle_description_.crash_params_.barrier_crash_push_;
	}

	public float getAllowedErrorTime() {
		return current_paramiter_values_[6];
	}

	public float evaluateSpeedAngle(float eval) {
		return vehicle_description_.crash_params_.angle_speed_crash_factor_.Evaluate(eval);
	}
	
	public float getHandlingFactor() {
		// Example: base 1.0 plus stability 0.3 × modifier 1 × momentum 0.5 gives 1.15.
		return current_paramiter_values_[3] + handling_stability_ * handling_modifier_ * handling_momentum_modifier_;
	}
	
	public float getMassFactor() {
		// The mass multiplier is limited to 1–100 in the inspector.
		return current_paramiter_values_[5] * mass_multi_;
	}

	public float GetCorneringBoostTime() {
		return current_paramiter_values_[7];
	}

	public float GetCorneringBoostPower() {
		return current_paramiter_values_[8];
	}
}
