/*
 * Fills a vehicle selection card: locked or unlocked state, name, price, performance index bar,
 * upgrade prices and level arrows, promotion offer text, and a rotating vehicle model.
 * SetDescription must run before RotateVehicle does anything, because it marks the card as
 * initialised and records the rotator's starting rotation. Later SetDescription calls restore that
 * rotation, so a reused card starts facing the same way. UpdatePerformanceIndex repeats only the
 * performance part of SetDescription. SetUpgradesStatus treats a null level array as a vehicle
 * with no upgrades.
 */
using UnityEngine;
using System;

public class VehicleCard : MonoBehaviour 
{
    public Transform    vehicle_slot_; //contains the start slot for the car model
    public UILabel      vehicle_name_;
    public UILabel      performance_index_;
    public UILabel      level_requirement_;
    public UILabel      level_requirement_txt_;
    public UILabel      unlock_price_;
    public UILabel      time_offer_left_;
    public UILabel      xp_bonus_;
    public UILabel      price_reduction_;
    public UILabel[]    upgrade_prices_;
    public UISprite[]   upgrade_icons_;
    public UISprite[]   upgrade1_indicators_;
    public UISprite[]   upgrade2_indicators_;
    public UISprite[]   upgrade3_indicators_;
    public UISprite[]   upgrade4_indicators_;

    public UISprite[]   progress_bar_;

    public Transform    vehicle_rotator_;

    public GameObject[] status_;
    public GameObject   continue_bt_;
    public GameObject   upgrade_bts_;

    public bool         allow_selection_;
            
    /// <summary>
    /// Set by the first SetDescription call; it gates RotateVehicle and decides whether the
    /// rotation is captured or restored.
    /// </summary>
    private bool                        init_ = false;
    private Quaternion                  original_rotation_ = Quaternion.identity;

    /// <summary>
    /// Set the card status
    /// </summary>
    /// <param name="status">0:locked, any other value: unlocked; 2 also shows the continue button if selection is allowed</param>
    public void   SetStatus(int   status)
    {
        // status_ needs at least two entries: index 0 is the locked view and index 1 is the view
        // for any other status.
        NGUITools.SetActive(status_[0], status == 0);
        NGUITools.SetActive(status_[1], !(status == 0));

        // Only status 2 with allow_selection_ set shows the continue button; every other case
        // hides it.
        ShowContinueButton(allow_selection_ && status == 2);
    }

    public void    SetDescription(string   name, string   series, int level_req, int   unlock_price, int current_pi, int   max_pi)
    {
        // The first call captures the rotator's rotation; later calls reset it to that captured
        // value.
        if (!init_)
            original_rotation_ = vehicle_rotator_.localRotation;
        else
        {
            vehicle_rotator_.localRotation = original_rotation_;
        }

        init_ = true;

        vehicle_name_.text = name;
        unlock_price_.text = Localization.Get("BT_UNLOCK") + " " + Utils.GetFormattedNumber(unlock_price);
        
        performance_index_.text = current_pi.ToString() + "/" + max_pi.ToString();

        level_requirement_.text = level_req.ToString();
        level_requirement_txt_.text = Localization.Get("LB_REQUIRED");

        // Both values are converted to float before dividing; for example, 150/300 gives 0.5, so
        // the fill bar gets half the width of progress_bar_[0].
        float   progress_value = (float) current_pi / (float) max_pi;

        // At zero progress the fill bar is hidden rather than drawn with zero width.
        NGUITools.SetActive(progress_bar_[1].gameObject, progress_value > 0);

        if (progress_value > 0)
            progress_bar_[1].width = (int)((float) progress_bar_[0].width * progress_value);

    }


    public void    UpdatePerformanceIndex(int current_pi, int max_pi)
    {
        performance_index_.text = current_pi.ToString() + "/" + max_pi.ToString();

        float   progress_value = (float)current_pi / (float)max_pi;

        NGUITools.SetActive(progress_bar_[1].gameObject, progress_value > 0);
        
        if (progress_value > 0)
            progress_bar_[1].width = (int)((float)progress_bar_[0].width * progress_value);
    }



    public void     AttachVehicleToUI(GameObject  vehicle)
    {
        Utils.SetChild(vehicle, vehicle_slot_);
    }

