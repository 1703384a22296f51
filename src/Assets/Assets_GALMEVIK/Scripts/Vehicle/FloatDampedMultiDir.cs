using UnityEngine;

// a float that follows its target damped, with one damp time while it moves away from zero and one while it returns
[System.Serializable]
public class FloatDampedMultiDir
{
    public float up_time_damp_ = 0.33f;
    public float down_time_damp_ = 0.33f;

    private float value_;
    private float velocity_;

    public float Update(float target)
    {
        float time_damp = (Mathf.Abs(target) > Mathf.Abs(value_)) ? up_time_damp_ : down_time_damp_;
        value_ = Mathf.SmoothDamp(value_, target, ref velocity_, time_damp);
        return value_;
    }
}
