using UnityEngine;

/// <summary>
/// Addresses one control point by section, lane and point index, with a direction flag that swaps
/// next and previous.
/// </summary>
public class IndexedLanePosition{
  public IndexedLanePosition(){}//empty Constructor
  public IndexedLanePosition(bool forward_movement){
    forward_movement_=forward_movement;
  }
  public TrackSection track_section_;
  public LaneControlPoint control_point_;
  public int current_lane_index_;
  public int section_cp_index_;
  public bool forward_movement_=true;//variable indicates whether this item is intended for forward movement. It is needed for easy switching between next and prev relative to the movement direction
  //initialize the indexed lane position
  public void fillTrackSectionInfo(TrackSection track_section, int current_lane_index,int section_cp_index){
    // Steps down by 2 while the index is more than one past the end, otherwise by 1; e.g. 3 lanes
    // and index 6 give 4, then 2.
    while(current_lane_index>=track_section.track_section_lanes_.Length){
      current_lane_index-=(current_lane_index>track_section.track_section_lanes_.Length)?2:1;
    }
    // A negative input index ends up here as lane 0.
    current_lane_index=Mathf.Max(0,current_lane_index);//clamp lane_index at 0. Vehicles with negative lane indicies are not supported

    // -1 selects the last control point of the chosen lane.
    if(section_cp_index==-1)
      section_cp_index_=track_section.track_section_lanes_[current_lane_index].lane_control_points_.Length-1;
    else
      section_cp_index_=section_cp_index;
    track_section_=track_section;
    current_lane_index_=current_lane_index;
    control_point_=track_section.track_section_lanes_[current_lane_index].lane_control_points_[section_cp_index_];
  }
  public void fillTrackSectionInfo(IndexedLanePosition position){
    section_cp_index_=position.section_cp_index_;
    track_section_=position.track_section_;
    control_point_=position.control_point_;
    current_lane_index_=position.current_lane_index_;
    forward_movement_=position.forward_movement_;
  }
  /// <summary>
  /// Relative to the movement direction: when moving backwards, next means a lower point index.
  /// </summary>
  public bool trackSectionHasNextCPInLane(){
    if(forward_movement_)
      return HasNextCPInLane();
    return HasPrevCPInLane();
  }
  public bool trackSectionHasPrevCPInLane(){
    if(forward_movement_)
      return HasPrevCPInLane();
    return HasNextCPInLane();
  }
  //checks whether there is another lane_control point in the lane of the track
  public bool HasNextCPInLane(){
    if(track_section_.track_section_lanes_.Length<=current_lane_index_){
      Debug.LogError("current_lane_index_ out of range "+current_lane_index_+" of "+track_section_.track_section_lanes_.Length);
    }
    return (track_section_.track_section_lanes_[current_lane_index_].lane_control_points_.Length>section_cp_index_+1);
  }
  private bool HasPrevCPInLane(){
    return (section_cp_index_>0);
  }
  //query the movement direction
  public int getMovementDir(){
    return forward_movement_?1:-1;
  }
  //get the control point position for transform data processing
  public Vector3 getControlPointPosition(){
    return track_section_.track_section_lanes_[current_lane_index_].lane_control_points_[section_cp_index_].getPos();
  }
  public LaneControlPoint getControlPoint(){
    return track_section_.track_section_lanes_[current_lane_index_].lane_control_points_[section_cp_index_];
  }
  /// <summary>
  /// Each control point stands for an equal share of the section; e.g. a section of length 12 with
  /// 4 points puts point 2 at 6 past the section start.
  /// </summary>
  public float getDistanceInRace(){//distance indexed by current section indecies
    float segment_distance_=track_section_.track_section_type_.track_section_distance_/track_section_.track_section_lanes_[current_lane_index_].lane_control_points_.Length;
    return track_section_.section_distance_in_race_+segment_distance_*section_cp_index_;
  }
}

