using UnityEngine;

//a trigger volume: passes what enters and leaves it on to the TriggerDispatcher above it
public class TriggerListener:MonoBehaviour {

  private TriggerDispatcher dispatcher_;
  void Awake(){
    for(Transform parent=transform;!dispatcher_&&parent;parent=parent.parent)
      dispatcher_=parent.GetComponent<TriggerDispatcher>();
  }

  void OnTriggerEnter(Collider collider){
    if(dispatcher_)
      dispatcher_.dispatchTriggerEnter(this,collider);
  }
  void OnTriggerExit(Collider collider){
    if(dispatcher_)
      dispatcher_.dispatchTriggerExit(this,collider);
  }
}
