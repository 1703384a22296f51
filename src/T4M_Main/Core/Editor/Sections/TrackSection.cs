/*
 * Represents one placed track piece built from a TrackSectionDesc, holding its lanes, snap points,
 * start positions, camera point, sub-section and corner data for AI. trackStart applies the flip
 * state to the lanes and sizes the rule buffer. snapToSection rotates and moves the section's root
 * so that one of its snap points meets the opposite snap point of another section. Some values,
 * such as the section distance, are cached on the description object and not on the section
 * itself.
 */
using UnityEngine;

public class TrackSection : RuleItem
{
    /// <summary>
    /// Five slots that sectionMatchesTags checks alongside the description's type tags.
    /// </summary>
    private TrackTag[] instance_tags_ = new TrackTag[5];

    public TrackSectionLane[] track_section_lanes_; // Forward lane should always be 0!

    public Transform[]       snap_points_;
    public Vector3[]         snap_errors_;
    public VehicleStartPoint[] starting_positions_;

    public SplinePos camera_position_;

    public TrackSectionDesc track_section_type_;

    public bool              section_is_flipped_; 
    public bool              section_is_static_;

    public TrackSection   sub_section_;

    public float section_distance_in_race_;
    public int   height_level_ = 0;

    [SerializeField]
    private int ____section_index_;

    // for AI
    public float distance_to_next_corner_;
    //upcoming corner info
    public TrackSection next_corner_;
    public float corner_factor_;
    public float corner_distance_;
    public int upcoming_corner_index_;

    public TrackSectionDesc getSectionType()
    {
        return track_section_type_;
    }

    public int GetSectionIndex()
    {
        return ____section_index_;
    }

    public void SetSectionIndex(int set_index)
    {
        SetSectionIndex(set_index, true);
    }

    public void SetSectionIndex(int set_index, bool set_name)
    {
       ____section_index_ = set_index;

       if (set_name)
       {
           // The name becomes the index as text, e.g. 7 gives "7".
           name = "" + set_index;
       }
    }


	public void trackStart()
    {
        // Non-flippable types are forced unflipped. A flipped section reverses every lane's
        // points, and a flipped or forced-lane-change section also swaps its lanes in pairs.
        if (!track_section_type_.section_is_flippable_) section_is_flipped_ = false;

        if (section_is_flipped_)
        {
            flipAllLaneCP();
        }
        if (section_is_flipped_ || track_section_type_.force_lane_change_)
        {
            flipAllLanes();
        }

        setupActiveRuleBuffer();
    }

    public void flipAllLaneCP()
    {
        for (uint i = 0; i < track_section_lanes_.Length; i++)
        {
            track_section_lanes_[i].flipControlPoints();
        }
    }

    public void flipAllLanes()
    {
        TrackSectionLane[] temp = (TrackSectionLane[])track_section_lanes_.Clone();
        // Pairs 0↔1, 2↔3 and so on are swapped; with an odd count the last lane stays put, e.g.
        // A,B,C becomes B,A,C.
        for (int i = 0; i < temp.Length - 1; i = i + 2)
        {
            temp[i] = track_section_lanes_[i + 1];
            temp[i + 1] = track_section_lanes_[i];
        }
        for (int i = 0; i < temp.Length; i++)
        {
            track_section_lanes_[i] = temp[i];
        }
    }


    public float getTrackSectionDistance(bool recalc_distance_)
    {
        // A value of -1 on the description means nothing is cached. The result is the mean lane
        // length, e.g. lanes of 10 and 12 give 11, and it is written back to the description for
        // every section referencing it. With no lanes the stored value is returned unchanged.
        if (track_section_type_.track_section_distance_ == -1 || recalc_distance_)
        {
            if(track_section_lanes_.Length > 0)
            {
                float distance = 0;
                float amount = track_section_lanes_.Length;
                for (uint i = 0; i < track_section_lanes_.Length; i++)
                {
                    distance += track_section_lanes_[i].calcLaneDistance();
                }
                track_section_type_.track_section_distance_ = (distance = distance / (float)amount);
            }
        }
        return track_section_type_.track_section_distance_;
    }

    public void setupActiveRuleBuffer()
    {
        // Allocates one slot per auto-placement rule in the inherited buffer; with no rules the
        // buffer is left as it was.
        if (track_section_type_.auto_placement_rules_.Length > 0)
        {
            active_placement_rules_ = new ActiveRule[track_section_type_.auto_placement_rules_.Length];
        }
    }

