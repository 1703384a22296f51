using System.Collections;
using System;
using UnityEngine;

/// <summary>
/// Implements the vehicle customization state of the menu
/// </summary>
public class Customization : GameState
{
    public CustomizationUI ui_;             //!< the UI class manages the UI for this state
    public SharedTopMenu top_menu_;         //!< top bar containing onscreen currency display and back button

    private int active_vehicle_;
    private bool delivery_pending_ = false; //!< wether a delivery is pending
    private float update_timer_ = 0.0f;     //!< update timer as we don't to query this every frame
    private bool no_longer_allowed_ = false;//!< did we invalidate our last cup
    int pending_upgrade_ = -1;              //!< is one of the avaible upgrades pending - which one?
    bool from_showroom_;
    //Object references
    private VehicleUpgradeDescription[] upgrades_ = null;
    private VehicleUpgradeDescription current_upgrade_desc_ = null;
    private VehicleDescription vehicle_desc_ = null;

    public override void OnLoad()
    {
    }

    /// <summary>
    /// Performs the full initialization of the vehicle customization screen 
    /// </summary>
    /// <param name="info">A container containing an entery SelectedVehicle which stores the id of the currently selected vehicle</param>
    public override void OnEnter(Hashtable info)
    {
        // Both keys are optional. A missing key keeps the value from the previous entry.
        if (info.ContainsKey("SelectedVehicle"))
            active_vehicle_ = (int)info["SelectedVehicle"];

        if (info.ContainsKey("FromShowroom"))
            from_showroom_ = (bool)info["FromShowroom"];

        // A decision left from an earlier visit must not trigger a purchase.
        pending_upgrade_ = -1;
        no_longer_allowed_ = false;

        upgrades_ = SingletonManager.MenuScene.VehicleUpgradeDescriptions;

        top_menu_.SetBackButton("LB_CUSTOMIZATION", this);

        vehicle_desc_ = SingletonManager.MenuScene.GetVehicleDescription(active_vehicle_);
        // If no upgrade description matches, current_upgrade_desc_ keeps its previous value.
        for (int i = 0; i < upgrades_.Length; ++i)
        {
            if (upgrades_[i].id_ == vehicle_desc_.id_)
            {
                current_upgrade_desc_ = upgrades_[i];
                break;
            }
        }

        // get upgrade levels for displayed vehicle
        SingletonManager.SaveGame.UpdateDeliveries();

        int[] upgrades = SingletonManager.SaveGame.getUpgradeLevels(active_vehicle_);

        // Show vehicle and its upgrade levels
        ui_.InitUpgrades(vehicle_desc_, current_upgrade_desc_, SingletonManager.SaveGame);
        ui_.SetUpgradesStatus(upgrades);

        delivery_pending_ = checkForDeliveries();
        ui_.Show(delivery_pending_);
    }

    public override void OnLeave()
    {
    }

    public override void OnOverride()
    {
    }

    /// <summary>
    /// Re-inits the vehicle customization screen after it has been overriden by another state
    /// </summary>
    /// <param name="info"></param>
    public override void OnResume(Hashtable info)
    {
        delivery_pending_ = checkForDeliveries();
        ui_.Show(delivery_pending_);
        top_menu_.SetBackButton("LB_CUSTOMIZATION", this);
     }

    /// <summary>
    /// Onces a second check for deliveries, done for the UI only
    /// </summary>
    public override void OnUpdate()
    {
        // Delivery status is polled at most once per second, and only while a delivery is pending.
        if (delivery_pending_ && update_timer_ - Time.time <= 0.0f)
        {
            update_timer_ = Time.time + 1.0f;
            bool delivery = checkForDeliveries();
            if (!delivery)
            {
                ui_.InitUpgrades(vehicle_desc_, current_upgrade_desc_, SingletonManager.SaveGame);
                ui_.SetUpgradesStatus(SingletonManager.SaveGame.getUpgradeLevels(active_vehicle_));
                ui_.Show(delivery);
                delivery_pending_ = false;
            }
        }
    }

    public override bool HasPendingTasks()
    {
        return ui_.AnimationActive();
    }

    public override void OnGUIUpdate()
    {
    }

