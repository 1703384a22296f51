using UnityEngine;

//hands the trigger events of the trigger volumes below it (TriggerListener) on to the added delegates
public class TriggerDispatcher:MonoBehaviour {

  private TriggerDispatchDelegate trigger_enter_delegates_,trigger_exit_delegates_;
  public void addTriggerEnterDelegate(TriggerDispatchDelegate trigger_delegate){
    trigger_enter_delegates_+=trigger_delegate;
  }
  public void removeTriggerEnterDelegate(TriggerDispatchDelegate trigger_delegate){
    trigger_enter_delegates_-=trigger_delegate;
  }
  public void addTriggerExitDelegates(TriggerDispatchDelegate trigger_delegate){
    trigger_exit_delegates_+=trigger_delegate;
  }
  public void removeTriggerExitDelegates(TriggerDispatchDelegate trigger_delegate){
    trigger_exit_delegates_-=trigger_delegate;
  }

  //called by a listener when its trigger volume got breached or left
  public void dispatchTriggerEnter(TriggerListener source,Collider collider){
    if(trigger_enter_delegates_!=null)
      trigger_enter_delegates_(this,source,collider);
  }
  public void dispatchTriggerExit(TriggerListener source,Collider collider){
    if(trigger_exit_delegates_!=null)
      trigger_exit_delegates_(this,source,collider);
  }
}
