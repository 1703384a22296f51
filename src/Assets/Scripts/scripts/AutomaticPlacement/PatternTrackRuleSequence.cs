/*
 * Checks whether the track section a fixed number of places away from the item's section, wrapping
 * around the parent's children, has the given rule in its section type's placement rules. The
 * neighbour it finds is kept in a one-slot cache that getPaternCache returns, so a placement
 * process can read it after validation.
 */
using UnityEngine;

public class PatternTrackRuleSequence:Pattern {//pattern which defines patterns relative to the
  public AutoPlacementRule section_rule_;
  public int tracksection_offset_;
  private GameObject[] pattern_cache_=new GameObject[1];
  //check the pattern validity
  public override bool isPaternValid(ref RuleItem item){
    clearPaternCache();
    TrackSection parent_section=item.gameObject.GetComponent<TrackSection>();
    if(!parent_section) return false;
    TrackSection sequence_element=getSequenceElement(tracksection_offset_,parent_section);
    if(!sequence_element) return false;
    pattern_cache_[0]=sequence_element.gameObject;
    return Utils.arrayContains(sequence_element.getSectionType().auto_placement_rules_,section_rule_);
  }
  /// <summary>
  /// Wraps once around the parent's child count. With 5 children, index 4 and offset 2 give 6, then
  /// 1. Index 0 and offset -1 give -1, then 4.
  /// </summary>
  private TrackSection getSequenceElement(int rule_item_offset_,TrackSection root_){
    int root_index=root_.GetSectionIndex();
    int requested_index=root_index+rule_item_offset_;
    if(requested_index>=root_.transform.parent.childCount)
      requested_index-=root_.transform.parent.childCount;
    if(requested_index<0)
      requested_index=root_.transform.parent.childCount+requested_index;//offset gets negative here
    return root_.transform.parent.GetChild(requested_index).GetComponent<TrackSection>();
  }
  public override GameObject[] getPaternCache()
  {
        return pattern_cache_;
  }
  private void clearPaternCache(){
    pattern_cache_[0]=null;
  }
}
