/*
 * Tracks the upgrade level of each upgrade type for one bought vehicle and saves it as a
 * length-prefixed binary record. UpgradeVehicle checks CanUpgradeVehicle, which calls HasUpgrade,
 * so a level is stored only when it is higher than the current one for that type or the current
 * one is negative.
 */
using UnityEngine;
using System.IO;

public class BoughtVehicleStatus
{
	public int		vehicle_id_;
	public int[]	upgrades_;
	
	public BoughtVehicleStatus()
	{
		// Four upgrade types by default; Read can grow this array but never shrinks it.
		upgrades_ = new int[4];
	}
	
	public BoughtVehicleStatus(int id) : this()
	{
		vehicle_id_ = id;
	}
	
	public int GetUpgradeLevel(int type)
	{
		if (type >= upgrades_.Length)
		{
			return 0;
		}
		return upgrades_[type];
	}
	
	public bool HasUpgrade(int type, int upgrade_num)
	{
		if (type >= upgrades_.Length || upgrades_[type] < 0)
		{
			return false;
		}
		// Example: stored level 2 returns true for 1 or 2 and false for 3, so UpgradeVehicle
		// cannot lower a level.
		return upgrade_num <= upgrades_[type];
	}
	
	public bool CanUpgradeVehicle(int type, int upgrade_num)
	{
		// check if we have type or, we have upgraded this yet
		if (type >= upgrades_.Length || HasUpgrade(type, upgrade_num))
		{
			return false;
		}
		return true;
	}
	
	public bool UpgradeVehicle(int type, int upgrade_num)
	{
		if (!CanUpgradeVehicle(type, upgrade_num))
		{
			return false;
		}
		
		upgrades_[type] = upgrade_num;
		
		return true;
	}
	
	public void Read(BinaryReader reader)
	{
		vehicle_id_ 			= reader.ReadInt32();
		
		int num_upgrades 		= reader.ReadInt32();
		// If fewer values were saved than the array holds, the trailing entries keep their current
		// values.
		if (upgrades_.Length < num_upgrades)
		{
			System.Array.Resize(ref upgrades_, num_upgrades);
		}
		for (int i=0; i<num_upgrades; ++i)
		{
			upgrades_[i] 		= reader.ReadInt32();
		}
	}
	
	public void Write(BinaryWriter writer)
	{
		writer.Write(vehicle_id_);
		writer.Write(upgrades_.Length);
		for (int i=0; i<upgrades_.Length; ++i)
		{
			writer.Write(upgrades_[i]);
		}
	}
}
