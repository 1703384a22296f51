/*
 * Drives the competition overview panel, where two state objects switch between a loading view and
 * a results view. The other methods fill the title, description, banner image, countdown, reward
 * block and leaderboard rows. The caller shows the loading view, supplies competition data and
 * rewards, and later swaps in leaderboard rows; the countdown is refreshed separately through
 * UpdateEndsIn. The row labels and pictures are parallel arrays indexed by leaderboard position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CompetitionOverview : PositionTweenedPanel
{
	public UILabel competition_name_;
	public UILabel competition_text_;
    public UILabel ends_in_;
	public UITexture competition_image_;
	/// <summary>
	/// Only element 0 is used; its parent object is the block that shows the player's own rank when
	/// they are not among the visible rows.
	/// </summary>
	public UILabel[] player_desc_;
	public UILabel[] names_;
	public UILabel[] scores_;
    /// <summary>
    /// Offset by one from names_: score_diffs_[i - 1] belongs to row i, because the top row has no
    /// gap to show.
    /// </summary>
    public UILabel[] score_diffs_;
    public UILabel[] prize_descs_;
	public UITexture[] pics_;
    /// <summary>
    /// Element 0 is the loading view and element 1 the results view.
    /// </summary>
    public GameObject[] states_;

	public CompetitionOverview() {}

    public void ShowLoadingScreen()
    {
        NGUITools.SetActive(states_[0], true);
        NGUITools.SetActive(states_[1], false);
    }

    /// <summary>
    /// Fills every row with placeholder users whose times rise by ten seconds per row (70, 80, 90
    /// and so on). A picture loads only for a placeholder not already cached, and the player gets a
    /// fixed rank of 33.
    /// </summary>
    public void SetFakeData()
    {
        NGUITools.SetActive(states_[0], false);
        NGUITools.SetActive(states_[1], true);

        for (int i = 0; i < names_.Length; ++i)
        {
            string username = "TestUser" + (i + 1).ToString();
            float score = 70 + (i * 10);

            names_[i].text = username;
            scores_[i].text = Utils.ConvertTimeString(score, Utils.TimeType.MIN_SEC_MS_3DIGITS);
            if (!ComponentSingleton< ExternalTextureManager >.Instance.HasTexture(username))
            {
                ComponentSingleton< ExternalTextureManager >.Instance.LoadOnlineTexture(username,
                    "http://graph.facebook.com/" + (i + 4).ToString() + "/picture?width=160&height=160",
                    pics_[i]);
            }
        }

        NGUITools.SetActive(player_desc_[0].transform.parent.gameObject, true);
        player_desc_[0].text = Utils.ConvertRankToString(33);
    }

    public void SetCompetitionData(string name, string description, string image_path, TimeSpan ends_in)
    {
		StaticDbg.__LOG( "SetCompetitionData" );
        competition_name_.text = name;
        competition_text_.text = description;
        UpdateEndsIn(ends_in);

		// The banner is cached under the key CompetitionBig. A texture already loaded is reused,
		// then a PNG in persistent storage is tried. Only if both fail is it downloaded, saved
		// back to storage and kept until the scene changes. An empty image_path skips loading.
		if (image_path != String.Empty &&
			!ComponentSingleton< ExternalTextureManager >.Instance.HasTexture("CompetitionBig"))
		{
            // try to read from storage
			string full_file_path = Application.persistentDataPath + "/" + "CompetitionBig.png";
            if (!ComponentSingleton<ExternalTextureManager>.Instance.LoadTextureFromStorage("CompetitionBig", full_file_path, competition_image_))
            {
                ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture("CompetitionBig", image_path, competition_image_);
				ComponentSingleton< ExternalTextureManager >.Instance.SaveTextureToStorage( "CompetitionBig", full_file_path );
                ComponentSingleton<ExternalTextureManager>.Instance.SetTextureLifeTime("CompetitionBig", TextureLifetime.KEEP_UNTIL_SCENE_CHANGE);
            }
		}
    }

    /// <summary>
    /// Negative parts are clamped to zero, so after the end the text reads 0 days, 0 hours, 0
    /// minutes. Example: 1 day 5 hours 20 minutes picks the singular day text with %1=1, %2=5,
    /// %3=20, while 0 or 2 days pick the plural text.
    /// </summary>
    public void UpdateEndsIn(TimeSpan ends_in)
    {
        int days = ends_in.Days;
        int hours = ends_in.Hours;
        int minutes = ends_in.Minutes;

        if (days <= 0)
        {
            days = 0;
        }
        if (hours <= 0)
        {
            hours = 0;
        }
        if (minutes <= 0)
        {
            minutes = 0;
        }

        string txt = (days == 1) ? Localization.Get("LB_COMP_ENDS_IN_DAY") : Localization.Get("LB_COMP_ENDS_IN_DAYS");
        txt = txt.Replace("%1", days.ToString());
        txt = txt.Replace("%2", hours.ToString());
        txt = txt.Replace("%3", minutes.ToString());
        ends_in_.text = txt;
    }

    /// <summary>
    /// Hides the whole prize block when neither prize is positive; otherwise shows the criteria as
    /// a top-N rank and both amounts with a trailing x.
    /// </summary>
    public void SetRewards(int criteria, int cash, int premium)
    {  
        if (cash <= 0 && premium <= 0)
        {
            NGUITools.SetActive(prize_descs_[0].transform.parent.gameObject, false);
        }
        else
        {
            prize_descs_[0].text = "TOP " + criteria.ToString();
            prize_descs_[1].text = Utils.GetFormattedNumber(cash) + "x";
            prize_descs_[2].text = Utils.GetFormattedNumber(premium) + "x";

            NGUITools.SetActive(prize_descs_[0].transform.parent.gameObject, true);
        }
    }

    /// <summary>
    /// Scores arrive in thousandths of a second, so 83456 shows as 83.456 s. Each row after the
    /// first also shows its gap to the first entry: 75.5 against 70.0 gives a plus sign and 5.5
    /// seconds. Entries past names_.Length are scanned only to find the player's rank. The separate
    /// rank line appears only when the player is not in a displayed row, and a negative rank shows
    /// as a dash.
    /// </summary>
    public void SetLeaderboardData(string user_id, int user_rank, List<LeaderboardScore> scores)
    {
        NGUITools.SetActive(states_[0], false);
        NGUITools.SetActive(states_[1], true);

        bool player_on_list = false;
        int my_rank = user_rank;
        if (scores != null)
        {
            float top_score = scores.Count > 0 ? scores[0].Score / 1000.0f : 0;
            for (int i = 0; i < scores.Count; ++i)
            {
                if (user_id != String.Empty && scores[i].UserID == user_id)
                {
                    my_rank = scores[i].Rank;
                }

                if (i < names_.Length)
                {
                    NGUITools.SetActive(names_[i].transform.parent.gameObject, true);
                    // Pictures load only for entries with a Facebook ID and are cached by
                    // username.
                    if (i < pics_.Length && 
                        scores[i].FBUserID != null && 
                        scores[i].FBUserID != String.Empty &&
                        !ComponentSingleton<ExternalTextureManager>.Instance.HasTexture(scores[i].Username))
                    {
                        ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(scores[i].Username,
                            "http://graph.facebook.com/" + scores[i].FBUserID + "/picture?width=160&height=160",
                            pics_[i]);
                    }

                    if (user_id != String.Empty && scores[i].UserID == user_id)
                    {
                        player_on_list = true;
                    }
                    names_[i].text = Utils.TruncateString(scores[i].Username, 24);
                    float new_score = scores[i].Score / 1000.0f;
                    scores_[i].text = Utils.ConvertTimeString(new_score, Utils.TimeType.MIN_SEC_MS_3DIGITS);
                    if (i > 0)
                    {
                        score_diffs_[i - 1].text = "+" + Utils.ConvertTimeString(new_score - top_score, Utils.TimeType.MIN_SEC_MS_3DIGITS);
                    }
                }
            }
        }

        NGUITools.SetActive(player_desc_[0].transform.parent.gameObject, !player_on_list);
        if (!player_on_list)
        {
            player_desc_[0].text = (my_rank < 0) ? "-" : Utils.ConvertRankToString(my_rank);
        }
    }

    /// <summary>
    /// Sets only the rank text; its visibility is left as it is.
    /// </summary>
    public void SetPlayerData(LeaderboardScore score)
    {
        player_desc_[0].text = Utils.ConvertRankToString(score.Rank);
    }
}
