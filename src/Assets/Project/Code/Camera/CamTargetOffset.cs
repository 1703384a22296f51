/*
 * Produces a smoothed camera offset from a configured vector. The vector can optionally be turned
 * into the target's local axes and scaled on each axis by curves sampled at a factor. getOffset
 * chains these steps and then lerps from the result it kept in last_offset on the previous call,
 * so it is meant to be called once per frame.
 */
using UnityEngine;

[System.Serializable]
public class CamTargetOffset
{
    public bool use_relative_ = false;
    public bool use_curve_multiplyer_ = false;
    public Vector3 offset = Vector3.zero;

    private Vector3 last_offset = Vector3.zero;
    public AnimationCurve x_curve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
    public AnimationCurve y_curve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
    public AnimationCurve z_curve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

    public float local_smooth_factor_ = 3;

    public Vector3 getOffset(float sample_factor, ref Transform target)
    {
        Vector3 retval = use_relative_ ? getRelativeOffset(ref offset,ref target) : offset;
        if(use_curve_multiplyer_)
            retval = Evaluate(ref sample_factor,ref retval);
        
        // A zero last_offset counts as the first call, so smoothing starts at the raw value
        // instead of sliding in from the origin; an exactly zero result reseeds it the same way.
        if(VectorUtils.isZero(last_offset))
        {
            last_offset = retval;
        }
        
        // The weight is local_smooth_factor_ * deltaTime, e.g. 3 * 0.02 = 0.06 of the remaining
        // gap per call; Vector3.Lerp clamps weights above 1.
        retval = Vector3.Lerp(last_offset,retval,local_smooth_factor_ * Time.deltaTime);
        last_offset = retval;
        return retval;
    }
    
    public Vector3 Evaluate(ref float sample_factor, ref Vector3 ref_offset)
    {
        Vector3 new_offset = ref_offset;
        new_offset.x *= x_curve.Evaluate(sample_factor);
        new_offset.y *= y_curve.Evaluate(sample_factor);
        new_offset.z *= z_curve.Evaluate(sample_factor);
    
        return new_offset;
    }

    private Vector3 getRelativeOffset(ref Vector3 ref_offset, ref Transform transform)
    {
        Vector3 _offset = transform.up * ref_offset.y + transform.right * ref_offset.x + transform.forward * ref_offset.z;
        _offset.Normalize();
        // The target's axes are unit vectors, so the result keeps the configured offset's length;
        // a zero offset stays zero.
        _offset *= ref_offset.magnitude;

        return _offset;
    }
}
