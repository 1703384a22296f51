// The garage: from the main menu the player opens the garage, unlocks a vehicle of a higher level with premium
// and buys an upgrade with cash; the save game keeps both. Without the money the garage refuses and opens the
// store instead, and a vehicle's level, once reached, gives it to the player for free. The kart picked for an
// event is the kart raced.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GarageTests : EngineTests
{
	/// <summary>
	/// The price at level 1 is 1990 premium: 2500 less 1990 leaves the 510 checked below.
	/// </summary>
	const int KART_500 = 2;             // the third vehicle of the street group: level 5, 2000 premium less 10 a level
	/// <summary>
	/// The card's slot in the garage's row; here it is the vehicle's index as well.
	/// </summary>
	const int KART_500_CARD = 2;

	// the game started with a save past the tutorial at the player's level, money and premium, on to the garage
	static Garage toGarage(int xp, int level, int cash, int premium)
	{
		SaveGame save = SingletonManager.SaveGame;
		save.current_xp_ = xp;
		save.current_playerlvl_ = level;
		save.current_cash_ = cash;
		save.current_premium_ = premium;
		GameSteps.PlayedTheTutorial();
		// The values above reach the game only through the save it reads at its start.
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		GameSteps.Press("GarageButton");
		// Only the state is awaited here; the ten frames after it come before the garage's UI is
		// used.
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Garage")));
		GameSteps.Run(10);
		return (Garage)Scenes.ActiveState();
	}

	static void click(GameObject go)
	{
		UICamera.Notify(go, "OnClick", null);
		// Each click is followed by 30 frames, one second of game time.
		GameSteps.Run(30);
	}

	// the player drags the cards until that one is in the middle
	static VehicleCard scrollTo(Garage garage, int slot)
	{
		VehicleCard card = garage.ui_.vehicle_cards_[slot];
		// Moving the panel to the card's x, negated, puts the card in the panel's middle; 30
		// frames let the spring move it there.
		SpringPanel.Begin(garage.ui_.panel_.gameObject, new Vector3(-card.transform.localPosition.x, 0f, 0f), 100f);
		GameSteps.Run(30);
		return card;
	}

	static GameObject upgradeButton(VehicleCard card, int upgrade)
	{
		return card.upgrade_bts_.transform.Find("Upgrade_" + upgrade).gameObject;
	}

	static bool isShownLocked(VehicleCard card)
	{
		// Locked means status_[0] is shown and status_[1] is hidden.
		return card.status_[0].activeSelf && !card.status_[1].activeSelf;
	}

	[Fact]
	public void ThePlayerUnlocksAVehicleAndBuysAnUpgradeAndTheSaveKeepsThem()
	{
		Garage garage = toGarage(100, 1, 2000, 2500);
		VehicleCard kart_card = scrollTo(garage, KART_500_CARD);
		Assert.True(isShownLocked(kart_card));

		// the locked vehicle's card unlocks it for its price in premium; the car is presented
		click(kart_card.gameObject);
		SaveGame save = SingletonManager.SaveGame;
		Assert.True(save.hasBoughtVehicle(KART_500));
		// 2500 less the 1990 of level 1.
		Assert.Equal(510, save.current_premium_);
		Assert.False(isShownLocked(kart_card));
		Assert.True(SingletonManager.MenuScene.car_reward_.gameObject.activeSelf);
		click(SingletonManager.MenuScene.car_reward_.continue_bt_.gameObject);
		Assert.True(GameSteps.RunUntil(() => garage.ui_.gameObject.activeInHierarchy));

		// its first top speed upgrade: 1500 cash, delivered after an hour, with the menu's sounds of a purchase
		click(upgradeButton(kart_card, 0));
		// 2000 less the 1500 of the upgrade.
		Assert.Equal(500, save.current_cash_);
		Assert.True(save.HasActiveDelivery(KART_500));
		Assert.True(SingletonManager.SoundTools.getFixedAudioSource(SoundTools.menuAudioSource_ENUM.BUY).isPlaying);
		Assert.True(SingletonManager.SoundTools.getFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_TOPSPEED).isPlaying);

		// the game is started again: its save has kept both
		GameSteps.Restart();
		// The save is fetched again, since the restart made the managers anew.
		save = SingletonManager.SaveGame;
		Assert.True(save.hasBoughtVehicle(KART_500));
		Assert.True(save.HasActiveDelivery(KART_500));
		Assert.Equal(500, save.current_cash_);
		Assert.Equal(510, save.current_premium_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void WithoutTheMoneyTheGarageRefusesAndOpensTheStore()
	{
		// 50 premium is below the vehicle's 1990 and 100 cash is below the upgrade's 500.
		Garage garage = toGarage(100, 1, 100, 50);
		SaveGame save = SingletonManager.SaveGame;

		// not premium enough for the vehicle: the premium store opens over the garage
		click(scrollTo(garage, KART_500_CARD).gameObject);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Store")));
		Assert.True(((Store)Scenes.ActiveState()).IsPremiumStore);
		Assert.False(save.hasBoughtVehicle(KART_500));
		Assert.Equal(50, save.current_premium_);

		// offline, the premium store has nothing to sell: its message leads back to the garage
		Messagebox message = SingletonManager.MenuScene.top_menu_.message_box_;
		Assert.True(message.gameObject.activeSelf);
		click(message.button_msg_[2].gameObject);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Garage") && !message.gameObject.activeSelf));

		// not cash enough for an upgrade of the first vehicle (500): the cash store opens
		click(upgradeButton(scrollTo(garage, 0), 0));
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Store")));
		Assert.False(((Store)Scenes.ActiveState()).IsPremiumStore);
		Assert.Equal(100, save.current_cash_);
		Assert.False(save.HasActiveDelivery(0));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void AVehicleIsTheLevelsRewardOnceThePlayerReachesItsLevel()
	{
		// level 5: the Kart 500cc comes without its price
		Garage garage = toGarage(5000, 5, 0, 0);

		SaveGame save = SingletonManager.SaveGame;
		Assert.True(save.hasBoughtVehicle(KART_500));
		Assert.Equal(0, save.current_premium_);
		Assert.False(isShownLocked(garage.ui_.vehicle_cards_[KART_500_CARD]));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheKartPickedForAnEventIsTheKartRaced()
	{
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		// the event's garage: the second kart, the Kart 250cc of level 1, goes to the race and is kept as the last
		RaceSteps.OpenEvent(SingletonManager.MenuScene.SeriesGroups[0].GroupName, "STREET_1", 1);
		Assert.True(GameSteps.RunUntilIn("Garage"));
		scrollTo((Garage)Scenes.ActiveState(), 1);
		RaceSteps.StartFromTheGarage();
		// Vehicle id 1, the card in slot 1 that was scrolled to.
		Assert.Equal(1, SingletonManager.PlayerManager.getMainPlayer().vehicle_.getCoreVehicleDefinition().id_);
		Assert.Equal(1, SingletonManager.SaveGame.last_vehicle_);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
