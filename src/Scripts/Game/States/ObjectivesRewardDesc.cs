/*
 * Lays out the objectives window: entries are cloned from the first descriptor as needed and
 * filled by index, and the badge of a newly completed tier pops in with a scale tween.
 */
using UnityEngine;

// The objectives window: the daily challenges first, then the objectives
public class ObjectivesRewardDesc : PositionTweenedPanel
{
	public ObjectivesDescriptor[]	objectives_;	// the first one is the template of the others
	public UIScrollView				scroll_view_;
	public UILabel					overview_label_;
	public GameObject				achievements_bt_;
	public float					entry_distance_ = 110.0f;
	
	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
	}
	
	public void CreateObjectivesList(int num_challenges, int num_objectives)
	{
		int num = num_challenges + num_objectives;
		int old_num = objectives_.Length;
		
		// The list only grows: surplus entries are deactivated, never destroyed, and reused next
		// time. Growing needs the template at index 0.
		if (old_num < num)
		{
			System.Array.Resize(ref objectives_, num);
			
			Vector3 pos = objectives_[0].transform.localPosition;
			for (int i=old_num; i<num; ++i)
			{
				objectives_[i] = Instantiate(objectives_[0]) as ObjectivesDescriptor;
				Utils.SetChild(objectives_[i].gameObject, objectives_[0].transform.parent, true);
				// Each clone sits i * entry_distance_ below the template, e.g. 330 below it for i
				// 3 at the default 110.
				objectives_[i].transform.localPosition = pos - new Vector3(0.0f, i * entry_distance_, 0.0f);
			}
		}
		
		for (int i=0; i<objectives_.Length; ++i)
			NGUITools.SetActive(objectives_[i].gameObject, i < num);
	}
	
	public void InitChallenge(int idx, Challenge challenge, int status)
	{
		// Indexes past the end of the list are ignored.
		if (idx >= objectives_.Length) return;
		
		objectives_[idx].InitChallenge(challenge, status);
	}
	
	public void InitObjective(int idx, Objective obj, int value)
	{
		if (idx >= objectives_.Length) return;
		
		objectives_[idx].InitObjective(obj, value);
	}
	
	public void SetObjectiveOverview(int num_completed, int num_total)
	{
		overview_label_.text = num_completed + "/" + num_total;
	}
	
	public void ShowAchievementsButton(bool flag)
	{
		NGUITools.SetActive(achievements_bt_, flag);
	}
	
	// pops up the badge of the tier that was just completed
	public void ShowBadgeRewardAnimation(int idx, int tier)
	{
		if (idx >= objectives_.Length || tier < 0 || tier >= objectives_[idx].badges_.Length) return;
		
		GameObject badge = objectives_[idx].badges_[tier].gameObject;
		NGUITools.SetActive(badge, true);
		
		TweenScale tween = badge.GetComponent<TweenScale>();
		if (tween == null)
			tween = badge.AddComponent<TweenScale>();
		
		tween.from = new Vector3(3f, 3f, 1f);
		tween.to = new Vector3(1f, 1f, 1f);
		tween.duration = 0.3f;
		tween.method = UITweener.Method.EaseOut;
		// The tween is reset first so that a badge shown before scales again from 3 to 1 over 0.3
		// seconds.
		tween.ResetToBeginning();
		tween.PlayForward();
	}
}
