using UnityEngine;

/// <summary>
/// Each slot in the array holds at most one active rule; null marks a free slot.
/// </summary>
public class RuleItem:CustomMonoBehaviour {//class for each potential placement item for automtic rule based placement
  public ActiveRule[] active_placement_rules_;//list with all active rules of this item
  
  //method for simply adding rule
  public void addActiveRule(ActiveRule new_rule_){//adds a new active rule
    // Fills the first free slot; when every slot is taken, the rule is dropped without notice.
    for(uint i=0;i<active_placement_rules_.Length;++i){
      if(active_placement_rules_[i]==null){
        active_placement_rules_[i]=new_rule_;
        return;
      }
    }
  }
  //removes active rule
  private ActiveRule removeActiveRuleObjects(ActiveRule active_rule){
    active_rule.process_result_.removeObjects();
    return null;
  }
  /// <summary>
  /// Objects are removed once, then every slot that holds this rule is cleared.
  /// </summary>
  public void removeActiveRuleAndObjects(ActiveRule active_rule){
    active_rule.process_result_.removeObjects();
    for(uint i=0;i<active_placement_rules_.Length;++i){
      if(active_placement_rules_[i]==active_rule){
        active_placement_rules_[i]=null;
      }
    }
   }
  //removes all active rules
  public void removeAllActiveRules(){
    if(active_placement_rules_==null) return;
    for(uint i=0; i<active_placement_rules_.Length; ++i){
      if(active_placement_rules_[i]!=null){
        active_placement_rules_[i]=removeActiveRuleObjects(active_placement_rules_[i]);
      }
    }
  }
  //check if the active rules still are valid, removes all invalid rules
  public void validateActiveRules(){
    RuleItem parent_item=this;
    for(uint i=0; i<active_placement_rules_.Length; ++i){
       // Invalid rules lose their generated objects and their slot; valid ones are left as they
       // are.
       if(active_placement_rules_[i]!=null&&!active_placement_rules_[i].isRuleStillValid(ref parent_item)){
        active_placement_rules_[i]= removeActiveRuleObjects(active_placement_rules_[i]);
      }
    }
  }
  //gets the active rule
  public ActiveRule getActiveRule(AutoPlacementRule rule){
    for(int i=0; i<active_placement_rules_.Length; i++){
      if(active_placement_rules_[i]!=null&&active_placement_rules_[i].applied_rule_==rule){
        return active_placement_rules_[i];
      }
    }
    return null;
  }
}