public class RegisteredSlotVehicle:CustomMonoBehaviour {
  //parent slot vehicle and fast access for referencing transform and rigidbody
  public SlotVehicle slot_vehicle_;
  /// <summary>
  /// Slots are previous, current, next and last control point, in that order, as read by the
  /// getters below.
  /// </summary>
  public IndexedLanePosition[] current_lane_items_=new IndexedLanePosition[4];
  public bool current_laneitems_valid_;
  public bool fixed_position_;//a bool indicating whether the position is fixed or constant
  //race process data
  public int current_lap_;
  public float current_race_distance_;
  public float race_distance_velocity_;
  public float last_factor_;//the last factor of the cp movement
  public Vector3 last_projected_sample_point_=Vector3.zero;
  //all the race evaluation helper stuff placed here
  public GuideMode guide_mode_;
  public int cached_Unclamped_lane_index_;
  //validity checks, necessary object references for race logic
  public bool hasValidVehicle(){
    return slot_vehicle_!=null &&//slot vehicle is not null
    slot_vehicle_.guided_rigid_body_!=null &&
    slot_vehicle_.guided_rigid_body_transform_!=null;
  }
  //initialize/reinit of the track cps did just get replaces (for example track scrolling)
  public void setupVehicleTrackIndecies(){
    current_lane_items_[0]=new IndexedLanePosition(slot_vehicle_.track_forward_);
    current_lane_items_[1]=new IndexedLanePosition(slot_vehicle_.track_forward_);
    current_lane_items_[2]=new IndexedLanePosition(slot_vehicle_.track_forward_);
    current_lane_items_[3]=new IndexedLanePosition(slot_vehicle_.track_forward_);
  }
  public TrackSectionLane getCurrentLane(){
    return current_lane_items_[1].track_section_.track_section_lanes_[current_lane_items_[1].current_lane_index_];
  }
  public LaneControlPoint getCurrentLanePosition(){//current lap, track  forward adapted control point
    return current_lane_items_[1].control_point_;
  }
  public LaneControlPoint getNextLanePosition(){//current lap, track  forward adapted control point
    return current_lane_items_[2].control_point_;
  }
  public LaneControlPoint getLastLanePosition(){//current lap, track  forward adapted control point
    return current_lane_items_[3].control_point_;
  }
  public LaneControlPoint getPrevLanePosition(){//current lap, track  forward adapted control point
    return current_lane_items_[0].control_point_;
  }

 
  //function for progress update in the race
  public void updateRaceDistance(float total_race_distance){
    if(!current_laneitems_valid_) return;
    float last_race_distance=current_race_distance_;
    float new_race_distance=getindexDistance(total_race_distance)+getCurrentSegmentDistance();
    // Velocity is in race distance per millisecond of frame time.
    race_distance_velocity_=(new_race_distance-last_race_distance)/(Time.deltaTime*1000.0f);
    // Clamped to at least 0.1, so progress never reads as zero or negative.
    current_race_distance_=Mathf.Max(0.1f,new_race_distance);
  }
  public float getindexDistance(float total_race_distance){
    // When moving backwards, distance counts from the race end: the total minus the section's
    // start.
    return (current_lane_items_[1].forward_movement_)?current_lane_items_[1].track_section_.section_distance_in_race_:total_race_distance-current_lane_items_[1].track_section_.section_distance_in_race_;
  }
  public float getTotalSegmentDistance(){
    return current_lane_items_[1].track_section_.track_section_type_.track_section_distance_;
  }
  public float getCurrentSegmentDistance(){
    float segment_count_=current_lane_items_[1].track_section_.track_section_lanes_[current_lane_items_[1].current_lane_index_].lane_control_points_.Length;
    float segment_distance_=getTotalSegmentDistance()/segment_count_;
    // When moving backwards, the point index counts from the section's far end; e.g. 4 points at
    // index 1 give a factor of 3.
    int segment_factor_=(current_lane_items_[1].forward_movement_)?current_lane_items_[1].section_cp_index_:(int)segment_count_-current_lane_items_[1].section_cp_index_;
    // last_factor_ adds the share of the current segment already covered.
    return segment_distance_*segment_factor_+segment_distance_*last_factor_;
  }
  public TrackSection CurrentTrackSection(){
    return current_lane_items_[1].track_section_;
  }
}
