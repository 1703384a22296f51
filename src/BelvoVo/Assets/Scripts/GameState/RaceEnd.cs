/*
 * Runs the post-race phase: it may first collect competition credentials, may then upload the
 * score with a 30-second timeout, and then works out the main player's rank, stats, rewards and
 * result screen before switching to the "Rewards" state. evaluation_state moves through the State
 * values in order, and HasPendingTasks reports work until it reaches EVALUATION_DONE. The upload
 * callback only raises a flag, which OnUpdate consumes, so the evaluation always runs inside this
 * state's update. Credential and loading dialogs go through the scene's message box, which is
 * handed this state, and the timeout, cancel and credential handlers all end in startEvaluation or
 * evaluateResult.
 */
using UnityEngine;
using System.Collections;

public class RaceEnd : GameState
{
	/// <summary>
	/// The order of these values matters: evaluateResult compares with "&gt;" and returns early
	/// only for values after UPLOAD_PENDING, which is just EVALUATION_DONE.
	/// </summary>
	private enum State
	{
		EVALUATION_PENDING,
		CREDENTIALS_INPUT_PENDING,
		CREDENTIALS_SUBMISSION_PENDING,
		UPLOAD_PENDING,
		EVALUATION_DONE
	}
	
	private State			evaluation_state;
	/// <summary>
	/// Set by uploadFinished and cleared by evaluateAfterUpload, so the upload callback never
	/// evaluates directly.
	/// </summary>
	private bool			evaluate_after_upload_;
	/// <summary>
	/// Seconds left before a pending upload or credential submission is abandoned; zero or less
	/// means no timeout is running.
	/// </summary>
	private float			upload_abort_timer_;
	
	private IngameMessageBox msg_box_;
	
	/// <summary>
	/// Leaderboard id handed to the Rewards state as "ClearLB"; -1 means none, and it is reset on
	/// every entry.
	/// </summary>
	private int				clear_lb_id_ = -1;
		
	public override void OnLoad()
	{
	}
	
	public override void OnEnter(Hashtable info)
	{
		GameSceneBase game_scene = SingletonManager.GameScene;
		GameModeTypes game_type = game_scene.gamemode_.type_;
		
		evaluation_state = State.EVALUATION_PENDING;
		msg_box_ = game_scene.msg_box_;
		clear_lb_id_ = -1;
		evaluate_after_upload_ = false;

	    // Controllers of every player outside quadrant 0 are unregistered, so only the main
	    // player's input stays active after the finish.
	    Player[] players = SingletonManager.PlayerManager.getPlayers();
	    for (int i = 0; i < players.Length; ++i)
	    {
	        if (players[i].quadrant_ != 0)
                SingletonManager.ControllerManager.unregisterController(players[i]);
	    }
		
		// In competition mode, the first finish without credentials on record shows the
		// credentials form, and evaluation waits for OnInputSubmit or OnInputDismissed.
		if(game_type == GameModeTypes.COMPETITION_MODE && !SingletonManager.SaveGame.CompetitionResult.SentCredentials)
		{
			evaluation_state = State.CREDENTIALS_INPUT_PENDING;
			
			msg_box_.Show();
			msg_box_.InitCredentialsMessage(SingletonManager.GameInfo.CompetitionCredentialsText, this);
		}
		else
		{
			startEvaluation(game_type, true);
		}
	}
	
	public override void OnLeave()
	{
		// Removes the upload callback so that an upload finishing after this state is left no
		// longer sets the flag here.
		SingletonManager.CommunityManager.RemoveLeaderboardCallback(uploadFinished);
		
		msg_box_.Hide();
	}
	
	public override void OnOverride()
	{
	}
	
	public override void OnResume(Hashtable info)
	{
	}
	
	public override void OnUpdate()
	{
		// This runs before the timer check, so an upload that finished this frame is evaluated
		// instead of being cancelled.
		if(evaluate_after_upload_)
			evaluateAfterUpload();
		
		if(upload_abort_timer_ > 0)
		{
			// Counts down in real frame time; with 30 s set, about 1800 frames at 60 fps pass
			// before OnCancelAction fires.
			upload_abort_timer_ -= Time.deltaTime;
			if(upload_abort_timer_ <= 0)
			{
				OnCancelAction();
			}
		}
	}
	
	public override bool HasPendingTasks()
	{
		return evaluation_state != State.EVALUATION_DONE;
	}
	
