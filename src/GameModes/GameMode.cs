/*
 * Holds the base race flow shared by the game modes: it loads the lap count and scene references,
 * sets up and places vehicles, tracks race progress, handles vehicle events and uploads
 * highscores. The call order is LoadMode, then SetupVehicles and PlaceVehicles, then StartMode,
 * then UpdateMode every frame, then EndMode. StartMode subscribes the handlers for laps, crashes,
 * respawns, overtakes and collisions, and EndMode removes them. Subclasses change behaviour
 * through the virtual hooks OnPlayerLapDone, OnPlayerFinished, OnPlayerRespawned, isNewHighscore,
 * fillHighscore, fillMetadata and sendChallenge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameMode : ScriptableObject {
	
	// Serialized data
	public GameModeTypes type_;
    /// <summary>
    /// A value of zero or less means unlimited laps.
    /// </summary>
    public int base_laps_ = 5;		// may be overriden
    public int num_opponents_ = 3;

	// Protected data
	protected bool is_active_;
    protected bool is_finished_;
    protected float start_time_;
    /// <summary>
    /// Stays at zero while the race is running; HasEnded and subclasses treat any positive value as
    /// the end of the race.
    /// </summary>
    protected float finish_time_;
    protected float endcam_time_ = 5f;
    protected int laps_ = 5;
	protected IngameUI ui_;

	// Runtime data
	private Track track_;
    private bool slowmo_active_;
    /// <summary>
    /// How many premium drops have been spawned in this race; capped by max_rewarddrops_.
    /// </summary>
    private int dropped_rewards_;
    private int max_rewarddrops_ = 2;

	public int Laps { get { return laps_; } }
	public bool IsFinished { get { return is_finished_; } }
	
	public bool HasEnded()
	{
		return finish_time_ > 0f;
	}

	public int GetNumPlayers()
	{
		return num_opponents_ + 1;
	}
	
	public virtual void LoadMode()
	{
		ui_ = SingletonManager.GameScene.ingame_ui_;
		track_ = SingletonManager.GameScene.track_;
		
		EventConfig event_config = SingletonManager.GameScene.game_event_; // can be null
		// The override replaces the lap count only when the mode has laps at all (base_laps_ > 0);
		// the cast cuts off any fraction, e.g. 3.7 gives 3 laps.
		laps_ = (event_config != null && base_laps_ > 0 && event_config.override_criteria_ > 0f) ? (int)event_config.override_criteria_ : base_laps_;
	}
	
    /// <summary>
    /// Resets the per-race state, so one mode object can run more than one race.
    /// </summary>
    public virtual void StartMode()
	{
		start_time_ = Time.time;
		finish_time_ = 0;
		is_active_ = true;
		is_finished_ = false;
        slowmo_active_ = false;
        dropped_rewards_ = 0;
		
        Player[] players = SingletonManager.PlayerManager.getPlayers();

        foreach(Player player in players) {
            if ((bool)player)
			{
                player.StartRace();
				if (player.Quadrant == 0) // add only local player
				{
	                player.vehicle_.AddCrashDelegate(VehicleCrashed);
	                player.vehicle_.AddRespawnDelegate(VehicleRespawned);
	                player.vehicle_.AddOvertakeDelegate(VehicleOvertaken);
				}
                // Collision listeners go on every vehicle, but VehicleTakedown only acts for the
                // local player.
                player.vehicle_.AddCollisionListener(VehicleTakedown);
            }
        }

        if ((bool)SingletonManager.GameScene.track_) {
            SingletonManager.GameScene.track_.AddLapFinishedListener(LapDone);
        }
    }
	
	public virtual void UpdateMode()
	{
		// Race progress stops updating once the mode has finished.
		if (!is_finished_) {
	        updateRaceProgress();
		}
	}
	
	public virtual void EndMode()
	{
		is_active_ = false;
		
        if ((bool)SingletonManager.GameScene.track_) {
            SingletonManager.GameScene.track_.RemoveLapFinishedListener(LapDone);
        }

        // Handlers are removed from every vehicle the manager holds, not only from those that were
        // subscribed.
        SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
        foreach (var vehicle in vehicles) {
            if ((bool)vehicle) {
                vehicle.RemoveCrashDelegate(VehicleCrashed);
                vehicle.RemoveRespawnDelegate(VehicleRespawned);
                vehicle.RemoveOvertakeDelegate(VehicleOvertaken);
                vehicle.RemoveCollisionListener(VehicleTakedown);
            }
        }
	}
	
	public virtual void SetupVehicles()
	{
		var scene = SingletonManager.GameScene;
		var game_info = SingletonManager.GameInfo;
		bool reversed = (scene.game_event_ == null) ? false : scene.game_event_.reversemode_;

        SlotVehicle[] vehicles = scene.vehicle_mgr_.getVehicles();
        for (int i = 0; i < vehicles.Length; ++i) {
            VehicleRoot v_root = vehicles[i].transform.parent.GetComponent<VehicleRoot>();
            
            // Vehicle 0 is the local player's; it gets the corner callbacks and the selected
            // vehicle with its upgrades.
            if (i == 0) {
                vehicles[0].AddCornerEvaluateDelegate(CornerStarted, CornerFinished);
                if(game_info.SelectedVehicle != null) {
                	v_root.vehicle_description_ = game_info.SelectedVehicle;
                	v_root.upgrade_values_ = game_info.vehicle_upgradestatus_;
					// Cornering assist is on only when there is no XP boost and the save game
					// holds at least one power-up of that type.
					vehicles[0].isCorneringAssistActive = (game_info.XPBoost <= 0f && SingletonManager.SaveGame.getNumPowerUps(1) > 0);
                }
            }
            else if (num_opponents_ > 0) {
                var ai_conf = SingletonManager.GameScene.ai_config_;
                // Opponent i uses profile i - 1; the test i <= Length keeps that index in range,
                // and vehicles without a matching profile keep their description.
                if (ai_conf && i <= ai_conf.profile_collection_.Length && 
                    ai_conf.profile_collection_[i - 1].vehicle_ != null) {
	                v_root.vehicle_description_ = ai_conf.profile_collection_[i - 1].vehicle_;
	                v_root.upgrade_values_ = game_info.GetAIUpgradeStatus(i);
                }
            }
            
            if (reversed)
            	vehicles[i].track_forward_ = false;
        }
        
        TrackSection outgoing_section = scene.track_.track_sections_[0];
        bool is_flipped = outgoing_section.section_is_flipped_;
        StaticDbg.__LOG("is_reversed " + reversed + " is_flipped " + is_flipped);
        // WasRotated keeps the start grid from being rotated twice on the same track.
        if (!scene.track_.WasRotated) {
			if (reversed || is_flipped) {
				// Rotation happens only when exactly one of "reversed" and "flipped" is true; if
				// both hold, they cancel each other out.
				if (reversed != is_flipped && outgoing_section) {
					if (!Application.isEditor) {
						var mesh_renderer = outgoing_section.GetComponentInChildren<MeshRenderer>();
						if (mesh_renderer && outgoing_section.track_section_type_.startsection_flip_textures_) {
							Material[] mats = mesh_renderer.sharedMaterials;
							Utils.FlipMaterialYTiling(ref mats);
						}
					}

					VehicleStartPoint[] starting_positions = outgoing_section.starting_positions_;
					if (starting_positions != null && starting_positions.Length > 0) {
                    	scene.track_.WasRotated = true;
						var center = Utils.getCenter(ref starting_positions);
		                for(int i = 0; i < starting_positions.Length; ++i) {
			                StaticDbg.__LOG("Rot " + starting_positions[i].name + " from " + starting_positions[i].transform.position);
			                // Each start point is turned 180° around the grid's center, about its
			                // own forward axis.
			                starting_positions[i].transform.RotateAround(center, starting_positions[i].transform.forward, 180f);
		                }
	                }
	            }
            }
		}
    }

    public virtual void PlaceVehicles()
	{
        Track track = SingletonManager.GameScene.track_;
		List<VehicleStartPoint> pos_candidates = track.found_start_positions_;
        SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
        for(int i = 0; i < vehicles.Length; ++i) {
            if(vehicles[i] == null)
                continue;
                
            VehicleRoot v_root = vehicles[i].transform.parent.GetComponent<VehicleRoot>();
            if (v_root && v_root.vehicle_description_ != null)
			{
				if (i == 0)
				{
					// The local vehicle takes the override material and runs with setSound(false);
					// AI vehicles use their profile's material, or null when there is none.
					v_root.initialize(SingletonManager.GameInfo.OverrideMaterialSwitch);
	                vehicles[i].setSound(false);
				}
				else
				{
					var ai_conf = SingletonManager.GameScene.ai_config_;
	                if (ai_conf && i <= ai_conf.profile_collection_.Length && ai_conf.profile_collection_[i-1].material_ != null) {
						v_root.initialize(ai_conf.profile_collection_[i-1].material_);
		                vehicles[i].setSound(true);
					}
					else
					{
	                	v_root.initialize(null);
					}
				}
				vehicles[i].Init(track);
            }
            
            // Only the first GetNumPlayers() vehicles that have a start point are moved, e.g. 3
            // opponents place vehicles 0 to 3.
            if (i < pos_candidates.Count && i < GetNumPlayers()) {
                vehicles[i].setVehicleToStartPos(pos_candidates[i]);
            }
        }

	}

    public void LapDone(SlotVehicle vehicle) {
        Player player = SingletonManager.PlayerManager.getPlayerByVehicle(vehicle);

        if ((bool)player && !player.Finished) {
			// Best-lap tracking applies only to the time-based modes, and only when CurrentLap is
			// at most 1 before player.LapDone runs.
			bool new_best_lap = (type_ == GameModeTypes.TIME_ATTACK_LOCAL ||
				type_ == GameModeTypes.TIME_ATTACK_FRIENDS ||
				type_ == GameModeTypes.COMPETITION_MODE ||
				type_ == GameModeTypes.TIME_CHALLENGE) && player.CurrentLap <= 1;
			
            bool finished = player.LapDone(best_time: new_best_lap);
	        
	        // A player keeps racing while CurrentLap is within laps_; once it goes past, the
	        // player is finished with the elapsed time since start.
	        if (player.CurrentLap <= laps_ || laps_ <= 0/*infinite*/) {
	            OnPlayerLapDone(player, finished);
				
				if (player.quadrant_ == 0)
				{
	        		// The lap count passed is laps_ - (CurrentLap - 1), e.g. 5 laps on lap 3 gives
	        		// 3, with corner accuracy as a rounded percentage.
	        		ui_.SetLapPerformance(laps_ - (player.CurrentLap - 1), Mathf.RoundToInt(player.GetLapCornerAccurarcy() * 100f));
				}
	        }
	        else {
	            OnPlayerFinished(player);
			    player.FinishedRace(Time.time - start_time_);
			    // Only the local player's finish can trigger an upload.
			    if (player.quadrant_ == 0 && isNewHighscore()) {
			    	uploadHighscore();
			    }
	        }
		}
    }

    public void VehicleCrashed(SlotVehicle vehicle, CrashType type) {
        Player player = SingletonManager.PlayerManager.getPlayerByVehicle(vehicle);
        if (player == null)
            return;

        if (player.Quadrant == 0) {
            player.Crashed(type);
            ui_.obj_marker_.vehicle_ = player.vehicle_;
            ui_.obj_marker_.SetDangerValue(1f, true);
            ui_.obj_marker_.DisableDescription();
        }
    }

    public void VehicleRespawned(SlotVehicle vehicle) {
		Player player = SingletonManager.PlayerManager.getPlayerByVehicle(vehicle);
        if ((bool)player && player.Quadrant == 0) {
			player.Respawned();
		}
        // The hook runs for every respawn, whatever the result of the check above.
        OnPlayerRespawned(player);
    }

    public void VehicleTakedown(CollisionType collision_type, SlotVehicle colliding_vehicle) {
        Player player = SingletonManager.PlayerManager.getPlayerByVehicle(colliding_vehicle);
        if ((bool)player && player.Quadrant == 0) {
            player.CrashedOtherVehicle(collision_type);
        }
    }

    public void VehicleOvertaken(SlotVehicle vehicle, SlotVehicle overtaken_vehicle, int rank_change) {
        Player player = SingletonManager.PlayerManager.getPlayerByVehicle(vehicle);
        // A negative rank_change means the local player moved up in the ranking.
        if ((bool)player && player.Quadrant == 0 && rank_change < 0) {
            player.PlayerOvertaken();
            ui_.obj_marker_.SetDescription(Localization.Get ("LB_IG_OVERTAKE"), 2f);
        }
    }
    
	public void CornerStarted(SlotVehicle vehicle)
	{
	}

    public void CornerFinished(SlotVehicle vehicle, float evaluation_factor)
	{
		var player = SingletonManager.PlayerManager.getPlayerByVehicle(vehicle);
        if ((bool)player && player.quadrant_ == 0 && !player.Finished && (bool)ui_)
		{
			if(evaluation_factor <= -1f) // cornering assist was active
			{
                player.FinishedCorner(0f);
                ui_.obj_marker_.SetDescription(Localization.Get ("LB_IG_ASSIST"), 1f);
			}
			else
			{
				player.FinishedCorner(evaluation_factor);
				
            	// Only corners at or above the configured perfect value can spawn a premium drop.
            	if(evaluation_factor >= SingletonManager.GameScene.gameconfig_.perfect_corner_val_)
				{
					if(type_ != GameModeTypes.TUTORIAL)
                    {
						float dropchance = SingletonManager.GameScene.gameconfig_.premium_dropchance_;
						int rarity = dropchance <= 0f ? 0 : Mathf.FloorToInt(100f / dropchance); // dropchance 3.5 -> 100/3.5 = 28.5 -> means chance 1/27 to 1/28
                        // Divides the odds by the number of drops so far once more than one drop
                        // has happened.
                        if (dropped_rewards_ > 1) {
                            rarity /= dropped_rewards_;
                        }
						// A drop needs a positive rarity, fewer than max_rewarddrops_ drops so
						// far, no drop already active on the track, and Unity's integer
						// Random.Range (upper bound exclusive) to return exactly rarity / 2.
						if(rarity > 0 && dropped_rewards_ < max_rewarddrops_ && !track_.IsRandomDropActive() && UnityEngine.Random.Range (1, rarity) == rarity / 2) {
							track_.ActivateRandomDrop(vehicle, track_.randomdrop_);
							ui_.ShowPremiumDrop();
                            dropped_rewards_++;
						}
					}
					
					ui_.obj_marker_.SetDescription(Localization.Get ("LB_IG_PERFECTCORNER"), 1f);
				}
				else if(evaluation_factor >= CorneringEvaluator.AWESOME_CORNER)
				{
				}
			}
        }
	}
	
	protected virtual void OnPlayerLapDone(Player player, bool new_best) { }
	protected virtual void OnPlayerFinished(Player finished_player) { }
	protected virtual void OnPlayerRespawned(Player respawned_player) { }
	
	/// <summary>
	/// Does nothing while slowmo_active_ is set.
	/// </summary>
	protected virtual void SetEndCam()
	{
		if (slowmo_active_)
			return;
		
		SingletonManager.GameScene.cam_mgr_.ShowEndCam(true);
	}
	
	protected virtual bool isNewHighscore()
	{
		return false;
	}
	
	protected void uploadHighscore()
	{
		var event_config = SingletonManager.GameScene.game_event_;
		// Uploads need both an event and a logged-in Parse user.
		if (event_config == null || Parse.ParseUser.CurrentUser == null)
		{
			if (event_config == null)
				StaticDbg.__LOG("uploadHighscore - Not event set");
			else
				StaticDbg.__LOG("uploadHighscore - Not logged in");
			return;
		}
			
		// leaderboard
		int lb_id = event_config.lb_id_;
		// Events without a leaderboard id fall back to sendChallenge.
		if (lb_id <= 0)
		{
			if (!sendChallenge())
				StaticDbg.__LOG("event " + event_config.id_ + " has no leaderboard id set");
			return;
		}
		
		StaticDbg.__LOG("uploadHighscore " + event_config.id_);
		LeaderboardDataPusher.UploadDescription upload = new LeaderboardDataPusher.UploadDescription(event_config.id_);
		upload.SetPlayerData(this.type_ == GameModeTypes.COMPETITION_MODE, SingletonManager.SaveGame);
		// Subclasses fill in score and leaderboard fields first, then any metadata, before the
		// upload goes to the community manager.
		fillHighscore(ref upload);

		fillMetadata(ref upload.uploaded_metadata_);
		
		if (upload == null)
		{
			StaticDbg.__LOG("No score available");
			return;
		}
		
		SingletonManager.CommunityManager.InitUpload(upload, this.type_ == GameModeTypes.COMPETITION_MODE);
	}

    protected virtual void fillHighscore(ref LeaderboardDataPusher.UploadDescription upload)
	{
	}
	
	protected virtual void fillMetadata(ref byte[] metadata)
	{
	}

	protected virtual bool sendChallenge()
	{
		StaticDbg.__LOG("gamemode sendChallenge");
		return false;
	}
    
    private void updateRaceProgress() {
        SlotVehicle[] ranked_vehicles = SingletonManager.GameScene.track_.ranked_vehicles_;
        for (int i = 0; i < ranked_vehicles.Length; ++i) {
            Player player = SingletonManager.PlayerManager.getPlayerByVehicle(ranked_vehicles[i]);
            if (player.Finished)
                continue;

            RegisteredSlotVehicle rsv = track_.getRegisteredSlotVehicle(ranked_vehicles[i]);
            // Distance is the offset on the current lap plus the full laps done, floored at zero;
            // e.g. total 100, lap 3, offset 40 gives 240.
            float race_distance = Mathf.Max(0f, track_.getOffsetRaceDistance(rsv) + (rsv.current_lap_ - 1) * track_.total_race_distance_);
            // With laps, progress is the share of the whole race, e.g. 240 / (100 * 5) = 0.48;
            // with unlimited laps it is the raw distance.
            float current_lap_progress = laps_ > 0 ? race_distance / (track_.total_race_distance_ * laps_) : race_distance;
            player.CurrentRaceProgress = current_lap_progress;
            player.CurrentRaceDistance = race_distance;
        }
    }

    public virtual bool pickCollectible(Collectible collectible, SlotVehicle vehicle) {
        // Only premium drops are handled, and only the local player collects them; the return
        // value tells whether the pickup was used.
        if (collectible.collectible_type_ == CollectibleType.PREMIUM_DROP_) {
			Player player = SingletonManager.PlayerManager.getPlayerByVehicle(vehicle);
			if (player == null || player.Quadrant != 0)
				return false;
			player.AddPremiumCurrency();
            SingletonManager.SoundTools.playSoundOneShot("premium_drop", 0, SingletonManager.AudioMixer.diamond_drop_vol_, false, 1.2f, 1.2f);
			return true;
        }
		return false;
    }
}
