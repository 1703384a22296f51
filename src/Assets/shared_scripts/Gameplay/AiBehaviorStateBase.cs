/*
 * Implements a stack-based behavior state machine for AI drivers. AiBehaviorStateBase gives each
 * state runtime timers, lifecycle hooks and a rule for choosing a child state. StateCmd holds one
 * pending push or pop, and AiBehaviorStateMachine applies that command at the start of each update
 * before it updates the top state. A state that returns COMPLETE queues a push of the child it
 * resolves and stays paused underneath; FAIL queues a pop that resumes the state below. The
 * constructor only queues the root, so the stack stays empty until the first UpdateStateMachine
 * call pushes it.
 */
using System;
using System.Collections.Generic; 
using UnityEngine; 

public abstract class AiBehaviorStateBase{ 
    protected AIController controller_;

    private string state_name_ = "AiBehaviorState";
    private BranchDelegate branch_delegate_ = null;
    private AiBehaviorStateBase[] child_states_ = null; 

    /// <summary>
    /// Reset only by ExitState, so it keeps counting across pause and resume and measures time
    /// spent on top of the stack until the state is popped.
    /// </summary>
    protected float total_state_runtime_ = 0; 
    /// <summary>
    /// Reset by EnterState, PauseState and ResumeState, so it measures time since the state last
    /// became the top.
    /// </summary>
    protected float sub_state_runtime_ = 0; 

    public AiBehaviorStateBase(string state_name,AiBehaviorStateBase[] children, AIController controller, BranchDelegate branch_delegate)
    {
        this.controller_ = controller;
        this.state_name_ = state_name;
        this.child_states_ = children;
        if (branch_delegate != null)
        {
            this.branch_delegate_ += branch_delegate;
        }
    }

    public BehaviorStatus UpdateState(){ 
        this.sub_state_runtime_ += UnityEngine.Time.deltaTime;
        this.total_state_runtime_ += UnityEngine.Time.deltaTime;  
        return this.OnUpdateState(); 
    } 

    public BehaviorStatus ExitState()
    {
        this.total_state_runtime_ = 0;
        return this.OnExitState();
    }

    public BehaviorStatus EnterState()
    {
        this.sub_state_runtime_ = 0;
        return this.OnEnterState();
    }

    public BehaviorStatus PauseState()
    {
        this.sub_state_runtime_ = 0;
        return this.OnPauseState();
    }
    public BehaviorStatus ResumeState()
    {
        this.sub_state_runtime_ = 0;
        return this.OnResumeState();
    }

    /// <summary>
    /// Returns null when there are no children. Otherwise the branch delegate decides, and without
    /// a delegate a child is picked at random.
    /// </summary>
    public AiBehaviorStateBase ResolveState()
    {
        if (this.child_states_ == null || child_states_.Length <= 0) {
            return null;
        }

        if (branch_delegate_ != null){
            return branch_delegate_(this, ref child_states_ );
        }

        // Random.Range with ints excludes the upper bound. With 2 children it yields 0..19, and %
        // 2 maps ten of those values to each index.
        return child_states_[UnityEngine.Random.Range(0, child_states_.Length *10) % child_states_.Length];
    }

    public string GetStateName() {
        return state_name_;
    }
       
    /// <summary>
    /// The default hooks report COMPLETE, so a state that does not override OnUpdateState resolves
    /// to a child on its first update.
    /// </summary>
    protected virtual BehaviorStatus OnUpdateState()
    { 
        return BehaviorStatus.COMPLETE; 
    }

    protected virtual BehaviorStatus OnEnterState()
    {
        return BehaviorStatus.COMPLETE;
    }

    protected virtual BehaviorStatus OnExitState()
    {
        return BehaviorStatus.COMPLETE;
    }

    protected virtual BehaviorStatus OnResumeState()
    {
        return BehaviorStatus.COMPLETE;
    }

    protected virtual BehaviorStatus OnPauseState()
    {
        return BehaviorStatus.COMPLETE;
    }
}

