/*
 * Panel that announces an unlocked cup. ShowCupUnlock fills the header, the cup name and
 * requirement labels and the image. It binds the first two button triggers to the receiver's
 * accept and dismiss callbacks, restarts the extra tweens and then shows the panel.
 * SendCloseMessage runs the second button's click handlers, which is the same path as pressing
 * dismiss.
 */
using UnityEngine;

public class UnlockBox : AlphaTweenedPanel 
{
    public UISprite				unlock_img_;
    public UILabel				header_;
	public UILabel[]			labels_;
	public UIEventTrigger[]		button_msg_;

	public TweenAlpha[]			additional_alpha_;
	public TweenScale[]			additional_scaler_;

    public void  StartAnimation()
    {
        // Each tween is reset before it plays, so repeated calls replay from the start.
        for (int k=0; k<additional_alpha_.Length; k++)
        {
            additional_alpha_[k].ResetToBeginning();
            additional_alpha_[k].PlayForward();
        }

        for (int k=0; k<additional_scaler_.Length; k++)
        {
            additional_scaler_[k].ResetToBeginning();
            additional_scaler_[k].PlayForward();
        }
    }

	public void  ShowCupUnlock(string series, string cup_name, string pi_req, string img_name, UIAtlas atlas, MonoBehaviour receiver)
	{
        header_.text = Localization.Get("LB_CUPUNLOCKED");
        // labels_ needs at least two entries: the cup name and the requirement text.
        labels_[0].text = Localization.Get("CUP_" + cup_name);
        labels_[1].text = pi_req;

        unlock_img_.atlas = atlas;
        unlock_img_.spriteName = img_name;

        string[] 	button_callbacks = { "OnCupMessageAccepted", "OnCupMessageDismissed" };


		// Buttons beyond the two callback names are left unbound.
		for (int k=0; k<button_msg_.Length; k++)
		{
			if (k>=button_callbacks.Length)
				break;

			button_msg_[k].SetOnClickTrigger(receiver, button_callbacks[k]);
		}

        StartAnimation();
		ShowPanel(null);
	}

	public void   SendCloseMessage()
	{
		// Index 1 is the button that ShowCupUnlock binds to OnCupMessageDismissed.
		int 	close_index = 1;
		if (close_index >= button_msg_.Length || button_msg_[close_index] == null)
			return;

		EventDelegate.Execute(button_msg_[close_index].onClick);
	}
}
