using System;
using System.Collections;
using Parse;

/// <summary>
/// TakeDown event, players compete against each other by driving into Cars closeby.
/// </summary>
public class TakeDown : GameState
{
	float start_time_; // if set, this is the max time until the takedown ends
	Hashtable take_down_options_ = new Hashtable(); // inform outcome state if game is over

	public TakeDown() { }

	public override void OnLoad() {
		addStateDependencies();
	}

	public override void OnEnter(Hashtable info) {
		// Registers TakeDownEndState on every entry, since OnTimeFinished switches to it by name.
		addStateDependencies();
		// start_time_ actually holds the deadline: entering at 10 s gives 70, and OnUpdate ends
		// the event once Time.time reaches it.
		start_time_ = UnityEngine.Time.time + 60.0f;
		setupTakedownMode();
	}

	/// <summary>
	/// Called before switching to EndState
	/// </summary>
	public override void OnLeave() {
		// unsubscribe from callbacks
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		foreach (Player player in players) {
			player.vehicle_.RemoveCollisionListener(this.OnVehicleTakedown);
		}

		if (SingletonManager.GameScene.ingame_ui_) {
			SingletonManager.GameScene.ingame_ui_.Hide();
		}
	}

	public override void OnOverride() { }

	public override void OnResume(Hashtable info) { }

	/// <summary>
	/// Check if the track is finished.
	/// </summary>
	public override void OnUpdate() {
		float remain_time = start_time_ - UnityEngine.Time.time;
		if (remain_time > 0) {
		} else {
			OnTimeFinished();
		}
	}

	public override bool HasPendingTasks() {
		return false;
	}

	public override void OnGUIUpdate() { }

	// States for the TakeDown
	void addStateDependencies() {
		// rewards dialog (upcoming rewards etc, ask for short video presentation)
		SingletonManager.GameStateManager.addState<TakeDownEndState>("TakeDownEndState");
	}

	/// <summary>
	/// Handler for when any Vehicle hits another Vehicle
	/// </summary>
	public void OnVehicleTakedown(CollisionType type, SlotVehicle colliding_vehicle)
	{
		// dont track takedowns of other vehicles than the Players Car
		Player main_player = SingletonManager.PlayerManager.getMainPlayer();
		// Lane-change hits give 20 points, standard hits 10, other types none.
		if (main_player.vehicle_ == colliding_vehicle) {
			switch (type) {
			case CollisionType.LANE_CHANGE_COLLISION: // higher for lane changing Players
				main_player.Points += 20;
				break;
			case CollisionType.STANDARD_VEHICLE_COLLISION:
				main_player.Points += 10;
				break;
			default:
				break;
			}
		}
	}

	void OnTimeFinished() {
		Player main_player = SingletonManager.PlayerManager.getMainPlayer();
		main_player.FinishedRace(UnityEngine.Time.time - start_time_); // set length of Race
		SingletonManager.GameStateManager.changeState("TakeDownEndState", take_down_options_);
	}

	void setupTakedownMode() {
		Track track = SingletonManager.GameScene.track_;
		Player[] players = SingletonManager.PlayerManager.getPlayers();

		// Player in last lane, so that they can catch up with the Player
		IndexedLanePosition player_lane = new IndexedLanePosition();
		IndexedLanePosition[] player_placement = track.getIndexedPositionsOfVehicle(SingletonManager.PlayerManager.getMainPlayer().vehicle_);
		// Requires the main vehicle to report at least two positions.
		player_lane.fillTrackSectionInfo(player_placement[1]); // 1 = lane 1 (last lane), should always exist

		int start_distance = 30; // distance between Player and enemy, which they still need to take down
		for (int i = 0; i < players.Length; i++) {
			Player player = players[i];

			// 0 is the Player (main player), ignoring him
			if (player.Quadrant >= 1) {
				// player_lane is advanced in place and never reset, so opponents stack up: the
				// first sits 30 positions ahead, the second 60, and so on.
				for (uint distance = 0; distance < start_distance; distance++) {
					track.getNextIndexedLanePosition(player_lane, player_lane);
				}
				// Picks a lane of the section reached by scaling Random.value by its lane count,
				// e.g. 3 lanes and 0.5 give lane 1.
				player_lane.current_lane_index_ = (int)UnityEngine.Mathf.FloorToInt(UnityEngine.Random.value * ((float)player_lane.track_section_.track_section_lanes_.Length - float.Epsilon)); // lane x
				track.setLaneItems(player.vehicle_, player_lane);
				player.vehicle_.current_state_ = CarState.DETACHED;

				player.vehicle_.transform.parent.gameObject.SetActive(true);
				// Listeners go only on opponents; OnVehicleTakedown scores only when the reported
				// colliding vehicle is the main player's.
				player.vehicle_.AddCollisionListener(this.OnVehicleTakedown);
				player.vehicle_.forceAiTunedown(); // tune down AI's
			}
		}
	}
}
