/*
 * Runs the leaderboard screen as a game state. It shows either one fixed leaderboard passed in on
 * entry, or a series, cup, mode and track that the player steps through. Each selection change
 * goes through selectLeaderboard and getLeaderboardData. Cached results are shown at once;
 * otherwise a 0.5 s countdown in OnUpdate starts a coroutine download through the community
 * manager. The download callback only raises download_ready_, and the next OnUpdate reads the
 * results back and hands them to the UI with the player's own score placed. The friends/global
 * filter is shared state that decides both which results are downloaded and which are read back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Leaderboards : GameState
{
    public LeaderboardUI            ui_;
    public SharedTopMenu            top_menu_;

    /// <summary>
    /// Browse selection. These fields are not reset in OnEnter, so the screen reopens on the last
    /// series, cup, mode and track viewed.
    /// </summary>
    int current_series_;
    int current_cup_;
    GameModeTypes current_mode_;
    int current_track_;

    /// <summary>
    /// True when friends' scores are wanted instead of global ones; OnEnter resets it to global on
    /// every entry.
    /// </summary>
    bool download_friends_;

    /// <summary>
    /// Leaderboard id of the current selection, or -1 when the chosen track has no event, which
    /// makes startLeaderboardDownload do nothing.
    /// </summary>
    int current_lb_ = -1;
    /// <summary>
    /// Internal leaderboard name given on entry. Non-empty means fixed mode, where the mode-based
    /// name and the per-leaderboard sort field are not used.
    /// </summary>
    string fixed_lb_ = string.Empty;

    /// <summary>
    /// Set by the download callback and consumed by OnUpdate, so results are applied on the state's
    /// own update rather than inside the callback.
    /// </summary>
    bool download_ready_        = false;
    /// <summary>
    /// Seconds left before a download starts; 0 means none is pending.
    /// </summary>
    float download_lb_timer_    = 0.0f;

    /// <summary>
    /// Events for the current series, cup and mode; index current_track_ picks the event whose
    /// lb_id_ is shown.
    /// </summary>
    List<EventConfig> events_;
    string prev_state_ = string.Empty;

    private MenuSceneBase menuscene_;
    private CommunityManager com_mgr_;

    public override void OnLoad()
    {
    }

    public override void OnEnter(Hashtable info)
    {
        menuscene_ = SingletonManager.MenuScene;
        com_mgr_ = SingletonManager.CommunityManager;
        download_lb_timer_ = 0.0f;
        download_ready_ = false;
        download_friends_ = false;
        // Remembered so the back button returns to whichever state opened the leaderboards.
        prev_state_ = (string)info["PreviousState"];

        top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
        top_menu_.SetBackButton("LB_LEADERBOARD", this);
        // The first button needs a logged-in player; the second depends on the Facebook
        // connection.
        ui_.SetButtons(com_mgr_.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN, com_mgr_.IsConnectedToFacebook());
        ui_.ShowPanel(null);
        ui_.SetFilter(download_friends_);
        // Both keys select fixed mode. LBName is optional, and without it SetupLeaderboard gets an
        // empty name and shows the selection controls.
        if (info.ContainsKey("LBID") && info.ContainsKey("LBInternalName"))
        {
            current_lb_ = (int)info["LBID"];
            fixed_lb_ = (string)info["LBInternalName"];
            getLeaderboardData();
            ui_.SetupLeaderboard(info.ContainsKey("LBName") ? (string)info["LBName"] : string.Empty);
        }
        else
        {
            fixed_lb_ = string.Empty;
            // The event list is fetched only when none is held yet, so later entries reuse the
            // list from the previous visit.
            selectLeaderboard(events_ == null);
            ui_.SetupLeaderboard(string.Empty);
        }
    }

    public override void OnLeave()
    {
        // Unregisters downloadFinished from the community manager when the screen closes, while a
        // download may still be running.
        com_mgr_.RemoveLeaderboardCallback(downloadFinished);
        ui_.Hide();
    }

    public override void OnOverride()
    {
        ui_.Hide();
    }

    public override void OnResume(Hashtable info)
    {
        CommunityManager com_mgr = SingletonManager.CommunityManager;
        top_menu_.SetBackButton("LB_OPTIONS", this);
        ui_.SetButtons(com_mgr.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN, com_mgr.IsConnectedToFacebook());
        ui_.Show();
    }

    public override void OnUpdate()
    {
        // Is there data ready to be shown ???
        if (download_ready_)
        {
            // The show methods clear download_ready_, so each finished download is applied once.
            if (download_friends_)
            {
                showDownloadedFriends();
            }
            else
            {
                showDownloadedGlobal();
            }
        }

        // Nothing is pending.
        if (download_lb_timer_ <= 0.0f) { return; }

        download_lb_timer_ -= Time.deltaTime;
        // The download starts on the frame the countdown drops below zero; resetting to 0 stops it
        // from starting again.
        if (download_lb_timer_ < 0.0f)
        {
            download_lb_timer_ = 0.0f;
            startLeaderboardDownload();
        }
    }


    /// <summary>
    /// Lets the state manager wait while the panel is still animating.
    /// </summary>
    public override bool HasPendingTasks() { return ui_.AnimationActive(); }

    public override void OnGUIUpdate()
    {
        // If we want to draw something directly
    }

    private void OnExecuteBack()
    {
        ui_.HidePanel(false, null);
        SingletonManager.GameStateManager.changeState(prev_state_);
    }

    private void selectLeaderboard(bool update_events_list)
    {
        // Cancels any pending countdown. getLeaderboardData restarts it at 0.5 s when the new
        // selection isn't cached, so stepping quickly through selections only downloads one that
        // stays selected for half a second.
        download_lb_timer_ = 0.0f;

        if (update_events_list)
        {
            // Obtain all events
            events_ = menuscene_.GetEvents(current_series_, current_cup_, current_mode_);
        }

        if (events_ != null)
        {
            // Set Leaderboard data for new selection 
            current_lb_ = (current_track_ >= events_.Count ? -1 : events_[current_track_].lb_id_);
            getLeaderboardData();
        }
    }    

    private void getLeaderboardData()
    {
        // Cached results are shown at once without a download; otherwise the loading message is
        // shown and the countdown armed.
        if (com_mgr_.HasLeaderboardResults(current_lb_, download_friends_, true))
        {
            if (download_friends_)
            {
                showDownloadedFriends();
            }
            else
            {
                showDownloadedGlobal();
            }
        }
        else
        {
            download_lb_timer_ = 0.5f;
            ui_.ShowLoading(current_mode_);
        }

        // Runs on both paths so the filter labels match the new selection.
        setupUI();
    }

    private void startLeaderboardDownload()
    {
        // No leaderboard for this selection, so nothing is downloaded and the loading message
        // stays.
        if(current_lb_ < 0) { return; }

        ComponentSingleton<ExternalTextureManager>.Instance.ClearTextures(false, false);
        // Show no entries when there's no internet connection
		if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // No reachable
            downloadFinished(false);
        }
        else
        {
            // Download
            bool sort_lowest_best = true;
            // The fixed name wins. Otherwise the name comes from the mode, and modes outside the
            // switch leave it empty.
            string internal_lb_name = string.Empty;
            if (fixed_lb_ != string.Empty)
            {
                internal_lb_name = fixed_lb_;
            }
            else
            {
                switch (current_mode_)
                {
				case GameModeTypes.LADDER_RACE:
				case GameModeTypes.ENDURANCE:
                        internal_lb_name = "CupRace";
                        break;

                    case GameModeTypes.ELIMINATION:
                        internal_lb_name = "Elimination";
                        // Elimination ranks by distance, so higher scores are better; the other
                        // modes keep lowest-best times.
                        sort_lowest_best = false;
                        break;

                    case GameModeTypes.TIME_ATTACK_FRIENDS:
                        internal_lb_name = "Rivals";
                        break;
                }
            }

            LeaderboardDataLoader.DownloadDescription download_description = new LeaderboardDataLoader.DownloadDescription(current_lb_, internal_lb_name, string.Empty, SingletonManager.SaveGame.CommunityID);
            // Only browse mode sorts on a per-leaderboard field, e.g. id 12 gives lb_12_.
            if (fixed_lb_ == string.Empty) { download_description.field_to_sort_ = "lb_" + current_lb_.ToString() + "_"; }
            download_description.sort_lowest_best_ = sort_lowest_best;
            // Both coroutines report through downloadFinished, which OnUpdate then picks up.
            if (download_friends_)
            {
                StartCoroutine(com_mgr_.DownloadFriendsScore(download_description, true, downloadFinished));
            }
            else
            {
                StartCoroutine(com_mgr_.DownloadGlobalScore(download_description, 0, downloadFinished));
            }
        }
    }

    private void setupUI()
    {
        // Also covers fixed mode entered before any events were fetched; the filter labels are
        // then left unchanged.
        if (events_ == null || current_track_ >= events_.Count) { return; }

        // Names become localization keys by prefix, e.g. a series name X becomes SERIES_X.
        string series_str = Localization.Get("SERIES_" + menuscene_.GetSeriesName(current_series_));
        string cup_str = Localization.Get("CUP_" + menuscene_.GetCupName(current_series_, current_cup_));
        string mode_str = Localization.Get(current_mode_.ToString());
        string track_str = Localization.Get(events_[current_track_].TrackName);

        ui_.SetSettingFilters(series_str, cup_str, mode_str, track_str);
    }

    private void downloadFinished(bool success)
    {
        StaticDbg.__LOG("downloadFinished " + success);
        // Only flags readiness, whether or not it succeeded. The show methods read whatever
        // results the community manager holds.
        download_ready_ = true;
    }

    private void showDownloadedGlobal()
    {
        StaticDbg.__LOG("showDownloadedGlobal");
        download_ready_ = false;
        List<LeaderboardScore> scores = com_mgr_.GetLeaderboardResults(current_lb_, false);
        LeaderboardScore own_score = com_mgr_.GetOwnLeaderboardResult(current_lb_);
        SetLeaderboardData(scores, own_score, false);
    }

    private void showDownloadedFriends()
    {
        StaticDbg.__LOG("showDownloadedFriends");
        download_ready_ = false;
        List<LeaderboardScore> scores = com_mgr_.GetLeaderboardResults(current_lb_, true);
        LeaderboardScore own_score = com_mgr_.GetOwnLeaderboardResult(current_lb_);
        SetLeaderboardData(scores, own_score, true);
    }

    private void SetLeaderboardData(List<LeaderboardScore> scores, LeaderboardScore own_score, bool friend_scores)
    {
        // Matches the sort direction used in startLeaderboardDownload: elimination scores rank
        // highest first.
        bool sort_lowest_best = current_mode_ != GameModeTypes.ELIMINATION;

        if (scores == null) { scores = new List<LeaderboardScore>(); }
        // The starting value points one past the last row, which tells the UI to append the
        // player's own row after the list.
        int own_entry = (scores.Count > 0 && own_score != null) ? scores.Count : -1;
        string own_guid = SingletonManager.SaveGame.CommunityID;
        // With no downloaded rows, the own score becomes the only row. own_entry stays -1, so the
        // UI finds that row by user id.
        if (scores.Count <= 0 && own_score != null)
        {
            scores.Add(own_score);
        }
        else if (own_score != null)
        {
            // Finds where the own score belongs: the first row it beats. Example with times 50,
            // 60, 70 and own 55: i = 0 fails, i = 1 passes, so own_entry = 1. If no row is beaten,
            // own_entry keeps the last index where the player's own row was seen, or the append
            // position.
            for (int i = 0; i < scores.Count; i++)
            {
                if (scores[i].UserID == own_guid) { own_entry = i; }
                if (((sort_lowest_best) && (own_score.Score < scores[i].Score)) || ((!sort_lowest_best) && (own_score.Score > scores[i].Score)))
                {
                    // If the row just before is the player's own, point at it instead so the
                    // player isn't listed twice. E.g. with an own row at index 1 holding 55 and
                    // own score 55, the loop stops at i = 2 and gives 1.
                    if (i > 0 && scores[i - 1].UserID == own_guid)
                        own_entry = i - 1;
                    else
                        own_entry = i;
                    break;
                }
            }
        }

        ui_.ShowLeaderboardData(scores, current_mode_, own_entry, own_score, friend_scores);
    }

    public void OnSeriesNext()
    {
        // Wraps around the series list in both directions.
        if (current_series_ >= menuscene_.SeriesGroups.Length - 1)
        {
            current_series_ = 0;
        }
        else
        {
            current_series_++;
        }

        current_track_ = 0;
        selectLeaderboard(true);
    }

    public void OnSeriesPrev()
    {
        if (current_series_ <= 0)
        {
            current_series_ = menuscene_.SeriesGroups.Length - 1;
        }
        else
        {
            current_series_--;
        }

        current_track_ = 0;
        selectLeaderboard(true);
    }

    public void OnCupNext()
    {
        // Cups cycle through indices 0 to 2.
        if (current_cup_ >= 2) { current_cup_ = 0; } else { current_cup_++; }
        current_track_ = 0;
        selectLeaderboard(true);
    }

    public void OnCupPrev()
    {
        if (current_cup_ <= 0) { current_cup_ = 2; } else { current_cup_--; }
        current_track_ = 0;
        selectLeaderboard(true);
    }

    public void OnModeNext()
    {
        // Cycles ladder race, elimination, rivals. A mode outside these three is left unchanged,
        // though the track still resets.
        switch (current_mode_)
        {
		case GameModeTypes.LADDER_RACE:
                current_mode_ = GameModeTypes.ELIMINATION;
                break;

            case GameModeTypes.ELIMINATION:
                current_mode_ = GameModeTypes.TIME_ATTACK_FRIENDS;
                break;

		case GameModeTypes.TIME_ATTACK_FRIENDS:
			current_mode_ = GameModeTypes.LADDER_RACE;
                break;
        }

        current_track_ = 0;
        selectLeaderboard(true);
    }

    public void OnModePrev()
    {
        switch (current_mode_)
        {
		case GameModeTypes.LADDER_RACE:
                current_mode_ = GameModeTypes.TIME_ATTACK_FRIENDS;
                break;

            case GameModeTypes.ELIMINATION:
			current_mode_ = GameModeTypes.LADDER_RACE;
                break;

		case GameModeTypes.TIME_ATTACK_FRIENDS:
			current_mode_ = GameModeTypes.ELIMINATION;
                break;
        }

        current_track_ = 0;
        selectLeaderboard(true);
    }

    public void OnTrackNext()
    {
        // Wraps to the first track after the last; with no event list the track stays at 0.
        if (events_ != null && current_track_ < events_.Count - 1)
        {
            current_track_++;
        }
        else
        {
            current_track_ = 0;
        }

        // Refetches events only if none are held.
        selectLeaderboard(events_ == null);
    }

    public void OnTrackPrev()
    {
        if (events_ == null)
        {
            current_track_ = 0;
        }
        else if (current_track_ == 0)
        {
            // Wraps from the first track to the last.
            current_track_ = events_.Count - 1;
        }
        else
        {
            current_track_--;
        }

        selectLeaderboard(events_ == null);
    }

    public void OnFilterPressed()
    {
        download_friends_ = !download_friends_;
        ui_.SetFilter(download_friends_);

        // Fixed mode reloads the same leaderboard id. Browse mode goes through the selection path,
        // which also cancels a pending countdown.
        if (fixed_lb_ != string.Empty)
        {
            getLeaderboardData();
        }
        else
        {
            selectLeaderboard(events_ == null);
        }
    }

    public void OnInviteFriends()
    {
        com_mgr_.Facebook.ShowInviteFriends();
    }
}
