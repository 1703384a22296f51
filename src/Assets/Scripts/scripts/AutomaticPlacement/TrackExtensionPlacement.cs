using UnityEngine;

public class TrackExtensionPlacement:RuleProcess {//rule process for track section extensions
  public GameObject both_prefab_;
  public GameObject next_prefab_;
  public GameObject prev_prefab_;
  public GameObject none_prefab_;
  public string transform_name_="ExtensionPose";
  public override RuleProcessResult generateObjects(ref RuleItem item,ref PatternResult pattern_result){
    TrackSection track_section=item.gameObject.GetComponent<TrackSection>();
    if(!track_section) return null;
    // Three patterns are expected, though only the first two are read; a mismatch is logged and
    // processing continues.
    if(pattern_result.rule_patterns_.Length!=3){
      Debug.LogError(" invalid rule placement");
    }
    // Used when neither side qualifies.
    GameObject extension_prefab=none_prefab_;
    bool section_flipped=track_section.section_is_flipped_;
    GameObject patter_object1=getPatternObject(pattern_result.rule_patterns_[0]);//this are the nodes of the patterns, so we can retrieve which one maps to which side of the track section
    GameObject patter_object2=getPatternObject(pattern_result.rule_patterns_[1]);
    // A side counts only if its pattern last passed and its matched section has the same flip
    // state as this one.
    bool second_valid=(pattern_result.rule_patterns_[1].getlastResult()&&(section_flipped==getIsFlipped(patter_object2)));
    bool first_valid=(pattern_result.rule_patterns_[0].getlastResult()&&(section_flipped==getIsFlipped(patter_object1)));
    if(first_valid&&second_valid){//both pattern positive
      extension_prefab=both_prefab_;
    }else if((!second_valid&&first_valid&&!section_flipped)||
    (!first_valid&&second_valid&&section_flipped)){//next patter positive on not flipped, prev flipped otherwise
      extension_prefab=next_prefab_;
    }else if((second_valid&&!first_valid&&!section_flipped)||
    (first_valid&&!second_valid&&section_flipped)){//prev pattern positive on not flipped, next flipped otherwise
      extension_prefab=prev_prefab_;
    }
    
    GameObject[] created_objects_={generatePlacementObject(ref item,ref extension_prefab)};
    return RuleProcessResult.createRuleProcessResult(item,this,created_objects_);
    }
    //object placement
    private GameObject generatePlacementObject(ref RuleItem item,ref GameObject prefab){
    // Without a child named transform_name_, nothing is placed and the result holds a single null
    // entry.
    Transform child_root=item.transform.FindChild(transform_name_);
		if(child_root==null) return null;
    GameObject obtained_object=Instantiate(prefab,child_root.position,child_root.rotation) as GameObject;//instantiate game object and attach it to the placement transform
    obtained_object.transform.parent=item.gameObject.transform;//transform given by placement information transform objects
    return obtained_object;//return objects
  
  }
  //removal of the generated objects
  public override void removeGeneratedObjects(RuleProcessResult result){
    for(uint i=0;i<result.generated_objects_.Length; ++i)
      Destroy(result.generated_objects_[i]);
  }
  private GameObject getPatternObject(Pattern pat){
    if(pat.getPaternCache().Length>0)
      return pat.getPaternCache()[0];
    return null;
  }
  private bool getIsFlipped(GameObject g_object){
    TrackSection section=g_object.GetComponent<TrackSection>();
    if(section==null) return false;
    return section.section_is_flipped_;
  }
}