	public override void OnGUIUpdate()
	{
	}
	
	public void OnResultsFinished()
	{
		Hashtable info = new Hashtable();
		info["ClearLB"] = clear_lb_id_;
		
		SingletonManager.GameStateManager.changeState("Rewards", info);
	}
	
	private void startEvaluation(GameModeTypes mode, bool upload_ghost)
	{
		// Short-circuit evaluation means startUpload is not called at all when upload_ghost is
		// false, for example after the credentials were refused.
		bool is_uploading = upload_ghost && startUpload();
		
		// Only competition mode waits for the upload behind a loading box; other modes may upload
		// in the background while the result is evaluated at once.
		if (is_uploading && mode == GameModeTypes.COMPETITION_MODE)
		{
			upload_abort_timer_ = 30.0f;
			
			evaluation_state = State.UPLOAD_PENDING;
			
			msg_box_.Show();
			msg_box_.InitLoadingMessage(Localization.Get("LB_UPLOADING_GHOST"), this);
		}
		else
		{
			upload_abort_timer_ = 0.0f;
			
			evaluateResult();			
		}
	}
	
	/// <summary>
	/// Takes the race position and the stored best rank, records stats and the saved result, fills
	/// the result screen, and returns the rank it finally used, which ghost or leaderboard modes
	/// may replace.
	/// </summary>
	private int SetMainPlayerResult(int ranking, int prev_best_rank)
	{
		// get references
		Player player = SingletonManager.PlayerManager.getMainPlayer();
		SaveGame save_game = SingletonManager.SaveGame;
		GameSceneBase game_scene = SingletonManager.GameScene;
		CommunityManager comm_man = SingletonManager.CommunityManager;
		
		EventConfig event_config = game_scene.game_event_;
		GameModeTypes game_mode = game_scene.gamemode_.type_;
		
		// This is taken from the race position before ranking is overwritten below, so "won" on
		// the result screen means first across the line.
		bool is_event_won = ranking == 1;
		
		int feet = Mathf.RoundToInt(player.CurrentRaceDistance);
		save_game.PlayerStats.AddValue("FeetDriven", feet);
		save_game.SessionStats.AddValue("FeetDriven", feet);

		if (ranking == 1)
		{
			if (game_mode != GameModeTypes.TIME_ATTACK_FRIENDS && game_mode != GameModeTypes.TIME_CHALLENGE)
				save_game.SessionStats.AddValue("EventsWon", 1);
			
			switch (game_mode)
			{
				case GameModeTypes.LADDER_RACE:
				case GameModeTypes.HEAD_TO_HEAD:
				case GameModeTypes.ENDURANCE:
				case GameModeTypes.TUTORIAL:
					save_game.PlayerStats.AddValue("CupRacesWon", 1);
					break;
				case GameModeTypes.ELIMINATION:
					save_game.PlayerStats.AddValue("EliminationRacesWon", 1);
					break;
				case GameModeTypes.TIME_ATTACK_LOCAL:
					// A local rivals win counts only when the stored best rank is above 1, so
					// repeat wins of an event already won are not counted again.
					if(prev_best_rank > 1)
						save_game.PlayerStats.AddValue("RivalsRacesWon", 1);
					break;
				case GameModeTypes.TIME_ATTACK_FRIENDS:
					save_game.PlayerStats.AddValue("FriendRivalsRacesWon", 1);
					break;
			}
			
			if (player.TimesCrashed <= 0)
				save_game.PlayerStats.AddValue("EventsWonWithoutCrash", 1);
		}
		
		if (game_mode == GameModeTypes.TIME_ATTACK_FRIENDS)
		{
			save_game.PlayerStats.AddValue("FriendRivalsFinished", 1);
		}

		if (event_config != null)
		{
			if (game_mode == GameModeTypes.TIME_ATTACK_FRIENDS || game_mode == GameModeTypes.COMPETITION_MODE)
				clear_lb_id_ = event_config.lb_id_;
		}

		StaticDbg.__LOG("best lap time: " + Utils.ConvertTimeString(player.BestLapTime, Utils.TimeType.MIN_SEC_MS_3DIGITS));
		
		int cash_won = 0;
		int xp_won = 0;
		
		// In these modes the rank comes from the ghost or the leaderboard rather than from the
		// race order.
		if (game_mode == GameModeTypes.TIME_ATTACK_LOCAL || game_mode == GameModeTypes.TIME_ATTACK_FRIENDS || game_mode == GameModeTypes.COMPETITION_MODE)
		{
			if (game_scene.ghost_ != null)
			{
				if (game_mode == GameModeTypes.COMPETITION_MODE)
				{
					// The server's UserRank is used only when the upload finished or was cancelled
					// and returned a rank above 0; otherwise the stored best competition rank
					// stands.
					if (comm_man.Upload != null && (comm_man.Upload.CurrentState == LeaderboardDataPusher.State.UPLOAD_FINISHED || comm_man.Upload.CurrentState == LeaderboardDataPusher.State.CANCELLED) && comm_man.Upload.UserRank > 0)
						ranking = comm_man.Upload.UserRank;
					else
						ranking = prev_best_rank;
				}
				else
				{
					// Beating the ghost takes over its rank, and losing places the player one
					// below it: with a ghost at rank 5, a win gives 5 and a loss gives 6.
					if (ranking == 1)
					{
						ranking = game_scene.ghost_.currentrank_;
						
						if (game_mode == GameModeTypes.TIME_ATTACK_FRIENDS)
						{
							// The better of the stored best time and this run is sent in whole
							// milliseconds, for example 62.3456 s becomes 62345.
							float time = save_game.GetRaceResult(event_config.id_).best_overall_;
							
							if (time <= 0f || player.ResultTime < time)
								time = player.ResultTime;
							
							ranking = comm_man.GetFriendsRanking(event_config.lb_id_, (int)(time * 1000));
							StaticDbg.__LOG("friends ranking = " + ranking);
						}
					}
					else
					{
						ranking = game_scene.ghost_.currentrank_ + 1;
					}
					
					// This lower bound of 1 also covers a ghost rank of 0 or less.
					if (ranking < 1)
						ranking = 1;
				}
			}
			else
			{
				// Without a ghost, the stored best rank is kept, or 1 when none is stored (0 or
				// less).
				ranking = prev_best_rank > 0 ? prev_best_rank : 1;
			}
		}

		if (event_config != null)
		{
			RaceResult result = new RaceResult();
			
			// Elimination stores the race progress where other modes store the result time.
			result.SetResult(event_config.id_, ranking, player.BestLapTime,
				(game_mode == GameModeTypes.ELIMINATION ? player.CurrentRaceProgress : player.ResultTime));
			
			if(game_mode == GameModeTypes.COMPETITION_MODE)
				save_game.SetCompetitionResult(event_config.lb_id_, result);
			else if(game_mode == GameModeTypes.TIME_ATTACK_FRIENDS)
				save_game.SetRaceResultAndForceRanking(result);
			else
				save_game.SetRaceResult(result, game_mode == GameModeTypes.ELIMINATION);
		}

		// Rewards use the final rank computed above, not the race position.
		getRewards(ranking, prev_best_rank, out cash_won, out xp_won);
		
		// Set UI Results
		LastResult res = SingletonManager.GameInfo.last_result_;
		res.won_ = is_event_won;
		res.rank_ = ranking;
		res.score_ = (game_mode == GameModeTypes.ELIMINATION ? player.CurrentRaceProgress : player.ResultTime);
		
		switch (game_mode)
		{
			case GameModeTypes.TIME_ATTACK_LOCAL:
			case GameModeTypes.TIME_ATTACK_FRIENDS:
			case GameModeTypes.COMPETITION_MODE:
				res.score_txt_ = Utils.ConvertTimeString(res.score_, Utils.TimeType.MIN_SEC_MS_3DIGITS);
				res.score_type_ = Localization.Get("LB_IG_BESTTIME");
				break;
			case GameModeTypes.ELIMINATION:
				res.score_txt_ = Mathf.RoundToInt(res.score_).ToString() + " " + Localization.Get("LB_IG_DISTANCEMEASURE");
				res.score_type_ = Localization.Get("LB_IG_RACEDISTANCE");
				break;
			case GameModeTypes.TIME_CHALLENGE:
				res.score_txt_ = Utils.ConvertTimeString(res.score_, Utils.TimeType.MIN_SEC_MS_3DIGITS);
				res.score_type_ = Localization.Get("LB_IG_BESTTIME");
				// The time challenge replaces the rank cash with the challenge reward: the
				// first-time reward when no challenge has been created yet and the upcoming one is
				// new, otherwise the standard reward.
				if(game_scene.gameconfig_ != null 
				   && game_scene.gameconfig_.challengemode_ != null 
					&& SingletonManager.GameInfo.UpcomingChallenge != null)
					cash_won = !save_game.has_created_challenge_ && SingletonManager.GameInfo.UpcomingChallenge.new_challenge_ ? 
						game_scene.gameconfig_.challengemode_.firsttime_reward_ : game_scene.gameconfig_.challengemode_.std_reward_;
				break;
			default:
				res.score_txt_ = Utils.ConvertTimeString(res.score_, Utils.TimeType.MIN_SEC_MS_3DIGITS);
				res.score_type_ = Localization.Get("LB_IG_TOTALTIME");
				break;
		}
		
		res.cash_won_ = cash_won;
		
		if(game_mode == GameModeTypes.TUTORIAL)
		{
			// The tutorial grants exactly the XP still needed to reach the next level from
			// current_xp_.
			res.xp_won_.Add(Localization.Get("LB_TUTORIAL"), game_scene.gameconfig_.levelsys_.GetXPToNextLevel(save_game.current_xp_));
		}
		else
		{
			res.xp_won_.Add(Localization.Get("LB_IG_RANK"), xp_won);
			res.xp_won_.Add(Localization.Get("LB_IG_PERFORMANCE"), player.GetTotalXP(0));
			res.xp_won_.Add(Localization.Get("LB_IG_COLLISIONS"), player.GetTotalXP(1));
			res.xp_won_.Add(Localization.Get("LB_IG_OVERTAKES"), player.GetTotalXP(2));

            float xp_boost = SingletonManager.GameInfo.XPBoost;
            if (xp_boost > 0f && save_game.getNumPowerUps(1) > 0)
            {
                // The boost needs a positive XPBoost and at least one power-up of type 1, and it
                // scales rank XP plus all player XP: 100 + 50 with a boost of 1 gives 150 and the
                // double-XP label.
                int val = Mathf.RoundToInt((xp_won + player.GetTotalXP()) * xp_boost);
                string str = (xp_boost == 1f) ? Localization.Get("BOOSTER_DOUBLEXP_NAME") : Localization.Get("LB_IG_XP_BONUS");
                // "%1" becomes the boost as a percentage, so 0.5 shows as "50%".
                str = str.Replace("%1", (xp_boost * 100.0f).ToString() + "%");
                res.xp_won_.Add(str, val);
            }

            float promotion_bonus = SingletonManager.GameInfo.PromotionXPBoost;
            if(promotion_bonus > 0f)
            {
                // The promotion bonus uses the same base as the boost but needs no power-up.
                int val = Mathf.RoundToInt((xp_won + player.GetTotalXP()) * promotion_bonus);
                string str = Localization.Get("LB_VEHICLE_PROMOTION");
                str = str.Replace("%1", (promotion_bonus * 100.0f).ToString() + "%");
                res.xp_won_.Add(str, val);
            }
		}
		
		res.premium_collected_ = player.Premium;
		
		string active_cam_name = string.Empty;
		if(game_scene.cam_mgr_ != null && game_scene.cam_mgr_.active_game_cam_ != null)
			active_cam_name = game_scene.cam_mgr_.active_game_cam_.name;
		
		TelemetryUtils.SetEventResultTelemetry(event_config, player.BestLapTime, active_cam_name);
		
		if(game_mode == GameModeTypes.TIME_ATTACK_FRIENDS)
			TelemetryUtils.SetCareerStep("RivalsPlayed");
	    else if(game_mode == GameModeTypes.TIME_CHALLENGE)
	        TelemetryUtils.SetCareerStep("ChallengePlayed");
        else if(game_mode == GameModeTypes.TUTORIAL)
            TelemetryUtils.SetCareerStep("TutorialCompleted");
		else if(event_config != null && event_config.id_ >= 1 && event_config.id_ < 14)
			TelemetryUtils.SetCareerStep("CompletedEvent_" + event_config.id_.ToString());
		
		return ranking;
	}
	
