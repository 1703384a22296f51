using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Parse;

public class GameSceneLoader : MonoBehaviour
{
	//holds the required game mode configuration
	public GameMode[] modes_ = new GameMode[4];

	public GameSceneBase gamescene_;
	public GameObject ui_;
	public UILabel loading_txt_;
	public UITexture loading_screen_;
	//for debugging
	public bool load_immediate_;
	
	private float loading_timer_;
	private float timer_;
	private float lb_timer_;
	
	private bool loading_done_;
	private bool scene_ready_;

	private bool download_success_;

	//the track builder is it's own scene so it can't be used as a
	//prefab for track building right now.
	public TrackBuilder builder_;

	//temp switch
	public bool use_selected_track_ = true;
	public bool check_for_updates_;

	//fetched LB data holder
	private int pending_lb_id_ = -1;
	private enum LeaderboardDataStatus
	{
		NO_DATA_AVAILABLE,
		RIVAL_SCORES_DL_FINISHED,
		COMPETITION_SCORES_DL_FINISHED,
		RIVAL_SCORES_AVAILABLE,
		COMPETITION_SCORES_AVAILABLE
	};
	private LeaderboardDataStatus leaderboarddata_status_ = LeaderboardDataStatus.NO_DATA_AVAILABLE;
	private List<LeaderboardScore> lb_scores_ = null;
	private LeaderboardScore user_score_ = null;
	private bool challenge_data_available_ = false;

	public float min_loading_time_ = 2.0f;
	private bool set_loading_time_for_gameleft_telemetry_ = false;

	private void Awake()
	{
		leaderboarddata_status_ = LeaderboardDataStatus.NO_DATA_AVAILABLE;
		set_loading_time_for_gameleft_telemetry_ = false;
		lb_scores_ = null;
		user_score_ = null;
		loading_done_ = false;
		scene_ready_ = false;
		lb_timer_ = 0.0f;
		loading_timer_ = 0.0f;
	}

	private void Start()
	{
        StaticDbg.__LOG("startLoadingProcess Start");

		scene_ready_ = false;
		challenge_data_available_ = false;
		lb_timer_ = 0;
		pending_lb_id_ = -1;

		//set the game scene
		if (gamescene_)
		{
			SingletonManager.setGameScene(gamescene_);
		}

		//show the loading screen
		bool load_into_event = use_selected_track_ && SingletonManager.GameInfo.SelectedEvent != null;
		showLoadingScreen(load_into_event);

		//start the check for server-updates
		if (check_for_updates_)
		{
			checkForUpdates();
		}
		
		//remove all textures from the texturemanager
		ComponentSingleton<ExternalTextureManager>.Instance.ClearTextures(false, true);
		
		SaveGame save_game = SingletonManager.SaveGame;
		// The location is requested when no nationality is stored yet, or when the online service
		// has been accepted.
		if (save_game.Nationality == String.Empty ||
		   save_game.AcceptedOnlineService)
		{
			SingletonManager.ServerMessageController.GetGeographicalLocation();
		}

		//start the loading process
		StartCoroutine(startLoadingProcess());
	}

