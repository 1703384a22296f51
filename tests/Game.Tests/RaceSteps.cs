// Steps of a player that tests of several jobs take to race: from the main menu to an event of a cup and its
// start, the intro, the race with the thumb on the gas until the rewards, and on through them.
using UnityEngine;
using Xunit;

public static class RaceSteps
{
	/// <summary>
	/// At 30 frames a second, 1800 frames make a minute of racing.
	/// </summary>
	public const int RACE_FRAMES = 30 * 60;

	// The player has raced the tutorial (its level and XP): the menu gives the karts of the level.
	public static void PlayedTheTutorial()
	{
		SingletonManager.SaveGame.current_xp_ = 100;
		SingletonManager.SaveGame.current_playerlvl_ = 1;
		GameSteps.PlayedTheTutorial();
	}

	// From the main menu: the street group, a cup, an event's card (named after its track and id), the garage's
	// kart and the power-ups' start; the game loads the race.
	public static void SelectEvent(string cup, int event_id)
	{
		SelectEvent(SingletonManager.MenuScene.SeriesGroups[0].GroupName, cup, event_id);
	}

	// The same from another group of the main menu.
	public static void SelectEvent(string group, string cup, int event_id)
	{
		OpenEvent(group, cup, event_id);
		StartFromTheGarage();
	}

	// From the main menu to an event's card of a cup, clicked: the game opens the garage.
	public static void OpenEvent(string group, string cup, int event_id)
	{
		OpenCup(group, cup);
		// GameObject.Find sees only active objects, so the card must be shown in the level
		// selection.
		UICamera.Notify(GameObject.Find(Content.TRACK_SCENE + "_" + event_id), "OnClick", null);
	}

	// From the main menu to the events of a cup.
	public static void OpenCup(string group, string cup)
	{
		GameSteps.Press(group);
		Assert.True(GameSteps.RunUntilIn("CupSelection"));
		// The cup's start button lies at State0/StartButton under the cup's object.
		UICamera.Notify(GameObject.Find(cup).transform.Find("State0/StartButton").gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("LevelSelection"));
	}

	// From the garage that an event opens: its kart and the power-ups' start; the game loads the race.
	public static void StartFromTheGarage()
	{
		// RunUntilIn also waits for the state to finish its pending tasks before the button is
		// pressed.
		Assert.True(GameSteps.RunUntilIn("Garage"));
		GameSteps.Press("ContinueButton");
		Assert.True(GameSteps.RunUntilIn("PowerUpSelection"));
		GameSteps.Press("StartButton");
		// Only the state is awaited; the race loads after it.
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RaceStart")));
	}

	// The intro and the countdown that follows it, until the race runs.
	public static void StartIntro()
	{
		StartCountdown();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RacePlaying")));
	}

	// The intro of a race against a ghost (a challenge, the competition): the race's title, then the driver against
	// the opponent's time, each with its button; the countdown, until the race runs.
	public static void StartGhostIntro()
	{
		IntroUI intro = SingletonManager.GameScene.intro_ui_;
		// The title's button is pressed once the opener is shown.
		Assert.True(GameSteps.RunUntil(() => intro.opener_.Active));
		UICamera.Notify(intro.button_msgs_[0].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => intro.time_attack_scroller_.gameObject.activeInHierarchy));
		// Two seconds with the driver and the opponent's time before the start button.
		GameSteps.Run(60);
		UICamera.Notify(intro.button_msgs_[2].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RacePlaying")));
	}

	// The race's title, then the drivers on the grid: the start button goes on from each to the countdown.
	public static void StartCountdown()
	{
		IntroUI intro = SingletonManager.GameScene.intro_ui_;
		Assert.True(GameSteps.RunUntil(() => intro.opener_.Active));
		UICamera.Notify(intro.button_msgs_[0].gameObject, "OnClick", null);
		// The opener has to close first; otherwise the next wait would pass at once, with the
		// title still open.
		Assert.True(GameSteps.RunUntil(() => !intro.opener_.Active));
		Assert.True(GameSteps.RunUntil(() => intro.opener_.Active));
		UICamera.Notify(intro.button_msgs_[0].gameObject, "OnClick", null);
	}

	// The player lets the countdown end and waits 3 s on the grid before the gas: the field drives away.
	public static void WaitOnTheGrid()
	{
		// 90 frames at 30 a second.
		GameSteps.Run(30 * 3);
	}

	// The player's thumb goes down in the gas area (bottom right) and stays there.
	public static void HoldGas()
	{
		// 80 pixels from the right edge and from the bottom, since screen positions count from the
		// bottom left.
		Vector2 gas = new Vector2(Screen.width - 80, 80);
		// A touch begins for a single frame and is stationary after it; the gas stays held until
		// the touches are set again.
		Input.SetTouches(new Touch { fingerId = 1, position = gas, phase = TouchPhase.Began, tapCount = 1 });
		GameSteps.Run(1);
		Input.SetTouches(new Touch { fingerId = 1, position = gas, phase = TouchPhase.Stationary, tapCount = 1 });
	}

	// The race runs with the player on the gas until its end, the rewards.
	public static void RaceOnTheGas()
	{
		HoldGas();
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards"), RACE_FRAMES));
	}

	// The player presses on through the rewards (rank, daily challenges, XP) until the game leaves the race.
	public static void ContinueThroughTheRewards()
	{
		RewardsUI ui = SingletonManager.GameScene.rewards_ui_;
		// Tried in this order; the first active one is clicked.
		int[] continue_buttons = { 0, 1, 3, 5 };
		// At most ten rounds of 90 frames, 900 frames in all; the loop ends once the game has left
		// the rewards.
		for (int i = 0; i < 10 && GameSteps.StateIs("Rewards"); ++i)
		{
			GameSteps.Run(30 * 3);
			foreach (int b in continue_buttons)
			{
				if (ui.buttons_[b].gameObject.activeInHierarchy)
				{
					UICamera.Notify(ui.buttons_[b].gameObject, "OnClick", null);
					// One click a round, so each screen of the rewards gets its own three seconds.
					break;
				}
			}
		}
	}
}