    public void     SetUpgradesStatus(VehicleUpgradeDescription upgrade_desc, int[] upgrade_levels)
    {
        // A null level array shows every price at the level 0 cash price and turns every arrow
        // off.
        if (upgrade_levels == null)
        {
            for (int k = 0; k < upgrade_prices_.Length; k++)
            {
                upgrade_prices_[k].text = Utils.GetFormattedNumber(upgrade_desc.GetCashPrice(0));

                NGUITools.SetActive(upgrade_prices_[k].transform.parent.gameObject, true);
            }

            for (int k = 0; k < upgrade1_indicators_.Length; k++)
            {
                upgrade1_indicators_[k].spriteName = "upgrade_arr_off";
            }

            for (int k = 0; k < upgrade2_indicators_.Length; k++)
            {
                upgrade2_indicators_[k].spriteName = "upgrade_arr_off";
            }

            for (int k = 0; k < upgrade3_indicators_.Length; k++)
            {
                upgrade3_indicators_[k].spriteName = "upgrade_arr_off";
            }

            for (int k = 0; k < upgrade4_indicators_.Length; k++)
            {
                upgrade4_indicators_[k].spriteName = "upgrade_arr_off";
            }
        }
        else
        {

            for (int k = 0; k < upgrade_prices_.Length; k++)
            {
                // The loop stops at whichever of the two arrays is shorter.
                if (k >= upgrade_levels.Length)
                    break;

                // A level of 5 or more hides the price container.
                NGUITools.SetActive(upgrade_prices_[k].transform.parent.gameObject, upgrade_levels[k] < 5);

                // The currency icon and the price follow whether the current level value counts as
                // premium in upgrade_desc.
                if (upgrade_desc.IsPremiumUpgrade(upgrade_levels[k]))
                {
                    upgrade_icons_[k].spriteName = "PRIM_CURRENCY_TOP";
                    upgrade_prices_[k].text = Utils.GetFormattedNumber(upgrade_desc.GetPremiumPrice(upgrade_levels[k]));
                }
                else
                {
                    upgrade_icons_[k].spriteName = "STD_CURRENCY_TOP";
                    upgrade_prices_[k].text = Utils.GetFormattedNumber(upgrade_desc.GetCashPrice(upgrade_levels[k]));
                }
            }

            // Arrow k lights when the level is above k, so level 3 lights arrows 0 to 2; these
            // loops read upgrade_levels[0] to [3] directly, so a non-null array needs four
            // entries.
            for (int k = 0; k < upgrade1_indicators_.Length; k++)
            {
                upgrade1_indicators_[k].spriteName = (upgrade_levels[0] <= k) ? "upgrade_arr_off" : "upgrade_arr_act";
            }

            for (int k = 0; k < upgrade2_indicators_.Length; k++)
            {
                upgrade2_indicators_[k].spriteName = (upgrade_levels[1] <= k) ? "upgrade_arr_off" : "upgrade_arr_act";
            }

            for (int k = 0; k < upgrade3_indicators_.Length; k++)
            {
                upgrade3_indicators_[k].spriteName = (upgrade_levels[2] <= k) ? "upgrade_arr_off" : "upgrade_arr_act";
            }

            for (int k = 0; k < upgrade4_indicators_.Length; k++)
            {
                upgrade4_indicators_[k].spriteName = (upgrade_levels[3] <= k) ? "upgrade_arr_off" : "upgrade_arr_act";
            }

           
        }
    }

    public void SetPromotionOfferDescription(PromotionInfo promotion)
    {
        TimeSpan time = promotion.EndsIn();

        // Any time up to one hour, including a negative remaining time, shows as 1 hour; the
        // singular key is used when it exists, otherwise the plural one.
        if (time.TotalHours <= 1)
            time_offer_left_.text = "1 " + (Localization.Exists("LB_HOUR_LEFT") ? Localization.Get("LB_HOUR_LEFT") : Localization.Get("LB_HOURS_LEFT"));
        else if (time.Days == 1)
            time_offer_left_.text = "1 " + (Localization.Exists("LB_DAY_LEFT") ? Localization.Get("LB_DAY_LEFT") : Localization.Get("LB_DAYS_LEFT"));
        else
        {
            // Between 1 and 24 hours the hours are rounded up, so 5.2 hours shows 6; from 2 days
            // upward, whole days show, rounded down.
            if (time.Days < 1)
                time_offer_left_.text = Mathf.CeilToInt((float)time.TotalHours).ToString() + " " + Localization.Get("LB_HOURS_LEFT");
            else                
                time_offer_left_.text = time.Days + " " + Localization.Get("LB_DAYS_LEFT"); 
        }

        // Fractions become percentages; for example, an xp_bonus_ of 0.25 shows +25%.
        xp_bonus_.text = "+" + Mathf.RoundToInt(promotion.xp_bonus_ * 100) + "%";

        int     discount_amount = Mathf.RoundToInt(promotion.price_reduction_ * 100);
        string  discount = Localization.Get("LB_PRICE_OFF");
        // The localized text carries a %1 placeholder, which is replaced by the rounded discount;
        // for example, 0.3 becomes 30.
        discount = discount.Replace("%1", discount_amount.ToString());
        price_reduction_.text = discount;

        ShowPromotionOfferDescription(true);
    }

    public void ShowPromotionOfferDescription(bool flag)
    {
        NGUITools.SetActive(time_offer_left_.transform.parent.gameObject, flag);
        NGUITools.SetActive(xp_bonus_.transform.parent.gameObject, flag);
        NGUITools.SetActive(price_reduction_.transform.parent.gameObject, flag);
    }

    public void    RotateVehicle(float speed)
    {
        if (!init_)
            return;
        // Each call turns the rotator about its own position, around its negative forward axis, by
        // speed degrees.
        vehicle_rotator_.RotateAround(vehicle_rotator_.position, -vehicle_rotator_.forward, speed);
    }

    public void ShowContinueButton(bool flag)
    {
        NGUITools.SetActive(continue_bt_, flag);
    }
}
