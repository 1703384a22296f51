/*
 * Fills one list entry. A daily challenge shows its text, reward and progress with badges and
 * claim button hidden; an objective also shows its completed tiers' badges, and the claim button
 * while its next tier is reached.
 */
using UnityEngine;

// One entry of the objectives list: a daily challenge or a tiered objective
public class ObjectivesDescriptor : MonoBehaviour
{
	public UILabel		desc_;
	public UILabel		progress_;
	public UILabel		reward_;
	public UISprite		progress_bar_;
	public UISprite[]	badges_;		// one per objective tier
	public GameObject	claim_bt_;		// sends OnObjectiveSelected with its name "Objective_<id>"
	
	private int			bar_width_ = -1;
	
	public void InitChallenge(Challenge challenge, int status)
	{
		desc_.text		= challenge.GetLocalizedDescription();
		reward_.text	= challenge.reward_.ToString();
		setProgress(status, challenge.requirement_);
		
		for (int i=0; i<badges_.Length; ++i)
			NGUITools.SetActive(badges_[i].gameObject, false);
		
		NGUITools.SetActive(claim_bt_, false);
	}
	
	public void InitObjective(Objective obj, int value)
	{
		// Past the last tier the last requirement is shown; with no requirements tier is -1 and
		// the requirement 0.
		int tier = Mathf.Min(obj.CurrentTier, obj.requirements_.Length-1);
		
		desc_.text		= obj.GetLocalizedDescription();
		reward_.text	= obj.GetReward().ToString();
		setProgress(value, tier >= 0 ? obj.requirements_[tier] : 0);
		
		// the badges of the completed tiers
		for (int i=0; i<badges_.Length; ++i)
			NGUITools.SetActive(badges_[i].gameObject, i < obj.CurrentTier);
		
		claim_bt_.name = "Objective_" + obj.id_;
		NGUITools.SetActive(claim_bt_, obj.IsCompleted(value));
	}
	
	private void setProgress(int value, int requirement)
	{
		progress_.text = Mathf.Min(value, requirement) + "/" + requirement;
		
		// The bar's full width is read on the first call only, since later calls overwrite it.
		if (bar_width_ < 0) bar_width_ = progress_bar_.width;
		
		// E.g. width 200 with value 3 of 4 gives 150, and a requirement of 0 fills the bar.
		float factor = requirement > 0 ? Mathf.Clamp01((float)value / (float)requirement) : 1.0f;
		progress_bar_.width = Mathf.Max(1, Mathf.RoundToInt(bar_width_ * factor));
	}
}
