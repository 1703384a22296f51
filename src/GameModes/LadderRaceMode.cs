/*
 * Runs a lap race ranked by race progress, also used for the tutorial and for rallycross. LoadMode
 * sets up the progress bar, StartMode arms the tutorial steps, and UpdateMode re-sorts the players
 * every frame, updates their progress bars and checks tutorial triggers. When the local player
 * finishes, the race ends with the end camera and a result screen; a finished AI vehicle is only
 * hidden. Highscores are race times in milliseconds, where lower is better.
 */
using UnityEngine;
using System;

public class LadderRaceMode : GameMode {
	
	private LadderRaceUI mode_ui_;
    /// <summary>
    /// Tutorial flags; the corner hint is shown first, then the lane-change hint.
    /// </summary>
    private bool show_lanechange_tut_;
    private bool show_corner_tut_;
	
	public LadderRaceMode() {}
	
    public override void LoadMode()
	{
		base.LoadMode();
        // base.LoadMode must run first because it sets ui_ and laps_.
        mode_ui_ = (LadderRaceUI)ui_.current_mode_ui_;
		mode_ui_.InitProgressBar(SingletonManager.PlayerManager.GetNumPlayers(), laps_);
	}

    public override void StartMode() {
        base.StartMode();

		if (type_ == GameModeTypes.TUTORIAL) {
			show_corner_tut_ = true;
			show_lanechange_tut_ = true;
			SingletonManager.GameScene.ShowGasTutorialMessage();
		}
		else {
	        show_corner_tut_ = false;
	        show_lanechange_tut_ = false;
		}
    }

    public override void UpdateMode()
	{
        if (!is_active_ || is_finished_) {
            return;
        }

        base.UpdateMode();

        if (finish_time_ > 0) {
            if (Time.time - finish_time_ >= endcam_time_) {
                is_finished_ = true;
            }
            return;
        }
		
		updateRanking();
		
        if (type_ == GameModeTypes.TUTORIAL) {
            updateTutorialStatus();
        }
    }

    public override void SetupVehicles()
	{
		base.SetupVehicles();
		
        if (type_ == GameModeTypes.RALLYCROSS) {
			SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
	        for (int i = 0; i < vehicles.Length; ++i) {
	            if (vehicles[i] == null)
	                continue;
	            // In rallycross, even-indexed vehicles drive forward and odd-indexed ones drive in
	            // reverse.
	            vehicles[i].track_forward_ = (i % 2 == 0);
	        }
		}
    }
    
    protected override void OnPlayerLapDone(Player player, bool new_best) {
        // Update time gap
        if (player.Quadrant == 0)
		{
            float time_diff = 0f;				// time gap to leader
            float race_time = Time.time - start_time_;
            if (player.CurrentRank > 0) {
                Player[] ranks = SingletonManager.PlayerManager.getPlayers();
                for (int i = 0; i < ranks.Length; ++i) {
                    if (ranks[i].CurrentRank == 0) {
                        // The gap is measured against the leader's recorded time for the same lap
                        // count, e.g. 95 s now against the leader's 90 s gives +5 s; the leader's
                        // own gap stays 0.
                        time_diff = race_time - ranks[i].GetRaceTime(player.CurrentLap - 1);
                        break;
                    }
                }
            }
            mode_ui_.ShowTimeDifference(Utils.ConvertTimeString(race_time, Utils.TimeType.MIN_SEC_MS_3DIGITS), "+" + Utils.ConvertTimeString(time_diff, Utils.TimeType.MIN_SEC_MS_3DIGITS));
        }
    }
	
	protected override void OnPlayerFinished(Player finished_player)
	{
        // A finishing AI vehicle is just hidden; only the local player's finish ends the race.
        if (finished_player.quadrant_ != 0) {
            finished_player.vehicle_.transform.parent.gameObject.SetActive(false);
            return;
        }

		finish_time_ = Time.time;
        SetEndCam();
        showEndResult();
	}
	
	protected override void OnPlayerRespawned(Player player)
	{
		ui_.obj_marker_.SetDescription(Utils.ConvertRankToString(player.CurrentRank + 1), 0f);
	}

