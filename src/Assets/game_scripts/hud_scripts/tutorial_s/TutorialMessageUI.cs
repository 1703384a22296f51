/*
 * Shows a tutorial message panel beside a marked target. SetTutorialMarker must run first, because
 * ShowTutorialMessage reparents the chosen panel under the target's parent at the target's local
 * position. It can also add a temporary UIPanel at depth 2 to another object, which ResetWidgets
 * destroys when Hide runs. HideTutorialMessage hides the last panel shown.
 */
using UnityEngine;
using System;


public class TutorialMessageUI : MonoBehaviour 
{
	public AlphaTweenedPanel[]	tut_panels_;
	public UILabel[]			txts_;

	private int 				active_type_;
	private Transform 			target_ = null;

	private UIPanel 			temp_panel_ = null;

	public void  ShowTutorialMessage(int  type, string msg)
	{
		Show();

		active_type_ = type;

		// type indexes both txts_ and tut_panels_, so the two arrays must line up by message type.
		txts_[type].text = msg;

		Transform 	panel_trans = tut_panels_[type].transform;
		panel_trans.parent = target_.parent;
		panel_trans.localPosition = target_.localPosition;
		panel_trans.localScale = Vector3.one;


		tut_panels_[type].ShowPanel(OnShowAnimFinished);
	}

	public void  HideTutorialMessage(Action callback)
	{
		tut_panels_[active_type_].HidePanel(callback);
	}


	public void Show()
	{
		if (!gameObject.activeInHierarchy)
			gameObject.SetActive(true);
	}

	public void Hide()
	{
		ResetWidgets();

		if (gameObject.activeInHierarchy)
			gameObject.SetActive(false);
	}



	public void SetTutorialMarker(Transform target, GameObject panel_req_obj = null)
	{
		target_ = target;

		if (panel_req_obj == null)
			return;


		temp_panel_ = panel_req_obj.AddComponent<UIPanel>();
		temp_panel_.depth = 2;

		// Deactivating and reactivating the object re-runs its enable handling with the new panel
		// in place.
		NGUITools.SetActive(panel_req_obj, false);
		NGUITools.SetActive(panel_req_obj, true);
	}


#region Callback handling

	private void OnShowAnimFinished()
	{
		
	}

#endregion




	public void ResetWidgets()
	{
		if (temp_panel_ != null)
			Destroy(temp_panel_);

		temp_panel_ = null;
	}


}
