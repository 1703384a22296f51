/*
 * Drives an AI slot car each frame by setting its on/off go_factor_, its cornering assist and its
 * lane changes. OnSetPlayer builds a tree of behavior states: start line, then race, then coast or
 * pressing, with pressing leading to contend and then shadow or mirror. Each Update runs that
 * machine, and the active state writes target_DOT_ into this controller. Update compares
 * target_DOT_ with current_DOT_, a smoothed copy of the vehicle's race_distance_velocity_, to get
 * a band factor that shortens or lengthens the braking distance before corners. The car also stops
 * whenever a qualifying vehicle ahead in its lane is inside the safety distance. The human helpers
 * find the first non-AI vehicle in closest_vehicles_ and report its gap, rate, lane and pace to
 * the states.
 */
using System;
using System.Linq;
using UnityEngine; 


// CLASS SUMMARY : 
public class AIController : PlayerController
{ 
    // Accessors/Components / CPU Cached
	private float current_distance;
	/// <summary>
	/// Allocated once, on first use, with one slot per registered vehicle, then refilled and
	/// ordered by the track every frame. getmainPlayer and getClosestVehicleAndDot walk it in that
	/// order.
	/// </summary>
	public SlotVehicle[] closest_vehicles_;
    private AiBehaviorStateMachine behavior_;
    public Track current_track_;
    public RegisteredSlotVehicle current_track_vehicle_;
    public SlotVehicle slot_vehicle_;
	
    // Exposed / Driving Factors
    public float target_time_seconds_ = 100f; 
    public float target_delta_weight_ = 55;
    public float delta_offset_weight_ = 100;
    public float delta_offset_min_ = -10f;
    public float delta_offset_max_ = 10f;
    public float max_go_factor_ = 1.0f;
    public float go_factor_;
    public float target_DOT_ = 1.0f;
    public float max_dot_ = 9999.0f;
    /// <summary>
    /// Written by the mirror and shadow states through LaneChange_. Update starts a lane change
    /// while it is nonzero, and a positive value requests StartLaneChange(true).
    /// </summary>
    private float lane_change_ = 0f;
	public bool target_time_priority_ = false;
	private float lane_change_cooldown_ = 0.0f;

    // target stuff
    public float current_DOT_ = 0;
    /// <summary>
    /// Velocity state that SmoothDamp carries between calls, so it must persist for the smoothing
    /// to stay continuous.
    /// </summary>
    private float current_DOT_vel = 0;
    public float current_DOT_dmp_t;
    public float min_dot_ = 0;
    public string CurrentState = "none";
    /// <summary>
    /// Multiplied by current speed and clamped to [min_safty, max_safty]. Speed 30 gives 9.9 and
    /// stays 9.9, while speed 5 gives 1.65 and is raised to 4.
    /// </summary>
    public float safty_distance_ = 0.33f; 
    /// <summary>
    /// Scales each vehicle's velocity when projecting positions in getClosestVehicleAndDot. At 0
    /// the projected positions equal the current race distances.
    /// </summary>
    private float safty_time_ = 0.0f;
    public float min_safty = 4f;
    public float max_safty = 60f;
    public float id_low_dot_target_factor_cap_ = 0.1f;
    public float id_high_dot_target_factor_cap_ = 0.5f;

    // RUBBER BAND
    public float player_rand_seed_ = 0;
    public float stopping_distance_min_ = 0;
    public float stopping_distance_max_ = 15;
    public float under_factor_min_ = 1f;
    public float under_factor_max_ = 0.5f;
    public float current_band_factor_ = 0;
    public bool crash_test_enabled_ = false;
   
    public bool test_crash_ok = false;

    /// <summary>
    /// Reads everything through this.player_, not through OnSetPlayer's parameter. Update calls it
    /// again and skips the frame while any of these references is null.
    /// </summary>
    private void getVehicleComponents()
    {
        this.slot_vehicle_ = player_.vehicle_;
        this.current_track_ = this.slot_vehicle_.getTrack();
        this.current_track_vehicle_ = this.slot_vehicle_.getRegisteredSlotVehicle();
    }

