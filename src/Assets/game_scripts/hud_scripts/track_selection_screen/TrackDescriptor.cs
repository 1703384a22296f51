/*
 * Fills a track card from an EventConfig or TrackDescription: name, mode text and icon, background
 * colour, track image, locked or unlocked state, best-rank trophy and, for online events, ranking
 * and owner picture. Each Set state method first runs init, which renames the GameObject and loads
 * the track image from Resources. states_[0] is the locked view and states_[1] the unlocked one.
 * Owner pictures go through the shared ExternalTextureManager, keyed by owner name, and the loaded
 * track image is unloaded in OnDestroy.
 */
using UnityEngine;
using Parse;

public class TrackDescriptor : MonoBehaviour
{
    public UILabel      name_label_;
    public UILabel      desc_label_;
    public UILabel      rank_label_;
    public UILabel      owner_label_;

    public Transform    new_icon_;
    public Transform    decoration_;
    public Transform    uppercorner_;

    public UISprite     mode_icon_;
    public UISprite     trophy_icon_;
    public UISprite     card_bg_;
    public UITexture    track_icon_;
    public UILabel      friend_label_;
    public UITexture    friendpic_;


    public GameObject[] states_;

    /// <summary>
    /// Holds the most recently loaded track image, replaced on each init or SetTrackInfo call.
    /// </summary>
    private Texture pic_texture_ = null;

    void  OnDestroy()
    {
        if (pic_texture_ != null)
            Resources.UnloadAsset(pic_texture_);
    }


    public void   SetLocked(EventConfig   track)
    {
        init(track);

        NGUITools.SetActive(states_[0], true);
        NGUITools.SetActive(states_[1], false);
    }

    /// <summary>
    /// Shows the same locked view as SetLocked.
    /// </summary>
    public void   SetOnlineLocked(EventConfig track)
    {
        init(track);

        NGUITools.SetActive(states_[0], true);
        NGUITools.SetActive(states_[1], false);
    }

    public void   SetUnlocked(int best_rank, EventConfig track)
    {
        init(track);

        NGUITools.SetActive(states_[0], false);
        NGUITools.SetActive(states_[1], true);


        // Ranks 1 to 3 map to gold, silver and bronze; any higher rank gets the flowers sprite
        // with an empty rank label. The rank container is shown only for ranks above 3.
        if (best_rank > 0)
        {
            NGUITools.SetActive(new_icon_.parent.gameObject, false);
            NGUITools.SetActive(trophy_icon_.transform.parent.gameObject, true);
            NGUITools.SetActive(rank_label_.transform.parent.gameObject, best_rank > 3);

            switch (best_rank)
            {
                case 1: trophy_icon_.spriteName = "GOLD_BIG"; break;
                case 2: trophy_icon_.spriteName = "SILVER_BIG"; break;
                case 3: trophy_icon_.spriteName = "BRONZE_BIG"; break;
                default: trophy_icon_.spriteName = "FLOWERS_BIG"; rank_label_.text = string.Empty; break;
            }

        }
        else
        {
            // A rank of 0 or below marks the track as new, with no trophy or rank shown.
            NGUITools.SetActive(uppercorner_.gameObject, true);
            NGUITools.SetActive(trophy_icon_.transform.parent.gameObject, false);
            NGUITools.SetActive(rank_label_.transform.parent.gameObject, false);

            NGUITools.SetActive(new_icon_.parent.gameObject, true);
            NGUITools.SetActive(new_icon_.gameObject, true);
        }

    }

