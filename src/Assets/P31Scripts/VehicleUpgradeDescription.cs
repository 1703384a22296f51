/*
 * Upgrade asset with a base price and per-tier data. A premium tier's price factor is its premium
 * price, while a cash tier's price is the factor times the base price, rounded up. UpdateFromCSV
 * fills the base price and tier factors, and expects every tier entry to exist.
 */
using UnityEngine;
using System;

[Serializable]
public class UpgradeTier {
	public bool is_premium_;
	public float price_factor_;
	public int delivery_time_;
}

[Serializable]
public class VehicleUpgradeDescription : ScriptableObject {
	//////////Id and Basic Values////////
	// Id unique
	public int id_;
	public int base_price_;
	
	public UpgradeTier[] tiers_ = new UpgradeTier[5];

	/// Methods ///

	public bool IsPremiumUpgrade(int tier) {
		// Only the upper bound is checked; a negative tier throws.
		if (tier >= tiers_.Length)
			return false;
		
		return tiers_[tier].is_premium_;
	}
	
	public int GetPremiumPrice(int tier) {
		if (tier >= tiers_.Length || !IsPremiumUpgrade(tier)) {
			return 0;
		}
		
		return (int)tiers_[tier].price_factor_;
	}
	
	public int GetCashPrice(int tier) {
		if (tier >= tiers_.Length || IsPremiumUpgrade(tier)) {
			return 0;
		}
		
		// Example: a factor of 1.5 × base price 199 = 298.5, charged as 299.
		int price = Mathf.CeilToInt(tiers_[tier].price_factor_ * base_price_);
		
		return price;
	}
	
	public int DeliveryTime(int tier) {
		if (tier >= tiers_.Length) {
			return 0;
		}

		return tiers_[tier].delivery_time_;
	}

	public void UpdateFromCSV(string[] values) {
		if (values.Length < 7)
			return;
		
		base_price_= Convert.ToInt32(values[1]);
		
		for (int i = 0; i < tiers_.Length; i++) {
			// Tier i reads column i + 2; with seven fields, all five tiers are filled.
			if (i >= values.Length-2)
				break;
			
			tiers_[i].price_factor_ = Utils.GetFloatFromCommaSeparatedString(values[i+2]);
		}
	}
}
