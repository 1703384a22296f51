/*
 * Lays out a horizontal strip of vehicle cards, 1160 units apart, inside a scrolling panel, and
 * fills each card with status, price and performance values from the save data. Card 0 is a
 * template: CreateVehicleCards clones it for the other slots, so it runs before FillVehicleCards
 * and the per-slot setters. The panel's x position selects the current card, since scrolling left
 * by one offset moves one card to the right. GetCurrentVehicle and IsAnimActive both read that
 * position.
 */
using UnityEngine;
using System.Collections.Generic;

public class GarageUI : MonoBehaviour
{
    public UIPanel panel_;
    public PositionTweenedPanel categories_;
    public VehicleCard[]        vehicle_cards_;
    public UILabel[]            category_labels_;
    public UISprite[]           category_bgs_;
    public TweenScale           pi_scaler_;
    public bool                 offset_height_;
    public bool                 allow_selection_;

    private Transform panel_t_;
    /// <summary>
    /// Horizontal distance between neighbouring cards; the panel scrolls to -(index * offset_) to
    /// centre a card.
    /// </summary>
    private float offset_ = 1160f;

    // Use this for initialization
    private void Awake()
    {
        panel_t_ = panel_.transform;
    }

    public void Show() { NGUITools.SetActive(this.gameObject, true); }

    public void Hide() { NGUITools.SetActive(this.gameObject, false); }

    public bool IsAnimActive()
    {
        if (categories_.AnimationActive())
            return true;

        // check if vehicle card actions are finished
        for (int i = 0; i < vehicle_cards_.Length; ++i)
        {
            // A card sits within 1 unit of the panel's negated x only when the panel has settled
            // on it. While the panel is between cards the loop finds none, and true is returned.
            if (Mathf.Abs(-panel_t_.localPosition.x - vehicle_cards_[i].transform.localPosition.x) <= 1.0f)
                return categories_.AnimationActive();
        }

        return true;
    }

    public void CreateVehicleCards(int num_cards)
    {
        // Nothing happens without cards requested or a template card.
        if (num_cards <= 0 || vehicle_cards_.Length <= 0) { return; }
        // Only rebuilds when the count changes; an equal count keeps the existing cards and their
        // positions.
        if (num_cards != vehicle_cards_.Length)
        {
            // Destroys every clone but keeps the template at index 0 before the array is resized.
            clearVehicleCards();

            System.Array.Resize<VehicleCard>(ref vehicle_cards_, num_cards);

            Transform e_t = vehicle_cards_[0].transform;
            // The template's height is 55 when offset_height_ is set, else 0; clones copy it.
            e_t.localPosition = new Vector3(e_t.localPosition.x, offset_height_ ? 55.0f : 0.0f, 0.0f);

            for (int i = 1; i < num_cards; ++i)
            {
                vehicle_cards_[i] = UnityEngine.Object.Instantiate(vehicle_cards_[0]) as VehicleCard;
                GameObject e = vehicle_cards_[i].gameObject;
                e.name = "VehicleCard_" + i.ToString();
                Utils.SetChild(e, e_t.parent);
                Vector3 new_pos = new Vector3(i * offset_, 0.0f, 0.0f);
                // E.g. card 2 sits 2320 units right of the template.
                e.transform.localPosition = e_t.localPosition + new_pos;
            }
        }
    }

    private void clearVehicleCards()
    {
        // Starts at 1 so the template is kept.
        for (int i = 1; i < vehicle_cards_.Length; ++i)
        {
            if (vehicle_cards_[i])
            {
                DestroyImmediate(vehicle_cards_[i].gameObject);
                vehicle_cards_[i] = null;
            }
        }
    }

