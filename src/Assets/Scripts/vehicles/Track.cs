/*
 * Guides slot vehicles along a closed track built from child section components.
 * orderTrackSections must run first: it sorts the sections by section index, links and snaps the
 * static pieces, and computes per-control-point turn factors, race distances, corner look-ahead
 * data and the camera spline. registerVehicles then fills registered_vehicles_, which Update and
 * FixedUpdate read every frame. Each vehicle keeps a four-slot buffer, current_lane_items_,
 * holding the previous, current, next and after-next control points. FixedUpdate steers each body
 * along a Hermite curve through those four points and shifts the buffer forward as the body passes
 * them, raising section, lane and control-point events. Update respawns vehicles waiting to be
 * repositioned and re-ranks the field by distance raced including laps.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class Track : MonoBehaviour
{
    /************ CONFIG CONSTS, GETTERS & SETTERS **************/

    public VehicleManager vehicle_manager_;
    /// <summary>
    /// Multicast callback that OnSectionChange invokes with the vehicle whenever that vehicle's lap
    /// count, after being incremented, is greater than 1.
    /// </summary>
    private LapFinishedCallback lapFinishedListener;
    public void AddLapFinishedListener(LapFinishedCallback listener) { lapFinishedListener += listener; }
    public void RemoveLapFinishedListener(LapFinishedCallback listener) { lapFinishedListener -= listener; }
    /// <summary>
    /// Filled by setTrackSections with the starting_positions_ of the first start section it meets,
    /// and only while the list is still empty. Awake resets it.
    /// </summary>
    public List<VehicleStartPoint> found_start_positions_ = new List<VehicleStartPoint>();
    public float projected_time_frames_ = 2.0f;
    /// <summary>
    /// Upper cap, in degrees, that calculateLaneFactors puts on each control point's
    /// angular_movement_factor_.
    /// </summary>
    public int max_element_delta_angle_ = 45;
    /// <summary>
    /// Height step used to bucket sections into height_level_. A section midpoint 1.3 above the
    /// first section's midpoint gets floor(1.3 / 0.5) = 2.
    /// </summary>
    private float height_seperation_ = 0.5f;
    /// <summary>
    /// Tolerance passed to bendTowards in autoManageErrors and to snapToSection in snapAllChildren.
    /// </summary>
    private float snapping_error_ = 0.1f;
    public float getSnappingError() { return this.snapping_error_; }
    /// <summary>
    /// When false, autoManageErrors returns without bending or snapping anything.
    /// </summary>
    public bool automanage_errors_ = true;

    /// <summary>
    /// Fraction of child sections that get a camera point in autoGenCameraPositions. With 20
    /// sections and 0.5, every second section gets one.
    /// </summary>
    [Range(0.1f, 1.0f)]
    public float auto_cam_coverage_ = 0.5f;
    /// <summary>
    /// Both x and z are applied along the snap point's forward axis and y along world up. The
    /// default (1, 6, 1) therefore places a camera 2 units ahead and 6 units up.
    /// </summary>
    public Vector3 auto_cam_offset = Vector3.one + Vector3.up * 5;

    /// <summary>
    /// Passed to getTrackSectionDistance when calculatePathFactors adds up race distances.
    /// </summary>
    public bool recalculate_track_distances_ = true;

    private bool was_rotated_;
    public bool WasRotated
    {
        get { return this.was_rotated_; }
        set { this.was_rotated_ = value; }
    }
    /// <summary>
    /// Half-width of the smoothing window in control points. A value of 2 gives a window of 2 * 2 +
    /// 1 = 5 points centred on the point being smoothed.
    /// </summary>
    private int half_sample_range = 2;
    /// <summary>
    /// Number of times calculatePathFactors runs smoothSections over every section.
    /// </summary>
    private int smoothpasses_ = 2;

    /************ INTERNAL VARS **************/
    private float[] closest_vehicles_sorting_buffer_;
    /// <summary>
    /// Sort keys and index scratch space for getClosestVehicles. Both buffers are sized to
    /// registered_vehicles_ and reallocated when that count changes.
    /// </summary>
    private int[] index_sorting_buffer_;
    /// <summary>
    /// Number of separate runs of consecutive corner sections found by cacheCornerDistances.
    /// </summary>
    public int number_of_calculated_corner_sections_;

    //cached
    public RegisteredSlotVehicle[] registered_vehicles_;
    /// <summary>
    /// Extra vehicles that FixedUpdate steers and getRegisteredSlotVehicle can find. They are never
    /// ranked or respawned by Update. Null entries are skipped in FixedUpdate.
    /// </summary>
    public RegisteredSlotVehicle[] misc_vehicles_;
    /// <summary>
    /// Reused every frame by updateRankedVehicles and left ordered by lap-inclusive race distance.
    /// </summary>
    public SlotVehicle[] ranked_vehicles_;

    /// <summary>
    /// After ordering, array position equals section index. getNextTrackSection and
    /// getPrevTrackSection wrap at both ends.
    /// </summary>
    public TrackSection[] track_sections_;
    public BasicSplinePointCollection camera_spline_;
    /// <summary>
    /// Sum of all section distances, i.e. the length of one lap. It is used for lap-inclusive
    /// ranking, distance wrapping and the camera spline.
    /// </summary>
    public float total_race_distance_;
    /// <summary>
    /// IsRandomDropActive reports true when this is not assigned.
    /// </summary>
    public GameObject randomdrop_;
    /**********************************************************
	                  										
		                    UNITY CALLBACKS   
    
	 **********************************************************/

    void Awake()
    {
        this.found_start_positions_ = new List<VehicleStartPoint>();
    }
    void Start()
    {
    }
    /// <summary>
    /// Calls trackStart on each section in array order, so it needs track_sections_ to be set
    /// first.
    /// </summary>
    public void initSections()
    {
        for (int i = 0; i < this.track_sections_.Length; i++)
        {
            this.track_sections_[i].trackStart();
        }
    }
    /// <summary>
    /// Sorts the track sections. This is being used internally to organize the sections, so do not use this as a function to fill out the 
    /// track_sections_ array manually
    /// </summary>
    /// <param name="unsorted_track_sections"> Unreorded track sections </param>
    public void setTrackSections(TrackSection[] unsorted_track_sections)
    {
        // For each output slot, the inner loop looks for the section whose index equals the next
        // expected value. If the scan reaches the last element without a match, the error is
        // logged and the element at the same array position in the input is used instead. With
        // input indices {0, 1, 3}, slots 0 and 1 get indices 0 and 1, and slot 2 falls back to
        // unsorted[2]. Each outer pass advances current_section_index exactly once.
        this.track_sections_ = new TrackSection[unsorted_track_sections.Length];
        int current_section_index = 0;
        for (int i = 0; i < this.track_sections_.Length; i++)
        {
            for (int j = 0; j < unsorted_track_sections.Length; j++)
            {
                TrackSection section = unsorted_track_sections[j];
                if (section.GetSectionIndex() == current_section_index)
                {
                    this.track_sections_[current_section_index] = section;
                    current_section_index++;
                    break;
                }
                else if (j >= unsorted_track_sections.Length - 1)
                {
                    Debug.LogError("track section: " + (current_section_index + 1) + " index is Missing!");
                    this.track_sections_[current_section_index] = unsorted_track_sections[current_section_index];
                    current_section_index++;
                }
            }

            if (this.track_sections_[i].track_section_type_ == null)
            {
                Debug.LogError(" track_sections_[i].track_section_type_ == null ");
            }
            // Only the first start section reached while the list is empty contributes positions.
            // It also gets a StaticTrackSection component if it lacks one.
            if (this.track_sections_[i].track_section_type_.is_start_section_ && this.found_start_positions_.Count == 0)
            { //we want the start from scene for the editor only!
                VehicleStartPoint[] children = this.track_sections_[i].GetComponentsInChildren<VehicleStartPoint>(true);
                if (this.track_sections_[i].gameObject.GetComponent<StaticTrackSection>() == null)
                {
                    this.track_sections_[i].gameObject.AddComponent<StaticTrackSection>();
                }
                this.found_start_positions_.AddRange(this.track_sections_[i].starting_positions_);
            }

        }
        if (current_section_index != unsorted_track_sections.Length)
        {
            Debug.LogError("Unable to order Track Sections. Last known index was  [" + current_section_index + "] out of [" + this.track_sections_.Length + "]");
        }
        else
        {
            StaticDbg.__LOG("Ordered Track Sections complete " + (unsorted_track_sections.Length));
        }
    }
    /// <summary>
    /// The order of these calls matters. organizeTrackStaticTrackSections re-sorts the array that
    /// setTrackSections built. autoManageErrors snaps sections into place before any geometry is
    /// measured. calculatePathFactors sets section_distance_in_race_ and total_race_distance_,
    /// which updateCameraPositions reads.
    /// </summary>
    public void orderTrackSections()
    {
        TrackSection[] unsorted_track_sections = this.GetComponentsInChildren<TrackSection>();
        if (unsorted_track_sections.Length > 0)
        {
            this.setTrackSections(unsorted_track_sections);
            this.organizeTrackStaticTrackSections();
            this.autoManageErrors();
            this.initSections();
            this.calculatePathFactors();
            this.cacheCornerDistances();
            this.updateCameraPositions();
        }
        else
        {
            StaticDbg.__LOG(" " + this.name + " Has No Track Elements!!! ");
        }
    }
    /// <summary>
    /// Walks the sections backwards, so each section receives the state left by the sections ahead
    /// of it before updating that state itself. avg_corner_total adds up the straight distance up
    /// to the next corner. cum_dist and max_cornering_speed describe that corner run. Example with
    /// [S10, C5 val 2, C5 val 3, S20]: S20 gets zeros. C(val 3) gets 20 with no corner and opens
    /// run 1. C(val 2) gets (0, C val 3, 3, 0, 1) and makes cum_dist 5. S10 gets (0, C val 2, 3, 5,
    /// 1).
    /// </summary>
    private void cacheCornerDistances()
    {
        this.number_of_calculated_corner_sections_ = 0;
        TrackSection last_corner_calc_section = null;
        float avg_corner_total = 0;
        float cum_dist = 0;
        float max_cornering_speed = 0;
        bool is_not_corner_section = true;
        for (int i = this.track_sections_.Length - 1; i >= 0; i--)
        {
            TrackSection section = this.track_sections_[i];

            section.setUpcomingCornerInfo(avg_corner_total, last_corner_calc_section, max_cornering_speed, cum_dist, this.number_of_calculated_corner_sections_);

            float av_corneringval = section.getAvCorneringValue();
            if (av_corneringval > 0)
            {
                // The first corner section met after a straight (walking backwards) starts a new
                // run, so the run's distance and peak value are cleared and the run count goes up.
                if (is_not_corner_section)
                {
                    cum_dist = 0;
                    max_cornering_speed = 0;
                    this.number_of_calculated_corner_sections_++;
                }
                else
                {
                    cum_dist += section.getSectionType().track_section_distance_;
                }
                last_corner_calc_section = section;
                max_cornering_speed = Mathf.Max(max_cornering_speed, av_corneringval);
                avg_corner_total = 0;
                is_not_corner_section = false;
            }
            else
            {
                avg_corner_total += section.getSectionType().track_section_distance_;
                is_not_corner_section = true;
            }
        }
    }
    /// <summary>
    /// Links static track pieces into a ring through connects_to_. A single piece is linked to
    /// itself.
    /// </summary>
    public void organizeTrackStaticTrackSections()
    {
        StaticTrackSection[] child_track_elements = this.GetComponentsInChildren<StaticTrackSection>();
        if (child_track_elements.Length == 1)
        {
            child_track_elements[0].assignSection(this);
            child_track_elements[0].connects_to_ = child_track_elements[0];
            return;
        }
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            child_track_elements[i].assignSection(this);
        }

        StaticDbg.__LOG("child_track_elements.Length: " + child_track_elements.Length);
        // With no pieces, done is already true. The do body still runs once, but its inner loop
        // has nothing to visit.
        bool done = child_track_elements.Length <= 0;
        int itt = 0;
        int safty_itt_ = 0;
        // Starting from piece 0, each pass looks for a piece that isConnectedTo the current piece
        // and links the current piece to it. Reaching piece 0 again closes the ring. Any other
        // match has its section indices renumbered to follow the current piece's last section and
        // becomes the next current piece. A pass with no match leaves itt unchanged, so only the
        // 1000-pass limit ends the loop.
        do
        {
            for (int i = 0; i < child_track_elements.Length; i++)
            {
                if (child_track_elements[i].isConnectedTo(child_track_elements[itt]))
                {
                    child_track_elements[itt].connects_to_ = child_track_elements[i];

                    if (i == 0)
                    { //the final snapint element is connected to the start!
                        done = true;
                        StaticDbg.__LOG(" finished ");
                        break;
                    }
                    else
                    {
                        StaticDbg.__LOG(child_track_elements[i].getTrackSection() + " is connected to " + child_track_elements[itt].getLastSectionConnected());
                        child_track_elements[i].shiftSectionIndeciesTo(this, child_track_elements[itt].getLastSectionConnected().GetSectionIndex() + 1);
                        itt = i;
                    }

                    break;
                }
            }
            if (safty_itt_ > 1000)
            {
                StaticDbg.__LOG(" track does not align, safty_itt_ break!");
                break;
            }
            safty_itt_++;

        } while (!done);

        //Remove SnapSections that are not connected;
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].connects_to_ == null)
            {
                child_track_elements[i].removeSection();
            }
        }


        // shiftSectionIndeciesTo has renumbered sections, so the array is sorted again. Array.Sort
        // reorders track_sections_ in step with the index keys.
        int[] sectionSortBuffer = new int[this.track_sections_.Length];

        for (int j = 0; j < sectionSortBuffer.Length; j++)
        {
            sectionSortBuffer[j] = this.track_sections_[j].GetSectionIndex();
        }
        Array.Sort(sectionSortBuffer, this.track_sections_);
    }
    /// <summary>
    /// Spaces camera points evenly over the child sections in GetComponentsInChildren order. With 5
    /// sections and coverage 0.1, Max(1, 0.5) becomes 1 after the int cast, so the step is 5 and
    /// only section 0 gets a point.
    /// </summary>
    public void autoGenCameraPositions()
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        int index_divide = child_track_elements.Length / (int)Mathf.Max(1, child_track_elements.Length * this.auto_cam_coverage_);
        for (int i = 0; i < child_track_elements.Length; i += index_divide)
        {
            TrackSection section = child_track_elements[i];
            Transform snap_point = section.getSnapPoint(false);
            Vector3 pos = snap_point.position + snap_point.forward * this.auto_cam_offset.z + Vector3.up * this.auto_cam_offset.y + snap_point.forward * this.auto_cam_offset.x;
            SplinePos spl_pos = section.addCameraPosition();
            spl_pos.MyTransform.position = pos;
        }
        this.updateCameraPositions();
    }
    /// <summary>
    /// Rebuilds the camera spline from the sections that have a camera_position_, in child order.
    /// Each point takes the section's section_distance_in_race_ and the spline takes
    /// total_race_distance_, so this must run after calculatePathFactors.
    /// </summary>
    public void updateCameraPositions()
    {
        if (this.camera_spline_ == null)
        {
            this.camera_spline_ = new BasicSplinePointCollection();
        }
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        List<TrackSection> spline_sections = new List<TrackSection>();
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].camera_position_)
            {
                spline_sections.Add(child_track_elements[i]);
            }
        }

        this.camera_spline_.points_ = new SplinePos[spline_sections.Count];
        for (int i = 0; i < spline_sections.Count; i++)
        {
            this.camera_spline_.points_[i] = spline_sections[i].camera_position_;
            spline_sections[i].camera_position_.setCamDistance(spline_sections[i].section_distance_in_race_);
            spline_sections[i].camera_position_.parent_spline_ = this;
        }
        this.camera_spline_.total_distance_ = this.total_race_distance_;
    }
    /// <summary>
    /// Reuses or adds a RegisteredSlotVehicle component on each vehicle's GameObject and links it
    /// to the vehicle. An empty vehicle list is logged but still produces a zero-length array.
    /// </summary>
    public void registerVehicles()
    {
        if (this.vehicle_manager_)
        {
            SlotVehicle[] vehicles = this.vehicle_manager_.getVehicles();
            if (vehicles.Length <= 0)
            {
                Debug.LogError("There are no vehicles in the vehiclemanager");
            }
            this.registered_vehicles_ = new RegisteredSlotVehicle[vehicles.Length];
            for (int i = 0; i < vehicles.Length; i++)
            {
                GameObject go = vehicles[i].gameObject;
                this.registered_vehicles_[i] = go.GetComponent<RegisteredSlotVehicle>();
                if (this.registered_vehicles_[i] == null)
                {
                    this.registered_vehicles_[i] = go.AddComponent<RegisteredSlotVehicle>();
                }
                this.registered_vehicles_[i].slot_vehicle_ = vehicles[i];
                this.registered_vehicles_[i].setupVehicleTrackIndecies();
            }
        }
        else
        {
            Debug.LogError("There is no vehiclemanager available");
        }
    }
    public void unregisterVehicles()
    {
        // testBoundsToTrackVehicles, getIndexedPositionsOfVehicle and getRegisteredSlotVehicle
        // return false or null while this is null.
        this.registered_vehicles_ = null;
    }
    /********************** CALCULATIONS **********************/

    void calculatePathFactors()
    {
        // Computes per-lane turn factors, the race distance at which each section starts, the lap
        // length and height levels, and then smooths the factors.
        if (this.track_sections_.Length <= 0)
        {
            return;
        }
        // Reference height: the midpoint between the first section's two snap points.
        Vector3 ground_pos = Vector3.Lerp(this.track_sections_[0].getSnapPoint(false).position, this.track_sections_[0].getSnapPoint(true).position, 0.5f);
        float current_distance = 0;
        for (uint i = 0; i < this.track_sections_.Length; i++)
        {
            uint index = (uint)(i >= this.track_sections_.Length ? 0 : i);
            TrackSection section = this.track_sections_[index];
            // Lanes in start sections get a multiplier of 0, which makes calculateLaneFactors skip
            // every point in them.
            if (section.track_section_type_.is_start_section_)
            {
                for (int j = 0; j < section.track_section_lanes_.Length; j++)
                {
                    section.track_section_lanes_[j].angle_multiplyer_ = 0;
                }
            }
            // The lanes are processed twice, once from the entry direction and once from the exit
            // direction. Each pass keeps the larger of the stored and the new angle, so a point
            // ends up with the sharper of the two readings.
            for (int j = 0; j < section.track_section_lanes_.Length; j++)
            {
                this.calculateLaneFactors(section.track_section_lanes_[j], -section.getLaneForward(false), true);
            }
            for (int j = section.track_section_lanes_.Length - 1; j >= 0; j--)
            {
                this.calculateLaneFactors(section.track_section_lanes_[j], -section.getLaneForward(true), false);
            }

            // Distances are cumulative. Sections of 10, 12 and 8 start at 0, 10 and 22, giving a
            // lap length of 30.
            section.section_distance_in_race_ = current_distance;
            current_distance += section.getTrackSectionDistance(this.recalculate_track_distances_);

            Vector3 current_position = Vector3.Lerp(section.getSnapPoint(false).position, section.getSnapPoint(true).position, 0.5f);
            section.height_level_ = (int)Mathf.Floor(Mathf.Abs(current_position.y - ground_pos.y) / this.height_seperation_);
        }
        this.total_race_distance_ = current_distance;
        // Each pass works on values already changed by the previous pass and by earlier points in
        // the same pass.
        for (uint i = 0; i < this.smoothpasses_; i++)
        {
            this.smoothSections();
        }
    }
    void smoothSections()
    {
        for (uint i = 0; i < this.track_sections_.Length; i++)
        {
            this.factorlaneFactorSmoothing(this.track_sections_[i]);
        }
    }
    /// <summary>
    /// Allocates one five-slot window buffer per section and smooths every lane of that section
    /// with it.
    /// </summary>
    void factorlaneFactorSmoothing(TrackSection section)
    {
        int sample_buffer_size = this.half_sample_range * 2 + 1;
        IndexedLanePosition[] sample_buffer = new IndexedLanePosition[sample_buffer_size];
        for (int i = 0; i < sample_buffer_size; i++)
        {
            sample_buffer[i] = new IndexedLanePosition();
        }

        for (int i = 0; i < section.track_section_lanes_.Length; i++)
        {
            this.smoothLaneFactors(section, i, section.track_section_lanes_[i], ref sample_buffer, sample_buffer_size);
        }
    }
    /// <summary>
    /// Keeps a window of control points centred on point i that can reach into neighbouring
    /// sections. The centre point's factor is clamped to within 3 of the window average. With
    /// window factors 0, 0, 12, 0, 0 the average is 2.4, so 12 becomes 5.4. A low point among high
    /// ones is raised in the same way.
    /// </summary>
    void smoothLaneFactors(TrackSection section, int lane_index, TrackSectionLane lane, ref IndexedLanePosition[] sample_buffer, int sample_buffer_size)
    {
        for (int i = 0; i < lane.lane_control_points_.Length; i++)
        {
            // For the first point, the window is built outwards from the centre, stepping
            // backwards to fill the left half and forwards to fill the right half.
            if (i == 0)
            {
                sample_buffer[this.half_sample_range].fillTrackSectionInfo(section, lane_index, i);
                for (int j = this.half_sample_range - 1; j >= 0; j--)
                {
                    this.getPrevIndexedLanePosition(sample_buffer[j + 1], sample_buffer[j]);
                }
                for (int j = this.half_sample_range + 1; j < sample_buffer_size; j++)
                {
                    this.getNextIndexedLanePosition(sample_buffer[j - 1], sample_buffer[j]);
                }
            }
            else
            {
                // For later points, the window slides one step. Each slot copies its right
                // neighbour, and the last slot advances one control point from its own position.
                for (int j = 0; j < sample_buffer_size - 1; j++)
                {
                    sample_buffer[j].fillTrackSectionInfo(sample_buffer[j + 1]);
                }
                this.getNextIndexedLanePosition(sample_buffer[sample_buffer_size - 1], sample_buffer[sample_buffer_size - 1]);
            }

            float av = 0;

            for (int j = 0; j < sample_buffer_size; j++)
            {
                av += sample_buffer[j].getControlPoint().angular_movement_factor_;
            }
            av /= sample_buffer_size;
            lane.lane_control_points_[i].angular_movement_factor_ = Mathf.Clamp(lane.lane_control_points_[i].angular_movement_factor_, av - 3, av + 3);
        }
    }
    /// <summary>
    /// Each pair of consecutive control points gives a direction. Its angle to the previous
    /// direction, scaled by angle_multiplyer_, is stored on the earlier point if it is larger than
    /// the stored value, capped at max_element_delta_angle_. Example: directions 30 degrees apart
    /// give dot 0.866, acos 30, and with multiplier 1 a factor of 30 under the cap of 45. Using the
    /// absolute dot makes a reversed direction read as 0 degrees.
    /// </summary>
    void calculateLaneFactors(TrackSectionLane lane, Vector3 last_forward, bool forward_loop)
    {
        if (forward_loop)
        {
            LaneControlPoint last_cp = null;
            for (uint i = 0; i < lane.lane_control_points_.Length; i++)
            {
                LaneControlPoint current_cp = lane.lane_control_points_[i];

                // With a multiplier of 0, every point is skipped and last_cp is never set, so the
                // lane's factors stay unchanged.
                if (lane.angle_multiplyer_ == 0)
                {
                    continue;
                }
                current_cp.getUp();
                if (last_cp)
                {

                    Vector3 forward = Vector3.Normalize(current_cp.getPos() - last_cp.getPos());

                    // Directions that are nearly identical are forced to dot 0, which the next
                    // line maps to an angle of 0.
                    float dot = Utils.Vec3AproxEquals(last_forward, forward, 0.0001f) ? 0 : Mathf.Abs(Vector3.Dot(last_forward, forward));
                    float control_point_angle = dot == 0 ? 0 : Mathf.Acos(dot) * Mathf.Rad2Deg * lane.angle_multiplyer_;
                    last_cp.angular_movement_factor_ = Mathf.Min(this.max_element_delta_angle_, Mathf.Max(last_cp.angular_movement_factor_, control_point_angle));
                    // A NaN factor is logged with its inputs and reset to 0.
                    if (Single.IsNaN(last_cp.angular_movement_factor_))
                    {
                        Debug.LogError(last_cp.angular_movement_factor_ + " " + control_point_angle + "" + lane.angle_multiplyer_ + " " + forward + " " + last_forward + " " + current_cp.getPos() + " " + last_cp.getPos());
                        last_cp.angular_movement_factor_ = 0;
                    }
                    last_forward = forward;
                }
                last_cp = current_cp;
            }
        }
        else
        {
            LaneControlPoint last_cp = null;
            // Mirrors the forward pass from the last point to the first, starting from the exit
            // direction.
            for (int i = lane.lane_control_points_.Length - 1; i >= 0; i--)
            {
                LaneControlPoint current_cp = lane.lane_control_points_[i];

                if (lane.angle_multiplyer_ == 0)
                {
                    continue;
                }
                if (last_cp)
                {

                    Vector3 forward = Vector3.Normalize(current_cp.getPos() - last_cp.getPos());

                    float dot = Utils.Vec3AproxEquals(last_forward, forward, 0.0001f) ? 0 : Mathf.Abs(Vector3.Dot(last_forward, forward));
                    float control_point_angle = dot == 0 ? 0 : Mathf.Acos(dot) * Mathf.Rad2Deg * lane.angle_multiplyer_;
                    last_cp.angular_movement_factor_ = Mathf.Min(this.max_element_delta_angle_, Mathf.Max(last_cp.angular_movement_factor_, control_point_angle));
                    if (Single.IsNaN(last_cp.angular_movement_factor_))
                    {
                        Debug.LogError(last_cp.angular_movement_factor_ + " " + control_point_angle + "" + lane.angle_multiplyer_ + " " + forward + " " + current_cp.getPos() + " " + last_cp.getPos());
                        last_cp.angular_movement_factor_ = 0;
                    }
                    last_forward = forward;
                }
                last_cp = current_cp;
            }
        }
    }
    /// <summary>
    /// Sets the snap error of every snap point on every child section to zero.
    /// </summary>
    public void resetErrors()
    {
        TrackSection[] sections = this.GetComponentsInChildren<TrackSection>();
        for (int i = 0; i < sections.Length; i++)
        {
            for (int j = 0; j < sections[i].snap_points_.Length; j++)
            {
                sections[i].setSnapError(sections[i].snap_points_[j], Vector3.zero);
            }
        }
    }
    /// <summary>
    /// For each static piece, measures the gap between the exit snap of its last section and the
    /// entry snap of the section it connects to. Gaps larger than 0.00001 are handed to
    /// bendTowards, and all children are then re-snapped in index order.
    /// </summary>
    public void autoManageErrors()
    {
        if (!this.automanage_errors_)
        {
            return;
        }
        float max_allowed_error = 0.00001f;
        StaticTrackSection[] track_sections = this.GetComponentsInChildren<StaticTrackSection>();
        if (track_sections.Length <= 0)
        {
            return;
        }
        for (uint i = 0; i < track_sections.Length; i++)
        {
            Vector3 begin = track_sections[i].getLastSectionConnected().getSnapPoint(true).transform.position;
            Vector3 end = track_sections[i].connects_to_.getTrackSection().getSnapPoint(false).transform.position;

            Vector3 error = end - begin;
            Vector3 error_sign = Vector3.zero;
            if (error.magnitude > max_allowed_error)
            {
                track_sections[i].bendTowards(ref begin, ref end, ref error, ref error_sign, this.snapping_error_, max_allowed_error);
            }

        }
        this.snapAllChildren();
    }
    public bool IsRandomDropActive()
    {
        if (this.randomdrop_ == null)
        {
            return true;
        }
        return this.randomdrop_.activeSelf;
    }
    /// <summary>
    /// Uses the last section index as the upper limit.
    /// </summary>
    public void ActivateRandomDrop(SlotVehicle vehicle, GameObject drop_object_)
    {
        this.ActivateRandomDrop(vehicle, drop_object_, this.track_sections_.Length - 1);
    }
    /// <summary>
    /// Places the drop object on a random section ahead of the vehicle, or near the start when the
    /// vehicle is close to the end of the track. Random.Range with int arguments excludes the upper
    /// bound. With 30 sections and the vehicle on section 10, it picks 17 to 28. On section 25, 32
    /// is not below 30, so it picks 1 to 5.
    /// </summary>
    public void ActivateRandomDrop(SlotVehicle vehicle, GameObject drop_object_, int max_track_section_index)
    {
        if ((vehicle == null) || (drop_object_ == null))
        {
            return;
        }
        RegisteredSlotVehicle reg_vehicle = vehicle.reg_vehicle_;
        if (reg_vehicle == null)
        {
            return;
        }
        int chosen_section_index = 0;

        int max_index = Mathf.Min(max_track_section_index, this.track_sections_.Length - 1);
        int current_index = reg_vehicle.CurrentTrackSection().GetSectionIndex();

        if (current_index + 7 < this.track_sections_.Length)
        {
            chosen_section_index = UnityEngine.Random.Range(current_index + 7, max_index);
        }
        else
        {
            chosen_section_index = UnityEngine.Random.Range(1, Mathf.Min(6, max_index));
        }
        if ((chosen_section_index < this.track_sections_.Length) && (this.track_sections_[chosen_section_index] != null)) // find another valid alignment section then.
        {
            // An upside-down alignment section is swapped for a neighbour: the one before it when
            // the index is above 2, otherwise the one after it.
            if (this.track_sections_[chosen_section_index].track_section_type_.upside_down_alignment_section_)
            {
                if (chosen_section_index > 2)
                {
                    chosen_section_index--;
                }
                else
                {
                    chosen_section_index++;
                }
            }
        }
        if (chosen_section_index < this.track_sections_.Length)
        {
            Vector3 position = this.track_sections_[chosen_section_index].GetRandomPositionOnTrackSection();
            // The drop is lifted 0.5 and written to the drop object's localPosition before the
            // object is activated.
            position.y += 0.5f;
            drop_object_.transform.localPosition = position;
            drop_object_.SetActive(true);
        }
    }
    /********************** LOGIC UPDATE **********************/
    void Update()
    {

        // Once per frame, moves each vehicle in the REPOSITION state to the next clear spawn
        // point, tells it a position was found, and then re-ranks the field.
        if (this.registered_vehicles_.Length <= 0 || this.track_sections_.Length <= 0)
        {
            return;
        }

        for (int i = 0; i < this.registered_vehicles_.Length; i++)
        {
            if (this.registered_vehicles_[i].hasValidVehicle() && this.registered_vehicles_[i].slot_vehicle_.current_state_ == CarState.REPOSITION)
            {
                this.findNextSafePositionForSpawning(this.registered_vehicles_[i], true);
                this.registered_vehicles_[i].slot_vehicle_.setFoundRespawningPosition();
            }
        }
        this.updateRankedVehicles();
    }

    /********************** PHYSICS UPDATE **********************/

    void FixedUpdate()
    {

        // Steers every registered vehicle that is not fixed_position_, then does the same for
        // misc_vehicles_ if that array exists.
        if (this.registered_vehicles_.Length <= 0 || this.track_sections_.Length <= 0)
        {
            return;
        }

        for (int i = 0; i < this.registered_vehicles_.Length; i++)
        {
            if (this.registered_vehicles_[i].hasValidVehicle() && !this.registered_vehicles_[i].fixed_position_)
            {
                this.updateVehicle(this.registered_vehicles_[i]);
            }
        }

        if (this.misc_vehicles_ == null)
        {
            return;
        }

        for (int i = 0; i < this.misc_vehicles_.Length; i++)
        {
            if (this.misc_vehicles_[i] != null && this.misc_vehicles_[i].hasValidVehicle() && !this.misc_vehicles_[i].fixed_position_)
            {
                this.updateVehicle(this.misc_vehicles_[i]);
            }
        }
    }
    /// <summary>
    /// Advances one vehicle along its lane for one physics step. It steers and re-aims the body and
    /// then compares the current control-point slot before and after, to raise section, lane and
    /// control-point events.
    /// </summary>
    void updateVehicle(RegisteredSlotVehicle registered_vehicle)
    {
        if (!registered_vehicle.hasValidVehicle())
        {
            Debug.LogError("Invalid vehicle ");
            return;
        }


        // Builds the buffer from the vehicle's starting section, lane and control point when it is
        // not valid yet.
        if (!registered_vehicle.current_laneitems_valid_)
        {
            this.setLaneItems(registered_vehicle, null);
        }

        // Slot 1 is read before any steering, so the events further down can detect whether it
        // changed during this step.
        int prev_track_index = registered_vehicle.current_lane_items_[1].track_section_.GetSectionIndex();
        int prev_lane_index = registered_vehicle.current_lane_items_[1].current_lane_index_;
        int prev_cp_index = registered_vehicle.current_lane_items_[1].section_cp_index_;

        if (registered_vehicle.slot_vehicle_.lane_change_pending_ != 0)
        {
            this.changeLane(registered_vehicle);
        }
        // A vehicle counts as changing lane while its current and next slots are on different
        // lanes.
        registered_vehicle.slot_vehicle_.setIsChangingLane(registered_vehicle.current_lane_items_[1].current_lane_index_ != registered_vehicle.current_lane_items_[2].current_lane_index_);

        Rigidbody body = registered_vehicle.slot_vehicle_.guided_rigid_body_;

        Transform body_transform = registered_vehicle.slot_vehicle_.guided_rigid_body_transform_;

        // Kinematic bodies return here: lane change requests are still handled, but no steering or
        // events happen.
        if (body.isKinematic)
        {
            return;
        }

        float t = Time.deltaTime;

        // Predicts where the body will be one step ahead from its velocity. In FixedUpdate,
        // Unity's Time.deltaTime returns the fixed step. With zero velocity, a tiny nudge along
        // forward keeps the two sample points different.
        Vector3 projected_sample_position = body_transform.position + body.velocity * t;
        if (body_transform.position == projected_sample_position)
        { //force a look direction
            projected_sample_position = body_transform.position + body_transform.forward * Single.Epsilon;
        }
        // The returned vector goes from the spline point at the body to the spline point at the
        // predicted position. Its direction sets the heading and its length sets the speed cap
        // further down.
        Vector3 look_to = this.getSampleSplineDirectionAtPosition(body_transform.position, projected_sample_position, registered_vehicle);
        Vector3 look_to_not_normalized = look_to;
        look_to.Normalize();

        if (!VectorUtils.isZero(registered_vehicle.last_projected_sample_point_) && registered_vehicle.slot_vehicle_.current_speed_ > 0)
        {
            // The call above has already stored this step's projected spline point. The error is
            // therefore the offset from the raw predicted position to the lane curve.
            registered_vehicle.slot_vehicle_.setTrackError(registered_vehicle.last_projected_sample_point_ - projected_sample_position);

        }

        if (registered_vehicle.slot_vehicle_.debug_params_.show_spline_sample_dir_)
        {
            Debug.DrawLine(body.position, body.position + look_to * 5, Color.yellow);
            Debug.DrawLine(body.position, body.position + registered_vehicle.slot_vehicle_.getTrackError(), Color.red);

        }

        Vector3 up = registered_vehicle.getCurrentLanePosition().getUp();
        Vector3 looking_up = registered_vehicle.getNextLanePosition().getUp();
        // The up vector is blended from the current point's up towards the next point's up by how
        // far along the segment the predicted position lies.
        Vector3 up_final = Vector3.Slerp(up, looking_up, registered_vehicle.last_factor_);
        Vector3 look_at_final = look_to;

        float i = Vector3.Magnitude(body.velocity);
        Vector3 forward_compare = body_transform.forward;
        Vector3 look_at_final_compare = look_at_final;

        forward_compare.y = 0;
        look_at_final_compare.y = 0;

        // Signed horizontal turn in degrees, positive when the target is to the body's right,
        // rescaled by the frame time against a 1/60 s reference. A 10 degree turn with a 0.02 s
        // step gives 10 / 1.2 * 0.016667, about 0.139.
        registered_vehicle.slot_vehicle_.pivot_velocity_ = Vector3.Angle(forward_compare, look_at_final_compare) * (Vector3.Dot(body_transform.right, look_at_final) > 0 ? 1 : -1) / (Time.deltaTime / 0.016667f) * 0.016667f;
        if (registered_vehicle.getCurrentLane().angle_multiplyer_ == 0 || i <= 0)
        { //if the vehicle is not moving or on an straight section apply no rotation
            registered_vehicle.slot_vehicle_.pivot_velocity_ = 0;
        }

        body_transform.LookAt(body_transform.position + look_at_final, up_final);
        // Keeps the current speed but redirects it along the new forward. The speed is capped at
        // 1000 times the spline displacement, so a displacement of 0.02 allows at most 20.
        body.velocity = Vector3.ClampMagnitude(body_transform.forward * i, look_to_not_normalized.magnitude * 1000);

        registered_vehicle.updateRaceDistance(this.total_race_distance_);

        int current_track_index = registered_vehicle.current_lane_items_[1].track_section_.GetSectionIndex();
        int current_lane_index = registered_vehicle.current_lane_items_[1].current_lane_index_;
        int current_cp_index = registered_vehicle.current_lane_items_[1].section_cp_index_;

        if (prev_track_index != current_track_index)
        {
            this.OnSectionChange(registered_vehicle, prev_track_index, current_track_index);
        }
        if (prev_lane_index != current_lane_index)
        {
            this.OnLaneChange(registered_vehicle, prev_lane_index, current_lane_index);
        }
        if (prev_cp_index != current_cp_index)
        {
            this.OnControlPointChange(registered_vehicle, prev_cp_index, current_cp_index);
        }
        this.processControlPoint(registered_vehicle);

        if (registered_vehicle.slot_vehicle_.debug_params_.show_lane_section_)
        {
            this.drawDebugLane(registered_vehicle);
        }
    }
    /// <summary>
    /// Resizes the buffers when the registered count changes, loads every vehicle in registration
    /// order and sorts them, leader first, by distance including laps.
    /// </summary>
    private void updateRankedVehicles()
    {
        if ((this.closest_vehicles_sorting_buffer_ == null) || (this.registered_vehicles_.Length != this.closest_vehicles_sorting_buffer_.Length))
        {
            this.closest_vehicles_sorting_buffer_ = new float[this.registered_vehicles_.Length];
            this.index_sorting_buffer_ = new int[this.registered_vehicles_.Length];
        }
        if ((this.ranked_vehicles_ == null) || (this.ranked_vehicles_.Length != this.registered_vehicles_.Length))
        {
            this.ranked_vehicles_ = new SlotVehicle[this.registered_vehicles_.Length];
        }

        for (int i = 0; i < this.registered_vehicles_.Length; i++)
        {
            this.ranked_vehicles_[i] = this.registered_vehicles_[i].slot_vehicle_;
        }

        this.getClosestVehicles(0, ref this.ranked_vehicles_, true);

        for (int i = 0; i < this.ranked_vehicles_.Length; i++)
        {
            // Each vehicle receives its new rank and the vehicle now holding its previous rank,
            // with that rank clamped into the array.
            this.ranked_vehicles_[i].setRanking(i, this.ranked_vehicles_[Mathf.Clamp(this.ranked_vehicles_[i].last_rank_, 0, this.ranked_vehicles_.Length - 1)]);
        }

    }
    /// <summary>
    /// Builds one key per registered vehicle in registration order, so vehiclebuffer must hold the
    /// vehicles in the same order. Keys are negated distances. With include_laps and a lap length
    /// of 100, lap 2 at distance 30 scores 230, key -230. Without laps, the key is the negated
    /// shortest wrapped gap to position.
    /// </summary>
    public void getClosestVehicles(float position, ref SlotVehicle[] vehiclebuffer, bool include_laps)
    {
        if ((this.closest_vehicles_sorting_buffer_ == null) || (this.registered_vehicles_.Length != vehiclebuffer.Length))
        {
            this.closest_vehicles_sorting_buffer_ = new float[this.registered_vehicles_.Length];
            this.index_sorting_buffer_ = new int[this.registered_vehicles_.Length];
        }
        if (include_laps)
        {
            for (int i = 0; i < this.registered_vehicles_.Length; i++)
            {
                this.closest_vehicles_sorting_buffer_[i] = -(this.registered_vehicles_[i].current_race_distance_ - position + this.registered_vehicles_[i].current_lap_ * this.total_race_distance_);
            }
        }
        else
        {
            for (int i = 0; i < this.registered_vehicles_.Length; i++)
            {
                this.closest_vehicles_sorting_buffer_[i] = -getSmallestDeltaWrapped(position, this.registered_vehicles_[i].current_race_distance_, this.total_race_distance_, false);
            }
        }

        Utils.SortArray(ref this.closest_vehicles_sorting_buffer_, ref vehiclebuffer, ref this.index_sorting_buffer_);
    }


    /***************** LOGIC HELPER FUNCTIONS *****************/
    public static float getSmallestDeltaWrapped(float a, float b, float max, bool alow_negative)
    {
        if (alow_negative)
        {
            return (Mathf.Abs(b - a) < Mathf.Abs(b + max - a)) ? b - a : b + max - a; //in front or behind
        }
        else
        {
            return Mathf.Min(Mathf.Abs(b - a), Mathf.Abs(b + max - a)); //how far appart from each other
        }
    }
    /// <summary>
    /// For max_input 5, an input of 7 gives 2, -1 gives 3, -5 gives 4 and 0 gives 0.
    /// </summary>
    public static int getIntWrapped(int input, int max_input)
    {
        if (input > 0)
        {
            return input % max_input;
        }
        else if (input < 0)
        {
            return max_input - 1 - Mathf.Abs(input) % max_input;
        }
        return 0;
    }
    /// <summary>
    /// Re-measures a vehicle's distance from the start of section 1, wrapping at the lap length, so
    /// at least two sections must exist. With a lap of 100 and section 1 starting at 5, a vehicle
    /// at 3 reads 98 and one at 40 reads 35.
    /// </summary>
    public float getOffsetRaceDistance(RegisteredSlotVehicle vehicle)
    {
        float local_pos = vehicle.current_race_distance_;
        float race_start = this.track_sections_[1].section_distance_in_race_;

        if (local_pos < race_start)
        {
            local_pos = this.total_race_distance_ - (race_start - local_pos);
            return local_pos;
        }
        else
        {
            local_pos -= race_start;
            return local_pos;
        }
    }
    /// <summary>
    /// Copies the registered vehicles in registration order. If the lengths differ, it logs and
    /// leaves the array untouched.
    /// </summary>
    public void fillRegisteredVehicles(ref SlotVehicle[] vehicles)
    {
        if (vehicles.Length != this.registered_vehicles_.Length)
        {
            Debug.LogError("vehicles.Length != registered_vehicles_.Length");
            return;
        }

        for (int i = 0; i < this.registered_vehicles_.Length; i++)
        {
            vehicles[i] = this.registered_vehicles_[i].slot_vehicle_;
        }
    }

    /*************** BOOSTING & CHANGING LANES ****************/

    void OnControlPointChange(RegisteredSlotVehicle registered_vehicle, int last_id, int current_id)
    {
        if (!registered_vehicle.slot_vehicle_.nitro_on_ && registered_vehicle.current_lane_items_[1].control_point_.point_type_ == LaneControlPointType.BUMP_JUMP_
            && registered_vehicle.slot_vehicle_.getCurrentSpeed() > registered_vehicle.current_lane_items_[1].track_section_.track_section_type_.lower_speed_cap_)
        {
        }
    }
    /// <summary>
    /// A lane change while every wheel is off the ground crashes the vehicle.
    /// </summary>
    void OnLaneChange(RegisteredSlotVehicle registered_vehicle, int last_id, int current_id)
    {
        if (registered_vehicle.slot_vehicle_.getWheels() && registered_vehicle.slot_vehicle_.getWheels().AllOffGround())
        {
            registered_vehicle.slot_vehicle_.AirCollisionCrash();
        }
    }
    /// <summary>
    /// A lap is counted when a vehicle leaves its starting section. The first departure brings the
    /// count to 1 and is not reported, so listeners hear only from lap 2 onward.
    /// </summary>
    void OnSectionChange(RegisteredSlotVehicle registered_vehicle, int last_id, int current_id)
    {
        if (last_id == registered_vehicle.slot_vehicle_.starting_section_index_ && current_id != registered_vehicle.slot_vehicle_.starting_section_index_)
        {
            registered_vehicle.current_lap_++;
            if (lapFinishedListener != null && registered_vehicle.current_lap_ > 1)
            {
                lapFinishedListener.Invoke(registered_vehicle.slot_vehicle_);
            }
        }
        // When the next segment lies in a single-lane section and the one after has several lanes,
        // the lane cached before the single-lane stretch is restored into that later section,
        // clamped to its lane count. The track guide rebuilds its buffer if this moves the vehicle
        // to a different lane.
        if (registered_vehicle.current_lane_items_[2].track_section_.track_section_lanes_.Length == 1 && registered_vehicle.current_lane_items_[3].track_section_.track_section_lanes_.Length != 1)
        {
            registered_vehicle.current_lane_items_[3].current_lane_index_ = Mathf.Clamp(registered_vehicle.cached_Unclamped_lane_index_, 0, registered_vehicle.current_lane_items_[3].track_section_.track_section_lanes_.Length - 1);
            if (registered_vehicle.current_lane_items_[3].current_lane_index_ != registered_vehicle.current_lane_items_[2].current_lane_index_ && registered_vehicle.slot_vehicle_.getTrackGuide() != null)
            {
                registered_vehicle.slot_vehicle_.getTrackGuide().rebuild_buffer_ = true;
            }
        }
    }
    /// <summary>
    /// Crash checks run only outside AIR guide mode and when both the current and the next point
    /// have a non-zero type. A detached vehicle is respawned. On speed-dependent points and speed
    /// bumps, leaving the section's lower-to-upper speed band triggers a crash.
    /// </summary>
    private void processControlPoint(RegisteredSlotVehicle registered_vehicle)
    {
        if (registered_vehicle.guide_mode_ != GuideMode.AIR && registered_vehicle.getCurrentLanePosition().point_type_ != 0 && registered_vehicle.getNextLanePosition().point_type_ != 0)
        { //if in air mode, we ignore crashes!
            if (registered_vehicle.slot_vehicle_.current_state_ == CarState.DETACHED)
            {
                this.findNextSafePositionForSpawning(registered_vehicle, true);
            }
            else if (registered_vehicle.getCurrentLanePosition().point_type_ == LaneControlPointType.SPEED_DEPENDENT_
                     || registered_vehicle.getCurrentLanePosition().point_type_ == LaneControlPointType.speed_bump_)
            {
                float cur_speed = registered_vehicle.slot_vehicle_.rigidbody.velocity.magnitude;
                TrackSectionDesc sec_desc = registered_vehicle.current_lane_items_[1].track_section_.getSectionType();
                if (cur_speed > sec_desc.upper_speed_cap_ || cur_speed < sec_desc.lower_speed_cap_)
                { // element is speed dependant!	
                    registered_vehicle.slot_vehicle_.SpeedDependantCrash();
                }
            }
        }
    }
    /// <summary>
    /// The request stays pending, and its timer keeps growing, while the section two points ahead
    /// forbids changes, the vehicle is not ATTACHED, or an earlier change is still under way.
    /// Otherwise the request is consumed. The new lane is written into slot 3, so the switch
    /// happens two control points ahead, and a lane outside that section is dropped.
    /// </summary>
    void changeLane(RegisteredSlotVehicle registered_vehicle)
    {
        if (!registered_vehicle.current_lane_items_[3].track_section_.track_section_type_.allow_lane_changes_ || registered_vehicle.slot_vehicle_.current_state_ != CarState.ATTACHED ||
            registered_vehicle.current_lane_items_[3].current_lane_index_ != registered_vehicle.current_lane_items_[1].current_lane_index_)
        {
            registered_vehicle.slot_vehicle_.pending_lane_change_timer_ += Time.deltaTime;
            return;
        }

        int next_lane_id = this.getNextLaneID(registered_vehicle.current_lane_items_[3].current_lane_index_, registered_vehicle.slot_vehicle_.lane_change_pending_);

        registered_vehicle.slot_vehicle_.lane_change_pending_ = 0;
        if (next_lane_id < 0 || next_lane_id >= registered_vehicle.current_lane_items_[3].track_section_.track_section_lanes_.Length)
        {
            return;
        }

        registered_vehicle.current_lane_items_[3].current_lane_index_ = next_lane_id;


        registered_vehicle.slot_vehicle_.evaluateLaneChange();
    }
    /// <summary>
    /// Lanes 0 and 1 sit next to each other, even lanes continue on one side and odd lanes on the
    /// other. Traced, direction +1 steps 4 to 2 to 0 to 1 to 3, and -1 walks back the other way.
    /// </summary>
    int getNextLaneID(int current_lane_id, int direction)
    {
        if (current_lane_id == 0 && direction > 0)
        {
            return 1;
        }
        else if (current_lane_id == 1 && direction < 0)
        {
            return 0;
        }
        else
        {
            return (current_lane_id / 2.0f - Mathf.Floor(current_lane_id / 2.0f)) == 0 //Even or Odd
                    ? current_lane_id - direction * 2
                    : current_lane_id + direction * 2;
        }
    }

    /**************** TRACK NAVIGATION HELPERS ****************/

    public void setLaneItems(RegisteredSlotVehicle registered_vehicle, IndexedLanePosition starting_position_)
    {
        // Anchors slot 1 at the given position, or at the vehicle's starting section, lane and
        // control point when none is given. It then fills slot 0 backwards and slots 2 and 3
        // forwards, and marks the buffer valid.
        if (starting_position_ == null)
        {
            registered_vehicle.current_lane_items_[1].fillTrackSectionInfo(this.track_sections_[registered_vehicle.slot_vehicle_.starting_section_index_], registered_vehicle.slot_vehicle_.starting_lane_index_, registered_vehicle.slot_vehicle_.starting_cp_index_);
        }
        else
        {
            registered_vehicle.current_lane_items_[1].fillTrackSectionInfo(starting_position_);
        }

        this.getPrevIndexedLanePosition(registered_vehicle.current_lane_items_[1], registered_vehicle.current_lane_items_[0]);
        this.getNextIndexedLanePosition(registered_vehicle.current_lane_items_[1], registered_vehicle.current_lane_items_[2]);
        this.getNextIndexedLanePosition(registered_vehicle.current_lane_items_[2], registered_vehicle.current_lane_items_[3]);
        registered_vehicle.current_laneitems_valid_ = true;
    }
    /// <summary>
    /// Applies the other overload to every registered entry that wraps this vehicle. Misc vehicles
    /// are not searched.
    /// </summary>
    public void setLaneItems(SlotVehicle registered_vehicle, IndexedLanePosition starting_position_)
    {
        for (uint i = 0; i < this.registered_vehicles_.Length; i++)
        {
            if (registered_vehicle == this.registered_vehicles_[i].slot_vehicle_)
            {
                this.setLaneItems(this.registered_vehicles_[i], starting_position_);
            }
        }
    }
    /// <summary>
    /// Past the last section, wraps to section 0.
    /// </summary>
    private TrackSection getNextTrackSection(TrackSection track_section)
    {
        if (track_section.GetSectionIndex() + 1 >= this.track_sections_.Length)
        {
            return this.track_sections_[0];
        }
        else
        {
            return this.track_sections_[track_section.GetSectionIndex() + 1];
        }
    }
    /// <summary>
    /// Before section 0, wraps to the last section.
    /// </summary>
    private TrackSection getPrevTrackSection(TrackSection track_section)
    {
        if (track_section.GetSectionIndex() <= 0)
        {
            return this.track_sections_[this.track_sections_.Length - 1];
        }
        else
        {
            return this.track_sections_[track_section.GetSectionIndex() - 1];
        }
    }
    /// <summary>
    /// Same stepping as the overload below, but it always uses use_lane and ignores
    /// force_lane_change_.
    /// </summary>
    public void getNextIndexedLanePosition(IndexedLanePosition current_lane_position, IndexedLanePosition next_lane_position, int use_lane)
    {
        if (current_lane_position.trackSectionHasNextCPInLane())
        {
            next_lane_position.fillTrackSectionInfo(current_lane_position.track_section_, use_lane, current_lane_position.section_cp_index_ + current_lane_position.getMovementDir());
        }
        else
        {
            // On entering a neighbouring section, passes control point 0 when moving forward and
            // -1 when moving backward.
            next_lane_position.fillTrackSectionInfo(current_lane_position.forward_movement_ ? this.getNextTrackSection(current_lane_position.track_section_) : this.getPrevTrackSection(current_lane_position.track_section_), use_lane, current_lane_position.forward_movement_ ? 0 : -1);
        }
    }
    public void getNextIndexedLanePosition(IndexedLanePosition current_lane_position, IndexedLanePosition next_lane_position)
    {
        int next_lane = current_lane_position.current_lane_index_;

        if (current_lane_position.trackSectionHasNextCPInLane())
        {
            next_lane_position.fillTrackSectionInfo(current_lane_position.track_section_, next_lane, current_lane_position.section_cp_index_ + current_lane_position.getMovementDir());
        }
        else
        {
            TrackSection test_section = current_lane_position.forward_movement_ ? this.getNextTrackSection(current_lane_position.track_section_) : this.getPrevTrackSection(current_lane_position.track_section_);
            // A section that forces a lane change turns lane 1 into 0 and any other lane into 1.
            if (test_section.track_section_type_.force_lane_change_)
            {
                next_lane = next_lane == 1 ? 0 : 1;
            }
            next_lane_position.fillTrackSectionInfo(test_section, next_lane, current_lane_position.forward_movement_ ? 0 : -1);
        }
    }
    /// <summary>
    /// Backward counterpart of getNextIndexedLanePosition, applying the same forced lane swap.
    /// </summary>
    public void getPrevIndexedLanePosition(IndexedLanePosition current_lane_position, IndexedLanePosition prev_lane_position)
    {

        int prev_lane = current_lane_position.current_lane_index_;
        if (current_lane_position.trackSectionHasPrevCPInLane())
        {
            prev_lane_position.fillTrackSectionInfo(current_lane_position.track_section_, prev_lane, current_lane_position.section_cp_index_ - current_lane_position.getMovementDir());
        }
        else
        {
            TrackSection test_section = current_lane_position.forward_movement_ ? this.getPrevTrackSection(current_lane_position.track_section_) : this.getNextTrackSection(current_lane_position.track_section_);
            if (test_section.track_section_type_.force_lane_change_)
            {
                prev_lane = prev_lane == 1 ? 0 : 1;
            }
            prev_lane_position.fillTrackSectionInfo(test_section, prev_lane, current_lane_position.forward_movement_ ? -1 : 0);
        }
    }

    /// <summary>
    /// The body is projected onto the segment from slot 1 to slot 2 and sampled on the Hermite
    /// curve through all four slots. While the projection reaches the end of the segment, the
    /// buffer shifts forward and sampling repeats. The predicted position is sampled afterwards on
    /// the segment that results, which can shift the buffer further. Its factor and point are
    /// stored for updateVehicle, and the method returns the displacement between the two samples.
    /// </summary>
    private Vector3 getSampleSplineDirectionAtPosition(Vector3 test_position, Vector3 test_position_projected, RegisteredSlotVehicle registered_vehicle)
    {
        Vector3 prev = registered_vehicle.current_lane_items_[0].getControlPointPosition();
        Vector3 pos_0 = registered_vehicle.current_lane_items_[1].getControlPointPosition();
        Vector3 pos_1 = registered_vehicle.current_lane_items_[2].getControlPointPosition();
        Vector3 next = registered_vehicle.current_lane_items_[3].getControlPointPosition();

        float t = Mathf.Clamp01(VectorUtils.getLineFactorFromPoint(test_position, pos_0, pos_1));
        Vector3 result = VectorUtils.getHermitePoint(t, prev, pos_0, pos_1, next);

        while (t >= 1.0f)
        {
            this.setNextBufferSegments(registered_vehicle);
            prev = registered_vehicle.current_lane_items_[0].getControlPointPosition();
            pos_0 = registered_vehicle.current_lane_items_[1].getControlPointPosition();
            pos_1 = registered_vehicle.current_lane_items_[2].getControlPointPosition();
            next = registered_vehicle.current_lane_items_[3].getControlPointPosition();
            t = Mathf.Clamp01(VectorUtils.getLineFactorFromPoint(test_position, pos_0, pos_1));
            result = VectorUtils.getHermitePoint(t, prev, pos_0, pos_1, next);
        }

        float t_proj = Mathf.Clamp01(VectorUtils.getLineFactorFromPoint(test_position_projected, pos_0, pos_1));
        Vector3 result_projected = VectorUtils.getHermitePoint(t_proj, prev, pos_0, pos_1, next);

        while (t_proj >= 1.0f)
        {
            this.setNextBufferSegments(registered_vehicle);
            prev = registered_vehicle.current_lane_items_[0].getControlPointPosition();
            pos_0 = registered_vehicle.current_lane_items_[1].getControlPointPosition();
            pos_1 = registered_vehicle.current_lane_items_[2].getControlPointPosition();
            next = registered_vehicle.current_lane_items_[3].getControlPointPosition();
            t_proj = Mathf.Clamp01(VectorUtils.getLineFactorFromPoint(test_position_projected, pos_0, pos_1));
            result_projected = VectorUtils.getHermitePoint(t_proj, prev, pos_0, pos_1, next);
        }

        registered_vehicle.last_factor_ = t_proj;
        registered_vehicle.last_projected_sample_point_ = result_projected;

        return result_projected - result;

    }
    /// <summary>
    /// Shifts the buffer forward by one and fetches a new slot 3. The lane index is cached only
    /// while the current section has more than one lane, so a single-lane stretch keeps the earlier
    /// value for OnSectionChange.
    /// </summary>
    public void setNextBufferSegments(RegisteredSlotVehicle registered_vehicle)
    {
        registered_vehicle.cached_Unclamped_lane_index_ = registered_vehicle.CurrentTrackSection().track_section_lanes_.Length > 1 ? registered_vehicle.current_lane_items_[1].current_lane_index_ : registered_vehicle.cached_Unclamped_lane_index_;
        registered_vehicle.current_lane_items_[0].fillTrackSectionInfo(registered_vehicle.current_lane_items_[1]);
        registered_vehicle.current_lane_items_[1].fillTrackSectionInfo(registered_vehicle.current_lane_items_[2]);
        registered_vehicle.current_lane_items_[2].fillTrackSectionInfo(registered_vehicle.current_lane_items_[3]);
        this.getNextIndexedLanePosition(registered_vehicle.current_lane_items_[2], registered_vehicle.current_lane_items_[3]);
    }
    /// <summary>
    /// Shifts the buffer backward by one, and slot 0 then steps back from its own position.
    /// </summary>
    public void setPrevBufferSegments(RegisteredSlotVehicle registered_vehicle)
    {
        registered_vehicle.current_lane_items_[3].fillTrackSectionInfo(registered_vehicle.current_lane_items_[2]);
        registered_vehicle.current_lane_items_[2].fillTrackSectionInfo(registered_vehicle.current_lane_items_[1]);
        registered_vehicle.current_lane_items_[1].fillTrackSectionInfo(registered_vehicle.current_lane_items_[0]);
        this.getPrevIndexedLanePosition(registered_vehicle.current_lane_items_[0], registered_vehicle.current_lane_items_[0]);
    }
    /// <summary>
    /// With validate set, the buffer always advances at least once and keeps advancing until four
    /// conditions hold. Slot 0 is not in a section marked unsafe to spawn, slots 0 and 3 share a
    /// lane, the next point has type 0, and no other registered vehicle reaches into a box twice
    /// the vehicle's collider size centred on the current point. The body is then placed on the
    /// current point, facing the next point with the next point's up.
    /// </summary>
    public void findNextSafePositionForSpawning(RegisteredSlotVehicle registered_vehicle, bool validate)
    {
        if (validate)
        {
            Bounds check_bounds = new Bounds(Vector3.zero, registered_vehicle.slot_vehicle_.collider.bounds.size * 2);
            bool bounds_result = false;
            do
            {
                this.setNextBufferSegments(registered_vehicle);
                check_bounds.center = registered_vehicle.getCurrentLanePosition().getPos();
                bounds_result = this.testBoundsToTrackVehicles(registered_vehicle.slot_vehicle_, check_bounds);
            }
            while (registered_vehicle.current_lane_items_[0].track_section_.getSectionType().is_unsafe_to_spawn_ ||
                    registered_vehicle.current_lane_items_[0].current_lane_index_ != registered_vehicle.current_lane_items_[3].current_lane_index_ || // cur and next lane must be the same!
                    registered_vehicle.getNextLanePosition().point_type_ != 0 ||
                    bounds_result
                    );
        }
        Vector3 nextPos = registered_vehicle.getCurrentLanePosition().getPos();
        Vector3 nextDir = registered_vehicle.getNextLanePosition().getPos() - registered_vehicle.getCurrentLanePosition().getPos();
        Vector3 nextUp = registered_vehicle.getNextLanePosition().getUp();

        registered_vehicle.slot_vehicle_.guided_rigid_body_transform_.position = nextPos;
        registered_vehicle.slot_vehicle_.guided_rigid_body_transform_.LookAt(nextPos + nextDir, nextUp);
    }

    /// <summary>
    /// Reports an overlap when the point on another vehicle's collider bounds closest to the box
    /// centre lies inside the box. The excluded vehicle and null entries are skipped.
    /// </summary>
    public bool testBoundsToTrackVehicles(SlotVehicle exclude, Bounds test_bounds)
    {
        if (this.registered_vehicles_ == null)
        {
            return false;
        }
        for (uint i = 0; i < this.registered_vehicles_.Length; i++)
        {
            if (this.registered_vehicles_[i].slot_vehicle_ == exclude || this.registered_vehicles_[i].slot_vehicle_ == null)
            {
                continue;
            }
            if (test_bounds.Contains(this.registered_vehicles_[i].slot_vehicle_.collider.ClosestPointOnBounds(test_bounds.center)))
            {
                return true;
            }

        }
        return false;
    }
    /// <summary>
    /// Returns the vehicle's own buffer array itself, so changes made by the caller affect
    /// steering.
    /// </summary>
    public IndexedLanePosition[] getIndexedPositionsOfVehicle(SlotVehicle find)
    {
        if (this.registered_vehicles_ == null)
        {
            return null;
        }
        for (uint i = 0; i < this.registered_vehicles_.Length; i++)
        {
            if (find == this.registered_vehicles_[i].slot_vehicle_)
            {
                return this.registered_vehicles_[i].current_lane_items_;
            }
        }
        return null;
    }
    /// <summary>
    /// Searches registered vehicles first and misc vehicles second.
    /// </summary>
    public RegisteredSlotVehicle getRegisteredSlotVehicle(SlotVehicle find)
    {
        if (this.registered_vehicles_ == null)
        {
            return null;
        }
        for (uint i = 0; i < this.registered_vehicles_.Length; i++)
        {
            if (find == this.registered_vehicles_[i].slot_vehicle_)
            {
                return this.registered_vehicles_[i];
            }
        }
        if (this.misc_vehicles_ != null)
        {
            for (uint i = 0; i < this.misc_vehicles_.Length; i++)
            {
                if (find == this.misc_vehicles_[i].slot_vehicle_)
                {
                    return this.misc_vehicles_[i];
                }
            }
        }
        return null;
    }

    /******************* DEBUG FUNCTIONS *******************/

    private void drawDebugLane(RegisteredSlotVehicle registered_vehicle)
    {
        // Draws the segment before, the current segment and the segment after, in green, yellow
        // and red, sampled every 0.1. The end curves repeat an end point in place of the missing
        // neighbour, in the same argument order used by getSampleSplineDirectionAtPosition.
        Vector3 P0 = registered_vehicle.current_lane_items_[0].getControlPointPosition();
        Vector3 P1 = registered_vehicle.current_lane_items_[1].getControlPointPosition();
        Vector3 P2 = registered_vehicle.current_lane_items_[2].getControlPointPosition();
        Vector3 P3 = registered_vehicle.current_lane_items_[3].getControlPointPosition();


        Vector3 Next = Vector3.zero;

        Vector3 last_position = Vector3.zero;
        for (float t = 0; t <= 1; t += 0.1f)
        {
            Next = VectorUtils.getHermitePoint(t, P0, P0, P1, P2);
            if (!VectorUtils.isZero(last_position))
            {
                Debug.DrawLine(last_position, Next, Color.green);
            }
            last_position = Next;
        }
        last_position = Vector3.zero;
        for (float t = 0; t <= 1; t += 0.1f)
        {
            Next = VectorUtils.getHermitePoint(t, P0, P1, P2, P3);
            if (!VectorUtils.isZero(last_position))
            {
                Debug.DrawLine(last_position, Next, Color.yellow);
            }
            last_position = Next;
        }
        last_position = Vector3.zero;
        for (float t = 0; t <= 1; t += 0.1f)
        {
            Next = VectorUtils.getHermitePoint(t, P1, P2, P3, P3);
            if (!VectorUtils.isZero(last_position))
            {
                Debug.DrawLine(last_position, Next, Color.red);
            }
            last_position = Next;
        }
    }

    /******************* TRACK EDITOR FUNCTIONS *******************/

    public void shiftUpSectionIndecies(int index)
    {
        this.shiftUpSectionIndecies(index, 1);
    }
    /// <summary>
    /// Adds count to every child section index at or above index. Shifting from 3 by 2 moves 3 and
    /// 4 to 5 and 6.
    /// </summary>
    public void shiftUpSectionIndecies(int index, int count)
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].GetSectionIndex() >= index)
            {
                child_track_elements[i].SetSectionIndex(child_track_elements[i].GetSectionIndex() + count);
            }
        }
    }
    public void shiftDownSectionIndecies(int index)
    {
        this.shiftDownSectionIndecies(index, 1);
    }
    /// <summary>
    /// Subtracts count from every child section index at or above index.
    /// </summary>
    public void shiftDownSectionIndecies(int index, int count)
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].GetSectionIndex() >= index)
            {
                child_track_elements[i].SetSectionIndex(child_track_elements[i].GetSectionIndex() - count);
            }
        }
    }
    /// <summary>
    /// Returns the child with index + 1. If there is none, it returns the child with index 0, and
    /// after that the first child found.
    /// </summary>
    public TrackSection getNextChildIndex(int index)
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        if (child_track_elements.Length == 0)
        {
            return null;
        }
        int new_index = index + 1;
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].GetSectionIndex() == new_index)
            {
                return child_track_elements[i];
            }
        }

        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].GetSectionIndex() == 0)
            {
                return child_track_elements[i];
            }
        }
        return child_track_elements[0];
    }
    /// <summary>
    /// Returns the child with index - 1. If there is none, it returns the child whose index equals
    /// the child count minus one, and after that the last child found.
    /// </summary>
    public TrackSection getPrevChildIndex(int index)
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        if (child_track_elements.Length == 0)
        {
            return null;
        }
        int new_index = index - 1;
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].GetSectionIndex() == new_index)
            {
                return child_track_elements[i];
            }
        }
        for (int i = 0; i < child_track_elements.Length; i++)
        {
            if (child_track_elements[i].GetSectionIndex() == child_track_elements.Length - 1)
            {
                return child_track_elements[i];
            }
        }
        return child_track_elements[child_track_elements.Length - 1];
    }
    /// <summary>
    /// Slots each child by its section index, so every index must lie between 0 and count - 1. Each
    /// section is then snapped to the one before it in index order, so positions follow on from
    /// section 0.
    /// </summary>
    public void snapAllChildren()
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        if (child_track_elements.Length <= 1)
        {
            return;
        }
        TrackSection[] child_track_elements_sorted = new TrackSection[child_track_elements.Length];

        for (int i = 0; i < child_track_elements.Length; i++)
        {
            child_track_elements_sorted[child_track_elements[i].GetSectionIndex()] = child_track_elements[i];
        }
        for (int i = 1; i < child_track_elements_sorted.Length; i++)
        {
            if (child_track_elements_sorted[i] == null)
            {
                Debug.LogWarning(" there are gaps in the track indecies " + i);
            }
            child_track_elements_sorted[i].snapToSection(child_track_elements_sorted[i - 1], false, this.snapping_error_);
        }
    }

    /// <summary>
    /// Compacts the section indices to 0 through n - 1 while keeping their order. Index values are
    /// scanned upwards, and each missing value lowers the offset applied to later ones. Indices {0,
    /// 2, 5} become 0, 1, 2. Only the first child holding a duplicated index is renumbered, and any
    /// child left unmatched is set to 0.
    /// </summary>
    public void SortTrackIndecies()
    {
        Debug.LogError("SortTrackIndecies ");
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        int index_found = 0; //currently found index
        int safety_offset_ = 0; //some indexes might be missing, since we are searching the range up to four times the length of the track we choose an negative offset to resort them
        int counter = 0;
        int[] newindecies = new int[child_track_elements.Length];
        for (int i = 0; i < child_track_elements.Length * 4; i++)
        {
            TrackSection found_section = null; //search track element containing currently seeked index
            for (uint j = 0; j < child_track_elements.Length; j++)
            {
                if (child_track_elements[j].GetSectionIndex() == index_found) //our track element was found
                {
                    newindecies[j] = child_track_elements[j].GetSectionIndex() + safety_offset_;
                    found_section = child_track_elements[j];
                    counter++;
                    break;
                }
            }
            if (found_section == null) //if the index was missing add an offset
            {
                safety_offset_--;
            }
            index_found++;
            if (counter >= child_track_elements.Length)
            { //already all indecies found
                break;
            }
        }

        for (uint i = 0; i < child_track_elements.Length; i++)
        {
            StaticDbg.__LOG(" " + i + " as " + newindecies[i]);
            child_track_elements[i].SetSectionIndex(newindecies[i]);
        }
    }
    /// <summary>
    /// Compares the first child's entry snap with the last child's exit snap, in child order rather
    /// than section order. The track counts as closed when they are less than 0.5 apart. Fewer than
    /// two children always reads as open.
    /// </summary>
    public bool IsClosed()
    {
        TrackSection[] child_track_elements = this.GetComponentsInChildren<TrackSection>();
        if (child_track_elements.Length <= 1)
        {
            return false;
        }

        TrackSection first = child_track_elements[0];
        TrackSection last = child_track_elements[child_track_elements.Length - 1];

        float mag = (first.getSnapPoint(false).position - last.getSnapPoint(true).position).magnitude;
        StaticDbg.__LOG("dist " + mag);
        if (mag < 0.5f)
        {
            return true;
        }
        return false;
    }
}
