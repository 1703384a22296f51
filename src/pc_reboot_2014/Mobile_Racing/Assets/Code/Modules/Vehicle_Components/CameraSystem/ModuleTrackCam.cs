/*
 * Drives a chase camera for target_vehicle_. In LateUpdate it picks an eye position and a look
 * point from the vehicle, the track's lane control points or the track's camera spline, and an FOV
 * from the curves. setCam then smooths these into set_eye_, set_look_ and set_fov_, and applyCam
 * moves the camera toward them. getEyePos runs before getTarget, so the raw_eye_ it writes is this
 * frame's value when the target interpolation mode reads it. The spline walkers share the two
 * IndexedLanePosition scratch fields, and the smoothing keeps its state in last_eye_s and
 * last_look_s between frames. Update handles the one-time start offset, trace drawing and pinch
 * zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ModuleTrackCam : CustomMonoBehaviour
{
    public SlotVehicle target_vehicle_;
    public Track track_;
    public TargetMode target_mode = TargetMode.TARGET_TRACK_SPLINE;
    public EyeMode eye_mode = EyeMode.EYE_CUSTOM_SPLINE;
    public float spline_up_offset_;
    public float spline_backwards_distance_ = 10.0f;
    /// <summary>
    /// Evaluated with intensity_factor_ in getEyePos, and with the vehicle's current speed in
    /// setCam.
    /// </summary>
    public AnimationCurve spline_backwards_multi_ = AnimationCurve.Linear(0, 1, 1, 1);
    public float spline_forward_distance_ = 10.0f;
    public AnimationCurve spline_forward_multi_ = AnimationCurve.Linear(0, 1, 1, 1);
    public CamTargetOffset target_offset_ = new CamTargetOffset();
    public CamTargetOffset eye_offset_ = new CamTargetOffset();
    /// <summary>
    /// When non-zero, setCam puts the eye exactly this far back from the absolute target along the
    /// look direction.
    /// </summary>
    public float target_dir_magnitude_;
    public float fov_base_ = 55.0f;
    public AnimationCurve fov_multi_ = AnimationCurve.Linear(0, 1, 1, 1);
    //Set cam targe smooth damps
    public bool smoothing_on = false;
    public bool screen_smoothing_ = false;
    public float fov_smoothing_ = 0.1f;
    public float fov_smoothing_vel_ = 0.0f;
    public float look_at_screen_velosity_mag = 0f;
    public float look_at_screen_velosity_distance = 0f;

    public AnimationCurve crash_fov_multi_ = AnimationCurve.Linear(0, 1, 1, 1);

    /// <summary>
    /// Filled only while enable_camera_trace_ is set. A Stack grows past its initial capacity, so
    /// the traces keep every frame.
    /// </summary>
    private Stack<Vector3> eye_trace_ = new Stack<Vector3>(100);
    private Stack<Vector3> look_trace_ = new Stack<Vector3>(100);
    private bool enable_camera_trace_ = false;

    /// <summary>
    /// Written by setCam and read by applyCam. set_look_ is a direction, not a point.
    /// </summary>
    private float set_fov_ = 55.0f;
    private Vector3 set_look_ = new Vector3(0, 0, 0);
    private Vector3 set_eye_ = new Vector3(0, 0, 0);
    private Vector3 last_look_vel_ = Vector3.zero;
    private Vector3 last_eye_vel_ = Vector3.zero;
    public float look_smooth_ = 4.0f;
    public float eye_smooth_ = 0.33f;
    public float look_Y_smooth_ = 0.1f;
    /// <summary>
    /// Scratch cursors for the spline walkers. They are overwritten on every call, so no result
    /// survives between calls.
    /// </summary>
    private IndexedLanePosition current_indexed_position_ = new IndexedLanePosition();
    private IndexedLanePosition next_indexed_position_ = new IndexedLanePosition();
    /// <summary>
    /// Camera pose after the last applyCam. setCam treats a zero vector as "not set yet" and seeds
    /// it from its inputs.
    /// </summary>
    private Vector3 last_look_s = Vector3.zero;
    private Vector3 last_eye_s = Vector3.zero;
    private float intensity_factor_ = 0f;
    private float slip_factor_ = 0f;
    private float aditional_screen_speed_distance_1 = 0f;
    private float aditional_screen_speed_distance_1_vel = 0f;
    public bool disable_no_track_vehicle_ = true;

    /// <summary>
    /// Base eye position from the last getEyePos, before offsets. The target interpolation mode
    /// reads it, and the eye interpolation mode damps from it.
    /// </summary>
    private Vector3 raw_eye_ = Vector3.zero;
    private Vector3 raw_eye_vel = Vector3.zero;

    private Vector3 screen_look_at_point = Vector3.zero;
    private Vector3 look_at_screen_velosity_ = Vector3.zero;
    private float screen_smooth_factor_ = 0.5f;

    public AnimationCurve screen_smooth_curve_ = AnimationCurve.Linear(0, 1, 1, 1);

    public float spline_scale_ = 1.0f;
    public bool distance_scale_spline_ = false;
    public float max_fov_distance_ = 30f;
    public bool use_distance_fov_scale_ = false;
    public bool use_fixed_height_ = false;

    public bool startRelative_offset_ = false;
    private bool startRelative_offset_initialized_ = false;
    public float target_interp_mode_smoothing = 0.333f;


    private void Start()
    {
    }

    /// <summary>
    /// Clamped to -10..10 by UpdatePinchMovement and added along the look direction in setCam.
    /// </summary>
    public float pinch_zoom_ = 0.0f;
    public bool pinch_zoom_active_ = false;

    /// <summary>
    /// Multicast delegate, fired at the end of applyCam after the camera has moved.
    /// </summary>
    private System.Action lateupdate_callback_;

    public void AddLateUpdateCallback(System.Action callback)
    {
        lateupdate_callback_ += callback;
    }
    public void RemoveLateUpdateCallback(System.Action callback)
    {
        lateupdate_callback_ -= callback;
    }
    
    private void Update()
    {
        // A zero frame time, as when the time scale is 0, skips all work, so nothing divides or
        // steps with dt = 0.
        if(Time.deltaTime == 0)
        {
            return;
        }
        // One-time conversion of eye_offset_.offset from the axes of the game scene track's first
        // snap point into world space. For example (0,2,-5) becomes 2 along that point's up and 5
        // back along its forward. The flag stops the conversion from being applied again to an
        // already converted offset.
        if(startRelative_offset_initialized_ == false && startRelative_offset_ == true && target_vehicle_ != null && track_ != null)
        {

            Transform startPos = SingletonManager.GameScene.track_.track_sections_[0].getSnapPoint(true);
            Vector3 offsetPos = startPos.right * eye_offset_.offset.x + startPos.up * eye_offset_.offset.y + startPos.forward * eye_offset_.offset.z;
            eye_offset_.offset = offsetPos;
            startRelative_offset_initialized_ = true;
        }
        if ( enable_camera_trace_)
        {
            // Stack.ToArray lists the newest point first, so each line segment runs backward in
            // time.
            Vector3[] trace = eye_trace_.ToArray();
            Vector3 prev_point = Vector3.zero;
            for (int i = 0; i < trace.Length; i++)
            {
                if (i != 0)
                {
                    Vector3 side = Vector3.Cross(trace[i] - prev_point, Vector3.up).normalized;
                    Debug.DrawLine(prev_point, trace[i], i % 2 == 0 ? Color.red : Color.yellow);
                    Debug.DrawLine(prev_point, prev_point + side, Color.white);
                    Debug.DrawLine(prev_point, prev_point - side, Color.cyan);
                }
                prev_point = trace[i];
            }
            // prev_point still holds the last eye point here, but the i != 0 check means no line
            // joins the two traces.
            trace = look_trace_.ToArray();
            for (int i = 0; i < trace.Length; i++)
            {
                if (i != 0)
                {
                    Vector3 side = Vector3.Cross(trace[i] - prev_point, Vector3.up).normalized;
                    Debug.DrawLine(prev_point, trace[i], i % 2 == 0 ? Color.blue : Color.green);
                    Debug.DrawLine(prev_point, prev_point + side, Color.white);
                    Debug.DrawLine(prev_point, prev_point - side, Color.cyan);
                }
                prev_point = trace[i];
            }
        }
        if (pinch_zoom_active_ == true)
        {
            // Only exactly two touches zoom. One touch or three or more are ignored.
            switch (Input.touchCount)
            {
                case 1:
                    break;
                case 2:
                    UpdatePinchMovement(Input.GetTouch(0), Input.GetTouch(1));
                    break;
                default:
                    break;
            }
        }
    }

    private void LateUpdate()
    {
        if(Time.deltaTime == 0)
        {
            return;
        }
        if (target_vehicle_ == null)
        {
            return;
        }
        // Both factors are read once per frame and feed the curve lookups in getEyePos, getTarget
        // and setCam.
        intensity_factor_ = target_vehicle_.current_time_on_gass_smooth_;
        slip_factor_ = target_vehicle_.getDriftFactor();

        RegisteredSlotVehicle track_registry = target_vehicle_.getRegisteredSlotVehicle();
        // With this flag set, the camera stays put while the vehicle has no valid lane items.
        if (disable_no_track_vehicle_)
        {
            if (track_registry == null || track_registry.current_laneitems_valid_ == false)
            {
                return;
            }
        }

        // Without it, the camera falls back to vehicle-relative modes so the spline walkers never
        // read missing lane items. The new modes stay in the fields afterward and are not
        // restored.
        if (track_registry == null || track_registry.current_laneitems_valid_ == false)
        {
            eye_mode = EyeMode.EYE_TARGET;
            target_mode = TargetMode.TARGET;
        }
        Transform transform_target = target_vehicle_.my_transform_;

        if (transform_target == null)
             transform_target = target_vehicle_.my_transform_;


        // The pivot falls back to the vehicle transform when no camera target is set.
        Transform transform_pivot = target_vehicle_.getCamTarget();

        if (transform_pivot == null)
            transform_pivot = target_vehicle_.my_transform_;
 
        // These defaults keep the current camera pose. The crash branch overwrites only the look
        // point.
        Vector3 eye_pos = MyTransform.position;
        Vector3 target_dir = MyTransform.forward;
        float fov = fov_base_;

        bool flying_vehicle = false;
        if(track_registry != null)
        {
            flying_vehicle = track_registry.guide_mode_ == GuideMode.AIR;
        }
        // Crashing grounded vehicles skip the normal path. Vehicles in AIR guide mode always take
        // it.
        if (flying_vehicle == true || target_vehicle_.isCrashing() == false)
        {
            eye_pos = getEyePos(ref track_registry, transform_target, transform_pivot);
            target_dir = getTarget(ref track_registry, transform_target, transform_pivot);
            fov = fov_base_ * fov_multi_.Evaluate(intensity_factor_);
            if (use_distance_fov_scale_ == true)
            {
                // This replaces the intensity-based FOV. Eye and target 15 apart with a 30 maximum
                // evaluate the curve at 0.5.
                fov = fov_base_ * fov_multi_.Evaluate(Vector3.Distance(eye_pos, target_dir) / max_fov_distance_);
            }
        }
        else
        {
            // The eye stays where it is and looks at the pivot pin. The FOV curve takes the
            // fraction of the crash time used, so 0.5 of 1.0 s evaluates it at 0.5.
            target_dir = target_vehicle_.pivot_pin_position.position;
            if (target_vehicle_.getBailEffects() != null)
                fov *= crash_fov_multi_.Evaluate(target_vehicle_.getBailEffects().crash_time_ / target_vehicle_.vehicle_params_.getVehicleCrashTime());
        }

        // The last argument works out to target_dir itself, so setCam gets both the direction to
        // the target and the absolute target point.
        setCam(eye_pos, target_dir - eye_pos, fov, eye_pos + (target_dir - eye_pos));
        applyCam();
    }

    /// <summary>
    /// Blend rates per second. Lerp and Slerp clamp t to 1, so at 60 fps t = 600 × 0.0167 ≈ 10
    /// becomes 1 and the camera lands on the set values every frame.
    /// </summary>
    private float Test_P = 600;
    private float Test_L = 600;
    void applyCam()
    {
        if (Time.deltaTime == 0)
        {
            return;
        }
        if (enable_camera_trace_)
        {
            eye_trace_.Push(set_eye_);
            look_trace_.Push(MyTransform.position + set_look_);
        }
        MyTransform.position = Vector3.Lerp(MyTransform.position, set_eye_, Test_P * Time.deltaTime);
        // Looks at a point one blended look vector ahead of the new position.
        MyTransform.LookAt(MyTransform.position + Vector3.Slerp(MyTransform.forward, set_look_, Test_L * Time.deltaTime));
        camera.fieldOfView = set_fov_;
        // Stores the pose actually reached, which setCam's SmoothDamp starts from next frame.
        last_eye_s = MyTransform.position;
        last_look_s = MyTransform.forward;
        if (lateupdate_callback_ != null)
        {
            lateupdate_callback_();
        }
    }
    /// <summary>
    /// Walks backward from the vehicle over lane control points, adding up segment lengths until
    /// distance_behind is covered, then blends position and up between the last two cursors. The
    /// walk starts with the segment between lane items 1 and 2 scaled by last_factor_. Example: a
    /// partial segment of 4, then one of 8, gives 12; the factor is (12 − 10) / 8 = 0.25 from next
    /// toward current. If the first partial already covers the distance, the loop is skipped.
    /// </summary>
    private void getBackSplineVec(ref RegisteredSlotVehicle vehicle_track_info, float distance_behind, out Vector3 spline_postion, out Vector3 spline_up_vec)
    {
        Track vehicle_track = target_vehicle_.getTrack();
        current_indexed_position_.fillTrackSectionInfo(vehicle_track_info.current_lane_items_[1]);
        next_indexed_position_.fillTrackSectionInfo(vehicle_track_info.current_lane_items_[0]);
        float segment_distance = Vector3.Distance(vehicle_track_info.current_lane_items_[1].getControlPointPosition(), vehicle_track_info.current_lane_items_[2].getControlPointPosition()) * vehicle_track_info.last_factor_;
        float track_segment_distance = segment_distance;


        while (segment_distance < distance_behind)
        {

            track_segment_distance = Vector3.Distance(current_indexed_position_.getControlPointPosition(), next_indexed_position_.getControlPointPosition());
            segment_distance += track_segment_distance;
            current_indexed_position_.fillTrackSectionInfo(next_indexed_position_);
            vehicle_track.getPrevIndexedLanePosition(current_indexed_position_, next_indexed_position_);
        }
        float inv_factor = Mathf.Clamp01((segment_distance - distance_behind) / track_segment_distance);
        spline_postion = Vector3.Lerp(next_indexed_position_.getControlPointPosition(), current_indexed_position_.getControlPointPosition(), inv_factor);
        spline_up_vec = Vector3.Lerp(next_indexed_position_.getControlPoint().transform.up, current_indexed_position_.getControlPoint().transform.up, inv_factor);
    }
    /// <summary>
    /// Wraps a negative distance once around the closed camera spline: race distance 3, behind 10,
    /// total 500 gives 493. Up is always world up.
    /// </summary>
    private void getCustomSplineVec(Track track, ref RegisteredSlotVehicle vehicle_track_info, float distance_behind, out Vector3 spline_postion, out Vector3 spline_up_vec)
    {
        float eye_distance = vehicle_track_info.current_race_distance_ - distance_behind;
        if (eye_distance < 0)
        {
            eye_distance += track.camera_spline_.total_distance_;
        }
        spline_up_vec = new Vector3(0, 1, 0);
        spline_postion = track.camera_spline_.getPositionAtDistance(eye_distance);
    }

    /// <summary>
    /// Finds a point distance_behind ahead of the vehicle. If it falls inside the current segment,
    /// it blends within that segment: length 20, last_factor_ 0.5 and distance 5 give (10 + 5) / 20
    /// = 0.75. Otherwise it counts the remaining 10 and steps forward segment by segment. With
    /// distance 15 and a next segment of 8, the total is 18 and the factor is (8 − 3) / 8 = 0.625.
    /// </summary>
    private void getForwardSplineVec(ref RegisteredSlotVehicle vehicle_track_info, float distance_behind, out Vector3 spline_postion, out Vector3 spline_up_vec)
    {
        Track vehicle_track = target_vehicle_.getTrack();
        current_indexed_position_.fillTrackSectionInfo(vehicle_track_info.current_lane_items_[1]);
        next_indexed_position_.fillTrackSectionInfo(vehicle_track_info.current_lane_items_[2]);
        float segment_distance = Vector3.Distance(vehicle_track_info.current_lane_items_[1].getControlPointPosition(), vehicle_track_info.current_lane_items_[2].getControlPointPosition());
        float adjusted_distance = segment_distance * vehicle_track_info.last_factor_;
        float track_segment_distance = segment_distance;
        if (adjusted_distance + distance_behind < segment_distance)
        {
            float inv_factor = Mathf.Clamp01((adjusted_distance + distance_behind) / segment_distance);
            spline_postion = Vector3.Lerp(current_indexed_position_.getControlPointPosition(), next_indexed_position_.getControlPointPosition(), inv_factor);
            spline_up_vec = Vector3.Lerp(current_indexed_position_.getControlPoint().transform.up, next_indexed_position_.getControlPoint().transform.up, inv_factor);
            return;
        }

        adjusted_distance = segment_distance - adjusted_distance;

        while (adjusted_distance < distance_behind)
        {
            current_indexed_position_.fillTrackSectionInfo(next_indexed_position_);
            // The same object is both the input and the output of the advance, so the cursor moves
            // in place.
            vehicle_track.getNextIndexedLanePosition(next_indexed_position_, next_indexed_position_);
            track_segment_distance = Vector3.Distance(current_indexed_position_.getControlPointPosition(), next_indexed_position_.getControlPointPosition());
            adjusted_distance += track_segment_distance;
        }
        float inv_factor2 = Mathf.Clamp01((track_segment_distance - (adjusted_distance - distance_behind)) / track_segment_distance);
        spline_postion = Vector3.Lerp(current_indexed_position_.getControlPointPosition(), next_indexed_position_.getControlPointPosition(), inv_factor2);
        spline_up_vec = Vector3.Lerp(current_indexed_position_.getControlPoint().transform.up, next_indexed_position_.getControlPoint().transform.up, inv_factor2);
    }
    /// <summary>
    /// Draws set_eye_ to set_look_ and the target's up, right and forward axes at set_look_.
    /// </summary>
    private void drawDebugLines(Transform transform_target)
    {

        Debug.DrawLine(set_eye_, set_look_, Color.yellow);
        Debug.DrawLine(set_look_, set_look_ + transform_target.up, Color.green);
        Debug.DrawLine(set_look_, set_look_ + transform_target.right, Color.red);
        Debug.DrawLine(set_look_, set_look_ + transform_target.forward, Color.blue);
    }

    public void setCam(Vector3 eye_pos, Vector3 target_dir, float fov, Vector3 absoloute_target)
    {
        // The direction is normalized here. With smoothing on, it is later replaced by a
        // non-normalized vector.
        target_dir = Vector3.Normalize(target_dir);
        // On the first call, the smoothing memory starts at the inputs, so SmoothDamp has no jump
        // from the zero vector.
        if (VectorUtils.isZero(last_look_s) == true)
        {
            last_look_s = target_dir;
        }
        if (VectorUtils.isZero(last_eye_s) == true)
        {
            last_eye_s = eye_pos;
        }

        if (target_dir_magnitude_ != 0)
        {
            eye_pos = absoloute_target - target_dir * target_dir_magnitude_;
        }
        float phys_smooth = look_smooth_;
        if (screen_smoothing_ == false)
        {
            // Measures how far the pivot pin sits from screen center, scaled to 0..1. A pin at 90%
            // width and mid-height gives max(0, 0.4) × 2 = 0.8. Clamp01 pins off-screen points at
            // 1. The factor is damped toward the larger of the screen curve and the speed curve.
            Vector3 screen_point = camera.WorldToScreenPoint(target_vehicle_.pivot_pin_position.position);
            float screen_x = Screen.width;
            float screen_y = Screen.height;
            float screen_x_ratio = Mathf.Clamp01(screen_point.x / screen_x);
            float screen_y_ratio = Mathf.Clamp01(screen_point.y / screen_y);
            float factor = Mathf.Max(Mathf.Abs(screen_y_ratio - 0.5f), Mathf.Abs(screen_x_ratio - 0.50f));
            factor *= 2.0f; // since max distance is 0.5
            screen_smooth_factor_ = Mathf.SmoothDamp(screen_smooth_factor_, Mathf.Max(screen_smooth_curve_.Evaluate(factor), spline_backwards_multi_.Evaluate(target_vehicle_.current_speed_)), ref aditional_screen_speed_distance_1_vel, 0.33f);
        }
        else
        {
            // Same measure taken at the absolute target, applied without damping.
            Vector3 screen_point = camera.WorldToScreenPoint(absoloute_target);
            float screen_x = Screen.width;
            float screen_y = Screen.height;
            float screen_x_ratio = Mathf.Clamp01(screen_point.x / screen_x);
            float screen_y_ratio = Mathf.Clamp01(screen_point.y / screen_y);
            float factor = Mathf.Max(Mathf.Abs(screen_y_ratio - 0.5f), Mathf.Abs(screen_x_ratio - 0.50f));
            factor *= 2.0f; // since max distance is 0.5
            screen_smooth_factor_ = screen_smooth_curve_.Evaluate(factor);
        }
         
        // While crashing, both eye and look skip smoothing.
        if (smoothing_on == true && target_vehicle_.isCrashing() == false)
        {
            // look_at_screen_velosity_mag is reset to 1 below on every call, so the clamp normally
            // yields look_at_screen_velosity_distance. With 0.5, the eye smooth time grows to 0.33
            // + 0.5.
            float aditional_screen_speed_distance = Mathf.SmoothDamp(aditional_screen_speed_distance_1, Mathf.Clamp(look_at_screen_velosity_mag * look_at_screen_velosity_distance, 0, look_at_screen_velosity_distance), ref aditional_screen_speed_distance_1_vel, 0.33f);
            aditional_screen_speed_distance_1 = aditional_screen_speed_distance;

            eye_pos = Vector3.SmoothDamp(last_eye_s, eye_pos, ref last_eye_vel_, eye_smooth_ + aditional_screen_speed_distance);


            // The look vector is rebuilt from the smoothed eye so it still reaches the target
            // before its own damping.
            target_dir = absoloute_target - eye_pos;
            if (screen_smoothing_ == true)
            {
                phys_smooth = screen_smooth_factor_;
            }
            target_dir = Vector3.SmoothDamp(last_look_s, target_dir, ref last_look_vel_, phys_smooth);
        }
        look_at_screen_velosity_mag = 1;
        // Damps from the camera's actual FOV, not from set_fov_.
        set_fov_ = Mathf.SmoothDamp(camera.fieldOfView, fov, ref fov_smoothing_vel_, fov_smoothing_);

        // The eye is updated only when the vehicle is attached or in AIR guide mode. Otherwise
        // set_eye_ keeps its last value and the camera holds position while still turning. The
        // pinch zoom shifts along the look vector, which can be longer than 1 here.
        if (target_vehicle_.current_state_ == CarState.ATTACHED || (target_vehicle_.getRegisteredSlotVehicle() != null &&target_vehicle_.getRegisteredSlotVehicle().guide_mode_ == GuideMode.AIR))
        {
            set_eye_ = eye_pos + target_dir * pinch_zoom_;
        }
        set_look_ = target_dir;
    }

    /// <summary>
    /// Starts from the vehicle position plus the offset. The spline modes replace this, and
    /// TargetMode.TARGET, which has no case, keeps it.
    /// </summary>
    private Vector3 getTarget(ref RegisteredSlotVehicle vehicle_track_info, Transform transform_target_, Transform transform_pivot_)
    {

        Vector3 offset = target_offset_.getOffset(intensity_factor_, ref transform_pivot_);
        Vector3 target =  transform_target_.position + offset;
        switch (target_mode)
        {
            case TargetMode.TARGET_TRACK_SPLINE:
                Vector3 spline_postion;
                Vector3 spline_up_vec;
                // A negative forward distance reuses the backward walk with its absolute value, so
                // the look point trails the vehicle.
                if (spline_forward_distance_ > 0)
                {
                    getForwardSplineVec(ref vehicle_track_info, spline_forward_distance_ * spline_forward_multi_.Evaluate(slip_factor_), out spline_postion, out spline_up_vec);
                }
                else
                {
                    getBackSplineVec(ref vehicle_track_info, Mathf.Abs(spline_forward_distance_) * spline_forward_multi_.Evaluate(slip_factor_), out spline_postion, out spline_up_vec);
                }
                target = spline_postion + offset;
                break;
            case TargetMode.TARGET_CUSTOM_SPLINE:
                Vector3 spline_postion_custom;
                Vector3 spline_up_vec_custom;
                getCustomSplineVec(target_vehicle_.getTrack(), ref vehicle_track_info, 0, out spline_postion_custom, out spline_up_vec_custom);
                target = spline_postion_custom;
               // The custom spline point is lifted to the vehicle's height and gets no offset.
               target.y = target_vehicle_.transform.position.y;
                break;
            case TargetMode.TARGET_TARGET_INTERP_:
                // The base eye written by getEyePos earlier this frame.
                target = raw_eye_;
                break;
        }
        // A registered vehicle that is neither attached nor in the air discards any spline result
        // and looks at itself plus the offset.
        if (vehicle_track_info != null && vehicle_track_info.slot_vehicle_.current_state_ != CarState.ATTACHED && vehicle_track_info.guide_mode_ != GuideMode.AIR)
        {
            target = transform_target_.position + offset;
        }
        return target;
    }
    private Vector3 getEyePos(ref RegisteredSlotVehicle vehicle_track_info, Transform transform_target_, Transform transform_pivot_)
    {

        // Unlike the look offset, this one is taken relative to the vehicle transform, not the
        // pivot.
        Vector3 offset = eye_offset_.getOffset(intensity_factor_, ref transform_target_);
        Vector3 base_pos = target_vehicle_.transform.position;
        // Stays (1,1,1) only in EYE_TARGET mode, where spline_up_offset_ 2 then adds 2 on every
        // axis. The spline modes overwrite it.
        Vector3 up_vec = new Vector3(1, 1, 1);

        switch (eye_mode)
        {
            case EyeMode.EYE_CUSTOM_SPLINE:
                getCustomSplineVec(target_vehicle_.getTrack(), ref vehicle_track_info, spline_backwards_distance_ * spline_backwards_multi_.Evaluate(intensity_factor_), out base_pos, out up_vec);
                break;
            case EyeMode.EYE_TRACK_SPLINE:
                if (spline_backwards_distance_ > 0)
                {
                    getBackSplineVec(ref vehicle_track_info, spline_backwards_distance_ * spline_backwards_multi_.Evaluate(intensity_factor_), out base_pos, out up_vec);
                }
                else
                {
                    getForwardSplineVec(ref vehicle_track_info, Mathf.Abs(spline_backwards_distance_) * spline_backwards_multi_.Evaluate(intensity_factor_), out base_pos, out up_vec);
                }
                break;
            case EyeMode.EYE_TARGET_INTERP_:
                // Takes a point ahead on the track, blends it toward the rigid body by
                // screen_smooth_factor_, then damps it from last frame's raw_eye_.
                getForwardSplineVec(ref vehicle_track_info, spline_forward_distance_ * spline_forward_multi_.Evaluate(intensity_factor_), out base_pos, out up_vec);
                up_vec = new Vector3(0, 1, 0);
                base_pos = Vector3.Lerp(base_pos, target_vehicle_.guided_rigid_body_transform_.position, screen_smooth_factor_);
                base_pos = Vector3.SmoothDamp(raw_eye_, base_pos, ref raw_eye_vel, target_interp_mode_smoothing);
                break;
            case EyeMode.EYE_TARGET:
                break;
        }
        // Stored before any offsets are added, so the interpolation modes work on the unoffset
        // position.
        raw_eye_ = base_pos;
        Vector3 eye_pos = base_pos + offset + up_vec * spline_up_offset_;
        if (distance_scale_spline_ == true)
        {
            // The scale applies to the world-space base position, not to a distance along the
            // spline.
            eye_pos = base_pos * spline_scale_ + offset + up_vec * spline_up_offset_;
        }
        if (use_fixed_height_ == true)
        {
            // Sets the height from the offset only: up offset 3 with offset.y −1 gives 3, and with
            // offset.y 2 gives 5.
            eye_pos.y = Mathf.Max(spline_up_offset_, spline_up_offset_ + offset.y);
        }
        return eye_pos;
    }

    void UpdatePinchMovement(Touch touch1, Touch touch2)
    {
        if (touch1.phase == TouchPhase.Moved && touch2.phase == TouchPhase.Moved)
        {
            Vector2 touchZeroPrevPos = touch1.position - touch1.deltaPosition;
            Vector2 touchOnePrevPos = touch2.position - touch2.deltaPosition;
            // Positive when the fingers spread. A 30 px spread at dt 0.02 adds 0.6.
            float deltaMagnitudeDiff = (touch1.position - touch2.position).magnitude - (touchZeroPrevPos - touchOnePrevPos).magnitude;
            pinch_zoom_ = Mathf.Clamp(pinch_zoom_ + deltaMagnitudeDiff * Time.deltaTime, -10f, 10f);
        }
    }
    /// <summary>
    /// Teleports the camera. Setting the smoothing memory and the targets to the new pose makes
    /// applyCam and later SmoothDamps start there instead of blending from the old pose. Callbacks
    /// fire at once.
    /// </summary>
    public void setCamInfo(Vector3 pos, Quaternion rot)
    {
        transform.position = pos;
        transform.rotation = rot;
        last_eye_s = pos;
        set_eye_ = pos;

        last_look_s = transform.forward;
        set_look_ = transform.forward;
        applyCam();
    }
}
