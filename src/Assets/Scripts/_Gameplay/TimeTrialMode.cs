/*
 * Runs a race against a ghost vehicle that replays recorded position samples while a second
 * recorder captures the main player's current lap. SetupVehicles takes the first non-player
 * vehicle as the ghost and adds a SlotVehicleGhost to both cars. StartMode then puts the player's
 * recorder in RECORD and the ghost's in PLAY, so it depends on SetupVehicles having run first.
 * Each lap, OnPlayerLapDone compares the lap time with target_time_, which loadGhost may take from
 * the scene's GhostDescription. In TIME_TRIAL the target follows the player's own best lap and the
 * two recorders swap; in the other modes beating it ends the race and serializes the ghost for
 * disk and leaderboard upload.
 */
using System;
using System.IO;
using UnityEngine;
using Parse;

public class TimeTrialMode : GameMode
{
	/// <summary>
	/// Main player's vehicle, taken from the player manager in SetupVehicles.
	/// </summary>
	private SlotVehicle player_vehicle_;
	/// <summary>
	/// First vehicle in the vehicle manager's list that is not the player's; it replays the ghost
	/// samples.
	/// </summary>
	private SlotVehicle ghost_vehicle_;
    /// <summary>
    /// Track registrations of both cars; updateRanking compares their current track section
    /// indices.
    /// </summary>
    private RegisteredSlotVehicle req_player_vehicle_;
    private RegisteredSlotVehicle req_ghost_vehicle_;
    /// <summary>
    /// Recorder bound to the player's vehicle. In TIME_TRIAL it trades places with current_playing_
    /// after each new best lap.
    /// </summary>
    private SlotVehicleGhost current_recording_;
	/// <summary>
	/// Playback recorder bound to the ghost vehicle; pausing it makes UpdateMode hide the ghost.
	/// </summary>
	private SlotVehicleGhost current_playing_;

    /// <summary>
    /// Pin transforms whose distance drives the ghost transparency.
    /// </summary>
    private Transform player_pivot_;
    private Transform ghost_pivot_;
	/// <summary>
	/// Ghost materials fetched in StartMode; updateGhostTransparency writes their _Transparency
	/// value.
	/// </summary>
	public MaterialSwitch[] ghost_materials_;

    private TimeTrialUI mode_ui_;
    /// <summary>
    /// Distance at the last transparency update; 0 means no update has happened yet, so the next
    /// frame always applies.
    /// </summary>
    private float last_ghostdistance_;
    /// <summary>
    /// When true, the rival picture is shown or hidden along with the ghost's transparency; it
    /// stays false in TIME_TRIAL.
    /// </summary>
    private bool ghost_active_;

    /// <summary>
    /// Lap time to beat, in seconds. A value of 0 or less means any lap wins. In TIME_TRIAL it
    /// holds the player's best lap.
    /// </summary>
    public float target_time_ = 30.0f;

	/// <summary>
	/// Copy of the recorder's sample buffer from the last new best lap that did not finish the
	/// race. When it is null, serialization falls back to the live recording.
	/// </summary>
	private GhostSample[] ghostdata_ = null;

