/*
 * Runs the top bar shared by the menu screens. It covers the currency, battery, objectives and
 * player level widgets, the back button and the top buttons. It also answers queries about whether
 * message boxes, their animations or tutorial panels are still showing. Show subscribes
 * applyBoughtProduct to the store's purchase delegate and Hide removes it, so the two calls must
 * stay paired: a second Show without Hide would add the handler twice and credit a premium
 * purchase twice on screen. Every cash or premium change runs organizeStatsPositions, which
 * resizes both currency backgrounds and shifts the cash block to fit the new text.
 */
using System;
using System.Collections;
using UnityEngine;

public class SharedTopMenu : MonoBehaviour
{
	public UILabel backbutton_name_;

	public UILabel store_label_;

	public UILabel obj_overview_label_;

	public UILabel obj_new_label_;

	public UISprite obj_icon_;

	public Transform screen_bg_transform_;

	public Transform button_transform_;

	public Transform tutorial_buttons_t_;

	public Transform back_button_marker_;

	public Transform battery_button_marker_;

	public Transform obj_tut_marker_;

	public PlayerStatusBar status_bar_;

	public BatteryStatus battery_status_;

	public CurrencyStatus currency_status_;

	public UIEventTrigger back_button_;

	public Messagebox message_box_;

	public Messagebox conversion_box_;

	public Messagebox prize_reward_box_;

	public Messagebox login_box_;

	public UnlockBox unlock_box_;

	public UnlockBox tutorial_unlock_box_;

	public TutorialMessageUI tutorial_ui_;

	public UIAtlas[] cup_atlas_;

	public void Show()
	{
		NGUITools.SetActive(base.gameObject, true);
		NGUITools.SetActive(currency_status_.transform.parent.gameObject, true);
		ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ += applyBoughtProduct;
	}

	public void Hide()
	{
		NGUITools.SetActive(base.gameObject, false);
		ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ -= applyBoughtProduct;
	}

	/// <summary>
	/// The back button shows only for the two WITH_BACK_BUTTON styles. Hiding it clears its click
	/// handlers, so a style that shows it again needs SetBackButton to rebind it. The top buttons
	/// depend on enum order: any style declared after CASH_INFO_WITH_BACK_BUTTON shows them.
	/// </summary>
	public void SetMenuStyle(TopMenuStyle menu_style, Action button_event = null)
	{
		bool show_back_button = menu_style == TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON || menu_style == TopMenuStyle.CASH_INFO_WITH_BACK_BUTTON;
		NGUITools.SetActive(back_button_.gameObject, show_back_button);
		if (!show_back_button)
		{
			back_button_.onClick.Clear();
		}
		NGUITools.SetActive(button_transform_.gameObject, menu_style > TopMenuStyle.CASH_INFO_WITH_BACK_BUTTON);
	}

	public void SetBackButton(string name, MonoBehaviour button_listener)
	{
		// An empty name hides the label's parent instead of localizing an empty key. The click
		// trigger is bound in either case.
		if (name == string.Empty)
		{
			NGUITools.SetActive(backbutton_name_.transform.parent.gameObject, false);
		}
		else
		{
			backbutton_name_.text = Localization.Get(name);
			NGUITools.SetActive(backbutton_name_.transform.parent.gameObject, true);
		}
		StartCoroutine(setOnClickTrigger(button_listener));
	}

	private IEnumerator setOnClickTrigger(MonoBehaviour button_listener)
	{
		float old_scale = Time.timeScale;
		// WaitForSeconds counts scaled time, so at a time scale of 0 it would never end. The scale
		// is raised to a tiny positive value and the wait is multiplied by the scale, which keeps
		// the real wait at 0.1 s; at a scale of 0.5 the wait is 0.05 scaled seconds, which is 0.1
		// real seconds.
		if (Time.timeScale <= 0f)
		{
			Time.timeScale = 1E-07f;
		}
		yield return new WaitForSeconds(0.1f * Time.timeScale);
		// The near-zero scale lasts only for the wait. Any other change to Time.timeScale made
		// during the wait is overwritten here.
		Time.timeScale = old_scale;
		back_button_.SetOnClickTrigger(button_listener, "OnExecuteBack");
	}

	public void SetPlayerLevelInfo(string name, int current_lvl, float current_xp_percent)
	{
		status_bar_.Init(name, current_lvl, current_xp_percent);
	}

	public void UpdateUsername(string name)
	{
		status_bar_.UpdateUsername(name);
	}

	public void SetPlayerStats(int cash, int premium)
	{
		currency_status_.Init(cash, premium);
		organizeStatsPositions();
	}

	public void AddCash(int old_cash, int cash_add)
	{
		// The label gets the final total first so that organizeStatsPositions sizes for the new
		// value before CurrencyStatus receives the old value. For example, old 900 plus 200 lays
		// out for 1100.
		currency_status_.playercash_.text = Utils.GetFormattedNumber(old_cash + cash_add);
		organizeStatsPositions();
		currency_status_.AddCash(old_cash, cash_add);
	}

	public void AddPremium(int old_premium, int premium_add)
	{
		currency_status_.playerstars_.text = Utils.GetFormattedNumber(old_premium + premium_add);
		organizeStatsPositions();
		currency_status_.AddPremium(old_premium, premium_add);
	}

