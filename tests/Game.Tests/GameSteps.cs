// Steps of a player that tests of several jobs take: starting the game with a save past the tutorial, going on
// from the daily challenges to the main menu, pressing a button of the game and letting frames pass.
using System;
using UnityEngine;

public static class GameSteps
{
	/// <summary>
	/// At 30 frames a second, 1800 frames make one minute of game time.
	/// </summary>
	public const int MAX_FRAMES = 30 * 60;

	// The player has played the tutorial race: the game keeps that in its save, and starts in the menu.
	public static void PlayedTheTutorial()
	{
		SingletonManager.SaveGame.setTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN);
		// Written out at once: Restart starts the game anew, and the new game knows only what is
		// in the save.
		ComponentSingleton<ManagedSaveData>.Instance.Save();
	}

	// The game is quit and started again from its first scene (its save stays); the first state it enters.
	public static GameState Restart()
	{
		EngineLoop.Reset();
		// As in EngineTests' constructor, the scenes are registered again after each reset and
		// before the first scene is built.
		Scenes.Register();
		Scenes.BuildFirstScene();
		return Scenes.RunToFirstState(MAX_FRAMES);
	}

	// From the daily challenges that the menu shows first on to the main menu.
	public static bool ToMainMenu()
	{
		Press("ContinueButton");
		return RunUntilIn("MainMenu");
	}

	// A click on the active button of that name.
	public static void Press(string button)
	{
		GameObject go = GameObject.Find(button);
		// GameObject.Find sees only active objects, so a hidden button fails here instead of a
		// click going nowhere.
		if (go == null)
			throw new InvalidOperationException("No active button " + button);
		UICamera.Notify(go, "OnClick", null);
	}

	public static bool StateIs(string name)
	{
		GameState state = Scenes.ActiveState();
		return state != null && state.name == name;
	}

	// Steps frames until the game is in that state and done with showing it.
	public static bool RunUntilIn(string state)
	{
		return RunUntil(() => StateIs(state) && !Scenes.ActiveState().HasPendingTasks());
	}

	// Steps frames until done (true), or max_frames have passed (false).
	public static bool RunUntil(Func<bool> done, int max_frames = MAX_FRAMES)
	{
		for (int frame = 0; frame < max_frames; ++frame)
		{
			// Checked before each step and once after the last: at most max_frames steps and
			// max_frames + 1 checks; with 0, one check and no step.
			if (done())
				return true;
			EngineLoop.Step(1f / 30f);
		}
		return done();
	}

	public static void Run(int frames)
	{
		for (int frame = 0; frame < frames; ++frame)
			EngineLoop.Step(1f / 30f);
	}
}
