using UnityEngine;

/// <summary>
/// One box serves every message type. Each Init method rebinds the shared button triggers and, for
/// some types, picks which entry of states_ is active. Conversion, prize and rank messages neither
/// switch state nor call ShowPanel.
/// </summary>
public class Messagebox : AlphaTweenedPanel
{
	
	/// <summary>
	/// type_ is only read by SendCloseMessage, and only CONVERSION_MSG changes what it does.
	/// </summary>
	private enum Type
	{
		STANDARD_MSG	= 0,
		DECISION_MSG	= 1,
		LOADING_MSG		= 2,
		CONVERSION_MSG	= 3,
		PRIZE_MSG		= 4,
		INPUT_MSG		= 5
	};
	
	// References to the UI texts
	public UILabel[] header_;
	public UILabel[] msgs_;
	public UILabel[] bt_labels_;
	public UISprite graphic_;
	
	// References to the button messages
	public UIEventTrigger[] button_msg_;
	
	// Reference to be used with the current box type
	private Type type_;
	
	//-- SOUND REFS: ----------------------------
	public string default_show_sound_ = "show_info_box";
	//-------------------------------------------
	
	// References to the states
	public GameObject[] states_;
	
//--- INITIALISING METHODS: ------------------------
	
	public void InitDecisionMessage(string header, string msg, MonoBehaviour receiver)
	{
		type_ = Type.DECISION_MSG;
		
		// set the texts
		header_[0].text 		= header;
		msgs_[0].text			= msg;
		bt_labels_[0].text		= Localization.Get("BT_YES");
		bt_labels_[1].text		= Localization.Get("BT_NO");
		
		// set the messages into the buttons
		string[] btn_msgs = { "OnMessageDismissed", "OnMessageAccepted" };
		for (int i=0; i<button_msg_.Length; ++i)
		{
			if (i >= btn_msgs.Length)
				break;
			button_msg_[i].SetOnClickTrigger(receiver, btn_msgs[i]);
		}
		
		// Switch to decision message state
		for (int j=0; j<states_.Length; ++j)
			NGUITools.SetActive(states_[j], j==0);
	}
	
	/// <summary>
	/// Call this after InitDecisionMessage, which overwrites both labels with the localized yes/no
	/// texts.
	/// </summary>
	public void SetDecisionButtonLabels(string bt_yes, string bt_no)
	{
		bt_labels_[0].text		= bt_yes;
		bt_labels_[1].text		= bt_no;
	}
	
	/// <summary>
	/// Needs at least four button triggers, because the cancel trigger lives at index 3.
	/// </summary>
	public void InitLoadingMessage(string msg, MonoBehaviour receiver)
	{
		type_ = Type.LOADING_MSG;
		
		// set the texts
		msgs_[1].text			= msg;
		
		// set the messages into the buttons
		button_msg_[3].SetOnClickTrigger(receiver, "OnCancelAction");
	
		// switch to loading message style
		for (int j=0; j<states_.Length; ++j)
			NGUITools.SetActive(states_[j], j==1);
	}

	/// <summary>
	/// The error variant blanks the header, uses the OK caption and shows the graphic's parent; the
	/// normal variant uses the Continue caption and hides it.
	/// </summary>
	public void InitStandardMessage(string header, string msg, bool is_error, MonoBehaviour receiver)
	{
		type_ = Type.STANDARD_MSG;
		
		// set the texts
		header_[2].text			= is_error ? string.Empty : header;
		msgs_[2].text			= msg;
		bt_labels_[2].text		= is_error ? Localization.Get("BT_OK") : Localization.Get("BT_CONTINUE");
	
		// a small tweak
		msgs_[2].transform.localPosition = new Vector3(0.0f, (float)(is_error?-20:20), 0.0f);
		// Error text sits at y = -20 with height 60; normal text sits at y = 20 with height 100.
		msgs_[2].height = is_error ? 60 : 100;
		
		// set the message into the button
		button_msg_[2].SetOnClickTrigger(receiver, "OnMessageAccepted");
		
		// The fifth trigger is optional and only touched when the array holds five or more
		// entries. It is hidden for errors.
		if (button_msg_.Length >= 5)
		{
			// cancel button. Only in use for the loading packages, where it makes more sense
			NGUITools.SetActive(button_msg_[4].gameObject, !is_error);
			button_msg_[4].SetOnClickTrigger(receiver, "OnMessageDismissed");
		}
		
		// switch to panel message state 
		for (int j=0; j<states_.Length; ++j)
			NGUITools.SetActive(states_[j], j==2);

		// show the sprite logo if it's an error
		if (graphic_ != null)
			NGUITools.SetActive(graphic_.transform.parent.gameObject, is_error);
		
		// and request the show animation
		ShowPanel(null);
	}
	
	/// <summary>
	/// Index 1 receives "OnConvertDismissed", which is the trigger SendCloseMessage fires for this
	/// type.
	/// </summary>
	public void InitConversionMessage(string header, string msg, string price, MonoBehaviour receiver)
	{
		type_ = Type.CONVERSION_MSG;
		
		// set the texts
		header_[0].text			= header;
		msgs_[0].text			= msg;
		msgs_[1].text			= price;
		
		// set the messages into the buttons
		string[] btn_msgs = { "OnConvertPremium", "OnConvertDismissed" };
		for (int i=0; i<button_msg_.Length; ++i)
		{
			if (i >= btn_msgs.Length)
				break;
			button_msg_[i].SetOnClickTrigger(receiver, btn_msgs[i]);
		}
		
		SingletonManager.SoundTools.playSoundOneShot(default_show_sound_);
	}
	
