/*
 * Turns game state into telemetry events. Each static method sorts raw numbers such as play
 * minutes, restarts, crashes, battery charges, player level, purchase counts and premium amounts
 * into fixed range labels. It then builds a string-to-string property map and sends it with one
 * LogTelemetryEvent call on the Platform singleton. The methods keep no state of their own and
 * read game singletons only where noted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TelemetryUtils
{
	private const string MEMORY_0_512 = "0-512MB";
	private const string MEMORY_512_1024 = "512MB-1GB";
	private const string MEMORY_1_2 = "1-2GB";
	private const string MEMORY_2_ = "2GB+";

	static public void SetCareerStep(string step)
	{
		// The step name itself becomes the event name, sent with an empty property map.
		ComponentSingleton<Platform>.Instance.LogTelemetryEvent(step, new Dictionary<string, string>(), false);
	}

	static public void SetInitCareerTelemetry()
	{
		// Abs turns a negative report positive. Example: 1800 MB gives "2GB+", 1024 gives "1-2GB",
		// 700 gives "512MB-1GB" and 300 keeps the default "0-512MB".
		int mem = Mathf.Abs(SystemInfo.systemMemorySize);
		string memory_text = MEMORY_0_512;

		if (mem >= 1700) memory_text = MEMORY_2_;
		else if (mem >= 768) memory_text = MEMORY_1_2;
		else if (mem >= 512) memory_text = MEMORY_512_1024;

		Dictionary<string, string> props = new Dictionary<string, string>();
		props.Add("Platform", Application.platform.ToString());
		props.Add("OSVersion", SystemInfo.operatingSystem);
		props.Add("Model", SystemInfo.deviceModel);
		// The processor count is sent exactly, not bucketed.
		props.Add("Processors", Mathf.Abs(SystemInfo.processorCount).ToString());
		props.Add("SystemMemory", memory_text);
		props.Add("Language", Application.systemLanguage.ToString());

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Career_Started", props, false);
	}

	static public void SetGameLeftTelemetry(int minutes_since_start, GameInfo game_info)
	{
		// The ladder below tests the largest threshold first, so the first match wins: 45 minutes
		// gives "30-60min", 600 or more gives "10h+", and anything under 2, including negatives,
		// gives "0-2min".
		string time = string.Empty;

		//"0-2min"
		//"2-5min"
		//"5-10min"
		//"10-30min"
		//"30-60min"
		//"1-2h"
		//"2-5h"
		//"5-10h"
		//"10h+"

		if (minutes_since_start >= 600) time = "10h+";
		else if (minutes_since_start >= 300) time = "5-10h";
		else if (minutes_since_start >= 120) time = "2-5h";
		else if (minutes_since_start >= 60) time = "1-2h";
		else if (minutes_since_start >= 30) time = "30-60min";
		else if (minutes_since_start >= 10) time = "10-30min";
		else if (minutes_since_start >= 5) time = "5-10min";
		else if (minutes_since_start >= 2) time = "2-5min";
		else time = "0-2min";

		Dictionary<string, string> props = new Dictionary<string, string>();

		// Placeholder text keeps the Mode and Event keys present even when no event was selected.
		if (game_info == null || game_info.SelectedEvent == null)
		{
			props.Add("Mode", "No mode played");
			props.Add("Event", "No event played");
		}
		else
		{
			props.Add("Mode", game_info.SelectedEvent.mode_.ToString());
			props.Add("Event", game_info.SelectedEvent.id_.ToString());
		}
		props.Add("TimeSinceStart", time);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Game_Left", props, false);

	}

	static public void SetGameLeftFirstTimeTelemetry(int minutes_since_start)
	{
		// Uses the same minute buckets as SetGameLeftTelemetry, but reports the active game state
		// in place of mode and event.
		string time = string.Empty;

		//"0-2min"
		//"2-5min"
		//"5-10min"
		//"10-30min"
		//"30-60min"
		//"1-2h"
		//"2-5h"
		//"5-10h"
		//"10h+"

		if (minutes_since_start >= 600) time = "10h+";
		else if (minutes_since_start >= 300) time = "5-10h";
		else if (minutes_since_start >= 120) time = "2-5h";
		else if (minutes_since_start >= 60) time = "1-2h";
		else if (minutes_since_start >= 30) time = "30-60min";
		else if (minutes_since_start >= 10) time = "10-30min";
		else if (minutes_since_start >= 5) time = "5-10min";
		else if (minutes_since_start >= 2) time = "2-5min";
		else time = "0-2min";

		// An absent state manager sends an empty GameState value rather than skipping the key.
		string game_state_val = SingletonManager.GameStateManager != null ? SingletonManager.GameStateManager.GetActiveStateName() : string.Empty;

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("GameState", game_state_val);
		props.Add("TimeSinceStart", time);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Game_Left", props, false);
	}

	static public void SetEventStartTelemetry(EventConfig game_event,
		SaveGame savedata,
		CommunityManager.CommunityServiceState connection_state)
	{
		// Returns without logging anything if either argument is null.
		if (game_event == null || savedata == null)
			return;

		string connected = string.Empty;

		// Only PLAYER_LOGGED_IN counts as "Connected"; every other state reports "Not connected".
		switch (connection_state)
		{
			case CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN:
				{
					connected = "Connected";
				}
				break;
			default:
				{
					connected = "Not connected";
				}
				break;
		}


		bool Is_boost_active = SingletonManager.GameInfo.XPBoost > 0.0f;

		string powerups = string.Empty;

		// Names of owned power-ups are joined with underscores in a fixed order. Owning speed
		// guide and quick recovery gives "SPEED GUIDE_QUICK RECOVERY"; owning none gives "NONE".
		if (savedata.getNumPowerUps((int)GearType.SPEED_GUIDE) > 0)
		{
			powerups += "SPEED GUIDE";
		}
		if (savedata.getNumPowerUps((int)GearType.XP_BOOST) > 0)
		{
			// Owning XP_BOOST stock reports "XP BONUS" only while GameInfo.XPBoost is above zero,
			// and "BRAKE ASSIST" otherwise.
			powerups += Is_boost_active ? (powerups == string.Empty ? "XP BONUS" : "_XP BONUS") : (powerups == string.Empty ? "BRAKE ASSIST" : "_BRAKE ASSIST");
		}
		if (savedata.getNumPowerUps((int)GearType.QUICK_RECOVERY) > 0)
		{
			powerups += powerups == string.Empty ? "QUICK RECOVERY" : "_QUICK RECOVERY";
		}
		if (savedata.getNumPowerUps((int)GearType.RAMMBOCK) > 0)
		{
			powerups += powerups == string.Empty ? "RAMMBOCK" : "_RAMMBOCK";
		}

		if (powerups == string.Empty)
		{
			powerups = "NONE";
		}

		string mode = game_event.mode_.ToString();

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("Mode", mode);
		props.Add("Event", game_event.id_.ToString());
		props.Add("ConnectionStatus", connected);
		props.Add("Total_Boosters", powerups);
		// The same booster string is also stored under a key that carries the mode name, so it can
		// be split by mode.
		props.Add("Boosters_" + mode, powerups);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Event_Started", props, false);
	}

	static public void SetEventResultTelemetry(
		EventConfig played_event,
		float result_time,
		string used_camera)
	{
		//Dont do anything with custom races from friends...
		if (played_event == null ||
			played_event.mode_ == GameModeTypes.TIME_ATTACK_FRIENDS ||
			played_event.mode_ == GameModeTypes.COMPETITION_MODE ||
			played_event.mode_ == GameModeTypes.TIME_CHALLENGE)
			return;


		//Get expected time...
		float expected_time = played_event.TargetTime;
		// For local time attack, the ghost's targetscore_ replaces TargetTime when a ghost is
		// present.
		if (played_event.mode_ == GameModeTypes.TIME_ATTACK_LOCAL)
		{
			GhostDescription game_ghost = SingletonManager.GameScene.ghost_;

			//ghost time was stored in this variable.
			if (game_ghost != null)
				expected_time = game_ghost.targetscore_;

		}

		// Both times are rounded to one decimal before bucketing. Example: an expected time of
		// 40.0 gives a max of 45 and a min of 20, so 46.2 reports "45+" and 18 reports "0-20".
		result_time = (float)System.Math.Round(result_time, 1);
		float pp_expected_time = (float)System.Math.Round(expected_time, 1);
		float max_time = pp_expected_time + 5.0f;
		float min_time = pp_expected_time / 2.0f;

		var result = "Unknown";

		if (result_time <= 0)
		{
			result = "Invalid";
		}
		else if (result_time >= max_time)
		{
			result = max_time.ToString() + "+";
		}
		else if (result_time <= min_time)
		{
			result = "0-" + min_time.ToString();
		}
		else
		{
			// Between the bounds, results fall into half-second buckets around the nearest
			// integer: 31.3 rounds to 31 and is not below it, giving "31 - 31.5"; 31.7 rounds to
			// 32 and is below it, giving "31.5 - 32".
			int pivot = Mathf.RoundToInt(result_time);

			if (result_time < pivot)
			{
				result = (pivot - 1).ToString() + ".5 - " + pivot.ToString();
			}
			else
			{
				result = pivot.ToString() + " - " + pivot.ToString() + ".5";
			}
		}

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("Camera", used_camera);
		// The event id is built into the key, so each event reports under its own property name,
		// "Event_<id>_Result".
		props.Add("Event_" + played_event.id_.ToString() + "_Result", result);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Event_Finished", props, false);
	}

	static public void SetEventExitTelemetry(EventConfig played_event, int num_restarts, int num_crashes)
	{
		if (played_event == null)
			return;

		string restarts = string.Empty;

		// Restart counts from 0 to 4 are sent exactly; 5 or more becomes "5+".
		if (num_restarts >= 5) restarts = "5+";
		else restarts = num_restarts.ToString();

		string crashes = string.Empty;

		// Zero crashes is sent as "0", and a negative count is sent as its own number.
		if (num_crashes >= 10) crashes = "10+";
		else if (num_crashes >= 7) crashes = "7-9";
		else if (num_crashes >= 4) crashes = "4-6";
		else if (num_crashes >= 1) crashes = "1-3";
		else crashes = num_crashes.ToString();

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("Event", played_event.id_.ToString());
		props.Add("Mode", played_event.mode_.ToString());
		props.Add("Restarts", restarts);
		props.Add("Crashes", crashes);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Event_Exit", props, false);
	}

	static public void SetStoreEnteredTelemetry(int current_lvl, int battery_status, string from_where)
	{
		string battery = string.Empty;

		// Charges below 4, including 0, are sent exactly; 5 gives "4-5" and 50 gives "41+".
		if (battery_status >= 41) battery = "41+";
		else if (battery_status >= 26) battery = "26-40";
		else if (battery_status >= 16) battery = "16-25";
		else if (battery_status >= 10) battery = "10-15";
		else if (battery_status >= 6) battery = "6-9";
		else if (battery_status >= 4) battery = "4-5";
		else battery = battery_status.ToString();

		string player_level = string.Empty;

		// A level of 12 gives "10-14"; any level under 2, including 0 or negatives, reports "1".
		if (current_lvl >= 70) player_level = "70+";
		else if (current_lvl >= 40) player_level = "40-69";
		else if (current_lvl >= 25) player_level = "25-39";
		else if (current_lvl >= 15) player_level = "15-24";
		else if (current_lvl >= 10) player_level = "10-14";
		else if (current_lvl >= 5) player_level = "5-8";
		else if (current_lvl >= 2) player_level = "2-4";
		else player_level = "1";

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("EnteredFrom", from_where);
		props.Add("PlayerLevel", player_level);
		props.Add("BatteryCharges", battery);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Store_Entered", props, false);

	}

	static public void SetStoreLeftTelemetry(int bought_premium)
	{
		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("BoughtPremium", bought_premium.ToString());

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Store_Left", props, false);
	}

	static public void SetStoreBoughtTelemetry(
		int current_lvl,
		int battery_status,
		CommunityManager.CommunityServiceState connection_state,
		string product,
		int times_bought_before,
		string from_where,
		string nation)
	{
		string battery = string.Empty;

		if (battery_status >= 41) battery = "41+";
		else if (battery_status >= 26) battery = "26-40";
		else if (battery_status >= 16) battery = "16-25";
		else if (battery_status >= 10) battery = "10-15";
		else if (battery_status >= 6) battery = "6-9";
		else if (battery_status >= 4) battery = "4-5";
		else battery = battery_status.ToString();

		string player_level = string.Empty;

		// Uses the same battery and level buckets as SetStoreEnteredTelemetry.
		if (current_lvl >= 70) player_level = "70+";
		else if (current_lvl >= 40) player_level = "40-69";
		else if (current_lvl >= 25) player_level = "25-39";
		else if (current_lvl >= 15) player_level = "15-24";
		else if (current_lvl >= 10) player_level = "10-14";
		else if (current_lvl >= 5) player_level = "5-8";
		else if (current_lvl >= 2) player_level = "2-4";
		else player_level = "1";

		string connected = string.Empty;

		switch (connection_state)
		{
			case CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN:
				{
					connected = "Connected";
				}
				break;
			default:
				{
					connected = "Not connected";
				}
				break;
		}

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("EnteredFrom", from_where);
		props.Add("BoughtPackage", product);
		props.Add("PlayerLevel", player_level);
		props.Add("BatteryCharges", battery);
		props.Add("ConnectionStatus", connected);
		props.Add("Model", SystemInfo.deviceModel);
		props.Add("Nationality", nation);

		// A first purchase (count zero or less) sends Store_FirstTimeBought without a TimesBought
		// key. Later purchases send Store_Bought with a bucketed count: 5 gives "4-5" and 20 gives
		// "16+".
		if (times_bought_before <= 0)
		{
			ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Store_FirstTimeBought", props, false);
		}
		else
		{
			string times = string.Empty;
			if (times_bought_before >= 16)
				times = "16+";
			else if (times_bought_before >= 9)
				times = "9-15";
			else if (times_bought_before >= 6)
				times = "6-8";
			else if (times_bought_before >= 4)
				times = "4-5";
			else if (times_bought_before >= 3)
				times = "3";
			else if (times_bought_before >= 2)
				times = "2";
			else
				times = "1";

			props.Add("TimesBought", times);
			ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Store_Bought", props, false);
		}
	}

	static public void SetVehicleUnlockedTelemetry(
		int current_lvl,
		string vehiclename,
		string category,
		string unlocked_how,
		bool use_lvl_range)
	{
		// The exact level is sent unless use_lvl_range asks for the bucket ladder.
		string player_level = current_lvl.ToString();

		if (use_lvl_range)
		{
			if (current_lvl >= 70) player_level = "70+";
			else if (current_lvl >= 40) player_level = "40-69";
			else if (current_lvl >= 25) player_level = "25-39";
			else if (current_lvl >= 15) player_level = "15-24";
			else if (current_lvl >= 10) player_level = "10-14";
			else if (current_lvl >= 5) player_level = "5-8";
			else if (current_lvl >= 2) player_level = "2-4";
			else player_level = "1";
		}

		Dictionary<string, string> props = new Dictionary<string, string>();

		// The keys carry the vehicle name and the event name carries the category, so each vehicle
		// and category gets its own names.
		props.Add(vehiclename + "_UnlockType", unlocked_how);
		props.Add(vehiclename + "_PlayerLevel", player_level);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Vehicle_Unlocked_" + category, props, false);

	}

	static public void SetCashPackageTelemetry(string packagename)
	{
		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("Type", packagename);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Bought_CashPackage", props, false);
	}

	static public void SetConversionTelemetry(int prem_cost, int prem_left, string what_converted)
	{
		//... "1-2","3-4","5-6","7-9","10+" ...

		string cost = string.Empty;

		// Any cost under 3, including 0 or negatives, reports "1-2".
		if (prem_cost >= 10) cost = "10+";
		else if (prem_cost >= 7) cost = "7-9";
		else if (prem_cost >= 5) cost = "5-6";
		else if (prem_cost >= 3) cost = "3-4";
		else cost = "1-2";

		string left = string.Empty;

		// 120 left gives "100-199"; anything under 10, including negatives, gives "0-9".
		if (prem_left >= 500) left = "500+";
		else if (prem_left >= 200) left = "200-499";
		else if (prem_left >= 100) left = "100-199";
		else if (prem_left >= 50) left = "50-99";
		else if (prem_left >= 25) left = "25-49";
		else if (prem_left >= 10) left = "10-24";
		else left = "0-9";

		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("PremiumCosts", cost);
		props.Add("PremiumLeft", left);
		props.Add("Why", what_converted);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Premium_Converted", props, false);
	}

	static public void SetRankingsMenuOpened(int current_lvl, int num_friends)
	{
		// This exact-number text is always replaced by the ladder below.
		string player_level = current_lvl.ToString();
		if (current_lvl >= 70) player_level = "70+";
		else if (current_lvl >= 40) player_level = "40-69";
		else if (current_lvl >= 25) player_level = "25-39";
		else if (current_lvl >= 15) player_level = "15-24";
		else if (current_lvl >= 10) player_level = "10-14";
		else if (current_lvl >= 5) player_level = "5-8";
		else if (current_lvl >= 2) player_level = "2-4";
		else player_level = "1";

		string num_friends_ = num_friends.ToString();
		// A friend count of 0 also reports "1", the same way as the level ladder.
		if (num_friends >= 70) num_friends_ = "70+";
		else if (num_friends >= 40) num_friends_ = "40-69";
		else if (num_friends >= 25) num_friends_ = "25-39";
		else if (num_friends >= 15) num_friends_ = "15-24";
		else if (num_friends >= 10) num_friends_ = "10-14";
		else if (num_friends >= 5) num_friends_ = "5-8";
		else if (num_friends >= 2) num_friends_ = "2-4";
		else num_friends_ = "1";



		Dictionary<string, string> props = new Dictionary<string, string>();

		props.Add("PlayerLevel", player_level);
		props.Add("NumberOfFriends", num_friends_);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Rankings_Visited", props, false);
	}

	static public void SetAchievementUnlocked(string achievement_id)
	{
		Dictionary<string, string> props = new Dictionary<string, string>();

		// The achievement id is the only property sent.
		props.Add("AchievementID", achievement_id);

		ComponentSingleton<Platform>.Instance.LogTelemetryEvent("Achievement_Unlocked", props, false);

	}

}
