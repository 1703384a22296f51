/*
 * Runs an elimination round in which, each time a countdown runs out, the player ranked last among
 * those still in the race is eliminated. LoadMode picks the countdown length, StartMode arms the
 * first deadline and counts the players, and UpdateMode re-sorts the players every frame through
 * updateRanking, which updates rank labels, warnings and music pitch and calls eliminatePlayer
 * when the deadline passes. eliminatePlayer resets the deadline and ends the round once the local
 * player (Quadrant 0) is out or at most one player is left. Ending records finish times, shows the
 * end camera and result, and may upload a highscore.
 */
using UnityEngine;
using System;

public class EliminationMode : GameMode {
	
	// Serialized data
    public GameObject elimination_effect_;
	/// <summary>
	/// Countdown length in seconds, used unless the event config gives a positive override.
	/// </summary>
	public float base_elimination_timer_ = 20f;
	
	// Runtime data
	private float elimination_timer_ = 20f;
    /// <summary>
    /// Absolute Time.time at which the next elimination happens.
    /// </summary>
    private float time_until_next_elimination_;
    /// <summary>
    /// How many players are still in the round; only the first players_left_ sorted players take
    /// part in ranking.
    /// </summary>
    private int players_left_;
    private EliminationModeUI mode_ui_;

    /// <summary>
    /// True while the local player holds the last place; keeps the warning sound and the raised
    /// music pitch going.
    /// </summary>
    private bool human_player_last_;
	
	public EliminationMode() {}
	
    public override void LoadMode()
	{
		base.LoadMode();
		
		EventConfig event_config = SingletonManager.GameScene.game_event_; // can be null
		// The event's override_criteria_ is read here as seconds between eliminations;
		// base.LoadMode has already read the same value as a lap count when base_laps_ is
		// positive.
		elimination_timer_= (event_config != null && event_config.override_criteria_ > 0f) ? event_config.override_criteria_ : base_elimination_timer_;
	}
	
    public override void StartMode() {
        base.StartMode();

        // ui_ is set in LoadMode, so LoadMode must run before StartMode.
        mode_ui_ = (EliminationModeUI)ui_.current_mode_ui_;
        // The first elimination comes one full timer after the start, e.g. start at 10 s with a 20
        // s timer gives 30 s.
        time_until_next_elimination_ = start_time_ + elimination_timer_;
        players_left_ = SingletonManager.ControllerManager.controllers_.Count;
    }

    public override void UpdateMode()
	{
        if (!is_active_ || is_finished_) {
            return;
        }

        base.UpdateMode();

        // A positive finish_time_ means the round has ended; the mode only waits endcam_time_
        // seconds of end camera before it reports itself finished.
        if (finish_time_ > 0) {
            if (Time.time - finish_time_ >= endcam_time_) {
                is_finished_ = true;
            }
            return;
        }
        
        float time_left = time_until_next_elimination_ - Time.time;
        // The second argument is the share of the countdown left, e.g. 5 s left of 20 gives 0.25;
        // a value of zero or less triggers an elimination in this frame.
        updateRanking(time_left <= 0f, time_left / elimination_timer_);
        mode_ui_.UpdateTimeLeftBar(time_left / elimination_timer_);
    }

    protected override void OnPlayerRespawned(Player player) {
        // CurrentRank is zero-based, so the player at index players_left_ - 1 gets the "last"
        // label instead of a rank number.
        ui_.obj_marker_.SetDescription(player.CurrentRank < players_left_ - 1 ? Utils.ConvertRankToString(player.CurrentRank + 1) : Localization.Get ("LB_IG_LAST"), 0f);
    }