    public override void StartMode()
    {
        base.StartMode();

        // Hard cast: if the active mode UI is not a TimeTrialUI, an InvalidCastException is
        // thrown.
        mode_ui_ = (TimeTrialUI) ui_.current_mode_ui_;
        ghost_active_ = false;

        GameSceneBase gamescene = SingletonManager.GameScene;
		// connect ghost
        current_recording_.setVehicle(player_vehicle_);
        // Player laps are captured while the ghost's recorder replays whatever samples it has been
        // given.
        current_recording_.setState(SlotVehicleGhost.RecorderState.RECORD);
        current_playing_.setState(SlotVehicleGhost.RecorderState.PLAY);
        if (ghost_vehicle_.render_pose != null)
            ghost_vehicle_.render_pose.gameObject.SetActive(true);

		// player gets first
        Player[] players = SingletonManager.PlayerManager.getPlayers();
        // players[1] stands for the rival. A ResultTime of 0 means it has none, so target_time_ is
        // shown in its place.
        if (players.Length > 1)
        {
            mode_ui_.SetOpponentTime(Utils.ConvertTimeString((players[1].ResultTime == 0) ? target_time_ : players[1].ResultTime, Utils.TimeType.MIN_SEC_MS_3DIGITS));
            if (gamescene.ghost_ != null)
            {
                {
                    ui_.rival_picture_.Init(gamescene.cam_mgr_.active_game_cam_.camera, players[1].vehicle_.gameObject);
                    // The rival picture is hidden in TIME_TRIAL, where the ghost is only the
                    // player's own earlier lap.
                    ui_.rival_picture_.gameObject.SetActive((type_ != GameModeTypes.TIME_TRIAL));

                    // An online picture is used when one is set; otherwise an attached AI profile
                    // supplies it.
                    if (players[1].PlayerPicture != String.Empty)
                        mode_ui_.LoadOnlineRivalPicture(players[1], (type_ == GameModeTypes.TIME_ATTACK_FRIENDS));
                    else if (players[1].attached_profile_)
                        mode_ui_.LoadAIRivalPicture(players[1].attached_profile_.id_);

                    ghost_active_ = (type_ != GameModeTypes.TIME_TRIAL);
                }
            }
            else
            {
                ui_.rival_picture_.gameObject.SetActive(false);
            }
        }

        // players[0] is taken to be the local player, so the array must not be empty.
        mode_ui_.LoadPlayerPicture(players[0].PlayerPicture);

		// Turns on engine sound updates for every vehicle that has the RPM or bike sound
		// component.
		for (int i = 0; i < players.Length; ++ i)
		{ 
			if (players[i].vehicle_ && players[i].vehicle_.getVehicleEngineSoundRPM())
				players[i].vehicle_.getVehicleEngineSoundRPM().updateVehicleEngineSoundRPM = true;

			if (players[i].vehicle_ && players[i].vehicle_.getBikeEngineSound())
				players[i].vehicle_.getBikeEngineSound().doUpdate = true;
		}

        // setup ranking
        req_player_vehicle_ = gamescene.track_.getRegisteredSlotVehicle(player_vehicle_);
        // Ranking needs both registrations; updateRanking copes with a missing ghost registration
        // but not a missing player one.
        req_ghost_vehicle_ = gamescene.track_.getRegisteredSlotVehicle(ghost_vehicle_);

        player_pivot_ = player_vehicle_.pivot_pin_position;
        ghost_pivot_ = ghost_vehicle_.pivot_pin_position;

        // Only a ghost with a core definition is turned translucent and has its materials
        // collected for distance fading.
        if (ghost_vehicle_.getCoreVehicleDefinition() != null)
        {
            ghost_vehicle_.setGhostEffect(1.0f);
            ghost_materials_ = ghost_vehicle_.getGhostMaterials();
        }

        ui_.ShowWarmUpLabel();

        // Each start of a competition race counts as one play in the save game.
        if (type_ == GameModeTypes.COMPETITION_MODE)
        {
            SingletonManager.SaveGame.CompetitionResult.TimesPlayed++;
        }
    }


    public override void UpdateMode()
    {
        // Nothing runs before activation or after the end-camera delay has passed.
        if (!is_active_ || is_finished_)
            return;

        base.UpdateMode();

        // slow down time after the race
        if (finish_time_ > 0.0f)
        {
            // finish_time_ is set by OnPlayerFinished. After endcam_time_ seconds the mode is
            // marked finished and each player is reported with its best lap.
            if (Time.time - finish_time_ >= endcam_time_)
            {
                is_finished_ = true;

                Player[] players = SingletonManager.PlayerManager.getPlayers();
                foreach (Player player in players)
                {
                    player.FinishedRace(player.BestLapTime);
                }
            }
        }
        else
        {
            // Live ranking, ghost fade and the lap timer update only while the race is still
            // running.
            updateRanking();
            updateGhostTransparency();

            mode_ui_.UpdatePlayerTime(SingletonManager.PlayerManager.getMainPlayer().getCurrentLapTime());
        }

        // Once playback is paused while the ghost is still visible, the ghost and the rival
        // picture are hidden. The activeInHierarchy test makes this happen just once.
        if (current_playing_ &&
            current_playing_.ghost_state_ == SlotVehicleGhost.RecorderState.PAUSE &&
            current_playing_.attached_vehicle_.vehicle_.render_pose.gameObject.activeInHierarchy)
        {
            StaticDbg.__LOG("set ghost inactive");
            ghost_active_ = false;
            ui_.rival_picture_.gameObject.SetActive(false);
            current_playing_.attached_vehicle_.vehicle_.render_pose.gameObject.SetActive(false);
        }
    }


