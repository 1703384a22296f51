using UnityEngine;
// control points of the lane system for movement purpose
public class LaneControlPoint:CustomMonoBehaviour {

  public LaneControlPointType point_type_;//identifier for position type
  public float angular_movement_factor_;//factor [(0,1)] of rotational movement of vehicle on this CP
  private static float cp_gizmo_size_=0.2f;//hardcoded gizmo size
  public Vector3 my_up_vector_=Vector3.zero;
  private bool init_position_=true;
  public Vector3 my_position_=Vector3.zero;//storage transform for track editor placement


  //queries a side independent normal vector
  public Vector3 getUp(){
    // A zero vector means nothing is cached yet, so the transform's up vector is read once and
    // kept.
    if(VectorUtils.isZero(my_up_vector_))
      my_up_vector_=MyTransform.up;
    return my_up_vector_;
  }
  //queries the position
  public Vector3 getPos(){
    // Position is cached on the first query; later moves of the transform are not picked up.
    if(init_position_){
      my_position_=MyTransform.position;
      init_position_=false;
    }
    return my_position_;
  }
  //disable the component since we need the GOs only for the track construction, and they are not necessary for the race
  void Start(){
    // Disabling also hides the gizmos, since OnDrawGizmos checks enabled.
    enabled=false;
  }
  //creates a clone of this lane control point and attaches it to the track skeletton
  public GameObject createClone(){
    GameObject new_cp=new GameObject("LaneControlPoint",typeof(LaneControlPoint));//create the new game objcet
    StaticDbg.__LOG(" cloned LaneControlPoint");
    // Offset one unit along forward so the clone does not sit on this point.
    new_cp.transform.position=transform.position+transform.forward;//assign position, slightly shifted from current position
    new_cp.transform.rotation=transform.rotation;//assign rotation
    return new_cp;
  }
#region Handy Gizmo Drawing Method
  void OnDrawGizmos(){
    if(enabled){
      Gizmos.color=Color.white;
      Gizmos.DrawSphere(transform.position,cp_gizmo_size_);
      if(point_type_==LaneControlPointType.speed_bump_)
        Gizmos.color=Color.red;
      else
        Gizmos.color=(point_type_==LaneControlPointType.NORMAL_POINT_)?Color.green:Color.blue;
      Gizmos.DrawSphere(transform.position+transform.up*cp_gizmo_size_*1.2f,0.1f);
    }
  }
#endregion

}
