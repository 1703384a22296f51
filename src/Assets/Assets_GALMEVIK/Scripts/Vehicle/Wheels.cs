using UnityEngine;

// the wheels of a vehicle: their ground contact, and their friction which follows the vehicle's slip
public class Wheels : CustomMonoBehaviour
{
    public WheelWrapper[] wheels_ = new WheelWrapper[0];
    public float ground_distance_ = 0.1f;   // max distance of the ground below a wheel to touch it

    // current friction of the wheels
    public float side_friction_;
    public float fwd_friction_;

    private WheelDesc wheel_params_;

    public void setWheels(WheelDesc wheel_params)
    {
        wheel_params_ = wheel_params;
        setWheelFrictionScale(0.0f, 1.0f);
    }

    public void enableWheels(bool flag)
    {
        for (int i = 0; i < wheels_.Length; i++)
        {
            if (wheels_[i].wheel_collider_)
                wheels_[i].wheel_collider_.enabled = flag;
        }
    }

    // full grip without slip, none at full slip; lateral_slip scales the side grip (e.g. on snow or ice)
    public void setWheelFrictionScale(float slip_factor, float lateral_slip)
    {
        if (wheel_params_ == null)
            return;

        float grip = 1.0f - Mathf.Clamp01(slip_factor);
        side_friction_ = wheel_params_.base_side_friction_ * grip * lateral_slip;
        fwd_friction_ = wheel_params_.base_fwd_friction_ * grip;
    }

    public void updateWheels()
    {
        for (int i = 0; i < wheels_.Length; i++)
        {
            WheelWrapper wheel = wheels_[i];
            RaycastHit hit;
            if (wheel.wheel_collider_ && wheel.wheel_collider_.enabled &&
                Physics.Raycast(new Ray(wheel.wheel_collider_.transform.position, -wheel.wheel_collider_.transform.up), out hit, ground_distance_))
            {
                wheel.collider = hit.collider;
                wheel.point = hit.point;
                wheel.normal = hit.normal;
                wheel.ground_time_ += Time.deltaTime;
                wheel.air_time_ = 0.0f;
            }
            else
            {
                wheel.collider = null;
                wheel.ground_time_ = 0.0f;
                wheel.air_time_ += Time.deltaTime;
            }
        }
    }

    public bool AllOffGround()
    {
        if (wheels_.Length == 0)
            return false;

        for (int i = 0; i < wheels_.Length; i++)
        {
            if (wheels_[i].air_time_ <= 0.0f)
                return false;
        }
        return true;
    }
}
