using UnityEngine;

/// <summary>
/// Pairs an applied rule with the result its process produced and a time stamp.
/// </summary>
public class ActiveRule {//active rule class
  public AutoPlacementRule applied_rule_;//the applied rule
  public RuleProcessResult process_result_;//process result of the applied rule
  public float time_stamp_;//timestamp of the rule editing process
  //create active rule
  public static ActiveRule CreateActiveRule(AutoPlacementRule rule,RuleProcessResult process_result_,float time_stamp){
    ActiveRule new_rule=new ActiveRule();
    new_rule.applied_rule_=rule;
    new_rule.process_result_=process_result_;
    new_rule.time_stamp_=time_stamp;
    return new_rule;
  }
  //checks whether the rule is still valid
  public bool isRuleStillValid(ref RuleItem item){
    // Only the rule's patterns are re-checked against the item; the stored process result is not
    // consulted.
    return applied_rule_.arePatternsValid(ref item);
  }
}
