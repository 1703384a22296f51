using UnityEngine;

public struct PatternResult{//struct that holds additional pattern results found by the rule patterns

    public Pattern[] rule_patterns_;
    public RuleItem rule_item_;
    //sets the result
    public void setResult(Pattern[] rule_patterns,RuleItem rule_item){
        rule_patterns_=rule_patterns;
        rule_item_=rule_item;
    }
}
[System.Serializable]
public abstract class Pattern:ScriptableObject{//the pattern abstract pattern class 

    /// <summary>
    /// The validity check does not write this; callers store an outcome through setlastResult and
    /// read it back later.
    /// </summary>
    private bool result_cache_;//cached pattern result
    //pattern validation test method
    public abstract bool isPaternValid(ref RuleItem item);//the method for checking pattern validity
    /// <summary>
    /// Holds the section objects matched by the last validity check; entries can be null after a
    /// failed check.
    /// </summary>
    public abstract GameObject[] getPaternCache();//returns the track sections of the pattern sequence if needed            

    //sets a pattern result
    public void setlastResult(bool l_result){
        result_cache_=l_result;
    }
    //gets the cached pattern result
    public bool getlastResult(){
        return result_cache_;
    }
}
