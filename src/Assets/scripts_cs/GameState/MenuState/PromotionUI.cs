/*
 * Fills and toggles the promotion panel, which has three layouts in states_: index 0 for the
 * welcome package, 1 for the holiday package and 2 for the vehicle promotion. Each setter
 * activates only its own layout and toggles the parent of states_[0] on for the packages and off
 * for the vehicle. The package layouts show both prices with the currency symbol before or after
 * the amount. The vehicle layout shows premium prices and the time left. Vehicle images load from
 * Resources under UIGraphics/CarImages, and texture_to_unload_ records the loaded slot so
 * ClearTexture, which also runs on destroy, can unload it.
 */
using System;
using UnityEngine;

public class PromotionUI : AlphaTweenedPanel
{
	public GameObject[] states_;

	public UILabel[] header_;

	public UILabel[] old_price_;

	public UILabel[] new_price_;

	public UILabel[] cash_bonus_;

	public UILabel[] premium_bonus_;

	public UILabel price_reduction_;

	public UILabel xp_bonus_;

	public UILabel days_left_;

	public UILabel bt_label_;

	public UITexture[] vehicle_;

	public UISprite strikethrough_;

	/// <summary>
	/// -1 means there is no loaded image to release; otherwise the value is an index into vehicle_.
	/// </summary>
	private int texture_to_unload_ = -1;

	private void OnDestroy()
	{
		ClearTexture();
	}

	public void Show()
	{
		NGUITools.SetActive(base.gameObject, true);
	}

	public void Hide()
	{
		NGUITools.SetActive(base.gameObject, false);
	}

	public void ClearTexture()
	{
		// The marker is reset after releasing, so a second call does nothing.
		if (texture_to_unload_ >= 0)
		{
			if (vehicle_[texture_to_unload_] != null && vehicle_[texture_to_unload_].mainTexture != null)
			{
				Resources.UnloadAsset(vehicle_[texture_to_unload_].mainTexture);
				vehicle_[texture_to_unload_].mainTexture = null;
			}
			texture_to_unload_ = -1;
		}
	}

	public void SetWelcomePackageDescription(PromotionDescription promo_desc, double old_price, double new_price, string currency_code, bool code_after_price, string vehicle_pic)
	{
		NGUITools.SetActive(states_[0].transform.parent.gameObject, true);
		for (int i = 0; i < states_.Length; i++)
		{
			NGUITools.SetActive(states_[i], i == 0);
		}
		header_[0].text = Localization.Get("LB_WELCOME_PACKAGE");
		cash_bonus_[0].text = Utils.GetFormattedNumber(promo_desc.welcome_cash_);
		premium_bonus_[0].text = Utils.GetFormattedNumber(promo_desc.welcome_premium_) + "x";
		// With code_after_price the symbol follows the amount ("9.98 €"); otherwise it precedes it
		// ("$ 9.98"). The double is printed with the current culture's formatting.
		old_price_[0].text = (code_after_price ? (old_price + " " + currency_code) : (currency_code + " " + old_price));
		new_price_[0].text = (code_after_price ? (new_price + " " + currency_code) : (currency_code + " " + new_price));
		// The reduction is a fraction shown as a whole percent in place of %1, so 0.5 gives 50.
		int reduction_percent = Mathf.RoundToInt(promo_desc.welcome_reduc_ * 100f);
		string text = Localization.Get("LB_PRICE_OFF");
		text = text.Replace("%1", reduction_percent.ToString());
		price_reduction_.text = text;
		bt_label_.text = Localization.Get("LB_BUY");
		// For BIKE_1 nothing is loaded, and the slot keeps whatever texture it already has.
		if (!(vehicle_pic == "BIKE_1"))
		{
			texture_to_unload_ = 0;
			string texture_path = "UIGraphics/CarImages/" + vehicle_pic;
			vehicle_[0].mainTexture = (Texture)Resources.Load(texture_path);
		}
	}

