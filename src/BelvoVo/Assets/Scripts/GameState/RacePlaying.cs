/*
 * Drives the game state that is active while a race runs. On entry it wires up the in-game UI and
 * starts the scene's game mode, on each update it advances the mode, and it switches to "RaceEnd"
 * once the mode is finished. In time challenges the switch waits for the continue button instead.
 * Escape pauses the scene, and leaving the state hides the UI and ends the mode.
 */
using UnityEngine;
using System.Collections;

public class RacePlaying : GameState
{
	private GameMode	active_mode_;
	private IngameUI	ui_;
		
	public override void OnLoad()
	{
	}
	
	public override void OnEnter(System.Collections.Hashtable info)
	{
		GameSceneBase game_scene = SingletonManager.GameScene;
		
		active_mode_ = game_scene.gamemode_;
		
		ui_ = game_scene.ingame_ui_;
		
		Player main_player = SingletonManager.PlayerManager.getMainPlayer();

		// Outside the editor the track guide is drawn only in the tutorial or while power-up 0 is
		// owned; in the editor its flag is left as it is.
		if (!Application.isEditor)
			main_player.vehicle_.getTrackGuide().render_ = active_mode_.type_ == GameModeTypes.TUTORIAL || SingletonManager.SaveGame.getNumPowerUps(0) > 0;
		
		ui_.Show();
		ui_.obj_marker_.Init(game_scene.cam_mgr_.active_game_cam_.camera, main_player.vehicle_.gameObject);
		ui_.recovery_button_.Init(game_scene.cam_mgr_.active_game_cam_.camera, main_player.vehicle_.gameObject);

		// The click handlers are bound by method name, which is how the private executeContinue
		// and executeRestart are reached.
		ui_.continue_bt_.SetOnClickTrigger(this, "executeContinue");
        // A new time challenge swaps the single continue button for the challenge button group,
        // which has continue and restart.
        if (active_mode_.type_ == GameModeTypes.TIME_CHALLENGE && SingletonManager.GameInfo.UpcomingChallenge != null && SingletonManager.GameInfo.UpcomingChallenge.new_challenge_)
        {
            NGUITools.SetActive(ui_.continue_bt_.transform.gameObject, false);
            NGUITools.SetActive(ui_.challenge_continue_bt_.transform.parent.gameObject, true);

            ui_.challenge_continue_bt_.SetOnClickTrigger(this, "executeContinue");
            ui_.challenge_restart_bt_.SetOnClickTrigger(this, "executeRestart");
        }
		
		active_mode_.StartMode();
	}
	
	public override void OnLeave()
	{
		ui_.Hide();
		
		active_mode_.EndMode();
	}
	
	public override void OnOverride()
	{
		ui_.Hide();
	}
	
	public override void OnResume(System.Collections.Hashtable info)
	{
		ui_.Show();
		
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		// After an overlay such as the pause menu, the XP counter is reloaded from the main
		// player's current totals.
		if (player != null)
			ui_.xp_counter_.Init(player.GetTotalXP(), player.Premium);
	}
	
	public override void OnUpdate()
	{
		active_mode_.UpdateMode();
		
		// end mode if race is finished
		if (active_mode_.IsFinished && active_mode_.type_ != GameModeTypes.TIME_CHALLENGE)
		{
			SingletonManager.GameStateManager.changeState("RaceEnd", new System.Collections.Hashtable());
			return;
		}
		
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			SingletonManager.GameScene.executePause();
			return;
		}
	}
	
	public override bool HasPendingTasks()
	{
		return false;
	}
	
	public override void OnGUIUpdate()
	{
	}
	
    private void executeContinue()
    {
        // Clicks before the mode has ended are ignored.
        if (!active_mode_.HasEnded())
            return;

        // Crash and drift modes restart the scene instead of showing race results.
        if (active_mode_.type_ == GameModeTypes.CRASH_MODE || active_mode_.type_ == GameModeTypes.DRIFT_MODE)
	        SingletonManager.GameScene.executeRestart();
        else
            SingletonManager.GameStateManager.changeState("RaceEnd", new System.Collections.Hashtable());
    }
    
    private void executeRestart()
    {
        SingletonManager.GameScene.executeRestart();
    }
}
