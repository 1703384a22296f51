/*
 * Holds the challenge-mode rewards and timing values, which can be overwritten from a config file
 * in persistent storage. Each line of the file is one integer, read in field order.
 */
using System;
using UnityEngine;

public class ChallengeModeConfig : EventConfig
{
	// config values from data
	public int 		firsttime_reward_ 	= 10;
	public int 		std_reward_ 		= 1000;
	public int		update_time_		= 5;
	public int 		days_until_rechallenge_ = 8;

	//***************************************
	//
	//***************************************
	public ChallengeModeConfig()
	{
	}

	//***************************************
	//
	//***************************************
	public void UpdateFromStorageDevice()
	{
		string data_path = Application.persistentDataPath + "/ChallengeModeData.cfg";
		
		if(!System.IO.File.Exists(data_path))
		{
			return;
		}
		
		StaticDbg.__LOG("update ChallengeModeData from storage");
		string[] lines = System.IO.File.ReadAllLines(data_path);
		this.UpdateFromCSV(lines);			
	}
	
	//***************************************
	//
	//***************************************
	public void UpdateFromCSV(string[] values)
	{		
		// Files with fewer than three lines are ignored and the defaults stay. Only the first
		// three values are read, so `days_until_rechallenge_` keeps its default.
		if(values.Length < 3)
		{
			return;
		}
		
		firsttime_reward_ 	= System.Convert.ToInt32(values[0]);
		std_reward_		 	= System.Convert.ToInt32(values[1]);
		update_time_		= System.Convert.ToInt32(values[2]);
	}
}
