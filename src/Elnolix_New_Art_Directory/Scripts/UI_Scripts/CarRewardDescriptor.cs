/*
 * Shows a car reward screen with the car name, performance index and the series name in every
 * series label. It also shows a picture loaded from resources and, when the reward unlocks a cup,
 * a localized cup line. The loaded picture is unloaded when the object is destroyed.
 * SetButtonTarget routes the continue button to a method on the caller.
 */
using UnityEngine;

public class CarRewardDescriptor : AlphaTweenedPanel
{
    public UILabel reward_name_;
    public UILabel reward_performance_index_;
    public UITexture reward_texture_;
    public UILabel[] car_series_;
    public UILabel unlocked_series_;
    public UIEventTrigger continue_bt_;

    void OnDestroy()
    {
        if (reward_texture_ != null && reward_texture_.mainTexture != null)
        {
            Resources.UnloadAsset(reward_texture_.mainTexture);
            reward_texture_.mainTexture = null;
        }
    }
    public void ShowReward(UpcomingCarReward car_reward)
    {
        // A null reward shows nothing.
        if (car_reward == null)
            return;

        SingletonManager.SoundTools.playSoundOneShot("level_up_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_);
        reward_name_.text = car_reward.car_name_;
        for (int i = 0; i < car_series_.Length; i++)
        {
            car_series_[i].text = Localization.Get("SERIES_" + car_reward.category_name_);
        }
        reward_performance_index_.text = car_reward.car_pi_.ToString();
        string path = "UIGraphics/CarImages/" + car_reward.picture_path_;
        reward_texture_.mainTexture =  (Texture)UnityEngine.Resources.Load(path);
        // The unlock line's parent group is hidden when no series is unlocked and shown otherwise,
        // so a reused panel doesn't keep an old line.
        if (car_reward.unlocks_series_ == string.Empty)
        {
            NGUITools.SetActive(unlocked_series_.transform.parent.gameObject, false);
        }
        else
        {
            unlocked_series_.text = Localization.Get("CUP_" + car_reward.unlocks_series_);
            NGUITools.SetActive(unlocked_series_.transform.parent.gameObject, true);
        }
        ShowPanel();
    }

    public void SetButtonTarget(MonoBehaviour bt_target, string method)
    {
        // Without a continue button the call is ignored.
        if (continue_bt_ == null)
            return;
        continue_bt_.SetOnClickTrigger(bt_target, method);
    }
}
