// The races: the tutorial race of a new save, and the career's races that the player selects in the menu (a cup
// race, an elimination), each run from the program's start with the player's thumb on the gas (a touch in the
// gas area that the human controller registers) and the AI driving the other karts around the oval, until the
// result is in the rewards and the save. Then the rules the races rest on: the start boost of a gas press at
// the end of the countdown, the rank by the finish and its reward, the elimination of the last one, the pause
// button of the race.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine and its singletons are shared, so the "Engine" collection keeps these tests from
/// running in parallel with the other engine tests.
/// </summary>
[Collection("Engine")]
public class RaceTests : EngineTests
{
	const int STREET_RACE = 1;          // the first event of the street cup, a cup race
	const int STREET_RACE_2 = 2;
	const int ELIMINATION_RACE = 24;

	// The player has raced the tutorial (its level and XP) and starts the game again: the menu gives the
	// karts of the level, and the player goes on to the main menu.
	static void startPastTheTutorial()
	{
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
	}

	// an event's card, named after its track and id
	static GameObject eventCard(int event_id)
	{
		return GameObject.Find(Content.TRACK_SCENE + "_" + event_id);
	}

	// A boost start: the player's thumb goes on the countdown's gas button in its last 0.4 s (the countdown
	// shows 1 from its 3rd second on) and stays on the gas as the race starts.
	static void boostStart(CountdownUI countdown)
	{
		Assert.True(GameSteps.RunUntil(() => countdown.ct_label_.text == "1"));
		// At 30 frames a second, 20 frames are about 0.67 s into the countdown's last second. If
		// the press moves earlier, it falls outside the boost window.
		GameSteps.Run(20);
		UICamera.Notify(countdown.gas_bt_.gameObject, "OnPress", true);
		// The gas is held before the race state is reached, so the press is on when the countdown
		// ends.
		RaceSteps.HoldGas();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RacePlaying")));
	}

	// With the thumb on the gas, a tap of the other thumb in the lane switch area (bottom left).
	static void switchLane()
	{
		// The gas touch must already be down. It is kept as the first touch in every frame so the
		// gas stays pressed during the tap.
		Touch gas = Input.GetTouch(0);
		Vector2 lane_switch = new Vector2(80, 80);
		// A second finger id keeps the tap apart from the gas touch. Began and Ended on separate
		// frames make one complete tap.
		Input.SetTouches(gas, new Touch { fingerId = 2, position = lane_switch, phase = TouchPhase.Began, tapCount = 1 });
		GameSteps.Run(1);
		Input.SetTouches(gas, new Touch { fingerId = 2, position = lane_switch, phase = TouchPhase.Ended, tapCount = 1 });
		GameSteps.Run(1);
		// Without this line, the ended lane touch would stay in the touch list for the next
		// frames.
		Input.SetTouches(gas);
	}

	// the rank of the main player by the finish: one after those that finished before it
	static int rankByFinish()
	{
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		int rank = 1;
		foreach (Player player in SingletonManager.PlayerManager.getPlayers())
			if (player != main && player.Finished && player.ResultTime < main.ResultTime)
				++rank;
		return rank;
	}

	// the cash of a rank: the event's base cash, less for each place after the first
	static int cashForRank(int rank)
	{
		// Factor by place: 1st 1, 2nd 0.8, 3rd 0.6, 4th and later 0.4. For example, a base cash of
		// 1000 gives 600 for rank 3, floored to a whole number. The rank must be at least 1.
		float[] factors = { 1f, 0.8f, 0.6f, 0.4f };
		// Ranks past 4 take the fourth factor, so a rank of 6 is paid like 4th.
		return Mathf.FloorToInt(SingletonManager.GameScene.gameconfig_.event_basecash_ * factors[Mathf.Min(rank, 4) - 1]);
	}