	public void SetXmasPackageDescription(PromotionDescription promo_desc, double old_price, double new_price, string currency_code, bool code_after_price, string vehicle_pic)
	{
		NGUITools.SetActive(states_[0].transform.parent.gameObject, true);
		for (int i = 0; i < states_.Length; i++)
		{
			NGUITools.SetActive(states_[i], i == 1);
		}
		header_[0].text = Localization.Get("LB_HOLIDAY_SPECIAL");
		cash_bonus_[1].text = Utils.GetFormattedNumber(promo_desc.xmas_cash_);
		premium_bonus_[1].text = Utils.GetFormattedNumber(promo_desc.xmas_premium_) + "x";
		old_price_[0].text = (code_after_price ? (old_price + " " + currency_code) : (currency_code + " " + old_price));
		new_price_[0].text = (code_after_price ? (new_price + " " + currency_code) : (currency_code + " " + new_price));
		int reduction_percent = Mathf.RoundToInt(promo_desc.xmas_reduc_ * 100f);
		string text = Localization.Get("LB_PRICE_OFF");
		text = text.Replace("%1", reduction_percent.ToString());
		price_reduction_.text = text;
		bt_label_.text = Localization.Get("LB_BUY");
		if (!(vehicle_pic == "WINTER_3"))
		{
			texture_to_unload_ = 1;
			string texture_path = "UIGraphics/CarImages/" + vehicle_pic;
			vehicle_[1].mainTexture = (Texture)Resources.Load(texture_path);
		}
	}

	public void SetVehiclePromotionDescription(PromotionDescription promo_desc, string vehicle_name, int unlock_price, string vehicle_pic)
	{
		NGUITools.SetActive(states_[0].transform.parent.gameObject, false);
		for (int i = 0; i < states_.Length; i++)
		{
			NGUITools.SetActive(states_[i], i == 2);
		}
		header_[1].text = vehicle_name;
		int xp_percent = Mathf.RoundToInt(promo_desc.xp_bonus_ * 100f);
		xp_bonus_.text = xp_percent + "%";
		int reduction_percent = Mathf.RoundToInt(promo_desc.price_reduc_ * 100f);
		string text = Localization.Get("LB_PRICE_OFF");
		text = text.Replace("%1", reduction_percent.ToString());
		price_reduction_.text = text;
		// A negative price marks an owned vehicle. The price rows are hidden and the button reads
		// Continue.
		if (unlock_price < 0)
		{
			bt_label_.text = Localization.Get("BT_CONTINUE");
			NGUITools.SetActive(price_reduction_.transform.parent.gameObject, false);
			NGUITools.SetActive(new_price_[1].transform.parent.gameObject, false);
			NGUITools.SetActive(old_price_[1].transform.parent.gameObject, false);
		}
		else
		{
			bt_label_.text = Localization.Get("LB_BUY");
			old_price_[1].text = Utils.GetFormattedNumber(unlock_price);
			// The new price is the unlock price × price_reduc_, rounded: 900 × 0.7 gives 630. The
			// strikethrough is 10 px wider than the printed old price.
			new_price_[1].text = Utils.GetFormattedNumber(Mathf.RoundToInt((float)unlock_price * promo_desc.price_reduc_));
			strikethrough_.width = (int)old_price_[1].printedSize.x + 10;
		}
		TimeSpan timeSpan = promo_desc.EndsIn();
		// One hour or less, including an expired, negative span, shows "1" with the singular hour
		// label if that label exists. A span of 24 to 48 hours shows "1" day. Two or more days
		// show the day count. Anything else shows hours rounded up, so 5.2 hours shows 6.
		if (timeSpan.TotalHours <= 1.0)
		{
			days_left_.text = "1 " + ((!Localization.Exists("LB_HOUR_LEFT")) ? Localization.Get("LB_HOURS_LEFT") : Localization.Get("LB_HOUR_LEFT"));
		}
		else if (timeSpan.Days == 1)
		{
			days_left_.text = "1 " + ((!Localization.Exists("LB_DAY_LEFT")) ? Localization.Get("LB_DAYS_LEFT") : Localization.Get("LB_DAY_LEFT"));
		}
		else
		{
			days_left_.text = ((timeSpan.Days >= 1) ? (timeSpan.Days + " " + Localization.Get("LB_DAYS_LEFT")) : (Mathf.CeilToInt((float)timeSpan.TotalHours) + " " + Localization.Get("LB_HOURS_LEFT")));
		}
		if (!(vehicle_pic == "FORMULA_3"))
		{
			texture_to_unload_ = 2;
			string texture_path = "UIGraphics/CarImages/" + vehicle_pic;
			vehicle_[2].mainTexture = (Texture)Resources.Load(texture_path);
		}
	}
}