    public void toggleFlippedSection()
    {
        if (track_section_type_.section_is_flippable_)
            section_is_flipped_ = !section_is_flipped_;
        else
            section_is_flipped_ = false;
    }

    public void setClonedData(TrackSection last_Section)
    {
        section_is_flipped_ = last_Section.section_is_flipped_;
    }

    public void snapToSection(TrackSection to_section, bool snap_to_my_forward_point, float snapp_error_)
    {
        if (section_is_static_)
        {
            return;
        }

        if (!to_section.track_section_type_.allowed_error_management_)
        {
            snapp_error_ = 0;
        }

        // These checks only log, and snapping still goes ahead.
        if (to_section == this)
        { Debug.LogError("Cannot snap to itself!"); }

        if (snap_points_.Length <= 1 || to_section.snap_points_.Length <= 1)
        {
            Debug.LogError("not enough snap points! min 2");
        }
        
        Transform this_snap = getSnapPoint(snap_to_my_forward_point);
        Transform to_snap = to_section.getSnapPoint(!snap_to_my_forward_point);

        // The root is reset first so the snap's Euler angles are read from an unrotated root, and
        // a single Rotate by the yaw difference reaches the target heading.
        this_snap.parent.parent.rotation = Quaternion.identity;

        Vector3 new_forward_angle = this_snap.rotation.eulerAngles;
        // Turns the snap half around so the two snap points face each other: 30 becomes 210 and
        // 200 becomes 20.
        new_forward_angle.y = new_forward_angle.y > 180 ? new_forward_angle.y - 180 : new_forward_angle.y + 180;

        Vector3 real_rotatio = to_snap.rotation.eulerAngles - new_forward_angle;
        real_rotatio.z = 0;
        real_rotatio.x = 0;

        if (!VectorUtils.isZero(real_rotatio))
        {
            this_snap.parent.parent.Rotate(real_rotatio);
        }

        // After the move this snap point sits snapp_error_ units along its own forward from the
        // target snap point.
        Vector3 diff = to_snap.position - (this_snap.position - this_snap.forward * snapp_error_);

        if (!VectorUtils.isZero(diff))
        {
            this_snap.parent.parent.position = this_snap.parent.parent.position + diff;
        }


        if (sub_section_ != null)
        {
            // The sub-section copies this section's own pose, not the pose of the root that was
            // moved.
            sub_section_.transform.position = transform.position;
            sub_section_.transform.rotation = transform.rotation;
        }
        return;
    }

    public Transform getSnapPoint(bool forward_point)
    {
        // As in trackStart, non-flippable types are forced unflipped, so reading a snap point can
        // change section_is_flipped_.
        if (!track_section_type_.section_is_flippable_) section_is_flipped_ = false;

        // Flipping swaps which end counts as forward. With more than four points, a flipped
        // section uses the last pair (Length-1 forward, Length-2 back) and an unflipped one the
        // pair before it, so six points give 3 and 2. Four flipped points use 3 and 2; otherwise 1
        // and 0 are used.
        bool true_forward_point = section_is_flipped_ ? !forward_point : forward_point;
        if (snap_points_.Length > 4)
        {
            int off_snap_point = (section_is_flipped_ ? (snap_points_.Length - 1) : snap_points_.Length - 3);

            return snap_points_[true_forward_point ? off_snap_point : off_snap_point - 1];
        }
        else if (section_is_flipped_ && snap_points_.Length == 4)
        {
            return snap_points_[true_forward_point ? 3 : 2];
        }
        else
        {
            return snap_points_[true_forward_point ? 1 : 0];
        }
    }

    public Vector3 getLaneForward(bool last_index)
    {
        return getSnapPoint(last_index).forward;
    }

    public void setSnapError(Transform snapp, Vector3 error)
    {
        // Missing error entries are added as zero when the two arrays differ in length.
        if (snap_errors_.Length != snap_points_.Length)
        {
            System.Array.Resize<Vector3>(ref snap_errors_, snap_points_.Length);
        }

        int i = System.Array.IndexOf(snap_points_, snapp);
        if (i < 0) Debug.LogError(" Snap not a member ");
        // The old error is removed before the new one is added, so errors do not pile up: +1
        // followed by +3 leaves the point moved by 3.
        snapp.position = snapp.position - snap_errors_[i];
        snap_errors_[i] = error;
        snapp.position = snapp.position + snap_errors_[i];
    }