    public override void SetupVehicles()
	{
		base.SetupVehicles();

		Player player = SingletonManager.PlayerManager.getMainPlayer();
		player_vehicle_ = player.vehicle_;

		// find ghost vehicle
		SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
		for (uint i = 0; i < vehicles.Length; ++ i)
		{
			if (player.vehicle_ != vehicles[i])
			{
				ghost_vehicle_ = vehicles[i];
				ghost_vehicle_.transform.parent.gameObject.SetActive(true);

                if (type_ == GameModeTypes.TIME_TRIAL)
                {
                    StaticDbg.__LOG("SetupVehicles - setting ghost vehicle description");
                    VehicleRoot vr = ghost_vehicle_.transform.parent.GetComponent<VehicleRoot>();
                    // In TIME_TRIAL the ghost copies the selected vehicle's description, or the
                    // description of the first vehicle in the list when nothing is selected.
                    if (SingletonManager.GameInfo.SelectedVehicle == null)
                    {
                        vr.vehicle_description_ = vehicles[0].transform.parent.GetComponent<VehicleRoot>().vehicle_description_;
                    }
                    else
                        vr.vehicle_description_ = SingletonManager.GameInfo.SelectedVehicle;
                }

                break;
			}
		}

        // setup ghost
        SlotVehicleGhost recorder_player = player.vehicle_.gameObject.AddComponent<SlotVehicleGhost>();
        SlotVehicleGhost recorder_ghost = ghost_vehicle_.gameObject.AddComponent<SlotVehicleGhost>();

		current_recording_ = recorder_player;
		current_playing_ = recorder_ghost;
    }

    public override void PlaceVehicles()
    {
        base.PlaceVehicles();

        // These modes only hide the ghost's track guide here, because loadGhost ends by calling
        // setupGhost. Every other mode sets the ghost up straight away.
        if (type_ == GameModeTypes.TIME_ATTACK_LOCAL || type_ == GameModeTypes.TIME_ATTACK_FRIENDS ||
            type_ == GameModeTypes.COMPETITION_MODE || type_ == GameModeTypes.TIME_CHALLENGE)
        {
            if (ghost_vehicle_.getTrackGuide() != null) {
                ghost_vehicle_.getTrackGuide().gameObject.SetActive(false);
            }
        }
        else
        {
            setupGhost();
        }
    }


