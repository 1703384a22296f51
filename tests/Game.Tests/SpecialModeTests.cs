// The special races and the daily challenge, each run from the program's start with a save past the tutorial:
// the player picks the event in the menu and races it with the thumb on the gas (a touch in the gas area that
// the game's human controller registers) until the mode's own rules give the result. The time trial against the
// ghost of the best lap, to its rewards; the drift event on the drift bike and the crash event with a bail, to
// their points (the game restarts them on continue, they give no rewards); the rivals' race against the ghost
// of a rival; the day's challenge that the menu shows first, counted by the rewards. Then the rules they rest
// on: a lap slower than the ghost's loses the time trial; a lost race does not count for the daily challenge,
// the race that meets it pays its reward.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SpecialModeTests : EngineTests
{
	const int TIME_TRIAL = 21;
	const int DRIFT = 22;
	const int CRASH = 23;
	const int RIVALS = 26;
	const int STREET_RACE = 1;          // the first cup race of the street cup
	const string SPECIAL = "SPECIAL";   // the group of the special races' cups
	const string STREET = "STREET";

	// The player has raced the tutorial and seen the main menu's introduction (that leads to the first group's
	// cups), and starts the game again: the day's challenge, then the main menu.
	static void startPastTheTutorial()
	{
		playedTheTutorial();
		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);
		Assert.True(GameSteps.ToMainMenu());
	}

	static void playedTheTutorial()
	{
		// Marked before RaceSteps.PlayedTheTutorial so the introduction is counted as seen in the
		// save that the restart reads.
		SingletonManager.SaveGame.setTutorialScreenShown(TutorialScreens.MAIN_MENU_INTRODUCTION);
		RaceSteps.PlayedTheTutorial();
	}

	// The event of a group's cup from the main menu, its intro, and the race running with the thumb on the gas.
	static GameMode raceOnTheGas(string group, string cup, int event_id)
	{
		RaceSteps.SelectEvent(group, cup, event_id);
		RaceSteps.StartIntro();
		RaceSteps.HoldGas();
		return SingletonManager.GameScene.gamemode_;
	}

	// From the rewards' rank (and the daily challenges) on until the game leaves the race for the menu.
	static void continueThroughTheRewards()
	{
		RaceSteps.ContinueThroughTheRewards();
		Assert.True(GameSteps.RunUntilIn("LevelSelection"));
	}

	// From the event selection the menu opens after a race, back to the cups and to the main menu.
	static void backToTheMainMenu()
	{
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("CupSelection"));
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("MainMenu"));
	}

	static ObjectiveStatus dailyStatus()
	{
		SaveGame save = SingletonManager.SaveGame;
		// Null when the save has no current daily, as after a challenge is met.
		return save.CurrentDailys.Count > 0 ? save.CurrentDailys[0] : null;
	}

	[Fact]
	public void ATimeTrialFromTheMenuIsWonByALapFasterThanTheGhostAndEndsInTheRewards()
	{
		startPastTheTutorial();
		GameMode mode = raceOnTheGas(SPECIAL, "TIME_TRIAL_1", TIME_TRIAL);
		Assert.Equal(GameModeTypes.TIME_TRIAL, mode.type_);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));

		// the flying second lap beat the ghost of the first (the time to beat once it was driven)
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		Assert.True(player.GetLapTime(1) < player.GetLapTime(0));
		Assert.Equal(player.GetLapTime(1), player.BestLapTime);
		IngameUI ui = SingletonManager.GameScene.ingame_ui_;
		Assert.Equal(Localization.Get("LB_IG_WON"), ui.result_header_.text);
		Assert.Equal(Localization.Get("LB_IG_WON_DESC"), ui.result_desc_.text);

		// alone on the track the player is first: the event's result and its cash
		RaceResult result = SingletonManager.SaveGame.GetRaceResult(TIME_TRIAL);
		Assert.Equal(1, result.best_rank_);
		Assert.Equal(player.BestLapTime, result.best_lap_);
		// Rank 1 is paid the full base cash, the factor of 1 for first place.
		Assert.Equal(SingletonManager.GameScene.gameconfig_.event_basecash_, SingletonManager.GameInfo.last_result_.cash_won_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ATimeTrialLapSlowerThanTheGhostLosesIt()
	{
		startPastTheTutorial();
		raceOnTheGas(SPECIAL, "TIME_TRIAL_1", TIME_TRIAL);
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		Assert.True(GameSteps.RunUntil(() => player.CurrentLap == 2));

		// the first lap is the ghost's now, its time the one to beat
		TimeTrialUI mode_ui = (TimeTrialUI)SingletonManager.GameScene.ingame_ui_.current_mode_ui_;
		string ghost_time = Utils.ConvertTimeString(player.GetLapTime(0), Utils.TimeType.MIN_SEC_MS_3DIGITS);
		Assert.Equal(ghost_time, mode_ui.opponent_time_.text);

		// off the gas for two seconds: the ghost, driving that lap again, goes ahead of the player
		Input.SetTouches();
		// Two seconds at 30 frames each.
		GameSteps.Run(30 * 2);
		Assert.Equal(2, player.CurrentRank);
		RaceSteps.HoldGas();
		// The run ends when the mode ends, before the rewards, so the mode's UI can still be read.
		Assert.True(GameSteps.RunUntil(() => SingletonManager.GameScene.gamemode_.HasEnded()));
		Assert.True(player.GetLapTime(1) > player.GetLapTime(0));
		Assert.Equal(player.GetLapTime(0), player.BestLapTime);
		IngameUI ui = SingletonManager.GameScene.ingame_ui_;
		Assert.Equal(Localization.Get("LB_IG_LOST"), ui.result_header_.text);
		Assert.Equal(Localization.Get("LB_IG_LOST_DESC"), ui.result_desc_.text);
		Assert.Equal(ghost_time, mode_ui.opponent_time_.text);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ADriftEventOnTheDriftBikeEndsWithThePointsOfItsDriftsAndStartsAgainOnContinue()
	{
		// the drift event's garage offers the drift bike, which the menu unlocks at the player's level
		playedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		GameMode mode = raceOnTheGas(SPECIAL, "DRIFT_1", DRIFT);
		Assert.Equal(GameModeTypes.DRIFT_MODE, mode.type_);
		SlotVehicle bike = SingletonManager.PlayerManager.getMainPlayer().vehicle_;
		Assert.Equal(VehicleType.Bike, bike.physic_params_.vehicle_type);

		// the bike tilts through the first corner; off the gas on the straight after it, it rights itself and the
		// drift's points count
		IngameUI ui = SingletonManager.GameScene.ingame_ui_;
		DriftModeUI mode_ui = (DriftModeUI)ui.current_mode_ui_;
		Assert.True(GameSteps.RunUntil(() => mode_ui.lbl_adding_points_.text != string.Empty));
		Assert.True(GameSteps.RunUntil(() => bike.pivot_velocity_ == 0f));
		Input.SetTouches();
		// The wait is limited to five seconds of frames.
		Assert.True(GameSteps.RunUntil(() => mode_ui.lbl_drift_points_.text != "Pts: 0", 30 * 5));
		// Substring(5) skips the "Pts: " prefix of the label.
		int points = int.Parse(mode_ui.lbl_drift_points_.text.Substring(5));
		Assert.True(points > 0);

		// its lap done, the event ends with those points
		RaceSteps.HoldGas();
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		Assert.True(GameSteps.RunUntil(() => mode.HasEnded()));
		Assert.Equal(mode.Laps + 1, player.CurrentLap);
		Assert.Equal("points" + points, ui.result_desc_.text);

		// no rewards for a drift: the continue button starts the event again
		GameSteps.Run(30 * 6);
		Assert.True(GameSteps.StateIs("RacePlaying"));
		UICamera.Notify(ui.continue_bt_.gameObject, "OnClick", null);
		Assert.True(GameSteps.StateIs("RaceStart"));
		// A rank below 1 means no rank was recorded for the event.
		Assert.True(SingletonManager.SaveGame.GetRaceResult(DRIFT).best_rank_ < 1);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheDriftEventsMultiplierOnTheTrackIsPickedUpByTheBike()
	{
		playedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		raceOnTheGas(SPECIAL, "DRIFT_1", DRIFT);

		// the event puts its collectible on the track ahead of the bike, which drives through it: the HUD's
		// multiplier goes up
		DriftModeUI mode_ui = (DriftModeUI)SingletonManager.GameScene.ingame_ui_.current_mode_ui_;
		Collectible multiplier = System.Array.Find((Collectible[])Object.FindObjectsOfType(typeof(Collectible)), c => c.collectible_type_ == CollectibleType.MULTI_2X);
		Assert.NotNull(multiplier);
		Assert.Equal("x1", mode_ui.lbl_points_multi_.text);
		Assert.True(GameSteps.RunUntil(() => mode_ui.lbl_points_multi_.text == "x2", 30 * 5));
		Assert.False(multiplier.gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ACrashEventWithABailEndsAfterItsTimeOnTheSlotAndCountsThePointsOfTheCrash()
	{
		startPastTheTutorial();
		GameMode mode = raceOnTheGas(SPECIAL, "CRASH_1", CRASH);
		Assert.Equal(GameModeTypes.CRASH_MODE, mode.type_);
		float start = Time.time;
		GameSteps.Run(30 * 2);

		// the bail button of the crash event throws the car off the slot: the clock stands, the crash's points grow
		IngameUI ui = SingletonManager.GameScene.ingame_ui_;
		UICamera.Notify(ui.shield_button_.gameObject, "OnClick", null);
		GameSteps.Run(1);
		SlotVehicle car = SingletonManager.PlayerManager.getMainPlayer().vehicle_;
		Assert.Equal(CarState.DETACHED, car.current_state_);
		DriftModeUI mode_ui = (DriftModeUI)ui.current_mode_ui_;
		string clock = mode_ui.countdown_.text;
		GameSteps.Run(15);
		Assert.Equal(clock, mode_ui.countdown_.text);
		Assert.Equal("Pts: 0", mode_ui.lbl_drift_points_.text);
		// Substring(2) skips the label's first two characters before the number.
		Assert.True(int.Parse(mode_ui.lbl_adding_points_.text.Substring(2)) > 0);
		Assert.Equal(1, SingletonManager.SaveGame.PlayerStats.GetValue("TimesCrashed"));     // in the statistics

		// the car comes to rest on the ground and goes back on the slot: the crash's points count
		Assert.True(GameSteps.RunUntil(() => car.my_rigidbody_.velocity == Vector3.zero));
		// Within 0.05 of -1.
		Assert.InRange(car.transform.position.y, -1.05f, -0.95f);     // the ground under the track
		Assert.True(GameSteps.RunUntil(() => car.current_state_ == CarState.ATTACHED));
		GameSteps.Run(1);
		int points = int.Parse(mode_ui.lbl_drift_points_.text.Substring(5));
		Assert.True(points > 0);

		// the event ends after its ten seconds on the slot, with those points
		Assert.True(GameSteps.RunUntil(() => mode.HasEnded()));
		// More than 10.5 s in total: the clock stood while the car was off the slot.
		Assert.True(Time.time - start > 10.5f);
		Assert.Equal("0:00", mode_ui.countdown_.text);
		Assert.Equal("points" + points, ui.result_desc_.text);
		Assert.True(GameSteps.StateIs("RacePlaying"));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheRivalsRaceIsWonAgainstTheSlowestRivalsGhostAndTheNextRaceBringsAFasterRival()
	{
		// the intro: the three rivals, the slowest, third, the one to beat with his lap time
		startPastTheTutorial();
		RaceSteps.SelectEvent(SPECIAL, "RIVALS_1", RIVALS);
		RaceSteps.StartGhostIntro();
		OpponentDescriptor[] rivals = SingletonManager.GameScene.intro_ui_.opponents_;
		Assert.Equal(new[] { "Rico", "Mara", "Jules" }, System.Array.ConvertAll(rivals, r => r.name_.text));
		Assert.Equal("3rd", rivals[2].rank_.text);
		string jules_time = rivals[2].score_.text;
		Assert.NotEqual(string.Empty, jules_time);

		// his ghost drives the race: it starts on its flying lap, ahead of the player on his first
		RaceSteps.HoldGas();
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		Assert.Equal("Jules", SingletonManager.PlayerManager.getPlayers()[1].name);
		Assert.True(GameSteps.RunUntil(() => player.CurrentRank == 2, 30));

		// the player's flying lap beats his time and takes his place
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards"), RaceSteps.RACE_FRAMES));
		Assert.True(Utils.ConvertTimeString(player.BestLapTime, Utils.TimeType.MIN_SEC_MS_3DIGITS).CompareTo(jules_time) < 0);
		Assert.Equal(Localization.Get("LB_IG_WON"), SingletonManager.GameScene.ingame_ui_.result_header_.text);
		// Beating the third rival's time takes his third place.
		Assert.Equal(3, SingletonManager.GameInfo.last_result_.rank_);
		Assert.Equal(3, SingletonManager.SaveGame.GetRaceResult(RIVALS).best_rank_);
		continueThroughTheRewards();
		Assert.Equal("BRONZE_BIG", GameObject.Find(Content.TRACK_SCENE + "_" + RIVALS).GetComponent<TrackDescriptor>().trophy_icon_.spriteName);

		// its card again: the second rival, faster, is the one to beat now; the third is beaten
		GameSteps.Press(Content.TRACK_SCENE + "_" + RIVALS);
		RaceSteps.StartFromTheGarage();
		RaceSteps.StartGhostIntro();
		Assert.Equal("Mara", SingletonManager.PlayerManager.getPlayers()[1].name);
		rivals = SingletonManager.GameScene.intro_ui_.opponents_;
		Assert.True(rivals[1].score_.text.CompareTo(jules_time) < 0);
		Assert.True(rivals[2].beaten_.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheDailyChallengeOfTheMenuCountsARaceWonAfterIt()
	{
		// the menu opens with the day's challenge, which goes with the player into the races
		playedTheTutorial();
		Assert.Equal("DailyChallengeState", GameSteps.Restart().name);
		Challenge daily = SingletonManager.MenuScene.GetDailyChallengeByID(dailyStatus().id_);
		Assert.Equal(0, dailyStatus().status_);
		Assert.True(GameSteps.ToMainMenu());
		Assert.Same(daily, Assert.Single(SingletonManager.GameInfo.SelectedChallenges));

		raceOnTheGas(SPECIAL, "TIME_TRIAL_1", TIME_TRIAL);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		// on from the rank's reward (its first press ends its counting): the challenge's card, one of its two
		// races won
		RewardsUI ui = SingletonManager.GameScene.rewards_ui_;
		// Up to three presses, three seconds apart, until the challenge card shows. The first
		// press ends the counting of the rank's reward.
		for (int i = 0; i < 3 && !ui.daily_challenge_reward_.gameObject.activeInHierarchy; ++i)
		{
			GameSteps.Run(30 * 3);
			UICamera.Notify(ui.buttons_[0].gameObject, "OnClick", null);
			GameSteps.Run(1);
		}
		Assert.True(ui.daily_challenge_reward_.gameObject.activeInHierarchy);
		Assert.Equal(1, dailyStatus().status_);
		// One race counted is still short of the challenge's requirement.
		Assert.True(dailyStatus().status_ < daily.requirement_);
		continueThroughTheRewards();
		Assert.Equal(1, dailyStatus().status_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ALostRaceLeavesTheDailyChallengeAndTheRaceThatMeetsItPaysItsReward()
	{
		startPastTheTutorial();
		SaveGame save = SingletonManager.SaveGame;
		Challenge daily = SingletonManager.MenuScene.GetDailyChallengeByID(dailyStatus().id_);

		// a cup race lost to the AI: the player starts late
		RaceSteps.SelectEvent(STREET, "STREET_1", STREET_RACE);
		RaceSteps.StartIntro();
		RaceSteps.WaitOnTheGrid();
		RaceSteps.HoldGas();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		Assert.True(SingletonManager.GameInfo.last_result_.rank_ > 1);
		continueThroughTheRewards();
		// The lost race left the challenge's count at 0.
		Assert.Equal(0, dailyStatus().status_);

		// two won time trials meet the challenge: it pays its stars and leaves the day's challenges
		backToTheMainMenu();
		raceOnTheGas(SPECIAL, "TIME_TRIAL_1", TIME_TRIAL);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		continueThroughTheRewards();
		Assert.Equal(1, dailyStatus().status_);

		int premium = save.current_premium_;
		int level = save.current_playerlvl_;
		// the same event again, from the event selection the menu opens after the race
		GameSteps.Press(Content.TRACK_SCENE + "_" + TIME_TRIAL);
		RaceSteps.StartFromTheGarage();
		RaceSteps.StartIntro();
		RaceSteps.HoldGas();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		continueThroughTheRewards();
		Assert.Null(dailyStatus());
		// the stars: the challenge's, with those of the race (its drops, a level reached)
		int race_premium = SingletonManager.GameInfo.last_result_.premium_collected_ + (save.current_playerlvl_ - level) * SingletonManager.GameConfig.premium_per_levelup_;
		Assert.True(daily.GetPremiumReward() > 0);
		Assert.Equal(premium + race_premium + daily.GetPremiumReward(), save.current_premium_);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
