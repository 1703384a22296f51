/*
 * Menu game state for refilling battery charges, either by paying premium currency or by watching
 * a rewarded ad through Vungle. OnEnter subscribes to the ad-finished event and reads the save
 * game and config. It then opens the recharge panel, or first the battery icon tutorial, and
 * starts a coroutine that shows the time to the next charge and the full-refill cost once per
 * second. OnRechargePressed and OnAdEndedEvent change the save game and save it at once. OnLeave
 * unsubscribes and ends the timer loop by clearing update_battery_.
 */
using UnityEngine;
using System.Collections;

public class BatteryChargeState : GameState {
	
	//==============================================================================
	// Components
	//==============================================================================

	public BatteryRechargeUI ui_;
	public SharedTopMenu top_menu_;
	
	//==============================================================================
	// Private
	//==============================================================================

	bool tutorial_active_ = false;
	/// <summary>
	/// Loop flag for updateRechargeTimer; it is cleared in OnLeave or when the battery is full, and
	/// the coroutine ends at its next check.
	/// </summary>
	bool update_battery_ = false;
	/// <summary>
	/// Copied from config in OnEnter: a value of 0 or less disables ads in the panel, and 1 to 4
	/// select how OnViewClipPressed calls playAd.
	/// </summary>
	int ad_status_;
	/// <summary>
	/// Moment the next charge is due, computed as LastBatteryDrain plus fuel_recharge_time_
	/// seconds.
	/// </summary>
	System.DateTime charged_time_;
	
	GameConfig gameconfig_;
	
	//==============================================================================
	// Inherited Methods
	//==============================================================================
	
	//------------------------------------------------------------------------------	
	public override void OnLoad() {
	}
	
	//------------------------------------------------------------------------------	
	public override void OnEnter(System.Collections.Hashtable info) {
		// Removed again in OnLeave; OnOverride does not remove it, so completed ads still count
		// while another state is on top.
		Vungle.onAdFinishedEvent += OnAdEndedEvent;
		SaveGame save_game = SingletonManager.SaveGame;

		gameconfig_ = SingletonManager.MenuScene.gameconfig_;
		
		// Number of missing charges: with a total of 5 and a status of 3 this is 2, so the panel
		// opens in its "needs charges" state.
		int charges_left = gameconfig_.total_fuel_charges_ - save_game.BatteryStatus;

		// For example, a last drain at time T with a recharge time of 600 gives a due time of T
		// plus 10 minutes.
		charged_time_ = save_game.LastBatteryDrain.AddSeconds(gameconfig_.fuel_recharge_time_);
		update_battery_ = true;
		ad_status_ = gameconfig_.fuel_for_ads_status_;
		ui_.Init(charges_left > 0);
		
		// Tutorial
		if (save_game.wasTutorialScreenShown(TutorialScreens.BATTERY_ICON_INTRODUCTION)) {
			tutorial_active_ = false;
			ui_.ShowPanel(null);
		} else {
			tutorial_active_ = true;
			// While the battery icon tutorial has not been shown, the panel is not opened here;
			// batteryIconTutorialDone, passed as the callback, opens it.
			SingletonManager.MenuScene.HideTutorialMessage(top_menu_.battery_status_.gameObject, batteryIconTutorialDone);
		}
		
		// Advertisement
		ui_.AllowAds(ad_status_ > 0, Vungle.isAdvertAvailable());

		// Menu Setup
		top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
		top_menu_.SetBackButton("LB_BATTERY", this);
		// The coroutine keeps running until update_battery_ turns false.
		StartCoroutine(updateRechargeTimer());
	}
	
	//------------------------------------------------------------------------------
	public override void OnLeave() {
		Vungle.onAdFinishedEvent -= OnAdEndedEvent;
		update_battery_ = false;
		ui_.ClearPanel();
	}
	
	//------------------------------------------------------------------------------
	public override void OnUpdate() {
	}
	
	//------------------------------------------------------------------------------
	public override void OnOverride() {
		// Another state is pushed on top, so the panel is cleared here and rebuilt instantly in
		// OnResume.
		ui_.ClearPanel();
	}
	
	//------------------------------------------------------------------------------
	public override void OnResume(Hashtable info) {
		top_menu_.SetBackButton("LB_BATTERY", this);
		ui_.ShowPanelInstantly();
	}
	
	//------------------------------------------------------------------------------
	public override bool HasPendingTasks() {
		// The state reports pending work for as long as the panel animation runs.
		return ui_.AnimationActive();
	}
	
	//------------------------------------------------------------------------------
	public override void OnGUIUpdate() {
	}
	