	private IEnumerator startLoadingProcess()
	{
		//wait a moment to ensure all objects get deleted
		yield return new WaitForSeconds(0.5f);

		EventConfig selected_track = SingletonManager.GameInfo.SelectedEvent;

		string level = string.Empty;

		if (use_selected_track_ && selected_track != null)
		{
			level = LoadGameScene(selected_track);
		}
		else
		{
			level = loadMenuScene();
		}

        StaticDbg.__LOG("startLoadingProcess " + level + " load_immediate_ " + load_immediate_);

        if (load_immediate_)
		{
			//load but don't wait - debug method
			Application.LoadLevelAdditive(level);
			if (builder_)
			{
				builder_.DeserializeTrack(selected_track.TrackName);
				builder_.build_track_.registerVehicles();

				Destroy(builder_.gameObject);
			}
			timer_ = 0;
			loading_done_ = true;
		} else
		{
            //start the asynchronous loading - this method will guarantee one frame
            //break between start and end of the process no matter what the
            //return value is
            loading_done_ = false;
			// The minimum loading time counts down while the scene loads, not after it. In debug
			// mode the timer is zeroed so only the scene and ghost gates apply.
			timer_ = min_loading_time_;
            yield return StartCoroutine(SceneManager.LoadScene(level, true));
			//load track
			if (builder_)
			{
				builder_.DeserializeTrack(selected_track.TrackName);
				builder_.build_track_.registerVehicles();

				Destroy(builder_.gameObject);
			}
		}

        StaticDbg.__LOG("finished loading of " + level);
        StaticDbg.__LOG("timer_ " + timer_);
        StaticDbg.__LOG("lb_timer_ " + lb_timer_);
        StaticDbg.__LOG("loading_timer_ " + loading_timer_);

		scene_ready_ = true;
		//here's the new thing
		if (gamescene_)
		{
			gamescene_.Initialize();
		}
	}

   
	private string LoadGameScene(EventConfig selected_track)
	{
		//create a corresponding game mode object
		//for this track
		if (gamescene_)
		{
			// Only events with ids 1 to 5 publish their loading time to
			// SingletonManager.loading_time_.
			if (selected_track.id_ >= 1 && selected_track.id_ <= 5)
			{
                set_loading_time_for_gameleft_telemetry_ = true;
            }

			// If the mode index is out of range, gamemode_ keeps whatever value it had before.
			if ((int)selected_track.mode_ < modes_.Length)
			{
				gamescene_.gamemode_ = modes_[(int)selected_track.mode_];
			}
			gamescene_.game_event_ = selected_track;
			gamescene_.ai_config_ = SingletonManager.GameInfo.SelectedAIConfig;
			gamescene_.objectives_ = SingletonManager.GameInfo.SelectedObjectives;
		}

		//cleanup the builder, we don't need it anymore
		if (!selected_track.CustomTrack)
		{
			CleanUp();
		}

		//get the ghost/leaderboard data
		if (selected_track.mode_ == GameModeTypes.TIME_ATTACK_LOCAL ||
		    selected_track.mode_ == GameModeTypes.TIME_ATTACK_FRIENDS)
		{
			LoadGhost(selected_track);
		}
		else if (selected_track.mode_ == GameModeTypes.TIME_CHALLENGE)
		{
			ChallengeUploadDescription challenge = SingletonManager.GameInfo.UpcomingChallenge;
			// Existing challenges download their ghost metadata. Locally created ones already hold
			// the ghost, so nothing is awaited for them.
			if (!challenge.new_challenge_)
			{
				loadChallenge(challenge);
			}
			else if (challenge.challenge_obj_ != null && 
			         challenge.challenge_obj_.ContainsKey("Ghost"))
			{
				//ghost already exists for locally created challenge
				challenge.metadata_obj_ = challenge.challenge_obj_.Get<ParseObject>("Ghost");
			}
		}
		else if (selected_track.mode_ == GameModeTypes.COMPETITION_MODE)
		{
			loadCompetition(selected_track);
		}
		else
		{
			loadLeaderboardData(selected_track);
		}

		return selected_track.TrackScene;
	}

	private string loadMenuScene()
	{
		//check for incoming notifications
		//it's a maelstrom of tasks here - check for incoming notifications,
		//load the list of rivals, then load the scores for these rivals.
		//After that, the data should be available for the menu to use.
		//This is not the cleanest way to do it, but it works.
		SingletonManager.CommunityManager.CheckRivalNotifications(SingletonManager.SaveGame);

		return "Menu";
	}

	public void LoadGhost(EventConfig selected_track)
	{
		if (selected_track.mode_ == GameModeTypes.TIME_ATTACK_FRIENDS)
		{
			loadOnlineGhost(selected_track);
		}
		else if (selected_track.mode_ == GameModeTypes.TIME_ATTACK_LOCAL)
		{
			loadLocalGhost(selected_track);
		}
	}
	
