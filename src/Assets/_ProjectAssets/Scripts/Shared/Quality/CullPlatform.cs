/*
 * At start, hides its object when Level_ reaches the active platform's MaxObjectLevel; otherwise
 * it just disables this component.
 */
using UnityEngine;


public class CullPlatform : CustomMonoBehaviour {

	public AllowedLevel Level_; 

	// Use this for initialization
	void Start () {
		if(RuntimeQualityManager.instance_ != null && (int)Level_ >= (int)RuntimeQualityManager.instance_.current_platform_config_.MaxObjectLevel)
			MyGameObject.SetActive(false); 
		else
			enabled = false; 
	}
} 
