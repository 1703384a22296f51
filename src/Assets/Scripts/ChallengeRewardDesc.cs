/*
 * Fills the challenge result panel with a message, the reward amount, both players' names, scores
 * and profile pictures, then reveals the panel's parts on a timer. ShowRewardDescription sets
 * every label and picture at once and starts three coroutines. Each coroutine waits its own delay
 * and then switches entries of states_, whose four slots hold the message text, two alternative
 * reward views and the standings. Whether the reward or the standings appear first depends on
 * whether the challenge was just created.
 */
using System.Collections;
using UnityEngine;

public class ChallengeRewardDesc : PositionTweenedPanel
{
    public UILabel desc_;
    public UILabel[] reward_;
    public UILabel[] playerdesc_;
	public UILabel[] opponentdesc_;
    public UITexture[] pic_tex_;

    public GameObject[] states_;
    public GameObject fb_icon_;

    public float txt_delay_ = 0.4f;
    public float reward_delay_ = 1.0f;
    public float ranking_delay_ = 1.0f;

    bool anims_finished_ = false;
    public bool RewardDone { get { return anims_finished_; } }

    float reward_counting_delay_;
    public float RewardCountingDelay
    {
        get {
            return reward_counting_delay_;
        }
    }
    
	public void ShowRewardDescription(bool won, int reward, ChallengeUploadDescription challenge, SaveGame savedata)
    {
        if (challenge == null)
            return;

        // A new challenge gets one of two creation messages, depending on whether the player had
        // created one before; an answered challenge gets a won or lost message.
        desc_.text = challenge.new_challenge_ ? 
            ( savedata.has_created_challenge_ ? Localization.Get("LB_CHALLENGECREATED") : Localization.Get("LB_FIRSTCREATED") ) : 
            (won ? Localization.Get("LB_IG_WON_DESC") : Localization.Get("LB_IG_LOST_DESC"));

        anims_finished_ = false;

        // The amount goes to reward_[1], shown by states_[2], unless this is the player's first
        // created challenge; then reward_[0], shown by states_[1], is used.
        bool show_cash = !challenge.new_challenge_ || savedata.has_created_challenge_;
        if (show_cash)
            reward_[1].text = Utils.GetFormattedNumber(reward);
        else
            reward_[0].text = Utils.GetFormattedNumber(reward);

        // For a challenge the player just created, the opponent is the challengee; otherwise it is
        // the challenger.
        string opponent_uid = challenge.new_challenge_ ? challenge.challengee_ : challenge.challenger_;
        Friend opponent = SingletonManager.CommunityManager.GetFriendInfo(opponent_uid);
        
        // determine scores and standings
        int player_score = 0, opponent_score = 0;
		// GetStandings fills its first argument with the creator's score, so the arguments are
		// swapped when the player did not create the challenge.
		if (challenge.IsChallengeCreator())
		    challenge.GetStandings(ref player_score, ref opponent_score);
		else
			challenge.GetStandings(ref opponent_score, ref player_score);

        // An unknown opponent shows the LB_RANDOM label and, with an empty id, gets no picture
        // load below.
        string opponent_name = (opponent != null) ? opponent.Name : Localization.Get("LB_RANDOM");
        string opponent_fbid = (opponent != null) ? opponent.FacebookID : string.Empty;

        // set the standings
        playerdesc_[0].text = savedata.Username;
        playerdesc_[1].text = player_score.ToString();
        opponentdesc_[0].text = opponent_name;
        opponentdesc_[1].text = opponent_score.ToString();

        // updated facebook pictures for the challenger and challengee
        string player_name = "PlayerBig";
        // A picture is fetched only when an id exists and the texture manager isn't already
        // showing that key on this texture, so repeated calls don't reload it.
        if (savedata.FacebookID != string.Empty && !ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(player_name, pic_tex_[0]))
            ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(player_name, "http://graph.facebook.com/" + savedata.FacebookID + "/picture?width=128&height=128", pic_tex_[0]);

        string opponent_name2 = opponent_name + "Big";
		if (opponent_fbid != string.Empty && !ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(opponent_name2, pic_tex_[1]))
            ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(opponent_name2, "http://graph.facebook.com/" + opponent_fbid + "/picture?width=128&height=128", pic_tex_[1]);
        
        NGUITools.SetActive(base.gameObject, true);

        SingletonManager.SoundTools.playSoundOneShot("medal_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_);
        StartCoroutine(StartTextAnimation());

        if (challenge.new_challenge_)
        {
            // With the default delays of 0.4, 1.0 and 1.0, a new challenge shows the reward at 1.4
            // s and the standings at 2.4 s; an answered challenge swaps these two times.
            StartCoroutine(StartRewardAnimation(show_cash, txt_delay_ + reward_delay_));
            StartCoroutine(StartRankingAnimation(txt_delay_ + reward_delay_ + ranking_delay_));
        }
        else
        {
            StartCoroutine(StartRankingAnimation(txt_delay_ + ranking_delay_));
            StartCoroutine(StartRewardAnimation(show_cash, txt_delay_ + ranking_delay_ + reward_delay_));
        }

    }
    IEnumerator StartTextAnimation()
    {
        yield return new WaitForSeconds(txt_delay_);

        // Shows only the first state and hides all others; with positive delays this runs before
        // the other two coroutines, which then add their states on top.
        for (int i = 0; i < states_.Length; i++)
            NGUITools.SetActive(states_[i], (i == 0));
    }
    IEnumerator StartRewardAnimation(bool show_cash, float delay)
    {
        // Stored before the first yield, so RewardCountingDelay already holds the value when
        // ShowRewardDescription returns.
        reward_counting_delay_ = delay;
        yield return new WaitForSeconds(delay);

        if (show_cash)
        {
            NGUITools.SetActive(states_[2], true);
        }
        else
        {
            NGUITools.SetActive(states_[1], true);
        }
    }

    IEnumerator StartRankingAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);
        NGUITools.SetActive(states_[3], true);
    }
}