	/// <summary>
	/// Cash and XP are floor(base × event factor × repeat factor × rank factor). Ranks 1, 2 and 3
	/// give cash factors 1, 0.8 and 0.6 and XP factors 1, 0.9 and 0.8; every other rank gives 0.4
	/// and 0.75.
	/// </summary>
	private void getRewards(int ranking, int best_ranking, out int cash_won, out int xp_won)
	{
		GameSceneBase game_scene = SingletonManager.GameScene;
		GameConfig config = game_scene.gameconfig_;
		
		float event_cash_factor = game_scene.game_event_ != null ? game_scene.game_event_.cash_factor_ : 1.0f;
		float event_xp_factor = game_scene.game_event_ != null ? game_scene.game_event_.xp_factor_ : 1.0f;
		
		float cash_rank_factor = 1.0f;
		float xp_rank_factor = 1.0f;
		
		switch (ranking)
		{
			case 1:
				cash_rank_factor = 1.0f;
				xp_rank_factor = 1.0f;
				break;
			case 2:
				cash_rank_factor = 0.8f;
				xp_rank_factor = 0.9f;
				break;
			case 3:
				cash_rank_factor = 0.6f;
				xp_rank_factor = 0.8f;
				break;
			default:
				cash_rank_factor = 0.4f;
				xp_rank_factor = 0.75f;
				break;
		}
		
		// reward_rep_fac_ applies when the rank does not beat the stored best or when no best
		// exists. For example, rank 2 after a best of 3 uses 1.0, so a base of 1000 with an event
		// factor of 1.5 pays floor(1000×1.5×1×0.8) = 1200.
		float rep_award_fac = ranking >= best_ranking || best_ranking <= 0 ? config.reward_rep_fac_ : 1.0f;
		
		cash_won = Mathf.FloorToInt((float)config.event_basecash_ * event_cash_factor * rep_award_fac * cash_rank_factor);
		xp_won = Mathf.FloorToInt((float)config.event_basexp_ * event_xp_factor * rep_award_fac * xp_rank_factor);
	}
	
