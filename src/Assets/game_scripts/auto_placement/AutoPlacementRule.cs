/*
 * Decides whether a rule applies to a RuleItem and, if it does, runs the rule's process on that
 * item. processRule first checks the patterns through arePatternsValid, which records each
 * pattern's outcome on the pattern itself. On a match, the patterns and the item are stored in the
 * reused last_pattern_result_ field and passed to rule_process_. A non-null process result is
 * attached to the item as an active rule, stamped with Time.time.
 */
using UnityEngine;

[System.Serializable]
public class AutoPlacementRule : ScriptableObject
{
    public Pattern[]        rule_patterns_;
    public RuleProcess      rule_process_;
    /// <summary>
    /// When true, the first failing pattern rejects the rule; when false, a single passing pattern
    /// is enough.
    /// </summary>
    public bool             all_rule_patterns_match_ = true;

    private PatternResult   last_pattern_result_ = default(PatternResult);

    public virtual bool  processRule(ref RuleItem item)
    {
        if (ValidatePaterns(ref item, ref last_pattern_result_))
            return activateRule(ref item, ref last_pattern_result_);

        return false;
    }

    public bool  arePatternsValid(ref RuleItem item)
    {
        // A null pattern array counts as a match, but an empty array returns false because
        // any_valid never becomes true.
        if (rule_patterns_ == null)
            return true;

        bool    any_valid = false;

        for (int k = 0; k < rule_patterns_.Length; k++)
        {
            if (!rule_patterns_[k].isPaternValid(ref item))
            {
                rule_patterns_[k].setlastResult(false);

                // Returning here leaves the later patterns' last results as they were from the
                // previous check.
                if (all_rule_patterns_match_)
                    return false;
            }
            else
            {
                any_valid = true;
                rule_patterns_[k].setlastResult(true);
            }
        }

        return any_valid;
    }

    private bool  ValidatePaterns(ref RuleItem item, ref PatternResult out_result)
    {
        if (arePatternsValid(ref item))
        {
            out_result.setResult(rule_patterns_, item);
            return true;
        }

        return false;
    }

    private bool  activateRule(ref RuleItem item, ref PatternResult pattern_result)
    {
        if (rule_process_ == null)
            return false;

        RuleProcessResult   process_result = rule_process_.generateObjects(ref item, ref pattern_result);

        // The method still returns true when generateObjects gives null, as long as rule_process_
        // is set.
        if (process_result != null)
            item.addActiveRule(ActiveRule.CreateActiveRule(this, process_result, Time.time));

        return true;
    }
}