	[Fact]
	public void TheTutorialRaceRunsFromTheStartToItsRewardAndTheSave()
	{
		Scenes.BuildFirstScene();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RaceStart")));
		GameSceneBase scene = SingletonManager.GameScene;
		Assert.Equal(GameModeTypes.TUTORIAL, scene.gamemode_.type_);

		// the tutorial's title; its start button runs the intro and the countdown
		Assert.True(GameSteps.RunUntil(() => scene.intro_ui_.tutorial_opener_.Active));
		UICamera.Notify(scene.intro_ui_.button_msgs_[1].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RacePlaying")));

		// the race waits on the gas explained until the player presses the gas
		GameSteps.Run(10);
		// Ten frames give the tutorial time to stop the race at its gas explanation.
		Assert.True(scene.is_paused_);
		Assert.Equal(IngameTutorialStatus.GAS_EXPLAINED, scene.TutorialStatus);
		RaceSteps.HoldGas();
		// Checked with no frame run: the gas press itself ends the tutorial's pause.
		Assert.False(scene.is_paused_);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards"), RaceSteps.RACE_FRAMES));

		// both karts made the tutorial's laps; the player's rank is its place at the finish
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		// A lap count past the mode's laps means every lap was completed.
		Assert.All(SingletonManager.PlayerManager.getPlayers(), player => Assert.True(player.Finished && player.CurrentLap > scene.gamemode_.Laps));
		LastResult result = SingletonManager.GameInfo.last_result_;
		int rank = rankByFinish();
		Assert.Equal(rank, result.rank_);
		Assert.Equal(cashForRank(rank), result.cash_won_);
		Assert.Equal(100, result.GetTotalXPWon());      // the tutorial's XP: up to the next level
		// A new save starts with no cash, so the saved cash is exactly this race's cash.
		Assert.Equal(result.cash_won_, SingletonManager.SaveGame.current_cash_);
		Assert.True(main.BestLapTime > 0f && main.BestLapTime < main.ResultTime);

		// through the rewards, where the level reached shows the premium it pays, back to the menu, which opens the
		// career
		UILabel level_premium = SingletonManager.GameScene.rewards_ui_.xp_rewards_.lvl_up_desc_.premium_;
		int premium = SingletonManager.GameScene.gameconfig_.premium_per_levelup_;
		RaceSteps.ContinueThroughTheRewards();
		Assert.Equal("+" + premium, level_premium.text);
		Assert.Equal(premium, SingletonManager.SaveGame.current_premium_);
		Assert.False(GameSteps.StateIs("Rewards"));
		Assert.True(GameSteps.RunUntil(() => SingletonManager.MenuScene != null && SingletonManager.MenuScene.top_menu_.tutorial_unlock_box_.Active));
		Assert.Empty(EngineLoop.exceptions_);

		// the save keeps the reward and the result
		GameSteps.Restart();
		SaveGame save = SingletonManager.SaveGame;
		Assert.Equal(result.cash_won_, save.current_cash_);
		Assert.Equal(100, save.current_xp_);
		Assert.True(save.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN));
		Assert.Equal(rank, save.GetRaceResult(0).best_rank_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ACupRaceFromTheMenuEndsWithItsResultAndOpensTheNextEvent()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("STREET_1", STREET_RACE);
		GameSceneBase scene = SingletonManager.GameScene;
		Assert.Equal(GameModeTypes.LADDER_RACE, scene.gamemode_.type_);
		// The player and three computer karts, as the opponents test counts them.
		Assert.Equal(4, SingletonManager.PlayerManager.getPlayers().Length);

		RaceSteps.StartIntro();
		RaceSteps.RaceOnTheGas();

		LastResult result = SingletonManager.GameInfo.last_result_;
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		Assert.True(main.Finished && main.CurrentLap > scene.gamemode_.Laps);
		Assert.Equal(rankByFinish(), result.rank_);
		Assert.Equal(cashForRank(result.rank_), result.cash_won_);
		Assert.Equal(Utils.ConvertTimeString(main.ResultTime, Utils.TimeType.MIN_SEC_MS_3DIGITS), result.score_txt_);
		Assert.Equal(result.cash_won_, SingletonManager.SaveGame.current_cash_);

		RaceSteps.ContinueThroughTheRewards();
		Assert.False(GameSteps.StateIs("Rewards"));
		Assert.True(GameSteps.RunUntilIn("LevelSelection"));
		SaveGame save = SingletonManager.SaveGame;
		// The 100 XP are the tutorial's, carried over in the save.
		Assert.Equal(100 + result.GetTotalXPWon(), save.current_xp_);
		Assert.Equal(result.rank_, save.GetRaceResult(STREET_RACE).best_rank_);
		Assert.Equal(main.ResultTime, save.GetRaceResult(STREET_RACE).best_overall_);
		// the cup's next event is open now
		Assert.True(eventCard(STREET_RACE_2).GetComponent<TrackDescriptor>().states_[1].activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// A slot car stays on its slot while it waits: the player lets the countdown end and waits 3 s before the gas,
	// and still finishes the race with its rewards.
	[Fact]
	public void ACupRaceStartedLateOnTheGasEndsWithItsRewards()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("STREET_1", STREET_RACE);
		RaceSteps.StartIntro();
		RaceSteps.WaitOnTheGrid();
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		// Two decimals of tolerance: after waiting, the kart still sits at the slot's height of 0.
		Assert.Equal(0f, main.vehicle_.guided_rigid_body_.position.y, 2);

		RaceSteps.RaceOnTheGas();
		Assert.True(main.Finished);
		Assert.Equal(main.ResultTime, SingletonManager.SaveGame.GetRaceResult(STREET_RACE).best_overall_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// The computer's karts look at the cars nearest to them, the player's among them; the track fills their lists
	// without an error, and ranks the karts by how far they have raced.
	[Fact]
	public void TheComputerOpponentsOfACupRaceSeeThePlayersKart()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("STREET_1", STREET_RACE);
		RaceSteps.StartIntro();
		var errors = new StringWriter();
		TextWriter console_errors = Console.Error;
		// Errors written to Console.Error during five seconds of racing are captured. The finally
		// block restores the console even if a step throws.
		Console.SetError(errors);
		try
		{
			RaceSteps.HoldGas();
			GameSteps.Run(30 * 5);
		}
		finally
		{
			Console.SetError(console_errors);
		}

		SlotVehicle kart = SingletonManager.PlayerManager.getMainPlayer().vehicle_;
		UnityEngine.Object[] opponents = UnityEngine.Object.FindObjectsOfType(typeof(AIController));
		Assert.Equal(3, opponents.Length);
		Assert.All(opponents, ai => Assert.Contains(kart, ((AIController)ai).closest_vehicles_));
		Assert.DoesNotContain("registered_vehicles_", errors.ToString());
		Track track = SingletonManager.GameScene.track_;
		// Distance raced is the distance into the current lap plus the full laps times
		// total_race_distance_. For example, lap 2 with 50 into it on a 400 track gives 850.
		float[] raced = track.ranked_vehicles_.Select(v => v.reg_vehicle_.current_race_distance_ + v.reg_vehicle_.current_lap_ * track.total_race_distance_).ToArray();
		// The ranked list must run from the farthest kart to the nearest.
		Assert.Equal(raced.OrderByDescending(d => d), raced);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void AnEliminationFromTheMenuEliminatesTheLastUntilThePlayerIsOut()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("ELIMINATION_1", ELIMINATION_RACE);
		GameSceneBase scene = SingletonManager.GameScene;
		Assert.Equal(GameModeTypes.ELIMINATION, scene.gamemode_.type_);

		RaceSteps.StartIntro();
		RaceSteps.WaitOnTheGrid();
		RaceSteps.RaceOnTheGas();

		// the last of each round left the track; the player, out of the race too, ranks after those still in
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		// The test orders players by Player's own comparison and takes the last entry as the first
		// one out.
		Array.Sort(players);
		Player first_out = players[players.Length - 1];
		Assert.NotSame(main, first_out);
		Assert.True(first_out.Finished);
		// An eliminated kart's parent object is switched off.
		Assert.False(first_out.vehicle_.transform.parent.gameObject.activeSelf);
		LastResult result = SingletonManager.GameInfo.last_result_;
		// The player's rank is its index in the sorted array plus one.
		Assert.Equal(Array.IndexOf(players, main) + 1, result.rank_);
		Assert.True(result.rank_ > 1);
		Assert.Equal(main.CurrentRaceProgress, result.score_);     // the distance the player made

		RaceSteps.ContinueThroughTheRewards();
		Assert.False(GameSteps.StateIs("Rewards"));
		Assert.True(GameSteps.RunUntilIn("LevelSelection"));
		Assert.Equal(result.rank_, SingletonManager.SaveGame.GetRaceResult(ELIMINATION_RACE).best_rank_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ABoostStartWinsTheCupRaceWithTheFullReward()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("STREET_1", STREET_RACE);
		GameSceneBase scene = SingletonManager.GameScene;
		RaceSteps.StartCountdown();
		boostStart(scene.countdown_ui_);

		// the nitro of the boost start pushes the player's kart ahead of the field
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		// One frame after the start lets the boost's nitro take effect before it is checked.
		GameSteps.Run(1);
		Assert.True(main.vehicle_.getNitroBoosterRemainingTime() > 0f);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards"), RaceSteps.RACE_FRAMES));

		LastResult result = SingletonManager.GameInfo.last_result_;
		Assert.Equal(1, rankByFinish());
		Assert.Equal(1, result.rank_);
		Assert.True(result.won_);
		Assert.Equal(cashForRank(1), result.cash_won_);
		// The save is past only the tutorial, so this win is the first one counted.
		Assert.Equal(1, SingletonManager.SaveGame.PlayerStats.GetValue("CupRacesWon"));
		Assert.Equal(1, SingletonManager.SaveGame.SessionStats.GetValue("EventsWon"));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void AnEliminationWonByTheLastOneInEndsWithTheLastRival()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("ELIMINATION_1", ELIMINATION_RACE);
		GameSceneBase scene = SingletonManager.GameScene;
		RaceSteps.StartCountdown();
		boostStart(scene.countdown_ui_);
		// ahead after the boost, the player takes the inner lane, the shorter way round
		GameSteps.Run(30);
		switchLane();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards"), RaceSteps.RACE_FRAMES));

		// the rivals went out one by one, their karts off the track but the last one's, which ended the race
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		// Every kart but the player's and the last rival's is off the track.
		Assert.Equal(players.Length - 2, Array.FindAll(players, player => !player.vehicle_.transform.parent.gameObject.activeSelf).Length);
		Assert.True(main.vehicle_.transform.parent.gameObject.activeSelf);
		LastResult result = SingletonManager.GameInfo.last_result_;
		Assert.Equal(1, result.rank_);
		Assert.Equal(cashForRank(1), result.cash_won_);
		Assert.Equal(1, SingletonManager.SaveGame.PlayerStats.GetValue("EliminationRacesWon"));
		Assert.Equal(1, SingletonManager.SaveGame.PlayerStats.GetValue("LaneSwitch"));
		Assert.Empty(EngineLoop.exceptions_);
	}

	// After a perfect corner the game may drop premium on the track ahead of the player; the kart that drives
	// through it picks it up, and the player is paid. A lap of perfect corners counts in the statistics. (The
	// test raises the drop chance to a drop after every perfect corner.)
	[Fact]
	public void APremiumDropAfterAPerfectCornerIsPickedUpAndPaid()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("STREET_1", STREET_RACE);
		GameSceneBase scene = SingletonManager.GameScene;
		// The setting is changed before the intro, so the whole race uses it.
		scene.gameconfig_.premium_dropchance_ = 50f;
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		RaceSteps.StartIntro();
		RaceSteps.HoldGas();
		Assert.True(GameSteps.RunUntil(() => main.Premium > 0));
		Assert.True(main.GetTotalXP((int)XPTypes.CORNERS) > 0);     // the XP of the corners
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards"), RaceSteps.RACE_FRAMES));
		Assert.Equal(main.Premium, SingletonManager.GameInfo.last_result_.premium_collected_);
		Assert.Equal(main.Premium, SingletonManager.SaveGame.current_premium_);
		Assert.True(SingletonManager.SaveGame.PlayerStats.GetValue("PerfectLaps") > 0);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ThePauseButtonPausesTheRaceAndItsMenuResumesIt()
	{
		startPastTheTutorial();
		RaceSteps.SelectEvent("STREET_1", STREET_RACE);
		RaceSteps.StartIntro();
		RaceSteps.HoldGas();
		GameSteps.Run(30);

		// the race stands while the pause menu shows
		GameSceneBase scene = SingletonManager.GameScene;
		GameSteps.Press("PauseButton");
		Assert.True(GameSteps.RunUntilIn("Pause"));
		Assert.True(scene.is_paused_);
		// The pause stops game time, and resuming sets it back to 1.
		Assert.Equal(0f, Time.timeScale);
		Assert.True(scene.pause_ui_.gameObject.activeSelf);

		GameSteps.Press("ResumeButton");
		Assert.True(GameSteps.RunUntilIn("RacePlaying"));
		Assert.False(scene.is_paused_);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(scene.pause_ui_.gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
