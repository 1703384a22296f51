/*
 * Menu state for the current competition. On entry it sets up the top menu and starts or reuses
 * the leaderboard download. It then fills the overview panel from the competition event held by
 * the menu scene and starts a countdown refresh. A finished download only raises a flag, which
 * OnUpdate turns into a panel update on a later frame. From the panel the player can start the
 * race, which prepares GameInfo and moves to the garage or power-up selection, or open the full
 * leaderboard.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CompetitionState : GameState
{
	public CompetitionOverview ui_;
	public SharedTopMenu top_menu_;

    /// <summary>
    /// Taken from the menu scene on every entry; all panel data and race setup read from it.
    /// </summary>
    private CompetitionEvent event_;
	/// <summary>
	/// Raised by cached results or by the download callback and consumed once in OnUpdate.
	/// </summary>
	private bool show_lb_data_;
	/// <summary>
	/// Keeps the countdown coroutine running; cleared on leave and on override.
	/// </summary>
	private bool update_end_timer_ = true;

    public CompetitionState() {}

    public override void OnLoad()
    {
    }

    public override void OnEnter(Hashtable info)
    {
		show_lb_data_ = false;
        update_end_timer_ = true;
        event_ = SingletonManager.MenuScene.competition_event_;
        top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
        top_menu_.SetBackButton(String.Empty, this);
		top_menu_.SetBatteryStatus( SingletonManager.SaveGame.BatteryStatus );

        // Switches the panel to its loading view before it is shown, unless cached results exist.
        loadCompetitionData();
        ui_.ShowPanel(null);

        ui_.SetCompetitionData(event_.CompetitionName, event_.Description, event_.ImagePathBig, event_.EndsIn());
        ui_.SetRewards(event_.WinningCriteria, event_.CashPrize, event_.PremiumPrize);

        StartCoroutine(updateEndTimer());
    }

    public override void OnLeave()
    {
		update_end_timer_ = false;
        // Unregistering keeps a download that finishes after leaving from raising the flag.
        SingletonManager.CommunityManager.RemoveLeaderboardCallback(leaderboardDataFinished);
    }

    public override void OnUpdate()
    {
        if (show_lb_data_)
        {
            show_lb_data_ = false;
            setLeaderboardData();
        }
    }

    public override void OnOverride()
    {
		update_end_timer_ = false;
        ui_.ClearPanel();
    }

    public override void OnResume(Hashtable info)
    {
		update_end_timer_ = true;
        top_menu_.SetBackButton(String.Empty, this);
        ui_.ShowPanelInstantly();
    }

    public override bool HasPendingTasks()
    {
        return ui_.AnimationActive();
    }

    public override void OnGUIUpdate() {}

    private void OnExecuteBack()
    {
        ui_.HidePanel(false);
		top_menu_.HideBatteryStatus();
        SingletonManager.GameStateManager.changeState("MainMenu");
    }

    /// <summary>
    /// Sets up GameInfo for a custom race on the event's track with its battery cost and upgrade
    /// rule, then picks the next state.
    /// </summary>
    public void OnCompetitionAccepted()
    {
        MenuSceneBase menuscene = SingletonManager.MenuScene;
        SaveGame save_game = SingletonManager.SaveGame;
        GameInfo ginfo = SingletonManager.GameInfo;

        ginfo.SetCustomTrack(event_, event_.BatteryRequired, event_.AllowUpgrades);
        ginfo.SelectedSeries = menuscene.GetEventSeriesGroupNameOfVehicle(event_.targetvehicle_);
        ginfo.CompetitionTerms = event_.CompetitionTerms;
        ginfo.CompetitionCredentialsText = event_.CredentialsText;
        ginfo.CompetitionLBName = event_.LeaderboardName;
        ginfo.XPBoost = menuscene.gameconfig_.levelsys_.GetXPBoostForLevel(save_game.current_playerlvl_);

		VehicleDescription[] desc = menuscene.VehicleDescriptions;
		// last_vehicle_ stays 0 when no description matches the target vehicle; an AI skin of zero
		// or more replaces that vehicle's material.
		ginfo.last_vehicle_ = 0;
		for( int k = 0; k < desc.Length; ++k )
		{
			if( desc[ k ].id_ == event_.targetvehicle_ )
			{
				ginfo.last_vehicle_ = desc[ k ].id_;
                if (event_.AISkinNum >= 0)
                {
				    ginfo.OverrideMaterialSwitch = menuscene.getMaterialSwitchFromAIProfile( desc[ k ], event_.AISkinNum );
                }
				break;
			}
		}

        // Owned vehicles with upgrades allowed go to the garage first; otherwise the flow goes
        // straight to power-up selection.
        bool is_shop_state = event_.AllowUpgrades && save_game.hasBoughtVehicle(event_.targetvehicle_);
        if (is_shop_state)
        {
            menuscene.SetVehicleSelectable(event_.targetvehicle_);
        }
        string state = is_shop_state ? "Garage" : "PowerUpSelection";
		SingletonManager.GameStateManager.changeState( state );
        ui_.HidePanel(false);
    }

    public void OnCompetitionLB()
    {
        // A negative leaderboard ID means there is no leaderboard to open.
        if (event_ == null || event_.lb_id_ < 0)
        {
            return;
        }
        Hashtable data = new Hashtable();
        data["LBID"] = event_.lb_id_;
        data["LBInternalName"] = event_.LeaderboardName;
		data[ "LBName" ] = event_.CompetitionName;

        ui_.HidePanel(false);
        SingletonManager.GameStateManager.changeState("Leaderboards", data);
    }

    /// <summary>
    /// Cached results skip the download and are shown on the next OnUpdate. Otherwise a download
    /// starts, asking for the player's own score only if it is not cached, and the loading view is
    /// shown meanwhile.
    /// </summary>
    private void loadCompetitionData()
    {
        CommunityManager community_manager = SingletonManager.CommunityManager;
        if (community_manager.HasLeaderboardResults(event_.lb_id_, false, true))
        {
            StaticDbg.__LOG("has already results - no downloading needed");
            show_lb_data_ = true;
        }
        else
        {
			LeaderboardDataLoader.DownloadDescription download = new LeaderboardDataLoader.DownloadDescription( event_.lb_id_, event_.LeaderboardName, String.Empty, SingletonManager.SaveGame.CommunityID );
			download.load_userscore_ = !community_manager.HasLeaderboardUserResult( event_.lb_id_, true );
			
			StartCoroutine(SingletonManager.CommunityManager.DownloadGlobalScore(download, 0,
                leaderboardDataFinished));
        }

        if (!show_lb_data_)
        {
            ui_.ShowLoadingScreen();
        }
    }

    /// <summary>
    /// Raises the flag whether or not the download succeeded, so the loading view is replaced in
    /// both cases.
    /// </summary>
    private void leaderboardDataFinished(bool success)
    {
        StaticDbg.__LOG("leaderboardDataFinished " + success);
        show_lb_data_ = true;
    }

    /// <summary>
    /// Puts the player's own result into a copy of the list by score, lower being better. With
    /// scores 60, 70, 80 and the player at 75, it goes in at index 2. If the player's own entry
    /// comes before any higher score, nothing is inserted, and a player slower than everyone is
    /// appended.
    /// </summary>
    private void setLeaderboardData()
    {
        LeaderboardScore player_result = SingletonManager.CommunityManager.GetOwnLeaderboardResult(event_.lb_id_);
        List<LeaderboardScore> results_orig = SingletonManager.CommunityManager.GetLeaderboardResults(event_.lb_id_, false);
        // Works on a copy, leaving the returned list itself unchanged.
        List<LeaderboardScore> results = new List<LeaderboardScore>(results_orig);
        if (player_result != null)
        {
            bool inserted = false;
			for( int k = 0; k < results_orig.Count; ++k )
			{
                if (results[k].Score > player_result.Score || results[k].UserID == player_result.UserID)
                {
                    inserted = true;
                    if (results[k].UserID != player_result.UserID)
                    {
                        results.Insert(k, player_result);
                    }
                    break;
                }
            }
            if (!inserted)
            {
                results.Add(player_result);
            }
        }

		ui_.SetLeaderboardData( SingletonManager.SaveGame.CommunityID, SingletonManager.SaveGame.CompetitionResult.BestRank, results );
	}

    /// <summary>
    /// The flag is checked only between five-second waits, so clearing it stops the loop after the
    /// current wait, possibly after one more update.
    /// </summary>
    private IEnumerator updateEndTimer()
    {
        while (update_end_timer_)
        {
			yield return new WaitForSeconds( 5.0f );
            ui_.UpdateEndsIn(event_.EndsIn());
        }
    }
}
