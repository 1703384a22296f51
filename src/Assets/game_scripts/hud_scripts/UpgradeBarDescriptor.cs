/*
 * Draws an upgrade as two bars, the current value and the value after a percentage boost, with
 * name and percentage labels.
 */
using UnityEngine;

public class UpgradeBarDescriptor : MonoBehaviour
{
    public UISprite old_value_;
    public UISprite new_value_;
    public UILabel upgradename_desc_;
    public UILabel upgradepercent_desc_;

    public void    Set(string name, float old_value, float upgrade_value)
    {
        float full_size = 800.0f;
        // For example, old_value 0.5 with upgrade_value 20 gives 0.5 × 1.2 = 0.6, so the bars
        // scale to 400 and 480 out of full_size.
        float     new_value_norm = old_value * (1.0f + upgrade_value / 100.0f);

        old_value_.transform.localScale = new Vector3(full_size * old_value, old_value_.transform.localScale.y, 1.0f);
        new_value_.transform.localScale = new Vector3(full_size * new_value_norm, new_value_.transform.localScale.y, 1.0f);

        upgradename_desc_.text = name;
        upgradepercent_desc_.text = "+ " + upgrade_value.ToString() + "%";

        // The percentage label ends up 70 units left of the old bar's end.
        upgradepercent_desc_.transform.localPosition = new Vector3(full_size * old_value - 70, upgradepercent_desc_.transform.localPosition.y, 0.0f);
    }
}