    protected override void OnPlayerLapDone(Player player, bool new_best)
    {
        // Outside TIME_TRIAL, a lap event with CurrentLap at 2 or below is a warm-up lap: it
        // cannot finish the race and shows no time difference.
        bool pre_start_lap = ((type_ != GameModeTypes.TIME_TRIAL) && (player.CurrentLap <= 2));


        // Lap events are acted on only for players in quadrant 0.
        if (player.Quadrant == 0)
        {
            // gather times
            float curr_time = player.GetLapTime(player.CurrentLap - 2);
            if (curr_time <= 0.0f)
            {
                curr_time = Time.time - start_time_;
            }

            // Outside TIME_TRIAL, a counted lap under the target ends the race. For example, a
            // target of 30.0 and a lap of 28.5 finishes, while a lap of 31.2 carries on.
            if (!pre_start_lap && (type_ != GameModeTypes.TIME_TRIAL))
            {
                if ((curr_time < target_time_) || (target_time_ <= 0.0f))
                {
                    // Clearing the copy makes writeGhostToDisk and the upload serialize the live
                    // recording of this winning lap, not an earlier one.
                    ghostdata_ = null;

                    player.FinishedRace(curr_time);
                    OnPlayerFinished(player);

                    writeGhostToDisk(player);

                    if ((player.quadrant_ == 0) && isNewHighscore())
                    {
                        uploadHighscore();
                    }

                    return;
                }
            }

            // In TIME_TRIAL the target becomes the fastest lap so far; starting at 0, the first
            // lap always sets it.
            if (type_ == GameModeTypes.TIME_TRIAL)
            {
                if ((curr_time < target_time_) || (target_time_ <= 0.0f))
                {
                    target_time_ = curr_time;
                }
            }

            // On the paths that show it, the lap did not beat the target, so the value is 0 or
            // more and the "+" prefix holds. A target of 30.0 and a lap of 31.25 shows +1.25.
            float time_diff = curr_time - target_time_;

            if (!pre_start_lap)
            {
                if (new_best)
                {
                    if (type_ == GameModeTypes.TIME_TRIAL)
                    {
                        // swap ghosts
                        SlotVehicleGhost tmp = current_recording_;
                        current_recording_ = current_playing_;
                        current_playing_ = tmp;

                        mode_ui_.SetOpponentTime(Utils.ConvertTimeString(player.BestLapTime, Utils.TimeType.MIN_SEC_MS_3DIGITS));
                    }
                    else
                    {
                        // The buffer is copied and not referenced because the recorder is reset to
                        // RECORD below and keeps writing into it.
                        int sample_size = current_recording_.fixed_sample_buffer_.Length;
                        if (ghostdata_ == null)
                        {
                            ghostdata_ = new GhostSample[sample_size];
                        }
                        else
                            if (ghostdata_.Length != sample_size)
                            {
                                Array.Resize(ref ghostdata_, sample_size);
                            }
                        Array.Copy(current_recording_.fixed_sample_buffer_, ghostdata_, sample_size);
                        mode_ui_.ShowTimeDifference(Utils.ConvertTimeString(curr_time, Utils.TimeType.MIN_SEC_MS_3DIGITS), "+" + Utils.ConvertTimeString(time_diff, Utils.TimeType.MIN_SEC_MS_3DIGITS));
                    }
                }
                else
                {
                    mode_ui_.ShowTimeDifference(Utils.ConvertTimeString(curr_time, Utils.TimeType.MIN_SEC_MS_3DIGITS), "+" + Utils.ConvertTimeString(time_diff, Utils.TimeType.MIN_SEC_MS_3DIGITS));
                }
            }

            // reset ghost and record recorder
            current_recording_.setState(SlotVehicleGhost.RecorderState.RECORD);
            current_recording_.attached_vehicle_.vehicle_ = SingletonManager.PlayerManager.getMainPlayer().vehicle_;
            if (current_playing_ != null && current_playing_.attached_vehicle_ != null)
            {
                current_playing_.setState(SlotVehicleGhost.RecorderState.PLAY);
                current_playing_.attached_vehicle_.vehicle_ = ghost_vehicle_;
            }
            if (ghost_vehicle_ != null && ghost_vehicle_.render_pose != null)
            {
                ghost_active_ = (type_ != GameModeTypes.TIME_TRIAL);
                // The ghost is reset to its start pose and shown again, since it may have been
                // hidden after a pause.
                ghost_vehicle_.resetVehicle();
                ghost_vehicle_.render_pose.gameObject.SetActive(true);
            }

            // Restarts the fallback lap clock used when GetLapTime has no value yet.
            start_time_ = Time.time;
        }
    }


    protected override void OnPlayerFinished(Player finished_player)
    {
        // Only a player in quadrant 0 ends the mode.
        if (finished_player.quadrant_ != 0)
            return;

        // finish this lap
        finished_player.FinishedRace(finished_player.BestLapTime);

        // Pausing playback makes UpdateMode hide the ghost on its next frame.
        current_playing_.setState(SlotVehicleGhost.RecorderState.PAUSE);

        // Starts the end-camera countdown that UpdateMode checks before it sets is_finished_.
        finish_time_ = Time.time;
        SetEndCam(); // set timers
        showEndResult();
    }


