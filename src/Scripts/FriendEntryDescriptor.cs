/*
 * Fills a friend list row. It names the GameObject after the friend's CommunityID, shows the name,
 * and shows either a default picture or a profile picture loaded online by the shared texture
 * manager.
 */
using UnityEngine;

public class FriendEntryDescriptor : MonoBehaviour
{
    public UILabel name_;
    public UITexture pic_;
    public GameObject default_pic_;

    public void Init(Friend friend_info)
    {
        if (friend_info == null)
            return;

        base.name = friend_info.CommunityID;
        name_.text = friend_info.Name;

        // An empty FacebookID selects the default picture.
        if (friend_info.FacebookID == string.Empty)
        {
            NGUITools.SetActive(default_pic_, true);
            NGUITools.SetActive(pic_.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(default_pic_, false);
            NGUITools.SetActive(pic_.gameObject, true);

            // The texture key is the FacebookID with "Small" appended. Loading is skipped when the
            // manager reports that pic_ already uses that key.
            string name = friend_info.FacebookID + "Small";
            if (!ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture(name, pic_))
                ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture(name, "http://graph.facebook.com/" + friend_info.FacebookID + "/picture?width=64&height=64", pic_);
        }
    }
}