    public void   SetOnlineRanking(int rank, string owner_name, string owner_fb_id)
    {
        // The trophy container shows only for a positive rank, yet rank 0 still sets the flowers
        // sprite and shows an empty rank label.
        NGUITools.SetActive(trophy_icon_.transform.parent.gameObject, rank > 0);

        switch (rank)
        {
            case 1: 
                trophy_icon_.spriteName = "GOLD_BIG";
                NGUITools.SetActive(rank_label_.gameObject, false);
                break;
            case 2: 
                trophy_icon_.spriteName = "SILVER_BIG"; 
                NGUITools.SetActive(rank_label_.gameObject, false);
                break;
            case 3: 
                trophy_icon_.spriteName = "BRONZE_BIG"; 
                NGUITools.SetActive(rank_label_.gameObject, false);
                break;
            default: 
                trophy_icon_.spriteName = "FLOWERS_BIG"; 
                // For example, rank 7 shows the LB_COMP_MY_RANK text followed by
                // Utils.ConvertRankToString(7).
                rank_label_.text = rank <= 0 ? string.Empty : Localization.Get("LB_COMP_MY_RANK") + " " + Utils.ConvertRankToString(rank);
                NGUITools.SetActive(rank_label_.gameObject, true);
                break;

        }

        // The check compares against string.Empty, so a null owner name still enters this block.
        if (owner_name != string.Empty)
        {
            NGUITools.SetActive(friendpic_.transform.parent.gameObject, true);
            owner_label_.text = owner_name;

            // The label keeps the real name, but the rank-1 picture is stored under the key
            // PlayerBig, the only key kept forever; other pictures last until the next screen
            // change.
            if (rank == 1)
            {
                    owner_name = "PlayerBig";
            }

            // The Facebook Graph profile picture is requested at 160×160 only when an id is given
            // and the manager is not already using this key on friendpic_, so repeated calls don't
            // reload it.
            if (owner_fb_id != string.Empty && !ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(owner_name, friendpic_))
            {
                ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(owner_name, "http://graph.facebook.com/" + owner_fb_id + "/picture?width=160&height=160", friendpic_);
                ComponentSingleton<ExternalTextureManager>.Instance.SetTextureLifeTime(owner_name, owner_name == "PlayerBig" ?  TextureLifetime.LIVES_FOREVER : TextureLifetime.NEXT_SCREEN_CHANGE);
            }
        }
    }

    /// <summary>
    /// Flips to the unlocked view and hides the rank container, leaving the card's content as it
    /// was.
    /// </summary>
    public void SwitchToUnlock()
    {
        NGUITools.SetActive(states_[0], false);
        NGUITools.SetActive(states_[1], true);
        NGUITools.SetActive(rank_label_.transform.parent.gameObject, false);
    }

    public void SetTrackInfo(TrackDescription track)
    {

        name = track.scenename_ + "_" + track.trackid_;
        // A key with a _CARD suffix, when it exists, takes precedence over the plain display-name
        // key.
        name_label_.text = Localization.Exists(track.displayname_ + "_CARD") ? Localization.Get(track.displayname_ + "_CARD") : Localization.Get(track.displayname_);

        if (track_icon_.material != null)
            track_icon_.material = null;


        // Track images are looked up by scene name; if the asset is missing, Resources.Load
        // returns null and mainTexture ends up null.
        string path = "UIGraphics/Trackimages/" + track.scenename_;
        
        pic_texture_ = (Texture)Resources.Load(path);

        track_icon_.mainTexture = pic_texture_;
    }


    private void  init(EventConfig track)
    {
        name = track.TrackScene + "_" + track.id_;
        name_label_.text = Localization.Exists(track.TrackName + "_CARD") ? Localization.Get(track.TrackName + "_CARD") : Localization.Get(track.TrackName);
        // The mode's enum name serves as the localization key for the description.
        desc_label_.text = Localization.Get(track.mode_.ToString());

        // Modes not listed here fall back to the cup icon, the same one used for ladder, endurance
        // and tutorial.
        switch (track.mode_)
        {
            case GameModeTypes.LADDER_RACE:
            case GameModeTypes.ENDURANCE:
            case GameModeTypes.TUTORIAL:
                mode_icon_.spriteName = "MODE_TITLE_CUP";
                break;
            case GameModeTypes.TIME_TRIAL:
            case GameModeTypes.TIME_ATTACK_LOCAL:
                mode_icon_.spriteName = "MODE_TITLE_RIVALS";
                break;
            case GameModeTypes.TIME_ATTACK_FRIENDS:
                mode_icon_.spriteName = "MODE_TITLE_FRIVALS";
                break;
            case GameModeTypes.ELIMINATION:
                mode_icon_.spriteName = "MODE_TITLE_ELIM";
                break;
            default:
                mode_icon_.spriteName = "MODE_TITLE_CUP";
                break;
        }

        mode_icon_.MakePixelPerfect();
        // Friends time-attack cards are red, and every other mode is light blue.
        card_bg_.color = track.mode_ == GameModeTypes.TIME_ATTACK_FRIENDS ? UIUtils.COLOR_RB_RED : UIUtils.COLOR_LBLUE;

        if (track_icon_.material != null)
            track_icon_.material = null;

        string path = "UIGraphics/Trackimages/" + track.TrackScene;

        pic_texture_ = (Texture)Resources.Load(path);

        track_icon_.mainTexture = pic_texture_;
    }

 
}
