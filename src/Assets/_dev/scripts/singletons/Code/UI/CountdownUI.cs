/*
 * Displays the pre-race countdown numbers and shows the gas button from 2 until GO. At GO it fades
 * the label and then deactivates itself.
 */
using UnityEngine;

public class CountdownUI : MonoBehaviour
{
	public UILabel ct_label_;
	public UIEventTrigger gas_bt_;
	private TweenAlpha alpha_;

	void Awake()
	{
		// Expects a TweenAlpha on the label; setCT uses it for the GO fade.
		alpha_ = ct_label_.GetComponent<TweenAlpha>();
	}

	public void setCT(int ct)
	{
		if (ct <= 0)
		{
			ct_label_.text = Localization.Get("LB_CT_GO");
			
			alpha_.ResetToBeginning();
			alpha_.PlayForward();
			alpha_.SetOnFinished(new EventDelegate.Callback(onDeactivate));
			ShowGasButton(false);
		}
		else
		{
			if (ct == 2)
			{
				ShowGasButton(true);
			}
			ct_label_.text = ct.ToString();
		}
	}

	public void setup(MonoBehaviour receiver)
	{
		ct_label_.alpha = 1.0f;
		ct_label_.text = string.Empty;
		// The receiver must have a method named OnCountdownGasPressed.
		gas_bt_.SetOnPressTrigger(receiver, "OnCountdownGasPressed");
		NGUITools.SetActive(gameObject, true);
	}

	void onDeactivate()
	{
		NGUITools.SetActive(gameObject, false);
	}

	void ShowGasButton(bool flag)
	{
		NGUITools.SetActive(gas_bt_.gameObject, flag);
	}
}
