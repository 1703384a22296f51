/*
 * Game state that shows a localized header and message in the shared top menu's message box. When
 * the player accepts, it opens either the community forum link or the support address from the
 * game config, then pops itself off the state stack. Accept, dismiss and back all hide the box
 * before popping. disable_gameleft_info_ is raised just before an external link opens, and lowered
 * again on leave, on override, or when the app resumes from pause.
 */
using UnityEngine;
using System.Collections;

public class MessagePopUpState : GameState
{
	public enum PopUpType
	{
		OPEN_COMMUNITY_FORUMS,
		OPEN_SUPPORT_MAIL
	}
	
	public SharedTopMenu	topmenu_;
	
	private Messagebox  msgbox_;
	
	private PopUpType	type_;
	
	public override void OnLoad()
	{
	}

	public override void OnEnter( Hashtable info )
	{	
		msgbox_ = topmenu_.message_box_;
		// Missing keys fall back to the forum action and empty texts; Header and Message hold
		// localization keys, not final text.
		type_	= info.ContainsKey("PopUpType") ? (PopUpType)info["PopUpType"] : PopUpType.OPEN_COMMUNITY_FORUMS;
		
		string header 	= info.ContainsKey("Header") ? Localization.Get((string)info["Header"]) : string.Empty;
		string message 	= info.ContainsKey("Message") ? Localization.Get((string)info["Message"]) : string.Empty;
		
		msgbox_.InitStandardMessage( header, message, false, this );
		msgbox_.ShowPanel();
		
		topmenu_.SetBackButton( string.Empty, this );
	}
	
	public override void OnLeave()
	{
		SingletonManager.disable_gameleft_info_ = false;
		topmenu_.message_box_.HidePanel();	
	}
	
	public override void OnOverride()
	{
		SingletonManager.disable_gameleft_info_ = false;
	}
	
	public override void OnResume( Hashtable info )
	{
	}

	public override void OnUpdate()
	{
	}
	
	public override bool HasPendingTasks()
	{
		return msgbox_.AnimationActive();
	}

	public override void OnGUIUpdate()
	{
	}
	
	private void OnMessageAccepted()
	{
		switch ( type_ )
		{
		case PopUpType.OPEN_COMMUNITY_FORUMS:
			openCommunityForum();
			break;
		case PopUpType.OPEN_SUPPORT_MAIL:
			openSupportMail();
			break;
		}

		msgbox_.HidePanel();
		SingletonManager.GameStateManager.popState();
	}
	
	private void OnMessageDismissed()
	{
		msgbox_.HidePanel();
		SingletonManager.GameStateManager.popState();
	}
	
	private void OnExecuteBack()
	{
		OnMessageDismissed();
	}
	
	private void openCommunityForum()
	{
		string url = SingletonManager.GameConfig.community_url_;
		// Nothing opens when no forum link is configured, and the flag stays untouched.
		if ( "" == url ) return; 
		
		// Raised before the app hands off to an external page; OnApplicationPause(false) clears it
		// on resume.
		SingletonManager.disable_gameleft_info_ = true;
		Application.OpenURL(SingletonManager.GameConfig.community_url_);
	}
	
	private void openSupportMail()
	{
		string mail = SingletonManager.GameConfig.support_addr_;
		if ( "" == mail ) return; 
		
		SingletonManager.disable_gameleft_info_ = true;
		Application.OpenURL(SingletonManager.GameConfig.support_addr_);
	}
	
	public void OnApplicationPause( bool paused )
	{
		if ( !paused ) SingletonManager.disable_gameleft_info_ = false;
	}
		
}
