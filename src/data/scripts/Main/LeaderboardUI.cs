/*
 * Draws the leaderboard panel: a fixed set of ranking rows, a separate player row below them, a
 * message label and the filter labels. ShowLeaderboardData fills rows from a score list and slots
 * the player's own score in at the index the caller gives, shifting later rows down. If the player
 * can't be placed in the rows, the separate player row is used instead. ShowLoading and
 * ShowNoEntries hide all rows in favour of the message label.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardUI : PositionTweenedPanel
{
    public UILabel[] 	settings_filter_;
    public UILabel filter_lbl_;
    public UILabel msg_;
    public UILabel lb_name_;
    public UILabel entry_type_;
    public UISprite decoration_;
    public GameObject selection_;
    public GameObject[]	buttons_;

    public RankingLine[] ranking_entries_;
    public RankingLine player_;

    public void Show() { NGUITools.SetActive(this.gameObject, true); }

    public void Hide() { NGUITools.SetActive(this.gameObject, false); }

    public void SetupLeaderboard(string name)
    {
        // An empty name is browse mode, which shows the selection controls and hides the name; a
        // given name hides the selection controls instead.
        if (name == string.Empty)
        {
            // Depth sets NGUI draw order, so the decoration is drawn above more widgets when a
            // name is shown.
            decoration_.depth = 3;
            NGUITools.SetActive(lb_name_.gameObject, false);
            NGUITools.SetActive(selection_, true);
        }
        else
        {
            lb_name_.text = name;
            decoration_.depth = 11;
            NGUITools.SetActive(lb_name_.gameObject, true);
            NGUITools.SetActive(selection_, false);
        }
    }

    public void ShowLoading(GameModeTypes mode)
    {
        setEntryType(mode);
        msg_.text = Localization.Get("LB_COMP_LOADING_DATA");
        for (int i = 0; i < ranking_entries_.Length; ++i) { NGUITools.SetActive(ranking_entries_[i].gameObject, false); }
        NGUITools.SetActive(player_.gameObject, false);
        NGUITools.SetActive(msg_.gameObject, true);
    }

    public void ShowNoEntries(GameModeTypes mode)
    {
        setEntryType(mode);
        // Without internet the message says so instead of reporting an empty list.
        msg_.text = ((Application.internetReachability == NetworkReachability.NotReachable) ? 
			Localization.Get("LB_NOT_CONNECTED") : Localization.Get("LB_NO_ENTRIES"));
        for (int i = 0; i < ranking_entries_.Length; ++i) { NGUITools.SetActive(ranking_entries_[i].gameObject, false); }
        NGUITools.SetActive(player_.gameObject, false);
        NGUITools.SetActive(msg_.gameObject, true);
    }

    public void ShowLeaderboardData(List<LeaderboardScore> scores, GameModeTypes mode, int player_entry, LeaderboardScore player_score, bool friend_scores)
    {
        setEntryType(mode);
        if (scores == null || scores.Count == 0)
        {
            ShowNoEntries(mode);
            return;
        }

        SaveGame savedata = SingletonManager.SaveGame;
        // Elimination scores are distances with a unit suffix; other modes show times.
        string meter_diss = (mode == GameModeTypes.ELIMINATION) ? " " + Localization.Get("LB_IG_DISTANCEMEASURE") : string.Empty;
        string own_score_str = string.Empty;
        // Times are stored in milliseconds, e.g. 83456 is shown as 83.456 seconds in minute,
        // second and 3-digit millisecond form.
        if (player_score != null) { own_score_str = (mode != GameModeTypes.ELIMINATION) ? Utils.ConvertTimeString(player_score.Score / 1000.0f, Utils.TimeType.MIN_SEC_MS_3DIGITS) : Mathf.RoundToInt((float)player_score.Score).ToString() + meter_diss; }
        // Counts rows inserted ahead of list entries; later entries shift down by that many slots.
        int added_entries = 0;
        bool own_score_entered = false;
        for (int i = 0; i < scores.Count; ++i)
        {
            // Stops once the rows are full.
            if ((i + added_entries) >= ranking_entries_.Length) { break; }
            if (scores[i] == null) { continue; }

            int rank = scores[i].Rank;
            string score_string = (mode != GameModeTypes.ELIMINATION) ? Utils.ConvertTimeString(scores[i].Score / 1000.0f, Utils.TimeType.MIN_SEC_MS_3DIGITS) : Mathf.RoundToInt((float)scores[i].Score).ToString() + meter_diss;

            // Matches the given index or, with none given, the row carrying the player's id.
            // player_entry is then set to i, so at most one row takes this path, which keeps
            // added_entries at 0 here.
            if (i == player_entry || (player_entry < 0 && scores[i].UserID == savedata.CommunityID))
            {
                own_score_entered = true;
                player_entry = i;
                // The separately fetched own score is preferred over the row's score.
                own_score_str = (own_score_str == string.Empty) ? score_string : own_score_str;

                if (scores[i].UserID == savedata.CommunityID)
				{
					ranking_entries_[i].Set(rank.ToString(), savedata.Username, own_score_str, savedata.FacebookID, true);
				}
				else
				{
					// The player entry is at # 10, append it at #9
					//
					if (player_score.Rank == scores[i].Rank-1)
					{
						// Uses the own rank only when it sits directly above this row; otherwise
						// the row's rank minus one is shown.
						ranking_entries_[i].Set(player_score.Rank.ToString(), savedata.Username, own_score_str, savedata.FacebookID, true);	
					}
					else
					{
		                ranking_entries_[i].Set((scores[i].Rank - 1).ToString(), savedata.Username, own_score_str, savedata.FacebookID, true);
					}
	                // The other player's row moves one slot down, e.g. own rank 4 inserted at
	                // index 1 pushes the rank 5 row to index 2.
	                added_entries++;
	                // The displaced row is dropped if no slot is left.
	                if ((i + added_entries) < ranking_entries_.Length)
	                {
	                    ranking_entries_[i + added_entries].Set(rank.ToString(), scores[i].Username, score_string, scores[i].FBUserID, false);
	                }
				}
            }
            else
            {
                ranking_entries_[i + added_entries].Set(rank.ToString(), scores[i].Username, score_string, scores[i].FBUserID, false);
            }
        }

        // An own score not placed in the list is appended as the next rank when a row is free,
        // e.g. 3 scores put it in slot 3 as rank 4.
        if (!own_score_entered && player_score != null && scores.Count < ranking_entries_.Length)
        {
            added_entries++;
            own_score_entered = true;
            ranking_entries_[scores.Count].Set((scores.Count + 1).ToString(), savedata.Username, own_score_str, savedata.FacebookID, true);
        }

        // Hides every row past the last one filled.
        for (int i = scores.Count + added_entries; i < ranking_entries_.Length; ++i) { NGUITools.SetActive(ranking_entries_[i].gameObject, false); }
        // The separate player row appears only when an own score exists but couldn't be placed in
        // the rows.
        if (own_score_entered || player_score == null)
        {
            NGUITools.SetActive(player_.gameObject, false);
        }
        else if (!own_score_entered)
        {
            // leave -1 = don't show rank when it's global ranking list
            //
            showPlayerData((!friend_scores && player_score.Rank < 9) ? -1 : player_score.Rank, own_score_str);
        }
        NGUITools.SetActive(msg_.gameObject, false);
    }

    private void showPlayerData(int rank, string score)
    {
        if (score == null) { return; }

        // A rank of 0 or below, such as the -1 passed for a global list with rank under 9, leaves
        // the rank blank.
        player_.Set(rank <= 0 ? string.Empty : rank.ToString(), SingletonManager.SaveGame.Username, score, SingletonManager.SaveGame.FacebookID, true);
        NGUITools.SetActive(player_.gameObject, true);
    }

    public void SetSettingFilters(string series, string cup, string mode, string track)
    {
        settings_filter_[0].text = series;
        settings_filter_[1].text = cup;
        settings_filter_[2].text = mode;
        settings_filter_[3].text = track;
    }

    public void SetFilter(bool download_friends)
    {
        // The label names the filter the button switches to: friends mode shows the global label,
        // and vice versa.
        filter_lbl_.text = Localization.Get(download_friends ? "LB_GLOBAL" : "BT_FRIENDS");
    }

    private void setEntryType(GameModeTypes mode)
    {
        string type = string.Empty;
        // Elimination shows distance, the time attack and competition modes show best time, and
        // all others show total time.
        switch (mode)
        {
            case GameModeTypes.ELIMINATION:
                type = Localization.Get("LB_IG_RACEDISTANCE");
                break;

            case GameModeTypes.TIME_ATTACK_LOCAL:
            case GameModeTypes.TIME_ATTACK_FRIENDS:
            case GameModeTypes.COMPETITION_MODE:
                type = Localization.Get("LB_IG_BESTTIME");
                break;

            default:
                type = Localization.Get("LB_IG_TOTALTIME");
                break;
        }

        entry_type_.text = type;
    }

    public void SetButtons(bool logged_in, bool invite_enabled)
    {
        // Button 0 follows the login state and button 1 the invite flag.
        NGUITools.SetActive(buttons_[0], logged_in);
        NGUITools.SetActive(buttons_[1], invite_enabled);
    }
}
