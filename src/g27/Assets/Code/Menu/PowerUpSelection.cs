/*
 * Drives the pre-race power-up screen. On entry it reads the booster table and the price
 * multipliers of the last used vehicle, fills four UI slots with names, counts and prices, and may
 * start a tutorial. A buy press goes through OnPowerUpBuy, which asks the save game to charge and
 * add loads; buyPowerup then refreshes the slot, animates the balances, saves and plays a sound. A
 * fully watched Vungle ad sets allow_free_booster_, which makes the next purchase free. Starting a
 * race drains battery charges when the game requires them, and OnUpdate launches the race two
 * seconds after a drain.
 */
using System;
using System.Collections;
using UnityEngine;

public class PowerUpSelection : GameState
{
	public PowerUpUI ui_;
	public SharedTopMenu top_menu_;
	
	/// <summary>
	/// Booster table from the menu scene. Indices 0 to 3 match the UI slots, and index 4 replaces
	/// slot 1 when the player level grants an XP boost.
	/// </summary>
	private Booster[] booster_;
	private bool tutorial_active_;
	
	/// <summary>
	/// Multipliers from the last used vehicle's description, applied to every non-free cash and
	/// premium price. They stay 1 when no description matches.
	/// </summary>
	private float pricemod_ = 1;
	private float premiummod_ = 1;
	
	/// <summary>
	/// Set by a fully watched ad. It makes every slot free until one purchase succeeds, which
	/// clears it and restores the normal prices.
	/// </summary>
	private bool allow_free_booster_;
	
	/// <summary>
	/// Time.time of a successful battery drain. While it is above zero, start presses are ignored
	/// and OnUpdate starts the race two seconds later.
	/// </summary>
	private float drain_timer_;
	
	/// <summary>
	/// Booster index for a premium-to-cash conversion, with -1 meaning none. resetVariables
	/// restores -1 here and in the two price fields.
	/// </summary>
	private int pending_powerup_ = -1;
	private int cash_missing_ = -1;
	private int premium_price_ = -1;
	private int ad_status_;
	
	private string prev_state_ = string.Empty;
	
	public override void OnLoad()
	{
	}
	
