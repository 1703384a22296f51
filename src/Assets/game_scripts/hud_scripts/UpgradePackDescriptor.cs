/*
 * Shows how far an upgrade pack has been upgraded and swaps the price for a fully-upgraded label
 * once nothing is left to buy.
 */
using UnityEngine;

public class UpgradePackDescriptor : MonoBehaviour 
{
    public UILabel              upgrade_name_;
    public UILabel              upgrade_price_;
    public UILabel              fully_upgraded_;

    public GameObject[]         upgrade_bar_;
    public GameObject[]         upgrade_circle_;
    public GameObject[]         upgrade_icon_parts_;

    public void  SetUpgradeStatus(int   times_upgraded)
    {
        // The three arrays are handled separately; times_upgraded 2 turns on elements 0 and 1 and
        // turns off the rest, while 0 or less hides them all.
        for (int k = 0; k < upgrade_bar_.Length; k++)
        {
            NGUITools.SetActive(upgrade_bar_[k], (k < times_upgraded));
        }

        for (int k = 0; k < upgrade_circle_.Length; k++)
        {
            NGUITools.SetActive(upgrade_circle_[k], (k < times_upgraded));
        }

        for (int k = 0; k < upgrade_icon_parts_.Length; k++)
        {
            NGUITools.SetActive(upgrade_icon_parts_[k], (k < times_upgraded));
        }
    }

    public void SetFullyUpgraded(bool flag)
    {
        // The price label's parent object is hidden, not just the label, so everything under that
        // parent goes with it.
        NGUITools.SetActive(upgrade_price_.transform.parent.gameObject, !flag);
        NGUITools.SetActive(fully_upgraded_.gameObject, flag);
    }
}
