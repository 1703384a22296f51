/*
 * Stores a timed promotion plus welcome and seasonal offer values, filled from a string dictionary
 * by UpdateFromDictionary. IsCurrentlyActive and EndsIn compare the stored dates with the local or
 * UTC clock, depending on use_utc_time_. canParticipate checks the player level against the
 * promotion's level range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class PromotionDescription : ScriptableObject
{
	public int promoted_vehicle_ = -1;

	public float xp_bonus_;

	public float price_reduc_;

	public int promotion_min_lvl_ = 3;	//valid for all promotions
	public int promotion_max_lvl_ = -1;	//valid for all promotions

	public int welcome_lvl_ = 3;
	public int welcome_vehicle_ = 13;
	public int welcome_cash_ = 20000;
	public int welcome_premium_ = 80;
	public float welcome_reduc_;

	public int xmas_lvl_ = 5;
	public int xmas_vehicle_ = 17;
	public int xmas_cash_ = 30000;
	public int xmas_premium_ = 100;
	public float xmas_reduc_;
	
	/// <summary>
	/// Also selects which clock IsCurrentlyActive and EndsIn read. It keeps its value when a
	/// dictionary lacks UseUTC.
	/// </summary>
	public bool use_utc_time_;
	/// <summary>
	/// Both dates stay DateTime.MinValue until a dictionary with two parseable dates arrives, so
	/// IsCurrentlyActive returns false before that.
	/// </summary>
	private DateTime startdate_;
	private DateTime enddate_;
	
	public DateTime StartDate
	{
		get
		{
			return startdate_;
		}
	}
	
	public DateTime EndDate
	{
		get
		{
			return enddate_;
		}
	}
	
	public bool IsCurrentlyActive()
	{
		DateTime currenttime = use_utc_time_? DateTime.UtcNow : DateTime.Now;
		// Both bounds are inclusive.
		return currenttime >= startdate_ && currenttime <= enddate_;
	}
	
	public TimeSpan EndsIn()
	{
		// Negative once the end date has passed.
		return use_utc_time_? enddate_.Subtract(DateTime.UtcNow) : enddate_.Subtract(DateTime.Now);
	}
	
	public bool canParticipate(int player_lvl)
	{
		if(player_lvl < promotion_min_lvl_) return false;
		// A maximum level of zero or below means no upper limit. With min 3 and max -1, level 2
		// fails and level 50 passes.
		if(promotion_max_lvl_ > 0 && player_lvl > promotion_max_lvl_) return false;
		
		return true;
	}
	
	public virtual void UpdateFromDictionary(Dictionary<string, string> dict)
	{
		// A dictionary with fewer than six entries changes nothing. StartDate and EndDate must
		// both parse under en-US rules, or the method returns before any field changes.
		if (dict.Count < 6)
            return;
		
		DateTimeStyles styles = DateTimeStyles.None;
		CultureInfo culture = new CultureInfo("en-US");
		DateTime startdate;
		DateTime enddate;
		if (!DateTime.TryParse(dict["StartDate"], culture, styles, out startdate))
			return;
		if (!DateTime.TryParse(dict["EndDate"], culture, styles, out enddate))
			return;

		if(dict.ContainsKey("UseUTC"))
			use_utc_time_ = System.Convert.ToInt32(dict["UseUTC"]) > 0;
		if(use_utc_time_)
		{
			// SpecifyKind only relabels the parsed values as UTC without shifting them.
			startdate = DateTime.SpecifyKind(startdate, DateTimeKind.Utc);
			enddate = DateTime.SpecifyKind(enddate, DateTimeKind.Utc);
		}		

		promoted_vehicle_ = System.Convert.ToInt32(dict["PromotedVehicle"]);
		xp_bonus_ = Utils.GetFloatFromCommaSeparatedString(dict["PromotionXPBonus"]);
		price_reduc_ = Utils.GetFloatFromCommaSeparatedString(dict["PromotionPriceReduction"]);

		// The dates are stored only after the three promotion fields have been converted without
		// throwing.
		startdate_ = startdate;
		enddate_ = enddate;

		if(dict.ContainsKey("PromotionMinLevel"))
			promotion_min_lvl_ = System.Convert.ToInt32(dict["PromotionMinLevel"]);
		if(dict.ContainsKey("PromotionMaxLevel"))
			promotion_max_lvl_ = System.Convert.ToInt32(dict["PromotionMaxLevel"]);
		
		// The welcome fields need at least 14 entries, and the seasonal fields also need the
		// XmasLevel key.
		if(dict.Count < 14) return;
		
		welcome_lvl_ = System.Convert.ToInt32(dict["WelcomeLevel"]);
		welcome_vehicle_ = System.Convert.ToInt32(dict["WelcomeVehicle"]);
		welcome_cash_ = System.Convert.ToInt32(dict["WelcomeCash"]);
		welcome_premium_ = System.Convert.ToInt32(dict["WelcomePremium"]);
		welcome_reduc_ = Utils.GetFloatFromCommaSeparatedString(dict["WelcomePriceReduction"]);
		
		if(!dict.ContainsKey("XmasLevel")) return;

		xmas_lvl_ = System.Convert.ToInt32(dict["XmasLevel"]);
		xmas_vehicle_ = System.Convert.ToInt32(dict["XmasVehicle"]);
		xmas_cash_ = System.Convert.ToInt32(dict["XmasCash"]);
		xmas_premium_ = System.Convert.ToInt32(dict["XmasPremium"]);
		xmas_reduc_ = Utils.GetFloatFromCommaSeparatedString(dict["XmasPriceReduction"]);
	}
}
