using UnityEngine;
using System.IO;


public class LevelSystem : ScriptableObject
{
	public int[]	level_reqs_ = new int[100];

	public int[]	xp_boost_steps_ = new int[1];
	public float[]	xp_boost_values_ = new float[1];

	// this is the actual amount of levels reachable (-1)
	public int GetNumLevels()
	{
		return level_reqs_.Length;
	}

	// return the highest possible value
	public int GetCurrentPlayerLevel(int current_xp)
	{
		// GetCurrentLevelStep counts the requirements already reached. With reqs {0,100,250}, 120
		// xp gives step 2 and level 1. Below the first requirement the level is clamped to 0.
		int highest_level = GetCurrentLevelStep(current_xp) - 1;

		// check if level is 0
		if (highest_level < 0)
			highest_level = 0;

		return highest_level;
	}
	
	public int GetCurrentLevelStep(int current_xp)
	{
		// With no requirements the step is 1, so the player level is 0.
		if (level_reqs_.Length <= 0)
			return 1;

		// check for the last step
		int xp_states = level_reqs_.Length;
		for (int i = 0; i < xp_states; ++i)
		{
			if (current_xp < level_reqs_[i])
			{
				return i;
			}
		}

		return xp_states;
	}

	public float GetPercentToNextLevel(int player_lvl, int current_xp)
	{
		// get the current max lvl step
		int current_lvl_step = GetCurrentLevelStep(current_xp);

		// get number of levels
		int num_levels = level_reqs_.Length;
		
		// if the player is above the current xp requirement, take the next requirement step
		if (player_lvl >= current_lvl_step)
		{
			current_lvl_step = player_lvl + 1;
		}

		// return 100% because the player is at the max level
		if (current_lvl_step >= num_levels)
			return 1f;

		// With reqs {0,100,250} and 175 xp: (175 - 100) / (250 - 100) = 0.5.
		float xp_delta = current_xp - level_reqs_[current_lvl_step - 1];
		int next_level_req = level_reqs_[current_lvl_step] - level_reqs_[current_lvl_step - 1];

		if (xp_delta <= 0f || next_level_req <= 0)
			return 0f;

		return (xp_delta / next_level_req);
	}

	public int GetXPToNextLevel(int current_xp)
	{
		// get the current max lvl step
		int current_lvl_step = GetCurrentLevelStep(current_xp);
		
		// no more xp needed because the player is at the max level
		if (current_lvl_step >= level_reqs_.Length)
			return 0;

		// With reqs {0,100,250} and 120 xp, this returns 130.
		return (level_reqs_[current_lvl_step] - current_xp);
	}

	public int GetXPNeededForLevel(int lvl, bool without_prev_lvl = false)
	{
		if (lvl >= level_reqs_.Length)
			return 0;

		if (without_prev_lvl && lvl > 0)
			return (level_reqs_[lvl] - level_reqs_[lvl - 1]);
		else
			return level_reqs_[lvl];
	}

	/// <summary>
	/// Returns the boost of the first step whose threshold is above lvl, which expects ascending
	/// steps. With steps {10,20} and values {0.1,0.25}, level 5 gives 0.1, and levels 15 and 30
	/// give 0.25. Past all steps the last value applies.
	/// </summary>
	public float GetXPBoostForLevel(int lvl)
	{
		if (xp_boost_steps_ == null || xp_boost_values_ == null || xp_boost_values_.Length <= 0)
			return 0f;

		for (int i = 0; i < xp_boost_steps_.Length; ++i)
		{
			if (lvl < xp_boost_steps_[i])
			{
				if (i < xp_boost_values_.Length)
					return xp_boost_values_[i];
				else
					break;
			}
		}

		return xp_boost_values_[xp_boost_values_.Length - 1];
	}

	public void UpdateFromStorageDevice()
	{
		if (File.Exists(
			Application.persistentDataPath
			+ "/LevelSystemData.cfg"))
		{
			StaticDbg.__LOG("update LevelSystemData from storage");
			string[] filecontent = File.ReadAllLines(
				Application.persistentDataPath
				+ "/LevelSystemData.cfg");
			UpdateConfigFileFromCSV(filecontent);
		}
	}

	/// <summary>
	/// Line layout: the level count, then one requirement per line, then optionally a boost count
	/// followed by step and percent line pairs. A non-numeric line throws FormatException, and a
	/// file too short for the stated counts throws IndexOutOfRangeException.
	/// </summary>
	public void UpdateConfigFileFromCSV(string[] filecontent)
	{
		int config_idx = 0;

		int num_levels = System.Convert.ToInt32(filecontent[config_idx]);
		
		// update num levels
		if (level_reqs_.Length != num_levels)
		{
			System.Array.Resize<int>(ref level_reqs_, num_levels);
		}
		++config_idx;
		for (int i = 0; i < level_reqs_.Length; ++i)
		{
			// update the level requirements
			level_reqs_[i] = System.Convert.ToInt32(filecontent[config_idx]);
			++config_idx;
		}

		// A file that ends after the requirements leaves the boost tables unchanged.
		if (filecontent.Length < config_idx + 1)
			return;

		int num_steps = System.Convert.ToInt32(filecontent[config_idx]);
		
		// update num steps
		System.Array.Resize<int>(ref xp_boost_steps_, num_steps);
		System.Array.Resize<float>(ref xp_boost_values_, num_steps);
		++config_idx;
		for (int i = 0; i < xp_boost_steps_.Length; ++i)
		{
			// update the level requirements
			xp_boost_steps_[i] = System.Convert.ToInt32(filecontent[config_idx]);
			// Percent is stored as an integer, so 25 becomes 0.25.
			xp_boost_values_[i] = System.Convert.ToInt32(filecontent[config_idx + 1]) / 100.0f;
			config_idx += 2;
		}
	}
}
