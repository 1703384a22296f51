/*
 * Drives an end-of-race reward panel. ShowRewardDescription fills the rank, result, cash, trophy
 * and score labels and activates the panel. StartRewardAnims then reveals the ranking container,
 * the trophy, the cash and the ranking table one step at a time with sounds, and SkipRewardAnims
 * jumps straight to the final state. The two share anims_finished_: the coroutine checks it before
 * each step and sets it at the end, and RewardDone exposes it. ranking_type_ picks which
 * RewardsRanking in rankings_ the ranking methods write to, so RankingType should be set before
 * rows are filled.
 */
using UnityEngine;
using System.Collections;
using SimpleJSON;

public class RankRewardDesc : PositionTweenedPanel
{
    /// <summary>
    /// Times in seconds measured from the start of StartTrophyAnimation, not from the previous
    /// step. The coroutine waits for the differences, so the defaults give waits of 0.4, 0.4, 1.0
    /// and 0.8 seconds, and the differences stay positive only while the values rise.
    /// </summary>
    public float reward_delay_ = 0.4f;
    public float trophy_delay_ = 0.8f;
    public float cash_delay_   = 1.8f;
    public float ranking_delay_ = 2.6f;

    public UILabel rank_num_;
    public UILabel rank_desc_;
    public UILabel rank_num_small_;
    public UILabel result_desc_;
    public UILabel cash_desc_;
    public UILabel[] mode_score_desc_;
    public UISprite trophy_;
    public GameObject connect_bt_;
    public RewardsRanking[] rankings_;

    /// <summary>
    /// Set false by ShowRewardDescription and set true by SkipRewardAnims or at the end of the
    /// coroutine. Once it is true the coroutine stops revealing further steps.
    /// </summary>
    private bool anims_finished_;
    public bool RewardDone
    {
        get { return anims_finished_; }
    }

    /// <summary>
    /// Index into rankings_, 0 by default and read by the ranking methods, so a value outside
    /// rankings_ throws there.
    /// </summary>
    private int ranking_type_;
    public int RankingType
    {
        set { ranking_type_ = value; }
    }

    /// <summary>
    /// Allocated lazily by LoadRankingPicture, with one slot per picture widget of whichever
    /// ranking is current at that time.
    /// </summary>
    private Texture2D[] pic_tex_;

    /// <summary>
    /// Unloads each cached texture obtained through Resources.Load and clears its slot.
    /// </summary>
    void OnDestroy()
    {
        if(pic_tex_==null)
            return;
        for(int i=0; i<pic_tex_.Length; ++i)
        {
            if(pic_tex_[i]!=null)
                Resources.UnloadAsset(pic_tex_[i]);
            pic_tex_[i] = null;
        }
    }

    public void ShowRewardDescription(int rank, int cash, string result, string score_name, bool is_connected)
    {
        anims_finished_ = false;
        // Ranks up to 999 use the big number beside a rank suffix label. Larger ranks use the
        // small label with text from ConvertRankToString, and the big pair is hidden.
        if(rank <= 999)
        {
            rank_num_.text  = rank.ToString();
            rank_desc_.text = Utils.GetRankString(rank).ToUpper();

            // The big number is placed left of the suffix by the suffix's printed width: a width
            // of 57.3 gives x = -(320 + 58) = -378.
            Vector2 size = rank_desc_.printedSize;

            Transform t = rank_num_.transform;
            t.localPosition = new Vector3( -(320+Mathf.CeilToInt(size.x)), t.localPosition.y, 0f);

            NGUITools.SetActive( rank_num_small_.gameObject, false );
        }
        else
        {
            rank_num_small_.text  = Utils.ConvertRankToString(rank);
            NGUITools.SetActive( rank_num_small_.gameObject, true );
            NGUITools.SetActive( rank_num_.gameObject, false );
            NGUITools.SetActive( rank_desc_.gameObject, false );
        }

        result_desc_.text = result;
        cash_desc_.text   = Utils.GetFormattedNumber(cash);
        // Ranks 1 to 3 get gold, silver and bronze; every other value, including 0, gets the
        // flowers sprite.
        switch(rank)
        {
            case 1:  trophy_.spriteName = "GOLD_BIG"; break;
            case 2:  trophy_.spriteName = "SILVER_BIG"; break;
            case 3:  trophy_.spriteName = "BRONZE_BIG"; break;
            default: trophy_.spriteName = "FLOWERS_BIG"; break;
        }

        for(int i=0; i<mode_score_desc_.Length; ++i)
            mode_score_desc_[i].text = score_name;

        // The connect button is shown only when the player is not connected.
        NGUITools.SetActive( connect_bt_, !is_connected );
        NGUITools.SetActive(gameObject, true);

        SingletonManager.SoundTools.playSoundOneShot("medal_screen_start", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false);
    }

