/*
 * Updates the time-trial HUD: the player's running time, an opponent time string, a
 * time-difference popup, and the player and rival pictures. Online pictures go through
 * ExternalTextureManager with lifetimes. An AI rival picture is loaded from Resources, cached in
 * rival_tex_ and unloaded on destroy.
 */
using UnityEngine;

public class TimeTrialUI : GameModeUI
{
    public UILabel player_time_;
    public UILabel opponent_time_;
    public UILabel popup_own_time_;
    public UILabel popup_time_diff_;
    public UITexture playerpic_;
    public UITexture[] rivalspics_;

    private Texture2D rival_tex_;

    void OnDestroy()
    {
        if(rival_tex_!=null)
            Resources.UnloadAsset(rival_tex_);
        rival_tex_=null;
    }

    public void SetOpponentTime(string opp_time)
    {
        opponent_time_.text = opp_time;
    }

    public void UpdatePlayerTime(float time)
    {
        // Shows the time as minutes, seconds and three-digit milliseconds through
        // ConvertTimeString.
        player_time_.text = Utils.ConvertTimeString(time, Utils.TimeType.MIN_SEC_MS_3DIGITS);
    }

    public void ShowTimeDifference(string playertime, string diff)
    {
        popup_own_time_.text = playertime;
        popup_time_diff_.text = diff;
        // popup_ is inherited from GameModeUI.
        popup_.StartShowAnimation();
    }

    public void LoadPlayerPicture(string path)
    {
        // Skipped for an empty path or when the widget already uses the "PlayerSmall" texture. The
        // picture is loaded at 46 by 46 pixels and kept forever.
        if(path != string.Empty && !ExternalTextureManager.Instance.UsesTexture("PlayerSmall", playerpic_))
        {
            ExternalTextureManager.Instance.LoadOnlineTexture("PlayerSmall", "http://graph.facebook.com/"+path+"/picture?width=46&height=46", playerpic_);
            ExternalTextureManager.Instance.SetTextureLifeTime("PlayerSmall", TextureLifetime.KEEP_FOREVER);
        }
    }

    public void LoadOnlineRivalPicture(Player rival, bool keep_pic)
    {
        if(rival.PlayerPicture != string.Empty)
        {
            // Every rival widget gets the same texture id, the rival name plus "Small". keep_pic
            // chooses between keeping it until reused and keeping it until the race finishes.
            string pbi = rival.name+"Small";
            for(int i=0; i<rivalspics_.Length; ++i)
            {
                if(!ExternalTextureManager.Instance.UsesTexture(pbi,rivalspics_[i]))
                {
                    ExternalTextureManager.Instance.LoadOnlineTexture(pbi, "http://graph.facebook.com/"+rival.PlayerPicture+"/picture?width=45&height=45", rivalspics_[i]);
                    ExternalTextureManager.Instance.SetTextureLifeTime(pbi, keep_pic? TextureLifetime.KEEP_UNTIL_REUSED : TextureLifetime.KEEP_UNTIL_RACE_FINISHED);
                }
            }
        }
    }

    public void LoadAIRivalPicture(int id)
    {
        // Loaded only once; later calls reuse the cached texture whatever id is passed.
        if(rival_tex_ == null)
            rival_tex_ = (Texture2D)Resources.Load("UIGraphics/FLAGS/PLAYER_PICTURE_"+id);

        if(rival_tex_!=null)
        {
            for(int i=0; i<rivalspics_.Length; ++i)
                rivalspics_[i].mainTexture = rival_tex_;
        }
    }
}