//simple struct
public struct StateCmd
{
    public StateCmdId  comand_id_;
    public AiBehaviorStateBase pending_state_;

    /// <summary>
    /// Overwrites any command already queued, so only the latest command survives until the machine
    /// resolves it.
    /// </summary>
    public void PushState(AiBehaviorStateBase state)
    {        
        this.comand_id_ = StateCmdId.PUSH_STATE;
        this.pending_state_ = state;
    }

    public void PopState()
    {
        this.comand_id_ = StateCmdId.POP_STATE_;
    }

    public void ClearComand()
    {
        this.comand_id_ = StateCmdId.NONE;
        this.pending_state_ = null;
    }
    
}



// A stack of potential states with a restricted path memory.
public class AiBehaviorStateMachine{
    
    /// <summary>
    /// Index of the top state; -1 means the stack is empty.
    /// </summary>
    private int stack_it_ = -1; 
    private AiBehaviorStateBase[] state_stack_;
    /// <summary>
    /// This is a struct field, so PushState, PopState and ClearComand called on it change the
    /// stored value directly.
    /// </summary>
    private StateCmd pending_stack_cmd_;
   
   
    public AiBehaviorStateMachine(uint max_depth, AiBehaviorStateBase root_state_)
    {     
        this.state_stack_ = new AiBehaviorStateBase[max_depth];
        this.pending_stack_cmd_.PushState(root_state_);
    }

    /// <summary>
    /// The pending command is applied first, so a status returned in one frame changes the stack at
    /// the start of the next frame. On the first call this pushes the root before the top is read.
    /// </summary>
    public void UpdateStateMachine(){        
       this.ResolveStateMachine();
       this.UpdateState(ref this.state_stack_[this.stack_it_]);
    }

    private void UpdateState(ref AiBehaviorStateBase state)
    {
        BehaviorStatus status_ = state.UpdateState();
        switch (status_)
        {
            case BehaviorStatus.COMPLETE:
                AiBehaviorStateBase next_state = state.ResolveState();
                if (next_state != null)
                {
                    this.pending_stack_cmd_.PushState(next_state);
                }else{                
                    StaticDbg.__LOG(state.GetStateName() + " was unable to resolve upon completion! " );
                }
                break;
            case BehaviorStatus.FAIL:
                this.pending_stack_cmd_.PopState();
                break;
            default:
            case BehaviorStatus.PENDING:
                break;
        }       
    }

    private void ResolveStateMachine()
    {
        switch (this.pending_stack_cmd_.comand_id_)
        {
            default:
            case StateCmdId.NONE:
                return;
            // ExitState runs before the slot is cleared, and the newly exposed top gets
            // ResumeState, which restarts its sub-runtime.
            case StateCmdId.POP_STATE_:
                this.state_stack_[this.stack_it_].ExitState();
                this.state_stack_[this.stack_it_] = null;
                this.stack_it_--;
                this.state_stack_[this.stack_it_].ResumeState();
                break;
            case StateCmdId.PUSH_STATE:
                // A push happens only while a slot is free. With max_depth 5, a push at stack_it_
                // 4 is only logged and then dropped.
                if (this.stack_it_ != this.state_stack_.Length - 1)
                {
                    if (this.stack_it_ >= 0)
                    {
                        this.state_stack_[this.stack_it_].PauseState();
                    }
                    this.stack_it_++; 
                    this.state_stack_[this.stack_it_ ] = this.pending_stack_cmd_.pending_state_;                
                    this.state_stack_[this.stack_it_ ].EnterState();
                }else{ 
                    StaticDbg.__LOG(" Stack Size Reached(" + this.state_stack_.Length + ")    pending state(" + this.pending_stack_cmd_.pending_state_.GetStateName() + ")");
                } 
                break; 
        }
        // Cleared after every branch, including a dropped push, so each command is applied at most
        // once.
        this.pending_stack_cmd_.ClearComand();
    }

    public AiBehaviorStateBase getCurrentState(){
        return this.state_stack_[this.stack_it_];
    }
}
