/*
 * Runs the in-game store. On entry it picks either the premium product set, which alone requires
 * internet, or the other set, then fetches the products, sorts them by amount and hands them to
 * StoreUI; if none are available or the device is offline, it shows a message instead. Currency
 * packs are paid from the diamond balance inside this class, while other products go through
 * InAppStoreManager, whose purchase delegate calls back into applyBoughtProduct from OnEnter until
 * OnLeave. Flipping the store type or finishing a combo purchase rebuilds the list, and enter and
 * leave telemetry is sent only when connected.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Store : GameState
{
	public StoreUI ui_;
	public SharedTopMenu top_menu_;
	bool clips_available_;
	List<InAppProduct> products_;
	/// <summary>
	/// Diamonds and number of premium packages bought during this visit; reset on entry and resume,
	/// and read by the leaving telemetry and the cutoff in applyBoughtProduct.
	/// </summary>
	int bought_premium_ = 0;
	int num_bought_ = 0;

	/// <summary>
	/// Name of the state that opened the store, read from the "PreviousState" entry; it picks the
	/// top menu style and is appended to "Menu_" as the purchase and telemetry source.
	/// </summary>
	String prev_state_ = string.Empty;
	
	bool connected_ = true;
	bool premium_store_ = true;

	public bool IsPremiumStore
	{
		get { return premium_store_; }
	}

	/// <summary>
	/// Ascending comparison by amount_, used with List.Sort so the smallest pack comes first; equal
	/// amounts get no guaranteed order.
	/// </summary>
	static int SortByAmount( InAppProduct a, InAppProduct b )
	{
		if( a.amount_ < b.amount_ )
			return -1;
		else if( a.amount_ > b.amount_ )
			return 1;
		else
			return 0;
	}

	public override void OnLoad ()
	{
	}

	public override void OnEnter (Hashtable info)
	{
		prev_state_ = (string)info["PreviousState"];
		bought_premium_ = 0;
		num_bought_ = 0;
		
		// Only the presence of the key matters; its value is ignored.
		premium_store_ = info.ContainsKey("PremiumStore");
		// Subscribed here and removed only in OnLeave, so purchase callbacks still arrive while
		// another state overrides the store.
		ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ += this.applyBoughtProduct;

		products_ = ComponentSingleton<InAppStoreManager>.Instance.GetProducts ( true, premium_store_ ,includeWelcomePackage(), includeXmasPackage() );
		if (products_ != null)
			products_.Sort ( SortByAmount );

		TopMenuStyle style = (prev_state_ == "DailyChallengeState" ? TopMenuStyle.WITHOUT_HOME_BUTTON : TopMenuStyle.WITHOUT_OPENIAB_BUTTONS);
		top_menu_.SetMenuStyle(style, OnExecuteBack );
		top_menu_.SetBackButton( "LB_STORE", this );

		// The non-premium store counts as connected even offline; only the premium store checks
		// reachability.
		connected_ = !premium_store_ || Application.internetReachability != NetworkReachability.NotReachable;
		if ( connected_ && products_ != null && products_.Count > 0 )
		{
			StaticDbg.__LOG("we have products " + products_.Count);

			ui_.Show( clips_available_ );
			ui_.ShowPanel ( null );
			ui_.CreateProductList( products_ );
			
			setStoreEnterTelemetry();
		}
		else
		{
			StaticDbg.__LOG("no products " + connected_);
			if (connected_)
			{
				// With a connection but no products, the inventory is queried again and an error
				// message replaces the list.
				ComponentSingleton<InAppStoreManager> . Instance.QueryInventory( true );
				top_menu_.message_box_.InitStandardMessage( Localization.Get( "LB_STORE_ERROR" ), Localization.Get( "LB_STORE_ERROR_TXT" ), true, this );
			}
			else
			{
				top_menu_.message_box_.InitStandardMessage( Localization.Get( "LB_NOT_CONNECTED" ), Localization.Get( "LB_STORE_NOT_CONNECTED_TXT" ), true, this );
			}
		}
	}

	public override void OnLeave ()
	{
		// Clears the flag set by OnBuySelected in case no purchase callback reset it.
		SingletonManager.disable_gameleft_info_ = false;
		setStoreLefTelemetry();
		
		ComponentSingleton<InAppStoreManager>.Instance.purchase_delegate_ -= this.applyBoughtProduct;
		ui_.RemoveProductList();
		ui_.Hide();
	}

	public override void OnOverride ()
	{
		SingletonManager.disable_gameleft_info_ = false;
		setStoreLefTelemetry();
		ui_.Hide();
	}

	public override void OnResume (Hashtable info)
	{
		bought_premium_ = 0;
		num_bought_ = 0;
		top_menu_.SetBackButton( "LB_STORE", this );
		ui_.Show( clips_available_ );
	}

	public override void OnUpdate ()
	{
	}

	public override bool HasPendingTasks ()
	{
		return( top_menu_.IsTextBoxAnimActive() || ui_.AnimationActive() );
	}

	public override void OnGUIUpdate ()
	{
	}

	void OnExecuteBack()
	{
		// While the car reward animation plays, back only closes it and rebuilds the list; the
		// store stays open.
		if(SingletonManager.MenuScene.car_reward_.AnimationActive() == true) 
		{
			SingletonManager.MenuScene.car_reward_.HidePanel( ResetUI );
			return;
		}
		
		// Slides the panel to x = 1800 over 0.1 s while the state is popped at once.
		ui_.MovePanelTo(new Vector3(1800,0,0),0.1f ,null);
		SingletonManager.GameStateManager.popState();
	}

	public void OnBuySelected(GameObject obj)
	{
		// The clicked object's name is the product lookup key, which StoreUI assigns when it
		// creates the entries.
		String product_id = obj.name;
		StaticDbg.__LOG ("try to buy " + product_id);
		InAppProduct product = ComponentSingleton<InAppStoreManager>.Instance.GetProduct(product_id);
		if (product == null)
		{
			return;
		}

		// Set before buying; applyBoughtProduct, OnLeave or OnOverride clear it again.
		SingletonManager.disable_gameleft_info_ = true;

		bool cheats_active = SingletonManager.GameInfo.CheatsActive;
		// With cheats on, every non-currency product is granted without payment; currency packs
		// still cost diamonds.
		if (cheats_active && product.product_type_ != InAppProduct.ProductType.CURRENCY)
		{
			giveProductForFree( product );
		}
		else
		{
			buyProduct( product );
		}
	}

	void playBuyDiamondsSound (int value)
	{
		float pitch = SingletonManager.AudioMixer.purchase_diamonds_pitch_;
		float vol = SingletonManager.AudioMixer.purchase_diamonds_vol_;
		
		SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.PURCHASE_DIAMONDS,pitch,vol);
	}

	void giveProductForFree(InAppProduct product)
	{
		StaticDbg.__LOG("giveProductForFree");
		
		SaveGame save = SingletonManager.SaveGame;
		if (save == null)
			return;
		
		bool premium = product.product_type_ == InAppProduct.ProductType.PREMIUM_PACKAGE;
		if (premium)
		{
			// The top menu receives the balance from before the save is changed below, together
			// with the added amount.
			top_menu_.AddPremium( save.current_premium_, product.amount_ );
		}
		else
		{
			top_menu_.AddCash( save.current_cash_, product.amount_ );
		}

		// Called directly so a free product gets the same handling as a delegate callback,
		// including the premium totals.
		applyBoughtProduct ( product );

		if (premium)
		{
			save.current_premium_ += product.amount_;
			save.times_bought_prem_++;
			save.bought_storepacks_.Add(product.identifier_);
		}
		else
		{
			save.current_cash_	+= product.amount_;
		}
		
		ComponentSingleton<ManagedSaveData>.Instance.Save();
	}

	void buyProduct(InAppProduct product)
	{
		if ( product.product_type_ == InAppProduct.ProductType.CURRENCY )
		{
			SaveGame save = SingletonManager.SaveGame;
			// Example: 5000 cash at a ratio of 100 costs ceil(50) = 50 diamonds; with 20 percent
			// off it becomes ceil(50 × 0.8) = 40.
			int num_diamonds_neeeded = Mathf.CeilToInt((float)product.amount_ / SingletonManager.MenuScene.gameconfig_.cash_diamond_ratio_);
			if (product.percent_reduced_ > 0)
			{
				num_diamonds_neeeded = Mathf.CeilToInt( num_diamonds_neeeded * ((100 - product.percent_reduced_) / 100.0f) );
			}

			if (num_diamonds_neeeded <= save.current_premium_)
			{	// we can buy cash with diamonds
				top_menu_.AddCash( save.current_cash_, product.amount_ );
				top_menu_.AddPremium( save.current_premium_, -num_diamonds_neeeded );
				save.current_cash_	+= product.amount_;
				save.current_premium_ -= num_diamonds_neeeded;

				StaticDbg.__LOG("BuyProduct " + product.name_);
				ComponentSingleton<ManagedSaveData>.Instance.Save();
			}
			else
			{
				// With too few diamonds nothing is bought; the store flips to the other product
				// set instead.
				SwitchStoreType ();
			}
		}
		else
		{
			// The result comes back later through the purchase delegate into applyBoughtProduct.
			ComponentSingleton<InAppStoreManager>.Instance.buyProduct( product, 1, "Menu_" + prev_state_ );
		}
	}

	void applyBoughtProduct(InAppProduct product)
	{
		SingletonManager.disable_gameleft_info_ = false;
		
		if (product == null)
			return;
		
		StaticDbg.__LOG ("Store - applyBoughtProduct " + product.name_);

		playBuyDiamondsSound( product.amount_ );
		
		// Only premium packages count toward the per-visit totals; combo packages are handed to
		// PromotionState, and every other type ends here.
		if (product.product_type_ != InAppProduct.ProductType.PREMIUM_PACKAGE)
		{
			if(product.product_type_ == InAppProduct.ProductType.COMBO_PACKAGE)
			{
				GameState state = SingletonManager.GameStateManager.getState("PromotionState");
				if(state != null)
				{
					StaticDbg.__LOG("invoke promostate");
					((PromotionState)state).applyBoughtProduct(product);
					// After a welcome package the panel is cleared; other combo packages rebuild
					// the list through ResetUI.
					if(((PromotionState)state).PromoType == PromotionState.PromotionType.WELCOME_PACKAGE)
					{
						ui_.ClearPanel();
					}else
					{
						ResetUI ();
					}
				}
			}

			return;
		}

		bought_premium_ += product.amount_;
		num_bought_++;
		// disable telemetry if player spent enough money
		if( num_bought_ >= 3 || bought_premium_ >= 2000)
		{
			SingletonManager.SaveGame.TelemetryDisabled = true;
		}
	}

	void setStoreEnterTelemetry()
	{
		if (!connected_)
			return;
		
		SaveGame save = SingletonManager.SaveGame;
		TelemetryUtils.SetStoreEnteredTelemetry( save.current_playerlvl_, save.BatteryStatus, "Menu_" + prev_state_ );
	}

	void setStoreLefTelemetry()
	{
		if (!connected_)
			return;
		
		TelemetryUtils.SetStoreLeftTelemetry( bought_premium_ );
	}

	void OnMessageAccepted()
	{
		OnExecuteBack();
		top_menu_.message_box_.HidePanel( null );
	}
	
	public void SwitchStoreType()
	{
		StaticDbg.__LOG("SwitchStoreType");
		// Ignored while the car reward animation runs, so the list is never rebuilt underneath it.
		if(SingletonManager.MenuScene.car_reward_.AnimationActive() == true) 
			return;
		
		// The toggle stays even when the new set turns out empty and the error message is shown.
		premium_store_ = !premium_store_;
		products_ = ComponentSingleton<InAppStoreManager>.Instance.GetProducts ( true, premium_store_, includeWelcomePackage(), includeXmasPackage() );
		connected_ = !premium_store_ || Application.internetReachability != NetworkReachability.NotReachable;
		
		if (products_ != null && products_.Count > 0)
		{
			products_.Sort ( SortByAmount );
			// The list is rebuilt in recreateProductList only once the slide-out finishes.
			ui_.MovePanelTo(new Vector3(1800,0,0),0.1f , recreateProductList );
		}
		else
		{
			StaticDbg.__LOG("no products " + connected_);
			if (connected_)
			{
				ComponentSingleton<InAppStoreManager> . Instance.QueryInventory( true );
				top_menu_.message_box_.InitStandardMessage( Localization.Get( "LB_STORE_ERROR" ), Localization.Get( "LB_STORE_ERROR_TXT" ), true, this );
			}
			else
			{
				top_menu_.message_box_.InitStandardMessage( Localization.Get( "LB_NOT_CONNECTED" ), Localization.Get( "LB_STORE_NOT_CONNECTED_TXT" ), true, this );
			}
		}
	}
	
	void recreateProductList()
	{
		// Removal must come first: CreateProductList clones the single template entry that
		// RemoveProductList leaves behind.
		ui_.RemoveProductList();
		ui_.CreateProductList( products_ );
		ui_.ShowPanel ( null );
	}
	
	public void ResetUI()
	{
		// Products are fetched again because the welcome and xmas inclusion checks can change
		// after a purchase.
		products_ = ComponentSingleton<InAppStoreManager>.Instance.GetProducts ( true, premium_store_, includeWelcomePackage(), includeXmasPackage() );
		if (products_ != null)
			products_.Sort ( SortByAmount );
		
		recreateProductList ();
	}

	/// <summary>
	/// True only when the welcome package is not yet bought, PromotionState exists, the player's
	/// level reaches welcome_lvl_ and the welcome vehicle is not owned.
	/// </summary>
	bool includeWelcomePackage ()
	{
		SaveGame save = SingletonManager.SaveGame;
		if(save.has_bought_welcome_package_)
			return false;

		int player_level = SingletonManager.GameConfig.levelsys_.GetCurrentPlayerLevel( save.current_xp_ );

		GameState state = SingletonManager.GameStateManager.getState("PromotionState");
		if(state == null) 
			return false;

		PromotionDescription promo = ((PromotionState)state).promotion_;
		if(player_level < promo.welcome_lvl_ || save.hasBoughtVehicle( promo.welcome_vehicle_))
			return false;

		return true;
	}

	/// <summary>
	/// Same rules as includeWelcomePackage, using the xmas level, vehicle and purchase flag.
	/// </summary>
	bool includeXmasPackage()
	{
		SaveGame save = SingletonManager.SaveGame;
		if(save.has_bought_xmas_package_)
			return false;
		
		int player_level = SingletonManager.GameConfig.levelsys_.GetCurrentPlayerLevel( save.current_xp_ );
		
		GameState state = SingletonManager.GameStateManager.getState("PromotionState");
		if(state == null) 
			return false;
		
		PromotionDescription promo = ((PromotionState)state).promotion_;
		if(player_level < promo.xmas_lvl_ || save.hasBoughtVehicle( promo.xmas_vehicle_))
			return false;
		
		return true;
	}

}