    // Accessors/:
    public float GoFactor { get { return this.go_factor_; } set { go_factor_ = value; } }
    public float LaneChange_ { get { return this.lane_change_; } set { this.lane_change_ = value; } }

	/// <summary>
	/// Behavior State Variables
	/// </summary>
    private AiMirrorState mirror_state_ = null;
    private AiShadowState shadow_state_ = null;
    private AiContendState contend_state_ = null;
    private AiPressingState pressing_state_ = null;
    private AiCoastState coast_state_ = null;
    private AiRaceState race_state = null;
    private AiStartLineState start_line_state_ = null;

    /// <summary>
    /// Children are built before their parents because each parent's array holds references to
    /// already-built child instances. The deepest path is start line, race, pressing, contend,
    /// shadow or mirror, which is exactly 5 states and fills the depth-5 stack.
    /// </summary>
    private void setupStateMachine()
    {

        mirror_state_ = new AiMirrorState(this, null, null);
        shadow_state_ = new AiShadowState(this, null, null);
        contend_state_ = new AiContendState(this, new AiBehaviorStateBase[] { shadow_state_, mirror_state_ }, null);
        pressing_state_ = new AiPressingState(this, new AiBehaviorStateBase[] { contend_state_ }, null);
        coast_state_ = new AiCoastState(this, null, null);
        race_state = new AiRaceState(this, new AiBehaviorStateBase[] { coast_state_, pressing_state_ }, AiBehaviorStateBaseBranch);
        start_line_state_ = new AiStartLineState(this, new AiBehaviorStateBase[] { race_state }, null);

        AiBehaviorStateBase start_state = start_line_state_;
       // Choose Start state here.
       

        this.behavior_ = new AiBehaviorStateMachine(5, start_state);

    }

    public int cached_id = 0;
    /// <summary>
    /// options_[0] is coast_state_ and options_[1] is pressing_state_. A negative delta means the
    /// human is behind, which selects coast. When there is no human, the delta is 0 and pressing is
    /// chosen. The method still indexes both entries after logging an error.
    /// </summary>
    private AiBehaviorStateBase AiBehaviorStateBaseBranch(AiBehaviorStateBase state, ref AiBehaviorStateBase[] options_)
    {
        if (options_.Length != 2)
        {
            Debug.LogError("contendCoastPressRoll : Something Wrong here! two branches presumed");
        }
     return getHumanRaceDelta() < 0 ? options_[0] : options_[1];
    }

    /// <summary>
    /// The Random seed is reset from a random draw. player_rand_seed_, in [0,
    /// target_time_seconds_], shifts each AI's position along its profile's race_mod_curve_.
    /// </summary>
    public override void OnSetPlayer(Player player)
    {
        this.getVehicleComponents();       
        player.vehicle_.isAIControlled = true;
        this.setupStateMachine(); 
        UnityEngine.Random.seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        player_rand_seed_ = target_time_seconds_ * UnityEngine.Random.Range(0.0f, 1.0f);
    }

    /// <summary>
    /// ID 1 turns on time priority and leaves the timing fields as they are. ID 2 multiplies target
    /// time by 1.3 and caps max_dot_ at distance/time/1000 × 0.5. Any other ID multiplies by 1.2
    /// and uses 0.9. For example, 2000 distance and 100 s with ID 2 give 130 s and max_dot_ ≈
    /// 0.0077. Each call multiplies the target time again, and current_track_ must already be set.
    /// </summary>
    public void setTimePriority(int b_set_id)
    {
        this.target_time_priority_ = b_set_id == 1;         
        this.max_go_factor_ = 1.3f;
        if (target_time_priority_)
        {
            this.max_go_factor_ = 1.0f;
        }
        cached_id = b_set_id;
        this.min_dot_ = 0;

        if (!target_time_priority_)
        {
            if (b_set_id == 2)
            {   // Increase total_time? to give ai a fighting chance. 
                target_time_seconds_ = target_time_seconds_ * 1.3f;
                max_dot_ = (current_track_.total_race_distance_ / target_time_seconds_/1000f) * id_high_dot_target_factor_cap_;
            } else {
                target_time_seconds_ = target_time_seconds_ * 1.2f;
                max_dot_ = (current_track_.total_race_distance_ / target_time_seconds_ / 1000f) * 0.9f;
            }
        }

        if (!target_time_priority_)
        {
            this.target_delta_weight_ = 10f;
            this.delta_offset_weight_ = 1.0f;
        }

        this.current_DOT_ = 0f;
    }