    // load ghost from disk if necessary
    public void loadGhost()
    {
        StaticDbg.__LOG("time trial - loadGhost");
        GameSceneBase gamescene = SingletonManager.GameScene;
        Player[] players = SingletonManager.PlayerManager.getPlayers();
        VehicleRoot vr = ghost_vehicle_.transform.parent.GetComponent<VehicleRoot>();
        MaterialSwitch ghost_override_material = null;


        GhostDescription ghost = gamescene.ghost_;
        // A ghost with samples supplies the vehicle, target and rival data. If its vehicle ID is
        // unknown, the player's own core definition is used.
        if (ghost != null && ghost.ghostdata_ != null && ghost.ghostdata_.Length > 0)
        {
            {
                vr.vehicle_description_ = SingletonManager.GameInfo.GetVehicleDescriptionFromID(ghost.ghostvehicle_);

                if (vr.vehicle_description_ == null)
                    vr.vehicle_description_ = players[0].vehicle_.getCoreVehicleDefinition();

                AiConfig aic = SingletonManager.GameScene.ai_config_;

                // check if we need to override the ghost with a special ai rival material
                if (type_ == GameModeTypes.TIME_ATTACK_LOCAL && ghost.currentrank_ <= aic.profile_collection_.Length)
                {
                    ghost_override_material = new MaterialSwitch();
                    ghost_override_material.game_object_name_ = aic.profile_collection_[ghost.currentrank_ - 1].material_.game_object_name_;
                    ghost_override_material.material_ = aic.profile_collection_[ghost.currentrank_ - 1].material_.std_material_;
                }
                else if (type_ == GameModeTypes.COMPETITION_MODE && SingletonManager.GameInfo.OverrideMaterialSwitch != null)
                {
                    ghost_override_material = new MaterialSwitch();
                    ghost_override_material.game_object_name_ = SingletonManager.GameInfo.OverrideMaterialSwitch.game_object_name_;
                    ghost_override_material.material_ = SingletonManager.GameInfo.OverrideMaterialSwitch.std_material_;
                }

                target_time_ = ghost.targetscore_;

                // Hands the downloaded samples to the playback recorder that replays them on the
                // ghost car.
                current_playing_.SetGhostSamples(ghost.ghostdata_);

				// setup second player for menu
				if (players.Length > 1)
				{
                    players[1].SetGhostData(ghost.ghostname_, ghost.picture_id_, target_time_);

					if (type_ == GameModeTypes.TIME_ATTACK_LOCAL && ghost.currentrank_ <= aic.profile_collection_.Length)
					{
						players[1].attached_profile_ = aic.profile_collection_[ghost.currentrank_ - 1].profile_;
					}
				}
			}
        }
        else
        {
            StaticDbg.__LOG("ghost == null");
            if (type_ == GameModeTypes.TIME_TRIAL)
            {
                target_time_ = 0.0f; // ref to own best lap
            }
            else
            {
                target_time_ = 60.0f; // class n point to beat
            }
            vr.vehicle_description_ = SingletonManager.GameInfo.SelectedVehicle;

            string rname = players[0].name;
            string rpic = String.Empty;
            // A ghost description without samples still supplies the rival's name, picture and
            // target.
            if (ghost != null)
            {
                rname = ghost.ghostname_;
                rpic = ghost.picture_id_;
                target_time_ = ghost.targetscore_;
            }

            // For a challenge, the challenged friend's name and Facebook ID replace the rival data
            // when the friend is found.
            if (type_ == GameModeTypes.TIME_CHALLENGE && SingletonManager.GameInfo.UpcomingChallenge != null)
            {
                ChallengeUploadDescription cud = SingletonManager.GameInfo.UpcomingChallenge;

                Friend info = SingletonManager.CommunityManager.GetFriendInfo(SingletonManager.GameInfo.UpcomingChallenge.challengee_);
                if (info != null)
                {
                    rname = info.Name;
                    rpic = info.FacebookID;
                }
            }

            players[1].SetGhostData(rname, rpic, target_time_);
        }

        // setup the component 
        vr.initialize(ghost_override_material);

        // setup the ghost vehicle
        if (vr.vehicle_description_ != null)
        {
            ghost_vehicle_.Init(SingletonManager.GameScene.track_);
            ghost_vehicle_.calcRenderPose();

            if ((type_ == GameModeTypes.TIME_ATTACK_LOCAL || type_ == GameModeTypes.COMPETITION_MODE))
            {
                ghost_vehicle_.overrideGhostMaterial(ghost_override_material);
            }
        }
        else
        {
            ghost_vehicle_.gameObject.SetActive(false);
        }

        setupGhost();
    }


