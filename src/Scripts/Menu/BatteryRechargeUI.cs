/*
 * Recharge panel view driven by BatteryChargeState. It toggles state objects for "needs charges"
 * or "full" and for ads allowed or disabled, lets the ad button be pressed only when an ad is
 * available, and writes the countdown and cost into its labels. states_ needs at least four
 * entries: 0 needs charges, 1 full, 2 ads disabled, 3 ads allowed.
 */
using UnityEngine;

public class BatteryRechargeUI : PositionTweenedPanel {

	public UILabel charge_time_;
	public UILabel[] charge_costs_;
	public UILabel free_recharge_;
	public UILabel full_charge_txt_;
	
	public UISprite ad_button_;
	public GameObject[] states_;
	
	public GameObject back_bt_;
	
	public UIWidget[] tutorial_hightlights_;
	public Transform tutorial_marker_;

	//------------------------------------------------------------------------------
	public void Init(bool needs_charges) {
		if (needs_charges) {
			// The countdown label only needs positioning when the "needs charges" state is shown.
			adjustChargeTimePosition();
		}
		NGUITools.SetActive(states_[0], needs_charges);
		NGUITools.SetActive(states_[1], !needs_charges);
	}

	//------------------------------------------------------------------------------
	public void AllowAds(bool flag, bool ad_available) {
		NGUITools.SetActive(states_[2], !flag);		
		NGUITools.SetActive(states_[3], flag);		
		
		ad_button_.color = ad_available ? UIUtils.COLOR_LBLUE : UIUtils.COLOR_BUTTON_PRESSED;
		// The click collider sits on the button sprite's parent, so disabling it blocks presses
		// while no ad is available.
		ad_button_.transform.parent.collider.enabled = ad_available;
	}
	
	//------------------------------------------------------------------------------
	public void SetRechargeTimeAndCosts(string time, string costs) {
		charge_time_.text = time;
		// Every cost label receives the same text.
		for (int i = 0; i < charge_costs_.Length; i++) {
			charge_costs_[i].text = costs;
		}
	}
	
	//------------------------------------------------------------------------------
	void adjustChargeTimePosition() {
		// move charge_time label while keeping it centered
		full_charge_txt_.text = Localization.Get("LB_RECHARGED_TIME");
		Vector2 txt_size = full_charge_txt_.printedSize;
		Transform t = charge_time_.transform;
		// Places the countdown after the localized text: a printed width of 300.4 rounds up to 301
		// and gives x = 161.
		t.localPosition = new Vector3(Mathf.CeilToInt(txt_size.x) - 140.0f, t.localPosition.y, 0);
	}
}