	/// <summary>
	/// Returns true only when an upload was started: there must be a waiting upload, the player
	/// must be logged in, and there must be an event whose mode is not local time attack.
	/// </summary>
	private bool startUpload()
	{
		CommunityManager comm_man = SingletonManager.CommunityManager;
		
		if(!comm_man.HasWaitingUpload() || !comm_man.LoggedIn || SingletonManager.GameScene.game_event_ == null
			|| SingletonManager.GameScene.game_event_.mode_ == GameModeTypes.TIME_ATTACK_LOCAL)
			return false;
		
		StaticDbg.__LOG("startUpload");
		comm_man.StartCoroutine(comm_man.UploadScore(uploadFinished));
		
		return true;
	}
	
	private void evaluateResult()
	{
		// This guard makes evaluation run once, even when the timeout, the cancel path and the
		// upload flag all reach it.
		if(evaluation_state > State.UPLOAD_PENDING)
			return;
		
		StaticDbg.__LOG("evaluateResult");
	
		// The state is set before any work, so nested or later calls return at the guard above.
		evaluation_state = State.EVALUATION_DONE;
		
		SingletonManager.AudioMixer.race_end_ = true;
		SingletonManager.JukeboxPlayer.startMusicDucking(0.2f);
		
		GameSceneBase game_scene = SingletonManager.GameScene;
		
		Player[] players = SingletonManager.PlayerManager.getPlayers();

        if (players.Length >= 1 && players[0])
		{
			// The players are sorted by Player's own ordering, and their position in the array is
			// then taken as the race position.
			System.Array.Sort(players);
						
			// rank counts the players with a vehicle ahead of the main player, and players without
			// a vehicle are skipped without counting; two such players ahead make the main player
			// 3rd.
			int rank = 0;
			int prev_best_rank = 0;
			
			for(int i = 0; i < players.Length; ++i)
			{
				if(!players[i].vehicle_)
					continue;
				
				if(players[i].Quadrant == 0)
				{
					if(game_scene.gamemode_.type_ == GameModeTypes.COMPETITION_MODE)
						prev_best_rank = SingletonManager.SaveGame.CompetitionResult.BestRank;
					else if(game_scene.game_event_ != null)
						prev_best_rank = SingletonManager.SaveGame.GetRaceResult(game_scene.game_event_.id_).best_rank_;
					else
						prev_best_rank = 4;
						
					rank = SetMainPlayerResult(rank + 1, prev_best_rank);
					break;
				}
				else
				{
					rank++;
				}
			}

            // The result state change happens even when no quadrant-0 player with a vehicle was
            // found.
            OnResultsFinished();
		}
	}
	
