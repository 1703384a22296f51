/*
 * Controls a track group's connect-bonus area and can switch all of its track cards to the
 * unlocked view.
 */
using UnityEngine;

public class TrackGroupDescriptor : MonoBehaviour 
{
    public GameObject       connect_bonus_;
    public TrackDescriptor[]  trackdescriptors_;




    public void   SetLocked(string seriesname, int levelreq)
    {
    }

    public void   SetUnlocked(bool   update_descriptors)
    {
        // The bonus container is hidden whether or not the descriptors are updated.
        NGUITools.SetActive(connect_bonus_.transform.parent.gameObject, false);
           
        if (update_descriptors)
        {
            for (int k = 0; k < trackdescriptors_.Length; k++)
            {
                // Unity's bool conversion skips empty or destroyed slots.
                if (!trackdescriptors_[k])
                    continue;

                trackdescriptors_[k].SwitchToUnlock();
            }
        }
    }

    public void   SetNeedToConnect(bool   show_bonus)
    {
        // The container always shows, but the bonus itself shows only when show_bonus is true.
        NGUITools.SetActive(connect_bonus_.transform.parent.gameObject, true);
        NGUITools.SetActive(connect_bonus_, show_bonus);
    }
}
