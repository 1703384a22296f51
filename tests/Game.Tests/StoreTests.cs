// The store: from the main menu the player opens the store. Cash is bought with premium at the game's ratio
// (less a package's discount); without the premium for it the store turns to its premium packages. Those are
// paid through Google billing, which here pays only a purchase that a test set up (GoogleIAB.SetPurchaseForTest):
// any other is refused and grants nothing; a paid one is consumed and granted once. After a race, the rewards
// open the store of the race (and the sign-in) over it.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StoreTests : EngineTests
{
	public StoreTests()
	{
		// Reset before each test too, so no purchase set up elsewhere is ever paid here.
		GoogleIAB.ResetForTest();
	}

	public override void Dispose()
	{
		base.Dispose();
		// A purchase a test set up would otherwise carry into the next test of the collection.
		GoogleIAB.ResetForTest();
		// So is the network a test turned on: the next test starts offline.
		Application.internetReachability = NetworkReachability.NotReachable;
	}

	// the game started with a save past the tutorial, with the player's cash and premium, on to the main menu
	static void toMainMenu(int cash, int premium)
	{
		SaveGame save = SingletonManager.SaveGame;
		save.current_xp_ = 100;
		save.current_playerlvl_ = 1;
		save.current_cash_ = cash;
		save.current_premium_ = premium;
		// The save is written first; the restart reads it, and the tutorial flag decides where the
		// game starts.
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
	}

	// the top menu's cash or premium opens the store of cash or of premium
	static Store openStore(string currency)
	{
		GameSteps.Press(currency);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Store")));
		// Frames for the store's screen to finish before its entries are read.
		GameSteps.Run(30);
		return (Store)Scenes.ActiveState();
	}

	static void buy(string product)
	{
		GameSteps.Press(product);
		// Frames for the purchase to reach the save before it is read.
		GameSteps.Run(30);
	}

	[Fact]
	public void CashIsBoughtWithPremiumAtTheGamesRatio()
	{
		toMainMenu(1000, 500);
		Store store = openStore("Cash");
		Assert.False(store.IsPremiumStore);
		StoreDescriptor[] entries = store.ui_.premium_entries_;
		Assert.Equal(new[] { "CashPack1", "CashPack2" }, Array.ConvertAll(entries, e => e.name));
		Assert.Equal(new[] { "50x", "180x" }, Array.ConvertAll(entries, e => e.conversion_price_.text));

		// 100 cash a premium: 5000 cash for 50; 20000 for 200, less its 10% off
		SaveGame save = SingletonManager.SaveGame;
		buy("CashPack1");
		// 1000 + 5000 cash; 500 - 50 premium.
		Assert.Equal(6000, save.current_cash_);
		Assert.Equal(450, save.current_premium_);
		buy("CashPack2");
		// 6000 + 20000 cash; 450 - 180 premium (200 less 10%).
		Assert.Equal(26000, save.current_cash_);
		Assert.Equal(270, save.current_premium_);

		// The restart reloads the save, so the purchases must have been written, not only held in
		// memory.
		GameSteps.Restart();
		Assert.Equal(26000, SingletonManager.SaveGame.current_cash_);
		Assert.Equal(270, SingletonManager.SaveGame.current_premium_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void WithoutThePremiumForCashTheStoreTurnsToThePremiumPackages()
	{
		// Online, so the premium store lists what Google billing sells instead of saying it is not
		// connected.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		GoogleIAB.SetPurchaseForTest("premium_pack_1", "0,99 €", "EUR");
		toMainMenu(1000, 20);
		Store store = openStore("Cash");

		// 50 premium is more than the 20 held: neither currency changes, and the store turns to
		// its packages.
		buy("CashPack1");
		Assert.True(store.IsPremiumStore);
		Assert.Equal(1000, SingletonManager.SaveGame.current_cash_);
		Assert.Equal(20, SingletonManager.SaveGame.current_premium_);

		// the premium packages that Google billing sells, with its price
		StoreDescriptor entry = store.ui_.premium_entries_[0];
		Assert.Single(store.ui_.premium_entries_);
		Assert.Equal("PremiumPack1", entry.name);
		Assert.Equal("0,99 €", entry.price_.text);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void APurchaseThatGoogleDoesNotPayGrantsNothing()
	{
		// the welcome package, offered once the player reaches level 3, is bought through Google billing
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// (once a promotion runs: its dates come from the server's config file)
		File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PromotionData.cfg"), new[] { "StartDate=01/01/2020 00:00:00", "EndDate=01/01/2030 00:00:00", "PromotedVehicle=-1", "PromotionXPBonus=0", "PromotionPriceReduction=0", "UseUTC=1" });
		// The level and XP are set before the restart, which reads them.
		SaveGame save = SingletonManager.SaveGame;
		save.current_xp_ = 1500;
		save.current_playerlvl_ = 3;
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		GameSteps.Press("ContinueButton");
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("PromotionState")));
		GameSteps.Run(30);
		Assert.Equal(PromotionState.PromotionType.WELCOME_PACKAGE, ((PromotionState)Scenes.ActiveState()).PromoType);

		// No purchase was set up, so Google billing refuses this one.
		GameSteps.Press("BuyButton");
		GameSteps.Run(30);
		save = SingletonManager.SaveGame;
		Assert.False(save.has_bought_welcome_package_);
		Assert.False(save.hasBoughtVehicle(2));
		Assert.Equal(0, save.current_cash_);
		Assert.Equal(0, save.current_premium_);
		// A refused purchase leaves the offer open.
		Assert.True(GameSteps.StateIs("PromotionState"));

		GameSteps.Press("CloseButton");
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("MainMenu")));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void APaidPurchaseIsConsumedAndGrantedOnce()
	{
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// The one purchase Google billing will pay in this test.
		GoogleIAB.SetPurchaseForTest("premium_pack_1", "0,99 €", "EUR");
		toMainMenu(0, 20);
		openStore("Stars");

		buy("PremiumPack1");
		// 20 + 100 from the pack.
		Assert.Equal(120, SingletonManager.SaveGame.current_premium_);

		// the purchase is consumed: the next start of the game (the same day: on to the main menu) finds nothing
		// pending to grant again
		GameSteps.Restart();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("MainMenu")));
		GameSteps.Run(30);
		Assert.Equal(120, SingletonManager.SaveGame.current_premium_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ThePremiumStoreOfflineIsLeftAfterTheCashStore()
	{
		// the cash store lists two entries; back, the premium store offline says so, and its OK leaves it
		toMainMenu(1000, 500);
		Assert.Equal(2, openStore("Cash").ui_.premium_entries_.Length);
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("MainMenu")));

		// Reachability is never set in this test, so the store is offline; Button2 is its
		// message's OK.
		openStore("Stars");
		GameSteps.Press("Button2");
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("MainMenu")));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheRewardsOpenTheSignInAndTheInRaceStoreWhereAnUnpaidPurchaseGrantsNothing()
	{
		// Set up before the race and reset before the buy, so the in-race purchase is refused.
		GoogleIAB.SetPurchaseForTest("premium_pack_1", "0,99 €", "EUR");
		toMainMenu(0, 0);
		RaceSteps.SelectEvent("STREET_1", 1);
		RaceSteps.StartIntro();
		RaceSteps.RaceOnTheGas();

		// the rank's Connect opens the sign-in over the race; closed, the rewards come back
		RewardsUI ui = SingletonManager.GameScene.rewards_ui_;
		GameSteps.Run(30 * 3);
		UICamera.Notify(ui.buttons_[4].gameObject, "OnClick", null);
		Messagebox login = SingletonManager.GameScene.top_menu_ui_.login_box_;
		Assert.True(GameSteps.RunUntil(() => login.gameObject.activeInHierarchy));
		UICamera.Notify(login.button_msg_[3].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => ui.gameObject.activeInHierarchy && !login.gameObject.activeInHierarchy));

		// on from the rank to the XP: without the premium to unlock the next kart, its button opens the store
		for (int i = 0; i < 3 && !ui.buttons_[2].gameObject.activeInHierarchy; ++i)
		{
			GameSteps.Run(30 * 3);
			UICamera.Notify(ui.buttons_[0].gameObject, "OnClick", null);
			// One frame for the click to be taken before the button is checked again.
			GameSteps.Run(1);
		}
		// offline, the store says so; its OK leaves it for the rewards
		UICamera.Notify(ui.buttons_[2].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("IngameStore"));
		IngameMessageBox box = SingletonManager.GameScene.msg_box_;
		Assert.Equal(Localization.Get("LB_STORE_NOT_CONNECTED_TXT"), box.msgs_[2].text);
		UICamera.Notify(box.button_msg_[2].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("Rewards"));

		// online, the store lists the premium pack
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		UICamera.Notify(ui.buttons_[2].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("IngameStore"));
		Assert.Equal("PremiumPack1", SingletonManager.GameScene.store_ui_.premium_entries_[0].name);

		// Google billing refuses the payment: no premium (but what the race dropped)
		int premium = SingletonManager.SaveGame.current_premium_;
		// The purchase set up at the start is dropped here, so Google billing refuses this one.
		GoogleIAB.ResetForTest();
		buy("PremiumPack1");
		Assert.Equal(premium, SingletonManager.SaveGame.current_premium_);
		Assert.True(GameSteps.StateIs("IngameStore"));

		// the top menu's back button leaves the store for the rewards
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("Rewards"));
		// The store's screen is hidden, not only left by the state machine.
		Assert.False(SingletonManager.GameScene.store_ui_.gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
