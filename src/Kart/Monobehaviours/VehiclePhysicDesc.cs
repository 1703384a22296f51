using System;
using UnityEngine;

/// <summary>
/// Vehicle Physics Description.
/// </summary>
public class VehiclePhysicDesc : ScriptableObject
{
	/// <summary>
	/// Range only bounds the inspector control. Values set from code or stored in assets are not
	/// clamped.
	/// </summary>
	[Range(0.01f, 1.99f)]
	public float        motor_scale_						 = 1f;                    //!< Motor scale (used for AI actually). This Controls the overall speed the AI will travel at (AFAIK).
	public float        motor_power_                        = 100f;                  //!< Motor power in Watts, 100f (bike) or 300f (kart) are optimal values
	public float        max_speed_                          = 40f;                   //!< Max Speed in meters/second
	public float        break_force_						= 800f;                  //!< Break friction force
	[Range(1f, 1000f)]
	public float        mass_factor_						 = 1f;					  //!< A factor that we multiply the rigidbody mass by (such that when scale changes mass is scaled as well).
	public float        handling_factor_					 = 1f;                    //!< Determines the vehicle handling. Higher value means the handling will increase. Lower value means handling will decrease.
	/// <summary>
	/// The inspector limits this to 0 through 1.
	/// </summary>
	[Range(0, 1)]
	public float	    cornering_threshold_overflow_div_    = 0.2f;					//!< The rate of change of the overflow penalty cut off
	public float        cornering_deceleration_increase_     = 222f;					//!< N: when cornering decelleration is applied this is the maximum deceleration if the angle is 90 (linear)
	public AnimationCurve corner_decell_curve_				 = AnimationCurve.Linear(0f, 0f, 1f, 1f); //!< Unused (dev)
	public float        cornering_penalty_force_			 = 35f;					//!< Cornering penalty force N
	public float        cornering_overflow_penalty_weight_	 = 7.7f; 				//!< A weight given to cornering overflow that causes an even bigger penalty prolonging the corner
	public float        corner_helper_multiplier_            = 2.0f;				    //!< Helps AI to turn better (complex and recently replaced by target pivot)
	public float        corner_evaluation_multiplier_        = 1.1f;				    //!< Yet another mulitplier used in brakeForceCornering
	public AnimationCurve crash_momentum_					 = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); //!< Momentum Penalty based on crash velocity
	public float       	current_time_on_gass_smooth_time_damp_  = 1f;				    //!< How fast does shield decay when gassing time_on_gass_ counts
	public float        shield_recovery_time_               = 3f;					    //!< Recovery time (DEPRECATED FUNCTIONALITY).
	public float        cornering_boost_power_              = 2f;					    //!< How much power will boost give? (forward)
	public float        cornering_boost_time_               = 1f;					    //!< How long will cornering give boost for per correct corner?
	public float        bike_tilt_target_factor_            = -1f;					//!< Bike tilts into direction X times .. Not used in AZK (DEPRECATED FUNCTIONALITY)
	public float        bike_tilt_target_cap_               = 0.01f;				    //!< Bike tilts into direction X times .. Not used in AZK (DEPRECATED FUNCTIONALITY)
	public float        bike_tilt_slerp_factor_cap_         = 0.66f;				    //!< How fast to slerp (1f (==no slerp) the faster, the cooler)
	public float        bike_drift_slerp_factor_cap_        = 0.45f;				    //!< The same..
	public float        minimum_pivot_velocity_b4_crash_    = 0.001f;				//!< A velocity that has to be reached before a forward collision with an object can occur
	public float        stability_overflow_weight_          = 10f;					//!< Stablity overflow penalty weight if exceeded stability params
	public float        stability_cooldown_                 = 0.5f;					//!< Stability cooldown single penalty (do not change, unstable)
	public float        stability_cooldown_piv_weight_      = 0.1f;					//!< Stability cooldown pivot/steering weight ( 1f means off, since was previously on indirectly affects brake force)

	public float        stability_inc_cap_                  = 1f;					//!< How fast will be the stability coefficitent fall when the drift is held
	public float        stability_handling_impact_          = 0.66f;				    //!< How much of the base handling factor will be merged to the stability factor (how much will stability affect overall handling)
	public float        stability_drag_                     = 1f;					//!< N How much stability will affect the forward motion (as a linear function of time)
	public AnimationCurve stability_drag_translation_       = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); //!< How will stability change the forward motion (DEPRECATED)
	/// <summary>
	/// Assets are shared, so changing this WheelDesc at runtime affects every vehicle that
	/// references it. It is null until assigned in the asset.
	/// </summary>
	public WheelDesc    wheel_desc_;                                     //!< Links to WheelDesc that describes wheel behaviour
	public float        drift_boost_factor_                 = 0f;		    //!< SPeed boost client conducts after successfully passing an overflow
	public float        slip_to_bail_factor_				= 0f; 		    //!< How fast the bail is based on drifting time
	/// <summary>
	/// Unity matches stored values by field name. Renaming this or any field here loses values
	/// already saved in existing assets.
	/// </summary>
	public VehicleType vehicle_type;                               //!< VEHICLE_KART, VEHICLE_BIKE, VEHICLE_NONE.
	/// <summary>
	/// Shared like wheel_desc_: runtime edits reach every vehicle using the same MotorDesc, and it
	/// is null until assigned.
	/// </summary>
	public MotorDesc vehicle_motor_;                             //!< Links to the motor. Some vehicles come with higher rpm sounds etc.
}
