using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/**
 * @brief Garage state.
 * 
 */
public class Garage : GameState
{
    public GameObject[]    vehicles_;
    public SharedTopMenu   top_menu_;
    public GarageUI        ui_;
    public float           rotation_speed_     = 30f;
    
    private string         prev_gamestate_     = string.Empty;
    private List<VehicleDescription> vehicle_descriptions_ = new List<VehicleDescription>();
    private Transform[]    rotation_t_;
    
    private int            pending_upgrade_    = -1;
    private int            pending_slot_       = -1;
    private int            cash_missing_       = -1;
    private int            premium_price_      = -1;
    
    private int            unlocked_group_     = -1;
    private int            unlocked_cup_       = -1;

    private bool           anim_active_        = false;
    
    private VehicleUpgradeDescription[] upgrades_;

    private CarRewardDescriptor car_reward_;
    
    public State current_state_ = State.NOT_ACTIVE;
    
    private int camera_layer_;
    
    private int selected_series_;

#region Derived methods
    public override void OnLoad()
    {
        camera_layer_ = LayerMask.NameToLayer("NGUI");
    }
    
    public override void OnEnter(Hashtable info)
    {
#if !SANS_MANAGED
        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        SaveGame savedata = SingletonManager.SaveGame;
        
        string prev_state = (string)info["PreviousState"];
        string series_name = string.Empty;
        bool selection_forced = info.ContainsKey("FullSelection");
        
        anim_active_ = false;
        upgrades_ = menu_scene.VehicleUpgradeDescriptions;
        car_reward_ = menu_scene.car_reward_;
        resetVariables();
        
        if (prev_state == "MainMenu" ||
            prev_state == "CupSelection" ||
            prev_state == "LevelSelection" || 
            prev_state == "CompetitionState" || 
            prev_state == "ChallengeMode")
        {
            prev_gamestate_ = prev_state;
        }
        
        selected_series_ = menu_scene.SelectedSeriesGroup;
        
        if (prev_gamestate_ == "MainMenu" || selection_forced)
        {
            current_state_ = prev_gamestate_ == "MainMenu" ? State.SHOWROOM : State.CHALLENGE_SELECTION;
            selected_series_ = 0;
            
            // Vehicles are not usable - only show description
            series_name = menu_scene.GetSeriesGroup(selected_series_).GroupPicture;
            menu_scene.SetSeriesGroupVehiclesSelectable(selected_series_);
            ui_.SelectCategory(selected_series_);
        }
        else if (prev_gamestate_ == "CupSelection" || info.ContainsKey("BuyCar"))
        {
            current_state_ = State.BUY_TO_UNLOCK;
            series_name = SingletonManager.GameInfo.SelectedSeries;
        }
        else
        {
            current_state_ = State.PREPARATION;
            series_name = SingletonManager.GameInfo.SelectedSeries;
        }
        
        vehicle_descriptions_ = menu_scene.SelectableVehicles;

        SingletonManager.SaveGame.UpdateDeliveries();

        // Do not allow back button in preparation mode
        if (current_state_ != State.PREPARATION)
            top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
        
        top_menu_.SetBackButton("LB_GARAGE", this);
        
        clearVehicles();

        ui_.offset_height_  = current_state_ == State.SHOWROOM || current_state_ == State.CHALLENGE_SELECTION;
        ui_.allow_selection_ = current_state_ != State.SHOWROOM;
        ui_.CreateVehicleCards(vehicle_descriptions_.Count);
        ui_.FillVehicleCards(series_name, vehicle_descriptions_, savedata);

        for (int i = 0; i < vehicle_descriptions_.Count; ++i)
            ui_.SetUpgradesStatus(i, getUpgradeDesc(vehicle_descriptions_[i].id_), savedata.getUpgradeLevels(vehicle_descriptions_[i].id_));
        
        createVehicles();
        
        ui_.Show();

        // Need categories only on showroom mode (where vehicles are not selectable)
        if (current_state_ == State.SHOWROOM || current_state_ == State.CHALLENGE_SELECTION)
            ui_.categories_.ShowPanel(null);
        else
            ui_.categories_.ClearPanel();
#endif
    }
    
    public override void OnLeave()
    {
        resetUIBoxes();
        resetVariables();
        current_state_ = State.NOT_ACTIVE;
        ui_.Hide();
    }

