using System;
using UnityEngine;

/// <summary>
/// Holds gear information.
/// </summary>
[Serializable]
public class Gear
{
	public Gear(float ratio, float friction_mult, float up_shift, float down_shift)
	{
		ratio_ = ratio;
		internal_friction_mult_ = friction_mult;
		up_shift_rpm_ = up_shift;
		down_shift_rpm_ = down_shift;
	}

	public float ratio_                 = 1f; //!< A gear ratio (ratio > 1 means quicker acceleration with less power)
	public float internal_friction_mult_= 1f; //!< A factor to multiply internal friction by
	public float up_shift_rpm_          = 2000f;
	public float down_shift_rpm_        = 1000f;
}

/// <summary>
/// Gears, has it's own Getter.
/// </summary>
[Serializable]
public class Gears
{
	public Gear[] gears_ = { new Gear(3.08f, 1f, 12200f, 1f),
							 new Gear(2.12f, 1f, 12200f, 7500f),
							 new Gear(1.66f, 1f, 12200f, 8500f),
							 new Gear(1.33f, 1f, 12200f, 9000f),
							 new Gear(1.11f, 1f, 14000f, 9000f) }; //!< An array of Gear objects.

	public Gear getGear(ref int gear)
	{
		if (gear >= gears_.Length)
			gear = gears_.Length - 1;
		return gears_[gear];
	}

	public int numGears()
	{
		return gears_.Length;
	}
}

/// <summary>
/// ScriptableObject describes Motor
/// It contains gears, and torque curve
/// while torque is simulated it's obtained form this objects
/// </summary>
public class MotorDesc : ScriptableObject
{
	public AnimationCurve rpm_torque_curve_ = new AnimationCurve(	new Keyframe(0f,      22f ),
																	new Keyframe(1000f,   22f ),
																	new Keyframe(2000f,   22f ),
																	new Keyframe(3000f,   22f ),
																	new Keyframe(4000f,   22f ),
																	new Keyframe(5000f,   22f ),
																	new Keyframe(6000f,   22f ),
																	new Keyframe(7000f,   23f ),
																	new Keyframe(8000f,   25f ),
																	new Keyframe(9000f,   28f ),
																	new Keyframe(10000f,  33f ),
																	new Keyframe(11000f,  35f ),
																	new Keyframe(12000f,  25f ),
																	new Keyframe(13000f,  13f ),
																	new Keyframe(14000f,  0f  )); //!< This curve represents rpm to torque conversion. Do not mess around, every change makes the game more difficult to play.
	public Gears gears_ = new Gears();
	public float gear_base_translation_         = 300f;    //!< A translation factor that returns the base motor power. Do not edit unless you know what you're doing
	public float time_to_shift_                 = 0.02f;   //!< Delay between shifts. Wait for next shift for this amount of time
	public float shift_mute_factor_             = 0.2f;    //!< The exhaust flow suffice between shifts
	public float max_rpm_perc_change_per_sec_   = 13000f;  //!< RPMs rampage limit. How much can the RPMs rise/fall per second
	public float internal_friction_scale_       = 0.0001f; //!< Friction as rpm climb
	public bool  automatic_gears_               = true;    //!< Are the gears automatic?

	public Gear getGear(ref int gear)
	{
		return gears_.getGear(ref gear);
	}
}
