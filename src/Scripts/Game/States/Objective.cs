using System;
using UnityEngine;

// An objective with several tiers. Each tier is completed when the player stat reaches its requirement.
public class Objective : ScriptableObject
{
	public int id_;
	public string statname_;
	public string description_;
	public int[] requirements_ = new int[0];	// stat value needed per tier
	public int[] rewards_ = new int[0];			// premium reward per tier
	public string[] achievement_ids_ = new string[0];

	private int current_tier_ = 0;	// number of completed tiers

	public int CurrentTier
	{
		get { return current_tier_; }
		set { current_tier_ = value; }
	}

	public string GetLocalizedDescription()
	{
		string description = Localization.Get(description_);
		int tier = Mathf.Min(current_tier_, requirements_.Length - 1);	// the last tier stays shown when all are done
		if (tier >= 0)
		{
			description = description.Replace("%", requirements_[tier].ToString());
		}
		return description;
	}

	// whether the next tier is completed with the given stat value
	public bool IsCompleted(int stat_value)
	{
		return current_tier_ < requirements_.Length && stat_value >= requirements_[current_tier_];
	}

	public int GetReward()
	{
		return current_tier_ < rewards_.Length ? rewards_[current_tier_] : 0;
	}

	public string GetAchievementID()
	{
		return GetAchievementID(current_tier_);
	}

	public string GetAchievementID(int tier)
	{
		if (tier < 0 || tier >= achievement_ids_.Length || achievement_ids_[tier] == null)
		{
			return string.Empty;
		}
		return achievement_ids_[tier];
	}

	// values: id; then requirement and reward of each tier
	public void UpdateFromCSV(string[] values)
	{
		if (values.Length < 1 + requirements_.Length * 2)
		{
			return;
		}
		for (int i = 0; i < requirements_.Length; i++)
		{
			requirements_[i] = Convert.ToInt32(values[1 + i * 2]);
			if (i < rewards_.Length)
			{
				rewards_[i] = Convert.ToInt32(values[2 + i * 2]);
			}
		}
	}
}
