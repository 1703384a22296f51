using UnityEngine;

/// <summary>
/// Replaces the item's section and every section matched by the patterns with one new section at
/// the item's index.
/// </summary>
public class TrackReplacementProcess:RuleProcess {
  public TrackSectionDesc track_section_desc_;
  public override RuleProcessResult generateObjects(ref RuleItem item,ref PatternResult pattern_result){
    TrackSection ref_section=item.gameObject.GetComponent<TrackSection>();
    if(track_section_desc_==null || !ref_section || ref_section.transform.parent==null) return null;
    Track parent_track=ref_section.transform.parent.GetComponent<Track>();
    int section_index=ref_section.GetSectionIndex();
    bool is_flipped_=ref_section.section_is_flipped_;
    bool placement_collider=ref_section.transform.parent.GetComponent<SectionPlacement>()!=null;//flag indicating whetehr the parent section is part of the track editor or normal section
    //remove old section and connected sections
    int shift_distance=0;
    // This first pass only checks orientation and counts, so a mismatch returns before anything is
    // removed.
    for(uint i=0; i<pattern_result.rule_patterns_.Length;++i){//remove the connected sections
      Pattern pat=pattern_result.rule_patterns_[i];
      for(uint j=0; j<pat.getPaternCache().Length; ++j){
        TrackSection sec=pat.getPaternCache()[j].gameObject.GetComponent<TrackSection>();
        if(sec.section_is_flipped_!=is_flipped_)//sections don't match the parent orientation
          return null;
          // Runs for every cached section; the count is how far the following section indices are
          // shifted down.
          ++shift_distance;
      }
    }
    // Called while the old sections are still children of the track.
    parent_track.shiftDownSectionIndecies(section_index,shift_distance);//restore track section indecies for following sections
    // Detached from the track before removal, so it no longer counts among the track's children.
    item.gameObject.transform.parent=null;
    removeTrackSection(item.gameObject);
    for(uint i=0; i<pattern_result.rule_patterns_.Length;++i){//remove the connected sections
      Pattern pat=pattern_result.rule_patterns_[i];
      for(uint j=0; j<pat.getPaternCache().Length; ++j){
        pat.getPaternCache()[j].gameObject.transform.parent=null;
        removeTrackSection(pat.getPaternCache()[j].gameObject);
      }
    }
    GameObject[] produced_sections={null};
    //place new section
    GameObject new_section=Instantiate(track_section_desc_.section_prefab_) as GameObject;
    TrackSection new_track_section=new_section.GetComponent<TrackSection>();
    new_track_section.SetSectionIndex(section_index);
    new_section.transform.parent=parent_track.transform;//attach the new section to the track
    new_track_section.section_is_flipped_=is_flipped_;
    if(placement_collider){
      SectionPlacement new_placement=new_track_section.gameObject.AddComponent<SectionPlacement>();
      new_placement.init();
    }
    // Snaps to the section just before the new one; at index 0 the new section stays unsnapped.
    if((section_index-1)>=0){//if there is a section in the list which can be connected to
      Transform connection_point=parent_track.transform.GetChild(section_index-1);
      if(connection_point){//snap sections together
        TrackSection connected_section_track_section=connection_point.GetComponent<TrackSection>();
        new_track_section.snapToSection(connected_section_track_section,false,parent_track.getSnappingError());
      }
    }
    // The result is tied to the new section and its object list holds only a null entry, so the
    // replaced sections are not tracked for removal.
    return RuleProcessResult.createRuleProcessResult(new_track_section,this,produced_sections);
  }
  public override void removeGeneratedObjects(RuleProcessResult result){
    for(uint i=0;i<result.generated_objects_.Length; ++i)
      Destroy(result.generated_objects_[i]);
  }
  //removal of a placement track section
  private void removeTrackSection(GameObject section){
    SectionPlacement placement=section.GetComponent<SectionPlacement>();
    if(placement){
      placement.removePlacedTracksection();
    }else
      DestroyImmediate(section);
  }
}