	public void HideBatteryStatus()
	{
		NGUITools.SetActive(battery_status_.gameObject, false);
	}

	public void SetBatteryMaxCharges(int charges)
	{
		battery_status_.SetMaxCharges(charges);
	}

	public bool IsBatteryVisible()
	{
		return battery_status_.gameObject.activeSelf;
	}

	public void SetBatteryStatus(int charges)
	{
		// Setting charges makes the battery visible again after HideBatteryStatus.
		if (!IsBatteryVisible())
		{
			NGUITools.SetActive(battery_status_.gameObject, true);
		}
		battery_status_.SetCharges(charges);
	}

	public void DrainBatteryCharge(int charges_left, int drain_charges)
	{
		battery_status_.DrainCharge(charges_left, drain_charges);
	}

	public void SetObjectivesStatus(int num_completed, int num_total, int num_new)
	{
		// Shows completed/total, for example "3/10". When num_new is above zero the new-count
		// badge replaces the objectives icon; otherwise the icon shows.
		obj_overview_label_.text = num_completed + "/" + num_total;
		obj_new_label_.text = num_new.ToString();
		NGUITools.SetActive(obj_new_label_.transform.parent.gameObject, num_new > 0);
		NGUITools.SetActive(obj_icon_.gameObject, num_new <= 0);
	}

	public bool IsMessageBoxActive()
	{
		// activeInHierarchy is false if the box or any parent is inactive, so a hidden top menu
		// reports no open box.
		return message_box_.gameObject.activeInHierarchy || login_box_.gameObject.activeInHierarchy || prize_reward_box_.gameObject.activeInHierarchy;
	}

	public bool IsConversionBoxActive()
	{
		return conversion_box_.gameObject.activeInHierarchy;
	}

	public bool IsTextBoxAnimActive()
	{
		if (conversion_box_.AnimationActive() || message_box_.AnimationActive() || unlock_box_.AnimationActive() || login_box_.AnimationActive() || login_box_.AnimationActive())
		{
			return true;
		}
		return false;
	}

	public bool IsTutorialActive()
	{
		// The tutorial counts as active only when its UI is in the hierarchy and at least one
		// panel reports Active. An empty panel array gives false.
		if (!tutorial_ui_.gameObject.activeInHierarchy)
		{
			return false;
		}
		for (int i = 0; i < tutorial_ui_.tut_panels_.Length; i++)
		{
			if (tutorial_ui_.tut_panels_[i].Active)
			{
				return true;
			}
		}
		return false;
	}

	public void HideTutorial()
	{
		tutorial_ui_.Hide();
	}

	/// <summary>
	/// Each width is the printed text width plus padding, with a minimum. The premium background is
	/// text+120, at least 176. The cash block sits left of the premium block by premium text+45, at
	/// least 106. The cash background is cash text+86, at least 142. For example, premium text 40
	/// px wide gives 176 (160 is below the minimum) and an offset of 106 (85 is below the minimum).
	/// </summary>
	private void organizeStatsPositions()
	{
		UILabel cash_label = currency_status_.playercash_;
		UILabel stars_label = currency_status_.playerstars_;
		float width = 0f;
		Transform cash_t = cash_label.transform.parent;
		Transform stars_t = stars_label.transform.parent;
		// printedSize reflects the label's current text, so callers set the text before calling
		// this.
		Vector2 printed_size = stars_label.printedSize;
		width = Mathf.CeilToInt(printed_size.x) + 120;
		if (width < 176f)
		{
			width = 176f;
		}
		currency_status_.stars_bg_.width = (int)width;
		width = Mathf.CeilToInt(printed_size.x) + 45;
		if (width < 106f)
		{
			width = 106f;
		}
		cash_t.localPosition = new Vector3(stars_t.localPosition.x - width, cash_t.localPosition.y, 0f);
		printed_size = cash_label.printedSize;
		width = Mathf.CeilToInt(printed_size.x) + 86;
		if (width < 142f)
		{
			width = 142f;
		}
		currency_status_.cash_bg_.width = (int)width;
	}

	private void applyBoughtProduct(InAppProduct product)
	{
		// Only premium packages are credited here. The code treats current_premium_ as already
		// including the amount, so the display starts from the total minus the amount; a saved 500
		// with an amount of 100 shows 400 adding 100.
		if (!(product == null) && product.product_type_ == InAppProduct.ProductType.PREMIUM_PACKAGE)
		{
			AddPremium(SingletonManager.SaveGame.current_premium_ - product.amount_, product.amount_);
		}
	}

	public void SetIngameMode(bool is_tutorial)
	{
		// In game, the tutorial buttons replace the normal top buttons. tutorial_buttons_t_ may be
		// unassigned, hence the null check.
		NGUITools.SetActive(button_transform_.gameObject, !is_tutorial);
		if (tutorial_buttons_t_ != null)
		{
			NGUITools.SetActive(tutorial_buttons_t_.gameObject, is_tutorial);
		}
	}

	public void HideTopButtons()
	{
		NGUITools.SetActive(button_transform_.gameObject, false);
		if (tutorial_buttons_t_ != null)
		{
			NGUITools.SetActive(tutorial_buttons_t_.gameObject, false);
		}
	}
}
