/*
 * Shows and hides tutorial overlays in the game scene. ShowTutorial activates the object, enables
 * the panel at the given index and disables the others. ShowRecoveryIcon raises the recovery
 * widgets' depths or lowers them back. EnableGasButtonScale starts or stops the scale tween cached
 * from the gas button's parent in Awake.
 */
using UnityEngine;

public class IngameTutorialUI : MonoBehaviour
{
    public UIWidget[] gas_elements_;
    public UIWidget[] laneswitch_elements_;
    public UIWidget[] recovery_elements_;
    public GameObject recovery_icon_;
    public GameObject[] tutorials_;
    public GameObject[] keyboard_info_;

    private TweenScale gas_scale_;

    public void Awake()
    {
        gas_scale_ = gas_elements_[0].transform.parent.GetComponent<TweenScale>();
    }

    public void ShowTutorial(int tutorial)
    {
        NGUITools.SetActive(gameObject, true);

        for (int idx = 0; idx < tutorials_.Length; ++idx)
            NGUITools.SetActive(tutorials_[idx], (idx == tutorial));
    }

    public void ShowRecoveryIcon(bool flag)
    {
        // Showing raises each depth by 70, so 1 becomes 71 and 16 becomes 86, which keeps the
        // widgets' relative order.
        recovery_elements_[0].depth = (flag) ? 71 : 1;
        recovery_elements_[1].depth = (flag) ? 86 : 16;
        recovery_elements_[2].depth = (flag) ? 90 : 20;
        recovery_elements_[3].depth = (flag) ? 71 : 1;
        recovery_elements_[4].depth = (flag) ? 72 : 2;
        NGUITools.SetActive(recovery_icon_, flag);
    }

    public void EnableGasButtonScale(bool flag)
    {
        gas_scale_.enabled = flag;
        // Resets to unit scale so a stopped tween does not leave the button scaled part-way.
        if (!flag)
            gas_scale_.transform.localScale = new Vector3(1f, 1f, 1f);
    }

    public void HideTutorialMessage(bool hide_bg, System.Action callback)
    {
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
