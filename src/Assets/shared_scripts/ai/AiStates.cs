/*
 * Implements the concrete AI states that the controller's machine runs. On each update a state
 * writes the controller's target_DOT_ and returns a status based on its timers. The race state
 * derives the target from the schedule, while the pressing, coast, contend, mirror and shadow
 * states target the human's rate plus an offset proportional to the gap, clamped to
 * [delta_offset_min_, delta_offset_max_]. Caps on total_state_runtime_ hold until the state is
 * popped, while checks on sub_state_runtime_ restart whenever the state returns to the top.
 */
using UnityEngine; 

public class AiRaceState : AiBehaviorStateBase {

    private float pressing_cap_ = 3;

    public AiRaceState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        :base("AiRaceState", children, controller, branch_delegate)
    {      
    }

    protected override BehaviorStatus OnUpdateState()
    {
        this.controller_.target_DOT_ = this.controller_.getTargetDOTFromTime(this.controller_.target_time_seconds_, this.controller_.current_track_.total_race_distance_);
        // Under time priority the race state stays PENDING, so the car follows only the schedule
        // target.
        if (controller_.target_time_priority_)
        {
            return BehaviorStatus.PENDING;
        }

        // Otherwise it completes after its first update, and on the next frame the branch delegate
        // pushes coast or pressing.
        return BehaviorStatus.COMPLETE;
    }
}

public class AiStartLineState : AiBehaviorStateBase
{

    private float startline_cap_ = 3;
    public AiStartLineState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        : base("AiStartLineState", children, controller, branch_delegate)
    {
    }

    protected override BehaviorStatus OnUpdateState(){
        // At min_dot_ 0 this gives 1/55 ≈ 0.018 with the default weight, or 0.1 after
        // setTimePriority lowers the weight to 10.
        this.controller_.target_DOT_ = this.controller_.min_dot_ + (1f/this.controller_.target_delta_weight_);
        // After 3 s on the start line the state completes and the race state is pushed.
        if (sub_state_runtime_ > startline_cap_)
        {
            return BehaviorStatus.COMPLETE;
        }
        return BehaviorStatus.PENDING;
    }
}
public class AiPressingState : AiBehaviorStateBase{

    private float pressing_cap_ = 10; 
    private float contend_distance_ = 5;

    public AiPressingState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        :base("AiPressingState", children, controller, branch_delegate)
    {      
    }

    protected override BehaviorStatus OnUpdateState()
    {
        float delta_ = this.controller_.getHumanRaceDelta();
        // Example: delta 2 with weight 100 gives 200, which is clamped to 10 and added to the
        // human's rate.
        this.controller_.target_DOT_ = this.controller_.getHumanDot() + Mathf.Clamp(delta_ * this.controller_.delta_offset_weight_,this.controller_.delta_offset_min_, this.controller_.delta_offset_max_);
        // Coming within 5 units of the human completes the state, which pushes contend.
        if (Mathf.Abs(delta_) < contend_distance_)
        {
            return BehaviorStatus.COMPLETE;
        }

        // total_state_runtime_ is not reset when contend fails and pressing resumes. Once past 10
        // s, pressing therefore completes again right away and pushes contend again.
        return total_state_runtime_ > pressing_cap_ ? BehaviorStatus.COMPLETE : BehaviorStatus.PENDING;
    }
}

public class AiCoastState : AiBehaviorStateBase
{

    private float coast_cap_ = 3;  

    public AiCoastState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        : base("AiCoastState", children, controller, branch_delegate)
    {
    }

    protected override BehaviorStatus OnUpdateState()
    {
        float delta_ = this.controller_.getHumanRaceDelta();
        this.controller_.target_DOT_ = this.controller_.getHumanDot() + Mathf.Clamp(delta_ * this.controller_.delta_offset_weight_, this.controller_.delta_offset_min_, this.controller_.delta_offset_max_);
       
       // Coast has no children, so completing only logs, and the state remains on top with its
       // target still updated each frame.
       return total_state_runtime_ > coast_cap_ ? BehaviorStatus.COMPLETE : BehaviorStatus.PENDING;
    }
}

public class AiContendState : AiBehaviorStateBase
{
    private float contend_cap_ = 10;

    private float contend_loss_distance_ = 30f;
    private float switch_time_ = 3.0f;

    public AiContendState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        : base("AiContendState", children, controller, branch_delegate)
    {
    }

    protected override BehaviorStatus OnUpdateState()
    {
        float delta_ = this.controller_.getHumanRaceDelta();
        this.controller_.target_DOT_ = this.controller_.getHumanDot() + Mathf.Clamp(delta_ * this.controller_.delta_offset_weight_, this.controller_.delta_offset_min_, this.controller_.delta_offset_max_);
        // FAIL pops contend and resumes pressing. This happens when the gap exceeds 30 units or
        // contend has spent more than 10 s on top.
        if (Mathf.Abs(delta_) > contend_loss_distance_ || total_state_runtime_ >   contend_cap_) {
            return BehaviorStatus.FAIL;
        }
        
        // Every 3 s on top, contend completes and a random pick between shadow and mirror is
        // pushed.
        if (sub_state_runtime_ > switch_time_)
        {
            return BehaviorStatus.COMPLETE;
        }
        return BehaviorStatus.PENDING;
    }
}

public class AiMirrorState : AiBehaviorStateBase
{
    private float mirror_cap_ = 3;

    public AiMirrorState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        : base("AiMirrorState", children, controller, branch_delegate)
    {
    }

    protected override BehaviorStatus OnUpdateState()
    {
        float delta_ = this.controller_.getHumanRaceDelta();
        this.controller_.target_DOT_ = this.controller_.getHumanDot() + Mathf.Clamp(delta_ * this.controller_.delta_offset_weight_, this.controller_.delta_offset_min_, this.controller_.delta_offset_max_);

        int human_lane = this.controller_.getHumanLane();
        // Mirror asks for a lane change when the AI shares the human's lane, counting pending
        // changes.
        if (human_lane == AIController.getVehicleLaneWithPending(this.controller_.slot_vehicle_)){
            this.controller_.LaneChange_ = 1;
        }

        return total_state_runtime_ > mirror_cap_ ? BehaviorStatus.COMPLETE : BehaviorStatus.PENDING;
    }
}

public class AiShadowState : AiBehaviorStateBase
{
    private float shadow_cap_ = 3;

    public AiShadowState(AIController controller, AiBehaviorStateBase[] children, BranchDelegate branch_delegate)
        : base("AiShadowState", children, controller, branch_delegate)
    {
    }

    protected override BehaviorStatus OnUpdateState()
    {
        float delta_ = this.controller_.getHumanRaceDelta();
        this.controller_.target_DOT_ = this.controller_.getHumanDot() + Mathf.Clamp(delta_ * this.controller_.delta_offset_weight_, this.controller_.delta_offset_min_, this.controller_.delta_offset_max_);

        int human_lane = this.controller_.getHumanLane();
        // Shadow asks for a lane change when the AI's lane differs from the human's lane.
        if (human_lane != AIController.getVehicleLaneWithPending(this.controller_.slot_vehicle_))
        {
            this.controller_.LaneChange_ = 1;
        }

        return total_state_runtime_ > shadow_cap_ ? BehaviorStatus.COMPLETE : BehaviorStatus.PENDING; 
       
    }
}
