/*
 * Asset describing one vehicle: shop values, physics and crash settings, attribute and range data,
 * and visual, effect and audio settings. UpdateFromCSV overwrites the shop and physics values from
 * one row of string fields, in stages that depend on the row length.
 */
using UnityEngine;
using System;

[Serializable]
public class VehicleDescription : ScriptableObject {

	
	
	public int id_;
	public string name_;
	public string category_;
    public int price_;
	public int deliverytime_;
	public int levelreq_;
    public int performanceindex_;
	
	// non visible
	public VehiclePhysicDesc physic_desc_;
	
	public float price_lvl_reduction_ = 10.0f;
	
	public float booster_pricemod_ = 1.0f;
	public float booster_premiummod_ = 1.0f;
	
	public CrashDesc crash_params_;

	// modifiers
	public VehicleAttributeSet vehicle_attributes_;// this can be used to get a fixed set of floats as the vehicle upgrades
	
	// ranges - these floats are used to limit the allowed values of physic_desc_
	public VehicleParameterRange paramiter_ranges_;
	
	/// visible stuff
	public RenderableDesc vehicle_renderables_;
	public EffectsDesc vehicle_effect_params_;
	
	public AudioDesc audio_desc_;



	public void UpdateFromCSV(string[] values) {
		// Column 0 is not read; rows with fewer than six fields change nothing.
		if (values.Length < 6)
			return;
		
		// Convert.ToInt32 throws on non-integer text, leaving any fields already written in place.
		price_= Convert.ToInt32(values[1]);
		price_lvl_reduction_ = Utils.GetFloatFromCommaSeparatedString(values[2]);
		levelreq_ = Convert.ToInt32(values[3]);
		booster_pricemod_ = Utils.GetFloatFromCommaSeparatedString(values[4]);
		booster_premiummod_ = Utils.GetFloatFromCommaSeparatedString(values[5]);

		// Rows of 6 to 18 fields update only the shop values.
		if (values.Length < 19)
			return;
		
		physic_desc_.motor_scale_ = Utils.GetFloatFromCommaSeparatedString(values[6]);
		physic_desc_.motor_power_ = Convert.ToInt32(values[7]);
		physic_desc_.max_speed_ = Convert.ToInt32(values[8]);
		physic_desc_.break_force_ = Convert.ToInt32(values[9]);
		physic_desc_.handling_factor_ = Utils.GetFloatFromCommaSeparatedString(values[10]);

		// Column 11 is skipped.
		physic_desc_.cornering_threshold_overflow_div_ = Utils.GetFloatFromCommaSeparatedString(values[12]);
		physic_desc_.cornering_deceleration_increase_ = Convert.ToInt32(values[13]);
		physic_desc_.corner_evaluation_multiplier_ = Utils.GetFloatFromCommaSeparatedString(values[14]);
		physic_desc_.drift_boost_factor_ = Utils.GetFloatFromCommaSeparatedString(values[15]);
		physic_desc_.current_time_on_gass_smooth_time_damp_ = Utils.GetFloatFromCommaSeparatedString(values[16]);
		physic_desc_.slip_to_bail_factor_ = Utils.GetFloatFromCommaSeparatedString(values[17]);
		physic_desc_.cornering_boost_time_ = Utils.GetFloatFromCommaSeparatedString(values[18]);

		int i = 19;
		// handling ranges - not used on most vehicles
		if (values.Length < i + paramiter_ranges_.paramiter_ranges_.Length) {
			return;
		}
		
		for (int j = 0; j < paramiter_ranges_.paramiter_ranges_.Length; j++) {
			Utils.GetFloatFromCommaSeparatedString(values[i + j]);
		}


	}
}
