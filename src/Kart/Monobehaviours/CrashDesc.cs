using UnityEngine;

/// <summary>
/// ScriptableObject class describing vehicle crash description
/// </summary>
public class CrashDesc : ScriptableObject
{
    public bool  crashing_enabled_ = true; //!< Is crashing enabled?
    public float vehicle_crash_force_ = 1f; //!< How strongly vehicles are pushed after crashing another vehicle
    /// <summary>
    /// The default is 17000 against 1 for vehicle_crash_force_. The two forces are not on one
    /// scale, so tune each on its own.
    /// </summary>
    public float barrier_crash_force_ = 17000f; //!< Same, for buildings and other raycasting objects
    public float barrier_crash_push_  = 0.01f; //!< Time constant that turns these results into actual pushback
    /// <summary>
    /// Time cap in seconds, 2 by default.
    /// </summary>
    public float crash_time_seconds_cap_  = 2f; //!< If pushed by an object for too long, reset this time seconds
    public float vehicle_crash_push_ = 1f; //!< Time constant how much forward motion is lost to one crash force unit (1N/ms)

    // The allowance variable defines how much error is allowed within the transition points
    public float error_allowance_  = 0.5f; //!< Count the value of stability only if crossing a line, but we also want some allowance

    /// This curve translats the angle (x) and the speed (y) parameter of the collision [from (0,0) to (1,1)] into a forward motion translation from [0f,1f]
    public AnimationCurve angle_speed_crash_factor_ = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));

    /// This curve handles the drifting impact on constant stability
    public AnimationCurve stability_translation_curve_ = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
}