	//------------------------------------------------------------------------------
	public void OnRechargePressed() {
		SaveGame save_game = SingletonManager.SaveGame;
		int max_charges = gameconfig_.total_fuel_charges_;

		// During the tutorial the refill is free; otherwise it costs missing charges times
		// cost_per_fuel_, e.g. 2 missing at 10 each costs 20.
		int recharge_costs = tutorial_active_ ? 0 : (max_charges - save_game.BatteryStatus) * gameconfig_.cost_per_fuel_;
		
		// With too little premium currency, the store opens and the battery state stays unchanged.
		if (save_game.current_premium_ < recharge_costs) {
			SingletonManager.MenuScene.OpenPremiumStore();
			return;
		}

		SingletonManager.SoundTools.playSoundOneShot("battery_recharge", 0, SingletonManager.AudioMixer.battery_recharge_vol_, false, 1.0f, 1.0f);

		top_menu_.SetBatteryStatus(max_charges);
		// Receives the balance from before the purchase plus a negative delta, because the save
		// game is only debited below.
		top_menu_.AddPremium(save_game.current_premium_, -recharge_costs);

		save_game.BatteryStatus = max_charges;
		// Resetting LastBatteryDrain restarts the recharge timer from now.
		save_game.LastBatteryDrain = System.DateTime.Now;
		save_game.current_premium_ -= recharge_costs;
		save_game.HadFreeRecharge = true;
		
		// Saved at once so that the purchase is persisted immediately.
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		
		OnExecuteBack();
	}

	//------------------------------------------------------------------------------
	public void OnExecuteBack() {
		// The tutorial is marked as shown only when leaving while it was active, so it does not
		// appear again.
		if (tutorial_active_) {
			SingletonManager.SaveGame.setTutorialScreenShown(TutorialScreens.BATTERY_ICON_INTRODUCTION);
			ComponentSingleton<ManagedSaveData>.Instance.Save();
		}
		
		ui_.HidePanel(false, null);
		SingletonManager.GameStateManager.popState();
	}
	
	System.Collections.IEnumerator updateRechargeTimer() {
		while(update_battery_) {
			SaveGame save_game = SingletonManager.SaveGame;
			int max_charges = gameconfig_.total_fuel_charges_;
			// Uses the same cost formula as OnRechargePressed but without the tutorial exemption;
			// a cost of zero or less means the battery is full, so the panel switches to its full
			// state and the loop stops.
			int recharge_costs = (max_charges - save_game.BatteryStatus) * gameconfig_.cost_per_fuel_;
			if (recharge_costs <= 0) {
				update_battery_ = false;
				ui_.Init(false);
				break;
			}
			
			float seconds_left = (float) charged_time_.Subtract(System.DateTime.Now).TotalSeconds;
			// Once the due time has passed, it is recomputed from the saved LastBatteryDrain in
			// case that changed since OnEnter; if it is still in the past, the display is clamped
			// to 0.
			if (seconds_left <= 0) {
				charged_time_ = SingletonManager.SaveGame.LastBatteryDrain.AddSeconds(gameconfig_.fuel_recharge_time_);
				seconds_left = (float) charged_time_.Subtract(System.DateTime.Now).TotalSeconds;
			} 
			
			if (seconds_left <= 0) {
				seconds_left = 0;
			}

			// For example, 125.7 seconds left displays as "2:05".
			ui_.SetRechargeTimeAndCosts(Utils.ConvertTimeString(seconds_left, Utils.TimeType.MIN_SEC), recharge_costs.ToString());
			yield return new WaitForSeconds(1.0f);
		}
	}

	//------------------------------------------------------------------------------
	public void OnViewClipPressed() {
		// Statuses 1 and 2 play the ad without a user id, 3 and 4 pass the save game's
		// CommunityID, and any other value plays nothing.
		switch (ad_status_) {
		case 1:
			Vungle.playAd(false, string.Empty, (int) AdType.BATTERY);
			break;
		case 2:
			Vungle.playAd(false, string.Empty, (int) AdType.BATTERY);
			break;
		case 3:
			Vungle.playAd(true, SingletonManager.SaveGame.CommunityID, (int) AdType.BATTERY);
			break;
		case 4:
			Vungle.playAd(true, SingletonManager.SaveGame.CommunityID, (int) AdType.BATTERY);
			break;			
		}
	}	
	
	//------------------------------------------------------------------------------
	void OnAdEndedEvent(AdFinishedEventArgs args) {
		StaticDbg.__LOG("BatteryChargeState::OnAdEndedEvent");
		// Only a fully watched ad grants a charge.
		if (!args.IsCompletedView) {
			return;
		}
		
		SaveGame save_game = SingletonManager.SaveGame;
		// No reward is given when the battery is already full.
		if (save_game.BatteryStatus >= gameconfig_.total_fuel_charges_) {
			return;
		}
		
		// Each completed ad adds one charge, and setting LastBatteryDrain to now restarts the
		// recharge timer.
		save_game.BatteryStatus++;
		save_game.LastBatteryDrain = System.DateTime.Now;
		save_game.HadFreeRecharge = true;
		
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		
		top_menu_.SetBatteryStatus(save_game.BatteryStatus);
		// Reaching the maximum switches the panel to its full state.
		if (save_game.BatteryStatus == gameconfig_.total_fuel_charges_) {
			ui_.Init(false);
		}

		// The ad button is refreshed because ad availability may differ after playback.
		ui_.AllowAds(ad_status_ > 0, Vungle.isAdvertAvailable() );
	}
	
	//------------------------------------------------------------------------------
	void batteryIconTutorialDone() {
		ui_.ShowPanel(null);
	}
}