    void setupGhost()
    {
        // reset vehicle
        ghost_vehicle_.setVehicleToStartPos(SingletonManager.GameScene.track_.found_start_positions_[1]);

        // disable collisions for second vehicle
        if (ghost_vehicle_.getTrackGuide() != null)
        {
            ghost_vehicle_.getTrackGuide().gameObject.SetActive(false);
        }

        // Binds playback to the ghost car before the reset.
        current_playing_.setVehicle(ghost_vehicle_);

        ghost_vehicle_.resetVehicle();

        // All engine and ground sound objects are removed so the ghost is silent. Destroy removes
        // its object at the end of the frame; DestroyImmediate removes the others at once.
        VehicleSoundBehavior v_sound = ghost_vehicle_.GetComponentInChildren<VehicleSoundBehavior>();
        if (v_sound != null)
            if (v_sound.gameObject)
                GameObject.Destroy(v_sound.gameObject);

        VehicleEngineSoundRPM tuk = ghost_vehicle_.GetComponentInChildren<VehicleEngineSoundRPM>();
        if (tuk != null)
            GameObject.DestroyImmediate(tuk.gameObject);

        BikeEngineSound bike_sound = ghost_vehicle_.GetComponentInChildren<BikeEngineSound>();
        if (bike_sound != null)
            GameObject.DestroyImmediate(bike_sound.gameObject);

        OnGroundSoundBehavior ground_sound = ghost_vehicle_.GetComponentInChildren<OnGroundSoundBehavior>();
        if (ground_sound != null)
            GameObject.DestroyImmediate(ground_sound.gameObject);
    }


    void updateRanking()
    {
        Player player = SingletonManager.PlayerManager.getMainPlayer();

        // Rank is 1 when the player's section index is at or past the ghost's, otherwise 2. For
        // example, player section 4 and ghost section 5 gives rank 2; a missing ghost registration
        // gives rank 1.
        TrackSection section_ghost = req_ghost_vehicle_ != null ? req_ghost_vehicle_.CurrentTrackSection() : null;
        int current_rank = (section_ghost != null) ? ((req_player_vehicle_.CurrentTrackSection().GetSectionIndex() >= section_ghost.GetSectionIndex()) ? 1 : 2) : 1;

        // The marker text changes only when the rank changes.
        if (current_rank != player.CurrentRank)
        {
            player.CurrentRank = current_rank;
            ui_.obj_marker_.SetDescription(Utils.ConvertRankToString(current_rank), 0.0f);
        }
    }

    protected override void OnPlayerRespawned(Player player)
    {
        // Refreshes the marker with the main player's rank, whichever player respawned.
        Player local_player = SingletonManager.PlayerManager.getMainPlayer();
        ui_.obj_marker_.SetDescription(Utils.ConvertRankToString(local_player.CurrentRank), 0.0f);
    }

    protected override bool isNewHighscore()
    {
        EventConfig ec = SingletonManager.GameScene.game_event_;
        // Without an event there is nothing to compare against, so nothing is reported.
        if (ec == null)
            return false;

        // always report new times
        if (type_ == GameModeTypes.TIME_CHALLENGE)
            return true;

        Player player = SingletonManager.PlayerManager.getMainPlayer();
        RaceResult res;
        if (type_ == GameModeTypes.COMPETITION_MODE)
        {
            res = SingletonManager.SaveGame.CompetitionResult.Result;
        }
        else
        {
            res = SingletonManager.SaveGame.GetRaceResult(ec.id_);
        }

        // A result counts as new when there is no best rank yet, no upload ID, or the stored best
        // lap is slower. For example, a stored 32.1 against a new 31.8 gives true.
        if (res.best_rank_ < 0 || res.upload_id_ == String.Empty || res.best_lap_ > player.BestLapTime)
        {
            return true;
        }

        return false;
    }