    public override void OnOverride()
    {
        resetUIBoxes();
        resetVariables();
        ui_.Hide();
    }
    
    public override void OnResume(Hashtable info)
    {
        ui_.Show();
        top_menu_.SetBackButton("LB_GARAGE", this);
    }
    
    public override void OnUpdate()
    {
        if (!ui_.IsAnimActive() && !car_reward_.AnimationActive())
        {
            float angle = Time.deltaTime * rotation_speed_;
            
            int _car = ui_.GetCurrentVehicle();
            if (_car < rotation_t_.Length && rotation_t_[_car] != null)
                rotation_t_[_car].RotateAround(rotation_t_[_car].position, rotation_t_[_car].up, angle);
            
            // Rotate wheel too
            ui_.RotateVehicleRotator(_car, angle);
        }
    }
    
    public override bool HasPendingTasks()
    {
        return isAnimActive();
    }

    public override void OnGUIUpdate()
    {
    }
    #endregion
    
    #region Methods
    private bool isAnimActive()
    {
        if (anim_active_ || ui_.IsAnimActive() || top_menu_.IsTextBoxAnimActive())
            return true;
        
        return false;
    }
    #endregion
    
    #region Callbacks
    private void OnExecuteBack()
    {
        anim_active_ = false;
        
        // Get rid of the category panel
        if (current_state_ == State.SHOWROOM || current_state_ == State.CHALLENGE_SELECTION)
            ui_.categories_.HidePanel(false, null);

        SingletonManager.GameStateManager.changeState(prev_gamestate_);
    }
    
    public void OnContinueSelected()
    {
#if !SANS_MANAGED
        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        SaveGame savedata = SingletonManager.SaveGame;
        
        // This is the current vehicle
        int id = getSelectedVehicleDesc().id_;
        
        if (!menu_scene.full_unlock_ && !savedata.hasBoughtVehicle(id))
            return;
        
        SingletonManager.GameInfo.last_vehicle_ = id;

        if (current_state_ == State.BUY_TO_UNLOCK)
        {
            SingletonManager.GameStateManager.changeState("LevelSelection");
            return;
        }

        if (current_state_ == State.CHALLENGE_SELECTION) 
        {
            Hashtable info = new Hashtable();
            info["TrackNeeded"] = true;
            SingletonManager.GameStateManager.changeState("ChallengeMode", info);
            return;
        }

        if (savedata.BatteryStatus > 0)
            SingletonManager.GameStateManager.changeState("PowerUpSelection");
        else
            menu_scene.OnBatterySelected();
#endif
    }

    public void OnVehicleCategorySelected(GameObject obj)
    {
        int series_group_id = System.Convert.ToInt32(obj.name.Substring(obj.name.IndexOf("_") + 1));
        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        SaveGame savedata = SingletonManager.SaveGame;
        EventSeriesGroup sgroup = menu_scene.GetSeriesGroup(series_group_id);
        
        if (sgroup == null)
            return;
        
        selected_series_ = series_group_id;
        menu_scene.SetSeriesGroupVehiclesSelectable(series_group_id);
        vehicle_descriptions_ = menu_scene.SelectableVehicles;
        
        clearVehicles();
        
        ui_.SelectCategory(series_group_id);
        ui_.CreateVehicleCards(vehicle_descriptions_.Count);
        ui_.FillVehicleCards(sgroup.GroupName, vehicle_descriptions_, savedata);
        
        for (int i = 0; i < vehicle_descriptions_.Count; ++i)
            ui_.SetUpgradesStatus(i, getUpgradeDesc(vehicle_descriptions_[i].id_), savedata.getUpgradeLevels(vehicle_descriptions_[i].id_));
        
        createVehicles();
    }
    
