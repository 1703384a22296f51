/*
 * Moves an object along lane 0 of its target track section as a Hermite spline at constant speed,
 * looping once the lap length is passed. Start resamples the lane once, caches the lap length and
 * makes any body kinematic. Update advances time, and setDistance turns that distance into a point
 * between four neighbouring control points, adding an offset that is either local to the points or
 * in world space. The object is placed where the previous call computed and turned toward the new
 * point.
 */
using UnityEngine;

public class TrackSectionFollower : CustomMonoBehaviour {

    public TrackSection target_track_section_;
    private TrackSectionLane target_track_lane_;

    public int spacing_count_;
    public float spacing_;
    public float speed = 1;
    public bool relative_offset_ = true;
    public Vector3 offset_ = Vector3.zero;
    public float max_oversample_distance_ = 10;

    private float current_time_;

    private Vector3 last_frame_pos_ = Vector3.zero;

    private float total_distance_ = 1;
    private float current_distance_ = 1;

	// Use this for initialization
	void Start () {
        // The starting time staggers followers: spacing_ 2 with spacing_count_ 3 starts at time 6,
        // which is 6 * speed units along the lane.
        current_time_ = spacing_ * spacing_count_;

        if (target_track_section_ == null)
        {
            gameObject.SetActive(false);   
            return;
        }

        target_track_lane_ = target_track_section_.track_section_lanes_[0];

        // Resampling rewrites the lane's points. A positive result is the new curve length and is
        // stored on the section's type description, while 0 means the lane was already resampled.
        float new_dist = target_track_lane_.addPointsForMaxDistance(max_oversample_distance_);
        if (new_dist > 0)
        {
            target_track_section_.track_section_type_.track_section_distance_ = new_dist;
        }

        LaneControlPoint first_point = target_track_lane_.getPoint(0);
        MyTransform.position = first_point.transform.position;
        MyTransform.LookAt(MyTransform.position + first_point.transform.forward);

        
        // A cached length of 0 forces a recalculation from the lanes.
        total_distance_ = target_track_section_.getTrackSectionDistance(false) == 0 ? target_track_section_.getTrackSectionDistance(true) : target_track_section_.getTrackSectionDistance(false);     
        if (rigidbody == null && collider != null)
        {
            gameObject.AddComponent<Rigidbody>();  
        }
        // Kinematic, so the body is moved by the transform and not by physics.
        if (rigidbody)
        {
            rigidbody.isKinematic = true;  
        }
	}

	// Update is called once per frame
	void Update () {
        if (Time.deltaTime == 0)
        {
            return;
        }
        current_time_ += Time.deltaTime;

        // Speed is clamped to at least float.Epsilon so distance keeps increasing. Past the lap
        // length one lap is subtracted, e.g. total 100 and distance 130 give 30.
        current_distance_ = (current_time_ * Mathf.Clamp(speed, float.Epsilon, float.MaxValue));
        if(current_distance_ > total_distance_)
        {
            current_distance_ = current_distance_ - total_distance_;
        }

        setDistance(current_distance_);
	}

    private void setDistance(float current_distance)
    {
        float size = target_track_lane_.lane_control_points_.Length;

        float distance_between = total_distance_ / (float)size;

        // Each point covers total/count of the lap: with 100 units and 10 points, distance 37
        // gives 3.7, so floored 3, x_ 0.7, and neighbour indices 2 to 5 before
        // Track.getIntWrapped.
        float distance_on_two = current_distance / distance_between;

        int floored = (int)Mathf.Floor(distance_on_two);

        float x_ = distance_on_two - ((float)floored);

        int d0 = Track.getIntWrapped(floored - 1, (int)(size));
        int d1 = Track.getIntWrapped(floored, (int)(size));
        int d2 = Track.getIntWrapped(floored + 1, (int)(size));
        int d3 = Track.getIntWrapped(floored + 2, (int)(size));
  
        Vector3 position_ = VectorUtils.getHermitePoint(x_,
                                        target_track_lane_.getPoint(d0).getPos(),
                                        target_track_lane_.getPoint(d1).getPos(),
                                        target_track_lane_.getPoint(d2).getPos(),
                                        target_track_lane_.getPoint(d3).getPos());

        Vector3 upvector = VectorUtils.getHermitePoint(x_,
                                        target_track_lane_.getPoint(d0).getUp(),
                                        target_track_lane_.getPoint(d1).getUp(),
                                        target_track_lane_.getPoint(d2).getUp(),
                                        target_track_lane_.getPoint(d3).getUp()).normalized;

        position_ += getOffset(x_, target_track_lane_.getPoint(d1).transform, target_track_lane_.getPoint(d2).transform);

        Vector3 current_pos = MyTransform.position;

        MyTransform.position = last_frame_pos_;
        MyTransform.LookAt(MyTransform.position + (position_ - current_pos), upvector);
        
        

        last_frame_pos_ = position_;
    }

    private Vector3 getOffset(float t, Transform t_1, Transform t_2)
    {
        return relative_offset_ ? Vector3.Slerp(t_1.up, t_2.up, t) * offset_.y +
                           Vector3.Slerp(t_1.right, t_2.right, t) * offset_.x +
                           Vector3.Slerp(t_1.forward, t_2.forward, t) * offset_.z
                        : offset_;
    }
}
