/*
 * Simulates a geared motor for one vehicle. Each frame Update stores the throttle, takes wheel RPM
 * from ground speed when grounded, may auto-shift, and then derives internal RPM from wheel RPM,
 * the base translation and the gear ratio, recording how fast it changed. getExternalMotorTorque
 * reads that internal RPM through the torque curve and scales it by throttle, gear ratio and
 * friction multiplier. A friction term cuts this torque as internal RPM rises faster than the
 * configured limit. Shifts are refused until time_to_shift_ has passed in the current gear, and
 * during that window getInternalRPM reports a damped value.
 */
using System;
using UnityEngine;

[Serializable]
public class MotorSimulation
{
	public MotorDesc motor_desc_;

	public float current_wheel_rpm_;

	public float current_gas_;

	public float current_rpm_change_friction_;

	public float internal_rpm_;

	public float internal_rpm_perc_change_;

	public int current_gear_id_;

	public float time_in_current_gear_;

	public MotorSimulation()
	{
	}

	public void Update(float ground_speed, float gas, bool ground_factor, float frame_time)
	{
		this.current_gas_ = gas;
		this.time_in_current_gear_ += frame_time;
		if (ground_factor)
		{
			this.current_wheel_rpm_ = ground_speed;
			if (this.time_in_current_gear_ > this.motor_desc_.time_to_shift_ && this.motor_desc_.automatic_gears_)
			{
				this.updateAutoGear();
			}
		}
		else if (this.getInternalRPM() < this.motor_desc_.getGear(ref this.current_gear_id_).up_shift_rpm_)
		{
			// Airborne and below the up-shift RPM, the wheels spin up by 3% for every 0.03 s of
			// frame time, so the growth does not depend on frame rate; a 0.06 s frame multiplies
			// by 1.03^2 ≈ 1.061.
			this.current_wheel_rpm_ *= Mathf.Pow(1.03f, frame_time / 0.03f);
		}
		// Runs in both branches and after the wheel RPM changes, so internal RPM always reflects
		// this frame's wheel speed.
		this.updateInternalRPM(frame_time);
	}

	private void updateInternalRPM(float frame_time)
	{
		float ratio_ = this.motor_desc_.getGear(ref this.current_gear_id_).ratio_;
		float num = this.getExternalRPM() * ratio_;
		// This is a change per second, so frame_time must be non-zero; the stored value feeds the
		// friction term in getExternalMotorTorque.
		this.internal_rpm_perc_change_ = (num - this.internal_rpm_) / frame_time;
		this.internal_rpm_ = num;
	}

	private void updateAutoGear()
	{
		if (this.getInternalRPM() > this.motor_desc_.getGear(ref this.current_gear_id_).up_shift_rpm_)
		{
			this.switchGearUp();
		}
		else if (this.getInternalRPM() < this.motor_desc_.getGear(ref this.current_gear_id_).down_shift_rpm_)
		{
			this.switchGearDown();
		}
	}

	public float getInternalRPM()
	{
		if (this.motor_desc_ == null)
		{
			return 0f;
		}
		// Just after a shift, the reported RPM is scaled by shift_mute_factor_. Auto-shift checks
		// and torque lookup then see this muted value.
		if (this.time_in_current_gear_ < this.motor_desc_.time_to_shift_)
		{
			return this.internal_rpm_ * this.motor_desc_.shift_mute_factor_;
		}
		return this.internal_rpm_;
	}

	public float getInternalMotorTorque()
	{
		float rpm = this.getInternalRPM();
		return this.motor_desc_.rpm_torque_curve_.Evaluate(rpm);
	}

	public float getExternalRPM()
	{
		return this.current_wheel_rpm_ * this.motor_desc_.gear_base_translation_;
	}

	public float getExternalMotorTorque()
	{
		float num = this.motor_desc_.getGear(ref this.current_gear_id_).ratio_ * this.motor_desc_.getGear(ref this.current_gear_id_).internal_friction_mult_;
		float internalMotorTorque = this.getInternalMotorTorque();
		// Friction is zero while the per-second RPM change stays at or below the limit, and it
		// grows linearly above it, clamped to 1. For example, a change of 500 over a limit of 300
		// with scale 0.002 gives 0.4, so only 60% of the torque is delivered.
		this.current_rpm_change_friction_ = Mathf.Min(1f, Mathf.Max(0f, (this.internal_rpm_perc_change_ - this.motor_desc_.max_rpm_perc_change_per_sec_) * this.motor_desc_.internal_friction_scale_));
		return (1f - this.current_rpm_change_friction_) * this.current_gas_ * internalMotorTorque * num * (this.motor_desc_.gear_base_translation_ / 200f);
	}

	public float getCurrentWheelRPM()
	{
		return this.current_wheel_rpm_;
	}

	public float getCurrentGas()
	{
		return this.current_gas_;
	}

	public int getCurrentGear()
	{
		return this.current_gear_id_;
	}

	public int getNumGears()
	{
		// Reports one less than the count the gear table gives.
		return this.motor_desc_.gears_.numGears() - 1;
	}

	public void enableAutoGearSwitch(bool enable)
	{
		this.motor_desc_.automatic_gears_ = enable;
	}

	public void switchGearUp()
	{
		if (this.time_in_current_gear_ < this.motor_desc_.time_to_shift_)
		{
			return;
		}
		// No upper bound is checked here; the id goes by reference to getGear, whose result is
		// discarded, so only its effect on the id matters.
		this.current_gear_id_++;
		this.motor_desc_.getGear(ref this.current_gear_id_);
		this.time_in_current_gear_ = 0f;
	}

	public void switchGearDown()
	{
		if (this.time_in_current_gear_ < this.motor_desc_.time_to_shift_)
		{
			return;
		}
		// Gear id zero is the floor for downshifts.
		if (this.current_gear_id_ <= 0)
		{
			return;
		}
		this.current_gear_id_--;
		this.motor_desc_.getGear(ref this.current_gear_id_);
		this.time_in_current_gear_ = 0f;
	}
}
