using UnityEngine;

//rule, which differentiates between two sections of a rule sequence
[System.Serializable]
public class SequenceAutoPlacementRule:AutoPlacementRule {
  public AutoPlacementRule[] rule_sequence_;//sequence of rules
	
  //override the placement detection mehtod
  public override bool processRule(ref RuleItem item){ //method for processing this rule, returns true if the rule has been applied correctly
    base.processRule(ref item);
    ActiveRule active_rule=getActiveRule(ref item);
    // Rules listed before the active one may still replace it; reaching the active rule ends the
    // search with no change.
    for (uint i=0; i<rule_sequence_.Length; ++i){//we iterate over the list of rules, trying to find one that matches
      if(active_rule!=null&&active_rule.applied_rule_==rule_sequence_[i]) return false;//if there is already an active rule from our rule list don't process 
      if(rule_sequence_[i].processRule(ref item)) return activateRule(ref item,ref rule_sequence_[i],ref active_rule);
    }
    return false;// no valid rule found that could be applied
  }
  //retrieves the active rule if there is one
  private ActiveRule getActiveRule(ref RuleItem item){
    
    for(uint i=0; i<rule_sequence_.Length; ++i){
      if(rule_sequence_[i]!=null){
        ActiveRule active_rule=item.getActiveRule(rule_sequence_[i]);
        if(active_rule!=null)
          return active_rule;
      }
    }
    return null;
  }
  /// <summary>
  /// Only the previous active rule and its objects are cleared here; the new rule is not stored in
  /// the item.
  /// </summary>
  private bool activateRule(ref RuleItem item,ref AutoPlacementRule rule,ref ActiveRule old_rule){
    if(old_rule!=null){
      item.removeActiveRuleAndObjects(old_rule);
    }
  
    return true;
  }
}