	//this is like the previous timeout-thing...sucks :)
	private void Update()
	{
		//check the leaderboard data
		if (challenge_data_available_)
		{
			setChallengeGhost(SingletonManager.GameInfo.UpcomingChallenge);
		}
		else if (leaderboarddata_status_ != LeaderboardDataStatus.NO_DATA_AVAILABLE)
		{
			// The enum order matters here: both *_DL_FINISHED values sit before the *_AVAILABLE
			// values, so this one comparison covers each finished download. NO_DATA_AVAILABLE has
			// already been ruled out above.
			if (leaderboarddata_status_ <= LeaderboardDataStatus.COMPETITION_SCORES_DL_FINISHED)
			{
				checkLeaderboardData();
			}
			else
			{
				useLeaderboardData();
			}
		}
		
		if (loading_done_)
		{
			return;
		}

		// Unscaled time is used when the game runs slowed or paused, so loading still makes
		// progress at a timeScale of 0.
		loading_timer_ += Time.timeScale < 1.0f ? RealTime.deltaTime : Time.deltaTime;
		if (set_loading_time_for_gameleft_telemetry_)
		{
            SingletonManager.loading_time_ = loading_timer_;
        }

		//update all timers
		if (timer_ > 0)
		{
			//work around the timescale-based timer
			timer_ -= (Time.timeScale < 1.0f ? RealTime.deltaTime : Time.deltaTime);
		}

		if (lb_timer_ > 0)
		{
			//work around the timescale-based timer
			lb_timer_ -= (Time.timeScale < 1.0f ? RealTime.deltaTime : Time.deltaTime);
		}
		
        // The game is shown only once all three gates are open. lb_timer_ reaches zero when online
        // ghost data is used or discarded, or after its 60 second limit. timer_ enforces the
        // minimum loading time.
        if (scene_ready_ && //wait until the loading is actually finished 
			lb_timer_ <= 0.0f && //wait until the ghost data is downloaded or time expired
			timer_ <= 0.0f) // and wait for the minimum duration
		{
			OnLoadingFinished();
		}
	}

	private void CleanUp()
	{
		if (builder_)
		{
			if (builder_.build_track_)
			{

					VehicleManager vm = builder_.build_track_.vehicle_manager_;
					if (vm)
					{
						//destroy all vehicle parents, this destroys the whole vehicle
						//hierarchy - don't hate the messenger :)
						SlotVehicle[] vehicles = vm.getVehicles();
						for (int i=0; i<vehicles.Length; i++)
						{
							// Each vehicle is destroyed through its parent so its whole hierarchy
							// goes with it. DestroyImmediate removes the objects before the scene
							// load begins.
							DestroyImmediate(vehicles[i].transform.parent.gameObject);
						}
						DestroyImmediate(vm.gameObject);
					}
						DestroyImmediate(builder_.build_track_.gameObject);
			}
			DestroyImmediate(builder_.gameObject);
			builder_ = null;
		}
	}

	private void loadLocalGhost(EventConfig selected_event)
	{
		if (gamescene_)
		{
			gamescene_.LoadLocalGhost();
		}
	}

