/*
 * Holds one challenge's settings as a Unity asset and derives text, progress and rewards from
 * them. Descriptions are localized with the requirement filled in, and a CSV row can overwrite the
 * numeric fields.
 */
using System;
using UnityEngine;

public class Challenge : ScriptableObject
{
	public DailyChallengeType type_;
	public int id_;
	public int requirement_;
	public int reward_;
	public int series_id_ = -1;
	public int showup_min_ = 0;
	public int showup_max_ = 10;
	public string statname_;
	public string description_;
	public string series_name_;

	public string GetLocalizedDescription()
	{
		string description = Localization.Get(description_);
		// Every "%" in the localized text becomes the requirement, so "Win % races" with
		// requirement 5 reads "Win 5 races".
		description = description.Replace("%", requirement_.ToString());
		return description;
	}

	public string GetLocalizedSeries()
	{
		if (series_id_ < 0)
		{
			return string.Empty;
		}
		string series = Localization.Get("OBJ_SERIESLIMITED");
		series = series.Replace("%", Localization.Get(series_name_));
		return series;
	}

	public float GetProgress(int status)
	{
		// Not clamped: status 6 against requirement 4 gives 1.5, and a requirement of 0 makes the
		// float division return infinity or NaN.
		return (float)status / (float)requirement_;
	}

	public bool IsCompleted(int stat_value)
	{
		return stat_value >= requirement_;
	}

	public int GetCashReward()
	{
		// The reward counts as cash only for the Bucks type. GetPremiumReward returns it for every
		// other type, so exactly one of the two is non-zero.
		return type_ == DailyChallengeType.Bucks ? reward_ : 0;
	}

	public int GetPremiumReward()
	{
		return type_ != DailyChallengeType.Bucks ? reward_ : 0;
	}

	public void UpdateFromCSV(string[] values)
	{
		// A row with fewer than five values leaves every field as it was. values[0] is never read,
		// and Convert.ToInt32 throws on non-numeric text.
		if (values.Length < 5)
		{
			return;
		}
		requirement_ = Convert.ToInt32(values[1]);
		reward_ = Convert.ToInt32(values[2]);
		showup_min_ = Convert.ToInt32(values[3]);
		showup_max_ = Convert.ToInt32(values[4]);
	}
}
