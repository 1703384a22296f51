/*
 * Drives the menu scene. On wake it merges the content packs into the runtime series, vehicle,
 * upgrade, objective, challenge, booster and track arrays, grants vehicles the player's level
 * already earns, and applies downloaded config text before loading override files from persistent
 * storage. Start then registers the scene, builds the menu states, syncs objectives and
 * achievements, starts the rival and challenge downloads, and picks the first menu state from the
 * save and the last race. Most methods rebuild or read the shared selectable-vehicle list,
 * filtering by series rules and a performance index of base value plus ten per bought upgrade.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MenuSceneBase : MonoBehaviour
{
    #region EditorVariables
    /// <summary>
    /// Inspector switch that lets unowned vehicles count as owned in the performance and series
    /// checks; Awake forces it off outside the editor.
    /// </summary>
    public bool full_unlock_ = false;

    /// <summary>
    /// Each pack receives the runtime arrays by ref in setCurrentContent, in array order.
    /// </summary>
    public ContentPack[] content_packs_ = null;
    #endregion

    #region RuntimeVariables
    /// <summary>
    /// These arrays start null and are filled only through the ref calls in setCurrentContent, and
    /// most methods index them directly, so nothing may read them before Awake has run.
    /// </summary>
    private EventSeriesGroup[] series_group_ = null;
    private Objective[] objectives_ = null;
    private Challenge[] daily_challenges_ = null;
    private Booster[] booster_ = null;
    private VehicleDescription[] vehicle_descriptions_ = null;
    private VehicleUpgradeDescription[] vehicle_upgrades_ = null;
    private TrackDescription[] tracks_ = null;
    /// <summary>
    /// Vehicles the current screen lets the player pick. Each Set...Selectable method clears and
    /// rebuilds it; GetBestAvailablePerformanceIndex and IsVehicleAllowedInSelectedSeries read
    /// whatever was built last.
    /// </summary>
    private List<VehicleDescription> selectable_vehicles_ = new List<VehicleDescription>();

    public MenuSceneAudio menu_scene_audio_ = null;
    public GameConfig gameconfig_ = null;
    public CompetitionEvent competition_event_ = null;
    /// <summary>
    /// Indices into series_group_ and into that group's series_list_. Start sets them from the last
    /// event, and the Select methods change them after an upper-bound check.
    /// </summary>
    private int selected_group_ = 0;
    private int selected_series_ = 0;

    public EventSeriesGroup[] SeriesGroups { get { return series_group_; } }
    public Objective[] Objectives { get { return objectives_; } }
    public Challenge[] Challenges { get { return daily_challenges_; } }
    public Booster[] Booster { get { return booster_; } }
    public VehicleDescription[] VehicleDescriptions { get { return vehicle_descriptions_; } }
    public VehicleUpgradeDescription[] VehicleUpgradeDescriptions { get { return vehicle_upgrades_; } }
    public TrackDescription[] Tracks { get { return tracks_; } }
    public int SelectedSeriesGroup { get { return selected_group_; } }
    public int SelectedSeries { get { return selected_series_; } }
    #endregion

    #region MemberVariables
    public UIScaler ui_scaler_ = null;
    public SharedTopMenu top_menu_ = null;
    public Messagebox msg_box_ = null;
    public CarRewardDescriptor car_reward_ = null;
    /// <summary>
    /// Next Time.time at which updateBatteryStatus may recompute; the starting zero lets the first
    /// check run at once.
    /// </summary>
    private float update_battery_timer_ = 0.0f;
    /// <summary>
    /// Stays true unless Awake finds a UIRoot whose scaling style is not Flexible; only while true
    /// is dpi scaling applied by hand.
    /// </summary>
    private bool manual_scaling_ = true;

    public UICamera ui_camera_ = null;
    /// <summary>
    /// Layer indices resolved by name in Awake and used to switch the UI camera's input mask for
    /// tutorials.
    /// </summary>
    private int ngui_layer_ = 0;
    private int ngui_tutorial_layer_ = 0;
    public bool ManualScalingEnabled { get { return manual_scaling_; } }
    public List<VehicleDescription> SelectableVehicles { get { return selectable_vehicles_; } }
    #endregion

    //static functions
    static int SortByPI(VehicleDescription a, VehicleDescription b)
    {
        // Comparison for List.Sort. Owned vehicles come first, owned ones by effective PI
        // descending, unowned ones ascending, where effective PI adds ten per bought upgrade.
        // Example: owned A with base 300 and 2 upgrades (320), owned B at 310 with none, unowned C
        // at 200 gives A, B, C.
        SaveGame save_game = SingletonManager.SaveGame;
        int a_pi = a.performanceindex_ + (save_game.getNumBoughtUpgrades(a.id_) * 10);
        int b_pi = b.performanceindex_ + (save_game.getNumBoughtUpgrades(b.id_) * 10);
        bool bought_a = save_game.hasBoughtVehicle(a.id_);
        bool bought_b = save_game.hasBoughtVehicle(b.id_);
        if (bought_a && bought_b)
        {
            if (a_pi > b_pi) { return -1; }
            else if (a_pi < b_pi) { return 1; }
            else { return 0; }
        }
        else if (!bought_a && !bought_b)
        {
            if (a_pi < b_pi) { return -1; }
            else if (a_pi > b_pi) { return 1; }
            else { return 0; }
        }
        else
        {
            // Mixed case: the owned vehicle sorts ahead whatever its PI.
            if (bought_a) { return -1; }
            else { return 1; }
        }
    }

    //---------------------------------------------------------------------------------------------------
    private void Awake()
    {
        // Forcing the flag off here means a value set in the scene only has effect when running in
        // the editor.
        if (!Application.isEditor)
        {
            full_unlock_ = false;
        }

        UIRoot uiroot = GetComponent<UIRoot>();
        if (uiroot != null)
        {
            // Only the Flexible style leaves sizing to this code; other styles let UIRoot scale on
            // its own.
            manual_scaling_ = (uiroot.scalingStyle == UIRoot.Scaling.Flexible);
        }

        float dpi_scale = Utils.GetScaleFactor();
        if (manual_scaling_)
        {
            // Factors from 1.0 to 1.2 are left alone; for example 0.9 or 1.5 rescales the
            // elements, 1.1 does not.
            if (dpi_scale < 1.0f || dpi_scale > 1.2f)
            {
                ui_scaler_.ScaleUIElements(dpi_scale);
            }
        }

        ngui_layer_ = LayerMask.NameToLayer("NGUI");
        ngui_tutorial_layer_ = LayerMask.NameToLayer("NGUITutorial");

        // Outdated community results are dropped before Start computes any notifications from
        // them.
        SingletonManager.CommunityManager.RemoveOutdatedResults();

        // Must come before checkAvailableCars and checkForUpdates, which walk
        // vehicle_descriptions_ and the other arrays this call fills.
        setCurrentContent();

        // Runs before Start chooses the first state, so cars granted here are already owned when
        // the selectable lists and sorting run.
        checkAvailableCars();
        checkForUpdates();
    }
    //---------------------------------------------------------------------------------------------------
    // Use this for initialization
    private void Start() 
    {
        StaticDbg.__LOG("MenusceneBase Start");

        // Registered first so the states created next and the callbacks below can reach this scene
        // through SingletonManager.
        SingletonManager.setMenuScene(this);

        // The menu states must exist before LevelSelection is fetched by name below and before
        // changeState at the end of Start.
        setupGamestates();
        SetObjectives();
        SetAllVehiclesSelectable();
        SyncAchievements();
        checkRivalNotifications();

        // Starts the challenge download; challengeDataDownloaded refreshes MainMenu if it is
        // active when the data arrives.
        checkChallenges();

        GameInfo game_info = SingletonManager.GameInfo;
        SaveGame savedata = SingletonManager.SaveGame;

        // Falls back to NO_MODE when no event is selected, so the mode tests below never touch a
        // null event.
        GameModeTypes gamemode = SingletonManager.GameInfo.SelectedEvent == null ? GameModeTypes.NO_MODE : SingletonManager.GameInfo.SelectedEvent.mode_;

        // Default is MainMenu, or DailyChallengeState when no event is selected; the branches
        // below may override either.
        string init_state = "MainMenu";
        if (game_info.SelectedEvent == null) { init_state = "DailyChallengeState"; }

        //he is in the level selection
        if (game_info.WasInGamescene &&
            savedata.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN) &&
            game_info.SelectedEvent != null &&
            gamemode != GameModeTypes.COMPETITION_MODE && gamemode != GameModeTypes.TIME_CHALLENGE)
        {
            // Returning from a race in a regular career mode: level selection reopens on the
            // series that holds the event.
            init_state = "LevelSelection";

            // The break leaves only the inner loop, so the outer loop keeps scanning later groups,
            // and a later group holding the same event id would overwrite the selection.
            for (int group_i = 0; group_i < series_group_.Length; group_i++)
            {
                for (int serie_i = 0; serie_i < series_group_[group_i].series_list_.Length; serie_i++)
                {
                    // A freshly unlocked event takes priority over the event just raced when
                    // locating the series.
                    int id = game_info.unlocked_event_ >= 0 ? game_info.unlocked_event_ : game_info.SelectedEvent.id_;
                    if (series_group_[group_i].series_list_[serie_i].GetEvent(id) != null)
                    {
                        selected_group_ = group_i;
                        selected_series_ = serie_i;
                        // A minimum of -1 lets any vehicle with a PI of -1 or more through that
                        // check, leaving the series' AllowsVehicle as the filter.
                        SetAvailableSeriesVehiclesSelectable(selected_series_, -1, savedata);
                        
                        LevelSelection level_selection = (LevelSelection)SingletonManager.GameStateManager.getState("LevelSelection");
                        if(level_selection)
                        {  
                            level_selection.last_group_ = series_group_[group_i].series_list_[serie_i].GetGroupNumOfEventID(id);
                            UpcomingCarReward car_reward = game_info.upcoming_car_reward_;    
                            // Sets the cup-unlocked display when the pending car reward names a
                            // series to unlock and that car is now owned.
                            if (car_reward != null && car_reward.unlocks_series_ != string.Empty && savedata.hasBoughtVehicle(car_reward.id_))
                            {
                                level_selection.show_cup_unlocked_ = true;
                            }
                        }

                        // The group name is stored as the selected series; SetChallenges later
                        // matches challenge series names against it.
                        game_info.SelectedSeries = series_group_[group_i].GroupName;
                        break;
                    }
                }
            }

            LastResult race_result = game_info.last_result_;
            // Rating prompt logic runs only after a won race, and only once the player has a
            // ranked best result in the event at these fixed indices.
            if (race_result.won_ && savedata.GetRaceResult((series_group_[1].series_list_[0].event_groups_[0].events_[1].id_)).best_rank_ > 0)
            {
                // EventsUntilRating counts qualifying wins. At zero it resets to 10 and the
                // decrement below leaves 9, so prompts come ten qualifying wins apart. Example:
                // counter 1, a win leaves 0; the next win resets it, may prompt, and leaves 9.
                if (savedata.EventsUntilRating <= 0)
                {
                    savedata.EventsUntilRating = 10;
                    // UniRate prompts only if this version was neither rated nor declined;
                    // promptAgainForEachNewVersion lets a later version ask again.
                    if (!UniRate.Instance.ratedThisVersion && !UniRate.Instance.declinedThisVersion)
                    {
                        UniRate.Instance.promptAgainForEachNewVersion = true;
                        UniRate.Instance.PromptIfNetworkAvailable();
                    }
                }
                savedata.EventsUntilRating--;
            }

        }
        else if(ComponentSingleton<ManagedSaveData>.Instance.HasPendingCloudSave())
        {
            // A pending cloud save outranks the first-run and challenge-mode branches below.
            init_state = "CloudSyncState";
        }
        else if (!savedata.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN))
        {
            //init state is menu showing; show the unlock and continue
            init_state = string.Empty;
            //fixing players level
            if (savedata.current_xp_ < gameconfig_.levelsys_.GetXPNeededForLevel(1))
            {
                // A fresh profile's XP is raised to the level-1 threshold so the level
                // calculations start at level 1.
                savedata.current_xp_ = gameconfig_.levelsys_.GetXPNeededForLevel(1);
                savedata.current_playerlvl_ = 1;
            }

            // Saving at once records the first-run screen as shown, so this branch runs once per
            // profile.
            savedata.setTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN);
            ComponentSingleton<ManagedSaveData>.Instance.Save();
        }
        else if (gamemode == GameModeTypes.TIME_CHALLENGE)
        {
            init_state = "ChallengeMode";
        }

        //get the current max charges
        if (gameconfig_.UseFuelSystem())
        {
            //max charges can vary with simulated fuel system
            if (savedata.BatteryStatus > gameconfig_.total_fuel_charges_)
            {
                // Clamps a stored charge count above the configured maximum, e.g. 7 stored with a
                // maximum of 5 becomes 5.
                savedata.BatteryStatus = gameconfig_.total_fuel_charges_;
            }
            top_menu_.SetBatteryMaxCharges(gameconfig_.total_fuel_charges_);
        }
        // The battery display starts hidden whether or not the fuel system is on;
        // updateBatteryStatus returns early while it is hidden.
        top_menu_.HideBatteryStatus();

        // Level derived from XP, compared below with the saved level to detect a level-up since
        // the last menu visit.
        int startup_player_level = gameconfig_.levelsys_.GetCurrentPlayerLevel(savedata.current_xp_);
        // An empty state means first run: the top menu is filled directly and the tutorial unlock
        // panel shown with no state change; OnSeriesTutorialAccepted moves on to MainMenu later.
        if (init_state == string.Empty)
        {
            top_menu_.SetPlayerLevelInfo(savedata.Username,startup_player_level,gameconfig_.levelsys_.GetPercentToNextLevel(savedata.current_playerlvl_, savedata.current_xp_));
            top_menu_.SetPlayerStats(savedata.current_cash_, savedata.current_premium_);

            top_menu_.tutorial_unlock_box_.StartAnimation();
            top_menu_.tutorial_unlock_box_.ShowPanel(null);
        }
        else
        {
            Hashtable init_data = new Hashtable();
            // A saved level of 0 or less is only initialised and the chosen state kept. Otherwise
            // a level-up on the way to MainMenu, or any DailyChallengeState start, goes through
            // LevelChangeState, while LevelSelection and ChallengeMode go through PromotionState
            // with the real target stored under TargetState.
            if (savedata.current_playerlvl_ <= 0)
            {
                savedata.current_playerlvl_ = startup_player_level;
            }
            else if ((savedata.current_playerlvl_ < startup_player_level && init_state == "MainMenu") || init_state == "DailyChallengeState")
            {
                init_state = "LevelChangeState";
            }
            else if (init_state == "LevelSelection" || init_state == "ChallengeMode")
            {
                init_data["TargetState"] = init_state;
                init_state = "PromotionState";
            }
            SingletonManager.GameStateManager.changeState(init_state, init_data);
        }

        // Cleared so a later menu load that does not follow a race does not reopen level
        // selection.
        game_info.WasInGamescene = false;

        SingletonManager.SoundTools.initMenuAudioSources(menu_scene_audio_);
        SingletonManager.JukeboxPlayer.music_ducking_ = false;
    }
    //---------------------------------------------------------------------------------------------------
    private void OnDestroy()
    {
        // Unregisters the scene and clears the menu states; the null checks cover teardown where
        // the singletons may already be gone.
        SingletonManager.setMenuScene(null);
        if (SingletonManager.Instance != null && SingletonManager.GameStateManager != null)
        {
            SingletonManager.GameStateManager.clearStates();
        }
    }
    //---------------------------------------------------------------------------------------------------
    // Update is called once per frame
    private void Update() 
    {
        // Refill is checked only after the battery tutorial screen has been shown and while
        // charges are below the maximum.
        if (SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.BATTERY_ICON_INTRODUCTION) &&
            SingletonManager.SaveGame.BatteryStatus < gameconfig_.total_fuel_charges_)
        {
            updateBatteryStatus();
        }

        //escape key
        if (checkEscapeKey()) return;
    }
    //---------------------------------------------------------------------------------------------------
    public int GetNumTotalEvents()
    {
        // Sums each group's event count; 0 when there are no groups.
        int count = 0;
        for (int g = 0; g < series_group_.Length; g++)
        {
            count += series_group_[g].GetNumEvents();
        }
        return count;
    }
    /// <summary>
    /// These three check the index only against the group count; out-of-range indices give null or
    /// leave selected_group_ unchanged.
    /// </summary>
    public EventSeriesGroup GetSelectedSeriesGroup() { return selected_group_<series_group_.Length ? series_group_[selected_group_] : null; }
    public EventSeriesGroup GetSeriesGroup(int series_group) { return series_group < series_group_.Length ? series_group_[series_group] : null; }
    public void SelectSeriesGroup(int series_group) { if(series_group<series_group_.Length) { selected_group_ = series_group; } }

    public void SelectEventSeries(int event_series)
    {
        // Out-of-range indices are ignored; a valid one also rebuilds the selectable vehicles for
        // that series.
        if (event_series >= series_group_[selected_group_].series_list_.Length) { return; }
        selected_series_ = event_series;
        SetSeriesVehiclesSelectable(event_series,SingletonManager.SaveGame);
    }

    //-----------------------------------------------------
    public void SetAllVehiclesSelectable()
    {
        // Lists every vehicle in description order.
        selectable_vehicles_.Clear();
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            selectable_vehicles_.Add(vehicle_descriptions_[v]);
        }
    }
    public void SetSeriesGroupVehiclesSelectable(int series_group)
    {
        // Collects the required vehicles of every series in the group, each vehicle once; ids with
        // no matching description are skipped.
        if (series_group >= series_group_.Length) { return; }
        selectable_vehicles_.Clear();
        EventSeriesGroup esgroup = series_group_[series_group];
        for (int s = 0; s < esgroup.series_list_.Length; s++)
        {
            int[] vids = esgroup.series_list_[s].RequiredVehicleIDs;
            for (int v = 0; v < vids.Length; v++)
            {
                for (int d = 0; d < vehicle_descriptions_.Length; d++)
                {
                    if (vids[v] == vehicle_descriptions_[d].id_)
                    {
                        if (!selectable_vehicles_.Contains(vehicle_descriptions_[d]))
                        {
                            selectable_vehicles_.Add(vehicle_descriptions_[d]);
                        }
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Rebuilds the list from a series' required vehicles in the selected group. Owned vehicles, or
    /// all of them under full_unlock_, are tested at base PI plus ten per bought upgrade, unowned
    /// ones at base PI, and any the series rejects is left out. Example: an owned car with base 300
    /// and 3 upgrades is tested at 330.
    /// </summary>
    public void SetSeriesVehiclesSelectable(int series, SaveGame savedata)
    {
        selectable_vehicles_.Clear();
        // The series index is not range-checked here; SelectEventSeries checks it before calling.
        EventSeries serie = GetSelectedSeriesGroup().series_list_[series];        
        if (serie == null) { return; }

        bool did_exit = false;

        int[] vids = serie.RequiredVehicleIDs;
        for (int v = 0; v < vids.Length; v++)
        {
            for (int d = 0; d < vehicle_descriptions_.Length; d++)
            {
                if (vids[v] == vehicle_descriptions_[d].id_)
                {
                    int current_pi = vehicle_descriptions_[d].performanceindex_;

                    //check if allowed with possible upgrade
                    if (full_unlock_ || savedata.hasBoughtVehicle(vids[v]))
                    {
                        current_pi += (savedata.getNumBoughtUpgrades(vids[v]) * 10);

                        if (!serie.AllowsVehicle(vids[v], current_pi))
                        {
                            //not allowed even with maxed out upgrade
                            break;
                        }
                    }
                    else if (!did_exit && !serie.AllowsVehicle(vids[v], current_pi))
                    {
                        //not allowed and not bought
                        break;
                    }

                    // Reached only when the vehicle passed its test; the break stops the
                    // description search for this id.
                    selectable_vehicles_.Add(vehicle_descriptions_[d]);
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Unlike SetSeriesVehiclesSelectable this scans all vehicles, owned or not, at base PI plus
    /// bought upgrades, keeping those at or above min_performance_index that the series accepts.
    /// </summary>
    public void SetAvailableSeriesVehiclesSelectable(int series, int min_performance_index, SaveGame savedata)
    {
        selectable_vehicles_.Clear();
        EventSeries serie = GetSelectedSeriesGroup().series_list_[series];
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            int performance_index = vehicle_descriptions_[v].performanceindex_ + (savedata.getNumBoughtUpgrades(vehicle_descriptions_[v].id_) * 10);
            if (performance_index >= min_performance_index && serie.AllowsVehicle(vehicle_descriptions_[v].id_, performance_index))
            {
                selectable_vehicles_.Add(vehicle_descriptions_[v]);
            }
        }
    }
    /// <summary>
    /// Narrows the list to the one vehicle with this id, or leaves it empty when none matches.
    /// </summary>
    public void SetVehicleSelectable(int vehicle_id)
    {
        selectable_vehicles_.Clear();
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            if (vehicle_descriptions_[v].id_ == vehicle_id)
            {
                selectable_vehicles_.Add(vehicle_descriptions_[v]);
                break;
            }
        }
    }
    /// <summary>
    /// Builds the pool handed to GameInfo: a vehicle qualifies if the series accepts it at its base
    /// PI or at base plus 200. Example: base 400 is tested at 400 and 600, so a series that accepts
    /// only 600 still includes it.
    /// </summary>
    public void SetAllowedSeriesVehiclesToGameInfo(int series)
    {
        List<VehicleDescription> ai_vehicles = new List<VehicleDescription>();
        EventSeries serie = GetSelectedSeriesGroup().series_list_[series];
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            int lower_pi_limit = vehicle_descriptions_[v].performanceindex_;
            int upper_pi_limit = vehicle_descriptions_[v].performanceindex_ + 200;
            if (serie.AllowsVehicle(vehicle_descriptions_[v].id_, lower_pi_limit) || serie.AllowsVehicle(vehicle_descriptions_[v].id_, upper_pi_limit))
            {
                ai_vehicles.Add(vehicle_descriptions_[v]);
            }
        }
        SingletonManager.GameInfo.SetAllowedVehicles(ai_vehicles);
    }
    /// <summary>
    /// Returns the first series, in group then series order, that requires this vehicle and whose
    /// maximum PI the vehicle meets now but would pass after one more upgrade of ten. Example:
    /// maximum 500 and current 495 gives 505, so the series is returned; at 505 already it is not.
    /// </summary>
    public EventSeries IsSeriesNoLongerAvailableAfterUpgrade(int vehicle_id, int current_pi)
    {
        // Unknown vehicle ids return null before any series is scanned.
        VehicleDescription ci = GetVehicleDescription(vehicle_id);
        if (ci == null)
        {
            return null;
        }

        int pi_after_upgrade = current_pi + 10;
        for (int g = 0; g < series_group_.Length; g++)
        {
            for (int s = 0; s < series_group_[g].series_list_.Length; s++)
            {                
                int[] vids = series_group_[g].series_list_[s].RequiredVehicleIDs;
                for (int v = 0; v < vids.Length; v++)
                {
                    if (vids[v] == vehicle_id)
                    {
                        int pi_max = series_group_[g].series_list_[s].GetMaxPerformanceIndex();
                        if (current_pi <= pi_max && pi_after_upgrade > pi_max)
                        {
                            return series_group_[g].series_list_[s];
                        }
                    }
                }
            }
        }

        return null;
    }
    //---------------------------------------------------------------------------------------------------
    public EventSeries GetSelectedEventSeries()
    {
        // Both stored indices are checked against the current arrays, so either being out of range
        // gives null.
        if (selected_group_ < series_group_.Length && selected_series_ < series_group_[selected_group_].series_list_.Length)
        {
            return series_group_[selected_group_].series_list_[selected_series_];
        }
        return null;
    }
    //---------------------------------------------------------------------------------------------------
    private void setupGamestates()
    {
        SingletonManager.GameStateManager.createMenuStates();
    }
    //---------------------------------------------------------------------------------------------------
    public void SetObjectives()
    {
        SaveGame savedata = SingletonManager.SaveGame;

        // Raises the stored friend count to the community count when that is larger; it is never
        // lowered here.
        int num_friends = savedata.PlayerStats.GetValue("NumFriends");
        int me_fb = SingletonManager.CommunityManager.NumberOfFriends;
        if (num_friends < me_fb)
        {
            savedata.PlayerStats.SetValue("NumFriends", me_fb);
        }

        int completed_tiers = 0;
        int num_objectives = 0;
        int num_completed_objectives = 0;

        // num_objectives counts requirement entries over all objectives, completed_tiers sums the
        // saved tiers, and num_completed_objectives counts objectives whose stat passes
        // IsCompleted. Each objective's CurrentTier is refreshed from the save along the way.
        for (int o = 0; o < objectives_.Length; o++)
        {
            objectives_[o].CurrentTier = savedata.GetCompletedTier(objectives_[o].id_);
            num_objectives += objectives_[o].requirements_.Length;
            completed_tiers += objectives_[o].CurrentTier;
            if (objectives_[o].IsCompleted(savedata.PlayerStats.GetValue(objectives_[o].statname_)))
            {
                num_completed_objectives++;
            }
        }

        //update the menu notification
        top_menu_.SetObjectivesStatus(completed_tiers, num_objectives, num_completed_objectives);

        // GameInfo receives the same objective instances, with their refreshed CurrentTier.
        SingletonManager.GameInfo.SetObjectives(objectives_);
    }
    //---------------------------------------------------------------------------------------------------
    public void CheckObjectives(bool update_menu)
    {
        // Counts as SetObjectives does, but the menu update is optional and neither the NumFriends
        // stat nor GameInfo is touched.
        SaveGame savedata = SingletonManager.SaveGame;

        int completed_tiers = 0;
        int num_objectives = 0;
        int num_completed_objectives = 0;

        for (int o = 0; o < objectives_.Length; o++)
        {
            objectives_[o].CurrentTier = savedata.GetCompletedTier(objectives_[o].id_);
            num_objectives += objectives_[o].requirements_.Length;
            completed_tiers += objectives_[o].CurrentTier;
            if (objectives_[o].IsCompleted(savedata.PlayerStats.GetValue(objectives_[o].statname_)))
            {
                num_completed_objectives++;
            }
        }

        if (update_menu)
        {
            //update the menu notification
            top_menu_.SetObjectivesStatus(completed_tiers, num_objectives, num_completed_objectives);
        }

        // The first time any objective is completed, the objectives icon is marked and the
        // tutorial message shown, which also moves the icon's parent onto the tutorial layer.
        if (num_completed_objectives > 0 && !savedata.wasTutorialScreenShown(TutorialScreens.OBJECTIVE_MENU_INTRODUCTION))
        {
            top_menu_.tutorial_ui_.SetTutorialMarker(top_menu_.obj_tut_marker_, top_menu_.obj_icon_.transform.parent.gameObject);
            ShowTutorialMessage(1, Localization.Get("LB_MENUTUT_OBJECTIVES"), top_menu_.obj_icon_.transform.parent.gameObject);
        }
    }
    //---------------------------------------------------------------------------------------------------
    public void SetChallenges(bool check_with_upcoming_event)
    {
        // IDs come from the save. When filtering, a challenge tied to a series (series_id_ of 0 or
        // more) is dropped unless its series_name_ contains the selected series name.
        List<int> selected_challenges = SingletonManager.SaveGame.GetDailyChallengeIDs();

        //optional: remove some when an upcoming event is hooked up that has no connection to these challenges
        if (check_with_upcoming_event)
        {
            string selected_series = SingletonManager.GameInfo.SelectedSeries;
            if (selected_series != string.Empty)
            {
                // Removals are gathered first and applied after the loop so the list is not
                // changed while being indexed.
                List<int> to_remove = new List<int>();
                for (int c = 0; c < selected_challenges.Count; c++)
                {
                    Challenge challenge = GetDailyChallengeByID(selected_challenges[c]);
                    if (challenge.series_id_ >= 0 && !challenge.series_name_.Contains(selected_series))
                    {
                        to_remove.Add(selected_challenges[c]);
                    }
                }
                for (int r = 0; r < to_remove.Count; r++)
                {
                    selected_challenges.Remove(to_remove[r]);
                }
            }
        }


        // The remaining IDs keep their order in the array handed to GameInfo.
        Challenge[] challenges = new Challenge[selected_challenges.Count];
        for (int c = 0; c < challenges.Length; c++)
        {
            challenges[c] = GetDailyChallengeByID(selected_challenges[c]);
        }
        SingletonManager.GameInfo.SetChallenges(challenges);
    }
    //---------------------------------------------------------------------------------------------------
    public void InitTopMenu()
    {
        SaveGame savedata = SingletonManager.SaveGame;

        // Refreshes the top menu from the saved level, whereas Start derives the level from XP.
        top_menu_.SetPlayerLevelInfo(savedata.Username, savedata.current_playerlvl_, gameconfig_.levelsys_.GetPercentToNextLevel(savedata.current_playerlvl_, savedata.current_xp_));
        top_menu_.SetPlayerStats(savedata.current_cash_, savedata.current_premium_);
        top_menu_.status_bar_.LoadPlayerFBPicture(savedata.FacebookID);

        top_menu_.HideBatteryStatus();
    }
    //---------------------------------------------------------------------------------------------------
    public void SyncAchievements()
    {
        // Nothing is reported without platform authentication. If the achievement definitions are
        // not fetched yet, the award runs from the fetch callback instead of now.
        if (!ComponentSingleton<Platform>.Instance.IsAuthenticated())
        {
            return;
        }

        if (!ComponentSingleton<AchievementManager>.Instance.FetchedAchievementDefinition)
        {
            ComponentSingleton<AchievementManager>.Instance.FetchAchievementData(achievementsFetched);
            return;
        }

        awardCompletedObjectives();
    }
    //---------------------------------------------------------------------------------------------------
    void achievementsFetched(bool success)
    {
        // Awards whether or not the fetch succeeded.
        awardCompletedObjectives();
    }
    //---------------------------------------------------------------------------------------------------
    void awardCompletedObjectives()
    {
        SaveGame savedata = SingletonManager.SaveGame;
        for (int o = 0; o < objectives_.Length; o++)
        {
            int unlocked_tier = savedata.GetCompletedTier(objectives_[o].id_);
            // Every tier below the saved one is reported, e.g. tier 3 reports the achievement IDs
            // of tiers 0, 1 and 2; repeated calls report them again.
            for (int t = 0; t < unlocked_tier; t++)
            {
                ComponentSingleton<AchievementManager>.Instance.CompleteNonManagedAchievement(objectives_[o].GetAchievementID(t), false);
            }
        }
    }
    //---------------------------------------------------------------------------------------------------
    public bool hasObjectiveCompleted()
    {
        // True when at least one objective's stat passes IsCompleted.
        SaveGame savedata = SingletonManager.SaveGame;

        int num_completed_objectives = 0;
        for (int o = 0; o < objectives_.Length; o++)
        {
            if (objectives_[o].IsCompleted(savedata.PlayerStats.GetValue(objectives_[o].statname_)))
            {
                num_completed_objectives++;
            }
        }

        return num_completed_objectives > 0;
    }


    //---------------------------------------------------------------------------------------------------
    public void SetUpcomingReward()
    {
        GameInfo game_info = SingletonManager.GameInfo;
        SaveGame savedata = SingletonManager.SaveGame;
        
        // Picks the unowned vehicle with the lowest level requirement above the player's level; on
        // equal requirements the earlier one in the array is kept. The reward stays null when no
        // vehicle fits.
        int player_level = savedata.current_playerlvl_;
        VehicleDescription upcoming_vehicle = null;
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            if (!savedata.hasBoughtVehicle(vehicle_descriptions_[v].id_) && vehicle_descriptions_[v].levelreq_ > player_level)
            {
                if (upcoming_vehicle == null) { upcoming_vehicle = vehicle_descriptions_[v]; }
                else if (vehicle_descriptions_[v].levelreq_ < upcoming_vehicle.levelreq_) { upcoming_vehicle = vehicle_descriptions_[v]; }
            }
        }

        UpcomingCarReward ucr = null;
        if (upcoming_vehicle != null)
        {
            ucr = new UpcomingCarReward();
            ucr.id_ = upcoming_vehicle.id_;
            ucr.car_name_ = upcoming_vehicle.name_;
            ucr.car_pi_ = upcoming_vehicle.performanceindex_;
            ucr.price_ = upcoming_vehicle.price_;
            ucr.price_reduction_ = upcoming_vehicle.price_lvl_reduction_;
            ucr.required_level_ = upcoming_vehicle.levelreq_;
            ucr.category_name_ = upcoming_vehicle.category_;
            // Picture name is the category, an underscore and the vehicle's rank in that category,
            // e.g. a vehicle with two lower-level vehicles in category X gets X_3.
            ucr.picture_path_ = upcoming_vehicle.category_ + "_" + GetCategoryNumberOfVehicle(upcoming_vehicle).ToString();

            // The break leaves only the inner loop, so when series in several groups unlock with
            // this vehicle, the last group scanned supplies unlocks_group_ and unlocks_series_.
            for (int g = 0; g < series_group_.Length; g++)
            {
                EventSeries[] series_list = series_group_[g].series_list_;
                for (int s = 0; s < series_list.Length; s++)
                {
                    if (series_list[s].WillUnlockWithVehicle(this, upcoming_vehicle, savedata))
                    {
                        ucr.unlocks_group_ = g;
                        ucr.unlocks_series_ = series_list[s].SeriesName;
                        break;
                    }
                }
            }
        }

        game_info.SetUpcomingCarReward(ucr);


        // Challenges are filtered again against the selected series whenever the reward is set.
        SetChallenges(true);
    }
    //---------------------------------------------------------------------------------------------------
    public int GetCategoryNumberOfVehicle(VehicleDescription vehicle)
    {
        // Starts at 1 and counts vehicles of the same category with a strictly lower level
        // requirement, so vehicles sharing a requirement get the same number.
        int num = 1;
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            if (vehicle_descriptions_[v].category_ == vehicle.category_ && vehicle_descriptions_[v].levelreq_ < vehicle.levelreq_)
            {
                num++;
            }
        }
        return num;
    }
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    public VehicleDescription GetVehicleDescription(int vehicle_id)
    {
        // Linear search by id; null when none matches.
        for (int vd = 0; vd < vehicle_descriptions_.Length; vd++)
        {
            if (vehicle_descriptions_[vd].id_ == vehicle_id)
                return vehicle_descriptions_[vd];
        }
        return null;
    }
    //---------------------------------------------------------------------------------------------------
    public void SetPlayerVehicleDescription()
    {
        SaveGame savedata = SingletonManager.SaveGame;
        GameInfo game_info = SingletonManager.GameInfo;

        //get the last used vehicle
        int vehicle_id = 0;
        // last_vehicle_ is used as the id only when it is below the number of descriptions,
        // otherwise id 0; the chosen id is also written back to the save.
        if (game_info.last_vehicle_ < vehicle_descriptions_.Length) { vehicle_id = game_info.last_vehicle_; }

        savedata.last_vehicle_ = vehicle_id;
        for (int vd = 0; vd < vehicle_descriptions_.Length; vd++)
        {
            if (vehicle_descriptions_[vd].id_ == vehicle_id)
            {
                game_info.SelectedVehicle = vehicle_descriptions_[vd];
                break;
            }
        }

        //get the vehicle's upgrade status
        float[] vehicle_upgradestatus = null;
        // Upgrade levels become tenths, e.g. level 5 gives 0.5. With no saved levels or upgrades
        // disallowed, four zeros are used.
        int[] upgrade_levels = savedata.getUpgradeLevels(vehicle_id);
        if (upgrade_levels == null || !game_info.AllowUpgrades)
        {
            vehicle_upgradestatus = new float[4]{0,0,0,0};
        }
        else
        {
            vehicle_upgradestatus = new float[upgrade_levels.Length];
            for (int i = 0; i < upgrade_levels.Length; i++)
            { 
                vehicle_upgradestatus[i] = (float)upgrade_levels[i] / 10f;
            }
        }

        game_info.vehicle_upgradestatus_ = vehicle_upgradestatus;
    }
    //-----------------------------------------------------------------------
    public string GetEventSeriesGroupNameOfVehicle(int vehicle_id)
    {
        //search in series cups
        for (int sg = 0; sg < series_group_.Length; sg++)
        {
            // Returns the group name of the first series, in scan order, that lists the vehicle as
            // required; an empty string if none does.
            for (int e = 0; e < series_group_[sg].series_list_.Length; e++)
            {
                for (int v = 0; v < series_group_[sg].series_list_[e].RequiredVehicleIDs.Length; v++)
                {
                    if (series_group_[sg].series_list_[e].RequiredVehicleIDs[v] == vehicle_id)
                    {
                        return series_group_[sg].GroupName;
                    }
                }
            }
        }
        return string.Empty;
    }
    //-----------------------------------------------------------------------
    public int GetPerformanceIndexOfPlayerVehicle(int vehicle_id, SaveGame savegame)
    {
        // Unowned vehicles give -1 unless full_unlock_ is set; otherwise the result is base PI
        // plus ten per bought upgrade, or -1 for an unknown id.
        if (!full_unlock_ && !savegame.hasBoughtVehicle(vehicle_id))
        {
            return -1;
        }

        for (int vd = 0; vd < vehicle_descriptions_.Length; vd++)
        {
            if (vehicle_descriptions_[vd].id_ == vehicle_id)
            {
                return vehicle_descriptions_[vd].performanceindex_ + (savegame.getNumBoughtUpgrades(vehicle_id) * 10);
            }
        }
        return -1;
    }
    //---------------------------------------------------------------------------------------------------
    public int GetBestAvailablePerformanceIndex(SaveGame savegame)
    {
        // Highest effective PI in the current selectable list; 0 when the list is empty.
        int pi = 0;
        for (int v = 0; v < selectable_vehicles_.Count; v++)
        {
            int c_pi = selectable_vehicles_[v].performanceindex_ + (savegame.getNumBoughtUpgrades(selectable_vehicles_[v].id_) * 10);
            if (c_pi > pi)
            {
                pi = c_pi;
            }
        }
        return pi;
    }
    //---------------------------------------------------------------------------------------------------
    public bool IsVehicleAllowedInSelectedSeries(int vehicle_id,SaveGame savegame)
    {
        // False without a selected series, for unowned vehicles unless full_unlock_, and for
        // vehicles not in the selectable list; otherwise the series decides at the upgraded PI.
        EventSeries selected_series = GetSelectedEventSeries();
        if (selected_series == null)
        {
            return false;
        }
        if (!full_unlock_ && !savegame.hasBoughtVehicle(vehicle_id))
        {
            return false;
        }

        for (int v = 0; v < selectable_vehicles_.Count; v++)
        {
            if (selectable_vehicles_[v].id_ == vehicle_id)
            {
                int pi = selectable_vehicles_[v].performanceindex_ + (savegame.getNumBoughtUpgrades(selectable_vehicles_[v].id_) * 10);
                return selected_series.AllowsVehicle(vehicle_id,pi);
            }
        }

        return false;
    }
    //---------------------------------------------------------------------------------------------------
    public MaterialSwitch getMaterialSwitchFromAIProfile(VehicleDescription vehicle, int profile)
    {
        // Returns the material of the first series whose AI profile at this index uses the
        // vehicle; series without a profile collection, or with too few profiles, are skipped.
        for (int i = 0; i < series_group_.Length; i++)
        {
            EventSeries[] series_list = series_group_[i].series_list_;
            for (int j = 0; j < series_list.Length; j++)
            {
                if (series_list[j].ai_config_.profile_collection_ != null && profile<series_list[j].ai_config_.profile_collection_.Length && series_list[j].ai_config_.profile_collection_[profile].vehicle_.id_ == vehicle.id_)
                {
                    return series_list[j].ai_config_.profile_collection_[profile].material_;
                }
            }
        }
        
        return null;
    }
    //---------------------------------------------------------------------------------------------------
    public void OnSeriesTutorialAccepted()
    {
        // MainMenu is entered only once the unlock panel has finished hiding, through the
        // callback.
        top_menu_.tutorial_unlock_box_.HidePanel(OnSeriesTutorialHidden);
    }
    //---------------------------------------------------------------------------------------------------
    void OnSeriesTutorialHidden()
    {
        SingletonManager.GameStateManager.changeState("MainMenu");        
    }
    //---------------------------------------------------------------------------------------------------
    public void OnStatisticsSelected()
    {
        // Ignored while a message box is open or no state is active. From Objectives, Store or
        // BatteryChargeState the screen is replaced, elsewhere it is pushed on top, so moving
        // between these top-menu screens does not stack them.
        if (top_menu_.IsMessageBoxActive() || SingletonManager.GameStateManager.ActiveState == null)
        {
            return;
        }

        GameStateManager sm = SingletonManager.GameStateManager;
        string active_state = sm.GetActiveStateName();
        if (active_state == "Objectives" || active_state == "Store" || active_state == "BatteryChargeState")
        {
            sm.changeState("Statistics");
        }
        else
        {
            sm.pushState("Statistics");
        }

    }
    //---------------------------------------------------------------------------------------------------
    public void OnBatterySelected()
    {
        // Same routing as OnStatisticsSelected, with Statistics in the replace set in place of
        // this state.
        if (top_menu_.IsMessageBoxActive() || SingletonManager.GameStateManager.ActiveState == null)
        {
            return;
        }

        GameStateManager sm = SingletonManager.GameStateManager;
        string active_state = sm.GetActiveStateName();
        if (active_state == "Objectives" || active_state == "Store" || active_state == "Statistics")
        {
            sm.changeState("BatteryChargeState");
        }
        else
        {
            sm.pushState("BatteryChargeState");
        }
    }
    //---------------------------------------------------------------------------------------------------
    public void OnObjectivesSelected()
    {
        // Same routing again, here replacing BatteryChargeState, Store or Statistics.
        if (top_menu_.IsMessageBoxActive() || SingletonManager.GameStateManager.ActiveState == null)
        {
            return;
        }

        GameStateManager sm = SingletonManager.GameStateManager;
        string active_state = sm.GetActiveStateName();
        if (active_state == "BatteryChargeState" || active_state == "Store" || active_state == "Statistics")
        {
            sm.changeState("Objectives");
        }
        else
        {
            sm.pushState("Objectives");
        }
    }
    //---------------------------------------------------------------------------------------------------
    public void OpenCashStore()
    {
        openStore(false);
    }
    public void OpenPremiumStore()
    {
        openStore(true);
    }

    void openStore(bool show_premium)
    {
        if (top_menu_.IsMessageBoxActive() || SingletonManager.GameStateManager.ActiveState == null)
        {
            return;
        }

        // A PremiumStore entry makes the store open on premium; its absence means the cash store.
        Hashtable storedata = new Hashtable();
        if (show_premium)
        {
            storedata["PremiumStore"] = 1;
        }
        GameStateManager sm = SingletonManager.GameStateManager;
        string active_state = sm.GetActiveStateName();

        // An open store is switched to the requested type before the change or push below, which
        // runs in either case.
        if (active_state == "Store")
        {
            Store store = (Store)sm.ActiveState;
            if (store.IsPremiumStore != show_premium)
            {
                store.SwitchStoreType();
            }
        }
 
        if (active_state == "Objectives" || active_state == "Statistics")
        {
            sm.changeState("Store", storedata);
        }
        else
        {
            sm.pushState("Store", storedata);
        }
    }
    //---------------------------------------------------------------------------------------------------
    private void checkAvailableCars()
    {
        // Grants each unowned vehicle whose level requirement the player meets, through buyVehicle
        // with both extra arguments zero, refills the battery and logs telemetry; with several,
        // unlocked_vehicle_ ends as the last in array order.
        SaveGame savedata = SingletonManager.SaveGame;
        int player_level = savedata.current_playerlvl_;
        for (int v = 0; v < vehicle_descriptions_.Length; v++)
        {
            if (vehicle_descriptions_[v].levelreq_ <= player_level && !savedata.hasBoughtVehicle(vehicle_descriptions_[v].id_))
            {
                SingletonManager.GameInfo.unlocked_vehicle_ = vehicle_descriptions_[v].id_;
                savedata.buyVehicle(vehicle_descriptions_[v].id_, 0, 0);
                savedata.BatteryStatus = gameconfig_.total_fuel_charges_;
                TelemetryUtils.SetVehicleUnlockedTelemetry(player_level, vehicle_descriptions_[v].name_, vehicle_descriptions_[v].category_, "ProgressionUnlock", false);
            }
        }
    }
    //---------------------------------------------------------------------------------------------------
    private void checkForUpdates()
    {
        // Without pending update text only the stored files are applied; otherwise the text is
        // parsed and saved first, then cleared so it is handled once.
        string update_str = SingletonManager.ServerMessageController.LatestUpdate;
        if (string.IsNullOrEmpty(update_str))
        {
            applyUpdatedFiles();
            return;
        }
        gameconfigUpdated(update_str);

        SingletonManager.ServerMessageController.LatestUpdate = string.Empty;
    }
    //---------------------------------------------------------------------------------------------------
    void gameconfigUpdated(string gameconfig_data)
    {
        StaticDbg.__LOG("gameconfigUpdated");

        // For null or empty input got_data stays true, so the timestamp is still written; for real
        // text it turns true only once a name-content pair is parsed.
        bool got_data = true;
        if (gameconfig_data != null && gameconfig_data.Length > 0)
        {
            got_data = false;

            int a = 0;
            int b = 0;
            int c = 0;
            int len = gameconfig_data.Length;

            // Text before the first brace that contains html means a web page came back instead of
            // config data, so stored files are applied and nothing is saved or timestamped.
            int html_index = gameconfig_data.IndexOf('{');
            if (html_index != -1)
            {
                string first_part = gameconfig_data.Substring(0, html_index);
                if (first_part.Contains("html"))
                {
                    //did not get actual data
                    applyUpdatedFiles();
                    return;
                }
            }

            try
            {
                // Input is a run of name{content} pairs; a marks where the next name starts, b and
                // c the next opening and closing braces. Example: A{x}B{y} gives a=0, b=1, c=3, so
                // name A and content x; then a=4, b=5, c=7, so name B and content y.
                while ((b = gameconfig_data.IndexOf('{', b)) != -1 && (c = gameconfig_data.IndexOf('}', c)) != -1)
                {
                    //made sure we got proper sized substrings
                    if (b < c && a < b && a <= len && b <= len)
                    {
                        string fname = gameconfig_data.Substring(a, b - a);
                        string str = gameconfig_data.Substring(b + 1, c - b - 1);

                        // Trimming drops spaces and line breaks around names and contents, so
                        // pairs may sit on separate lines.
                        fname = fname.Trim();
                        str = str.Trim();

                        got_data = true;

                        StaticDbg.__LOG("saving config " + fname);
                        // Empty content writes no file, though the pair still counts as data for
                        // the timestamp.
                        if (str.Length > 0)
                        {
                            //messy special case for the current competition valid results are checked at a different time so store it aside
                            bool has_valid_results = false;
                            // A Competition block is held back when the saved competition result
                            // is still running by its own time base and IsSame reports the new
                            // data as a different competition, keeping the pending results in
                            // place.
                            if (fname.Contains("Competition"))
                            {
                                CompetitionResult result = SingletonManager.SaveGame.CompetitionResult;
                                if (result.LeaderboardID > 0 && result.BestOverall > 0)
                                {
                                    if ((result.UsesUTCTime && result.CompetitionEnd >= System.DateTime.UtcNow) ||
                                        (!result.UsesUTCTime && result.CompetitionEnd >= System.DateTime.Now))
                                    {
                                        has_valid_results = !CompetitionEvent.IsSame(result.LeaderboardName, str);
                                    }
                                }
                            }

                            if(!has_valid_results)
                            {
                                // Files land in persistentDataPath as name.cfg, the names
                                // applyUpdatedFiles reads, e.g. Vehicles becomes Vehicles.cfg.
                                string path = Application.persistentDataPath + "/" + fname + ".cfg";
                                if (isInsideFolder(Application.persistentDataPath, path))
                                {
                                    System.IO.StreamWriter file = new System.IO.StreamWriter(path);
                                    file.Write(str.ToCharArray());
                                    file.Close();
                                }
                                else
                                {
                                    StaticDbg.__LOG("skipping config outside of data folder " + fname);
                                }
                            }
                        }

                        // The next search starts past this pair; the next name begins right after
                        // the closing brace.
                        c++;
                        b++;
                        a = c;
                    }
                    else
                    {
                        // Misordered braces, such as a closing brace before the next opening one,
                        // stop parsing; files already written stay written.
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                // An exception ends parsing but still falls through to the timestamp check and
                // applyUpdatedFiles.
                StaticDbg.__LOG("Exception: Failed when applying configs " + e.ToString());
            }
        }

        if (got_data)
        {
            StaticDbg.__LOG("saving update timestamp");
            SingletonManager.SaveGame.LastGameUpdate = System.DateTime.UtcNow;
        }

        applyUpdatedFiles();
    }
    //---------------------------------------------------------------------------------------------------
    private static bool isInsideFolder(string base_folder, string path)
    {
        // Both paths are made absolute so any .. parts resolve before comparing, and the base gets
        // a trailing separator so a sibling like data2 is not taken as inside data. Example: a
        // name of ../x resolves to the parent folder and is skipped.
        string base_full = System.IO.Path.GetFullPath(base_folder + "/");
        char last = base_full[base_full.Length - 1];
        if (last != System.IO.Path.DirectorySeparatorChar && last != System.IO.Path.AltDirectorySeparatorChar)
        {
            base_full += System.IO.Path.DirectorySeparatorChar;
        }
        string full = System.IO.Path.GetFullPath(path);
        return full.StartsWith(base_full, System.StringComparison.Ordinal);
    }
    //---------------------------------------------------------------------------------------------------
    void applyUpdatedFiles()
    {
        try
        {
            // Game config is refreshed first; the files below then override track, event, vehicle,
            // upgrade, booster, objective and challenge entries, each only when its file exists.
            gameconfig_.UpdateFromStorageDevice();

            if (System.IO.File.Exists(Application.persistentDataPath + "/TrackData.cfg"))
            {
                StaticDbg.__LOG("update trackdata from storage");
                string[] track_config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/TrackData.cfg");
                UpdateTrackDataFromCSV(track_config);
            }

            if (System.IO.File.Exists(Application.persistentDataPath + "/EventData.cfg"))
            {
                StaticDbg.__LOG("update event data from storage");
                string[] event_config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/EventData.cfg");
                UpdateEventDataFromCSV(event_config);
            }

            if (System.IO.File.Exists(Application.persistentDataPath + "/Vehicles.cfg"))
            {
                StaticDbg.__LOG("update vehicles from storage");
                string[] vehicle_config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/Vehicles.cfg");
                UpdateVehiclesFromCSV(vehicle_config);
            }
            if (System.IO.File.Exists(Application.persistentDataPath + "/Upgrades.cfg"))
            {
                StaticDbg.__LOG("update upgrades from storage");
                string[] upgrade_config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/Upgrades.cfg");
                UpdateUpgradesFromCSV(upgrade_config);
            }
            if (System.IO.File.Exists(Application.persistentDataPath + "/Booster.cfg"))
            {
                StaticDbg.__LOG("update booster from storage");
                string[] booster_config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/Booster.cfg");
                UpdateBoosterFromCSV(booster_config);
            }
            if (System.IO.File.Exists(Application.persistentDataPath + "/Objectives.cfg"))
            {
                StaticDbg.__LOG("update objectives from storage");
                string[] config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/Objectives.cfg");
                UpdateObjectivesFromCSV(config);
            }

            if (System.IO.File.Exists(Application.persistentDataPath + "/Challenges.cfg"))
            {
                StaticDbg.__LOG("update challenges from storage");
                string[] config = System.IO.File.ReadAllLines(Application.persistentDataPath + "/Challenges.cfg");
                UpdateChallengesFromCSV(config);
            }

            if (ComponentSingleton<InAppStoreManager>.Instance != null)
            {
                ComponentSingleton<InAppStoreManager>.Instance.UpdateProductsFromDisk();
            }

            if (ComponentSingleton<NotificationService>.Instance != null)
            {
                ComponentSingleton<NotificationService>.Instance.UpdateFromStorageDevice();
            }

            // The call with true reports whether newer results are pending. The call with false
            // runs unless those newer results belong to a competition that is currently active,
            // which keeps that pending data.
            bool has_newer_results = competition_event_.UpdateFromStorageDevice(this, true);
            if (!has_newer_results || !competition_event_.IsCurrentlyActive())
            {
                //if we have newer results we need to keep the competition data we have pending (since we don't know if we are using those results or not)
                competition_event_.UpdateFromStorageDevice(this, false);
            }
        }
        catch (System.Exception e)
        {
            // An exception skips the remaining files, but the leaderboard and challenge timing
            // below is still copied.
            StaticDbg.__LOG("Exception: Failed to apply updated files " + e.ToString());
        }

        //do this last
        CommunityManager comm = SingletonManager.CommunityManager;
        // Copied after the update so the community timers use values from any freshly loaded
        // config.
        comm.lb_valid_time_ = gameconfig_.leaderboard_update_;
        comm.challenge_valid_time_ = gameconfig_.challengemode_.update_time_;
    }
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    public List<TrackDescription> UpdateTrackDataFromCSV(string[] track_config)
    {
        // The processed list exists only in the editor; at runtime each Update...FromCSV method
        // returns null.
        List<TrackDescription> processed = Application.isEditor ? new List<TrackDescription>() : null;
        for (int tr = 0; tr < track_config.Length; tr++)
        {
            string[] line = track_config[tr].Split(';');
            // Blank lines or an empty first field are skipped; the first field is parsed as an int
            // id, so a non-numeric id throws and is caught in applyUpdatedFiles.
            if (line.Length <= 0 || line[0].Trim().Length == 0) { continue; }

            TrackDescription track = null;
            for (int s = 0; s < series_group_.Length; s++)
            {
                // The first group holding the track wins.
                track = series_group_[s].GetTrack(System.Convert.ToInt32(line[0]));
                if (track != null) { break; }
            }
            if (track)
            {
                track.UpdateFromCSV(line);
                if (Application.isEditor)
                {
                    processed.Add(track);
                }
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    public List<EventConfig> UpdateEventDataFromCSV(string[] event_config)
    {
        List<EventConfig> processed = Application.isEditor ? new List<EventConfig>() : null;

        for (int ec = 0; ec < event_config.Length; ec++)
        {
            string[] line = event_config[ec].Split(';');
            if (line.Length <= 0 || line[0].Trim().Length == 0) { continue; }

            //search in series cups
            for (int s = 0; s < series_group_.Length; s++)
            {
                // No break here: every group holding an event config with this id receives the
                // line.
                EventConfig ev_config = series_group_[s].GetEventConfig(System.Convert.ToInt32(line[0]));
                if (ev_config)
                {
                    ev_config.UpdateFromCSV(line, null);
                    if (Application.isEditor)
                    {
                        processed.Add(ev_config);
                    }
                }
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    public List<Objective> UpdateObjectivesFromCSV(string[] objectives_config)
    {
        List<Objective> processed = Application.isEditor ? new List<Objective>() : null;
        for (int o = 0; o < objectives_config.Length; o++)
        {
            string[] obj = objectives_config[o].Split(';');
            // Lines with fewer than two fields are skipped; the first field is the id and only the
            // first matching objective is updated.
            if (obj.Length < 2) { continue; }

            int id = System.Convert.ToInt32(obj[0]);
            for (int x = 0; x < objectives_.Length; x++)
            {
                if (objectives_[x].id_ == id)
                {
                    objectives_[x].UpdateFromCSV(obj);
                    if (Application.isEditor)
                    {
                        processed.Add(objectives_[x]);
                    }
                    break;
                }
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    public List<Challenge> UpdateChallengesFromCSV(string[] challenges_config)
    {
        List<Challenge> processed = Application.isEditor ? new List<Challenge>() : null;
        for (int c = 0; c < challenges_config.Length; c++)
        {
            string[] chalg = challenges_config[c].Split(';');
            // Same rules as objectives: at least two fields, id first, first match updated.
            if (chalg.Length < 2) { continue; }

            int id = System.Convert.ToInt32(chalg[0]);
            for (int x = 0; x < daily_challenges_.Length; x++)
            {
                if (daily_challenges_[x].id_ == id)
                {
                    daily_challenges_[x].UpdateFromCSV(chalg);
                    if (Application.isEditor)
                    {
                        processed.Add(daily_challenges_[x]);
                    }
                    break;
                }
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    public List<VehicleDescription> UpdateVehiclesFromCSV(string[] vehicle_config)
    {
        List<VehicleDescription> processed = Application.isEditor ? new List<VehicleDescription>() : null;

        for (int v = 0; v < vehicle_config.Length; v++)
        {
            string[] line = vehicle_config[v].Split(';');
            // Same rules again for vehicles, matched on id_.
            if (line.Length < 2) { continue; }

            int id = System.Convert.ToInt32(line[0]);
            for (int s = 0; s < vehicle_descriptions_.Length; s++)
            {
                if (vehicle_descriptions_[s].id_ == id)
                {
                    vehicle_descriptions_[s].UpdateFromCSV(line);
                    if (Application.isEditor)
                    {
                        processed.Add(vehicle_descriptions_[s]);
                    }
                    break;
                }
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    public List<VehicleUpgradeDescription> UpdateUpgradesFromCSV(string[] upgrade_config)
    {
        List<VehicleUpgradeDescription> processed = Application.isEditor ? new List<VehicleUpgradeDescription>() : null;
        for (int v = 0; v < upgrade_config.Length; v++)
        {
            string[] line = upgrade_config[v].Split(';');
            // Same rules for upgrades, matched on id_.
            if (line.Length < 2) { continue; }

            int id = System.Convert.ToInt32(line[0]);
            for (int s = 0; s < vehicle_upgrades_.Length; s++)
            {
                if (vehicle_upgrades_[s].id_ == id)
                {
                    vehicle_upgrades_[s].UpdateFromCSV(line);
                    if (Application.isEditor)
                    {
                        processed.Add(vehicle_upgrades_[s]);
                    }
                    break;
                }
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    public List<Booster> UpdateBoosterFromCSV(string[] booster_config)
    {
        List<Booster> processed = Application.isEditor ? new List<Booster>() : null;

        for (int v = 0; v < booster_config.Length; v++)
        {
            // Boosters are matched by position, not id: line n updates booster n, lines beyond the
            // booster count are ignored, and blank lines are passed on too.
            if (v >= booster_.Length) { break; }
            string[] line = booster_config[v].Split(';');
            booster_[v].UpdateFromCSV(line);
            if (Application.isEditor)
            {
                processed.Add(booster_[v]);
            }
        }
        return processed;
    }
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    void updateBatteryStatus()
    {
        // Skipped when the fuel system is off or the battery display is hidden.
        if (!gameconfig_.UseFuelSystem() || !top_menu_.IsBatteryVisible()) { return; }

        // Throttled to one check per second of Time.time.
        if (update_battery_timer_ - Time.time <= 0.0f)
        {
            update_battery_timer_ = Time.time + 1.0f;
            SaveGame savedata = SingletonManager.SaveGame;
            float recharge_step_time = gameconfig_.fuel_recharge_time_;

            // Charges gained are whole recharge steps since the last drain, capped at the maximum.
            // Example: step 300 s and 700 s elapsed gives 2 charges; LastBatteryDrain is then set
            // to now, so the leftover 100 s do not count toward the next step.
            float seconds = (float)System.DateTime.Now.Subtract(savedata.LastBatteryDrain).TotalSeconds;
            if (seconds >= recharge_step_time && savedata.BatteryStatus < gameconfig_.total_fuel_charges_)
            {
                savedata.BatteryStatus += Mathf.FloorToInt(seconds / recharge_step_time);
                if (savedata.BatteryStatus > gameconfig_.total_fuel_charges_)
                {
                    savedata.BatteryStatus = gameconfig_.total_fuel_charges_;
                }
                savedata.LastBatteryDrain = System.DateTime.Now;
                // Saved at once so the refill is kept on disk.
                ComponentSingleton<ManagedSaveData>.Instance.Save();
                top_menu_.SetBatteryStatus(savedata.BatteryStatus);
            }
        }
    }
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    public int GetSeriesGroupNotifications(int series_group)
    {
        // Sums the per-series notifications of a group; 0 for an out-of-range or null group.
        if (series_group >= series_group_.Length || series_group_[series_group] == null) { return 0; }

        int count = 0;

        for (int e = 0; e < series_group_[series_group].series_list_.Length; e++)
        {
            count += GetEventSeriesNotifications(series_group, e);
        }

        return count;
    }
    //---------------------------------------------------------------------------------------------------
    public int GetEventSeriesNotifications(int series_group, int event_series)
    {
        if (series_group >= series_group_.Length
            || series_group_[series_group] == null
            || event_series >= series_group_[series_group].series_list_.Length
            || series_group_[series_group].series_list_[event_series] == null)
        {
            return 0;
        }

        CommunityManager comm = SingletonManager.CommunityManager;
        SaveGame saveGame = SingletonManager.SaveGame;

        int count = 0;

        EventSeries serie = series_group_[series_group].series_list_[event_series];

        //new rival beat notification
        var friendEvents = serie.GetFriendEvents();

        if (friendEvents == null)
        {
            return 0;
        }

        // Each friend event the player has won (best rank 1) adds one when the top leaderboard
        // score is at most the player's best_overall_; events without results add nothing.
        foreach (EventConfig ev in friendEvents)
        {
            RaceResult ev_res = saveGame.GetRaceResult(ev.id_);
            if (ev_res.best_rank_ != 1)
            {
                continue;
            }

            var scores = comm.GetLeaderboardResults(ev.lb_id_, true);
            if (scores == null || scores.Count <= 0)
            {
                continue;
            }

            if (scores[0].Score <= ev_res.best_overall_)
            {
                count++;
            }
        }

        //new race inside its cup is unlocked
        if (serie.IsUnlocked(this, saveGame) && serie.HasNewEvent(saveGame.RaceResults))
        {
            // At most one more is added when the series is unlocked and reports a new event.
            count++;
        }

        return count;
    }
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    public void ShowTutorialMessage(int type, string msg, GameObject tut_button)
    {
        // The mask holds a single layer, so while the message shows only the target button and the
        // tutorial UI take input; HideTutorialMessage must get the same button to restore it.
        ui_camera_.eventReceiverMask.value = 1 << ngui_tutorial_layer_; //only receive events by tutorial layer objects -> highlighted objects too       
        if (tut_button != null)
        {
            tut_button.layer = ngui_tutorial_layer_; //highlight the target
        }

        top_menu_.tutorial_ui_.ShowTutorialMessage(type, msg);
    }
    //---------------------------------------------------------------------------------------------------
    public void HideTutorialMessage(GameObject tut_button, System.Action callback)
    {
        // Input returns to the normal layer; a button not passed here stays on the tutorial layer.
        ui_camera_.eventReceiverMask.value = 1 << ngui_layer_; //receive events by normal layer
        if (tut_button != null)
        {
            tut_button.layer = ngui_layer_;
        }
        top_menu_.tutorial_ui_.HideTutorialMessage(callback);
    }
    //---------------------------------------------------------------------------------------------------
    public void LoginStateChanged(bool success)
    {
        // A failed login leaves the top menu as it is.
        if (!success)
        {
            return;
        }

        StaticDbg.__LOG("MenuScene - user logged in successfully");
        top_menu_.SetPlayerStats(SingletonManager.SaveGame.current_cash_, SingletonManager.SaveGame.current_premium_);
        top_menu_.UpdateUsername(SingletonManager.SaveGame.Username);
        top_menu_.status_bar_.LoadPlayerFBPicture(SingletonManager.SaveGame.FacebookID);
    }
    //---------------------------------------------------------------------------------------------------
    public List<EventConfig> GetEvents(int series, int cup, GameModeTypes mode)
    {
        // Null for out-of-range indices, otherwise every event of the cup, across its event
        // groups, whose mode matches.
        if (series >= series_group_.Length || cup >= series_group_[series].series_list_.Length) { return null; }

        List<EventConfig> list = new List<EventConfig>();

        for (int eg = 0; eg < series_group_[series].series_list_[cup].event_groups_.Length; eg++)
        {
            EventConfig[] events = series_group_[series].series_list_[cup].event_groups_[eg].events_;
            for (int ev = 0; ev < events.Length; ev++)
            {
                if (events[ev].mode_ == mode) { list.Add(events[ev]); }
            }
        }

        return list;
    }
    //---------------------------------------------------------------------------------------------------
    public string GetSeriesName(int series)
    {
        // Empty string for an out-of-range group; GetCupName does the same for an out-of-range
        // cup.
        if (series >= series_group_.Length) { return string.Empty; }
        return series_group_[series].group_name_; 
    }
    //---------------------------------------------------------------------------------------------------
    public string GetCupName(int series, int cup)
    {
        if (series >= series_group_.Length || cup >= series_group_[series].series_list_.Length) { return string.Empty; }
        return series_group_[series].series_list_[cup].series_name_;
    }
    //---------------------------------------------------------------------------------------------------
    public void DoFacebookRollback()
    {
        // The name becomes the platform name when authenticated, else the localized default;
        // FacebookID is cleared and saved before the top menu is refreshed.
        SaveGame savedata = SingletonManager.SaveGame;
        
        if (ComponentSingleton<Platform>.Instance.IsAuthenticated())
        {
            savedata.Username = ComponentSingleton<Platform>.Instance.GetUserName();
        }
        else
        {
            savedata.Username = Localization.Get("PLAYER_NAME");
        }

        savedata.FacebookID = string.Empty;

        ComponentSingleton<ManagedSaveData>.Instance.Save();

        top_menu_.UpdateUsername(savedata.Username);
        top_menu_.status_bar_.ResetPlayerPicture();
    }
    //---------------------------------------------------------------------------------------------------
    bool checkEscapeKey()
    {
        // Returns true on any Escape press, even when no branch applies. Priority is the
        // conversion box, then the unlock box, then quitting from MainMenu, then the back button's
        // handlers.
        if (!Input.GetKeyDown(KeyCode.Escape))
        {
            return false;
        }

        if (top_menu_.conversion_box_.Active)
        {
            top_menu_.conversion_box_.SendCloseMessage();
        }
        else if (top_menu_.unlock_box_.Active)
        {
            top_menu_.unlock_box_.SendCloseMessage();
        }
        else if (SingletonManager.GameStateManager.ActiveState != null && SingletonManager.GameStateManager.ActiveState.name == "MainMenu")
        {
            Application.Quit();
        }
        else if (top_menu_.back_button_ != null && top_menu_.back_button_.onClick != null && top_menu_.back_button_.onClick.Count > 0)
        {
            EventDelegate.Execute(top_menu_.back_button_.onClick);
        }

        return true;
    }
    //---------------------------------------------------------------------------------------------------
    public void RedeemGameCode(string code)
    {
        //send code to server
        StartCoroutine(SingletonManager.ServerMessageController.RedeemGameCode(code, codeRedeemed));
    }
    //---------------------------------------------------------------------------------------------------
    void codeRedeemed(string msg)
    {
        // Expects status,cash,premium, with status 0 meaning the reward is credited. Example:
        // 0,500,10 adds 500 cash and 10 premium. Empty replies or fewer than three values are
        // ignored; non-numeric values throw.
        StaticDbg.__LOG("codeRedeemed " + msg);

        if (string.IsNullOrEmpty(msg))
        {
            return;
        }

        string[] values = msg.Split(',');

        if(values.Length < 3)
        {
            return;
        }

        int status = System.Convert.ToInt32(values[0]);
        if(status == 0)
        {
            //add to savedata
            int cash = System.Convert.ToInt32(values[1]);
            int premium = System.Convert.ToInt32(values[2]);
            SaveGame savedata = SingletonManager.SaveGame;
            if (cash != 0)
            {
                // The animations receive the old balance and the amount, so they run before the
                // saved values are raised.
                top_menu_.currency_status_.AddCash(savedata.current_cash_,cash);
            }
            if (premium != 0)
            {
                top_menu_.currency_status_.AddPremium(savedata.current_premium_, premium);
            }

            savedata.current_cash_ += cash;
            savedata.current_premium_ += premium;

            ComponentSingleton<ManagedSaveData>.Instance.Save();
            StaticDbg.__LOG("awarding player " + cash + " " + premium);
        }
    }
    //--------------------------------------------------------------------------------------
    private void setCurrentContent()
    {
        StaticDbg.__LOG("setCurrentContent");

        // Each pack receives every array by ref, so later packs see what earlier ones produced.
        for (int c = 0; c < content_packs_.Length; c++)
        {
            content_packs_[c].AddSeriesContent(ref series_group_);
            content_packs_[c].AddVehiclesContent(ref vehicle_descriptions_);
            content_packs_[c].AddUpgradesContent(ref vehicle_upgrades_);
            content_packs_[c].AddObjectivesContent(ref objectives_);
            content_packs_[c].AddChallengeContent(ref daily_challenges_);
            content_packs_[c].AddBoosterContent(ref booster_);
            content_packs_[c].AddTrackContent(ref tracks_);
        }
    }
    //--------------------------------------------------------------------------------------
    public int GetDailyChallengeIDByRandomChance(SaveGame savedata, List<int> excluded_ids)
    {
        //challenge is connected to an event series e.g. "Win X in series Y"
        //give the player only one from those per day (if he has unlocked that series)
        //then also add some "show only xx%" to reduce the chance to show it
        int picked_id = -1;
        // Candidates exclude challenges with negative showup_min_ and excluded IDs; series-bound
        // ones need at least one unlocked series in their group, and an out-of-range series_id_
        // drops the challenge.
        List<Challenge> challenges_to_use = new List<Challenge>();

        for (int c = 0; c < daily_challenges_.Length; c++)
        {
            if (daily_challenges_[c].showup_min_ < 0)
            {
                continue;
            }

            bool found = true;
            for (int e = 0; e < excluded_ids.Count; e++)
            {
                if (daily_challenges_[c].id_ == excluded_ids[e])
                {
                    found = false;
                    break;
                }
            }

            if (!found) { continue; }


            int series_id = daily_challenges_[c].series_id_;
            if (series_id < 0)
            {
                challenges_to_use.Add(daily_challenges_[c]);

            }
            else if (series_id < series_group_.Length)
            {
                EventSeries[] serie_list = series_group_[series_id].series_list_;
                for (int s = 0; s < serie_list.Length; s++)
                {
                    if (serie_list[s].IsUnlocked(this, savedata))
                    {
                        challenges_to_use.Add(daily_challenges_[c]);
                        break;
                    }
                }
            }
        }

        // -1 when nothing qualifies.
        if (challenges_to_use.Count <= 0)
        {
            return picked_id;
        }

        // The roll runs from 0 up to the largest showup_max_, exclusive as Random.Range does for
        // ints; the first candidate whose inclusive min-max range holds it wins. Example: A 0-49
        // and B 50-99 roll 0 to 98, so A takes 0-49 and B 50-98.
        int pick_chances = 0;
        for (int c = 0; c < challenges_to_use.Count; c++)
        {
            if (pick_chances < challenges_to_use[c].showup_max_)
            {
                pick_chances = challenges_to_use[c].showup_max_;
            }
        }

        int iters = 0;
        // iters counts candidate checks, not rolls, and is tested only between rolls, so each roll
        // finishes its scan; if nothing is picked the first candidate is used.
        while (iters < 20 && picked_id < 0)
        {
            int chance = Random.Range(0, pick_chances);

            for (int c = 0; c < challenges_to_use.Count; c++)
            {
                iters++;

                if (chance < challenges_to_use[c].showup_min_ || chance > challenges_to_use[c].showup_max_)
                {
                    continue;
                }

                picked_id = challenges_to_use[c].id_;
                break;
            }
        }

        if(picked_id < 0)
        {
            picked_id = challenges_to_use[0].id_;
        }

        return picked_id;
    }
    //---------------------------------------------------------------------------------------------------
    public Challenge GetDailyChallengeByID(int id)
    {
        // Null when the array or the id is missing; null entries are skipped.
        if(daily_challenges_ == null)
        {
            return null;
        }

        for (int c = 0; c < daily_challenges_.Length; c++)
        {
            if (daily_challenges_[c] != null && daily_challenges_[c].id_ == id)
            {
                return daily_challenges_[c];
            }
        }
        return null;
    }
    //---------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------
    void checkRivalNotifications()
    {
        SaveGame saveGame = SingletonManager.SaveGame;
        CommunityManager comm = SingletonManager.CommunityManager;

        // Leaderboard IDs of friend events in unlocked series are gathered; if any lacks results,
        // all gathered IDs go out in one request, and the callback refreshes LevelSelection if it
        // is active.
        bool hasMissingData = false;

		var lb_ids = new List<int>();

        for (int c = 0; c < series_group_.Length; c++)
        {
            for (int e = 0; e < series_group_[c].series_list_.Length; e++)
            {
                if (!series_group_[c].series_list_[e].IsUnlocked(this, saveGame))
                {
                    continue;
                }

                var friendEvents = series_group_[c].series_list_[e].GetFriendEvents();
				for (var i = 0; i < friendEvents.Length; i++)
                {
					lb_ids.Add(friendEvents[i].lb_id_);

                    if (hasMissingData == false && comm.HasLeaderboardResults(friendEvents[i].lb_id_, true, true) == false)
                    {
                        hasMissingData = true;
                    }
                }
            }
        }

        if (hasMissingData)
        {
            var desc = new LeaderboardDataLoader.DownloadDescription(lb_ids, "Rivals", string.Empty, SingletonManager.SaveGame.CommunityID);
            StartCoroutine(SingletonManager.CommunityManager.DownloadSummaryScore(desc, true, rivalsDataDownloaded));
        }
	}

    //--------------------------------------------------------------------------------------
    public void SetUpcomingLBIDs()
    {
        GameInfo game_info = SingletonManager.GameInfo;

        EventSeries selected_serie = GetSelectedEventSeries();
        if (selected_serie == null || game_info.SelectedEvent == null)
        {
            game_info.upcoming_lbs_ = null;
            return;
        }

        GameModeTypes mode = game_info.SelectedEvent.mode_;
        // Only ladder, endurance and elimination events get upcoming leaderboard IDs; other modes
        // and missing selections clear them.
        if (mode == GameModeTypes.LADDER_RACE || mode == GameModeTypes.ENDURANCE
                || mode == GameModeTypes.ELIMINATION)
        {
            game_info.upcoming_lbs_ = selected_serie.GetLBIDsOfEventType(mode);
        }
        else
        {
            game_info.upcoming_lbs_ = null;
        }
    }
    //--------------------------------------------------------------------------------------
    void checkChallenges()
    {
        // The coroutine runs on this MonoBehaviour, so Unity stops it if the scene object is
        // destroyed.
        ChallengeDownloadDescription desc = new ChallengeDownloadDescription(SingletonManager.SaveGame.CommunityID);
        StartCoroutine(SingletonManager.CommunityManager.DownloadChallenges(desc, challengeDataDownloaded));
    }
    //--------------------------------------------------------------------------------------
    void rivalsDataDownloaded(bool success)
    {
        StaticDbg.__LOG("rivalsDataDownloaded " + success);
        // The ranking refresh happens only if LevelSelection is still active when the data
        // arrives.
        if (success && SingletonManager.GameStateManager.GetActiveStateName() == "LevelSelection")
        {
            ((LevelSelection)SingletonManager.GameStateManager.ActiveState).CheckFriendsRivalsRanking();
        }
    }
    //--------------------------------------------------------------------------------------
    void challengeDataDownloaded(bool success)
    {
        StaticDbg.__LOG("challengeDataDownloaded " + success);
        // Likewise, MainMenu checks challenges only if it is the active state on arrival.
        if (success && SingletonManager.GameStateManager.GetActiveStateName() == "MainMenu")
        {
            ((MainMenu)SingletonManager.GameStateManager.ActiveState).CheckChallenges();
        }
    }
    //--------------------------------------------------------------------------------------
    public TrackDescription GetTrackByID(int track_id)
    {
        // Linear search by trackid_; null if absent.
        for (int t = 0; t < tracks_.Length; t++)
        {
            if (tracks_[t].trackid_ == track_id) { return tracks_[t]; }
        }
        return null;
    }
    //--------------------------------------------------------------------------------------
    public List<TrackDescription> GetTracksForVehicleID(int vehicle_id)
    {
        // Every track whose SupportsVehicle accepts the id; an empty list if none does.
        List<TrackDescription> valid = new List<TrackDescription>();
        for (int t = 0; t < tracks_.Length; t++)
        {
            if (tracks_[t].SupportsVehicle(vehicle_id))
            {
                valid.Add(tracks_[t]);
            }
        }
        return valid;
    }
    //--------------------------------------------------------------------------------------
    public void showCarReward(VehicleDescription unlocked_car, MonoBehaviour bt_target)
    {
        // Fills the reward view as SetUpcomingReward builds its reward, including the
        // last-group-wins unlock search, and wires the close button to OnCloseCarReward on
        // bt_target.
        if (unlocked_car == null)
        {
            return;
        }

        SaveGame savedata = SingletonManager.SaveGame;

        UpcomingCarReward ucr = new UpcomingCarReward();
        ucr.id_ = unlocked_car.id_;
        ucr.car_name_ = unlocked_car.name_;
        ucr.car_pi_ = unlocked_car.performanceindex_;
        ucr.price_ = unlocked_car.price_;
        ucr.price_reduction_ = unlocked_car.price_lvl_reduction_;
        ucr.required_level_ = unlocked_car.levelreq_;
        ucr.category_name_ = unlocked_car.category_;
        ucr.picture_path_ = unlocked_car.category_ + "_" + GetCategoryNumberOfVehicle(unlocked_car).ToString();

        for (int g = 0; g < series_group_.Length; g++)
        {
            EventSeries[] series_list = series_group_[g].series_list_;
            for (int s = 0; s < series_list.Length; s++)
            {
                if (series_list[s].WillUnlockWithVehicle(this, unlocked_car, savedata))
                {
                    ucr.unlocks_group_ = g;
                    ucr.unlocks_series_ = series_list[s].SeriesName;
                    break;
                }
            }
        }

        car_reward_.ShowReward(ucr);
        car_reward_.SetButtonTarget(bt_target, "OnCloseCarReward");
    }
    //--------------------------------------------------------------------------------------
}