	/// <summary>
	/// The success flag is not used: evaluation always follows, and the rank logic reads the upload
	/// state itself.
	/// </summary>
	private void uploadFinished(bool success)
	{
		StaticDbg.__LOG("upload finished");
		
		upload_abort_timer_ = 0.0f;
		evaluate_after_upload_ = true;
	}
	
	private void OnCancelAction()
	{
		StaticDbg.__LOG("OnCancelAction");
		
		upload_abort_timer_ = 0.0f;
		
		// A timed-out upload cancels both pushers and evaluates with whatever rank is available;
		// the CANCELLED state is accepted by SetMainPlayerResult.
		if(evaluation_state == State.UPLOAD_PENDING)
		{
			if(SingletonManager.CommunityManager.Upload != null)
				SingletonManager.CommunityManager.Upload.CancelUpload();
			
			if(SingletonManager.CommunityManager.ChallengeUpload != null)
				SingletonManager.CommunityManager.ChallengeUpload.CancelUpload();
			
			evaluateResult();
			msg_box_.Hide();
		}
		else if(evaluation_state == State.CREDENTIALS_SUBMISSION_PENDING)
		{
			OnInputDismissed();
		}
	}
	
	private void OnInputSubmit()
	{
		StaticDbg.__LOG("OnInputSubmit");
		
		// Nothing is submitted unless the message box checkbox is ticked.
		if(msg_box_.checkbox_.value)
		{
			CommunityManager comm_man = SingletonManager.CommunityManager;
			
			// Without a logged-in player, the submission is handled as dismissed and evaluation
			// goes on without an upload.
			if(comm_man.ComServiceState < CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
			{
				OnInputDismissed();
				return;
			}
			
			SaveGame save_game = SingletonManager.SaveGame;
			
			UILabel[] data_fields = msg_box_.input_fields_;
			
			string first_name = data_fields[0].text;
			string last_name = data_fields[1].text;
			string email = data_fields[2].text;
			string address = data_fields[3].text;
			string post_code = data_fields[4].text;
			string city = data_fields[5].text;
			string country = data_fields[6].text;
			// The three date fields are joined with "/" in input order, for example "1", "2" and
			// "1990" become "1/2/1990".
			string birthdate = data_fields[7].text + "/" + data_fields[8].text + "/" + data_fields[9].text;
			
			// The state is set before the coroutine starts, so the 30-second timeout below routes
			// through OnInputDismissed.
			evaluation_state = State.CREDENTIALS_SUBMISSION_PENDING;
			
			StartCoroutine(SingletonManager.ServerMessageController.UploadCredentials(
				save_game.CommunityID, save_game.Username, save_game.FacebookID, save_game.Nationality,
				first_name, last_name, birthdate, country, email, address, post_code, city, OnInputSent
			));
			
			upload_abort_timer_ = 30.0f;
			
			msg_box_.Show();
			msg_box_.InitLoadingMessage(Localization.Get("LB_UPLOADING_CREDENTIALS"), this);
		}
	}
	
	private void OnInputDismissed()
	{
		StaticDbg.__LOG("OnInputDismissed");
		
		OnInputSent(false);
	}
	
	private void OnInputSent(bool success)
	{
		StaticDbg.__LOG("OnInputSent " + success);
		
		if(success)
		{
			// A success is stored in the save game, so later competition races skip the
			// credentials form.
			SingletonManager.SaveGame.CompetitionResult.SentCredentials = true;
		}
		
		// A late answer after evaluation has finished only records success and changes nothing
		// else.
		if(evaluation_state == State.EVALUATION_DONE)
			return;
		
		evaluation_state = State.EVALUATION_PENDING;
		
		msg_box_.Hide();
		
		// The score is uploaded only when the credentials were sent successfully.
		startEvaluation(SingletonManager.GameScene.game_event_.mode_, success);
	}
	
	private void OnTermsConditions()
	{
		StaticDbg.__LOG("OnTermsConditions");
		
		Application.OpenURL(SingletonManager.GameInfo.CompetitionTerms);
	}
	
	private void evaluateAfterUpload()
	{
		// The flag is cleared first so that the deferred evaluation runs once.
		evaluate_after_upload_ = false;
		evaluateResult();
		
		if(evaluation_state == State.UPLOAD_PENDING)
			msg_box_.Hide();
	}
}