    /// <summary>
    /// When an upgrade pack was selected, upgrade the vehicle
    /// </summary>
    /// <param name="obj">The upgrade pack selected</param>
    void OnSelectUpgradePack(GameObject obj)
    {
        // The button name is expected in the form "prefix_id", and the id is read after the first
        // underscore. For example, "Upgrade_2" gives 2. A non-numeric suffix throws.
        int upgrade_id = Convert.ToInt32(obj.name.Substring(obj.name.IndexOf("_") + 1));
        SaveGame savedata = SingletonManager.SaveGame;
        int curr_level = savedata.getUpgradeLevel(upgrade_id, active_vehicle_);
        int upgrade_level = curr_level + 1;

        // A level equal to the tier count is already the maximum.
        if (curr_level >= current_upgrade_desc_.tiers_.Length)
            return;         // already reached maxed upgrade

        if (savedata.HasActiveDelivery(current_upgrade_desc_.id_))
            return;     //restriction, don't allow more than one upgrade per vehicle at a time

        // The performance index is the base value plus 10 per bought upgrade. For example, 300 + 4
        // × 10 = 340.
        int new_perfindex = vehicle_desc_.performanceindex_ + savedata.getNumBoughtUpgrades(active_vehicle_) * 10;

        // Coming from the showroom skips the check for series the vehicle would lose.
        EventSeries series = from_showroom_ ? null : SingletonManager.MenuScene.IsSeriesNoLongerAvailableAfterUpgrade(active_vehicle_, new_perfindex);
        if (series == null)
            buyUpgrade(upgrade_id, curr_level, upgrade_level, savedata);
        else
        { 
            // The chosen upgrade is remembered, and the purchase continues in OnMessageHidden once
            // the decision box has moved away.
            pending_upgrade_ = upgrade_id;
            ui_.Hide();
            top_menu_.message_box_.InitDecisionMessage("WARNING", "The " + vehicle_desc_.name_ +
                " will no longer be allowed to participate in the\n " + series.SeriesName + 
                " cup if you upgrade your car. Do you still want to buy this upgrade?", this);
            top_menu_.message_box_.ShowPanel(null);

            SingletonManager.SoundTools.playSoundOneShot("show_info_box", 0, 1.0f, false);
        }
    }
    
    /// <summary>
    /// Buys an upgrade and orders a delivery if needed
    /// </summary>
    /// <param name="upgrade_id">Upgrade id</param>
    /// <param name="current_level">Current level of the upgrade</param>
    /// <param name="upgrade_level">New level of the upgrade</param>
    /// <param name="savedata">Save data</param>
    void buyUpgrade(int upgrade_id, int current_level, int upgrade_level, SaveGame savedata)
    {
        // Calculate how much it will cost to buy this upgrade and how long it will take to deliver it
        int deliverytime = current_upgrade_desc_.DeliveryTime(upgrade_level) * 60;
        // The price is looked up by the current level, not the new one.
        int price = current_upgrade_desc_.GetCashPrice(current_level);

        // Buy upgrade and start delivery
        if (savedata.upgradeVehicle(active_vehicle_, upgrade_id, upgrade_level, price, 0, deliverytime))
        {
            if (deliverytime > 0)    // Show delivery UI
            {
                delivery_pending_ = checkForDeliveries();
            }
            else    // Update UI
            {
                ui_.InitUpgrades(vehicle_desc_, current_upgrade_desc_, SingletonManager.SaveGame);
                ui_.SetUpgradesStatus(savedata.getUpgradeLevels(active_vehicle_));
            }


            // The pitch rises with the level. For example, level 3 gives 1.3.
            float pitch = 1.0f + (float)upgrade_level / 10.0f;

            // Only upgrade ids 0 to 3 have their own sound. The buy sound below plays for every
            // id.
            switch (upgrade_id)
            {
                case 0:
                    SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_TOPSPEED, pitch, SingletonManager.AudioMixer.upgrade_vol_);
                    break;

                case 1:
                    SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_ACCELERATION, pitch, SingletonManager.AudioMixer.upgrade_vol_);
                    break;

                case 2:
                    SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_BRAKES, pitch, SingletonManager.AudioMixer.upgrade_vol_);
                    break;

