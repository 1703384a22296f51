/*
 * Runs the level-up panel: Init fills in the new level and the premium earned, hides both reward
 * parts and shows the panel. One of the coroutines then reveals, after reward_delay_, either the
 * standard reward alone or it together with a car reward. The car picture loaded from Resources is
 * unloaded when the panel is destroyed.
 */
using UnityEngine;
using System.Collections;

public class LevelUpDescriptor : AlphaTweenedPanel
{
    public UILabel     level_;
    public UILabel     premium_;
    public GameObject  standard_reward_;
    public GameObject  car_reward_;
    public UILabel     car_name_;
    public UITexture   car_picture_;

    public float       reward_delay_ = 0.5f;

    void OnDestroy()
    {
        if (car_picture_ != null && car_picture_.mainTexture != null)
        {
            Resources.UnloadAsset(car_picture_.mainTexture);
            car_picture_.mainTexture = null;
        }
    }

    // the new level and the premium that the levels gained pay
    public void Init(int new_lvl, int lvl_diff)
    {
        level_.text = new_lvl.ToString();
        // For example, 2 levels gained with premium_per_levelup_ at 5 show "+10", formatted by
        // Utils.
        premium_.text = "+" + Utils.GetFormattedNumber(lvl_diff * SingletonManager.GameConfig.premium_per_levelup_);

        NGUITools.SetActive(standard_reward_, false);
        NGUITools.SetActive(car_reward_, false);
        NGUITools.SetActive(gameObject, true);
    }

    public IEnumerator ShowStandardReward()
    {
        yield return new WaitForSeconds(reward_delay_);
        NGUITools.SetActive(standard_reward_, true);
    }

    public IEnumerator ShowCarReward(UpcomingCarReward car_reward)
    {
        yield return new WaitForSeconds(reward_delay_);

        car_name_.text = car_reward.car_name_;
        // A car reward also shows the standard reward.
        car_picture_.mainTexture = (Texture)Resources.Load("UIGraphics/CarImages/" + car_reward.picture_path_);

        NGUITools.SetActive(standard_reward_, true);
        NGUITools.SetActive(car_reward_, true);
    }
}