    private void updateRanking(bool eliminate_player, float time_left)
	{
        Player[] players = SingletonManager.PlayerManager.getPlayers();
        // The sort order comes from the Player type's own comparison; index 0 is treated as the
        // leader.
        Array.Sort(players);

        for (int i = 0; i < players_left_; ++i) {
            Player player = players[i];
            // Labels, sounds and the eliminating-player name change only when a rank changes, so
            // they are not re-sent every frame.
            if (player.CurrentRank != i) {
                player.CurrentRank = i;

                if (player.Quadrant == 0) {
                    SingletonManager.GameScene.ingame_ui_.obj_marker_.SetDescription(Utils.ConvertRankToString(i + 1), 0f);
                    if (i == players_left_ - 1) {
                        mode_ui_.ShowAlertMessage("YOU ARE LAST!");
                        SingletonManager.GameScene.ingame_ui_.obj_marker_.SetDescription(Localization.Get ("LB_IG_LAST"), 0f);
                        SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.WARNING, 1f, SingletonManager.AudioMixer.vol_warning_);
                        human_player_last_ = true;
                    } else {
                        human_player_last_ = false;
                        SingletonManager.SoundTools.stopFixedAudioSource(SoundTools.menuAudioSource_ENUM.WARNING);
                    }
                }

                if (i == players_left_ - 1) {
                    mode_ui_.UpdateEliminatingPlayer(player.name);
                }
            }

            // Only the player in last place is eliminated. eliminatePlayer lowers players_left_,
            // so the loop condition stops right after this step, and the checks below already see
            // the new count.
            if (eliminate_player && i == players_left_ - 1) {
                eliminatePlayer(player);
                if (i > 0) {
                    // The player who was second to last becomes the new last one and gets the
                    // eliminating display and, if local, the warning.
                    player = players[i - 1];
                    mode_ui_.UpdateEliminatingPlayer(player.name);
                    if (player.Quadrant == 0) {
                        mode_ui_.ShowAlertMessage(Localization.Get ("LB_IG_YOU_ARE_LAST"));
                        if (players_left_ > 1) {
                            SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.WARNING, 1f, SingletonManager.AudioMixer.vol_warning_);
                            human_player_last_ = true;
                        }
                    }
                }
            }
        }

        if (human_player_last_) {
            // Pitch rises as the countdown runs out, e.g. 0.25 left gives 1 + 0.75 * 0.3 = 1.225,
            // and reaches 1.3 at zero.
            float pitch = 1f + (1f - time_left) * 0.3f;
            SingletonManager.JukeboxPlayer.setPitch(pitch);
        } else {
            SingletonManager.JukeboxPlayer.setPitch(1f);
        }
    }

    private void eliminatePlayer(Player eliminated_player) {
        // The deadline is reset first, so the next frame sees a full countdown again and does not
        // eliminate a second player.
        time_until_next_elimination_ = Time.time + elimination_timer_;

        bool end_round = false;

        if ((bool)eliminated_player) {
            players_left_--;
            // The eliminated player's current race progress is stored as their result.
            eliminated_player.FinishedRace(eliminated_player.CurrentRaceProgress);
            
            if (eliminated_player.vehicle_.getVehicleSoundBehavior() != null)
            {
	            float vehicle_soundeffect_vol = eliminated_player.vehicle_.getAudioSourceParameters().volume_;
	            eliminated_player.vehicle_.getVehicleSoundBehavior().triggerSound("misc_explosion", 0.9f, 1.09f, vehicle_soundeffect_vol, vehicle_soundeffect_vol, 0);
	            if (eliminated_player.Quadrant == 0) {
	                SingletonManager.JukeboxPlayer.setPitch(1f);
	                human_player_last_ = false;
	            }
			}

            // The round ends when the local player is out or at most one player remains.
            if (eliminated_player.Quadrant == 0 || players_left_ <= 1) {
                end_round = true;
            }

            if (!end_round) {
                mode_ui_.ShowEliminatedMessage(eliminated_player.name + " eliminated!");
                if (eliminated_player.quadrant_ != 0) {
                    // Only AI vehicles are hidden; the local vehicle stays visible for the end
                    // camera.
                    eliminated_player.vehicle_.transform.parent.gameObject.SetActive(false);
                }
            }
        }


        if (end_round) {
            finish_time_ = Time.time;
            setFakeEndTimes();
            SetEndCam();
            showEndResult();
            if (isNewHighscore()) {
                uploadHighscore();
            }
        }
    }

    private void setFakeEndTimes() {
        var ranked_vehicles = SingletonManager.GameScene.track_.ranked_vehicles_;
        // Runs from the back of the ranking to the front and finishes each player not yet
        // finished, with their current progress as the result.
        for (int i = ranked_vehicles.Length - 1; i >= 0; --i) {
            if (!ranked_vehicles[i])
                continue;
            Player player = SingletonManager.PlayerManager.getPlayerByVehicle(ranked_vehicles[i]);
            if (!player.Finished) {
                player.FinishedRace(player.CurrentRaceProgress);
            }
        }
    }
	
    private void showEndResult()
	{
        Player[] players = SingletonManager.PlayerManager.getPlayers();
        if (players.Length >= 1 && players[0])
		{
            Array.Sort(players);
            int rank = 0;
            // rank counts the players with a vehicle that sort ahead of the local player.
            for (int i = 0; i < players.Length; ++i) {
            	if(players[i].vehicle_ == null)
            		continue;
            		
                if (players[i].Quadrant == 0) {
                    break;
                }
                ++rank;
            }

            // In this mode only first place (rank 0) counts as a win.
            string result = (rank < 1) ? Localization.Get ("LB_IG_WON") : Localization.Get ("LB_IG_LOST");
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
		// Progress counts as better when it is higher, so beating the stored best_overall_ gives a
		// new highscore; a negative best_rank_ means no result is stored yet.
		if (last_result.best_rank_ < 0 || last_result.upload_id_ == string.Empty || last_result.best_overall_ < main_player.CurrentRaceProgress) {
			return true;
		}
		
		return false;
	}
	
    protected override void fillHighscore(ref LeaderboardDataPusher.UploadDescription upload) {
        Player main_player = SingletonManager.PlayerManager.getMainPlayer();
        // The score is race progress rounded to a whole number.
        int score = Mathf.RoundToInt(main_player.CurrentRaceProgress);
        StaticDbg.__LOG ("Posting elimination distance " + SingletonManager.GameScene.game_event_.lb_id_ + " " + score);
        upload.lb_name_ = "Elimination";
        upload.upload_prefix_ = "lb_" + SingletonManager.GameScene.game_event_.lb_id_.ToString() + "_";
        // Unlike the ladder race upload, this one sets sort_lowest_best_ to false, matching a
        // score where higher is better.
        upload.sort_lowest_best_ = false;
        upload.score_ = score;
    }
}
