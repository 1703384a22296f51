/*
 * Runs the post-race rewards screen as a state machine that steps through rank or challenge
 * payouts, daily challenge progress and XP gain. OnEnter credits the race result to the save data
 * and shows the first panel. After that, progress comes from two callbacks: animationFinished,
 * called when a panel finishes animating, and OnRewardsFinished, the public continue action. Both
 * switch on current_state_, so the enum order shows the intended path from RANK_REWARD_INIT or
 * PLAYER_CHALLENGE_REWARD_INIT through to REWARDS_COMPLETED. Cash and premium are written to
 * SaveGame before their counters animate, so each counter starts at the stored value minus the
 * reward.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Rewards : GameState
{
    /// <summary>
    /// Phases of the screen. evaluateResult picks the rank path or the player-challenge path, and
    /// both then lead into DAILY_CHALLENGE_REWARD (or straight to XP), XP_REWARD_INIT,
    /// XP_REWARD_PREMIUM and finally REWARDS_COMPLETED.
    /// </summary>
    private enum RewardStates
    {
        RANK_REWARD_INIT,
        RANK_REWARD_ANIM_DONE,
        XP_REWARD_INIT,
        XP_REWARD_PREMIUM,
        DAILY_CHALLENGE_REWARD,
        PLAYER_CHALLENGE_REWARD_INIT,
        PLAYER_CHALLENGE_REWARD_ANIM_DONE,
        REWARDS_COMPLETED,
    }

    /// <summary>
    /// XP bar segments built by evaluateXPGain, one per level span crossed by each XP source,
    /// played back in order by XPFinished.
    /// </summary>
    private List<XPGain> xp_gains_ = new List<XPGain>();

    private RewardStates current_state_;

    /// <summary>
    /// Player level before XP is added. Together with end_lvl_ it gives the number of levels
    /// gained, which drives premium payouts and car unlock checks.
    /// </summary>
    private int start_lvl_;
    private int end_lvl_;
    /// <summary>
    /// Index of the XP segment currently shown. It is -1 before the XP phase, 0 once evaluateXPGain
    /// runs, and is set to xp_gains_.Count when the XP phase is skipped or finished so XPFinished
    /// stops advancing.
    /// </summary>
    private int shown_xp_gain_ = -1;
    /// <summary>
    /// Time.time when at least one daily challenge completed, else 0. It lets OnRewardsFinished
    /// absorb one early continue press during the 2-second completion animation.
    /// </summary>
    private float reward_start_time_;
    
    /// <summary>
    /// Leaderboard id passed in through the "ClearLB" entry of OnEnter's info. Its cached results
    /// are removed on leave only when the id is positive.
    /// </summary>
    private int clear_lb_id_ = -1;

    /// <summary>
    /// True when this time challenge is the player's first created challenge. In that case
    /// cash_won_ is credited and animated as premium instead of cash.
    /// </summary>
    private bool challenge_diamond_reward_;

    private RewardsUI ui_;
    private UpcomingCarReward car_reward_;
    private LevelSystem levelsys_;

    private List<LeaderboardScore> lb_scores_;

    /// <summary>
    /// constructor
    /// </summary>
    public Rewards()
    {
    }

    public override void OnLoad()
    {
    }

    public override void OnEnter(Hashtable info)
    {
        // Rank path is the default. setChallengeInfo, called from evaluateResult below, overrides
        // this state for time challenges.
        current_state_ = RewardStates.RANK_REWARD_INIT;

        shown_xp_gain_ = -1;
        clear_lb_id_ = info.ContainsKey("ClearLB") ? (int)info["ClearLB"] : -1;
        reward_start_time_ = 0.0f;

        ui_ = SingletonManager.GameScene.rewards_ui_;

        car_reward_ = SingletonManager.GameInfo.upcoming_car_reward_;
        levelsys_ = SingletonManager.GameScene.gameconfig_.levelsys_;

        // Must run after ui_, car_reward_ and levelsys_ are assigned, because it initialises and
        // shows the UI and credits the result.
        evaluateResult();

        SingletonManager.SoundTools.setIsRewardScreen(true);
    }

    public override void OnLeave()
    {
        var game_save = SingletonManager.SaveGame;

        // Leaving the screen consumes one charge of each of the three power-up types.
        game_save.usePowerUpCharge((int)PowerUpCards.POWERUP_TYPES.BOMB);
        game_save.usePowerUpCharge((int)PowerUpCards.POWERUP_TYPES.BOOST);
        game_save.usePowerUpCharge((int)PowerUpCards.POWERUP_TYPES.MAGNET);

        leaveRewardsState();
    }

    public override void OnOverride()
    {
        ui_.Hide();
    }

    public override void OnResume(Hashtable info)
    {
        SaveGame game_save = SingletonManager.SaveGame;
        ui_.SetPlayerStats(game_save.current_cash_, game_save.current_premium_);
        ui_.Show();
    }

    public override void OnUpdate()
    {        
        // Reasserted every frame, not only in OnEnter, so the sound system keeps treating this as
        // the reward screen.
        SingletonManager.SoundTools.setIsRewardScreen(true);
    }

    public override bool HasPendingTasks()
    {
        return false;
    }

    public override void OnGUIUpdate()
    {
    }
    
    /// <summary>
    /// Continue handler. Depending on the phase it either skips a running animation or advances to
    /// the next phase. Several phases need two presses: the first finishes the animation and the
    /// second moves on.
    /// </summary>
    public void OnRewardsFinished()
    {
        var game_scene = SingletonManager.GameScene;
        var savedata = SingletonManager.SaveGame;

        switch (current_state_)
        {
            case RewardStates.RANK_REWARD_ANIM_DONE:
                // The first press while rank animations still run only skips them. A later press
                // moves on to daily challenges.
                if (ui_.rank_rewards_.RewardDone)
                {
                    evaluateDailyChallenges();
                }
                else
                    ui_.rank_rewards_.SkipRewardAnims();
                break;

            case RewardStates.PLAYER_CHALLENGE_REWARD_ANIM_DONE:
                evaluateDailyChallenges();
                break;

            case RewardStates.XP_REWARD_INIT:
                if (ui_.xp_rewards_.RewardDone)
                {
                    current_state_ = RewardStates.XP_REWARD_PREMIUM;
                    // Levels gained this race. For example, 3 to 5 gives 2.
                    int num_levels = this.end_lvl_ - this.start_lvl_;

                    // Marks every segment as shown so a late XPFinished callback does nothing.
                    shown_xp_gain_ = this.xp_gains_.Count;

                    SingletonManager.SoundTools.stopFixedAudioSource(SoundTools.menuAudioSource_ENUM.COUNT_XP);

                    if (num_levels > 0)
                    {
                        int premium_gain = num_levels * game_scene.gameconfig_.premium_per_levelup_;
                        ui_.ShowLevelUpReward(end_lvl_, premium_gain, null);

                        // The counter starts from the balance before the bonus, so the coroutine
                        // is started before current_premium_ is increased. For example, 2 levels
                        // at a premium_per_levelup_ of 5 counts from the old balance up by 10.
                        StartCoroutine(ui_.AddPremium(savedata.current_premium_, premium_gain, 0.6f));
                        savedata.current_premium_ += premium_gain;

                    }
                    else
                        OnRewardsFinished();
                }
                else
                {
                    // Skip path: stops the bar animation and snaps the bar straight to the final
                    // level and its fill percent.
                    bool level_up = end_lvl_ - start_lvl_ > 0;
                    ui_.xp_rewards_.SetXPFinished();
                    ui_.xp_rewards_.XPBarStopped(level_up);
                    ui_.xp_rewards_.xp_bar_.Init(end_lvl_, savedata.current_xp_, levelsys_.GetPercentToNextLevel(savedata.current_playerlvl_, savedata.current_xp_));

                    if (level_up && car_reward_ != null)
                    {
                        // The unlock price is re-read at the new level. A price of 0 or below
                        // hides the unlock button, and the price label is still updated.
                        int unlock_cost = car_reward_.GetUnlockCosts(end_lvl_);
                        if (unlock_cost <= 0)
                            ui_.xp_rewards_.ShowUnlockButton(false);

                        ui_.xp_rewards_.UpdateUpcomingCarPrice(unlock_cost);
                    }
                }
                break;

            case RewardStates.XP_REWARD_PREMIUM:
                savedata.PlayerStats.SetValue("LevelsReached", savedata.current_playerlvl_);

                // A car is unlockable once the level stored by evaluateXPGain reaches the reward's
                // required level.
                bool can_unlock_car = car_reward_ != null && savedata.current_playerlvl_ >= car_reward_.required_level_;
                // The XP panel is re-shown only when levels were gained but no car reward is shown
                // in its place.
                bool restore_xp_ui = !can_unlock_car && end_lvl_ - start_lvl_ > 0;

                if (can_unlock_car)
                    showCarReward(car_reward_);
                else
                    finishRewards(restore_xp_ui);

                break;

            case RewardStates.DAILY_CHALLENGE_REWARD:
                // A press within 2 seconds of challenge completion only clears the timer, so the
                // next press advances. After 2 seconds, or with no completion, the first press
                // goes to XP.
                if (reward_start_time_ > 0.0f && Time.time - reward_start_time_ < 2.0f)
                    reward_start_time_ = 0.0f;
                else
                    evaluateXPGain();
                break;

            case RewardStates.REWARDS_COMPLETED:
                // Second pass after finishRewards re-showed the XP panel. Because the state is now
                // REWARDS_COMPLETED, this exits the screen.
                finishRewards(false);
                break;
        }
    }

    /// <summary>
    /// Shared teardown, used both by OnLeave and by finishRewards before executeExit.
    /// </summary>
    private void leaveRewardsState()
    {
        SingletonManager.JukeboxPlayer.stopMusicDucking();

        if (SingletonManager.ControllerManager)
            SingletonManager.ControllerManager.unregisterAllControllers();

        if (SingletonManager.CommunityManager)
        {
            // Detaches showFriendsInfo, which connectFinished may have registered for a
            // friends-score download, so it doesn't run after leaving.
            SingletonManager.CommunityManager.RemoveLeaderboardCallback(new CommunityManager.TaskFinishCallback(this.showFriendsInfo));

            if (clear_lb_id_ > 0)
                SingletonManager.CommunityManager.RemoveLeaderboardResults(clear_lb_id_);
        }
        // Persists all currency, XP and challenge changes made while on this screen.
        ComponentSingleton<ManagedSaveData>.Instance.Save();

        ui_.Hide();
    }

    private void finishRewards(bool show_xp_ui_again)
    {
        SingletonManager.CommunityManager.ClearLoginCallback();

        // Exits at once unless the XP panel should be re-shown. A second call once the state is
        // REWARDS_COMPLETED always exits.
        if (show_xp_ui_again == false || current_state_ == RewardStates.REWARDS_COMPLETED)
        {
            leaveRewardsState();
            SingletonManager.GameScene.executeExit();
        }
        else
        {
            current_state_ = RewardStates.REWARDS_COMPLETED;
            // The upcoming car is advertised only while unlocking it still costs something at the
            // new level.
            var has_upcoming_car = car_reward_ != null && car_reward_.GetUnlockCosts(end_lvl_) > 0;
            ui_.ReShowXPReward(has_upcoming_car);
        }
    }

    /// <summary>
    /// Credits the race result and picks the first panel. Collected premium is always added.
    /// cash_won_ goes to cash, except for a first-created time challenge, where it goes to premium.
    /// </summary>
    private void evaluateResult()
    {
        StaticDbg.__LOG("evaluating Rewards");

        LastResult result = SingletonManager.GameInfo.last_result_;
        SaveGame savedata = SingletonManager.SaveGame;
        EventConfig game_event = SingletonManager.GameScene.game_event_;

        savedata.current_premium_ += result.premium_collected_;

        ui_.SetPlayerStats(savedata.current_cash_, savedata.current_premium_);
        ui_.Init(this);
        ui_.Show();

        // A null game_event_ counts as a normal race and takes the rank path.
        bool challenge_mode = game_event != null && game_event.mode_ == GameModeTypes.TIME_CHALLENGE;
        if (challenge_mode)
        {
            // The diamond reward requires that the player has never created a challenge and that
            // the upcoming challenge is flagged new_challenge_.
            challenge_diamond_reward_ = (savedata.has_created_challenge_ == false &&
                SingletonManager.GameInfo.UpcomingChallenge != null &&
                SingletonManager.GameInfo.UpcomingChallenge.new_challenge_);

            setChallengeInfo(result, savedata);

            if (challenge_diamond_reward_ == true)
            {
                savedata.current_premium_ += result.cash_won_;
                // Set after crediting so that only the first created challenge pays in premium.
                savedata.has_created_challenge_ = true;
            }
            else
                savedata.current_cash_ += result.cash_won_;
        }
        else
        {
            setRankRewardInfo(game_event, result);
            savedata.current_cash_ += result.cash_won_;

            // Local time attack with at least one friend offers to turn the run into a challenge.
            // The payout shown is the first-time reward if no challenge was created yet, otherwise
            // the standard reward.
            if (game_event != null && game_event.mode_ == GameModeTypes.TIME_ATTACK_LOCAL &&
               SingletonManager.CommunityManager.all_friends_.Count > 0)
            {
                var first_challenge_creation = (savedata.has_created_challenge_ == false);
                var challenge_money_reward = (first_challenge_creation) ?
                    SingletonManager.GameConfig.challengemode_.firsttime_reward_ :
                    SingletonManager.GameConfig.challengemode_.std_reward_;
                ui_.rank_rewards_.ShowChallengeCreator(first_challenge_creation, challenge_money_reward);
            }
        }
    }

    /// <summary>
    /// Chooses the ranking list for the rank panel. A logged-in player with a leaderboard sees
    /// friends' scores. An event without a leaderboard (lb_id_ below 0) shows the in-race ranking.
    /// A leaderboard without login only sets the friends header, which connectFinished can fill in
    /// later.
    /// </summary>
    private void setRankRewardInfo(EventConfig selected_event, LastResult result)
    {
        var comm_service_state = SingletonManager.CommunityManager.ComServiceState;
        bool logged_in = comm_service_state == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN;

        ui_.SetRankReward(result, logged_in);
        // animationFinished is the callback that moves RANK_REWARD_INIT to RANK_REWARD_ANIM_DONE.
        ui_.rank_rewards_.ShowPanel(animationFinished);

        if (selected_event != null)
        {
            if (logged_in && selected_event.lb_id_ >= 0)
            {
                showFriendsInfo(true);
            }
            else if (selected_event.lb_id_ < 0)
            {
                showRankingInfo(selected_event.mode_);
            }
            else
            {
                ui_.rank_rewards_.RankingType = RewardsLbItem.RankingTypes.FRIENDS;
                ui_.rank_rewards_.SetRankingHeader(Localization.Get(selected_event.mode_ == GameModeTypes.COMPETITION_MODE ? "LB_IG_COMPETITION_RANKING" : "LB_IG_FRIENDS_RANKING"));
            }
        }
    }

    /// <summary>
    /// Sets up the time-challenge result panel and decides whether messaging the opponent is
    /// offered.
    /// </summary>
    private void setChallengeInfo(LastResult result, SaveGame savedata)
    {
        current_state_ = RewardStates.PLAYER_CHALLENGE_REWARD_INIT;

        bool show_facebook_icon = false;
        var challenge_info = SingletonManager.GameInfo.UpcomingChallenge;
        if (challenge_info != null)
        {
            var comm_manager = SingletonManager.CommunityManager;
            var config = SingletonManager.GameScene.gameconfig_;

            // The opponent is the challengee. If the challengee is not a known friend and is the
            // local player, the challenger is the opponent instead.
            Friend player_info = comm_manager.GetFriendInfo(challenge_info.challengee_);
            if (player_info == null && savedata.CommunityID == challenge_info.challengee_)
                player_info = comm_manager.GetFriendInfo(challenge_info.challenger_);

            if (player_info != null && config != null)
            {
                if (comm_manager.IsConnectedToFacebook() && player_info.FacebookID != string.Empty &&
                    config.player_msgs_type_ == GameConfig.PlayerMessagesType.USE_FB_MESSAGES)
                {
                    // Social messaging needs a connected account and a non-empty social ID for the
                    // opponent.
                    show_facebook_icon = true;
                }
                else
                if (config.player_msgs_type_ == GameConfig.PlayerMessagesType.USE_PARSE_PUSH ||
                    config.player_msgs_type_ == GameConfig.PlayerMessagesType.USE_RB_PUSH)
                {
                    // Push messaging still enables the send option, but the social icon object is
                    // hidden because push doesn't use it.
                    show_facebook_icon = true;
                    NGUITools.SetActive(ui_.challenge_rewards_.fb_icon_, false);
                }
            }
        }

        // A rank of 1 means the challenge was won.
        ui_.SetChallengeReward(result.rank_ == 1, result.cash_won_, show_facebook_icon, challenge_info, savedata);
        ui_.challenge_rewards_.ShowPanel(animationFinished);
    }

    /// <summary>
    /// Fills up to three ranking slots from the cached friends leaderboard, with the player placed
    /// among them. Scores are in milliseconds for timed modes and in distance for ELIMINATION. The
    /// success argument is not read.
    /// </summary>
    private void showFriendsInfo(bool success)
    {
        var savedata = SingletonManager.SaveGame;
        var comm_manager = SingletonManager.CommunityManager;
        var current_event = SingletonManager.GameScene.game_event_;

        if (current_event == null)
            return;

        var current_event_mode = current_event.mode_;

        ui_.rank_rewards_.RankingType = RewardsLbItem.RankingTypes.FRIENDS;
        ui_.rank_rewards_.SetRankingHeader(Localization.Get(current_event_mode == GameModeTypes.COMPETITION_MODE ? "LB_IG_COMPETITION_RANKING" : "LB_IG_FRIENDS_RANKING"));

        // Best local time in seconds, taken from the competition record or from this event's race
        // record.
        float local_final_score = current_event ? (
            current_event_mode == GameModeTypes.COMPETITION_MODE ?
                savedata.CompetitionResult.BestOverall :
                savedata.GetRaceResult(current_event.id_).best_overall_
            ) : SingletonManager.GameInfo.last_result_.score_;

        if (current_event_mode == GameModeTypes.COMPETITION_MODE &&
            comm_manager.Upload != null)
        {
            // Uploaded competition scores are in milliseconds. Dividing by 1000 lets a smaller
            // positive uploaded time replace the local one. For example, 81234 becomes 81.234 s.
            float uploaded = comm_manager.Upload.UserScore / 1000.0f;
            if (uploaded > 0.0f && uploaded < local_final_score)
                local_final_score = uploaded;
        }

        // ELIMINATION keeps the distance as is. Timed modes convert seconds to milliseconds to
        // match leaderboard Score values.
        var user_score = (current_event_mode == GameModeTypes.ELIMINATION ?
            local_final_score : local_final_score * 1000.0f);

        string user_score_text = getScoreString(current_event_mode, user_score);
        // The second argument is true for every mode except COMPETITION_MODE.
        var scores = comm_manager.GetLeaderboardResults(current_event.lb_id_, (current_event_mode != GameModeTypes.COMPETITION_MODE));

        var current_user_id = savedata.CommunityID;
        if (scores != null && current_user_id != string.Empty)
        {
            // Only the first entry with the player's own ID is removed, so the player is not shown
            // twice next to their own local row.
            for (int t = 0; t < scores.Count; t++)
            {
                if (scores[t] != null && scores[t].UserID == current_user_id)
                {
                    scores.RemoveAt(t);
                    break;
                }
            }
        }
        var sc = scores == null ? 0 : scores.Count;

        if (sc <= 0 || current_event == null)
        {
            // With no other scores, the player takes slot 0 at rank 1.
            ui_.rank_rewards_.SetUserRankingInfo(0, 1, savedata.Username, user_score_text, savedata.FacebookID);
        }
        else
        {
            //find rank and show slots
            int slot_index = 0;
            bool slot_found = false;
            LeaderboardScore next_score = null;
            for (int i = 0; i < sc; i++)
            {
                if (scores[i] == null)
                    continue;
                bool found_higher_sc;

                // ELIMINATION ranks greater distance higher. Every other mode ranks the shorter
                // time higher. found_higher_sc marks the first entry the player beats.
                if (current_event_mode == GameModeTypes.ELIMINATION)
                    found_higher_sc = user_score > scores[i].Score;
                else
                    found_higher_sc = user_score < scores[i].Score;

                if (found_higher_sc)
                {
                    int show_rank = -1;
                    // One entry above the player is shown when there is one. For example, times
                    // 40000, 50000, 60000 and a player at 45000 match at i=1. That fills slot 0
                    // with rank 1 (scores[0]), slot 1 with the player at rank 2, and slot 2 with
                    // rank 3 (scores[1]).
                    if (i > 0)
                    {
                        next_score = scores[i - 1];
                        if (next_score == null)
                            continue;

                        // Competition mode uses the server rank. Other modes use the list
                        // position, which equals the rank of entry i-1 because i is zero-based.
                        show_rank = (current_event_mode == GameModeTypes.COMPETITION_MODE) ? next_score.Rank : i;
                        ui_.rank_rewards_.SetFriendRankingInfo(slot_index, false, show_rank, next_score.Username, getScoreString(current_event_mode, next_score.Score), next_score.FBUserID);
                        slot_index++;
                    }
                    // If nothing is shown above, the player is rank 1. Otherwise the player sits
                    // one rank below the entry shown above.
                    show_rank = (show_rank <= 0 ? 1 : show_rank + 1);
                    ui_.rank_rewards_.SetUserRankingInfo(slot_index, show_rank, savedata.Username, user_score_text, savedata.FacebookID);
                    slot_index++;

                    // Fills the remaining slots, up to index 2, with the entries the player beat,
                    // ranked consecutively after the player.
                    for (var j = i; j < sc; j++)
                    {
                        if (slot_index >= 3)
                            break;
                        next_score = scores[j];
                        if (next_score == null)
                            continue;
                        ui_.rank_rewards_.SetFriendRankingInfo(slot_index, false, show_rank + (j - i) + 1, next_score.Username, getScoreString(current_event_mode, next_score.Score), next_score.FBUserID);
                        slot_index++;
                    }
                    slot_found = true;
                    break;
                }
            }

            //if user rank was not found two slots left, display lowest results
            if (!slot_found && slot_index < 3)
            {
                // When the player beats nobody, the last two entries are shown in slots 0 and 1
                // and the player goes last. For example, with 5 scores, slots show ranks 4 and 5
                // and the player gets rank 6.
                int display_start_rank = (sc - 2 + slot_index);
                if (display_start_rank < 0)
                    display_start_rank = 0;

                for (int i = display_start_rank; i < sc; i++)
                {
                    if (slot_index >= 2)
                        break;

                    next_score = scores[i];
                    if (next_score == null)
                        continue;
                    ui_.rank_rewards_.SetFriendRankingInfo(slot_index, false, (current_event_mode == GameModeTypes.COMPETITION_MODE) ? next_score.Rank : (i + 1), next_score.Username, getScoreString(current_event_mode, next_score.Score), next_score.FBUserID);
                    slot_index++;
                }

                var show_rank = sc + 1;
                // In competition mode, a worse race rank from the last result overrides the
                // computed position.
                if (current_event_mode == GameModeTypes.COMPETITION_MODE && SingletonManager.GameInfo.last_result_.rank_ > show_rank)
                    show_rank = SingletonManager.GameInfo.last_result_.rank_;

                ui_.rank_rewards_.SetUserRankingInfo(slot_index, show_rank, savedata.Username, user_score_text, savedata.FacebookID);
            }
        }
    }

    /// <summary>
    /// In-race ranking for events without a leaderboard, built from the race's players after
    /// sorting.
    /// </summary>
    private void showRankingInfo(GameModeTypes mode_type)
    {
        ui_.rank_rewards_.RankingType = RewardsLbItem.RankingTypes.INGAME;
        ui_.rank_rewards_.SetRankingHeader(Localization.Get("LB_RWD_RANKING"));

        Player[] p = SingletonManager.PlayerManager.getPlayers();

        if (p.Length >= 1 && p[0] != null)
        {
            // sort
            Array.Sort(p);

            for (int i = 0; i < p.Length; i++)
            {
                if (p[i] == null || p[i].vehicle_ == null)
                    continue;
                // Local time attack ranks by best lap, other modes by result time. A time of 0 or
                // below shows as dashes.
                var my_time = (mode_type == GameModeTypes.TIME_ATTACK_LOCAL ? p[i].BestLapTime : p[i].ResultTime);
                var user_score = (my_time > 0 ? Utils.ConvertTimeString(my_time, Utils.TimeType.MIN_SEC_MS_3DIGITS) : "-:--:--");

                // quadrant_ 0 is drawn as the local player's row, every other player as a friend
                // row.
                if (p[i].quadrant_ == 0)
                    ui_.rank_rewards_.SetUserRankingInfo(i, i + 1, p[i].name, user_score, p[i].PlayerPicture);
                else
                {
                    ui_.rank_rewards_.SetFriendRankingInfo(i, false, i + 1, p[i].name, user_score, p[i].PlayerPicture);
                    // Players without a picture but with an attached profile get their picture
                    // loaded by profile id.
                    if (p[i].PlayerPicture == string.Empty && p[i].attached_profile_ != null)
                        ui_.rank_rewards_.LoadRankingPicture(i, p[i].attached_profile_.id_.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Credits XP and precomputes the bar animation. Each XP source is split at every level
    /// boundary it crosses, so a level-up can be shown per segment.
    /// </summary>
    private void evaluateXPGain()
    {
        current_state_ = RewardStates.XP_REWARD_INIT;
        shown_xp_gain_ = 0;

        var savedata = SingletonManager.SaveGame;
        start_lvl_ = savedata.current_playerlvl_;

        var gained_xp = SingletonManager.GameInfo.last_result_.GetTotalXPWon();
        var possible_xp_gains = SingletonManager.GameInfo.last_result_.xp_won_;

        int gains_left_lvl;
        int perc_filled;
        int start_lvl = start_lvl_;
        var current_xp = savedata.current_xp_;
        float start_perc = levelsys_.GetPercentToNextLevel(savedata.current_playerlvl_, savedata.current_xp_);

        ui_.SetXPInfo(start_lvl_, current_xp, start_perc, animationFinished);

        int gain_xp;
        int total_amount;
        int lvlamount;
        float end_perc;

        // Sources with no positive XP are skipped and produce no segment.
        foreach (var xp_gain in possible_xp_gains)
        {
            gain_xp = xp_gain.Value;

            if (gain_xp <= 0)
                continue;

            do
            {
                // The capacity of the current level's bar, and the XP threshold at which that
                // level starts.
                total_amount = levelsys_.GetXPNeededForLevel(start_lvl + 1, true);
                lvlamount = levelsys_.GetXPNeededForLevel(start_lvl, false);
                gains_left_lvl = (current_xp - lvlamount);
                // The segment fills either the whole gain or only up to the end of the bar. For
                // example, a capacity of 100 with 60 already filled and a gain of 70 gives a first
                // segment of 40 (end 1.0), a level-up, and the remaining 30 in the next level.
                perc_filled = gains_left_lvl + gain_xp < total_amount ? gain_xp : total_amount - gains_left_lvl;
                end_perc = (float)(gains_left_lvl + perc_filled) / (float)total_amount;

                xp_gains_.Add(new XPGain(start_lvl, current_xp, xp_gain.Value, perc_filled, start_perc, end_perc, xp_gain.Key));

                current_xp += perc_filled;
                start_perc = end_perc;

                gain_xp -= perc_filled;
                if (end_perc >= 1.0f)
                {
                    // A full bar starts the next segment at 0% of the following level.
                    start_perc = 0.0f;
                    start_lvl++;
                }

            } while (gain_xp > 0);
        }

        // The total from GetTotalXPWon is added in one step, and the level is then derived from
        // total XP rather than from the segment loop.
        savedata.current_xp_ += gained_xp;

        end_lvl_ = levelsys_.GetCurrentPlayerLevel(savedata.current_xp_);

        // The level never drops on this screen.
        if (end_lvl_ < start_lvl_)
            end_lvl_ = start_lvl_;

        savedata.current_playerlvl_ = end_lvl_;

        if (car_reward_ == null)
        {
            ui_.xp_rewards_.HideCarReward();
        }
        else
        {
            // The unlock button appears only while the car still costs something at the starting
            // level.
            var unlock_costs = car_reward_.GetUnlockCosts(start_lvl_);
            if (unlock_costs > 0)
                ui_.xp_rewards_.ShowUnlockButton(true);

            ui_.xp_rewards_.SetUpcomingReward(car_reward_, unlock_costs);
        }

        ComponentSingleton<Platform>.Instance.submitScore("XP_LEADERBOARD_ID_PLACEHOLDER", savedata.current_xp_);
    }

    /// <summary>
    /// Adds this race's session stats to the matching daily challenges and shows the ones
    /// completed. Falls through to XP when no challenge is selected or none made progress.
    /// </summary>
    private void evaluateDailyChallenges()
    {
        var game_info = SingletonManager.GameInfo;
        var savedata = SingletonManager.SaveGame;

        if (game_info.SelectedChallenges == null || game_info.SelectedChallenges.Length <= 0)
        {
            evaluateXPGain();
            return;
        }
        current_state_ = RewardStates.DAILY_CHALLENGE_REWARD;

        var selected_challenges = game_info.SelectedChallenges;
        var session_stats = savedata.SessionStats;
        var completed_selected_challenges = new List<int>();

        var player_stats = savedata.CurrentDailys;
        var still_active = false;
        for (int i = 0; i < selected_challenges.Length; i++)
        {
            // A session stat of 0 or below means no progress on that challenge this race.
            var status = session_stats.GetValue(selected_challenges[i].statname_);
            if (status <= 0)
                continue;

            for (int j = 0; j < player_stats.Count; j++)
            {
                if (player_stats[j].id_ == selected_challenges[i].id_)
                {
                    still_active = true;
                    player_stats[j].status_ += status;

                    // Progress is clamped to the requirement, and the challenge id is recorded for
                    // the completion animation.
                    if (player_stats[j].status_ >= selected_challenges[i].requirement_)
                    {
                        completed_selected_challenges.Add(selected_challenges[i].id_);
                        player_stats[j].status_ = selected_challenges[i].requirement_;
                    }
                    break;
                }
            }
        }

        // The timer only starts when at least one challenge completed, so the
        // DAILY_CHALLENGE_REWARD guard applies just then.
        reward_start_time_ = completed_selected_challenges.Count > 0 ? Time.time : 0.0f;

        if (still_active == false)
        {
            evaluateXPGain();
            return;
        }

        ui_.ShowDailyChallengeReward(selected_challenges, savedata);

        // Completed challenges are staggered 2 seconds apart. Card j animates at j*2 s and its
        // reward counters at 1.2+j*2 s. For example, the second completion counts at 3.2 s.
        for (int j = 0; j < completed_selected_challenges.Count; j++)
        {
            for (int i = 0; i < selected_challenges.Length; i++)
            {
                if (selected_challenges[i].id_ != completed_selected_challenges[j])
                    continue;

                ui_.daily_challenge_reward_.cards_[i].SetCompleted(true, j * 2.0f);
                savedata.CompleteDailyChallenge(selected_challenges[i]);

                var cash_reward = selected_challenges[i].GetCashReward();
                var premium_reward = selected_challenges[i].GetPremiumReward();

                // Counters start at the stored balance minus the reward and count up by the
                // reward.
                if (cash_reward > 0)
                    StartCoroutine(ui_.AddCash(savedata.current_cash_ - cash_reward, cash_reward, 1.2f + j * 2.0f));
                if (premium_reward > 0)
                    StartCoroutine(ui_.AddPremium(savedata.current_premium_ - premium_reward, premium_reward, 1.2f + j * 2.0f));

                break;
            }
        }
    }

    /// <summary>
    /// Advances the XP animation to the next segment after one finishes. After the last segment it
    /// updates the car unlock price and marks the XP display done.
    /// </summary>
    private void XPFinished()
    {
        // Ignored after the XP phase has been skipped or completed.
        if (current_state_ == RewardStates.XP_REWARD_PREMIUM || shown_xp_gain_ >= xp_gains_.Count)
            return;

        bool level_up = xp_gains_[shown_xp_gain_].end_perc_ >= 1.0f;

        ui_.xp_rewards_.XPBarStopped(level_up);

        shown_xp_gain_++;
        if (xp_gains_ != null && shown_xp_gain_ < xp_gains_.Count)
        {
            // A segment that ended in a level-up gets a longer pause (0.4 s instead of 0.2 s)
            // before the next segment.
            ui_.ShowXPGain(xp_gains_[shown_xp_gain_], level_up ? 0.4f : 0.2f, gameObject);
        }
        else
        {
            // Car price and button are refreshed only if a level was gained.
            if (start_lvl_ != end_lvl_ && car_reward_ != null)
            {
                var unlock_cost = car_reward_.GetUnlockCosts(end_lvl_);
                if (unlock_cost <= 0)
                    ui_.xp_rewards_.ShowUnlockButton(false);
                else
                    ui_.xp_rewards_.UpdateUpcomingCarPrice(unlock_cost);
            }

            ui_.xp_rewards_.SetXPFinished();
        }
    }

    private void showCarReward(UpcomingCarReward car_reward)
    {
        current_state_ = RewardStates.REWARDS_COMPLETED;
        ui_.ShowCarReward(car_reward);
    }

    /// <summary>
    /// Panel-animation callback. It moves each INIT state to its counting phase, or starts the XP
    /// bar.
    /// </summary>
    private void animationFinished()
    {
        var savedata = SingletonManager.SaveGame;
        switch (current_state_)
        {
            case RewardStates.RANK_REWARD_INIT:
                current_state_ = RewardStates.RANK_REWARD_ANIM_DONE;
                ui_.rank_rewards_.StartRewardAnims();

                var rank_money = SingletonManager.GameInfo.last_result_.cash_won_;

                // Cash was already added in evaluateResult, so the counter runs from the balance
                // before the race up to the current balance.
                StartCoroutine(ui_.AddCash(savedata.current_cash_ - rank_money, rank_money,
                        ui_.rank_rewards_.cash_delay_));
                break;

            case RewardStates.PLAYER_CHALLENGE_REWARD_INIT:
                current_state_ = RewardStates.PLAYER_CHALLENGE_REWARD_ANIM_DONE;
                var challenge_money = SingletonManager.GameInfo.last_result_.cash_won_;
                // Counts premium or cash, matching where evaluateResult credited cash_won_.
                if (challenge_diamond_reward_ == true)
                {
                    StartCoroutine(ui_.AddPremium(savedata.current_premium_ - challenge_money,
                        challenge_money, ui_.challenge_rewards_.RewardCountingDelay));
                }
                else
                {
                    StartCoroutine(ui_.AddCash(savedata.current_cash_ - challenge_money, challenge_money, ui_.challenge_rewards_.RewardCountingDelay));
                }
                break;

            case RewardStates.XP_REWARD_INIT:
                if (xp_gains_.Count <= 0)
                    evaluateXPGain();
                // A default XPGain guarantees that index 0 exists even when no XP was earned.
                if (xp_gains_.Count <= 0)
                    xp_gains_.Add(new XPGain());
                ui_.ShowXPGain(xp_gains_[0], 0.0f, gameObject);
                break;
        }
    }

    private void OnConnectToCommunity()
    {
        StaticDbg.__LOG("OnConnectToCommunity: " + SingletonManager.CommunityManager.ComServiceState);
        // The UI is hidden while connecting and shown again in connectFinished.
        SingletonManager.CommunityManager.ConnectToCommunity(new CommunityManager.TaskFinishCallback(this.connectFinished));
        ui_.Hide();
    }

    private void connectFinished(bool logged_in)
    {
        ui_.Show();
        StaticDbg.__LOG("finished connection attempt - now logged in: " + logged_in);
        // Acts only on a successful login while the rank panel is done animating. Every other
        // result just restores the UI.
        if (current_state_ != RewardStates.RANK_REWARD_ANIM_DONE || logged_in == false)
        {
            return;
        }

        NGUITools.SetActive(ui_.rank_rewards_.connect_bt_, false);

        var current_event = SingletonManager.GameScene.game_event_;
        if (current_event.lb_id_ < 0)
        {
            showFriendsInfo(false);
        }
        else
        {
            StaticDbg.__LOG("loadLeaderboardData");

            string lb_rank_path = string.Empty;
            bool sort_lowest_best = true;

            // Leaderboard path per mode. ELIMINATION sorts the highest score first. Modes not
            // listed here keep an empty path.
            switch (current_event.mode_)
            {
                case GameModeTypes.TUTORIAL:
                    lb_rank_path = "Tutorial";
                    break;

                case GameModeTypes.LADDER_RACE:
                case GameModeTypes.ENDURANCE:
                    lb_rank_path = "CupRace";
                    break;

                case GameModeTypes.ELIMINATION:
                    lb_rank_path = "Elimination";
                    sort_lowest_best = false;
                    break;

                case GameModeTypes.TIME_ATTACK_FRIENDS:
                    lb_rank_path = "Rivals";
                    break;
            }

            LeaderboardDataLoader.DownloadDescription description = new LeaderboardDataLoader.DownloadDescription(current_event.lb_id_, lb_rank_path, string.Empty, SingletonManager.SaveGame.CommunityID);
            // For example, lb_id_ 7 sorts on "lb_7_".
            description.field_to_sort_ = "lb_" + current_event.lb_id_.ToString() + "_";
            description.sort_lowest_best_ = sort_lowest_best;
            // showFriendsInfo fills the ranking when the download finishes. leaveRewardsState
            // removes this callback.
            StartCoroutine(SingletonManager.CommunityManager.DownloadFriendsScore(description, false, new CommunityManager.TaskFinishCallback(this.showFriendsInfo)));
        }
    }

    /// <summary>
    /// Buys the upcoming car with premium. If the purchase fails, the store opens instead.
    /// </summary>
    private void OnRewardUnlocked()
    {
        if (car_reward_ == null)
            return;

        var savedata = SingletonManager.SaveGame;
        var costs = car_reward_.GetUnlockCosts(end_lvl_);
        // An unlock is always charged at least 1.
        if (costs <= 0)
            costs = 1;

        if (savedata.unlockVehicle(car_reward_.id_, costs))
        {
            // The level is read before the car reward is shown and is passed to telemetry.
            var current_lvl = levelsys_.GetCurrentPlayerLevel(savedata.current_xp_);
            SingletonManager.GameInfo.unlocked_vehicle_ = car_reward_.id_;

            SingletonManager.SoundTools.stopFixedAudioSource(SoundTools.menuAudioSource_ENUM.COUNT_XP);
            SingletonManager.SoundTools.playSoundOneShot("level_up_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false);

            // Counts down from the balance before the purchase by the cost, ending at the current
            // stored balance.
            StartCoroutine(ui_.AddPremium(savedata.current_premium_ + costs, -costs, 0.1f));
            setCarUnlockedTelemetry(current_lvl, car_reward_);
            showCarReward(car_reward_);
        }
        else
            SingletonManager.GameScene.executeStore();
    }

    private string getScoreString(GameModeTypes mode, float score)
    {
        // ELIMINATION shows a rounded distance with a unit. Timed modes convert milliseconds to a
        // time string. For example, 83456 shows 83.456 s.
        return
            mode == GameModeTypes.ELIMINATION ? Mathf.RoundToInt(score).ToString() + " " + Localization.Get("LB_IG_DISTANCEMEASURE") :
            Utils.ConvertTimeString(score / 1000.0f, Utils.TimeType.MIN_SEC_MS_3DIGITS);
    }

    private void setCarUnlockedTelemetry(int current_lvl, UpcomingCarReward vehicle)
    {
        if (vehicle == null)
            return;

        TelemetryUtils.SetVehicleUnlockedTelemetry(current_lvl, vehicle.car_name_, vehicle.category_name_, "Bought_RewardsScreen", true);
    }

    //---------------------------------------------------------------------------------------------------------
    // show message
    //---------------------------------------------------------------------------------------------------------
    public void OnShowMessageInputBox()
    {
        // The rewards UI is hidden while the message box is open, and OnMessageDismissed restores
        // it.
        IngameMessageBox msg_box = SingletonManager.GameScene.msg_box_;

        ui_.Hide();
        msg_box.Show();
        msg_box.InitInputMessage(Localization.Get("LB_ENTER_MESSAGE"), this);
    }

    public void OnSendMessage()
    {
        GameSceneBase scene_ = SingletonManager.GameScene;
        CommunityManager comm_manager = SingletonManager.CommunityManager;

        IngameMessageBox msg_box = scene_.msg_box_;
        GameConfig game_config = scene_.gameconfig_;

        // The message text is read from entry 3 of the message box's text list.
        string input = msg_box.msgs_[3].text;

        StaticDbg.__LOG("OnSendMessage " + input);

        ChallengeUploadDescription challenge_info = SingletonManager.GameInfo.UpcomingChallenge;
        if (challenge_info != null)
        {
            // Same opponent lookup as setChallengeInfo: the challengee, or the challenger when the
            // local player is the challengee.
            Friend player_info = comm_manager.GetFriendInfo(challenge_info.challengee_);
            if (player_info == null && SingletonManager.SaveGame.CommunityID == challenge_info.challengee_)
                player_info = comm_manager.GetFriendInfo(challenge_info.challenger_);

            if (player_info != null && game_config != null)
            {
                // Sending follows the configured channel. Social messages need a social ID, and
                // push channels address the opponent's community ID.
                switch (game_config.player_msgs_type_)
                {
                    case GameConfig.PlayerMessagesType.USE_FB_MESSAGES:
                        if (player_info.FacebookID != string.Empty)
                            comm_manager.Facebook.SendMessageToPlayer(Localization.Get("LB_NEWCHALLENGE"), input, player_info.FacebookID, OnMessageSent);
                        else
                            OnMessageSent(false);
                        break;

                    case GameConfig.PlayerMessagesType.USE_PARSE_PUSH:
                        comm_manager.StartCoroutine(sendParseMessageToPlayer(Localization.Get("LB_NEWCHALLENGE"), input, player_info.CommunityID));
                        break;

                    case GameConfig.PlayerMessagesType.USE_RB_PUSH:
                        comm_manager.StartCoroutine(SingletonManager.ServerMessageController.SendPushMessage(Localization.Get("LB_NEWCHALLENGE"), input, player_info.CommunityID, OnMessageSent));
                        break;

                    default:
                        OnMessageSent(false);
                        break;
                }
            }
            else
            {
                ui_.DisableSendMessageButton();
            }
        }
        else
        {
            ui_.DisableSendMessageButton();
        }

        // The box closes right after the send is started. The result arrives later through
        // OnMessageSent.
        OnMessageDismissed();
    }

    private System.Collections.IEnumerator sendParseMessageToPlayer(string header, string msg, string player_id)
    {
        StaticDbg.__LOG("sendParseMessageToPlayer " + msg + " to " + player_id);

        var push_params = new Dictionary<string, object>();
        push_params["username"] = SingletonManager.SaveGame.Username;
        push_params["header"] = header;
        push_params["message"] = msg;
        push_params["target"] = player_id;

        // The request runs as a Task. The coroutine polls it once per frame so Unity's main loop
        // isn't blocked.
        System.Threading.Tasks.Task<IDictionary<string, object>> push_t = Parse.ParseCloud.CallFunctionAsync<IDictionary<string, object>>("sendMessageToPlayer", push_params);

        while (!push_t.IsCompleted)
        {
            yield return null;
        }

        OnMessageSent(true);

        if (push_t.IsFaulted)
        {
            StaticDbg.__LOG("Couldn't send push message. Ex: " + push_t.Exception.ToString());
            yield break;
        }
    }

    public void OnMessageDismissed()
    {
        IngameMessageBox msg_box = SingletonManager.GameScene.msg_box_;

        msg_box.Hide();
        ui_.Show();
    }

    /// <summary>
    /// Results that arrive after the challenge phases are ignored. A successful send disables the
    /// button so the same message isn't sent twice.
    /// </summary>
    private void OnMessageSent(bool success)
    {
        if (current_state_ != RewardStates.PLAYER_CHALLENGE_REWARD_INIT &&
            current_state_ != RewardStates.PLAYER_CHALLENGE_REWARD_ANIM_DONE)
        {
            return;
        }

        StaticDbg.__LOG("OnMessageSent " + success);
        if (success)
        {
            ui_.DisableSendMessageButton();
        }
    }
}
