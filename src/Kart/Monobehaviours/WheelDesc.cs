using System;
using UnityEngine;

/// <summary>
/// ScriptableObject.
/// wheel description.
/// </summary>
public class WheelDesc : ScriptableObject
{
	public float max_joint_velocity_                    = 200f;					    //!< Deprecated
	public float max_angular_velocity_                  = 3.33f;					//!< Deprecated
	public bool     crash_at_max_angle_                     = true;				    //!< Is a crash triggered after we reach riggedbody.maxAngularVelocity
	public bool     use_max_angle_                          = true;				    //!< Use max angle? (meaning is there a limit to how much we can turn the wheel)
	/// <summary>
	/// The inspector limits this to 5 through 360 degrees. Values set from code are not clamped.
	/// </summary>
	[Range(5.0f, 360.0f)]
	public float    max_joint_angle                         = 25f;                   //!< Max angle that the joint can turn the wheel.
	/// <summary>
	/// Both keys are 1, so by default the curve stays at 1 over [0,1] and speed leaves the drift
	/// factor unchanged.
	/// </summary>
	public AnimationCurve speed_drift_factor_               = new AnimationCurve(new Keyframe(0.0f, 1f), new Keyframe(1.0f, 1f)); //!< This curve acts as a drift factor based on speed [0f-1f] -> [0f-1f]
	public AnimationCurve slip_side_translation_            = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); //!< Side slip translation based on speed (DEPRECATED)
	public AnimationCurve slip_fwd_translation_             = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); //!< Fwd slip translation based on speed (DEPRECATED)
	public float    base_side_friction_                     = 40f;					 //!< How much to resist going sideways (should remain stable, 40f)
	public float    base_fwd_friction_                      = 30f;					 //!< How much to resist going forward (should remain stable, 30f)
	/// <summary>
	/// 0.01 seconds against 0.33 for t_down_slip_damp_, about 33 times apart by default. The two
	/// are set independently.
	/// </summary>
	public float    t_up_slip_damp_                         = 0.01f;					//!< How resistant are the tyres when over wheel angle (in time seconds)
	public float    t_down_slip_damp_                       = 0.33f;					//!< How resistant are the tyres when on course (in time seconds)

	/// <summary>
	/// No initializer, so this starts at 0 in a newly created asset.
	/// </summary>
	public float    swing_over_multiplier_;                                                   //!< Used in slip friction
	public float    swing_under_multiplier_;                                                  //!< Used in slip friction
	/// <summary>
	/// Both keys sit at time 0 with value 0.
	/// </summary>
	public AnimationCurve angle_to_friction_                = AnimationCurve.Linear(0f , 0f, 0f, 0f); //!< Deprecated and destroyed functionality
	public AnimationCurve angle_to_angular_friction_        = AnimationCurve.Linear(0f, 0f, 0f, 0f); //!< Deprecated and destroyed functionality
	public bool use_speed_in_angle_to_friction_;                                              //!< Use speed in angle to friction?
}