    public void FillVehicleCards(string series, List<VehicleDescription> vehicles, SaveGame savedata)
    {
        VehicleCardStatus vcs = VehicleCardStatus.LOCKED;
        MenuSceneBase ms_ = SingletonManager.MenuScene;
        GameInfo game_info_ = SingletonManager.GameInfo;

        int player_level = savedata.current_playerlvl_;
        // A vehicle just unlocked takes precedence over the last one used; -1 means none.
        int vehicle_to_unlock = (game_info_.unlocked_vehicle_ >= 0) ? game_info_.unlocked_vehicle_ : savedata.last_vehicle_;

        int focused_card = -1;
        for (int i = 0; i < vehicles.Count; ++i)
        {
            // Vehicles beyond the number of cards are left out.
            if (i >= vehicle_cards_.Length) { break; }
            if (vehicle_cards_[i] == null) { continue; }

            int pindex = vehicles[i].performanceindex_;
            // The maximum is taken from the base index before upgrades are added.
            int max_pindex = pindex + 200;
            // Status priority: bought (or all unlocked), then locked by level, then pending
            // delivery, else purchasable.
            if (ms_.full_unlock_ || savedata.hasBoughtVehicle(vehicles[i].id_))
            {
                // Only an owned vehicle can become the focused card.
                if (vehicle_to_unlock == vehicles[i].id_) focused_card = i;
                vcs = VehicleCardStatus.HAS_BOUGHT;
                // Each bought upgrade adds 10, e.g. base 300 with 4 upgrades shows 340 out of 500.
                pindex += (savedata.getNumBoughtUpgrades(vehicles[i].id_) * 10);
            }
            else if (player_level < vehicles[i].levelreq_)
            {
                vcs = VehicleCardStatus.LOCKED;
            }
            else if (savedata.HasActiveDelivery(vehicles[i].id_))
            {
                vcs = VehicleCardStatus.DELIVERY_PENDING;
            }
            else
            {
                vcs = VehicleCardStatus.CAN_BUY;
            }

            // Price drops with player level, e.g. 10000 - round(12 * 50) = 9400. A promotion then
            // multiplies it, e.g. by 0.8 to 7520.
            int vehicle_price = vehicles[i].price_ - Mathf.RoundToInt(player_level * vehicles[i].price_lvl_reduction_);

            if (vehicles[i].id_ == game_info_.PromotionVehicle)
            {
                vehicle_price = Mathf.RoundToInt(vehicle_price * game_info_.PromotionPriceReduction);
                vehicle_cards_[i].SetPromotionOfferDescription(game_info_.CurrentPromotion);
            }
            else
            {
                vehicle_cards_[i].ShowPromotionOfferDescription(false);
            }

            vehicle_cards_[i].allow_selection_ = allow_selection_;
            vehicle_cards_[i].SetStatus((int)vcs);
            vehicle_cards_[i].SetDescription(vehicles[i].name_, series, vehicles[i].levelreq_, vehicle_price, pindex, max_pindex);
        }

        if (focused_card >= 0)
        {
            // Springs the panel so the focused card is centred.
            SpringPanel.Begin(panel_.gameObject, new Vector3(-(focused_card * offset_), panel_.transform.localPosition.y, 0.0f), 100.0f);
        }

        // Clears the unlock marker so later fills fall back to last_vehicle_.
        game_info_.unlocked_vehicle_ = -1;
    }

    public void UpdateVehicleCard(int card, VehicleDescription vehicle, SaveGame savedata)
    {
        if (card >= vehicle_cards_.Length) { return; }

        MenuSceneBase ms_ = SingletonManager.MenuScene;
        int player_level = savedata.current_playerlvl_;
        int pindex = vehicle.performanceindex_;
        int max_pindex = pindex + 200;
        VehicleCardStatus vcs = VehicleCardStatus.LOCKED;
        // Same status rules as FillVehicleCards; price and promotion are not touched.
        if (ms_.full_unlock_ || savedata.hasBoughtVehicle(vehicle.id_))
        {
            vcs = VehicleCardStatus.HAS_BOUGHT;
            pindex += (savedata.getNumBoughtUpgrades(vehicle.id_) * 10);
        }
        else if (player_level < vehicle.levelreq_)
        {
            vcs = VehicleCardStatus.LOCKED;
        }
        else if (savedata.HasActiveDelivery(vehicle.id_))
        {
            vcs = VehicleCardStatus.DELIVERY_PENDING;
        }
        else
        {
            vcs = VehicleCardStatus.CAN_BUY;
        }

        vehicle_cards_[card].SetStatus((int)vcs);
        vehicle_cards_[card].UpdatePerformanceIndex(pindex, max_pindex);
    }

    public void AttachVehicleToUI(int slot, GameObject vehicle)
    {
        if (slot >= vehicle_cards_.Length) { return; }
        vehicle_cards_[slot].AttachVehicleToUI(vehicle);
    }

    public void SelectCategory(int selected_category)
    {
        for (int i = 0; i < category_bgs_.Length; ++i)
        {
            // An index outside the range highlights nothing.
            category_bgs_[i].color = (i == selected_category) ? UIUtils.COLOR_RB_RED : Color.white;
        }

        for (int i = 0; i < category_labels_.Length; ++i)
        {
            category_labels_[i].color = (i == selected_category) ? Color.white : UIUtils.COLOR_RB_BLUE;
        }
    }

    public void RotateVehicleRotator(int slot, float speed)
    {
        if (slot >= vehicle_cards_.Length) { return; }
        vehicle_cards_[slot].RotateVehicle(speed);
    }

    public int GetCurrentVehicle()
    {
        int vehicle_to_launch = 0;
        float panel_pos = Mathf.Abs(panel_t_.localPosition.x);
        // E.g. a panel x of -2400 gives 2400 / 1160 = 2.07, rounded to card 2.
        vehicle_to_launch = Mathf.RoundToInt(panel_pos / offset_);

        return vehicle_to_launch;
    }

    public void SetUpgradesStatus(int slot, VehicleUpgradeDescription upgrade_desc, int[] upgrade_levels)
    {
        if (slot >= vehicle_cards_.Length) { return; }
        vehicle_cards_[slot].SetUpgradesStatus(upgrade_desc, upgrade_levels);
    }

    public void AllowContinueButton(int slot, bool flag)
    {
        if (slot >= vehicle_cards_.Length) { return; }
        vehicle_cards_[slot].ShowContinueButton(flag);
    }

    public void ShowUpgradeButtons(int slot, bool flag)
    {
        if (slot >= vehicle_cards_.Length) { return; }
        NGUITools.SetActive(vehicle_cards_[slot].upgrade_bts_, flag);
    }

    public void ShowVehicle(int slot, bool flag)
    {
        if (slot >= vehicle_cards_.Length) { return; }
        NGUITools.SetActive(vehicle_cards_[slot].vehicle_slot_.gameObject, flag);
    }

}
