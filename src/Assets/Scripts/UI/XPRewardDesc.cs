/*
 * Drives the XP reward panel. ShowRewardDescription draws the bar statically and shows the panel.
 * The StartXPBar coroutine starts the bar animation and the count sound after a delay, and
 * XPBarStopped stops that sound and pulses the level label on a level-up. SetXPFinished marks the
 * reward done and stops the bar. The panel also describes the next car reward, its series and its
 * unlock price, and the car picture loaded from Resources is unloaded on destroy.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class XPRewardDesc : PositionTweenedPanel
{
    public UILabel[] upcoming_reward_lvl_;

    public UILabel            upcoming_car_name_;
    public UILabel            upcoming_performance_index_;
    public UILabel            upcoming_series_name_;
    public UILabel[]          upcoming_series_types_;
    public UITexture          upcoming_car_picture_;
    public GameObject         upcoming_unknown_;
    public XPBar              xp_bar_;
    public LevelUpDescriptor  lvl_up_desc_;

    public UILabel            unlock_price_;
    public UILabel            price_reduction_;

    public TweenScale         lvl_scaler_;
    public TweenScale         unlock_scaler_;

    private bool anims_finished_;
    /// <summary>
    /// False from ShowRewardDescription until SetXPFinished is called.
    /// </summary>
    public bool RewardDone
    {
        get { return anims_finished_; }
    }

    void OnDestroy()
    {
        if(upcoming_car_picture_ != null && upcoming_car_picture_.mainTexture != null)
        {            
            Resources.UnloadAsset(upcoming_car_picture_.mainTexture);            
            upcoming_car_picture_.mainTexture = null;
        }
    }

    public void ShowRewardDescription(int current_lvl, int current_xp, float current_perc)
    {
        anims_finished_ = false;
        xp_bar_.Init(current_lvl, current_xp, current_perc);
        NGUITools.SetActive(this.gameObject, true);

        SingletonManager.SoundTools.playSoundOneShot("xp_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false);
    }
    
    /// <summary>
    /// callback becomes the receiver of the bar's "XPFinished" message.
    /// </summary>
    public IEnumerator StartXPBar(XPGain xp_info, float delay, GameObject callback)
    {
        yield return new WaitForSeconds(delay);
        xp_bar_.StartBarAnim(xp_info, callback);
        SingletonManager.SoundTools.playFixedAudioSource(SoundTools.menuAudioSource_ENUM.COUNT_XP, 1.0f, SingletonManager.AudioMixer.vol_reward_sequence_);
    }
    
    public void XPBarStopped(bool with_lvl_up)
    {
        SingletonManager.SoundTools.stopFixedAudioSource(SoundTools.menuAudioSource_ENUM.COUNT_XP);

        if (with_lvl_up)
        {
            lvl_scaler_.ResetToBeginning();
            lvl_scaler_.PlayForward();
            SingletonManager.SoundTools.playSoundOneShot("xp_screen_register_level_up", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false);
        }
    }

    public void SetUpcomingReward(UpcomingCarReward car_reward, int price)
    {
        // A null reward leaves the car section unchanged.
        if(car_reward == null)
            return;

        for(int i=0; i<upcoming_reward_lvl_.Length; ++i)
        {
            upcoming_reward_lvl_[i].text = (car_reward.required_level_).ToString();     
        }
        upcoming_car_name_.text = car_reward.car_name_;

        // save some memory and don't send multiple str to loc because its the same str
        string series_name = Localization.Get("SERIES_" + car_reward.category_name_);
        // Without an unlocked series, only the first type label gets the category name and the
        // series row is hidden; otherwise every type label gets it.
        if (car_reward.unlocks_series_ == string.Empty)
        {
            upcoming_series_types_[0].text = series_name;
            NGUITools.SetActive(upcoming_series_name_.transform.parent.gameObject, false);
        }
        else
        {
            upcoming_series_name_.text = car_reward.unlocks_series_;
            for (int i = 0; i < upcoming_series_types_.Length; ++i)
            {
                upcoming_series_types_[i].text = series_name;
            }
        }
        upcoming_performance_index_.text = car_reward.car_pi_.ToString();

        string path = "UIGraphics/CarImages/"+car_reward.picture_path_;
        upcoming_car_picture_.mainTexture = (Texture) Resources.Load(path);
        
        unlock_price_.text = price.ToString();
        // A factor below 1 is shown as its own percentage, so 0.75 gives "+75%". At 1 or more, the
        // reduction row is left as it was.
        if(car_reward.promotion_reduction_ < 1.0f)
        {
            price_reduction_.text = "+"+Mathf.RoundToInt(car_reward.promotion_reduction_*100.0f).ToString()+"%";
            NGUITools.SetActive(price_reduction_.transform.parent.gameObject, true);
        }
    }

    public void UpdateUpcomingCarPrice(int price)
    {
        // Pulses the price only when a scaler is assigned.
        if(unlock_scaler_ != null)
        {
            unlock_scaler_.ResetToBeginning();
            unlock_scaler_.PlayForward();
        }

        unlock_price_.text = price.ToString();
    }

    /// <summary>
    /// Hides the car details and shows the unknown placeholder in their place.
    /// </summary>
    public void HideCarReward()
    {
        NGUITools.SetActive(upcoming_car_name_.transform.parent.gameObject, false);
        NGUITools.SetActive(upcoming_unknown_, true);
    }

    public void SetXPFinished()
    {
        anims_finished_ = true;
        xp_bar_.StopXPBarAnim();
    }

    public void ShowUnlockButton(bool flag)
    {
        // Toggles the parent of the unlock price tween, so unlock_scaler_ must be assigned.
        NGUITools.SetActive(unlock_scaler_.transform.parent.gameObject, flag);
    }
}