    public void OnUnlockSelected(GameObject selected_obj)
    {
#if !SANS_MANAGED
        string name = selected_obj.name;
        int slot_id = System.Convert.ToInt32(name.Substring(name.IndexOf("_") + 1));
        VehicleDescription vehicle_desc = getVehicleDesc(slot_id);
        
        if (vehicle_desc == null)
            return;
        
        SaveGame savedata = SingletonManager.SaveGame;
        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        int player_lvl = savedata.current_playerlvl_;
        int price = vehicle_desc.price_ - Mathf.RoundToInt(player_lvl * vehicle_desc.price_lvl_reduction_);

        if (SingletonManager.GameInfo.PromotionVehicle == vehicle_desc.id_)
            price = Mathf.RoundToInt(price * SingletonManager.GameInfo.PromotionPriceReduction);
        
        // Check if vehicle will unlock any series
        if (selected_series_ < menu_scene.SeriesGroups.Length)
        {
            EventSeries[] series = menu_scene.SeriesGroups[selected_series_].series_list_;
            
            for (int i = 0; i < series.Length; ++i)
            {
                if (series[i].WillUnlockWithVehicle(menu_scene, vehicle_desc, savedata))
                {
                    unlocked_group_ = selected_series_;
                    unlocked_cup_ = i;
                    break;
                }
            }
        }
        
        if (savedata.unlockVehicle(vehicle_desc.id_, price))
        {
            SingletonManager.SoundTools.playSoundOneShot("level_up_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_);
            top_menu_.AddPremium(savedata.current_premium_ + price, -price);

            ui_.UpdateVehicleCard(slot_id, vehicle_desc, savedata);
            
            setCarUnlockedTelemetry(savedata.current_playerlvl_, vehicle_desc);
            
            menu_scene.showCarReward(vehicle_desc, this);
            
            ui_.Hide();
        }
        else
            menu_scene.OpenPremiumStore();
#endif
    }
    
    public void OnUpgradeSelected(GameObject obj)
    {
#if !SANS_MANAGED
        VehicleDescription vehicle_desc = getSelectedVehicleDesc();
        
        if (vehicle_desc == null)
            return;
        
        int upgrade_id = System.Convert.ToInt32(obj.name.Substring(obj.name.IndexOf("_") + 1));
        VehicleUpgradeDescription upgrade_desc = getUpgradeDesc(vehicle_desc.id_);
        
        if (upgrade_desc == null)
            return;
        
        SaveGame savedata = SingletonManager.SaveGame;
        int current_level = savedata.getUpgradeLevel(upgrade_id, vehicle_desc.id_);
        int upgrade_to = current_level + 1;
        
        // Invalid level
        if (current_level >= upgrade_desc.tiers_.Length)
            return;
        
        // Item is being delivered to player
        if (savedata.HasActiveDelivery(upgrade_desc.id_))
            return;
        
        // Check that this upgrade will not cause any series to become unavailable
        int pi = vehicle_desc.performanceindex_ + (savedata.getNumBoughtUpgrades(vehicle_desc.id_)*10);
        EventSeries series_blocked = SingletonManager.MenuScene.IsSeriesNoLongerAvailableAfterUpgrade(vehicle_desc.id_, pi);
        
        // Upgrade will not cause any issue
        if (series_blocked == null)
        {
            buyUpgrade(vehicle_desc, upgrade_desc, upgrade_id, current_level, upgrade_to, savedata);
        }
        else
        {
            pending_upgrade_ = upgrade_id;
            
            ui_.Hide();
            string msg = Localization.Get("LB_UPGRADEWARNING_TXT");
            msg = msg.Replace("%1", vehicle_desc.name_);
            msg = msg.Replace("%2", series_blocked.SeriesName);
            
            top_menu_.message_box_.InitDecisionMessage(Localization.Get("LB_UPGRADEWARNING"), msg, this);
            top_menu_.message_box_.ShowPanel(null);
            
            SingletonManager.SoundTools.playSoundOneShot("show_info_box", 0, 1, false);
        }
#endif
    }
    
    private void buyUpgrade(VehicleDescription vehicle_desc, VehicleUpgradeDescription upgrade_desc, int upgrade_id, int current_level, int upgrade_to, SaveGame savedata)
    {
#if !SANS_MANAGED
        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        int upgrade_time = upgrade_desc.DeliveryTime(upgrade_to)*60;
        int upgrade_cash = upgrade_desc.GetCashPrice(current_level);
        int upgrade_premium = upgrade_desc.GetPremiumPrice(current_level);
        int slot_id = getVehicleSelectionEntry(vehicle_desc.id_);
        
        // Determine that a series will unlock with this upgrade
        if (selected_series_ < menu_scene.SeriesGroups.Length)
        {
            EventSeries[] series = menu_scene.SeriesGroups[selected_series_].series_list_;
            
            for (int i = 0; i < series.Length; ++i)
            {
                if (series[i].WillUnlockWithUpgrade(menu_scene, vehicle_desc, 10, savedata))
                {
                    unlocked_group_ = selected_series_;
                    unlocked_cup_ = i;
                    break;
                }
            }
        }
        
        if (menu_scene.full_unlock_ && !savedata.hasBoughtVehicle(vehicle_desc.id_))
            savedata.buyVehicle(vehicle_desc.id_);
        
        if (savedata.upgradeVehicle(vehicle_desc.id_, upgrade_id, upgrade_to, upgrade_cash, upgrade_premium, upgrade_time))
        {
            if (upgrade_time <= 0)
            {
                ui_.SetUpgradesStatus(slot_id, upgrade_desc, savedata.getUpgradeLevels(vehicle_desc.id_));
                ui_.UpdateVehicleCard(slot_id, vehicle_desc, savedata);
                ui_.pi_scaler_.ResetToBeginning();
                ui_.pi_scaler_.PlayForward();
            }
            
            // Play some sound
            float pitch = 1+(upgrade_to/10.0f);
            switch (upgrade_id)
            {
            case 0: SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_TOPSPEED, pitch, SingletonManager.AudioMixer.upgrade_vol_); break;
            case 1: SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_ACCELERATION, pitch, SingletonManager.AudioMixer.upgrade_vol_); break;
            case 2: SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_BRAKES, pitch, SingletonManager.AudioMixer.upgrade_vol_); break;
            case 3: SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_BOOST, pitch, SingletonManager.AudioMixer.upgrade_vol_); break;
            }
            
            SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.BUY, 1f, SingletonManager.AudioMixer.buy_vol_);


            // Refresh cash
            if (upgrade_cash > 0)
                top_menu_.AddCash(savedata.current_cash_ + upgrade_cash, -upgrade_cash);
            
            // Refresh premium
            if (upgrade_premium > 0)
                top_menu_.AddPremium(savedata.current_premium_ + upgrade_premium, -upgrade_premium);

            savedata.PlayerStats.SetValue("CarsUpgraded", savedata.getNumFullyUpgradedVehicles());

            ComponentSingleton<ManagedSaveData>.Instance.Save();

            if (unlocked_group_ >= 0 && !top_menu_.conversion_box_.Active)
                ShowNewSeriesUnlocked();
            else
                menu_scene.CheckObjectives(true);
        }
        else
        {
            if (upgrade_cash > 0)
            {
                menu_scene.OpenCashStore();
                SingletonManager.SoundTools.playSoundOneShot("default_button", 0, SingletonManager.AudioMixer.default_button_vol_, true, SingletonManager.AudioMixer.default_button_pitch_, SingletonManager.AudioMixer.default_button_pitch_ + 0.01f);
            }
            else
                menu_scene.OpenPremiumStore();
        }