    public bool sectionMatchesTags(TrackTag[] tags_to_match)
    {
        // An empty tag list never matches; otherwise every tag must appear on the type or among
        // the instance tags.
        if (tags_to_match.Length == 0)
        {
            return false;
        }
        for (uint j = 0; j < tags_to_match.Length; j++)
        {
            if (!Utils.arrayContains<TrackTag>(track_section_type_.type_tags_, tags_to_match[j]) &&
                !Utils.arrayContains<TrackTag>(instance_tags_, tags_to_match[j]))
            {
                return false;
            }
        }
        return true;
    }

    public SplinePos addCameraPosition()
    {
        // Returns the existing camera point if there is one; otherwise it creates a child with
        // SplinePos and CamPerams, 5 units up and 5 right.
        if (camera_position_ != null) return camera_position_;

        Debug.Log(" point ADDED :" + ____section_index_);

        GameObject new_point = new GameObject("D<");
        camera_position_ = new_point.AddComponent<SplinePos>();
        new_point.AddComponent<CamPerams>();
        new_point.transform.position = transform.position + transform.up * 5 + transform.right * 5;
        new_point.transform.parent = transform;

        return camera_position_;
    }

    public void removeCameraPosition()
    {

        Debug.Log(" point REMOVED :" + ____section_index_);
        if (camera_position_ != null)
            GameObject.DestroyImmediate(camera_position_.gameObject);
    }

    public void createSubSection()
    {
        // A sub-section is created only once, when the type names a sub-description with a prefab;
        // it spawns at this section's pose.
        if (track_section_type_.sub_section_desc_ != null &&
			track_section_type_.sub_section_desc_.section_prefab_ != null &&
            sub_section_ == null)
        {
            GameObject sub_sector = GameObject.Instantiate(track_section_type_.sub_section_desc_.section_prefab_,
                transform.position, transform.rotation) as GameObject;
            TrackSection track_sectiono = sub_sector.GetComponent<TrackSection>();
            if (track_sectiono)
            {
                track_sectiono.track_section_type_ = track_section_type_.sub_section_desc_;

                assignSubSection(track_sectiono);
            }
        }
    }

    public void assignSubSection(TrackSection section)
    {
        sub_section_ = section;
        if(sub_section_)
        {
            // The index is the parent's child count before reparenting. The sub-section is made
            // static so snapping skips it, and the two sections point at each other. A parent is
            // required.
            sub_section_.SetSectionIndex(transform.parent.childCount);
            section.transform.parent = transform.parent;

            sub_section_.section_is_static_ = true;
            sub_section_.sub_section_ = this;
        }
    }

    /// <summary>
    /// Gets a random position on a random lane. Lane not have to be a race lane.
    /// </summary>
    /// <returns>The random position on TheTrack Section.</returns>
    public Vector3 GetRandomPositionOnTrackSection()
    {
        // Random.Range with ints excludes its upper bound, so any lane and any point can be
        // chosen.
        TrackSectionLane lane = track_section_lanes_[UnityEngine.Random.Range(0, track_section_lanes_.Length)];
        LaneControlPoint point = lane.lane_control_points_[UnityEngine.Random.Range(0, lane.lane_control_points_.Length)];

        return point.getPos();
    }

    public float getAvCorneringValue(int lane_id = 0)
    {
        float av = 0;
        for (int i = 0; i < track_section_lanes_[lane_id].lane_control_points_.Length; i++)
        {
            // Mean of each point's angular_movement_factor_ times the lane multiplier: factors 0.2
            // and 0.4 with multiplier 2 give 0.6.
            av += track_section_lanes_[lane_id].lane_control_points_[i].angular_movement_factor_ * track_section_lanes_[lane_id].angle_multiplyer_;
        }
        av /= track_section_lanes_[lane_id].lane_control_points_.Length;
        return av;
    }

    public void setUpcomingCornerInfo(float distance_to_next_corner,
                                    TrackSection next_corner,
                                    float corner_factor,
                                    float corner_distance,
                                    int upcoming_corner_index)
    {
        distance_to_next_corner_ = distance_to_next_corner;
        next_corner_ = next_corner;
        corner_factor_ = corner_factor;
        corner_distance_ = corner_distance;
        upcoming_corner_index_ = upcoming_corner_index;
    }
}
