using System;
using UnityEngine;

/// <summary>
/// Class that governs and manages states and transitions in between in game mode Takedown.
/// </summary>
public class TakedownMode : GameMode
{
	public float mode_timer_ = 30.0f; // time until finished

	public TakedownMode() { }

	public override void StartMode() {
		base.StartMode();
		// Reset on each start so a repeated mode gets the full 30 seconds again.
		mode_timer_ = 30.0f; // update every time, possibly its read from event config
	}

	public override void UpdateMode() {
		if (!is_active_ || is_finished_) { return; } // run after EndMode

		// Two phases: finish_time_ stays 0 while the countdown runs; once set, is_finished_
		// follows after endcam_time_, e.g. timer ends at 42 s, endcam 3 s, finished at 45 s.
		if (finish_time_ > 0f) {
			if (Time.time - finish_time_ >= endcam_time_) {
				is_finished_ = true; // GameMode is over, can switch (to rewards)
			}
		}
		else if (mode_timer_ > 0f) {
			mode_timer_ -= Time.deltaTime;
			if (mode_timer_ <= 0f) { // time has passed, finish mode
				finish_time_ = Time.time;
			}
		}
	}

	public override void EndMode() {
		base.EndMode();

		// unsubscribe from vehicle callbacks
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		foreach (Player player in players) {
			player.vehicle_.RemoveCollisionListener(this.OnVehicleTakedown);
		}
	}

	public override void SetupVehicles() {
		base.SetupVehicles();

		// for each player add a collision callback, ignoring the main player
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		foreach (Player player in players) {
			if (player.Quadrant >= 1) {
				// Only opponents get listeners; EndMode removes from every player.
				player.vehicle_.AddCollisionListener(this.OnVehicleTakedown);
			}
		}
	}

	public override void PlaceVehicles() {
		base.PlaceVehicles();

		Track track = SingletonManager.GameScene.track_;

		// Player in last lane, so that they can catch up with the Player
		IndexedLanePosition player_lane = new IndexedLanePosition();
		IndexedLanePosition[] player_placement = track.getIndexedPositionsOfVehicle(SingletonManager.PlayerManager.getMainPlayer().vehicle_);
		// Requires at least two positions for the main vehicle.
		player_lane.fillTrackSectionInfo(player_placement[1]); // 1 = lane 1 (last lane), should always exist

		int start_distance = 30; // distance between Player and enemy, which they still need to take down
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		foreach (Player player in players) {
			// 0 is the Player (main player), ignoring him
			if (player.Quadrant >= 1) {
				// player_lane is shared across the loop, so each opponent lands 30 positions
				// beyond the previous one.
				for (uint distance = 0; distance < start_distance; distance++) {
					track.getNextIndexedLanePosition(player_lane, player_lane);
				}
				player_lane.current_lane_index_ = (int)Mathf.FloorToInt(UnityEngine.Random.value * ((float)player_lane.track_section_.track_section_lanes_.Length - float.Epsilon)); // lane x
				track.setLaneItems(player.vehicle_, player_lane);
				player.vehicle_.current_state_ = CarState.DETACHED;
			}
		}
	}

	/// <summary>
	/// Handler for when any Vehicle hits another Vehicle
	/// </summary>
	public void OnVehicleTakedown(CollisionType type, SlotVehicle colliding_vehicle)
	{
		// dont track takedowns of other vehicles than the Players Car
		Player main_player = SingletonManager.PlayerManager.getMainPlayer();
		// Scores only when the main vehicle is the colliding one: 20 for lane-change hits, 10 for
		// standard.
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
}
