/*
 * Holds the labels, texture, upgrade bars and state objects of an upgrade card; the bar and state
 * arrays start with two and three slots.
 */
using UnityEngine;



public class UpgradeDescriptor : MonoBehaviour
{
    public UILabel             modelname_;
    public UILabel             upgradename_;
    public UILabel             price_;
    public UITexture           graphic_;

    public UpgradeBarDescriptor[] upgrade_bars_  = new UpgradeBarDescriptor[2];
    public GameObject[]        states_ = new GameObject[3];

    public void Init(VehicleDescription vehicle_desc, VehicleUpgradeDescription upgrade_desc, UpgradeStates upgrade_state)
    {
    }
}