	public override void OnEnter(Hashtable info)
	{
		// OnLeave removes this handler again.
		Vungle.onAdFinishedEvent += OnAdEndedEvent;
		MenuSceneBase menu_scene = SingletonManager.MenuScene;
		SaveGame savedata = SingletonManager.SaveGame;
		tutorial_active_ = false;
		// OnExecuteBack returns to this state, so info must carry a "PreviousState" string.
		prev_state_ = (string)info["PreviousState"];
		
		drain_timer_ = 0;
		
		booster_ = menu_scene.Booster;
		ad_status_ = menu_scene.gameconfig_.booster_ads_status_;
		// The multipliers must be set before the SetPowerUpEntry calls below compute prices.
		setPriceMods();
		resetVariables();
		
		top_menu_.SetBackButton("LB_POWERUPS", this);
		
		ui_.Show();
		ui_.poweruplist_.ShowPanel(null);
		ui_.bottom_buttons_.ShowPanel(null);
		
		// The ad offer appears only when no free purchase is already granted, the configured ad
		// status is positive and an ad is ready.
		ui_.AllowAds(!allow_free_booster_ && ad_status_ > 0 && Vungle.isAdvertAvailable());
		
		SetPowerUpEntry(0, savedata, allow_free_booster_);
		SetPowerUpEntry(1, savedata, allow_free_booster_);
		SetPowerUpEntry(2, savedata, allow_free_booster_);
		SetPowerUpEntry(3, savedata, allow_free_booster_);
		
		// The booster tutorial takes precedence. The battery tutorial runs only after the booster
		// tutorial has been seen, and only from player level 3.
		if (!savedata.wasTutorialScreenShown(TutorialScreens.TRACK_GUIDE_TRIAL))
			showPowerupTutorial();
		else if (!savedata.wasTutorialScreenShown(TutorialScreens.BATTERY_ICON_INTRODUCTION) && savedata.current_playerlvl_ >= 3)
			showBatteryTutorial();
		
		//dont spend too much time authenticating on game center if player is probably not using it since push messages will be irrelevant
		if(menu_scene.gameconfig_.levelsys_.GetCurrentPlayerLevel(savedata.current_xp_) > 3 ||
			SingletonManager.CommunityManager.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
			SingletonManager.CommunityManager.RegisterPushNotifications();
		
		SingletonManager.CommunityManager.ClearAuthenticationCallback();
	}
	
	/// <summary>
	/// Fills one UI slot from the booster data, showing booster 4 in slot 1 when an XP boost
	/// exists. The entry is free when force_free is set or when its tutorial screen (enum value 7 +
	/// type, e.g. 9 for slot 2) has not been shown yet. Example: price_ 1000 with pricemod_ 0.8
	/// gives 800.
	/// </summary>
	private void SetPowerUpEntry(int type, SaveGame savedata, bool force_free)
	{
		int booster_type = type;
		float xp_boost = SingletonManager.MenuScene.gameconfig_.levelsys_.GetXPBoostForLevel(savedata.current_playerlvl_);
		if(type == 1 && xp_boost > 0) booster_type = 4;
		
		// A booster index past the end of the table leaves that UI slot as it was.
		if (booster_type>= booster_.Length) return;
		Booster booster = booster_[booster_type];
		
		bool free = force_free || !savedata.wasTutorialScreenShown((TutorialScreens)(7 + type));
		int pricecash = free? 0: Mathf.RoundToInt(booster.price_ * pricemod_);
		int pricepremium = free? 0: Mathf.RoundToInt(booster.premiumprice_ * premiummod_);
		
		string name = Localization.Get(booster.name_);
		string description = Localization.Get(booster.desc_);
		if(booster_type == 4)
		{
			// An XP boost of exactly 1 uses the double-XP texts. Any other value fills %1 in the
			// description, e.g. 0.25 becomes "25%".
			if(xp_boost == 1f)
			{
				name = Localization.Get("BOOSTER_DOUBLEXP_NAME");
				description = Localization.Get("BOOSTER_DOUBLEXP_DESC");
			}
			else description = description.Replace("%1", (xp_boost*100).ToString() + "%");
		}
		ui_.InitPowerUpStatus(type, name, description, booster.icon_, booster.active_,
			savedata.getNumPowerUps(type),
			pricecash,
			pricepremium
		);
	}
	
	public override void OnLeave()
	{
		Vungle.onAdFinishedEvent -= OnAdEndedEvent;
		
		if (top_menu_.conversion_box_.Active) top_menu_.conversion_box_.ClearPanel();
		ui_.Hide();
	}
	
	public override void OnOverride()
	{
		if (top_menu_.conversion_box_.Active) top_menu_.conversion_box_.ClearPanel();
		ui_.Hide();
	}
	
	public override void OnResume(Hashtable info)
	{
		ui_.Show();
		top_menu_.SetBackButton("LB_POWERUPS", this);
	}
	
	public override void OnUpdate()
	{
		// After a drain, the race starts in the first frame that comes at least two seconds after
		// the drain.
		if (drain_timer_ > 0f && (Time.time - drain_timer_ >= 2f))
		{
			startRace();
		}
	}

    public override bool HasPendingTasks()
    {
		// The state manager sees pending work while either panel or the top-menu text box is
		// animating.
		return isAnimActive();
    }

    public override void OnGUIUpdate()
	{
	}
	
	private bool isAnimActive()
	{
		if (ui_.poweruplist_.AnimationActive() ||
			ui_.bottom_buttons_.AnimationActive() ||
			top_menu_.IsTextBoxAnimActive())
		{
			return true;
		}
		return false;
	}
	
	public void OnStartSelected()
	{
		// Ignores repeated presses while a drain delay is running.
		if (drain_timer_ > 0f) return;
		
		MenuSceneBase menu_scene = SingletonManager.MenuScene;
		SaveGame savedata = SingletonManager.SaveGame;
		
		int battery_charges_required = SingletonManager.GameInfo.BatteryChargesRequired;
		
		if (battery_charges_required > 0)
		{
			// A true result means the charges were taken, so the race waits for OnUpdate instead
			// of starting at once. A false result hands over to the menu scene's battery handling.
			if (savedata.DrainBatteryCharge(menu_scene.gameconfig_.total_fuel_charges_, battery_charges_required) == true)
			{
				drain_timer_ = Time.time;

				// Saves immediately, so the lost charge is stored before the scene changes.
				ComponentSingleton<ManagedSaveData>.Instance.Save();
				
				ui_.poweruplist_.MovePanelTo(new Vector3(1800f, 0, 0f), 0.1f, null);
				ui_.bottom_buttons_.HidePanel(false, null);
				
				top_menu_.DrainBatteryCharge(savedata.BatteryStatus, battery_charges_required);
				
				SingletonManager.SoundTools.playSoundOneShot("battery", 0, SingletonManager.AudioMixer.battery_vol_, false, 1f, 1f);
			}
			else
			{
				menu_scene.OnBatterySelected();
			}
		}
		else
		{
			// When no charges are required, the race starts at once.
			startRace();
		}
	}
	
	public void OnFreeBoosterSelected()
	{
		// Status 1 and 2 play an ad without the community id. Status 3 and 4 pass the id with the
		// first argument true. Any other value plays nothing.
		switch(ad_status_)
		{
			case 1:
				Vungle.playAd(false, string.Empty, 6);
				break;
			case 2:
				Vungle.playAd(false, string.Empty, 6);
				break;
			case 3:
				Vungle.playAd(true, SingletonManager.SaveGame.CommunityID, 6);
				break;
			case 4:
				Vungle.playAd(true, SingletonManager.SaveGame.CommunityID, 6);
				break;
			default:
				break;
		}
	}
	
	private void OnAdEndedEvent (AdFinishedEventArgs args)
	{
		StaticDbg.__LOG("PowerUpSelection::OnAdEndedEvent");
		StaticDbg.__LOG("PowerUpSelection::IsCompletedView " + args.IsCompletedView);
		StaticDbg.__LOG("PowerUpSelection::TimeWatched " + args.TimeWatched);
		StaticDbg.__LOG("PowerUpSelection::TotalDuration " + args.TotalDuration);
		// Only a fully watched ad grants the reward. All four slots are then redrawn at price zero
		// and the ad button is hidden.
		if(!args.IsCompletedView) return;
		
		SaveGame savedata = SingletonManager.SaveGame;
		allow_free_booster_ = true;
		SetPowerUpEntry(0, savedata, true);
		SetPowerUpEntry(1, savedata, true);
		SetPowerUpEntry(2, savedata, true);
		SetPowerUpEntry(3, savedata, true);
		
		ui_.AllowAds(false);
	}
	
	public void OnPowerUpBuy(GameObject powerup)
	{
		if (top_menu_.IsConversionBoxActive())
			return;
		
		if (tutorial_active_)
			OnTutorialAccepted();
		else
		{
			SaveGame save = SingletonManager.SaveGame;
			string tutstr = powerup.name;
			// The button object's name must start with the slot number followed by an underscore,
			// e.g. "2_buy" gives slot 2.
			int type = System.Convert.ToInt32(tutstr.Substring(0 , tutstr.IndexOf("_")));
			
			int btype = type;
			float xp_boost = SingletonManager.MenuScene.gameconfig_.levelsys_.GetXPBoostForLevel(save.current_playerlvl_);
			if(type == 1 && xp_boost > 0) btype = 4;
			
			bool free = !save.wasTutorialScreenShown((TutorialScreens)(7 + type));
			Booster booster = booster_[btype];
			// Uses the same pricing as SetPowerUpEntry, so the amount charged matches the amount
			// shown.
			int pricecash = allow_free_booster_ || free? 0 : Mathf.RoundToInt(booster.price_ * pricemod_);
			int pricepremium = allow_free_booster_ || free? 0 : Mathf.RoundToInt(booster.premiumprice_ * premiummod_);
			//reset free powerup flag
			if (save.buyPowerup(type, booster.loads_per_purchase_, pricecash, pricepremium))
			{
				// Reached only when the save game accepted the purchase. Afterwards any granted
				// free purchase is used up and all slots are repriced.
				buyPowerup(type, pricecash, pricepremium, true);
				
				if (allow_free_booster_)
				{
					allow_free_booster_ = false;
					SetPowerUpEntry(0, save, false);
					SetPowerUpEntry(1, save, false);
					SetPowerUpEntry(2, save, false);
					SetPowerUpEntry(3, save, false);
				}
			}
			else if (pricepremium > 0 && save.current_premium_ < pricepremium)
			{
				// After a failed purchase, a premium shortfall opens the premium store first and a
				// cash shortfall opens the cash store. Any other failure does nothing.
				SingletonManager.MenuScene.OpenPremiumStore();
			}
			else if (pricecash > 0 && save.current_cash_ < pricecash)
			{
				SingletonManager.MenuScene.OpenCashStore();
				SingletonManager.SoundTools.playSoundOneShot("default_button", 0, SingletonManager.AudioMixer.default_button_vol_, true, SingletonManager.AudioMixer.default_button_pitch_, SingletonManager.AudioMixer.default_button_pitch_ + 0.01f);
			}
		}
	}
	
	/// <summary>
	/// Runs after the save game has added the loads. It marks the slot's tutorial screen as shown,
	/// which ends the free price and redraws the slot, then updates the count, animates the
	/// balances, saves and plays the slot sound. Types 0 and 1 also play the buy sound.
	/// </summary>
	private void buyPowerup(int type, int cash_price, int premium_price, bool update_cash)
	{
		if (type >= booster_.Length) return;
		
		SaveGame savedata = SingletonManager.SaveGame;
		if (tutorial_active_ || !savedata.wasTutorialScreenShown((TutorialScreens)(7 + type)))
		{
			savedata.setTutorialScreenShown((TutorialScreens)(7 + type));
			SetPowerUpEntry(type, savedata, false);
		}
		
		ui_.UpdatePowerUpStatus(type, SingletonManager.SaveGame.getNumPowerUps(type));
		
		if (update_cash)
		{
			// Rebuilds the balance before the purchase by adding the price back, e.g. 500 left
			// after paying 300 passes 800 and -300. Tutorial purchases skip this.
			if (!tutorial_active_ && cash_price > 0)
				top_menu_.AddCash(SingletonManager.SaveGame.current_cash_ + cash_price, -cash_price);
			
			if (!tutorial_active_ && premium_price > 0)
				top_menu_.AddPremium(SingletonManager.SaveGame.current_premium_ + premium_price, -premium_price);
		}

        ComponentSingleton<ManagedSaveData>.Instance.Save();
		
		switch (type)
		{
		case 0:
			SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.ADD_POWERUP_SPEED_GUIDE,  1f, SingletonManager.AudioMixer.add_powerup_vol_);
			SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.BUY, 1f, SingletonManager.AudioMixer.buy_vol_);
			break;
		case 1:
			SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.ADD_POWERUP_BRAKE_ASSIST,  1f, SingletonManager.AudioMixer.add_powerup_vol_);
			SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.BUY, 1f, SingletonManager.AudioMixer.buy_vol_);
			break;
		case 2:
			SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.ADD_POWERUP_QUICK_RECOVERY,  1f, SingletonManager.AudioMixer.add_powerup_vol_);
			break;
		case 3:
			SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.ADD_POWERUP_RAMMBOCK,  1f, SingletonManager.AudioMixer.add_powerup_vol_);
			break;
		default:
			break;
		}
	}
	
	private void OnBatteryChargeUsed()
	{
		startRace();
	}
	
	/// <summary>
	/// Closes the tutorial marker and message if a tutorial is running, slides the panels out and
	/// returns to the state recorded in OnEnter.
	/// </summary>
	private void OnExecuteBack()
	{
		if (tutorial_active_)
		{
			SingletonManager.MenuScene.HideTutorialMessage(ui_.powerups_[0].gameObject, null);
			top_menu_.HideTutorial();
		}
		ui_.poweruplist_.MovePanelTo(new Vector3(1800f, 0, 0f), 0.1f, null);
		ui_.bottom_buttons_.HidePanel(false, null);
		SingletonManager.GameStateManager.changeState(prev_state_);
	}
	
	/// <summary>
	/// Deliveries are updated and session stats cleared before the vehicle description is set and
	/// the level loads.
	/// </summary>
	private void startRace()
	{
		SingletonManager.SaveGame.UpdateDeliveries();
		SingletonManager.SaveGame.SessionStats.Clear();
		
		SingletonManager.MenuScene.SetPlayerVehicleDescription();
		loadLevel();
	}
	
	private void loadLevel()
	{
		// Detaches any pending purchase callback before the scene switch.
		if (ComponentSingleton<InAppStoreManager>.Instance != null)
			ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ = null;
		
		SingletonManager.MenuScene.SetUpcomingLBIDs();
		SingletonManager.MenuScene.SetUpcomingReward();

		// Replaces the current scene with the game scene by name.
		Application.LoadLevel("GameSceneBase");
	}
	
	private void showPowerupTutorial()
	{
		// While this flag is set, the next buy press goes to OnTutorialAccepted instead of a
		// purchase.
		tutorial_active_ = true;
		
		ui_.powerups_[0].ShowFreeLabel(true);
		top_menu_.tutorial_ui_.SetTutorialMarker(ui_.select_powerup_tut_marker_, ui_.powerups_[0].gameObject);
		SingletonManager.MenuScene.ShowTutorialMessage(0, Localization.Get("LB_MENUTUT_BOOSTER"), ui_.powerups_[0].buy_button_);
	}
	
	private void showBatteryTutorial()
	{
		tutorial_active_ = true;
		SaveGame savedata = SingletonManager.SaveGame;
		
		// Empties the battery and sets its drain time to now before pointing the tutorial at the
		// battery status.
		savedata.BatteryStatus = 0;
		savedata.LastBatteryDrain = DateTime.Now;
		top_menu_.SetBatteryStatus(0);
		top_menu_.tutorial_ui_.SetTutorialMarker(top_menu_.battery_button_marker_, null);
		SingletonManager.MenuScene.ShowTutorialMessage(1, Localization.Get("LB_MENUTUT_BATTERY"), top_menu_.battery_status_.gameObject);
	}
	
	/// <summary>
	/// Acts only while the track guide trial screen is unseen. During the battery tutorial that
	/// screen has already been seen, so buy presses do nothing here. When it does act, it hides the
	/// message and runs awardFreeTrackGuide as the callback.
	/// </summary>
	private void OnTutorialAccepted()
	{
		SaveGame savedata = SingletonManager.SaveGame;
		if (!savedata.wasTutorialScreenShown(TutorialScreens.TRACK_GUIDE_TRIAL))
			SingletonManager.MenuScene.HideTutorialMessage(ui_.powerups_[0].buy_button_, awardFreeTrackGuide);
	}
	
	/// <summary>
	/// Gives slot 0 one purchase worth of loads at no cost. tutorial_active_ is cleared only after
	/// the buyPowerup call, so that call marks the tutorial screen as shown and skips the balance
	/// animation.
	/// </summary>
	private void awardFreeTrackGuide()
	{
		int free_powerup = 0;
		SingletonManager.SaveGame.buyPowerup(free_powerup, booster_[free_powerup].loads_per_purchase_, 0, 0);
		buyPowerup(free_powerup, 0, 0, true);
		tutorial_active_ = false;
		
		top_menu_.HideTutorial();
		
	}
	
	/// <summary>
	/// last_vehicle_ is used as a vehicle id when it is below the description count, otherwise id 0
	/// is used. The first description with that id supplies both multipliers. Example:
	/// last_vehicle_ 3 with five descriptions picks the one whose id_ is 3.
	/// </summary>
	private void setPriceMods()
	{
		pricemod_ = 1f;
		premiummod_ = 1f;
		
		GameInfo game_info = SingletonManager.GameInfo;
		VehicleDescription[] vehicle_desc = SingletonManager.MenuScene.VehicleDescriptions;

		int veh_idx = 0;
		if (game_info.last_vehicle_ < vehicle_desc.Length)
			veh_idx = game_info.last_vehicle_;

		for (int i=0; i<vehicle_desc.Length; ++i)
		{
			if (vehicle_desc[i].id_ == veh_idx)
			{
				pricemod_ = vehicle_desc[i].booster_pricemod_;
				premiummod_ = vehicle_desc[i].booster_premiummod_;
				break;
			}
		}
	}
	
	private void resetVariables()
	{
		premium_price_ = -1;
		cash_missing_ = -1;
		pending_powerup_ = -1;
	}
	
	/// <summary>
	/// With a valid pending booster and enough premium, it credits the missing cash, deducts the
	/// premium and buys the booster at its full multiplied price regardless of free flags, then
	/// logs telemetry. Without enough premium it opens the premium store. Either way the UI is
	/// restored, the box is hidden and the pending data is reset.
	/// </summary>
	private void OnConvertPremium()
	{
		if (pending_powerup_ < 0 || pending_powerup_ >= booster_.Length)
		{
			OnConvertDismissed();
			return;
		}
		
		SaveGame savedata = SingletonManager.SaveGame;
		if (savedata.current_premium_ >= premium_price_)
		{
			savedata.current_cash_ += cash_missing_;
			savedata.current_premium_ -= premium_price_;
			top_menu_.AddPremium(savedata.current_premium_+premium_price_, -premium_price_);
			int pricecash = Mathf.RoundToInt(booster_[pending_powerup_].price_ * pricemod_);
			int pricepremium = Mathf.RoundToInt(booster_[pending_powerup_].premiumprice_ * premiummod_);
			savedata.buyPowerup(pending_powerup_, booster_[pending_powerup_].loads_per_purchase_, pricecash, pricepremium);
			buyPowerup(pending_powerup_, pricecash, pricepremium, true);
			TelemetryUtils.SetConversionTelemetry(premium_price_, savedata.current_premium_, "Booster");
			
		}
		else
		{
			SingletonManager.MenuScene.OpenPremiumStore();
		}
		ui_.Show();
		top_menu_.conversion_box_.HidePanel(null);
		resetVariables();
	}
	
	/// <summary>
	/// Closes the conversion box without buying anything.
	/// </summary>
	private void OnConvertDismissed()
	{
		ui_.Show();
		top_menu_.conversion_box_.HidePanel(null);
		resetVariables();
	}
}