	/// <summary>
	/// Ranks 1 to 3 get trophy sprites; any other rank, including 0 or negative, gets "FLOWERS".
	/// </summary>
	public void InitCompetitionPrizeMessage(int rank, string cash, string premium, MonoBehaviour receiver)
	{
		type_ = Type.PRIZE_MSG;
		
		string rank_str = Localization.Get("LB_LAST_COMP_RANK");
		// Every "%" in the localized text is replaced, not only the first.
		rank_str = rank_str.Replace("%", Utils.ConvertRankToString(rank));
		
		// set the texts
		header_[0].text			= Localization.Get("LB_IG_WON");
		header_[1].text			= rank_str;
		msgs_[0].text			= cash;
		msgs_[1].text			= premium;
		// In this layout msgs_[2] carries the button caption, not body text.
		msgs_[2].text			= Localization.Get("BT_CLAIMREWARD");
		
		switch(rank)
		{
			case 1: graphic_.spriteName = "trophy_gold"; break;
			case 2: graphic_.spriteName = "trophy_silver"; break;
			case 3: graphic_.spriteName = "trophy_bronze"; break;
			default: graphic_.spriteName = "FLOWERS"; break;
		}
		
		// show the rewards
		NGUITools.SetActive(msgs_[0].transform.parent.gameObject, true);
		
		// set the only one message into the button
		button_msg_[0].SetOnClickTrigger(receiver, "OnClaimCompetitionReward");
		
		SingletonManager.SoundTools.playSoundOneShot(default_show_sound_);
	}
	
	/// <summary>
	/// Uses the same layout and callback as the prize message, but hides the reward group and
	/// always shows "FLOWERS".
	/// </summary>
	public void InitCompetitionRankMessage(int rank, MonoBehaviour receiver)
	{
		type_ = Type.PRIZE_MSG;
		
		string rank_str = Localization.Get("LB_LAST_COMP_RANK");
		rank_str = rank_str.Replace("%", Utils.ConvertRankToString(rank));
		
		// set the texts
		header_[0].text			= Localization.Get("COMPETITION_MODE");
		header_[1].text			= rank_str;
		msgs_[2].text			= Localization.Get("BT_OK");
		
		graphic_.spriteName = "FLOWERS";
		
		// hide the rewards
		NGUITools.SetActive(msgs_[0].transform.parent.gameObject, false);
		
		// set the only one message into the button
		button_msg_[0].SetOnClickTrigger(receiver, "OnClaimCompetitionReward");
		
		SingletonManager.SoundTools.playSoundOneShot(default_show_sound_);
	}
	
	/// <summary>
	/// The text is cleared on both the label and the UIInput on its parent, so no earlier entry
	/// survives. The input reset is skipped when the parent has no UIInput.
	/// </summary>
	public virtual void InitInputMessage(string header, MonoBehaviour receiver)
	{
		type_ = Type.INPUT_MSG;
		
		// set the texts
		header_[0].text			= header;
		msgs_[0].text			= string.Empty;		// empty by default
		
		// reset the input field
		UIInput input = msgs_[0].transform.parent.GetComponent<UIInput>();
		
		if (input != null)
			input.value = string.Empty;
		
		// set the messages into the buttons
		string[] btn_msgs = { "OnInputSubmit", "OnInputDismissed" };
		for (int i=0; i<button_msg_.Length; ++i)
		{
			if (i >= btn_msgs.Length)
				break;
			button_msg_[i].SetOnClickTrigger(receiver, btn_msgs[i]);
		}
		
		SingletonManager.SoundTools.playSoundOneShot(default_show_sound_);
		// and request the show animation
		ShowPanel(null);
	}
	
	
//-------------------------------------------------
	
	
	public void SendCloseMessage()
	{				
		int i = -1;
		// Only conversion boxes react. Every other type returns without firing anything.
		switch(type_)
		{
		case Type.CONVERSION_MSG:	i = 1;	break;
		default:
			return;
		}
		
		// Guards against a trigger array too short for the index or an unassigned slot.
		if (i >= button_msg_.Length || button_msg_[i] == null )
		{
			return;
		}

		// Runs the onClick delegates directly, as if the button had been pressed.
		EventDelegate.Execute(button_msg_[i].onClick);
	}
	
	
	/// <summary>
	/// Special case for the login form. It uses the same messagebox.
	/// </summary>
	/// <param name="flag">If set to <c>true</c> flag.</param>
	/// <param name="receiver">Receiver.</param>
	public void ShowLoginOptions(bool flag, MonoBehaviour receiver)
	{
		// Buttons 0 and 1 both map to the game-service login. SwitchToLoginState(0) hides 0 and
		// shows 1, so only one of them is visible.
		if(flag == true)
		{
			SwitchToLoginState(0);
			ShowPanel(null);
		}
		else
			HidePanel(null);
		
		// set the messages into the buttons
		string[] btn_msgs = { "OnLoginWithGameService", "OnLoginWithGameService", "OnLoginWithFacebook", "OnCloseLogin" };
		for (int i=0; i<button_msg_.Length; ++i)
		{
			if (i >= btn_msgs.Length)
				break;
			button_msg_[i].SetOnClickTrigger(receiver, btn_msgs[i]);
		}
	}
	
	// Switches the state of the messagebox to display one of the three login screens
	public void SwitchToLoginState(int state)
	{
		// Only state 0 changes button visibility; states 1 and 2 leave it as it was. states_ must
		// hold at least three entries.
		if(state == 0)
		{
			NGUITools.SetActive(button_msg_[0].gameObject, false);
			NGUITools.SetActive(button_msg_[1].gameObject, true);
		}
		
		NGUITools.SetActive(states_[0], state == 0);
		NGUITools.SetActive(states_[1], state == 1);
		NGUITools.SetActive(states_[2], state == 2);

	}

	
}
