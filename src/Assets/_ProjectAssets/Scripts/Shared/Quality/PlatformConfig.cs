/*
 * Describes one platform profile: a list of prototype conditions on device properties, plus the
 * frame-rate, quality, swap and controller settings to use when it matches. platformMatch tests
 * the conditions against the property strings collected by RuntimeQualityManager, indexed by each
 * prototype's item_id_, and every condition must pass; the manager treats a config with no
 * prototypes as the fallback.
 */
using UnityEngine;


[System.Serializable]
public class PlatformPrototype
{
	/// <summary>
	/// item_id_ doubles as an index into the device-property array, and item_value_ is read as a
	/// number unless comparison_type_ is MATCH_VALUE.
	/// </summary>
	public SystemConfigrationParams item_id_;
	public string item_value_ = string.Empty;
	public ComparisonType comparison_type_;
}

public class PlatformConfig : ScriptableObject {

	public PlatformPrototype[] platform_prototypes_;

	public bool disable_audio_;
	public bool enable_dynamic_quality_ = true;
	public bool upquality_allowed_;

	public int target_frame_rate_ = 30;
	public int quality_frame_delta_ = 5;
	public float allowed_frame_delta_time_ = 10f;
	public float min_time_between_quality_changes_ = 10f;
	public int max_quality_setting_ = int.MaxValue;

	public MaterialSwaplist material_swaps_; 
	public string material_swaplist_root_ = string.Empty;

	public ShaderSwapList shader_swaps_;

	public CustomQualitySetting[] custom_quality_;

	public string custom_platform_controller_ = string.Empty; //custom platform specific controller

	public AllowedLevel MaxObjectLevel = AllowedLevel.MAX_LEVEL_; 

	public bool platformMatch(ref string[] current_configuration_)
	{
		for(int i = 0 ; i < platform_prototypes_.Length; ++i)
		{
			string current_configuration_value_ = platform_prototypes_[i].item_value_; 
			string current_configuration_value = current_configuration_[(int)platform_prototypes_[i].item_id_]; 
			switch(platform_prototypes_[i].item_id_)
			{
			// For non-iPod models both sides shrink to the single character before the first
			// comma, so an expected "Model7,2" becomes "7"; an iPad on the device side becomes
			// "4".
			case SystemConfigrationParams.deviceModel:
				if(current_configuration_value.Contains("iPod") == false){
					int userIndex = current_configuration_value_.IndexOf("," )-1;
					if (userIndex >= 0 && userIndex+1 < current_configuration_value_.Length)
						current_configuration_value_ = current_configuration_value_.Substring(userIndex,1);
					if(current_configuration_value.Contains("iPad")){
						current_configuration_value = "4"; 
					} else {
						userIndex = current_configuration_value.IndexOf("," )-1;
						if (userIndex >= 0 && userIndex+1 < current_configuration_value.Length)
							current_configuration_value = current_configuration_value.Substring(userIndex,1);	
					}
					StaticDbg.__LOG("device model: " + current_configuration_value_ + " vs " + current_configuration_value ); 
				}
				
				break;
			}
			int current_configuration_value_int = 0; 
			int current_configuration_int = 0; 
			
			// A non-numeric side fails the whole match; LOWER_VALUE needs the device below the
			// threshold, BIGGER_EQUAL_VALUE at or above it.
			if(platform_prototypes_[i].comparison_type_ != ComparisonType.MATCH_VALUE)
			{
				if(int.TryParse(current_configuration_value_, out current_configuration_value_int) == false)
					return false; 
				if(int.TryParse(current_configuration_value, out current_configuration_int) == false)
					return false; 
			}
			
			switch(platform_prototypes_[i].comparison_type_)
			{
			case ComparisonType.MATCH_VALUE:
				if(current_configuration_value_ != current_configuration_value)
					return false; 
				break;
			case ComparisonType.LOWER_VALUE:
				if(current_configuration_int >= current_configuration_value_int)
					return false; 
				break;
			case ComparisonType.BIGGER_EQUAL_VALUE:
				if(current_configuration_int < current_configuration_value_int)
					return false; 
				break;
			}
		}
		return true; 
	}
}
