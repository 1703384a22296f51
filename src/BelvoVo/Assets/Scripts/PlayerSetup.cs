/*
 * Plays press, release and show animations on the on-screen gas and lane-switch buttons, with one
 * slot per player quadrant. Each method ignores a quadrant past the end of its array or an empty
 * slot, and setButtonsOfPlayerActive shows or hides both buttons of a quadrant together.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerInput))]
public class PlayerSetup : MonoBehaviour
{
    
    public InputButton[] gas_buttons_;
    public InputButton[] switch_buttons_;

    public void PressGasButton(int quadrant)
    {
        if (quadrant >= gas_buttons_.Length || gas_buttons_[quadrant] == null)
            return;
        
        // Pressing grows the gas button from full size to 110%, and ReleaseGasButton plays the
        // reverse.
        gas_buttons_[quadrant].Scale(new Vector3(1.0f, 1.0f, 1.0f), new Vector3(1.1f, 1.1f, 1.1f));
    }

    public void ReleaseGasButton(int quadrant)
    {
        if (quadrant >= gas_buttons_.Length || gas_buttons_[quadrant] == null)
            return;

        gas_buttons_[quadrant].Scale(new Vector3(1.1f, 1.1f, 1.1f), new Vector3(1.0f, 1.0f, 1.0f));
    }

    public void ShowLaneSwitchButton(int quadrant) 
    {
        if (quadrant >= switch_buttons_.Length || switch_buttons_[quadrant] == null)
            return;
        
        // The button fades from 1 to 0.7 while shrinking from 120% to its normal size.
        switch_buttons_[quadrant].Fade(1.0f, 0.7f, false);
        switch_buttons_[quadrant].Scale(new Vector3(1.2f, 1.2f, 1.2f), new Vector3(1.0f, 1.0f, 1.0f));
	}

    public void PressLaneSwitchButton(int quadrant)
    {
        if (quadrant >= switch_buttons_.Length || switch_buttons_[quadrant] == null)
            return;

        // Pressing pops the button up from 90% to full size, tints it red and shows its
        // background; ReleaseLaneSwitchButton undoes the tint and hides the background.
        switch_buttons_[quadrant].Scale(new Vector3(0.9f, 0.9f, 0.9f), new Vector3(1.0f, 1.0f, 1.0f));

        switch_buttons_[quadrant].sprite_.color = UIUtils.COLOR_RB_RED;
        NGUITools.SetActive(switch_buttons_[quadrant].bg_.gameObject, true);
    }

    public void ReleaseLaneSwitchButton(int quadrant)
	{
        if (quadrant >= switch_buttons_.Length || switch_buttons_[quadrant] == null)
            return;

        switch_buttons_[quadrant].sprite_.color = Color.white;
        NGUITools.SetActive(switch_buttons_[quadrant].bg_.gameObject, false);
    }

    public void setButtonsOfPlayerActive(int quadrant, bool flag)
    {
        // The bound comes from gas_buttons_ alone, and switch_buttons_ is indexed with the same
        // quadrant.
        if (quadrant >= gas_buttons_.Length)
            return;

        gas_buttons_[quadrant].gameObject.SetActive(flag);
        switch_buttons_[quadrant].gameObject.SetActive(flag);
    }
}
