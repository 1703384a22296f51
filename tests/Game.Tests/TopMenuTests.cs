// The screens of the top menu and of the start: from the main menu the player opens the statistics, the
// objectives and the battery's recharge through their buttons, each shows the save's numbers and goes back;
// a level reached since the last start pays its premium before the menu.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TopMenuTests : EngineTests
{
	// the top menu's button of a screen, then back (the top menu's back button) to the main menu
	static T open<T>(string button) where T : GameState
	{
		GameSteps.Press(button);
		Assert.True(GameSteps.RunUntilIn(typeof(T).Name), typeof(T).Name);
		return (T)Scenes.ActiveState();
	}

	static void back()
	{
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("MainMenu"));
	}

	[Fact]
	public void TheStatisticsShowTheSavesNumbers()
	{
		SaveGame save = SingletonManager.SaveGame;
		save.PlayerStats.SetValue("CupRacesWon", 3);
		save.PlayerStats.SetValue("PerfectLaps", 7);
		save.Username = "Me";
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		StatisticsUI ui = open<Statistics>("StatusBar").ui_;
		Assert.True(ui.window_.gameObject.activeInHierarchy);
		Assert.Equal("Me", ui.player_name_.text);
		Assert.Equal(new[] { "3", "0", "7", "0" }, System.Array.ConvertAll(ui.common_stats_values_, l => l.text));
		Assert.Equal("0/" + SingletonManager.MenuScene.GetNumTotalEvents(), ui.events_overview_.text);
		Assert.Equal("3/4", ui.cars_overview_.text);
		back();
		Assert.False(ui.gameObject.activeInHierarchy);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void AnObjectivesRewardIsClaimed()
	{
		SaveGame save = SingletonManager.SaveGame;
		save.PlayerStats.SetValue("CupRacesWon", 1);
		save.PlayerStats.SetValue("LaneSwitch", 10);
		save.current_premium_ = 10;
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		// the first objective's first tier is done: at a cup's events the tutorial points at the objectives
		RaceSteps.OpenCup(SingletonManager.MenuScene.SeriesGroups[0].GroupName, "STREET_1");
		Assert.True(SingletonManager.MenuScene.top_menu_.IsTutorialActive());
		GameSteps.Press("ObjectivesButton");
		Assert.True(GameSteps.RunUntilIn("Objectives"));

		// its claim button pays its premium; the top menu still marks the other objective as done
		Objectives state = (Objectives)Scenes.ActiveState();
		Assert.Equal("1/1", state.ui_.objectives_[1].progress_.text);     // after the daily challenge
		GameSteps.Press("Objective_1");
		GameSteps.Run(10);
		save = SingletonManager.SaveGame;
		Assert.Equal(15, save.current_premium_);
		Assert.Equal(1, save.GetCompletedTier(1));
		Assert.Null(GameObject.Find("Objective_1"));
		Assert.Equal("1", SingletonManager.MenuScene.top_menu_.obj_new_label_.text);
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("LevelSelection"));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void AnEmptyBatteryIsRechargedForPremium()
	{
		SaveGame save = SingletonManager.SaveGame;
		save.current_premium_ = 100;
		save.setTutorialScreenShown(TutorialScreens.BATTERY_ICON_INTRODUCTION);
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		SingletonManager.SaveGame.BatteryStatus = 0;     // raced empty

		// the event's kart goes on to the race only with a charge: the recharge opens instead
		RaceSteps.OpenEvent(SingletonManager.MenuScene.SeriesGroups[0].GroupName, "STREET_1", 1);
		Assert.True(GameSteps.RunUntilIn("Garage"));
		BatteryChargeState state = open<BatteryChargeState>("ContinueButton");
		GameSteps.Run(10);
		Assert.Equal("20", state.ui_.charge_costs_[0].text);
		GameSteps.Press("RechargeButton");
		Assert.True(GameSteps.RunUntilIn("Garage"));
		save = SingletonManager.SaveGame;
		Assert.Equal(SingletonManager.MenuScene.gameconfig_.total_fuel_charges_, save.BatteryStatus);
		Assert.Equal(80, save.current_premium_);

		// on to the power-ups, the top menu's battery shows it full
		GameSteps.Press("ContinueButton");
		Assert.True(GameSteps.RunUntilIn("PowerUpSelection"));
		state = open<BatteryChargeState>("Battery");
		Assert.True(state.ui_.states_[1].activeSelf);
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("PowerUpSelection"));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ALevelReachedPaysItsPremiumAtTheStart()
	{
		SaveGame save = SingletonManager.SaveGame;
		save.current_premium_ = 10;
		RaceSteps.PlayedTheTutorial();
		save.current_xp_ = 1500;     // level 3, saved at level 1
		GameSteps.PlayedTheTutorial();

		Assert.Equal("LevelChangeState", GameSteps.Restart().name);
		LevelUpDescriptor ui = ((LevelChangeState)Scenes.ActiveState()).ui_;
		Assert.True(GameSteps.RunUntil(() => ui.standard_reward_.activeInHierarchy));
		Assert.Equal("3", ui.level_.text);
		Assert.Equal("+10", ui.premium_.text);
		GameSteps.Press("ContinueButton");
		Assert.True(GameSteps.RunUntilIn("DailyChallengeState"));
		save = SingletonManager.SaveGame;
		Assert.Equal(20, save.current_premium_);
		Assert.Equal(3, save.current_playerlvl_);
		Assert.True(GameSteps.ToMainMenu());
		Assert.Empty(EngineLoop.exceptions_);
	}
}
