/*
 * Fills the labels of one opponent row. Each of the three Init methods routes through setInfo and
 * then sets the beaten mark. The picture comes either from Resources, for an AI, or through
 * ExternalTextureManager, for an online player. A loaded AI picture is unloaded when it is
 * replaced or when the row is destroyed.
 */
using UnityEngine;

// an entry of the opponent list before a time attack: the player, the rival to beat or another rival
public class OpponentDescriptor : MonoBehaviour
{
    public UILabel name_;
    public UILabel rank_;
    public UILabel score_;
    public UILabel vehicle_;
    public UILabel performance_;
    public UITexture picture_;
    public GameObject beaten_;      // marks a rival the player has beaten already

    private Texture2D pic_tex_;

    void OnDestroy()
    {
        if (pic_tex_ != null)
            Resources.UnloadAsset(pic_tex_);
        pic_tex_ = null;
    }

    // score: the player's best time, 0 if there is none
    public void InitPlayer(string name, int rank, float score, string vehicle_name, int performance_index)
    {
        // A score of 0 or below leaves the label empty.
        string score_str = (score > 0) ? Utils.ConvertTimeString(score, Utils.TimeType.MIN_SEC_MS_3DIGITS) : string.Empty;
        setInfo(name, rank, score_str, vehicle_name, performance_index);
        NGUITools.SetActive(beaten_, false);
    }

    public void InitCurrentOpponent(string name, int rank, string score, string vehicle_name, int performance_index)
    {
        setInfo(name, rank, score, vehicle_name, performance_index);
        NGUITools.SetActive(beaten_, false);
    }

    public void InitPendingOpponent(string name, int rank, bool beaten)
    {
        // Pending rivals show no score and no vehicle, and the -1 hides the performance index.
        setInfo(name, rank, string.Empty, string.Empty, -1);
        NGUITools.SetActive(beaten_, beaten);
    }

    public void LoadAIPicture(int id)
    {
        // The previous AI picture is unloaded first, so repeated calls don't keep several loaded.
        if (pic_tex_ != null)
            Resources.UnloadAsset(pic_tex_);

        pic_tex_ = (Texture2D)Resources.Load("UIGraphics/FLAGS/PLAYER_PICTURE_" + id);
        if (pic_tex_ != null)
            picture_.mainTexture = pic_tex_;
    }

    public void LoadOnlinePicture(string name, string facebook_id, bool keep_pic)
    {
        string pic_name = name + "Small";
        // Skipped when the picture already shows or is queued here, so an existing entry is
        // neither requested again nor given a new lifetime.
        if (!ExternalTextureManager.Instance.UsesTexture(pic_name, picture_))
        {
            ExternalTextureManager.Instance.LoadOnlineTexture(pic_name, "http://graph.facebook.com/" + facebook_id + "/picture?width=45&height=45", picture_);
            // keep_pic chooses which lifetime the picture gets.
            ExternalTextureManager.Instance.SetTextureLifeTime(pic_name, keep_pic ? TextureLifetime.KEEP_UNTIL_REUSED : TextureLifetime.KEEP_UNTIL_RACE_FINISHED);
        }
    }

    // rank and performance index below 1 and 0 are not shown
    private void setInfo(string name, int rank, string score, string vehicle_name, int performance_index)
    {
        // Names are cut to 24 characters by Utils.TruncateString.
        name_.text = Utils.TruncateString(name, 24);
        rank_.text = (rank > 0) ? Utils.ConvertRankToString(rank) : string.Empty;
        score_.text = score;
        vehicle_.text = vehicle_name;
        performance_.text = (performance_index >= 0) ? performance_index.ToString() : string.Empty;
    }
}