                case 3:
                    SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.UPGRADE_BOOST, pitch, SingletonManager.AudioMixer.upgrade_vol_);
                    break;
            }

            SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.BUY, 1.0f, SingletonManager.AudioMixer.buy_vol_);
            // current_cash_ has already been reduced, so the animation starts from the total
            // before the purchase.
            top_menu_.AddCash((savedata.current_cash_ + price), -price);

            ComponentSingleton<ManagedSaveData>.Instance.Save();
        }
    }

    /// <summary>
    /// Skip delivery time and get all upgrades instantly by purchasing them with premium
    /// Called when skip time button was pressed
    /// </summary>
    void OnInstantDeliverySelected()
    {
        SaveGame save_data = SingletonManager.SaveGame;

        DeliveryDesc desc = save_data.GetActiveDelivery(current_upgrade_desc_.id_);
        int[] upgrades = save_data.getUpgradeLevels(active_vehicle_);
        if (desc == null || desc.subid_ < 0 || desc.subid_ >= upgrades.Length)
            return;

        // Remaining seconds equal the delivery time minus the time elapsed since purchase.
        int delivery_time = desc.deliverytime_;
        delivery_time -= (int)(DateTime.Now.Subtract(desc.time_of_purchase_).TotalSeconds);

        // 12 Seconds per Premium
        int price = 0;
        // The price is one premium per 12 remaining seconds, rounded down with a minimum of 1. For
        // example, 100 seconds cost 8, 5 seconds cost 1, and an expired delivery costs 0.
        if (delivery_time > 0)
        {
            price = delivery_time / 12;
            if (price <= 0)
                price = 1;
        }
        else
            price = 0;

        if (save_data.RemoveDelivery(desc.object_id_, desc.subid_, price))
        {
            // Update UI
            delivery_pending_ = false;
            ui_.InitUpgrades(vehicle_desc_, current_upgrade_desc_, SingletonManager.SaveGame);
            ui_.SetUpgradesStatus(save_data.getUpgradeLevels(active_vehicle_));
            ui_.Show(false);

            // The premium display animates down from the balance before the skip.
            top_menu_.AddPremium((save_data.current_premium_ + price), -price);
            ComponentSingleton<ManagedSaveData>.Instance.Save();
        }
    }

    /// <summary>
    /// Executed via the back button, navigate to the previous state by a fadeout animation
    /// </summary>
    void OnExecuteBack()
    {
        ui_.Hide();
        // After the player accepts losing a cup, the back button leads to cup selection instead of
        // the garage.
        if (no_longer_allowed_)
            SingletonManager.GameStateManager.changeState("CupSelection");
        else
            SingletonManager.GameStateManager.changeState("Garage");
    }

    /// <summary>
    /// Check for deliveries of the current vehicle, if one is found a message shows this to the user
    /// also solves the status and addes skip time buttons that allow instant delivery
    /// </summary>
    /// <returns>returns wether a delivery is pending</returns>
    bool checkForDeliveries()
    {
        SaveGame save_data = SingletonManager.SaveGame;

        DeliveryDesc desc = save_data.GetActiveDelivery(current_upgrade_desc_.id_);
        int[] upgrades = save_data.getUpgradeLevels(active_vehicle_);
        // subid_ must be a valid index into the upgrade levels, because it is used below to show
        // the next level.
        if (desc == null || desc.subid_ < 0 || desc.subid_ >= upgrades.Length)
            return false;

        int delivery_time = desc.deliverytime_;
        delivery_time -= (int)(DateTime.Now.Subtract(desc.time_of_purchase_).TotalSeconds);

        // An expired delivery is completed here at no cost, and no wait screen is shown.
        if (delivery_time <= 0)
        {
            // Instant delivery
            save_data.RemoveDelivery(desc.object_id_, desc.subid_, 0);
            return false;
        }

        // 12 Seconds per Premium
        int price = delivery_time / 12;
        if (price <= 0)
            price = 1;

        // The wait screen shows the level being delivered, which is the current level plus one.
        ui_.ShowDeliveryWaitScreen(desc.subid_, upgrades[desc.subid_] + 1, delivery_time, price);
        return true;
    }

    /// <summary>
    /// When decision box for invalidating cup was accepted, we remember this and
    /// continue once we are done with it
    /// </summary>
    void OnMessageAccepted()
    {
        no_longer_allowed_ = true;
        top_menu_.message_box_.HidePanel(OnMessageHidden);
    }

    /// <summary>
    /// When decision box for invalidating a cup was canceled, we continue normally
    /// </summary>
    void OnMessageDismissed()
    {
        pending_upgrade_ = -1;
        top_menu_.message_box_.HidePanel(OnMessageHidden);
    }

    /// <summary>
    /// On user response to the invalidation decision box, this method gets called
    /// especially needed because the message box requires some time to move off screen
    /// </summary>
    void OnMessageHidden()
    {
        // pending_upgrade_ is -1 when the warning was dismissed. The tier and delivery checks are
        // repeated before buying.
        if (pending_upgrade_ >= 0)
        {
            SaveGame savedata = SingletonManager.SaveGame;
            int curr_level = savedata.getUpgradeLevel(pending_upgrade_, active_vehicle_);
            int upgrade_level = curr_level + 1;

            if (curr_level >= current_upgrade_desc_.tiers_.Length)
                return;         // already reached maxed upgrade

            if (savedata.HasActiveDelivery(current_upgrade_desc_.id_))
                return;     //restriction, don't allow more than one upgrade per vehicle at a time
            buyUpgrade(pending_upgrade_, curr_level, upgrade_level, savedata);
        }
        // The UI was hidden for the decision box, so it is shown again with fresh delivery status.
        delivery_pending_ = checkForDeliveries();
        ui_.Show(delivery_pending_);

    }
}
