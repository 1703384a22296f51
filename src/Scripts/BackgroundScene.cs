/*
 * Wraps the background scene object so callers can show or hide it, switch the car camera object
 * on or off, and attach objects under the garage scene root.
 */
using UnityEngine;

public class BackgroundScene : MonoBehaviour {

	public GameObject car_cam_;
	
	// sometimes we want to place some stuff in the level scene
	public GameObject garage_scene_;

	//------------------------------------------------------------------------------
	public void Show() {
		if (!gameObject.activeSelf) {
			gameObject.SetActive(true);
		}
	}

	//------------------------------------------------------------------------------
	public void Hide() {
		gameObject.SetActive(false);
	}
	
	//------------------------------------------------------------------------------
	public void ActivateCarCamera(bool flag) {
		car_cam_.SetActive(flag);
	}
	
	//------------------------------------------------------------------------------
	public void AddToGarageScene(GameObject obj) {
		// SetChild resets local position, rotation and scale, so the object lands at the garage
		// root's origin with unit scale, whatever its earlier pose was.
		Utils.SetChild(obj, garage_scene_.transform);
	}
}
