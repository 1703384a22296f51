/*
 * Message box for in-game dialogs, with a credentials form and a text-input form. Each Init method
 * sets one header label and binds a range of button_msg_ entries to named methods on the receiver.
 * It then activates only its own entry of states_.
 */
using UnityEngine;

public class IngameMessageBox : Messagebox
{
    public  UILabel[] input_fields_;
    public  UIToggle checkbox_;
    public  UISprite submit_bt_;

    public void Show()
    {
        SingletonManager.SoundTools.playSoundOneShot(default_show_sound_, 0,1,false ,1f,1f);
        NGUITools.SetActive(base.gameObject, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(base.gameObject, false);
    }

    public void InitCredentialsMessage(string header, MonoBehaviour receiver)
    {
        header_[3].text = header;

        // Names are bound by index: buttons 0 to 6 get these seven names, with 1 and 2 both
        // accepting; any extra buttons are left as they are.
        string[] notifies = new string[]{ "OnMessageDismissed", "OnMessageAccepted", "OnMessageAccepted", "OnCancelAction", "OnInputDismissed", "OnInputSubmit","OnTermsConditions"};

        for (int i = 0; i < button_msg_.Length; i ++)
        {
            if ( i >= notifies.Length)
                break;

            button_msg_[i].SetOnClickTrigger(receiver, notifies[i]);
        }

        for (int i = 0; i < states_.Length; i++)
            NGUITools.SetActive(states_[i], i == 3);
    }

    public override void InitInputMessage(string header, MonoBehaviour receiver)
    {
        header_[4].text = header;
        string[] notifies = new string[]{ "OnMessageDismissed", "OnSendMessage" };
        int j = 0;
        // The input form's buttons start at index 7, after the credentials buttons, and take
        // dismiss and then send.
        for (int i = 7; i < button_msg_.Length; i ++)
        {
            if (j >= notifies.Length)
                break;

            button_msg_[i].SetOnClickTrigger(receiver, notifies[j]);
            j++;
        }
        for (int i = 0; i < states_.Length; i++)
            NGUITools.SetActive(states_[i], i == 4);
    }

    void OnTermsChecked(bool flag)
    {
        // Checking the terms box colors the submit button and enables its parent's collider;
        // unchecking switches it to the pressed color and disables clicks.
        submit_bt_.color = flag ? UIUtils.COLOR_RB_RED : UIUtils.COLOR_BUTTON_PRESSED;
        submit_bt_.transform.parent.collider.enabled = flag;
    }
}