	//these methods download the leaderboard data AND the ghost should be it be time attack mode
	private void loadOnlineGhost(EventConfig selected_event)
	{
		//there won't be any online ghosts without any online service
		CommunityManager com = SingletonManager.CommunityManager;
		if (com.ComServiceState != CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
		{
			return;
		}
		
		//reset gamemode opponent data
		gamescene_.opponent_results_.Clear();
		
		//set the finish timer - after 1 minute we are loading the game in all cases
		lb_timer_ = 60.0f;
		
		pending_lb_id_ = selected_event.lb_id_;
		//let's set some compare score for the own rank loading - overall time in millisecs
		int user_score = (int)(SingletonManager.SaveGame.GetRaceResult(selected_event.id_).best_overall_ * 1000);

		var params_dl = new LeaderboardDataLoader.DownloadDescription(pending_lb_id_,
			"Rivals", 
			"Ghosts",
			SingletonManager.SaveGame.CommunityID);
		params_dl.field_to_sort_ = "lb_" + pending_lb_id_ + "_";
		params_dl.score_compare_ = user_score;
		StartCoroutine(com.DownloadFriendsScore(params_dl, true, rivalsScoreDownloaded));
	}
	
	private void rivalsScoreDownloaded(bool success)
	{
		download_success_ = success;
		leaderboarddata_status_ = LeaderboardDataStatus.RIVAL_SCORES_DL_FINISHED;
	}

	private void loadCompetition(EventConfig selected_event)
	{
		//set the leaderboard for the display
		CommunityManager com = SingletonManager.CommunityManager;
		if (com.ComServiceState != CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
		{
			return;
		}
		
		//reset gamemode opponent data
		gamescene_.opponent_results_.Clear();
		
		//set the finish timer - after 1 minute we are loading the game in all cases
		lb_timer_ = 60.0f;
		
		pending_lb_id_ = selected_event.lb_id_;

		SaveGame save_game = SingletonManager.SaveGame;
		int INVALID_TIME = 10000;
		int user_score = (int)(save_game.CompetitionResult.BestOverall * 1000);

		// The explicit cast throws if the competition mode's entry in modes_ is not a
		// TimeTrialMode. gamescene_ must also be assigned here, because it is not null-checked.
		var time_trial = (TimeTrialMode)gamescene_.gamemode_;
		time_trial.target_time_ = user_score;

		//get the nearest neighbour's score
		//start 21 ranks above the user's best rank, or 5 entries before
		//the end of the leaderboard if the user has no rank yet.
		int LB_RANGE_SCORE_OFFSET = com.GetNumLeaderboardEntries(pending_lb_id_);
		int start_at_rank = 0;
		if (save_game.CompetitionResult.BestRank <= 0)
		{
			start_at_rank = LB_RANGE_SCORE_OFFSET - 5;
		}
		else
		{
			start_at_rank = save_game.CompetitionResult.BestRank - 21;
		}

		if (start_at_rank < 0)
		{
			start_at_rank = 0;
		}

		string lb_name = SingletonManager.GameInfo.CompetitionLBName;
		string default_gh_name = lb_name + "_Ghosts"; 
		var params_dl = new LeaderboardDataLoader.DownloadDescription(pending_lb_id_,
			lb_name,
			default_gh_name,
			save_game.CommunityID);
		// A negative own score is replaced by INVALID_TIME for the comparison.
		params_dl.score_compare_ = user_score >= 0 ? user_score : INVALID_TIME;
		StartCoroutine(com.DownloadGlobalScore(params_dl, start_at_rank,
			competitionScoreDownloaded));
	}

	private void loadChallenge(ChallengeUploadDescription upcoming_challenge)
	{
		if (upcoming_challenge == null || upcoming_challenge.challenge_obj_ == null)
		{
			return;
		}

		lb_timer_ = 60.0f;

		StartCoroutine(SingletonManager.CommunityManager.DownloadChallengeMetadata(upcoming_challenge,
			challengeDataDownloaded));
	}
	
	private void competitionScoreDownloaded(bool success)
	{
		download_success_ = success;
		leaderboarddata_status_ = LeaderboardDataStatus.COMPETITION_SCORES_DL_FINISHED;
	}

	private void challengeDataDownloaded(bool success)
	{
		download_success_ = success;
		challenge_data_available_ = true;
	}
	
	private void setOnlineGhost(bool is_competition, int lb_id,
		List<LeaderboardScore> opp_scores, LeaderboardScore user_score)
	{
		if (opp_scores == null || !(opp_scores.Count > 0))
		{
			//this might be empty if the user is the first one in the leaderboard
			if (user_score == null)
			{
				//no scores - leave an empty ghost and go forward
				StaticDbg.__LOG("setOnlineGhost - discard online ghost");
				lb_timer_ = 0;
				return;
			}
		}
		
		//tell the loader the data is available
		lb_timer_ = 0;

		// The user's score is inserted before the first opponent with a higher score, which keeps
		// ascending order (lower time first). For example, opponents 50000 and 62000 with a user
		// score of 55000 give 50000, 55000, 62000.
		var all_scores = new List<LeaderboardScore>(opp_scores);
		if (user_score != null)
		{
			bool user_added = false;
			for (int i=0; i<all_scores.Count; ++i)
			{
				if (all_scores[i].Score > user_score.Score)
				{
					user_added = true;
					all_scores.Insert(i, user_score);
					break;
				}
			}

			if (!user_added)
			{
				all_scores.Add(user_score);
			}
		}

		//save the friends scores into the community manager
		int sender_count_ = all_scores == null ? 0 : all_scores.Count;
		if (!is_competition)
		{
			SingletonManager.CommunityManager.AddFriendLeaderboardResults(lb_id, -1, opp_scores,
				user_score);
			SingletonManager.CommunityManager.NumberOfFriends = (opp_scores == null ? 0 : opp_scores.Count);
		}
		
		StaticDbg.__LOG("sender.AvailableScores " + sender_count_);
		int rank = 0;
		// If no entry carries ghost metadata or a link, the last (slowest) entry remains the
		// opponent and rank stays 0.
		LeaderboardScore opp_score = sender_count_ > 0 ? all_scores[sender_count_ - 1] : null;
		//search the next best opponent in the list
		for (int i=0; i<sender_count_; ++i)
		{
			LeaderboardScore score = all_scores[i];
			if ((score.MetadataBuffer == null || score.MetadataBuffer.Length <= 0) &&
				score.MetadataLink == string.Empty)
			{
				continue;
			}
			
			opp_score = score;
			// For competitions this is the global leaderboard rank. Otherwise it is the 1-based
			// position in the merged list.
			rank = is_competition ? opp_score.Rank : i + 1;

			//get the better opponents in front of this one
			int start = i - 8;
			if (start < 0)
			{
				start = 0;
			}
			
			for (int j=start; j<i; ++j)
			{
				gamescene_.opponent_results_.Add(all_scores[j]);
			}
			
			gamescene_.opponent_results_.Add(opp_score);
			
			//fill up the list with the following ones
			for (int j=gamescene_.opponent_results_.Count; j<3; ++j)
			{
				if (i + j < sender_count_)
				{
					gamescene_.opponent_results_.Add(all_scores[i + j]);
				}
			}

			StaticDbg.__LOG("selected opponent " + score.Username + " with global rank "
				+ opp_score.Rank + " and rank " + rank);

			break;
		}
		
		//check if there already is an opponent and load the opponents ghost if possible
		if (opp_score == null || opp_score.MetadataBuffer == null ||
			opp_score.MetadataBuffer.Length <= 0)
		{
			StaticDbg.__LOG("no online ghost loaded");
			setOpponentDataWithoutGhost(rank, opp_score);
		}
		else
		{
			StaticDbg.__LOG("has metadata with length " + opp_score.MetadataBuffer.Length);
			setGhostData(rank, opp_score.FBUserID, opp_score.MetadataBuffer);
		}

		if (gamescene_)
		{
			gamescene_.intro_ui_.CreateOpponentList(gamescene_.opponent_results_.Count);
		}

		StaticDbg.__LOG("end loading online ghosts - time left " + lb_timer_);
	}

	private void setChallengeGhost(ChallengeUploadDescription challenge_desc)
	{
		challenge_data_available_ = false;
		if (challenge_desc == null || challenge_desc.metadata_obj_ == null ||
		    !challenge_desc.metadata_obj_.ContainsKey("Data"))
		{
			StaticDbg.__LOG("setChallengeGhost - discard online ghost");
			lb_timer_ = 0;
			return;
		}
		
		//tell the loader the data is available
		lb_timer_ = 0;

		Friend challenger = SingletonManager.CommunityManager.GetFriendInfo(challenge_desc.challenger_);
		string fb_id = challenger == null ? string.Empty : challenger.FacebookID;
		// Challenge ghosts are always shown with rank 1. The picture id is empty when the
		// challenger is not a known friend.
		setGhostData(1, fb_id,
		             challenge_desc.metadata_obj_.Get<byte[]>("Data"));
	}

	//actual loading of ghost data
	private void setGhostData(int rank, string fb_id, byte[] metadata)
	{
		GhostDescription opp_ghost = new GhostDescription();
		Stream ms = new MemoryStream(metadata);
		BinaryReader reader = new BinaryReader(ms);

		opp_ghost.currentrank_ = rank;
		opp_ghost.picture_id_ = fb_id == null ? string.Empty : fb_id;

		//load all ghost data
		opp_ghost.version_ = reader.ReadInt32();
		opp_ghost.ghostname_ = reader.ReadString();
		opp_ghost.ghostvehicle_ = reader.ReadInt32();
		opp_ghost.performance_index_ = reader.ReadInt32();
		opp_ghost.targetscore_ = reader.ReadSingle();

		//WORKAROUND - fix the performance index
		if(opp_ghost.ghostvehicle_ == 12 && opp_ghost.performance_index_ < 400)
		{
			opp_ghost.performance_index_ += 200;
		}
		if(opp_ghost.ghostvehicle_ == 13 && opp_ghost.performance_index_ >= 400)
		{
			opp_ghost.performance_index_ -= 200;
		}

		StaticDbg.__LOG("loaded ghost data: " + opp_ghost.ghostname_ + " " + 
		                  opp_ghost.ghostvehicle_ + " " + opp_ghost.targetscore_);

		//every sample occupies at least one byte of the remaining buffer
		int sample_count = reader.ReadInt32();
		// Every sample takes at least one byte, so a count larger than the bytes left cannot be
		// valid. Rejecting it avoids a huge allocation. In that case ghost_ is left unchanged.
		if (sample_count < 0 || sample_count > ms.Length - ms.Position)
		{
			StaticDbg.__LOG("invalid ghost sample count " + sample_count);
			reader.Close();
			return;
		}

		opp_ghost.ghostdata_ = new GhostSample[sample_count];
		for(int i=0; i<opp_ghost.ghostdata_.Length; ++i)
		{
			opp_ghost.ghostdata_[i] = new GhostSample();
			opp_ghost.ghostdata_[i].Read(reader);
		}
		reader.Close();
		
		//set the ghost in the gamemode object
		if (gamescene_)
		{
			gamescene_.ghost_ = opp_ghost;
		}
	}

	private void setOpponentDataWithoutGhost(int rank, LeaderboardScore opponent)
	{
		if (opponent == null)
		{
			return;
		}
		
		GhostDescription opp_ghost = new GhostDescription();
		
		opp_ghost.currentrank_ = rank;
		opp_ghost.picture_id_ = opponent.FBUserID == null ? string.Empty : opponent.FBUserID;
		
		//set the opponent data without any ghost samples
		opp_ghost.ghostname_ = opponent.Username;
		// A value of -1 for vehicle and performance index marks an opponent that has a name and
		// target time but no ghost samples.
		opp_ghost.ghostvehicle_ = -1;
		opp_ghost.performance_index_ = -1;
		// Leaderboard scores are in milliseconds and the target is in seconds: 62500 becomes 62.5.
		opp_ghost.targetscore_ = (float)opponent.Score / 1000.0f;
		
		//set the ghost in the gamemode object
		if (gamescene_)
		{
			gamescene_.ghost_ = opp_ghost;
		}
	}

	private void loadLeaderboardData(EventConfig selected_event)
	{
		CommunityManager com = SingletonManager.CommunityManager;
		
		//check whether to ignore any possible future requests or not
		if (selected_event.lb_id_ < 0 ||
		    com.ComServiceState != CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN ||
		    com.HasLeaderboardResults(selected_event.lb_id_, true, true))
		{
			return;
		}
		
		//set the leaderboard for the display
		pending_lb_id_ = selected_event.lb_id_;

		//we'll take the correct leaderboard name here for all
		//game modes which already have the actual leaderboard name
		string lb_name = string.Empty;
		string sort_name = "lb_" + pending_lb_id_ + "_";
		//indicates whether the scores are ranked by 
		//lowest scores being on the top of the leaderboard or not (highest)
		bool sort_low_best = true;
		switch (selected_event.mode_)
		{
		case GameModeTypes.TUTORIAL:
			lb_name = "Tutorial";
			break;
			
		case GameModeTypes.LADDER_RACE:
		case GameModeTypes.ENDURANCE:
			lb_name = "CupRace";
			break;
			
		case GameModeTypes.ELIMINATION:
			lb_name = "Elimination";
			sort_low_best = false;
			break;
			
		case GameModeTypes.TIME_ATTACK_FRIENDS:
			lb_name = "Rivals";
			break;

		// Other modes use the plain "lb_<id>" leaderboard with no sort field.
		default:
			lb_name = "lb_" + pending_lb_id_;
			sort_name = String.Empty;
			break;
		}

		//do a coroutine for the download of the leaderboards		
		//use downloaded upcoming_lbs_ if they are valid
		List<int> lbs = SingletonManager.GameInfo.upcoming_lbs_;
		// The summary download is used only when more than one upcoming leaderboard is listed.
		// Otherwise the single event leaderboard is fetched.
		if (lbs != null && lbs.Count > 1)
		{
			var params_dl = new LeaderboardDataLoader.DownloadDescription(lbs,
				lb_name, string.Empty,
				SingletonManager.SaveGame.CommunityID);
			params_dl.sort_lowest_best_ = sort_low_best;

			// This coroutine runs on the singleton, not on the loader, because coroutines stop
			// when their GameObject is destroyed and the loader destroys itself once loading
			// finishes. No callback is given and lb_timer_ is not set, so loading never waits for
			// this download.
			SingletonManager.Instance.StartCoroutine(SingletonManager.CommunityManager.DownloadSummaryScore(
				params_dl, false, null));
		}
		else
		{
			var params_dl = new LeaderboardDataLoader.DownloadDescription(pending_lb_id_,
				lb_name, string.Empty,
				SingletonManager.SaveGame.CommunityID);
			params_dl.field_to_sort_ = sort_name;
			params_dl.sort_lowest_best_ = sort_low_best;
				
			SingletonManager.Instance.StartCoroutine(com.DownloadFriendsScore(params_dl, false, null));
		}
	}
	
	private void OnLoadingFinished()
	{
		loading_done_ = true;

		//show the root gameobject
		if (gamescene_)
		{
			gamescene_.gameObject.SetActive(true);
		}

		//deregister any callback access
		SingletonManager.CommunityManager.RemoveLeaderboardCallback(rivalsScoreDownloaded);
		SingletonManager.CommunityManager.RemoveLeaderboardCallback(competitionScoreDownloaded);
		SingletonManager.CommunityManager.RemoveLeaderboardCallback(challengeDataDownloaded);

		//cleanup
		if (builder_)
		{
			DestroyImmediate(builder_.gameObject);
			builder_ = null;
		}

		StaticDbg.__LOG("Loading finished");

		//remove the loader itself
		Destroy(this.gameObject);
	}

	//UI Code
	private void showLoadingScreen(bool load_into_event)
	{
		setLoadingText(load_into_event);
		
		if (ui_)
		{
			ui_.SetActive(true);
		}
	}
	
	private void hideLoadingScreen()
	{
		if (ui_)
		{
			ui_.SetActive(false);
		}
	}
	
	private void setLoadingText(bool load_into_event)
	{
		EventConfig sel_event = SingletonManager.GameInfo.SelectedEvent;
		bool tutorial = sel_event != null && sel_event.mode_ == GameModeTypes.TUTORIAL;
		string msg_id = string.Empty;
		// The tutorial text is used only when loading into a tutorial event.
		if (!tutorial || !load_into_event)
		{
			// The integer Random.Range excludes its upper bound, so the keys run from _0 to _5.
			msg_id = "LOADING" + (load_into_event ? "_EVENT_" : "_MENU_") +
					UnityEngine.Random.Range(0, 6);
		}
		else
		{
			msg_id = "LOADING_TUTORIAL";
		}
		
		loading_txt_.text = Localization.Get(msg_id);
	}
	
	//this will allow for asynchronous checking and once finished will overwrite the local
	//data with the online update dataset and overwrite the last_update timestamp
	private void checkForUpdates()
	{
		//add server update checks - skip this one if we have checked within the last hour
		DateTime last_update = SingletonManager.SaveGame.LastGameUpdate;
		ServerMessageController msgcon = SingletonManager.ServerMessageController;
		
		//check on regular events
		double hours = DateTime.UtcNow.Subtract(last_update).TotalHours;
		// The server check is skipped when an update already happened less than one hour ago.
		if (msgcon.HadUpdated && hours < 1)
		{
			//skip the update
			setLoadingText(false);
			return;
		}
		
		loading_txt_.text = Localization.Get("MSG_CHECK_CONFIGS");
		
		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			string last_update_str = last_update.ToString("yyyy-MM-dd HH:mm:ss");
			// This also runs on the singleton so the update can outlive the loader.
			SingletonManager.Instance.StartCoroutine(
				msgcon.UpdateGameConfiguration(last_update_str, SingletonManager.SaveGame.Nationality, updateFinished));
		}
	}
	
	private void updateFinished(string update_data)
	{
		StaticDbg.__LOG("server updateFinished");
		if (!String.IsNullOrEmpty(update_data))
		{
			StaticDbg.__LOG(update_data);
		}
		else
		{
			StaticDbg.__LOG("nothing to update");
		}
		
		SingletonManager.ServerMessageController.LatestUpdate = update_data;

		setLoadingText(false);
	}

	//coroutine raises this flag, but Updates updates its status
	private void checkLeaderboardData()
	{
		bool rival_lb_data = leaderboarddata_status_ == LeaderboardDataStatus.RIVAL_SCORES_DL_FINISHED;
		CommunityManager com = SingletonManager.CommunityManager;
		// Because && binds tighter than ||, the data is discarded in three cases: the timer ran
		// out, the download failed, or there are neither leaderboard results nor an own result for
		// pending_lb_id_.
		if (lb_timer_ <= 0 ||
			(!download_success_ ||
			!com.HasLeaderboardResults(pending_lb_id_, rival_lb_data, true) &&
			com.GetOwnLeaderboardResult(pending_lb_id_) == null))
		{
			StaticDbg.__LOG("checkLeaderboardData - discard online ghost");
			lb_timer_ = 0;
			leaderboarddata_status_ = LeaderboardDataStatus.NO_DATA_AVAILABLE;
			return;
		}
		
		//save the leaderboard and user scores 
		lb_scores_ = com.GetLeaderboardResults(pending_lb_id_, rival_lb_data);
		user_score_ = com.GetOwnLeaderboardResult(pending_lb_id_);
		
		//tell the loader the data is available
		switch (leaderboarddata_status_)
		{
		case LeaderboardDataStatus.RIVAL_SCORES_DL_FINISHED:
			leaderboarddata_status_ = LeaderboardDataStatus.RIVAL_SCORES_AVAILABLE;
			break;
			
		case LeaderboardDataStatus.COMPETITION_SCORES_DL_FINISHED:
			leaderboarddata_status_ = LeaderboardDataStatus.COMPETITION_SCORES_AVAILABLE;
			break;
		}
	}

	private void useLeaderboardData()
	{
		LeaderboardDataStatus prev_status = leaderboarddata_status_;
		// The status is reset before the early return, so each downloaded set is consumed at most
		// once.
		leaderboarddata_status_ = LeaderboardDataStatus.NO_DATA_AVAILABLE;
		
		EventConfig sel_event = use_selected_track_ ? SingletonManager.GameInfo.SelectedEvent : null;
		if (sel_event == null)
		{
			return;
		}
		
		switch (prev_status)
		{
		case LeaderboardDataStatus.RIVAL_SCORES_AVAILABLE:
			setOnlineGhost(false, sel_event.lb_id_, lb_scores_, user_score_);
			break;
			
		case LeaderboardDataStatus.COMPETITION_SCORES_AVAILABLE:
			setOnlineGhost(true, sel_event.lb_id_, lb_scores_, user_score_);
			break;
		}
		
		//prepare for next call
		lb_scores_ = null;
		user_score_ = null;
	}
}
