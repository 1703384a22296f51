using UnityEngine;

// the vehicle the player unlocks with the next player level
public class UpcomingCarReward
{
    public int id_ = -1;
    public string car_name_ = string.Empty;
    public int car_pi_;
    public string category_name_ = string.Empty;
    public string picture_path_ = string.Empty;
    public int price_;
    public float price_reduction_;          // price reduction per player level
    public float promotion_reduction_ = 1f; // price factor while the vehicle is promoted
    public int required_level_;
    public int unlocks_group_ = -1;
    public string unlocks_series_ = string.Empty;

    // premium costs to unlock the vehicle at the given player level
    public int GetUnlockCosts(int player_lvl)
    {
        int costs = price_ - Mathf.RoundToInt(player_lvl * price_reduction_);
        return Mathf.RoundToInt(costs * promotion_reduction_);
    }
}
