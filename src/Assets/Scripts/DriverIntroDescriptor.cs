/*
 * Shows one driver's card before a race: start position, a name cut to 24 characters, vehicle and
 * upgrade text, and a picture. The picture comes either from an online profile image or from a
 * bundled flag resource. A resource-loaded texture is kept in pic_tex_ and unloaded when the
 * object is destroyed.
 */
using UnityEngine;

public class DriverIntroDescriptor : PositionTweenedPanel
{
    public UILabel playername_;
    public UILabel vehiclename_;
    public UILabel upgradestatus_;
    public UILabel startpos_;
    public UITexture fb_picture_;
    Texture2D pic_tex_;

    public void Init(int startpos, string player_name, string vehiclename, string upgradestatus)
    {
        startpos_.text = startpos.ToString();
        playername_.text = Utils.TruncateString(player_name, 24);
        vehiclename_.text = vehiclename;
        upgradestatus_.text = upgradestatus;
    }

    public void SetDriverPicture(string name, string picture_id, bool from_fb)
    {
        if (from_fb)
        {
            string pic_name = name + "Big"; ;
            if (picture_id != string.Empty 
                && !ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(pic_name, fb_picture_))
                ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(pic_name, "http://graph.facebook.com/" + picture_id + "/picture?width=160&height=160", fb_picture_);
        }          
        else 
        {
            // The resource is loaded only on the first call; later calls reuse it even if
            // picture_id differs.
            if (pic_tex_ == null)
                pic_tex_ = (Texture2D)UnityEngine.Resources.Load("UIGraphics/FLAGS/PLAYER_PICTURE_" + picture_id);
            if (pic_tex_ != null)
                fb_picture_.mainTexture = pic_tex_;
        }
    }
    #region MONOBEHAVIOUR

    void Awake()
    {
        InitTween();
    }

    void OnDestroy()
    {
        // Only the resource-loaded texture is released here; online pictures are not touched.
        if (pic_tex_ != null)
            Resources.UnloadAsset(pic_tex_);
        pic_tex_ = null;
    }

    #endregion
}
