/*
 * Holds the power-up screen's widgets and turns slot data from the selection state into visible
 * entries. InitPowerUpStatus sets text, icon and prices, while UpdatePowerUpStatus refreshes only
 * the remaining count.
 */
using UnityEngine;

public class PowerUpUI : MonoBehaviour
{
	public PositionTweenedPanel poweruplist_;
	public PositionTweenedPanel bottom_buttons_;
	/// <summary>
	/// Indexed by slot type 0 to 3.
	/// </summary>
	public PowerUpDescriptor[] powerups_ = new PowerUpDescriptor[4];
	
	public Transform select_powerup_tut_marker_;
	
	public UIWidget[] tutorial_hightlights_;

	public UIWidget[] battery_tut_hightlights_;
	
	public GameObject[] bottom_states_;
	
	public PowerUpUI()
	{
	}
	
	public void Show()
	{
		NGUITools.SetActive(this.gameObject, true);
	}
	
	public void Hide()
	{
		NGUITools.SetActive(this.gameObject, false);
	}
	
	public void AllowAds(bool flag)
	{
		// Exactly one of the first two bottom states is active: index 1 when ads are allowed,
		// index 0 otherwise.
		NGUITools.SetActive(bottom_states_[0], !flag);
		NGUITools.SetActive(bottom_states_[1], flag);
	}

	public void InitPowerUpStatus(int type, string name, string desc, string icon, bool active, int num_left, int cash_price, int premium_price)
	{
		// Passes the inverse of the booster's active flag.
		powerups_[type].InitPowerUp(name, desc, icon, cash_price, premium_price, !active);
		
		UpdatePowerUpStatus(type, num_left);
	}
	
	public void UpdatePowerUpStatus(int type, int num_left)
	{
		// Any count of zero or below shows "0" with the false flag.
		if (num_left > 0) {
			string label = string.Empty;
			label = num_left.ToString();
			
			powerups_[type].UpdatePowerUp(true, label);
		}
		else {
			string label = "0";
			
			powerups_[type].UpdatePowerUp(false, label);
		}
	}
}