    /// <summary>
    /// Sets the vehicle's throttle to zero, so the car stops once its controller is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        if (player_ == null || player_.vehicle_ == null)
            return;
        player_.vehicle_.go_factor_ = 0f;
    }

    // This is the AI main function to be updated during playe controller's update.
    public override void Update()
    {
        // Skips paused frames. Later code divides by deltaTime in getHumanDot and
        // getClosestVehicleAndDot.
        if (UnityEngine.Time.deltaTime == 0.0f)
            return;

        // Note : We need accessors to Live Data components attached to the vehicle... 
        // should check this only if needed
        if (this.player_ == null ||	this.slot_vehicle_ == null || this.current_track_vehicle_ == null)
        {
            this.getVehicleComponents();
            // just wait for the next update.
            return;
        }

        if (UnityEngine.Time.deltaTime == 0.0f)
            return;

        // Sorting comes before the state machine because the states' human helpers and the safety
        // check both read closest_vehicles_.
        this.SortClosestVehicles();
        this.go_factor_ = 1f;

        this.updateCurrentDOT();
        this.behavior_.UpdateStateMachine();
        CurrentState = behavior_.getCurrentState().GetStateName();

        if (player_.attached_profile_ != null && (!target_time_priority_))
        {
            // Runs after the machine has written a fresh target_DOT_ this frame. It multiplies
            // that target by (1 + curve value) / 100. AiProfile's default curve is constant 1,
            // which gives a factor of 0.02. The curve input is (total time + seed) /
            // race_mod_frequency_.
            target_DOT_ *= (1.0f + player_.attached_profile_.race_mod_curve_.Evaluate(((player_.getTotalTime() + player_rand_seed_) / player_.attached_profile_.race_mod_frequency_)))/100f;
        }

        float current_safty_distance_ = Mathf.Clamp(slot_vehicle_.current_speed_ * safty_distance_, min_safty, max_safty);
        float closest_vehicle_distance_ = 0f;
        float closest_vehicle_dot_ = 0f;
        // Uses lane item 1's lane index. Stationary vehicles are ignored except while the
        // start-line state is on top, where they still count as obstacles.
        getClosestVehicleAndDot(this.slot_vehicle_.getRegisteredSlotVehicle().current_lane_items_[1].current_lane_index_, ref closest_vehicle_distance_,
            ref closest_vehicle_dot_, current_safty_distance_, this.behavior_.getCurrentState() != this.start_line_state_);

        // -1 means no close vehicle; 0 forces should_stop_ below.
        float vehicle_stop_factor = -1;
        if (closest_vehicle_distance_ < current_safty_distance_)
        {
            vehicle_stop_factor = 0.0f;
        }

        // Keep it a valid number. 
        float after_factor_dot = this.target_DOT_;
        after_factor_dot = Mathf.Clamp(after_factor_dot, min_dot_, max_dot_);

        TrackSection current_section = this.slot_vehicle_.reg_vehicle_.current_lane_items_[1].track_section_;
        TrackSection next_corner = this.slot_vehicle_.reg_vehicle_.current_lane_items_[1].track_section_.next_corner_;
        // Distance to the next corner is the section's stored distance plus the section length
        // scaled by the vehicle's last_factor_.
        float distance_to_next_corner_ = current_section.distance_to_next_corner_ + current_section.getSectionType().track_section_distance_ * this.slot_vehicle_.reg_vehicle_.last_factor_;
        // The corner angle is divided by the track's maximum angle and scaled by handling, then
        // clamped to 0..1 and mapped through evaluateSpeedAngle. The result is floored at 0.0001.
        float sec_factor = Mathf.Max(0.0001f, this.slot_vehicle_.vehicle_params_.evaluateSpeedAngle( Mathf.Clamp01((current_section.corner_factor_ / this.slot_vehicle_.track_.max_element_delta_angle_) * this.slot_vehicle_.vehicle_params_.getHandlingFactor())));

        // Example: weight 10, target 0.05 and current 0.02 give band 0.8. That makes the stopping
        // distance Lerp(15, 0, 0.8) = 3 and the under factor Lerp(0.5, 1, 0.8) = 0.9. Falling
        // behind the target therefore brakes later, and running ahead of it brakes earlier and
        // harder.
        current_band_factor_ = Mathf.Clamp01(0.5f + ((after_factor_dot - current_DOT_) * this.target_delta_weight_));
        float current_stopping_distance_ = Mathf.Lerp(stopping_distance_max_, stopping_distance_min_, current_band_factor_);
        float under_factor_ = Mathf.Lerp(under_factor_max_, under_factor_min_, current_band_factor_); 
       
        // The under factor only tightens corners whose allowed speed factor is below 1.
        if (sec_factor < 1)
        {
            sec_factor *= (under_factor_);
        }
        // The car stops if a vehicle is inside the safety distance, or if it is within stopping
        // distance of a corner while its speed_factor_ exceeds the corner's allowed factor.
        bool should_stop_ = (vehicle_stop_factor >= 0f || ((distance_to_next_corner_ < current_stopping_distance_) && sec_factor < this.slot_vehicle_.speed_factor_));

        // When test_crash_ok is set in getTargetDOTFromTime, this mode ignores every stop
        // condition and turns cornering assist off.
        if (this.crash_test_enabled_)
        {
            this.slot_vehicle_.go_factor_ = !should_stop_ || this.test_crash_ok ? 1 : 0;
            this.slot_vehicle_.isCorneringAssistActive = !this.test_crash_ok;
        }
        else
        {
            this.slot_vehicle_.go_factor_ = ! should_stop_  ? 1 : 0;
            // Cornering assist turns off only outside time priority, for IDs other than 3, and
            // while the car is moving faster than its target.
            if(!target_time_priority_ && cached_id != 3 && target_DOT_ - current_DOT_ < 0){

                this.slot_vehicle_.isCorneringAssistActive = false;
            }else{

                this.slot_vehicle_.isCorneringAssistActive = true;
            }
        }      
       
         // A requested change starts once the cooldown has expired and no change is pending, and
         // it then resets the cooldown to 4 s. The cooldown only counts down on frames that take
         // the else branch.
         if (lane_change_cooldown_ < 0f || this.slot_vehicle_.lane_change_pending_ != 0)
         {
             if (lane_change_ != 0 && this.slot_vehicle_.lane_change_pending_ == 0)
             {
                 player_.vehicle_.StartLaneChange(lane_change_ > 0 ? true : false);
                 lane_change_cooldown_ = 4;
             }
         } else {
            lane_change_cooldown_ -= UnityEngine.Time.deltaTime;
        }
    }

    private void updateCurrentDOT()
    {
        this.current_DOT_ = Mathf.SmoothDamp(this.current_DOT_, this.slot_vehicle_.getRegisteredSlotVehicle().race_distance_velocity_, ref this.current_DOT_vel, current_DOT_dmp_t);
    }

	/// <summary>
	/// Sort the Closest 1/2 Vehicles (Or whatever is defined by 'get_closest') and stores in 'closest_vehicles_'
	/// </summary>
    private void SortClosestVehicles()
    {
        if(this.closest_vehicles_ == null ){
            this.closest_vehicles_ = new SlotVehicle[ player_.vehicle_.getTrack().registered_vehicles_.Length];
        }

        this.current_track_.fillRegisteredVehicles(ref this.closest_vehicles_);

        // find this vehicle's current distance - so it doesn't get included in calculations. 
        this.current_distance = this.current_track_vehicle_.current_race_distance_;
        // Passes this vehicle's own race distance so the track can order the other vehicles
        // relative to it.
        this.current_track_.getClosestVehicles(this.current_distance, ref this.closest_vehicles_, false);
    }

    /// <summary>
    /// Example: distance 2000, time 100 and lap time 10 give a predicted distance of 200. At 180,
    /// res is 0.2, res × weight 100 = 20 is clamped to 10, and the method returns 20 × 10 = 200.
    /// When the car is exactly on schedule, mod is 0 and the target is 0.
    /// </summary>
    public float getTargetDOTFromTime(float target_time, float total_distance)
    {
        float predicted_distance = this.player_.getCurrentLapTime() * (total_distance / target_time);
        float current_race_distance = slot_vehicle_.getRegisteredSlotVehicle().current_race_distance_;
        float res = (predicted_distance - current_race_distance) / target_time;
        float why_slow_ok = total_distance / target_time; // This the ideal dot target...
        // Computes how many seconds the car is ahead of schedule at the ideal rate. Being 30 units
        // ahead of 2000 over 100 s is 1.5 s, which exceeds the limit of 1 when time priority is
        // off.
        test_crash_ok = ((current_race_distance - predicted_distance) / total_distance) * target_time > (this.target_time_priority_ ? 3 : 1);
        float mod = Mathf.Clamp(res * delta_offset_weight_, delta_offset_min_, delta_offset_max_);
       
        return why_slow_ok * mod; // smaller number means slower otherwise. 
    }

    public float getTargetDOTFromDistance(float target_distance, float dot)
    {
        return dot * target_distance;
    }

    /// <summary>
    /// Returns the first vehicle in closest_vehicles_ order that is not AI-controlled, or null if
    /// there is none.
    /// </summary>
    private SlotVehicle getmainPlayer()
    {
        for (uint i = 0; i < this.closest_vehicles_.Length; i++)
        {
            if (!this.closest_vehicles_[i].isAIControlled)
            {
                return this.closest_vehicles_[i];
            }
        }

        return null;
    }

	public float getHumanRaceDelta()
	{
		 Track track = this.player_.vehicle_.getTrack();
		 SlotVehicle human = this.getmainPlayer();
		 if (human == null)
		 {
			return 0f;
		 }

		 // Each total is laps × lap length plus the offset within the lap. With length 1000, AI at
		 // lap 2 offset 100 (2100) and human at lap 2 offset 300 (2300) give delta 200, and a
		 // positive delta means the human is ahead.
		 float this_race_distance = track.total_race_distance_ * slot_vehicle_.getRegisteredSlotVehicle().current_lap_ + track.getOffsetRaceDistance(slot_vehicle_.getRegisteredSlotVehicle());
		 float human_race_distance = track.total_race_distance_ * human.getRegisteredSlotVehicle().current_lap_ + track.getOffsetRaceDistance(human.getRegisteredSlotVehicle());
		 float delta = human_race_distance - this_race_distance;
		 return delta;
	}

	public float getHumanDot()
	{
		Track track = this.player_.vehicle_.getTrack();
		SlotVehicle human = this.getmainPlayer();
		// The fallback applies when no human exists, is not attached, or is not moving forward.
		if (human == null || human.current_state_ != CarState.ATTACHED || human.getRegisteredSlotVehicle().race_distance_velocity_ <= 0)
		{
			//if there's no human racer, than AI vehicles use a standardized dot
			return this.current_DOT_ * 1.3f;
		}

		Player mainplayer = SingletonManager.PlayerManager.getPlayerByVehicle(human);

		//weird hack to ensure were using wrapped distance and not delta distances.
	    return human.getRegisteredSlotVehicle().race_distance_velocity_ * (1f / UnityEngine.Time.deltaTime);
	}

	/// <summary>
	/// gets the human laneindex.
	/// </summary>
	/// <returns>The lane index as an INT.</returns>
	public int getHumanLane()
	{
		Track track = this.player_.vehicle_.getTrack();
		SlotVehicle human = this.getmainPlayer();
		if (human == null)
		{
			return 0;
		}

		return getVehicleLaneWithPending(human);
	}
	//getVehicle lane CAN NOT INFER BETWEEN mid lane pending and wantinga also it cant interpret the DIR of the lane change. 
    public static int getVehicleLaneWithPending(SlotVehicle target_vehicle)
	{
		int ai_lane = target_vehicle.getRegisteredSlotVehicle().current_lane_items_[0].current_lane_index_;
		if (target_vehicle.lane_change_pending_ != 0)
		{
			// A pending change flips the lane through |lane − 1|: 0 becomes 1, 1 becomes 0, and 2
			// becomes 1.
			ai_lane = Mathf.Abs(ai_lane - 1);
		}
		return ai_lane;
	}

	public float getHumanPace()
	{
		Track track = this.player_.vehicle_.getTrack();
		SlotVehicle human = this.getmainPlayer();
		if (human == null)
		{
			return 0f;
		}

		Player human_player = SingletonManager.PlayerManager.getPlayerByVehicle(human);
		//.. pace = player lap time DIVIDED BY distance to complete lap * total lap distance
		float human_pace = human_player.getCurrentLapTime() / human.getRegisteredSlotVehicle().current_race_distance_ * track.total_race_distance_;

		return human_pace;
	}

    /// <summary>
    /// Scans in sorted order and returns the first qualifying vehicle that is ahead (this_delta
    /// &gt; 0) and inside the safety distance. A qualifying vehicle is in the same lane, attached,
    /// moving unless stationary cars are allowed, active, not AI under time priority, and has no
    /// ghost timer running. With no match, the distance is set to 100000 and the rate to this car's
    /// current_DOT_.
    /// </summary>
    public void getClosestVehicleAndDot(int lane_index, ref float closest_vehicle_distance_, ref float closest_vehicle_dot_, float current_safty_distance_, bool ignore_zero_speed_)
    {
        float current_distance_with_safty = current_track_vehicle_.current_race_distance_ + (current_track_vehicle_.race_distance_velocity_ * safty_time_);
        for (uint i = 0; i < this.closest_vehicles_.Length; i++)
        {
            SlotVehicle close_vehicle = this.closest_vehicles_[i];
            if (
                lane_index == close_vehicle.getRegisteredSlotVehicle().current_lane_items_[1].current_lane_index_ &&
                close_vehicle.current_state_ == CarState.ATTACHED &&
                (!ignore_zero_speed_ || close_vehicle.speed_factor_ > 0) &&
                close_vehicle.gameObject.activeSelf&&
                !(target_time_priority_ && close_vehicle.isAIControlled) &&
                close_vehicle.getGhostTimer() <= 0
                )
            {
                float this_delta = Track.getSmallestDeltaWrapped(this.current_track_vehicle_.current_race_distance_, 
                        close_vehicle.getRegisteredSlotVehicle().current_race_distance_, 
                        close_vehicle.getTrack().total_race_distance_, true);

                float safty_delta = Track.getSmallestDeltaWrapped(current_distance_with_safty, 
                    close_vehicle.getRegisteredSlotVehicle().current_race_distance_ + (close_vehicle.getRegisteredSlotVehicle().race_distance_velocity_ * safty_time_) 
                    , close_vehicle.getTrack().total_race_distance_, true);
                // Only the lower bound has an effect here, so the delta is at least 0.1.
                safty_delta = Mathf.Clamp(safty_delta, .1f, safty_delta);

                if (this_delta > 0 && safty_delta < current_safty_distance_)
                {
                    closest_vehicle_dot_ = close_vehicle.getRegisteredSlotVehicle().race_distance_velocity_ * (1f/UnityEngine.Time.deltaTime); //Weird this messes up the delta, cuzz its not in the same unit...
                    closest_vehicle_distance_ = safty_delta;
                    return;
                }

            }
        }


        closest_vehicle_dot_ = this.current_DOT_;
        closest_vehicle_distance_ = 100000;
    }

}