    public void SetRankingHeader(string header)
    {
        rankings_[ranking_type_].ranking_header_.text = header;
    }

    public void SetUserRankingInfo(int entry, int rank, string name, string result, string pic_path)
    {
        // Out-of-range entries are ignored; the bound is the rank label count of the current
        // ranking.
        if(entry < 0 || entry >= rankings_[ranking_type_].friend_ranks_.Length)
            return;

        SetFriendRankingInfo(entry, true, rank, name, result, pic_path);
    }

    /// <summary>
    /// Fills one row with the rank, the name cut to 24 characters and the score, and activates the
    /// row root, which is the parent of the rank label. The player row is white text on an opaque
    /// light blue background; other rows are blue text on white at alpha 0.33.
    /// </summary>
    public void SetFriendRankingInfo(int entry, bool is_player, int rank, string name, string result, string pic_path)
    {
        if(entry < 0 || entry >= rankings_[ranking_type_].friend_ranks_.Length)
            return;

        RewardsRanking rr = rankings_[ranking_type_];

        NGUITools.SetActive(rankings_[ranking_type_].friend_ranks_[entry].transform.parent.gameObject, true);

        rr.friend_ranks_[entry].text    = Utils.ConvertRankToString(rank);
        rr.friend_names_[entry].text    = Utils.TruncateString(name, 24);
        rr.friend_scores_[entry].text   = result;

        rr.friend_ranks_[entry].color = (is_player ? Color.white : UIUtils.COLOR_RB_BLUE);
        rr.friend_names_[entry].color = (is_player ? Color.white : UIUtils.COLOR_RB_BLUE);
        rr.friend_scores_[entry].color = (is_player ? Color.white : UIUtils.COLOR_RB_BLUE);

        rr.friend_bg_[entry].spriteName = (is_player ? "bg_lightblue" : "bg_white");
        rr.friend_bg_[entry].alpha      = (is_player ? 1.0f : 0.33f);

        // A picture is loaded online only when a path is given and the widget is not already
        // showing that texture id. The id is "PlayerBig" for the player and the name plus "Big"
        // otherwise, so rows with the same name share one id. The player's texture is kept forever
        // and the others until reused.
        if(!string.IsNullOrEmpty(pic_path))
        {
            string pic_id = (is_player ? "PlayerBig" : name+"Big");
            if(!ExternalTextureManager.Instance.UsesTexture(pic_id, rr.friend_pictures_[entry]))
            {
                ExternalTextureManager.Instance.LoadOnlineTexture(pic_id, "http://graph.facebook.com/"+pic_path+"/picture?width=160&height=160", rr.friend_pictures_[entry]);
                ExternalTextureManager.Instance.SetTextureLifeTime(pic_id, is_player ? TextureLifetime.KEEP_FOREVER : TextureLifetime.KEEP_UNTIL_REUSED);
            }
        }
    }