    protected override void fillHighscore(ref LeaderboardDataPusher.UploadDescription upload)
    {
        EventConfig ec = SingletonManager.GameScene.game_event_;
        if (ec == null)
            return;

        Player player = SingletonManager.PlayerManager.getMainPlayer();
        StaticDbg.__LOG("Posting score " + ec.lb_id_ + " " + player.BestLapTime);

        // The score is the best lap in whole milliseconds, truncated: 31.8456 s becomes 31845.
        int lap_time_ms = (int)(player.BestLapTime * 1000.0f);
        upload.score_ = lap_time_ms;


        // overwrite some params for competition mode
        if (type_ == GameModeTypes.COMPETITION_MODE)
        {
            upload.lb_name_ = SingletonManager.GameInfo.CompetitionLBName;
            upload.metadata_location_ = upload.lb_name_ + "_Ghosts";
            upload.upload_prefix_ = String.Empty;

            return;
        }
        else
        {
            upload.lb_name_ = "Rivals";
            upload.metadata_location_ = "Ghosts";
            // Other modes share the "Rivals" board, with a per-event prefix such as "lb_7_".
            upload.upload_prefix_ = "lb_" + ec.lb_id_.ToString() + "_";
        }
    }


    protected override void fillMetadata(ref byte[] metadata)
    {
        // TIME_TRIAL leaves the metadata untouched.
        if (type_ == GameModeTypes.TIME_TRIAL)
            return;

        Player player = SingletonManager.PlayerManager.getMainPlayer();

        // add ghost info to upload
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);

        // Layout: version, player name, vehicle ID, performance index and best lap, then the
        // samples. writeGhostToDisk uses the same layout with a fixed name.
        bw.Write((Int32)GhostDescription.CURRENT_VERSION);// Version High		
        bw.Write(player.name);
        bw.Write(player.vehicle_.getCoreVehicleDefinition().id_);
        bw.Write(player.vehicle_.transform.parent.GetComponent<VehicleRoot>().GetPerformanceIndex());
        bw.Write(player.BestLapTime);

        // The saved best-lap copy is written as a count followed by each sample; without it, the
        // recorder serializes its current recording.
        if (ghostdata_ != null)
        {
            bw.Write(ghostdata_.Length);
            for (int i = 0; i < ghostdata_.Length; ++i)
            {
                ghostdata_[i].Write(bw);
            }
        }
        else
        {
            current_recording_.SerializeRecording(ref bw);
        }

