/*
 * Shows a row of groups, where one index in the background, icon, label and locked-icon arrays
 * describes one group. InitGroup sets a group's visibility from its status, and SelectGroup
 * highlights one group in red with white text while the others stay white with blue labels.
 */
using UnityEngine;

/// <summary>
/// Shows the track group/series etc
/// </summary>
public class TrackGroupSelection : PositionTweenedPanel
{
    public UISprite[]   backgrounds_;
    public UISprite[]   icons_;
    public UILabel[]    labels_;
    public Transform[]  locked_icons_;

    public UILabel      num_challenges_;

    public void  InitGroup(int    group_num,   int   status)
    {
        // Only backgrounds_ is bounds-checked, so the other arrays need at least as many entries;
        // any status outside 0 to 3 leaves the group unchanged.
        if (group_num >= backgrounds_.Length)
            return;

        switch (status)
        {
            case 0:  // locked (trophies are missing for this cup)
                NGUITools.SetActive(icons_[group_num].gameObject, false);
                NGUITools.SetActive(locked_icons_[group_num].gameObject, true);
                NGUITools.SetActive(labels_[group_num].gameObject, false);
                break;

            case 1: // cup is locked, but you can play; so no "LOCKED" sign
                NGUITools.SetActive(icons_[group_num].gameObject, false);
                NGUITools.SetActive(locked_icons_[group_num].gameObject, false);
                NGUITools.SetActive(labels_[group_num].gameObject, true);
                break;
            
            case 2: // series is completed
                NGUITools.SetActive(icons_[group_num].gameObject, true);
                NGUITools.SetActive(locked_icons_[group_num].gameObject, false);
                NGUITools.SetActive(labels_[group_num].gameObject, false);
                break;
            
            // Statuses 2 and 3 look the same: the icon is shown and both the locked icon and the
            // label are hidden.
            case 3: // cup is completed
                NGUITools.SetActive(icons_[group_num].gameObject, true);
                NGUITools.SetActive(locked_icons_[group_num].gameObject, false);
                NGUITools.SetActive(labels_[group_num].gameObject, false);
                break;
        }
    }

    public void  SelectGroup(int   group_num)
    {
        for (int k = 0; k < backgrounds_.Length; k++)
        {
            // A group_num outside the range, such as -1, leaves every background white and every
            // label blue.
            backgrounds_[k].color = (k == group_num) ? UIUtils.COLOR_RB_RED : Color.white;
        }

        for (int k = 0; k < labels_.Length; k++)
        {
            labels_[k].color = (k == group_num) ? Color.white : UIUtils.COLOR_RB_BLUE;
        }
    }
}
