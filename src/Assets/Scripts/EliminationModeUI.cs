/*
 * Elimination-mode HUD that sizes a time-left bar, shows the player's rank and reuses the rank
 * label for the name of the player being eliminated.
 */
using UnityEngine;

public class EliminationModeUI : GameModeUI
{
    public UISprite background_;
    public UILabel rank_label_;

    public void UpdateTimeLeftBar(float percent)
    {
        // The bar gets a 0.1 head start and is capped at full: 0.5 becomes 0.6, giving a width of
        // 314 out of 524.
        percent += 0.1f;
        if (percent > 1.0f) percent = 1.0f;
        background_.width = (int)(524 * percent);
    }

    public void UpdatePlayerRank(int rank)
    {
        rank_label_.text = Utils.ConvertRankToString(rank); 
    }

    public void UpdateEliminatingPlayer(string name)
    {
        rank_label_.text = Utils.TruncateString(name, 24);
    }

    public void ShowAlertMessage(string msg)
    {

    }

    public void ShowEliminatedMessage(string msg)
    {

    }
}
