/*
 * Matches a run of track sections around the item's section against tag rules, one descriptor per
 * element. Each descriptor gives an offset from the item's section, tags the section must match
 * and tags it must not match. Validation walks the descriptors in order and stores each section it
 * looks up in a cache sized to the descriptor count. It stops at the first element that fails, so
 * the later cache slots stay null.
 */
using UnityEngine;

[System.Serializable]
public class PatternTrackSequence:Pattern {//pattern representing a track sequence
  public string pattern_title_="TrackSequencePattern";
  public TrackPatternDesc[] track_sequence_;
  private GameObject[] pattern_cache_;

  //pattern validation method
  public override bool isPaternValid(ref RuleItem item){
    clearPaternCache();
    TrackSection parent_section=item.gameObject.GetComponent<TrackSection>();
    if(!parent_section) return false;//no track section->no rule execution
		for(int i=0; i<track_sequence_.Length;++i){
    TrackSection sequence_element=getSequenceElement(track_sequence_[i],parent_section);
    // The section is cached before its tags are tested, so an element that fails still shows up in
    // the cache.
    pattern_cache_[i]=sequence_element.gameObject;
		if(!checkSequenceElement(track_sequence_[i],sequence_element))
			return false;
		}
		//all checked, return true
		return true;
	}
	public override GameObject[] getPaternCache(){
        return pattern_cache_;
  }
  private TrackSection getSequenceElement(TrackPatternDesc element,TrackSection root_){
	int root_index=root_.GetSectionIndex();
	int requested_index=root_index+element.rule_item_offset_;
	if(requested_index>=root_.transform.parent.childCount)
				requested_index-=root_.transform.parent.childCount;
	if(requested_index<0)
				requested_index=root_.transform.parent.childCount+requested_index;//offset gets negative here
	return root_.transform.parent.GetChild(requested_index).GetComponent<TrackSection>();
  }
  private bool checkSequenceElement(TrackPatternDesc element, TrackSection section){
	//check tags and return result
	return (!section.sectionMatchesTags(element.exclusive_tags_)&&section.sectionMatchesTags(element.inclusive_tags_));
  }
  /// <summary>
  /// The array is reallocated only when the descriptor count has changed. Otherwise it is reused
  /// and every slot is set back to null.
  /// </summary>
  private void clearPaternCache(){
    if(pattern_cache_==null||pattern_cache_.Length!=track_sequence_.Length)
      pattern_cache_=new GameObject[track_sequence_.Length]; //allocate memory for the cached objects
    for(uint i=0; i<pattern_cache_.Length; ++i)
      pattern_cache_[i]=null;
  }
}
[System.Serializable]
public class TrackPatternDesc{//class describing the track sequence element
  /// <summary>
  /// Counted from the item's section index. Negative values look backwards, and results outside the
  /// track wrap around the parent's children.
  /// </summary>
  public int rule_item_offset_;
  public TrackTag[] inclusive_tags_;
  public TrackTag[] exclusive_tags_;
}
