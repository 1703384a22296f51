/*
 * Drives the vehicle customization panel. InitUpgrades fills the car header labels and stores the
 * upgrade description. SetUpgradesStatus and ShowDeliveryWaitScreen then read that description for
 * tier counts and prices, so InitUpgrades has to run first. SetUpgradesStatus returns early while
 * no description is stored. Show(bool) also toggles the delivery block, which is the parent object
 * of delivery_title_.
 */
using UnityEngine;
using com.torvatec.framework;


public class CustomizationUI : PositionTweenedPanel
{
    public UILabel delivery_title_;
    public UILabel delivery_subtitle_;
    public UILabel delivery_time_;
    public UILabel delivery_price_;
    /// <summary>
    /// Indexed by upgrade slot: SetUpgradesStatus pairs upgrades[i] with pack i, and
    /// ShowDeliveryWaitScreen takes its title from the pack at the given index.
    /// </summary>
    public UpgradePackDescriptor[] upgrade_packs_ = new UpgradePackDescriptor[3];
    public UILabel car_name_;
    public UILabel car_category_;
    public UILabel car_performanceindex_;
    public UILabel car_max_performanceindex_;

    private VehicleUpgradeDescription current_desc_;

    public void Show(bool show_delivery_time)
    {
        NGUITools.SetActive(delivery_title_.transform.parent.gameObject, show_delivery_time);
        ShowPanel();
    }

    public void Hide()
    {
        HidePanel(false);
    }


    public void InitUpgrades(VehicleDescription vehicle, VehicleUpgradeDescription upgrade_desc, SaveGame savegame)
    {
        int num_added_upgrades = savegame.getNumBoughtUpgrades(vehicle.id_);

        car_name_.text = vehicle.name_;
        car_category_.text = SingletonManager.MenuScene.GetEventSeriesGroupNameOfVehicle(vehicle.id_);
        // The shown index is the base plus 10 per bought upgrade. For example, a base of 300 with
        // 4 upgrades shows 340, and the max label shows "/ 500" (base + 200).
        car_performanceindex_.text = (vehicle.performanceindex_ + num_added_upgrades * 10).ToString();
        car_max_performanceindex_.text = "/ " + (vehicle.performanceindex_ + 200).ToString();

        current_desc_ = upgrade_desc;
    }

    public void SetUpgradesStatus(int[] upgrades)
    {
        if (upgrades == null || current_desc_ == null)
            return;

        int num_tiers = current_desc_.tiers_.Length;

        for (int i = 0; i < upgrade_packs_.Length; i++)
        {
            if (i >= upgrades.Length)
                break;

            // A level above the tier count skips the pack and leaves its display as it was. A
            // level equal to the tier count marks the pack fully upgraded and writes no price. Any
            // lower level shows GetCashPrice for that level.
            if (upgrades[i] > num_tiers)
                continue;

            upgrade_packs_[i].SetUpgradeStatus(upgrades[i]);
            if (upgrades[i] == num_tiers)
            {
                upgrade_packs_[i].SetFullyUpgraded(true);
            }
            else
            {
                upgrade_packs_[i].SetFullyUpgraded(false);

                upgrade_packs_[i].upgrade_price_.text = current_desc_.GetCashPrice(upgrades[i]).ToString();
            }
        }
    }

    public void ShowDeliveryWaitScreen(int upgrade, int upgraded_steps, float delivery_time, int delivery_price)
    {
        if (upgrade >= upgrade_packs_.Length)
            return;

        // The step count is clamped to the tier count, so 7 steps with 5 tiers reads "UPGRADE
        // 5/5".
        if (upgraded_steps > current_desc_.tiers_.Length)
            upgraded_steps = current_desc_.tiers_.Length;

        delivery_title_.text = upgrade_packs_[upgrade].upgrade_name_.text;
        delivery_subtitle_.text = "UPGRADE " + upgraded_steps.ToString() + "/" + current_desc_.tiers_.Length.ToString();
        delivery_time_.text = Utils.ConvertTimeString(delivery_time, Utils.TimeType.MIN_SEC);
        delivery_price_.text = delivery_price.ToString();

        // The delivery block is switched on here whatever flag Show was last called with.
        NGUITools.SetActive(delivery_title_.transform.parent.gameObject, true);
    }
}
