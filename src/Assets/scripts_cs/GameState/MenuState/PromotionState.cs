/*
 * Game state shown between menu screens that may present one promotion: a welcome or holiday
 * in-app package, or a discounted vehicle paid for with premium currency. OnLoad can override the
 * promotion settings from a newline-separated config file in persistent storage. OnEnter chooses
 * what to show from the player level, the save-game flags and whether this promotion's start date
 * was already seen; otherwise it goes straight to the target state from info, MainMenu by default.
 * Package purchases go through the in-app store and come back through applyBoughtProduct, which
 * OnEnter subscribes and OnLeave removes. Leaving normally goes through continueToNextState, which
 * records a presented package and changes state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PromotionState : GameState
{
	public enum PromotionType
	{
		NO_PROMOTION,
		VEHICLE_PROMOTION,
		WELCOME_PACKAGE,
		XMAS_PACKAGE
	}

	public PromotionUI ui_;

	public SharedTopMenu topmenu_;

	public PromotionDescription promotion_;

	private PromotionType promo_type_;

	private int current_player_lvl_;

	private string target_state_ = string.Empty;

	public PromotionType PromoType
	{
		get
		{
			return promo_type_;
		}
	}

	public override void OnLoad()
	{
		if (File.Exists(Application.persistentDataPath + "/PromotionData.cfg"))
		{
			StaticDbg.__LOG("update promotion from storage");
			string file_text = File.ReadAllText(Application.persistentDataPath + "/PromotionData.cfg");
			// An empty file gives one empty line, which still reaches UpdateFromDictionary.
			string[] separator_str = file_text.Split('\n');
			if (separator_str.Length > 0)
			{
				Dictionary<string, string> fields = Utils.ConvertToDictionary(separator_str);
				promotion_.UpdateFromDictionary(fields);
			}
		}
	}

	public override void OnEnter(Hashtable info)
	{
		MenuSceneBase menuScene = SingletonManager.MenuScene;
		SaveGame saveGame = SingletonManager.SaveGame;
		promo_type_ = PromotionType.NO_PROMOTION;
		current_player_lvl_ = menuScene.gameconfig_.levelsys_.GetCurrentPlayerLevel(saveGame.current_xp_);
		target_state_ = ((!info.ContainsKey("TargetState")) ? "MainMenu" : ((string)info["TargetState"]));
		// Nothing is shown below welcome_lvl_ or when this start date was already recorded, so
		// each promotion start is handled once per save.
		if (current_player_lvl_ < promotion_.welcome_lvl_ || saveGame.LastPromotionStart.CompareTo(promotion_.StartDate) == 0)
		{
			continueToNextState();
			return;
		}
		// The start date is recorded before choosing what to show. A later skip (no product, no
		// network, inactive promotion) therefore still marks it as seen.
		saveGame.LastPromotionStart = promotion_.StartDate;
		ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ += applyBoughtProduct;
		// The holiday package is offered only at xmas_lvl_ or above, and only while the player
		// does not own its vehicle.
		bool show_xmas = current_player_lvl_ >= promotion_.xmas_lvl_ && !saveGame.hasBoughtVehicle(promotion_.xmas_vehicle_);
		InAppProduct welcome_product = ComponentSingleton<InAppStoreManager>.Instance.GetProduct("WelcomePackage1");
		// Store product names are replaced with localized labels whenever the products exist, even
		// if no package is shown.
		if (welcome_product != null)
		{
			welcome_product.name_ = Localization.Get("LB_WELCOME_PACKAGE");
		}
		InAppProduct xmas_product = ComponentSingleton<InAppStoreManager>.Instance.GetProduct("XmasPackage");
		if (xmas_product != null)
		{
			xmas_product.name_ = Localization.Get("LB_HOLIDAY_SPECIAL");
		}
		// Packages take priority over the vehicle promotion: the welcome package until it has been
		// presented, or the holiday package when eligible and not yet presented.
		// showWelcomePackage shows the holiday package whenever show_xmas is true, even if the
		// welcome package was never presented.
		if (!saveGame.welcome_package_presented_ || (show_xmas && !saveGame.xmas_package_presented_))
		{
			showWelcomePackage(show_xmas);
		}
		else if (promotion_.IsCurrentlyActive() && promotion_.canParticipate(current_player_lvl_))
		{
			showCurrentVehiclePromotion(saveGame.hasBoughtVehicle(promotion_.promoted_vehicle_));
		}
		else
		{
			continueToNextState();
			return;
		}
		// Reached only when a panel was requested. The show methods may already have moved on to
		// the next state themselves.
		menuScene.InitTopMenu();
		topmenu_.SetMenuStyle(TopMenuStyle.CASH_INFO_WITHOUT_BACK_BUTTON, null);
		topmenu_.Show();
	}

	public override void OnLeave()
	{
		SingletonManager.disable_gameleft_info_ = false;
		ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ -= applyBoughtProduct;
		ui_.Hide();
	}

	public override void OnOverride()
	{
		// When overridden, the panel hides but the purchase subscription stays, so a purchase
		// finished meanwhile still reaches applyBoughtProduct. OnResume shows the panel again.
		SingletonManager.disable_gameleft_info_ = false;
		ui_.Hide();
	}

	public override void OnResume(Hashtable info)
	{
		ui_.ShowPanel();
		topmenu_.SetMenuStyle(TopMenuStyle.CASH_INFO_WITHOUT_BACK_BUTTON, null);
	}

	public override void OnUpdate()
	{
	}

	public override bool HasPendingTasks()
	{
		return topmenu_.IsTextBoxAnimActive() || ui_.AnimationActive();
	}

	public override void OnGUIUpdate()
	{
	}

	private void showWelcomePackage(bool show_xmas)
	{
		promo_type_ = ((!show_xmas) ? PromotionType.WELCOME_PACKAGE : PromotionType.XMAS_PACKAGE);
		InAppProduct inAppProduct = (promo_type_ != PromotionType.WELCOME_PACKAGE) ? ComponentSingleton<InAppStoreManager>.Instance.GetProduct("XmasPackage") : ComponentSingleton<InAppStoreManager>.Instance.GetProduct("WelcomePackage1");
		// A package needs both its store product and a network connection; without either, the
		// state moves on.
		if (inAppProduct == null || Application.internetReachability == NetworkReachability.NotReachable)
		{
			continueToNextState();
			return;
		}
		double d = inAppProduct.PriceAsDouble;
		string currency_code = inAppProduct.CurrencySymbol;
		bool trailing_symbol = inAppProduct.TrailingSymbol;
		// The struck-through old price is worked back from the store price and the configured
		// reduction, then rounded to cents. For example, 4.99 with a reduction of 0.5 gives 9.98.
		double p = ((!show_xmas) ? (d / (double)(1f - promotion_.welcome_reduc_)) : (d / (double)(1f - promotion_.xmas_reduc_)));
		p = Math.Round(p, 2);
		MenuSceneBase menuScene = SingletonManager.MenuScene;
		VehicleDescription vehicleDescription = ((promo_type_ != PromotionType.WELCOME_PACKAGE) ? menuScene.GetVehicleDescription(promotion_.xmas_vehicle_) : menuScene.GetVehicleDescription(promotion_.welcome_vehicle_));
		if (vehicleDescription == null)
		{
			continueToNextState();
			return;
		}
		// The image name is the category, an underscore and the vehicle's number within its
		// category. PromotionUI uses it in the texture path.
		string vehicle_pic = vehicleDescription.category_ + "_" + menuScene.GetCategoryNumberOfVehicle(vehicleDescription);
		if (promo_type_ == PromotionType.WELCOME_PACKAGE)
		{
			ui_.SetWelcomePackageDescription(promotion_, p, d, currency_code, trailing_symbol, vehicle_pic);
		}
		else
		{
			ui_.SetXmasPackageDescription(promotion_, p, d, currency_code, trailing_symbol, vehicle_pic);
		}
		ui_.ShowPanel();
	}

	private void showCurrentVehiclePromotion(bool has_bought_vehicle)
	{
		promo_type_ = PromotionType.VEHICLE_PROMOTION;
		MenuSceneBase menuScene = SingletonManager.MenuScene;
		VehicleDescription vehicleDescription = menuScene.GetVehicleDescription(promotion_.promoted_vehicle_);
		if (vehicleDescription == null)
		{
			continueToNextState();
			return;
		}
		GameInfo gameInfo = SingletonManager.GameInfo;
		gameInfo.CurrentPromotion.vehicle_ = promotion_.promoted_vehicle_;
		gameInfo.CurrentPromotion.price_reduction_ = promotion_.price_reduc_;
		gameInfo.CurrentPromotion.xp_bonus_ = promotion_.xp_bonus_;
		gameInfo.CurrentPromotion.uses_utc_time_ = promotion_.use_utc_time_;
		gameInfo.CurrentPromotion.until_ = promotion_.EndDate;
		// -1 tells the UI the vehicle is already owned. Otherwise the price is reduced per level:
		// a price of 1000 with 20 per level at level 5 gives 900.
		int unlock_price = (has_bought_vehicle ? (-1) : (vehicleDescription.price_ - Mathf.RoundToInt(current_player_lvl_ * vehicleDescription.price_lvl_reduction_)));
		string vehicle_pic = vehicleDescription.category_ + "_" + menuScene.GetCategoryNumberOfVehicle(vehicleDescription);
		ui_.SetVehiclePromotionDescription(promotion_, vehicleDescription.name_, unlock_price, vehicle_pic);
		ui_.ShowPanel();
	}

	public void OnPromotionAccepted()
	{
		// When no promotion type is set, accepting does nothing.
		switch (promo_type_)
		{
		case PromotionType.VEHICLE_PROMOTION:
			if (SingletonManager.SaveGame.hasBoughtVehicle(promotion_.promoted_vehicle_))
			{
				continueToNextState();
			}
			else
			{
				buyPromotedVehicle();
			}
			break;
		case PromotionType.WELCOME_PACKAGE:
		case PromotionType.XMAS_PACKAGE:
			buyWelcomePackage();
			break;
		}
	}

	public void OnPromotionClosed()
	{
		continueToNextState();
	}

	private void buyPromotedVehicle()
	{
		MenuSceneBase menuScene = SingletonManager.MenuScene;
		VehicleDescription vehicleDescription = menuScene.GetVehicleDescription(promotion_.promoted_vehicle_);
		if (vehicleDescription == null)
		{
			continueToNextState();
			return;
		}
		SaveGame saveGame = SingletonManager.SaveGame;
		// The charge is the level-reduced price multiplied by price_reduc_, rounded. For example,
		// 900 × 0.7 = 630.
		int num = vehicleDescription.price_ - Mathf.RoundToInt(current_player_lvl_ * vehicleDescription.price_lvl_reduction_);
		num = Mathf.RoundToInt((float)num * promotion_.price_reduc_);
		if (saveGame.unlockVehicle(vehicleDescription.id_, num))
		{
			SingletonManager.SoundTools.playSoundOneShot("level_up_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_);
			// The code treats current_premium_ as already reduced by the cost, so the display
			// starts at balance + cost and subtracts the cost.
			topmenu_.AddPremium(saveGame.current_premium_ + num, -num);
			TelemetryUtils.SetCareerStep("Bought_VehiclePromotion");
			TelemetryUtils.SetVehicleUnlockedTelemetry(current_player_lvl_, vehicleDescription.name_, vehicleDescription.category_, "Bought_VehiclePromotion", true);
			menuScene.showCarReward(vehicleDescription, this);
			ComponentSingleton<ManagedSaveData>.Instance.Save();
			ui_.ClearPanel();
		}
		else
		{
			// When unlockVehicle returns false, the panel is hidden with OpenPremiumStore passed
			// as its callback.
			ui_.HidePanel(menuScene.OpenPremiumStore);
		}
	}

	private void buyWelcomePackage()
	{
		InAppProduct inAppProduct = (promo_type_ != PromotionType.WELCOME_PACKAGE) ? ComponentSingleton<InAppStoreManager>.Instance.GetProduct("XmasPackage") : ComponentSingleton<InAppStoreManager>.Instance.GetProduct("WelcomePackage1");
		if (!(inAppProduct == null))
		{
			// disable_gameleft_info_ stays set until applyBoughtProduct, OnLeave or OnOverride
			// clears it.
			SingletonManager.disable_gameleft_info_ = true;
			bool cheatsActive = SingletonManager.GameInfo.CheatsActive;
			// In cheat mode the package is credited at once without the store. Otherwise the
			// reward arrives later, when the store invokes purchase_delegate_.
			if (cheatsActive)
			{
				applyBoughtProduct(inAppProduct);
				return;
			}
			if (promo_type_ == PromotionType.WELCOME_PACKAGE)
			{
				TelemetryUtils.SetCareerStep("Bought_WelcomePromotion");
			}
			else
			{
				TelemetryUtils.SetCareerStep("Bought_XmasPromotion");
			}
			ComponentSingleton<InAppStoreManager>.Instance.buyProduct(inAppProduct, 1, (promo_type_ != PromotionType.WELCOME_PACKAGE) ? "XmasPromotion" : "WelcomePromotion");
		}
	}

	public void OnCloseCarReward()
	{
		// When the active state is Store, closing the reward resets the Store UI instead of
		// leaving this state.
		if (SingletonManager.GameStateManager.ActiveState.name == "Store")
		{
			SingletonManager.MenuScene.car_reward_.HidePanel(((Store)SingletonManager.GameStateManager.ActiveState).ResetUI);
		}
		else
		{
			SingletonManager.MenuScene.car_reward_.HidePanel(continueToNextState);
		}
	}

	public void applyBoughtProduct(InAppProduct product)
	{
		// Only combo packages are handled. An identifier containing "xmas" selects the holiday
		// rewards; anything else selects the welcome rewards. Both packages set
		// welcome_package_presented_ and has_bought_welcome_package_ and write the save. The car
		// reward is shown only if this state presented a package; otherwise it continues.
		SingletonManager.disable_gameleft_info_ = false;
		if (product.product_type_ != InAppProduct.ProductType.COMBO_PACKAGE)
		{
			return;
		}
		StaticDbg.__LOG("PromoState applyBoughtProduct " + product.name_);
		int num = 0;
		int num2 = 0;
		SaveGame saveGame = SingletonManager.SaveGame;
		if (product.identifier_.Contains("xmas"))
		{
			num = promotion_.xmas_cash_;
			num2 = promotion_.xmas_premium_;
			saveGame.buyVehicle(promotion_.xmas_vehicle_);
		}
		else
		{
			num = promotion_.welcome_cash_;
			num2 = promotion_.welcome_premium_;
			saveGame.buyVehicle(promotion_.welcome_vehicle_);
		}
		// Both top-menu calls take the balance before the gain, so they must run before the save
		// totals are increased.
		topmenu_.AddCash(saveGame.current_cash_, num);
		topmenu_.AddPremium(saveGame.current_premium_, num2);
		SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.PURCHASE_DIAMONDS, SingletonManager.AudioMixer.purchase_diamonds_pitch_, SingletonManager.AudioMixer.purchase_diamonds_vol_);
		saveGame.current_cash_ += num;
		saveGame.current_premium_ += num2;
		saveGame.welcome_package_presented_ = true;
		saveGame.has_bought_welcome_package_ = true;
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		if (promo_type_ == PromotionType.WELCOME_PACKAGE || promo_type_ == PromotionType.XMAS_PACKAGE)
		{
			MenuSceneBase menuScene = SingletonManager.MenuScene;
			VehicleDescription vehicleDescription = ((promo_type_ != PromotionType.XMAS_PACKAGE) ? menuScene.GetVehicleDescription(promotion_.welcome_vehicle_) : menuScene.GetVehicleDescription(promotion_.xmas_vehicle_));
			if (vehicleDescription == null)
			{
				continueToNextState();
			}
			else
			{
				menuScene.showCarReward(vehicleDescription, this);
			}
		}
		else
		{
			continueToNextState();
		}
	}

	private void continueToNextState()
	{
		// Does nothing unless this state is still active, so a late callback after a state change
		// cannot switch state again.
		if (!(SingletonManager.GameStateManager.ActiveState != this))
		{
			SaveGame saveGame = SingletonManager.SaveGame;
			// Marks the shown package as presented and saves, so it is not offered again on the
			// next entry.
			if ((!saveGame.welcome_package_presented_ && promo_type_ == PromotionType.WELCOME_PACKAGE) || (!saveGame.xmas_package_presented_ && promo_type_ == PromotionType.XMAS_PACKAGE))
			{
				if (promo_type_ == PromotionType.WELCOME_PACKAGE)
				{
					saveGame.welcome_package_presented_ = true;
				}
				else if (promo_type_ == PromotionType.XMAS_PACKAGE)
				{
					saveGame.xmas_package_presented_ = true;
				}
				ComponentSingleton<ManagedSaveData>.Instance.Save();
			}
			ui_.HidePanel();
			SingletonManager.GameStateManager.changeState(target_state_);
		}
	}
}