    private void updateRanking() {
        Player[] players = SingletonManager.PlayerManager.getPlayers();
        Array.Sort(players);

        for (int i = 0; i < players.Length; ++i) {
            if (players[i].CurrentRank != i) {
                players[i].CurrentRank = i;

                if (players[i].Quadrant == 0) {
                    SingletonManager.GameScene.ingame_ui_.obj_marker_.SetDescription(Utils.ConvertRankToString(i + 1), 0f);
                }
            }

            // Each player's progress bar is chosen by quadrant_ and updated every frame, not only
            // when ranks change.
            mode_ui_.SetRaceProgress(players[i].quadrant_, players[i].CurrentRaceProgress);
        }
    }

    private void showEndResult()
	{
        Player[] players = SingletonManager.PlayerManager.getPlayers();
        if (players.Length >= 1 && players[0])
		{
            Array.Sort(players);
            int rank = 0;
            for (int i = 0; i < players.Length; ++i) {
            	if(players[i].vehicle_ == null)
            		continue;
	            	
                if (players[i].Quadrant == 0) {
                    break;
                }
                ++rank;
            }

            // Any of the first three places counts as a win here.
            string result = (rank < 3) ? Localization.Get ("LB_IG_WON") : Localization.Get ("LB_IG_LOST");
            string rank_text = Utils.ConvertRankToString(rank + 1) + " " + Localization.Get ("LB_IG_PLACE");
            ui_.ShowEndResult(result, rank_text);
        }
    }

	protected override bool isNewHighscore()
	{
		if (SingletonManager.GameScene.game_event_ == null)
			return false;

		Player main_player = SingletonManager.PlayerManager.getMainPlayer();

		RaceResult last_result = SingletonManager.SaveGame.GetRaceResult(SingletonManager.GameScene.game_event_.id_);
		// Race time counts as better when it is lower, so a smaller ResultTime than the stored
		// best_overall_ gives a new highscore.
		if (last_result.best_rank_ < 0 || last_result.upload_id_ == string.Empty || last_result.best_overall_ > main_player.ResultTime) {
			return true;
		}
		
		return false;
	}
	
    protected override void fillHighscore(ref LeaderboardDataPusher.UploadDescription upload) {
        Player main_player = SingletonManager.PlayerManager.getMainPlayer();
        StaticDbg.__LOG ("Posting race time " + SingletonManager.GameScene.game_event_.lb_id_ + " " + main_player.ResultTime);
        // Seconds become whole milliseconds with the fraction cut off, e.g. 83.4567 s gives 83456.
        int score = (int)(main_player.ResultTime * 1000f);
		upload.lb_name_ = "CupRace";
        upload.upload_prefix_ = "lb_" + SingletonManager.GameScene.game_event_.lb_id_.ToString() + "_";
        upload.score_ = score;
    }

    private void updateTutorialStatus() {
        var scene = SingletonManager.GameScene;
        // The else-if means the lane-change check only starts after the corner hint has been
        // shown.
        if (show_corner_tut_) {
            if (checkForCorner()) {
                show_corner_tut_ = false;
                scene.ShowCornersTutorialMessage();
            }
        }
        else if (show_lanechange_tut_) {
            if (checkForLaneChange()) {
                show_lanechange_tut_ = false;
                scene.ShowLaneChangeTutorialMessage();
            }
        }
    }

    private bool checkForCorner() {
        var player = SingletonManager.PlayerManager.getMainPlayer();
        var track = SingletonManager.GameScene.track_;
        RegisteredSlotVehicle rsv = track.getRegisteredSlotVehicle(player.vehicle_);

        if (rsv.CurrentTrackSection().GetSectionIndex() == 22/*Hill_Bend01*/) {
            return true;
        }
        return false;
    }

    private bool checkForLaneChange() {
        var player = SingletonManager.PlayerManager.getMainPlayer();
        // The lane-change hint can only trigger on lap 2.
        if (player.CurrentLap != 2)
            return false;
        var track = SingletonManager.GameScene.track_;
        RegisteredSlotVehicle rsv = track.getRegisteredSlotVehicle(player.vehicle_);

        if (rsv.CurrentTrackSection().GetSectionIndex() == 27/*SCurve_Top1*/) {
            return true;
        }
        return false;
    }
}
