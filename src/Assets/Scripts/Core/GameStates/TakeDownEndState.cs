/*
 * Scores a finished takedown. On entry it unregisters all controllers, turns the main player's
 * points into 0 to 3 stars, saves them as the current event's race result and sets cash won to 500
 * per star. OnResultsFinished then switches to the "Rewards" state.
 */
using System.Collections;
using Parse;
using UnityEngine;

public class TakeDownEndState
	: GameState
{
	public TakeDownEndState() { }

	public override void OnLoad() { }

	public override void OnEnter(Hashtable info) {
		// Unsubscribe from all events

		SingletonManager.ControllerManager.unregisterAllControllers();

		Player mainPlayer = SingletonManager.PlayerManager.getMainPlayer();
		int stars = 0;
		// Thresholds are checked highest first, so 60 points gives 2 stars and 19 or fewer gives
		// 0.
		if (mainPlayer.Points >= 100) {
			stars = 3;
		}
		else if (mainPlayer.Points >= 50) {
			stars = 2;
		}
		else if (mainPlayer.Points >= 20) {
			stars = 1;
		}
		
		// save result to storage
		RaceResult result = new RaceResult();
		// Only the stars carry a score here, because both times are passed as zero.
		result.SetResult(SingletonManager.GameScene.game_event_.id_, stars,
			0.0f, // completion time
			0.0f); // best lap time
		SingletonManager.SaveGame.SetRaceResult(result, false);

		// fetch money earned
		SingletonManager.GameInfo.last_result_.cash_won_ = stars * 500;
	}

	public override void OnLeave() { }

	public override void OnOverride() { }

	public override void OnResume(Hashtable info) { }

	public override void OnUpdate() { }

	public override bool HasPendingTasks() {
		return false;
	}

	public override void OnGUIUpdate() { }

	public void OnResultsFinished() {
		// goto Rewards Dialog, we don't need params;
		SingletonManager.GameStateManager.changeState("Rewards", new Hashtable());
	}
}