#endif
    }
    
    private int getVehicleSelectionEntry(int vehicle_id)
    {
        if (vehicle_descriptions_.Count <= 0)
            return 0;
        
        for (int i = 0; i < vehicle_descriptions_.Count; ++i)
            if (vehicle_descriptions_[i].id_ == vehicle_id)
                return i;
        
        return 0;
    }
    
    private VehicleDescription getSelectedVehicleDesc()
    {
        if (vehicle_descriptions_.Count <= 0)
            return null;
        
        int num = ui_.GetCurrentVehicle();
        if (num >= vehicle_descriptions_.Count)
            return vehicle_descriptions_[0];

        return vehicle_descriptions_[num];
    }
    
    private VehicleDescription getVehicleDesc(int num)
    {
        if (num >= vehicle_descriptions_.Count)
            return null;
        
        return vehicle_descriptions_[num];
    }
    
    private VehicleUpgradeDescription getUpgradeDesc(int vehicle_id)
    {
        for (int i = 0; i < upgrades_.Length; ++i)
            if (upgrades_[i].id_ == vehicle_id)
                return upgrades_[i];
        
        return null;
    }
    
    private void clearVehicles()
    {
        if (vehicles_ == null)
            return;
        
        for (int i = 0; i < vehicles_.Length; ++i)
            if (vehicles_[i])
                GameObject.DestroyImmediate(vehicles_[i]);

        vehicles_ = null;
    }
    
    private void createVehicles()
    {
        if (vehicle_descriptions_.Count <= 0)
            return;
        
        clearVehicles();
        vehicles_ = new GameObject[vehicle_descriptions_.Count];
        rotation_t_ = new Transform[vehicle_descriptions_.Count];
        
        for (int i = 0; i < vehicle_descriptions_.Count; ++i)
        {
            vehicles_[i] = vehicle_descriptions_[i].vehicle_renderables_.createRenderables(null);
            setRenderablesToCameraLayer(i, vehicles_[i]);
            
            ui_.AttachVehicleToUI(i, vehicles_[i]);
        }
    }
    
    private void setRenderablesToCameraLayer(int num, GameObject vehicle)
    {
        if (vehicle == null)
            return;

        Transform t = vehicle.transform.FindChild("Chasis");

        if (t == null)
            return;
        
        if (num < rotation_t_.Length)
            rotation_t_[num] = t;
        
        MeshRenderer[] meshes = t.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < meshes.Length; ++i)
            meshes[i].gameObject.layer = camera_layer_;
        
        WheelRotator[] wheels = t.GetComponentsInChildren<WheelRotator>();
        for (int i = 0; i < wheels.Length; ++i)
            GameObject.Destroy(wheels[i]);
    }
    
    private void OnDestroy()
    {
        if (vehicles_ == null)
            return;
        
        for (int i = 0; i < vehicles_.Length; ++i)
            if (vehicles_[i])
                GameObject.Destroy(vehicles_[i]);
    }

    private void OnMessageAccepted()
    {
        int slot = ui_.GetCurrentVehicle();
        ui_.AllowContinueButton(slot, false);
        top_menu_.message_box_.HidePanel(OnMessageHidden);
    }

    public void OnCloseCarReward()
    {
        if (unlocked_group_ >= 0)
            car_reward_.HidePanel(ShowNewSeriesUnlocked);
        else
            car_reward_.HidePanel(restoreUI);

    }
    
    private void OnCupMessageAccepted()
    {
        top_menu_.unlock_box_.HidePanel(null);
        switchToNewlyUnlockedCup();
    }
    
    private void OnMessageDismissed()
    {
        pending_upgrade_ = -1;
        top_menu_.message_box_.HidePanel(OnMessageHidden);
    }
    
    private void OnCupMessageDismissed()
    {
        unlocked_group_ = -1;
        unlocked_cup_ = -1;
        top_menu_.unlock_box_.HidePanel(OnCupMessageHidden);
    }
    
    private void OnMessageHidden()
    {
        // Buy upgrade
        if (pending_upgrade_ >= 0)
        {
            VehicleDescription vehicle_desc = getSelectedVehicleDesc();
            
            if (vehicle_desc == null)
                return;
            
            VehicleUpgradeDescription upgrade_desc = getUpgradeDesc(vehicle_desc.id_);
            SaveGame savedata = SingletonManager.SaveGame;
            
            int current_level = savedata.getUpgradeLevel(pending_upgrade_, vehicle_desc.id_);
            int upgrade_to = current_level + 1;
            
            // Invalid level
            if (current_level >= upgrade_desc.tiers_.Length)
                return;
            
            // Item is being delivered to player
            if (savedata.HasActiveDelivery(upgrade_desc.id_))
                return;
            
            buyUpgrade(vehicle_desc, upgrade_desc, pending_upgrade_, current_level, upgrade_to, savedata);
        }
        
        ui_.Show();
    }
    
    private void OnCupMessageHidden()
    {
        resetVariables();
        restoreUI();
    }

    private void OnConvertPremium()
    {
        VehicleDescription vehicle_desc = getSelectedVehicleDesc();
        
        if (vehicle_desc == null || pending_upgrade_ < 0)
            return;
        
        VehicleUpgradeDescription upgrade_desc = getUpgradeDesc(vehicle_desc.id_);
        
        if (upgrade_desc == null)
            return;
        
        SaveGame savedata = SingletonManager.SaveGame;
        int current_level = savedata.getUpgradeLevel(pending_upgrade_, vehicle_desc.id_);
        int upgrade_to = current_level + 1;
        
        // Invalid level
        if (current_level >= upgrade_desc.tiers_.Length)
            return;
        
        // Item is being delivered to player
        if (savedata.HasActiveDelivery(upgrade_desc.id_))
            return;
        
        // Convert premium to cash
        if (savedata.current_premium_ >= premium_price_)
        {
            savedata.current_cash_ += cash_missing_;
            savedata.current_premium_ -= premium_price_;
            
            // N.B This will add the cash, and then subtract it making it count as cash bought
            top_menu_.AddPremium(savedata.current_premium_ + premium_price_, -premium_price_);
            
            buyUpgrade(vehicle_desc, upgrade_desc, pending_upgrade_, current_level, upgrade_to, savedata);
            
            TelemetryUtils.SetConversionTelemetry(premium_price_, savedata.current_premium_, "Upgrade");
        }
        else
        {
            SingletonManager.MenuScene.OpenPremiumStore();
        }
        
        ui_.Show();
        
        // We need to unlock series
        if (unlocked_group_ >= 0)
        {
            premium_price_ = -1;
            cash_missing_ = -1;
            pending_slot_ = -1;
            pending_upgrade_ = -1;
            top_menu_.conversion_box_.HidePanel(ShowNewSeriesUnlocked);
        }
        else
        {
            top_menu_.conversion_box_.HidePanel(null);
            resetVariables();
        }
    }
    
    private void OnConvertDismissed()
    {
        ui_.Show();
        top_menu_.conversion_box_.HidePanel(null);
        resetVariables();
    }
    
    private void resetVariables()
    {
        premium_price_      = -1;
        cash_missing_       = -1;
        pending_slot_       = -1;
        pending_upgrade_    = -1;
        
        unlocked_cup_       = -1;
        unlocked_group_     = -1;
    }
    
    private void resetUIBoxes()
    {
        if (car_reward_.Active)
            car_reward_.ClearPanel();
        
        if(top_menu_.message_box_.Active == true)
            top_menu_.message_box_.ClearPanel();
        
        if (top_menu_.unlock_box_.Active == true)
            top_menu_.unlock_box_.ClearPanel();
        
        if (top_menu_.conversion_box_.Active == true)
            top_menu_.conversion_box_.ClearPanel();
    }
    
    private void restoreUI()
    {
        SingletonManager.MenuScene.CheckObjectives(true);
        ui_.Show();
    }
    
    public void ShowNewSeriesUnlocked()
    {
        MenuSceneBase menu_scene = SingletonManager.MenuScene;
        
        if (unlocked_group_ < 0 || unlocked_cup_ < 0 || unlocked_group_ >= menu_scene.SeriesGroups.Length ||
            unlocked_cup_ >= menu_scene.SeriesGroups[unlocked_group_].series_list_.Length)
        {
            return;
        }
        
        EventSeriesGroup sgrp = menu_scene.SeriesGroups[unlocked_group_];
        EventSeries cup = sgrp.series_list_[unlocked_cup_];
        
        UIAtlas cup_atlas = unlocked_group_ < top_menu_.cup_atlas_.Length ? top_menu_.cup_atlas_[unlocked_group_] : top_menu_.cup_atlas_[0];
        top_menu_.unlock_box_.ShowCupUnlock(sgrp.GroupPicture, cup.SeriesName, cup.performanceindex_range_[0].ToString(), cup.SeriesPicture, cup_atlas, this);
        ui_.Hide();
    }
    
    private void switchToNewlyUnlockedCup()
    {
        if (unlocked_group_ < 0)
            return;
        
        SingletonManager.MenuScene.SelectSeriesGroup(unlocked_group_);
        SingletonManager.MenuScene.CheckObjectives(true);
        
        SingletonManager.GameStateManager.changeState("CupSelection");
    }
    
    private void setCarUnlockedTelemetry(int current_lvl, VehicleDescription vehicle)
    {
        if (vehicle == null)
            return;
        
        TelemetryUtils.SetVehicleUnlockedTelemetry(current_lvl, vehicle.name_, vehicle.category_, "Bought_" + current_state_.ToString(), true);
    }

#endregion
    
#region types
    public enum State
    {
        NOT_ACTIVE,
        PREPARATION,
        BUY_TO_UNLOCK,
        SHOWROOM,
        CHALLENGE_SELECTION,
    }
#endregion
}
