/*
 * Runs a timed capture game state. Entering it places every other player's vehicle further along
 * the track ahead of the main player, detaches it and hands it to AI, and subscribes to its
 * capture event. Each capture adds 10 points to the main player. Once 60 seconds have passed since
 * entering, the state switches to TakeDownEndState, which OnLoad registers in advance. OnLeave
 * unsubscribes the capture listeners and hides the in-game UI.
 */
using System.Collections;

using UnityEngine;

public class Capture : GameState
{
	float start_time_;

	#region GameState
	public override void OnLoad()
	{
		addStateDependencies();
		loadCaptureMode();
	}

	public override void OnEnter(Hashtable info)
	{
		StaticDbg.__LOG("Entering Capture Game Mode");
		// Despite the name, this stores the moment the mode ends, 60 seconds after entering, and
		// OnUpdate counts down to it.
		start_time_ = Time.time + 60.0f;
		setupCaptureMode();
	}

	public override void OnLeave()
	{
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		foreach(Player player in players)
		{
			player.vehicle_.RemoveCaptureListener(OnVehicleCapture);
		}

		if (SingletonManager.GameScene.ingame_ui_)
		{
			SingletonManager.GameScene.ingame_ui_.Hide();
		}
	}

	public override void OnOverride()
	{ 
	}

	public override void OnResume(Hashtable info)
	{}

	public override void OnUpdate()
	{
		float time_count = start_time_ - Time.time;
		if(time_count > 0)
		{
			return;
		}

		OnTimeFinished();
	}

	public override bool HasPendingTasks()
	{
		return false;
	}
	public override void OnGUIUpdate()
	{
	}
	#endregion //GameState

	void addStateDependencies()
	{
		SingletonManager.GameStateManager.addState<TakeDownEndState>("TakeDownEndState");
	}

	void loadCaptureMode()
	{
	}

	void setupCaptureMode()
	{
		Track track = SingletonManager.GameScene.track_;
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		
		IndexedLanePosition track_base_pos = new IndexedLanePosition();

		IndexedLanePosition [] track_positions = track.getIndexedPositionsOfVehicle(SingletonManager.PlayerManager.getMainPlayer().vehicle_);
		// Placement starts from the second indexed position reported for the main player's
		// vehicle.
		track_base_pos.fillTrackSectionInfo(track_positions[1]);

		int safe_visibility_distance = 30; // num of corner sections
		for(int i = 0; i < players.Length; ++i)
		{
			Player player = players[i];
			if(player.Quadrant >= 1 && player.vehicle_)
			{
				// track_base_pos is shared across the loop, so each placed vehicle lands 30
				// positions beyond the previous one: the first at 30, the second at 60.
				for(uint j = 0; j < safe_visibility_distance; ++j)
				{
					track.getNextIndexedLanePosition(track_base_pos, track_base_pos);
				}
				track_base_pos.current_lane_index_ = Mathf.FloorToInt(Random.value * (track_base_pos.track_section_.track_section_lanes_.Length - float.Epsilon));
				track.setLaneItems(player.vehicle_, track_base_pos);

				player.vehicle_.current_state_ = CarState.DETACHED;
				player.vehicle_.transform.parent.gameObject.SetActive(true);
				player.vehicle_.AddCaptureListener(OnVehicleCapture);
				player.vehicle_.forceAiTunedown();
			}
		}
	}

	public void OnVehicleCapture()
	{
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		// Points go to the main player whichever vehicle raised the capture.
		player.Points += 10;
	}

	void OnTimeFinished()
	{
		SingletonManager.GameStateManager.changeState("TakeDownEndState", new Hashtable());
	}
}
