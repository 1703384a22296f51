using UnityEngine;
[System.Serializable]
public class TransformPlacementProcess:RuleProcess {

  public string process_title_="TransformPlacementProcess";  
  public PlacementObject[] place_objects_;//the actual objects to place including their placement information
  public bool parent_placement_transforms_;//parenting flag
  //method for generating the objects
  public override RuleProcessResult generateObjects(ref RuleItem item,ref PatternResult pattern_result){
    StaticDbg.__LOG("TransformPlacementProcess.generateObjects");
    int number_generated_objects=0;
    //get number of all objects
    for(uint i=0;i<place_objects_.Length;++i){//count number of placement transforms
      if(place_objects_[i].object_prefab_)
      number_generated_objects+=place_objects_[i].placement_transform_name_.Length;
    }
    GameObject[] created_objects=new GameObject[number_generated_objects];
    // Reset so it serves as the write index during the filling pass.
    number_generated_objects=0;
    for(uint i=0;i<place_objects_.Length;++i){//iterate over the placement objects information
    	if(place_objects_[i].object_prefab_)
      generatePlacementObject(ref item,place_objects_[i],ref number_generated_objects,ref created_objects);//call placement object creation method      
    }
    return RuleProcessResult.createRuleProcessResult(item,this,created_objects);//collect the generated objects and create a process result for this rule process 
  }  
  //removal of the generated objects
  public override void removeGeneratedObjects(RuleProcessResult result){
    for(uint i=0;i<result.generated_objects_.Length; ++i)
      Destroy(result.generated_objects_[i]);
  }
  //object placement, instantiates an object at all given transforms
  private void generatePlacementObject(ref RuleItem item,PlacementObject placement_object,ref int object_index,ref GameObject[] created_objects_){
    for(uint i=0;i<placement_object.placement_transform_name_.Length;++i){
      Transform child_root=item.transform.FindChild(placement_object.placement_transform_name_[i]);
      // A missing transform is skipped, which leaves a null slot at the end of the array.
      if(child_root==null) continue;
      GameObject obtained_object=Instantiate(placement_object.object_prefab_,child_root.position,child_root.rotation) as GameObject;//instantiate game object and attach it to the placement transform
      // Parenting under the placement transform makes the object follow it; otherwise the object
      // sits directly under the item.
      obtained_object.transform.parent=parent_placement_transforms_?child_root:item.gameObject.transform;//transform given by placement information transform objects
      created_objects_[object_index]=obtained_object;
      ++object_index;
    }
    return;
  }
}
[System.Serializable]
public class PlacementObject{
  public PlacementObject(GameObject prefab,string[] placement_names){
    object_prefab_=prefab;
    placement_transform_name_=placement_names;
  }
  public GameObject object_prefab_;//the actual prefab to be placed
  public string[] placement_transform_name_;//names of the transforms to be places on 
}
