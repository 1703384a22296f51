using UnityEngine;

// hud of the cup races: the race progress of each player and the time gap to the leader after a lap
public class LadderRaceUI : GameModeUI
{
    public UISprite progress_bar_;
    public UISprite[] player_markers_;      // one per quadrant, children of the bar's parent
    public UILabel popup_own_time_;
    public UILabel popup_time_diff_;

    public void InitProgressBar(int num_players, int laps)
    {
        // without a number of laps there is no end of the race to show the progress to
        NGUITools.SetActive(progress_bar_.gameObject, laps > 0);

        for (int i = 0; i < player_markers_.Length; i++)
            NGUITools.SetActive(player_markers_[i].gameObject, laps > 0 && i < num_players);
    }

    // progress: 0 at the start, 1 at the finish
    public void SetRaceProgress(int quadrant, float progress)
    {
        if (quadrant < 0 || quadrant >= player_markers_.Length)
            return;

        Transform marker = player_markers_[quadrant].transform;
        float x = progress_bar_.transform.localPosition.x + progress_bar_.width * Mathf.Clamp01(progress);
        marker.localPosition = new Vector3(x, marker.localPosition.y, marker.localPosition.z);
    }

    public void ShowTimeDifference(string playertime, string diff)
    {
        popup_own_time_.text = playertime;
        popup_time_diff_.text = diff;
        popup_.StartShowAnimation();
    }
}
