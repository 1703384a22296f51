/*
 * Game state for picking a track in the selected event series. On entry it rebuilds the track grid
 * through LevelSelectionUI, returns to the last viewed group and sets up the shared top menu. When
 * the player is logged in to the community service, it also merges friend leaderboard results into
 * the friend-mode track ranks. A tapped track's object name is parsed into an event id and checked
 * against unlock and login rules; the chosen event is then written into GameInfo and the state
 * switches to Garage. The friendsdata_status_ array moves each friend event through NOT_SET,
 * AVAILABLE and DATA_SET: OnEnter resets it, CheckFriendsRivalsRanking and UpdateFriendsData fill
 * it, and setFriendsData consumes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelSelection : GameState 
{
	public LevelSelectionUI ui_;

	public SharedTopMenu top_menu_;

	/// <summary>
	/// Group index to scroll to on entry; OnLeave saves it from the UI's scroll position, so coming
	/// back shows the same group.
	/// </summary>
	public int last_group_ = 0;

	/// <summary>
	/// When true, OnEnter shows the cup unlock popup instead of the objectives check; OnLeave and
	/// OnOverride close that popup, and OnLeave clears the flag.
	/// </summary>
	public bool show_cup_unlocked_ = false;

	/// <summary>
	/// Per friend event: NOT_SET means no leaderboard data yet, AVAILABLE means results are ready
	/// to apply, DATA_SET means they were applied during this visit.
	/// </summary>
	private enum FriendsDataStatus
	{
		NOT_SET = 0,
		AVAILABLE,
		DATA_SET
	};

	/// <summary>
	/// Starts sized for three friend events; CheckFriendsRivalsRanking resizes it to the series'
	/// friend event count.
	/// </summary>
	private FriendsDataStatus[] friendsdata_status_ = new FriendsDataStatus[3];
	
	public override void OnLoad()
	{
	}
	public override void OnEnter(Hashtable info)
	{
		// Reset on every entry so leaderboard ranks are applied again each visit.
		for(int i=0; i<friendsdata_status_.Length; ++i)
		{
			friendsdata_status_[i] = FriendsDataStatus.NOT_SET;
		}
		
		string previous_state = (string)info["PreviousState"];

		// Refreshes the login state before ShowTrackSelection reads ComServiceState to decide how
		// the friend group looks.
		SingletonManager.CommunityManager.UpdateLoginState();

		MenuSceneBase menu = SingletonManager.MenuScene;
		SaveGame savedata = SingletonManager.SaveGame;;		
		GameConfig cfg = menu.gameconfig_;

		EventSeries series = menu.GetSelectedEventSeries();
		
		int performance_index = menu.GetBestAvailablePerformanceIndex(SingletonManager.SaveGame);
		// Rebuilds all groups and tracks; this must come before SwitchToTrackGroup, which reads
		// positions from the newly created groups.
		ui_.ShowTrackSelection(series, performance_index, SingletonManager.SaveGame);
		ui_.Show();
		// instant=true uses a very strong spring, so the panel effectively jumps to the remembered
		// group.
		ui_.SwitchToTrackGroup(last_group_, true);

		// Runs after the grid exists because it writes ranks into the friend group's track tiles.
		CheckFriendsRivalsRanking();
		
		
		
		// top menu display
		top_menu_.Show();
		top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, new System.Action(OnExecuteBack));
		top_menu_.SetBackButton("LB_EVENTS", this);
		
		top_menu_.SetPlayerStats(
			savedata.current_cash_, 
			savedata.current_premium_);
		top_menu_.SetPlayerLevelInfo(
			savedata.Username, 
			savedata.current_playerlvl_, 
			cfg.levelsys_.GetPercentToNextLevel(savedata.current_playerlvl_, savedata.current_xp_));

		top_menu_.HideBatteryStatus();
		
		top_menu_.status_bar_.LoadPlayerFBPicture(savedata.FacebookID);

		// Each entry shows either the cup unlock popup or, if the objectives intro tutorial is
		// unseen, an objectives check, never both.
		if (show_cup_unlocked_)
		{
			ShowNewSeriesUnlocked();
		}
		else
		{
			if (!savedata.wasTutorialScreenShown(TutorialScreens.OBJECTIVE_MENU_INTRODUCTION))
			{
				menu.CheckObjectives(false);
			}
		}
	}
	
	public override void OnLeave()
	{
		SingletonManager.CommunityManager.ClearLoginCallback();
		
		// cleanup
		if (show_cup_unlocked_)
		{
			if (top_menu_.unlock_box_.Active)
			{
				top_menu_.unlock_box_.ClearPanel();
			}
			// Re-shows the UI that ShowNewSeriesUnlocked hid, before the final cleanup hides it
			// again.
			ui_.Show();
		}
		
		show_cup_unlocked_ = false;

		// Read before ClearTrackSelection, since GetCurrentGroup derives the group from the
		// panel's current scroll offset.
		last_group_ = ui_.GetCurrentGroup();
		
		ui_.ClearTrackSelection();
		ui_.Hide();
	}

	public override void OnOverride()
	{
		// Another state goes on top: close any cup popup and hide the UI but keep the grid, so
		// OnResume only has to show it again.
		if (show_cup_unlocked_ && top_menu_.unlock_box_.Active)
		{
			top_menu_.unlock_box_.ClearPanel();
		}
		ui_.Hide();
	}
	public override void OnResume(Hashtable info)
	{
		ui_.Show();
		// Points the back button at this state again.
		top_menu_.SetBackButton("LB_EVENTS", this);

	}
	
	public override void OnUpdate()
	{
	}
	
	public override bool HasPendingTasks()
	{
		// Reports pending work while the group selection panel animates (only counted when the UI
		// is active) or the top menu text box animates.
		return (ui_.gameObject.activeSelf && ui_.AnimationActive()) || top_menu_.IsTextBoxAnimActive();
	}

	public override void OnGUIUpdate()
	{
	}
	
	public void OnTrackSelected(GameObject track_obj)
	{
		MenuSceneBase menu = SingletonManager.MenuScene;

		EventSeries series_config = menu.GetSelectedEventSeries();
		
		EventGroupDescription[] groups = series_config.event_groups_;
		// The event id is the text after the last underscore; a name ending in "_12" gives 12, and
		// a suffix that is not a number makes Convert.ToInt32 throw.
		int event_id = System.Convert.ToInt32(track_obj.name.Substring(track_obj.name.LastIndexOf("_")+1));

		
		// Linear search over all groups; i and j double as group and track indices for the unlock
		// check.
		for (int i = 0; i < groups.Length; ++i)
		{
			for (int j = 0; j < groups[i].events_.Length; ++j)
			{
				if (groups[i].events_[j].id_ == event_id)
				{
					// friend mode => check for ranking board connection
					if (!Application.isEditor && 
						(groups[i].events_[j].mode_ == GameModeTypes.TIME_ATTACK_FRIENDS) && 
						(SingletonManager.CommunityManager.ComServiceState != CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN))
					{
						// Outside the editor, taps on friend time-attack tracks are ignored until
						// the player is logged in.
						return;
					}
					
					// full_unlock_ opens every track, and friend-mode groups skip the normal
					// unlock check.
					if (menu.full_unlock_ || series_config.IsTrackUnlocked(i, j, SingletonManager.SaveGame) || groups[i].IsFriendModeGroup())
					{
						TrackChosen(groups[i], j);
					}
					// Stops at the first matching id even if that track stayed locked.
					return;
				}
			}
		}
	}
	
	private void OnExecuteBack()
	{
		ui_.HideTrackSelection();

		// OnLeave then stores the current group and tears down the grid.
		SingletonManager.GameStateManager.changeState("CupSelection");
	}
	
	private void TrackChosen(EventGroupDescription eventgroup, int selected_track)
	{
		MenuSceneBase menu = SingletonManager.MenuScene;
		SaveGame savedata = SingletonManager.SaveGame;;

		int player_performance = menu.GetBestAvailablePerformanceIndex(savedata);
		
		// Element 0 of performanceindex_range_ is the series minimum.
		int eventseries_min_performance = menu.GetSelectedEventSeries().performanceindex_range_[0];
		// player does not fullfil level requirements => no need to check for vehicles that would be unlocked
		if (player_performance < eventseries_min_performance)
		{
			// Example: a best available index of 3 against a series minimum of 5 returns here, so
			// the tap does nothing.
			return;
		}
		
		// Allowed vehicles and event info are placed in GameInfo before switching to Garage, which
		// is entered without an info table.
		menu.SetAvailableSeriesVehiclesSelectable(menu.SelectedSeries, eventseries_min_performance, SingletonManager.SaveGame);
		
		menu.SetAllowedSeriesVehiclesToGameInfo(menu.SelectedSeries);
		
		SingletonManager.GameInfo.SetEventInfo(menu.GetSelectedEventSeries(), eventgroup, selected_track, 0, savedata);

		SingletonManager.GameInfo.num_human_players_ = 1;
		
		// XP boost depends on the player's current level.
		SingletonManager.GameInfo.XPBoost = menu.gameconfig_.levelsys_.GetXPBoostForLevel(savedata.current_playerlvl_);

		ui_.HideTrackSelection();
		SingletonManager.GameStateManager.changeState("Garage");
	}

	private void OnUnlockGroup(GameObject obj)
	{
		// find group_parent
		GameObject group_obj = obj.transform.parent.parent.gameObject;
		// The handler sits two levels below a group object; without a TrackGroupDescriptor on that
		// ancestor nothing happens.
		TrackGroupDescriptor desc = group_obj.GetComponent<TrackGroupDescriptor>();
		if (desc == null)
		{
			return;
		}
		
		
		System.Collections.Hashtable info = new System.Collections.Hashtable();
		// Garage is opened with a BuyCar entry in its info table.
		info["BuyCar"] = string.Empty;
		SingletonManager.GameStateManager.changeState("Garage", info);
	}

	public void OnConnectToCommunity()
	{			
		StaticDbg.__LOG("OnConnectToCommunity");
		
		// The UI stays hidden while the login runs; loginStateChanged shows it again on either
		// outcome.
		ui_.Hide();
		SingletonManager.CommunityManager.ConnectToCommunity(loginStateChanged);
		
	}
	
	private void loginStateChanged(bool  success)
	{
		ui_.Show();
		// On failure the UI comes back unchanged.
		if (!success)
		{
			return;
		}

		StaticDbg.__LOG("LevelSelection - user logged in successfully");
		SingletonManager.MenuScene.LoginStateChanged(true);
		// Refreshes the friend group's lock or connect display now that the player is logged in.
		ui_.UpdateFriendsModeGroup();
	}
	
	private void OnPreviousGroup()
	{
		ui_.SwitchToPreviousTrackGroup();
	}
	
	private void OnNextGroup()
	{
		ui_.SwitchToNextTrackGroup();
	}
	
	public void OnGroupSelected(GameObject obj)
	{
		string name = obj.name;
		// The text after the first underscore is used as a group index, e.g. "X_2" gives 2.
		int num = System.Convert.ToInt32(name.Substring(name.IndexOf("_")+1));
		
		ui_.SwitchToTrackGroup(num, false);		
	}

	public void CheckFriendsRivalsRanking()
	{
		MenuSceneBase menu = SingletonManager.MenuScene;

		CommunityManager com_man = SingletonManager.CommunityManager;
		
		EventConfig[] friend_events = menu.GetSelectedEventSeries().GetFriendEvents();
		
		// The "<" test relies on the enum ordering login states below PLAYER_LOGGED_IN.
		if ((friend_events == null) || (com_man.ComServiceState < CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN))
		{
			return;
		}
		
		// check for the number of friend events
		if (friendsdata_status_.Length != friend_events.Length)
		{
			// Array.Resize keeps existing entries and pads new ones with the default value 0,
			// which is NOT_SET.
			System.Array.Resize(ref friendsdata_status_, friend_events.Length);
		}
		SaveGame savedata = SingletonManager.SaveGame;
		for(int i=0; i < friend_events.Length; ++i)
		{
			// Friend events the player never placed in (best_rank_ <= 0) keep their current
			// status.
			if (savedata.GetRaceResult(friend_events[i].id_).best_rank_ <= 0)
			{
				continue;
			}

			// Marked AVAILABLE only if the community manager already holds results for that
			// leaderboard.
			friendsdata_status_[i] = com_man.HasLeaderboardResults(friend_events[i].lb_id_, true, false) ? FriendsDataStatus.AVAILABLE : FriendsDataStatus.NOT_SET;
			StaticDbg.__LOG("friendsdata_status_ "+i+" = "+friendsdata_status_[i]);
		}
		
		UpdateFriendsData();
	}
	
	/// <summary>
	/// Second pass: NOT_SET events whose results have since arrived become AVAILABLE, without the
	/// positive best rank requirement of the first pass; then all AVAILABLE events are applied.
	/// </summary>
	private void UpdateFriendsData()
	{
		StaticDbg.__LOG("UpdateFriendsData");
		
		CommunityManager com_man = SingletonManager.CommunityManager;
		
		EventConfig[] friend_events = SingletonManager.MenuScene.GetSelectedEventSeries().GetFriendEvents();
		
		if (friend_events == null)
		{
			return;
		}
		
		for(int i=0; i < friend_events.Length; ++i)
		{
			// Guard for a friend event count larger than the status array.
			if (i >= friendsdata_status_.Length)
			{
				break;
			}
			
			if (friendsdata_status_[i] != FriendsDataStatus.NOT_SET)
			{
				continue;
			}
			
			if (com_man.HasLeaderboardResults(friend_events[i].lb_id_, true, false))
			{
				friendsdata_status_[i] = FriendsDataStatus.AVAILABLE;
			} 
		}
		
		setFriendsData();
	}
	
	/// <summary>
	/// For each AVAILABLE friend event, works out the player's rank among friends, updates the
	/// friend track tiles and counts the events whose computed rank exceeded the stored best rank.
	/// </summary>
	private void setFriendsData()
	{
		// set the data only for those that are marked as available and just make sure the user accept the data is present 
		
		SaveGame savedata = SingletonManager.SaveGame;
		
		CommunityManager com_man = SingletonManager.CommunityManager;
		
		EventConfig[] friend_events = SingletonManager.MenuScene.GetSelectedEventSeries().GetFriendEvents();
		
		if (friend_events == null)
		{
			return;
		}
		
		int num_challenges = 0;
		
		for(int i=0; i < friend_events.Length; ++i)
		{
			if (i >= friendsdata_status_.Length)
			{
				break;
			}		  
			
			StaticDbg.__LOG(i+" setFriendsData "+friendsdata_status_[i]);
			
			// DATA_SET entries are skipped, so each event is applied at most once per entry.
			if (friendsdata_status_[i] != FriendsDataStatus.AVAILABLE)
			{
				continue;
			}
			
			// now get the data, well, theoratically it could have been done already and do not set available
			friendsdata_status_[i] = FriendsDataStatus.DATA_SET;
			
			List<LeaderboardScore> lb_result = com_man.GetLeaderboardResults(friend_events[i].lb_id_, true);
			
			RaceResult race_result = savedata.GetRaceResult(friend_events[i].id_);
			
			// Scaled by 1000 and truncated, e.g. 83.456 becomes 83456, for comparison with
			// leaderboard Score values.
			int player_time = (int)(race_result.best_overall_ * 1000);
			int player_rank = race_result.best_rank_;
			
			// assume player lost in case he finished at all
			int own_rank = (player_rank <= 0) ? 0 : 1;
			string own_leader_name = (player_rank <= 0) ? string.Empty : "PlayerBig";
			string own_leader_fb_id = (player_rank <= 0) ? string.Empty : savedata.FacebookID;
			
			if ((lb_result != null) && (lb_result.Count > 0))
			{
				// Starts in last place behind every friend entry, e.g. 4 entries gives rank 5; the
				// loop below then moves the player up.
				own_rank = lb_result.Count + 1;
				// The leader shown defaults to the first leaderboard entry.
				own_leader_name = (lb_result[0].Username == null) ? string.Empty : lb_result[0].Username;
				own_leader_fb_id = (lb_result[0].FBUserID == null) ? string.Empty : lb_result[0].FBUserID;
				
				for(int j=0; j < lb_result.Count; ++j)
				{
					// The list is treated as best first with lower scores better; the first entry
					// scoring higher than the player's time gives the rank, and a time of 0 keeps
					// last place.
					if ((player_time > 0) && (player_time < lb_result[j].Score))
					{
						own_rank = j+1;
						break;
					}
				}
				
				// Example: stored rank 2 and computed rank 3 counts one challenge and writes 3
				// into race_result; an equal or better computed rank leaves it as is.
				if (own_rank > player_rank)
				{
					num_challenges++;
					race_result.best_rank_ = own_rank;
				}
				
				// did we finish first?
				if (own_rank == 1)
				{
					// The player beats every friend, so the player is shown as the leader.
					own_leader_name = savedata.Username;
					own_leader_fb_id = savedata.FacebookID;
				}
				
				StaticDbg.__LOG("setting own ranking of lb "+friend_events[i].lb_id_+" to "+own_rank);
				// Friend event index i is used as the track index within the friend group.
				ui_.UpdateTrackRank(i, own_rank, own_leader_name, own_leader_fb_id);				
			}
		}
		
		// Called even when nothing changed, so the counter then shows 0.
		ui_.SetNumberOfFriendChallenges(num_challenges);
	}

	private void OnTutorialAccepted()
	{
		SingletonManager.SaveGame.setTutorialScreenShown(TutorialScreens.LEVEL_SELECTION_INTRODUCTION);
		SingletonManager.MenuScene.HideTutorialMessage(null, null);
	}
	
	/// <summary>
	/// Looks up the series named in the pending car reward within the reward's series group and
	/// shows the cup unlock popup for it; returns quietly if there is no reward, the group index is
	/// out of range, or no series name matches.
	/// </summary>
	public void ShowNewSeriesUnlocked()
	{
		UpcomingCarReward reward = SingletonManager.GameInfo.upcoming_car_reward_;
		if (reward == null)
		{
			return;
		}
		
		if ((reward.unlocks_group_ < 0) || (reward.unlocks_group_ >= SingletonManager.MenuScene.SeriesGroups.Length))
		{
			return;
		}
		
		EventSeriesGroup current_group = SingletonManager.MenuScene.SeriesGroups[reward.unlocks_group_];
		for (int i=0; i<current_group.series_list_.Length; ++i)
		{
			EventSeries series = current_group.series_list_[i];
			if (series.SeriesName == reward.unlocks_series_)
			{
				// Groups without their own atlas fall back to the first cup atlas.
				UIAtlas group_atlas = (reward.unlocks_group_ < top_menu_.cup_atlas_.Length) ? top_menu_.cup_atlas_[reward.unlocks_group_] : top_menu_.cup_atlas_[0];
				top_menu_.unlock_box_.ShowCupUnlock(current_group.GroupPicture, series.SeriesName, series.performanceindex_range_[0].ToString(), series.SeriesPicture, group_atlas, this);
				
				// hide selection menu in case new series has been unlocked from GHL
				ui_.Hide();
				break;
			}
		}
	}
	
	private void switchToNewlyUnlockedCup()
	{
		if (SingletonManager.GameInfo.upcoming_car_reward_ == null)
		{
			return;
		}
		
		// Selects the reward's series group, then switches to CupSelection.
		SingletonManager.MenuScene.SelectSeriesGroup(SingletonManager.GameInfo.upcoming_car_reward_.unlocks_group_);
		
		SingletonManager.GameStateManager.changeState("CupSelection");
	}
	
	// callbacks
	private void OnCupMessageAccepted()
	{
		top_menu_.unlock_box_.HidePanel(null);
		// The panel is hidden without a callback because the state changes right away.
		switchToNewlyUnlockedCup();
	}
	private void OnCupMessageDismissed()
	{
		// The UI is shown again only once hiding finishes, through OnCupMessageHidden.
		top_menu_.unlock_box_.HidePanel(OnCupMessageHidden);
	}	
	private void OnCupMessageHidden()
	{
		ui_.Show();
	}
}
