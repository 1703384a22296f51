/*
 * Places and aims a chase camera behind a CamTarget. FixedUpdate tracks the target's flattened,
 * smoothed heading and its per-step gain in speed. LateUpdate combines that heading with
 * speed-driven curves for field of view and distance and a fixed offset to place the camera, then
 * raycasts back toward the camera to tell the target whether it is hidden. initCamMode picks the
 * parameter set for current_mode_ and builds the raycast mask; the update methods read
 * current_cam_params_, so it runs from Start and again on every ToggleCam.
 */
using UnityEngine;

public class CarCamera : MonoBehaviour
{
    public CamTarget target_;

    public enum CamMode 
    {
        FOLLOW_VIEW,
        BIRD_VIEW,
        NUM_VIEWS
    };

    public CamMode current_mode_ = CamMode.FOLLOW_VIEW;
    
    [System.Serializable]
    public class CameraParams
    {
        public float speed_factor_ = 70.0f;
        public bool relative_height_ = true;
        public float velocity_damping_ = 1.0f;
        public float distance_to_target_ = 0.5f;
        public AnimationCurve target_Y_Damp = new AnimationCurve(	new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f));
        public AnimationCurve distance_scale_curve_ = new AnimationCurve(	new Keyframe(0.0f, 1.0f), new Keyframe(1.0f, 1.0f));
        public AnimationCurve fov_curve_ = new AnimationCurve(	new Keyframe(0.0f, 55.0f), new Keyframe(1.0f, 55.0f));   
        public Vector3 fixed_position_offset_ = Vector3.up + Vector3.right;
        
        public Vector3 fixed_look_offset_ = Vector3.zero;
    
        public float acc_factor_max_ = 0.3f;

        /// <summary>
        /// These layers are left out of the visibility raycast; the default -1 (all layers) inverts
        /// to an empty mask in initCamMode.
        /// </summary>
        public LayerMask ignore_Layers_ = -1;
    };

    public CameraParams heli_cam_ = new CameraParams();
    public CameraParams follow_cam_ = new CameraParams();

    CameraParams current_cam_params_;
    
    public bool check_visibility_ = true;

    RaycastHit ray_hit_ = new RaycastHit();

    LayerMask raycast_layers_ = -1;
        
    void Start()
    {
        initCamMode();
    }
    
    //Update position and rotation in LateUpdate 
    //to wait for the animation / movement to kick-in
    private Vector3 prev_velocity_ = Vector3.zero;
    private Vector3 prev_position_ = Vector3.zero;
    private Vector3 current_velocity_ = Vector3.zero;

    public float current_acceleration_;
    private Vector3 last_raw_vel = Vector3.zero;
    
    void FixedUpdate()
    {
        if(target_ == null || target_.getCamTarget() == null)
            return;

            Vector3 raw_vel = target_.getCamTarget().rigidbody ? target_.getCamTarget().rigidbody.velocity : target_.getCamTarget().forward;
            // Only gains in speed count; braking yields 0.
            current_acceleration_ = Mathf.Max(0,raw_vel.magnitude - last_raw_vel.magnitude);
            last_raw_vel = raw_vel;
            // Below 1 unit/s the velocity direction is unreliable, so the heading falls back to
            // the target's forward.
            if(target_.getCamTarget().rigidbody && raw_vel.magnitude < 1.0f)
                raw_vel = target_.getCamTarget().forward;
            if(!VectorUtils.isZero(raw_vel))
                raw_vel = raw_vel.normalized;
            // Slerps toward the unit heading at velocity_damping_ per second; y is then zeroed, so
            // the camera stays level behind the target.
            current_velocity_ = Vector3.Slerp(prev_velocity_,raw_vel,current_cam_params_.velocity_damping_ * Time.deltaTime);  
            current_velocity_.y = 0;
            prev_velocity_ = current_velocity_;    
            prev_position_ = target_.getCamTarget().position;
    }

    private Vector3 last_target_direction = Vector3.zero;

    void LateUpdate()
    {
        if(target_ == null || target_.getCamTarget() == null)
            return;
        updateBasicCam(current_cam_params_);
    }

    void updateBasicCam(CameraParams cam_params)
    {
        // Maps speed to 0..1, e.g. 35 / 70 = 0.5; a target without a rigidbody always gives 0.
        float speed_factor = target_.getCamTarget().rigidbody ? Mathf.Clamp01(target_.getCamTarget().rigidbody.velocity.magnitude / cam_params.speed_factor_) : 0.0f;
        float acc_factor = current_acceleration_ / cam_params.acc_factor_max_;
        camera.fieldOfView = cam_params.fov_curve_.Evaluate(speed_factor);   
        // The curve value is added to the base distance, not multiplied.
        float distance_to_target_scaled = current_cam_params_.distance_to_target_ + cam_params.distance_scale_curve_.Evaluate(speed_factor);
        Vector3 target_position = target_.getCamTarget().position;
  
        // Steps back along the heading and shifts by the fixed offset, both scaled by distance;
        // e.g. a target at the origin, heading (0,0,1), offset (1,1,0) and distance 1.5 give
        // (1.5,1.5,-1.5).
        Vector3 backFromTargetPos = target_position - current_velocity_ * distance_to_target_scaled + current_cam_params_.fixed_position_offset_ * distance_to_target_scaled;
        // With relative_height_ off, y becomes a world height of offset.y * distance, ignoring the
        // target's own height.
        backFromTargetPos.y = current_cam_params_.relative_height_ ? backFromTargetPos.y : current_cam_params_.fixed_position_offset_.y * distance_to_target_scaled;
        
        Vector3 walk_direction = target_position + cam_params.fixed_look_offset_ - backFromTargetPos;
          
        //Smoothen out when target suddenly changes elevation                  
        if(VectorUtils.isZero(last_target_direction))
        {
            last_target_direction = walk_direction;
        }
         
        // Only the vertical part of the look direction is damped, at a rate taken from
        // target_Y_Damp at the current speed.
        walk_direction.y = Mathf.Lerp(last_target_direction.y,walk_direction.y, cam_params.target_Y_Damp.Evaluate(speed_factor) * Time.deltaTime);

          //Raycast to make sure camera is not behind an object
        if(check_visibility_ && Physics.Raycast(target_position,-walk_direction,out ray_hit_,walk_direction.magnitude + 1,(int)raycast_layers_))          
            target_.OnObjectNotVisible();
          else if(check_visibility_)
            target_.OnObjectVisible();

        transform.position = backFromTargetPos;

        //Look towards character * target_direction  
        transform.LookAt(backFromTargetPos + Vector3.Normalize(walk_direction));

        // Stores the damped direction, so the next frame's lerp continues from it.
        last_target_direction = walk_direction;
    }
    
    void initCamMode()
    {
        switch(current_mode_)
        {
        case CamMode.FOLLOW_VIEW:
            current_cam_params_ = follow_cam_;
        break;
        case CamMode.BIRD_VIEW:
            current_cam_params_ = heli_cam_;
            break;
        }
        // Casting against every layer except the ignored ones.
        raycast_layers_ = ~(int)current_cam_params_.ignore_Layers_;
    }
	
	public void ToggleCam()
	{
        StaticDbg.__LOG("ToggleCam");
		// Steps to the next mode and wraps to FOLLOW_VIEW past the last real view, then reselects
		// its parameters.
		current_mode_++;
		if(current_mode_ >= CamMode.NUM_VIEWS)
			current_mode_ = CamMode.FOLLOW_VIEW;
		
		initCamMode();
	}
}
