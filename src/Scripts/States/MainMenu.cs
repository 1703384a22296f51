/*
 * Drives the main menu game state. On entry it sets up a new career if needed, fills the series
 * buttons, shows the menu and top bar, and reconciles the stored competition records with the menu
 * scene's current competition event. Button handlers switch to another named state through the
 * game state manager. For community features, a handler first starts a login and hides the menu
 * until the login callback shows it again. Competition ranks arrive asynchronously: a download
 * coroutine is started, pending_lb_id_ records which leaderboard to read back, and userDataLoaded
 * or setCompetitionResult then fetch the own score from the community manager. Each menu slide-in
 * ends by calling checkAuthentication, which syncs achievements when authentication succeeds.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class MainMenu : GameState
{
    public MainMenuUI ui_ = null;
    public SharedTopMenu top_menu_ = null;
    public CompetitionOverview competition_ = null;
    public EventTypeDescription[] events_ = null;

    private bool login_pending_ = false;

    private bool first_enter_ = true;

    /// <summary>
    /// Leaderboard id of the last requested score download; both download callbacks read the own
    /// score under this id. It is -1 when nothing was requested, and it is reset on enter and
    /// leave.
    /// </summary>
    private int pending_lb_id_ = -1;

    public MainMenu() 
    {
    }

    public override void OnLoad()
    {
    }

    /// <summary>
    /// Order matters here. Career and competition checks run before the UI is shown, so showUI
    /// works on initialised save data. FillEventSeries runs before showUI, so UpdateNotifications
    /// walks the freshly built series buttons.
    /// </summary>
    public override void OnEnter(Hashtable info)
    {
        checkCareerStatus();
        checkCompetitionActiv();

        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        login_pending_ = false;
        pending_lb_id_ = -1;

        ui_.FillEventSeries(menu_scene.SeriesGroups);

        showUI();

        first_enter_ = false;

        setButtonInfos();

        menu_scene.InitTopMenu();
        top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITHOUT_BACK_BUTTON, null);
        top_menu_.Show();

        // The store is only asked to check pending consumables when a store manager instance
        // exists.
        if (InAppStoreManager.Instance != null)
            InAppStoreManager.Instance.CheckPendingConsumables(true);
    }

    /// <summary>
    /// Unregisters both score-download callbacks from the community manager and clears the pending
    /// id, so a later entry starts without a pending download.
    /// </summary>
    public override void OnLeave()
    {
        login_pending_ = false;
        pending_lb_id_ = -1;
        SingletonManager.CommunityManager.RemoveLeaderboardCallback(userDataLoaded);
        SingletonManager.CommunityManager.RemoveLeaderboardCallback(setCompetitionResult);

        ui_.Hide();
    }

    public override void OnOverride()
    {
        ui_.Hide();
    }

    /// <summary>
    /// Makes the menu visible again; the series panel is reactivated and slid in only when its
    /// parent object is inactive.
    /// </summary>
    public override void OnResume(Hashtable info)
    {
        ui_.Show();

        if (!ui_.IsRaceSeriesActive())
        {
            ui_.ShowRaceSeries(true);
            ui_.StartMenuAnim(true, null);
        }

        top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITHOUT_BACK_BUTTON, null);        
    }

    public override void OnUpdate()
    {

    }

    /// <summary>
    /// Reports pending work while any of the menu panel tweens is still animating.
    /// </summary>
    public override bool HasPendingTasks()
    {
        return ui_.IsMenuAnimActive();
    }

    public override void OnGUIUpdate()
    {
    }

    public void OnCareerSelected()
    {
        SingletonManager.GameStateManager.changeState("ModeSelection");
    }

    /// <summary>
    /// Makes every vehicle selectable in the menu scene, then slides the menu out before switching
    /// to the garage state.
    /// </summary>
    public void OnGarageSelected()
    {
        SingletonManager.MenuScene.SetAllVehiclesSelectable();

        ui_.StartMenuAnim(false, null);
        SingletonManager.GameStateManager.changeState("Garage");
    }

    public void OnTrackEditorSelected()
    {
        Application.LoadLevel("EditorSceneBase");
    }

    /// <summary>
    /// Relies on enum order: any service state below PLAYER_LOGGED_IN starts a community connect
    /// and hides the menu. loginStateChanged shows it again, and this handler returns without
    /// switching states.
    /// </summary>
    public void OnChallengeModeSelected()
    {
        CommunityManager com_man = SingletonManager.CommunityManager;

        if (com_man.ComServiceState < CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
        {
            com_man.ConnectToCommunity(loginStateChanged);
            ui_.Hide();
            return;
        }

        ui_.StartMenuAnim(false, null);
        SingletonManager.GameStateManager.changeState("ChallengeMode");        
    }

    /// <summary>
    /// Uses the same login gate as challenge mode. With no competition event it does nothing. With
    /// an inactive event it only reshows the series panel and slides the menu in, instead of
    /// entering the competition state.
    /// </summary>
    public void OnCompetitionSelected()
    {
        CommunityManager com_man = SingletonManager.CommunityManager;

        if (com_man.ComServiceState < CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
        {
            com_man.ConnectToCommunity(loginStateChanged);
            ui_.Hide();
            return;
        }

        CompetitionEvent comp_event = SingletonManager.MenuScene.competition_event_;
        if (comp_event == null)
            return;

        if (!comp_event.IsCurrentlyActive())
        {
            ui_.ShowRaceSeries(true);
            ui_.StartMenuAnim(true, null);
            return;
        }
        
        SingletonManager.GameStateManager.changeState("CompetitionState");        
    }

    /// <summary>
    /// Shows the menu hidden by the login gate whether or not the login worked; only a success is
    /// passed on to the menu scene.
    /// </summary>
    private void loginStateChanged(bool success)
    {
        ui_.Show();

        if (!success)
            return;

        StaticDbg.__LOG("MainMenu - user logged in successfully");

        SingletonManager.MenuScene.LoginStateChanged(true);
    }

    /// <summary>
    /// The clicked button's object name was set to its group name in FillEventSeries, so that name
    /// is matched against the scene's series groups to find the index to select; a name without a
    /// match does nothing. Clicks are ignored while a message box is open. While the tutorial is
    /// up, any click completes the tutorial and goes to group 0 instead.
    /// </summary>
    public void OnModeSelected(GameObject obj)
    {        
        if (top_menu_.IsMessageBoxActive())
            return;

        if (top_menu_.IsTutorialActive()) {
            OnTutorialAccepted();
            return;
        }

        string group_name = obj.name;

        for (int i = 0; i < SingletonManager.MenuScene.SeriesGroups.Length; i++)
        {
            if (SingletonManager.MenuScene.SeriesGroups[i].group_name_ == group_name)
            {
                SingletonManager.MenuScene.SelectSeriesGroup(i);
                goToCup();            
                break;
            }
        }
    }

    /// <summary>
    /// Hides any tutorial, slides the menu out and opens cup selection for the series group
    /// selected beforehand.
    /// </summary>
    private void goToCup()
    {
        top_menu_.HideTutorial();

        ui_.StartMenuAnim(false, null);
        SingletonManager.GameStateManager.changeState("CupSelection");        
    }

    public void OnLeaderboardSelected()
    {
        if (top_menu_.IsMessageBoxActive())
            return;

        SaveGame save_data = SingletonManager.SaveGame;
        // Sends ranking-menu telemetry with the player level and the NumFriends stat before the
        // state switch.
        TelemetryUtils.SetRankingsMenuOpened(save_data.current_playerlvl_, save_data.PlayerStats.GetValue("NumFriends"));

        SingletonManager.GameStateManager.changeState("Leaderboards");
    }

    public void OnOptionsSelected()
    {
        if (top_menu_.IsMessageBoxActive())
            return;

        SingletonManager.GameStateManager.changeState("Options");
    }

    // callbacks for competition failed to load
    private void OnMessageAccepted()
    {
        // Retries the competition selection, which repeats the login and activity checks, then
        // hides the message box.
        OnCompetitionSelected();
        top_menu_.message_box_.HidePanel(null);
    }

    private void OnMessageDismissed()
    {
        // The series panel is reshown only in OnMessageHidden, so the slide-in, and the
        // authentication that follows it, waits until the message box has finished hiding.
        top_menu_.message_box_.HidePanel(OnMessageHidden);
    }
    
    private void OnMessageHidden()
    {
        ui_.ShowRaceSeries(true);
        ui_.StartMenuAnim(true, checkAuthentication);
    }

    /// <summary>
    /// Pays out LastCompetition's prizes at most once, guarded by ClaimedReward. The top menu is
    /// given the old balance and the prize before the saved balance is raised. If the event is over
    /// and the current record shares the leaderboard name, that record is marked claimed as well.
    /// Objectives are checked and the save is written. The menu reappears after the prize box
    /// hides, even when nothing was paid.
    /// </summary>
    public void OnClaimCompetitionReward()
    {
        SaveGame save_data = SingletonManager.SaveGame;
        CompetitionResult completion = save_data.LastCompetition;

        if (!completion.ClaimedReward)
        {
            completion.ClaimedReward = true;

            if (completion.CashPrize > 0)
            {
                top_menu_.AddCash(save_data.current_cash_, completion.CashPrize);
                save_data.current_cash_ += completion.CashPrize;
            }

            if (completion.PremiumPrize > 0)
            {
                top_menu_.AddPremium(save_data.current_premium_, completion.PremiumPrize);
                save_data.current_premium_ += completion.PremiumPrize;
            }

            CompetitionEvent compet_event = SingletonManager.MenuScene.competition_event_;
            if (!compet_event.IsCurrentlyActive() && completion.LeaderboardName == save_data.CompetitionResult.LeaderboardName)
            {
                save_data.CompetitionResult.ClaimedReward = true;
            }

            SingletonManager.MenuScene.CheckObjectives(true);
            ManagedSaveData.Instance.Save();
        }

        top_menu_.prize_reward_box_.HidePanel(ui_.Show);
    }

    /// <summary>
    /// Counts the waiting challenges using the configured re-challenge day limit and shows the
    /// count on the challenge badge.
    /// </summary>
    public void CheckChallenges()
    {
        GameConfig cfig = SingletonManager.MenuScene.gameconfig_;
        int num_challenges = SingletonManager.CommunityManager.GetNumWaitingChallenges(cfig.challengemode_.days_until_rechallenge_);
        ui_.SetChallengeInfo(num_challenges);
    }

    /// <summary>
    /// Runs on every entry. Premium of 10000 or more turns telemetry off, and already reached
    /// events are reported once, guarded by set_achieved_flurry_events_. Only for a save without a
    /// started career does it mark the career started, set HadFreeRecharge, mark five tutorial
    /// screens as shown and send the career-start telemetry. It returns true only in that case.
    /// </summary>
    private bool checkCareerStatus()
    {
        SaveGame savedata = SingletonManager.SaveGame;

        if (savedata.current_premium_ >= 10000)
            savedata.TelemetryDisabled = true;

        if (!savedata.set_achieved_flurry_events_)
        {
            setAlreadyAchievedFlurryEvents(savedata);
        }

        if (savedata.StartedCareer)
            return false;

        if (Application.isEditor) {
            savedata.FacebookID = "4"; // editor
        }

        savedata.StartedCareer = true;
        savedata.HadFreeRecharge = true;
        savedata.setTutorialScreenShown(TutorialScreens.BATTERY_ICON_INTRODUCTION);
        savedata.setTutorialScreenShown(TutorialScreens.BATTERY_RECHARGE_INTRODUCTION);
        savedata.setTutorialScreenShown(TutorialScreens.BRAKE_ASSIST_TRIAL);
        savedata.setTutorialScreenShown(TutorialScreens.QUICK_RECOVERY_TRIAL);
        savedata.setTutorialScreenShown(TutorialScreens.RAMMBOCK_TRIAL);

        TelemetryUtils.SetInitCareerTelemetry();
        return true;
    }

    /// <summary>
    /// Sets the guard flag first, then sends a career step for each event id from 1 to 13 whose
    /// best overall result is positive. If any of ids 10, 11 or 12 has a result, one RivalsPlayed
    /// step follows the loop. For example, results for ids 2 and 11 send CompletedEvent_2,
    /// CompletedEvent_11 and RivalsPlayed.
    /// </summary>
    private void setAlreadyAchievedFlurryEvents(SaveGame savedata)
    {
        savedata.set_achieved_flurry_events_ = true;
        bool reached_friend_event = false;
        for( int event_id = 1; event_id < 14; event_id++ )
        {
            if (savedata.GetRaceResult(event_id).best_overall_ > 0.0f)
            {
                TelemetryUtils.SetCareerStep("CompletedEvent_" + event_id.ToString());
                if (!reached_friend_event && event_id > 9 && event_id < 13)
                {
                    reached_friend_event = true;
                }
            }
        }
        if (reached_friend_event)
            TelemetryUtils.SetCareerStep("RivalsPlayed");
    }

    /// <summary>
    /// Players who have not seen the main menu introduction get the tutorial path, which skips the
    /// competition check. On both paths StartMenuAnim runs with checkAuthentication as its end
    /// callback.
    /// </summary>
    private void showUI()
    {
        ui_.Show();
        top_menu_.Show();

        bool welcome_screen_shown = SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.MAIN_MENU_INTRODUCTION);
        if (!welcome_screen_shown)
        {
            showTutorialUI();
        }
        else
        {
            checkCompetitionStatus();
        }

        ui_.UpdateNotifications();
        CheckChallenges();

        // A content request for the main_menu placement is sent on every show.
        Upsight.sendContentRequest("main_menu", false, true, null);
    }

    /// <summary>
    /// Points the tutorial marker at the first series button and shows the main-menu tutorial
    /// message on its start button. modes_[0] must exist, which FillEventSeries keeps because it
    /// never destroys index 0.
    /// </summary>
    private void showTutorialUI()
    {
        if (!SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.MAIN_MENU_INTRODUCTION))
        {
            top_menu_.tutorial_ui_.SetTutorialMarker(ui_.enter_series_tut_marker_, ui_.modes_[0].gameObject);
            SingletonManager.MenuScene.ShowTutorialMessage(0, Localization.Get("LB_MENUTUT_MAIN"), ui_.modes_[0].start_bt_);
        }
        ui_.StartMenuAnim(true, checkAuthentication);
    }

    /// <summary>
    /// The event is dereferenced without a null check, so the menu scene must always provide a
    /// competition event here.
    /// </summary>
    private void checkCompetitionActiv()
    {
        CompetitionEvent comp_event = SingletonManager.MenuScene.competition_event_;

        if (!comp_event.IsCurrentlyActive()) {
            ui_.DeactivateCompetition();
        }
    }

    /// <summary>
    /// CompetitionResult is the record for the competition being played; LastCompetition holds the
    /// one whose reward may still be claimed. For an inactive event, a current record matching the
    /// event is backed up once it differs from LastCompetition, and an ended, unclaimed
    /// LastCompetition has its rank downloaded. For an active event with a new leaderboard name,
    /// the old record is backed up and checked, and a new one is started. Otherwise the own rank is
    /// fetched if the player has a positive best time.
    /// </summary>
    private void checkCompetitionStatus()
    {
        SaveGame save_data = SingletonManager.SaveGame;
        CompetitionResult curr_completion = save_data.CompetitionResult;

        CompetitionResult last_completion = save_data.LastCompetition;
        CompetitionEvent comp_event = SingletonManager.MenuScene.competition_event_;

        if (!comp_event.IsCurrentlyActive())
        {
            if (last_completion.LeaderboardName != comp_event.LeaderboardName && curr_completion.LeaderboardName == comp_event.LeaderboardName)
            {
                save_data.BackupCompetitionResult(curr_completion);
                last_completion = save_data.LastCompetition;
                ManagedSaveData.Instance.Save();
            }

            // The end time is compared against UTC or local time, whichever the record says it
            // stored.
            DateTime cmp_time = last_completion.UsesUTCTime ? DateTime.UtcNow : DateTime.Now;
            if (!last_completion.ClaimedReward && cmp_time > last_completion.CompetitionEnd)
            {
                checkCompetitionResult(last_completion);
            }

            ui_.DeactivateCompetition();
            ui_.StartMenuAnim(true, checkAuthentication);
            return;
        }

        bool new_competition = curr_completion.LeaderboardName != comp_event.LeaderboardName;
        if (new_competition)
        {
            // The cached images are deleted before SetCompetitionInfo runs, so it cannot load the
            // previous event's small image from storage.
            clearStoredCompetitionData();
        }

        ui_.SetCompetitionInfo(comp_event);

        if (new_competition)
        {
            // The outgoing record's reward is checked before the current record is reset for the
            // new event.
            save_data.BackupCompetitionResult(curr_completion);
            last_completion = save_data.LastCompetition;

            checkCompetitionResult(last_completion);

            curr_completion.StartNewCompetition(comp_event);
            ManagedSaveData.Instance.Save();

            ui_.StartMenuAnim(true, checkAuthentication);
        }
        else
        {
            ui_.StartMenuAnim(true, checkAuthentication);
            
            if (curr_completion.BestOverall > 0.0f)
            {
                // A score already held by the community manager is used directly. Otherwise a
                // download is started, but only while the player is logged in.
                LeaderboardScore own_result = SingletonManager.CommunityManager.GetOwnLeaderboardResult(comp_event.lb_id_);
                if (own_result != null)
                    setOwnCompetitionRank(own_result, false);
                else
                    if (SingletonManager.CommunityManager.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
                    {
                        pending_lb_id_ = comp_event.lb_id_;
                        LeaderboardDataLoader.DownloadDescription download_description = new LeaderboardDataLoader.DownloadDescription(pending_lb_id_, comp_event.LeaderboardName, string.Empty, SingletonManager.SaveGame.CommunityID);
                        StartCoroutine(SingletonManager.CommunityManager.DownloadUserScore(download_description, userDataLoaded));
                    }
            }
        }
    }

    /// <summary>
    /// Reads the score back under pending_lb_id_ and passes true, so it is also added to the global
    /// leaderboard results.
    /// </summary>
    private void userDataLoaded(bool success)
    {
        if (!success)
            return;
        setOwnCompetitionRank(SingletonManager.CommunityManager.GetOwnLeaderboardResult(pending_lb_id_), true);
    }

    /// <summary>
    /// Deletes both stored competition images from persistent storage; missing files are skipped.
    /// </summary>
    private void clearStoredCompetitionData()
    {
        if (File.Exists(Application.persistentDataPath + "/" + "CompetitionBig.png"))
            File.Delete(Application.persistentDataPath + "/" + "CompetitionBig.png");

        if (File.Exists(Application.persistentDataPath + "/" + "CompetitionSmall.png"))
            File.Delete(Application.persistentDataPath + "/" + "CompetitionSmall.png");
    }

    /// <summary>
    /// Keeps the best, meaning lowest, rank in BestRank, and any stored value of 0 or less is
    /// replaced. For example, best 5 and new 3 stores 3, while best 5 and new 8 keeps 5. The label
    /// itself only shows positive ranks.
    /// </summary>
    private void setOwnCompetitionRank(LeaderboardScore score, bool add_to_lb)
    {
        if (SingletonManager.MenuScene.competition_event_ == null || score == null)
            return;

        if (add_to_lb && SingletonManager.MenuScene.competition_event_ != null)
            SingletonManager.CommunityManager.AddGlobalLeaderboardResults(SingletonManager.MenuScene.competition_event_.lb_id_, -1, null, score);

        int rank = score.Rank;
        int best_rank = SingletonManager.SaveGame.CompetitionResult.BestRank;

        StaticDbg.__LOG("user rank found " + rank);
        if (best_rank <= 0 || rank < best_rank)
        {
            SingletonManager.SaveGame.CompetitionResult.BestRank = rank;
        }
        ui_.SetCompetitionRank(rank);
    }

    /// <summary>
    /// Records with a negative leaderboard id or an already claimed reward are skipped; otherwise
    /// their own score is downloaded into setCompetitionResult.
    /// </summary>
    private void checkCompetitionResult(CompetitionResult last_competition)
    {
        if (last_competition.LeaderboardID < 0 || last_competition.ClaimedReward)
            return;

        StaticDbg.__LOG("checking last competition");
        pending_lb_id_ = last_competition.LeaderboardID;
        LeaderboardDataLoader.DownloadDescription download_description = new LeaderboardDataLoader.DownloadDescription(pending_lb_id_, last_competition.LeaderboardName, string.Empty, SingletonManager.SaveGame.CommunityID);
        StartCoroutine(SingletonManager.CommunityManager.DownloadUserScore(download_description, setCompetitionResult));
    }

    /// <summary>
    /// Without an own score the rank is -1. A rank from 1 to 10 adds to the CompetitionTop10 stat.
    /// A positive rank up to WinningCriteria shows the prize box and leaves the reward unclaimed
    /// for OnClaimCompetitionReward; a worse rank marks it claimed and only shows the rank. For
    /// example, with WinningCriteria 3, rank 2 offers prizes and rank 5 is marked claimed. Without
    /// a rank the reward is marked claimed and no message appears.
    /// </summary>
    private void setCompetitionResult(bool success)
    {
        if (!success)
            return;

        CompetitionResult result = SingletonManager.SaveGame.LastCompetition;
        LeaderboardScore own_result = SingletonManager.CommunityManager.GetOwnLeaderboardResult(pending_lb_id_);

        if (result.LeaderboardID < 0 || result.ClaimedReward)
            return;

        SaveGame save_data = SingletonManager.SaveGame;
        int rank = own_result != null ? own_result.Rank : -1;
        if( rank > 0 && rank <= 10 )
        {
            save_data.PlayerStats.AddValue("CompetitionTop10", 1);
        }
        StaticDbg.__LOG("user placed in competition " + rank + " - " + result.WinningCriteria);

        if (rank > 0)
        {
            result.ClaimedReward = rank > result.WinningCriteria;
            if (rank <= result.WinningCriteria)
            {
                top_menu_.prize_reward_box_.InitCompetitionPrizeMessage(rank, result.CashPrize.ToString(), result.PremiumPrize.ToString(), this);
            }
            else
            {
                top_menu_.prize_reward_box_.InitCompetitionRankMessage(rank, this);
            }
            top_menu_.prize_reward_box_.ShowPanel(null);
            ui_.Hide();
        }
        else
        {
            // No rank means no prize, so the records are marked claimed and are not downloaded
            // again.
            result.ClaimedReward = true;

            CompetitionEvent compet_event = SingletonManager.MenuScene.competition_event_;
            if (!compet_event.IsCurrentlyActive() && result.LeaderboardName == save_data.CompetitionResult.LeaderboardName)
            {
                save_data.CompetitionResult.ClaimedReward = true;
            }
        }
    }

    /// <summary>
    /// Marks the introduction shown so later entries skip the tutorial, selects series group 0 and
    /// goes to cup selection once the tutorial message has hidden.
    /// </summary>
    private void OnTutorialAccepted()
    {
        SaveGame save_data = SingletonManager.SaveGame;
        save_data.setTutorialScreenShown(TutorialScreens.MAIN_MENU_INTRODUCTION);

        SingletonManager.MenuScene.SelectSeriesGroup(0);
        SingletonManager.MenuScene.HideTutorialMessage(ui_.modes_[0].start_bt_, goToCup);

    }

    /// <summary>
    /// Builds one bought flag per vehicle description in the same order and passes them along with
    /// the friend count; with no descriptions nothing is updated.
    /// </summary>
    private void setButtonInfos()
    {
        SaveGame save_data = SingletonManager.SaveGame;
        VehicleDescription[] vehicles = SingletonManager.MenuScene.VehicleDescriptions;
        if (vehicles == null)
            return;

        bool[] unlocked_cars = new bool[vehicles.Length];

        for (int i = 0; i < vehicles.Length; i++)
            unlocked_cars[i] = save_data.hasBoughtVehicle(vehicles[i].id_);

        ui_.SetButtonInfos(unlocked_cars, SingletonManager.CommunityManager.NumberOfFriends);
    }

    /// <summary>
    /// Used as the end callback of the menu slide-in animations.
    /// </summary>
    private void checkAuthentication()
    {
        SingletonManager.CommunityManager.Authenticate(true, authenticationFinished);
    }

    private void authenticationFinished(bool success)
    {
        if (!success)
            return;
        SingletonManager.MenuScene.SyncAchievements();
    }
}