    /// <summary>
    /// Loads a bundled picture from UIGraphics/FLAGS by id, once per entry. A cached slot is reused
    /// even if a different picture_id is passed later.
    /// </summary>
    public void LoadRankingPicture(int entry, string picture_id)
    {
        if(entry < 0 || entry >= rankings_[ranking_type_].friend_ranks_.Length)
            return;

        RewardsRanking rr = rankings_[ranking_type_];

        if(pic_tex_==null)
            pic_tex_ = new Texture2D[rr.friend_pictures_.Length];

        if(pic_tex_[entry]==null)
            pic_tex_[entry] = (Texture2D)Resources.Load("UIGraphics/FLAGS/PLAYER_PICTURE_"+picture_id);

        if(pic_tex_!=null)
            rr.friend_pictures_[entry].mainTexture = pic_tex_[entry];
    }

    public void StartRewardAnims()
    {
        StartCoroutine(this.StartTrophyAnimation());
    }

    /// <summary>
    /// Shows the trophy, cash, ranking container and table directly. Setting the flag first makes a
    /// running coroutine skip its remaining steps at its next check.
    /// </summary>
    public void SkipRewardAnims()
    {
        anims_finished_ = true;

        NGUITools.SetActive(trophy_.transform.parent.gameObject, true);
        NGUITools.SetActive(cash_desc_.transform.parent.gameObject, true);
        NGUITools.SetActive(rankings_[ranking_type_].gameObject.transform.parent.gameObject, true);
        NGUITools.SetActive(rankings_[ranking_type_].gameObject, true);
    }

//================ private stuff ====================

    IEnumerator StartTrophyAnimation()
    {
        yield return new WaitForSeconds(reward_delay_);

        // Each step runs only if no skip happened during the wait before it.
        if(!anims_finished_)
        {
            NGUITools.SetActive(rankings_[ranking_type_].transform.parent.gameObject, true);
            SingletonManager.SoundTools.playSoundOneShot("medal_screen_show_ranking", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false, 0.9f, 1.1f);
            float delay = trophy_delay_ - reward_delay_;
            yield return new WaitForSeconds(delay);

            if(!anims_finished_)
            {
                NGUITools.SetActive(trophy_.transform.parent.gameObject, true);
                SingletonManager.SoundTools.playSoundOneShot("medal_screen_pokal", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false);
                delay = cash_delay_ - trophy_delay_;
                yield return new WaitForSeconds(delay);

                if(!anims_finished_)
                {
                    NGUITools.SetActive(cash_desc_.transform.parent.gameObject, true);
                    SingletonManager.SoundTools.playSoundOneShot("medal_screen_cash", 0, SingletonManager.AudioMixer.vol_reward_sequence_, false);
                    delay = ranking_delay_ - cash_delay_;
                    yield return new WaitForSeconds(delay);

                    NGUITools.SetActive(rankings_[ranking_type_].gameObject, true);

                    // Marks completion, so RewardDone turns true only after the table has been
                    // shown.
                    anims_finished_ = true;
                }
            }
        }
    }

    public UILabel challenge_reward_label_;
    public UISprite challenge_reward_icon_;

    /// <summary>
    /// Sets a premium or standard currency icon and a "+amount" label, then shows their shared
    /// parent; HideChallengeCreator hides that same parent.
    /// </summary>
    public void ShowChallengeCreator(bool is_premium_reward, int amount)
    {
        challenge_reward_icon_.spriteName = (is_premium_reward ? "PRIM_CURRENCY_TOP" : "STD_CURRENCY_TOP");
        challenge_reward_label_.text = "+"+Utils.GetFormattedNumber(amount);
        NGUITools.SetActive( challenge_reward_label_.transform.parent.gameObject, true );
    }

    public void HideChallengeCreator()
    {
        NGUITools.SetActive( challenge_reward_label_.transform.parent.gameObject, false );
    }
}

/// <summary>
/// Holds one ranking table: a header plus parallel per-row arrays indexed by entry, where each
/// row's root object is the parent of its rank label.
/// </summary>
public class RewardsRanking : MonoBehaviour
{
    public UILabel ranking_header_;
    public UILabel[] friend_ranks_;
    public UILabel[] friend_names_;
    public UILabel[] friend_scores_;
    public UISprite[] friend_bg_;
    public UITexture[] friend_pictures_;
}