        // add data as attachment
        metadata = ms.GetBuffer();
        bw.Close();
    }


    protected override bool sendChallenge()
    {
        ChallengeUploadDescription ud = SingletonManager.GameInfo.UpcomingChallenge;
        EventConfig ec = SingletonManager.GameScene.game_event_;

        // Returns false when no challenge is pending, and uploads nothing.
        if (ud == null)
            return false;

        StaticDbg.__LOG("sendChallenge - new " + SingletonManager.GameInfo.UpcomingChallenge.new_challenge_);

        ud.track_ = SingletonManager.GameScene.game_event_.track_.trackid_;
        ud.vehicle_ = SingletonManager.PlayerManager.getMainPlayer().vehicle_.getCoreVehicleDefinition().id_;
        // The ghost metadata is attached to the challenge upload.
        fillMetadata(ref ud.metadata_);

        if (ud.new_challenge_)
        {
            SingletonManager.CommunityManager.InitChallengeUpload(ChallengeDataPusher.ReportType.REPORT_CHALLENGE, ud);
        }
        else
        {
            bool finished = false;
            // A reply counts as a win only in TIME_CHALLENGE with a best lap strictly below the
            // target; an equal time is a loss.
            if (type_ == GameModeTypes.TIME_CHALLENGE && SingletonManager.PlayerManager.getMainPlayer().BestLapTime < this.target_time_)
            {
                finished = true;
            }

            SingletonManager.CommunityManager.InitChallengeUpload((!finished) ? ChallengeDataPusher.ReportType.REPORT_LOSS : ChallengeDataPusher.ReportType.REPORT_WIN, ud);
        }

        return true;
    }


    private void writeGhostToDisk(Player player)
    {
        StaticDbg.__LOG("writeGhostToDisk");
        EventConfig ec = SingletonManager.GameScene.game_event_;
        // Ghost files are written only in developer mode. The file is named after the event's
        // track scene and ID, or id_medal, and is relative to the working directory;
        // FileMode.Create overwrites an existing file.
        if (SingletonManager.GameScene.is_developer_mode_)
        {
            string filename = (ec != null) ? ec.TrackScene + "_" + ec.id_ : "id_medal";
            filename += ".txt";

            BinaryWriter bw = new BinaryWriter(File.Open(filename, FileMode.Create));

            bw.Write((Int32)GhostDescription.CURRENT_VERSION);// Version High
            // Same record as fillMetadata, but the name field is the fixed string "LocalGhost".
            bw.Write("LocalGhost");
            bw.Write(player.vehicle_.getCoreVehicleDefinition().id_);
            bw.Write(player.vehicle_.transform.parent.GetComponent<VehicleRoot>().GetPerformanceIndex());
            bw.Write(player.BestLapTime);

            // write marker data
            if (ghostdata_ != null)
            {
                bw.Write(ghostdata_.Length);
                for (int i = 0; i < ghostdata_.Length; ++i)
                {
                    ghostdata_[i].Write(bw);
                }
            }
            else
            {
                current_recording_.SerializeRecording(ref bw);
            }

            bw.Close();
        }
    }


    // show end result screen
    void showEndResult()
    {
        Player player = SingletonManager.PlayerManager.getMainPlayer();
        string everything = "";
        string what_why = "";

        // determine result
        if (player.BestLapTime < target_time_ || target_time_ <= 0.0f)
        {
            everything = Localization.Get("LB_IG_WON");
            bool new_challenge = (type_ == GameModeTypes.TIME_CHALLENGE && SingletonManager.GameInfo.UpcomingChallenge != null && SingletonManager.GameInfo.UpcomingChallenge.new_challenge_);
            what_why = new_challenge ? Localization.Get("LB_CHALLENGECREATED") : Localization.Get("LB_IG_WON_DESC");
        }
        else
        {
            everything = Localization.Get("LB_IG_LOST");
            what_why = Localization.Get("LB_IG_LOST_DESC");
        }

        ui_.ShowEndResult(everything, what_why);
    }


    void updateGhostTransparency()
    {
        // Missing materials or pivots skip fading entirely.
        if (ghost_vehicle_ == null || 
            ghost_materials_ == null ||
            ghost_pivot_ == null)
            return;

        float dist = Vector3.Distance(player_pivot_.position, ghost_pivot_.position);

        // Small changes are ignored: with a last distance of 5.0, a new distance of 6.5 (a change
        // of 1.5, no more than 2) skips the update, while 7.5 applies.
        if ((last_ghostdistance_ != 0) && (Mathf.Abs(last_ghostdistance_ - dist) <= 2.0f))
            return;

        // too far in two frames, just stop
        if ((last_ghostdistance_ >= 10.0f) && (dist >= 10.0f))
            return;

        last_ghostdistance_ = dist;
        for (int i = 0; i < ghost_materials_.Length; ++i)
        {
            if (ghost_materials_[i] == null)
                continue;

            // Closer than 3 gives 0.2, closer than 10 gives 0.5, and anything farther is 1.0.
            float transparency_index = 1.0f;
            if (dist < 3.0f)
                transparency_index = 0.2f;
            else if (dist < 10.0f)
                transparency_index = 0.5f;

            if (ghost_materials_[i].material_ != null)
            {
                ghost_materials_[i].material_.SetFloat("_Transparency", transparency_index);
            }

            // The rival picture is hidden when the ghost is within 3 units, so it does not cover
            // the nearby car.
            if (ghost_active_)
            {
                ui_.rival_picture_.gameObject.SetActive((transparency_index > 0.2f));
            }
        }
    }
}
