/*
 * Runs the pause menu as a game state: entering binds the resume, restart and exit buttons to this
 * state's handlers, Escape also resumes, OnLeave and OnOverride hide the menu, and OnResume shows
 * it again.
 */
using System.Collections;
using UnityEngine;

// the race is paused (GameSceneBase.executePause): shows the pause menu until the player resumes, restarts or quits
public class Pause : GameState
{
	private GameSceneBase scene_;
	private PauseUI ui_;

	public override void OnLoad()
	{
	}

	public override void OnEnter(Hashtable info)
	{
		scene_ = SingletonManager.GameScene;
		ui_ = scene_.pause_ui_;

		// The buttons call their handlers by method name, so renaming the private execute methods
		// unbinds them.
		ui_.resume_bt_.SetOnClickTrigger(this, "executeResume");
		ui_.restart_bt_.SetOnClickTrigger(this, "executeRestart");
		ui_.exit_bt_.SetOnClickTrigger(this, "executeExit");

		scene_.setupUI(false);
	}

	public override void OnLeave()
	{
		ui_.Hide();
	}

	public override void OnOverride()
	{
		ui_.Hide();
	}

	public override void OnResume(Hashtable info)
	{
		ui_.Show();
	}

	public override void OnUpdate()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			executeResume();
		}
	}

	public override bool HasPendingTasks()
	{
		return false;
	}

	public override void OnGUIUpdate()
	{
	}

	private void executeResume()
	{
		scene_.executeResume();
		SingletonManager.GameStateManager.popState();
	}

	private void executeRestart()
	{
		// Restart pops this state before the scene restarts.
		SingletonManager.GameStateManager.popState();
		scene_.executeRestart();
	}

	private void executeExit()
	{
		scene_.executeExit();
	}
}
