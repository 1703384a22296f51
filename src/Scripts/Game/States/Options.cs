/*
 * Game state for the settings screen. It shows volume sliders, community buttons and connection
 * toggles, switches between the settings and credits views, and hosts an input box for redeeming
 * game codes. Slider handlers push the new volume to the audio player and into the save game,
 * which is written when the state is left. Sign-in callbacks refresh the button labels and the
 * shown username.
 */
using UnityEngine;
using System.Collections;

public class Options : GameState
{
	public OptionsUI		ui_;
	public SharedTopMenu	top_menu_;
	
	public Messagebox   		input_box_;
	
	public bool allow_savegame_reset_ = false;
	
	private bool in_credits_ = false;
	
	private int os_type_ = 0;
	
	public override void OnLoad()
	{
	}

	public override void OnEnter( Hashtable info )
	{
		in_credits_ = false;
		os_type_ = 0;
				
		top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
		top_menu_.SetBackButton("LB_OPTIONS", this);
	
		SaveGame  save_game = SingletonManager.SaveGame;
		GameConfig gf		= SingletonManager.GameConfig;
		// os_type_ ends up as 1, so OptionsUI keeps only os_buttons_[1] active and writes the
		// Facebook status into fb_labels_[1].
		os_type_ = 1;

		bool show_forum   = false;
		bool show_support = false;

		// Without a config, both community buttons stay hidden; with one, each button shows only
		// when its string is non-empty.
		if ( null != gf )
		{
			show_forum   = (gf.community_url_ != string.Empty);
			show_support = (gf.support_addr_  != string.Empty);
		}
		
		ui_.SetOSType(os_type_);
		ui_.InitOptions(save_game.music_volume_, save_game.soundfx_volume_);
		ui_.ShowCommunityButtons(show_forum, show_support);
		
		ui_.UpdateFacebookStatus( SingletonManager.CommunityManager.Facebook.IsSessionValid() );
		ui_.UpdateGCStatus( Platform.Instance.IsAuthenticated() );
		
		ui_.Show();
		ui_.window_.ShowPanel();
	}
	
	public override void OnLeave()
	{
		SingletonManager.disable_gameleft_info_ = false;
		
		if ( input_box_.Active )
			input_box_.HidePanel();
		
		ui_.Hide();
		
		// Leaving writes the save so volume and username changes persist; OnOverride does not
		// save.
		ManagedSaveData.Instance.Save();
	}
	
	public override void OnOverride()
	{
		SingletonManager.disable_gameleft_info_ = false;
		
		if ( input_box_.Active ) 
			input_box_.HidePanel();
		
		ui_.Hide();
	}
	
	public override void OnResume( Hashtable info )
	{
		top_menu_.SetBackButton( "LB_OPTIONS", this );
		
		ui_.UpdateGCStatus( Platform.Instance.IsAuthenticated() );
		ui_.Show();
	}

	public override void OnUpdate()
	{
	}
	
	public override bool HasPendingTasks()
	{
		return ui_.window_.AnimationActive();
	}

	public override void OnGUIUpdate()
	{
	}
	
	private void OnExecuteBack()
	{
		// Back works in layers: an animating input box is closed first, then the credits view
		// returns to settings, and only otherwise does the screen hide and change to MainMenu.
		if ( input_box_.AnimationActive() ) 
		{
			OnInputDismissed();
			return;
		}
		
		if ( in_credits_ ) 
		{
			in_credits_ = false;
			SaveGame save_game = SingletonManager.SaveGame;
			ui_.InitOptions(save_game.music_volume_, save_game.soundfx_volume_);
			return;
		}
		
		ui_.window_.HidePanel(false);
		SingletonManager.GameStateManager.changeState("MainMenu");
	}
	
	public void OnMusicVolumeChange()
	{		
		float new_vol = ui_.music_slider_.value;
		SingletonManager.JukeboxPlayer.setMusicVolume(new_vol);
		SingletonManager.SaveGame.music_volume_ = new_vol;
	}
	
	public void OnSoundFXVolumeChange()
	{
		float new_vol = ui_.soundfx_slider_.value;
		SingletonManager.SoundTools.setSoundVolume(new_vol);
		SingletonManager.SaveGame.soundfx_volume_ = new_vol;
		// NGUITools.soundVolume is set too, so NGUI interface sounds follow the effects slider.
		NGUITools.soundVolume = new_vol;
	}
	
	public void OnResetSaveGame()
	{
		SingletonManager.ResetSaveGame();	
		Application.LoadLevel("SplashScreen");
	}
	
	public void OnCredits()
	{
		in_credits_ = true;
		ui_.InitCredits();
	}	
	
	public void OnToggleFBConnection()
	{
		CommunityManager cman = SingletonManager.CommunityManager;
		StaticDbg.__LOG("OnToggleFBConnection "+ cman.Facebook.IsSessionValid());
		if ( cman.Facebook.IsSessionValid() )
		{
			StartCoroutine( cman.LogoutFromFacebook() );
			ui_.UpdateFacebookStatus(false);
		}
		else
		{
			cman.LoginToFacebook(true, loginFBFinished);
		}
	}
	
	public void OnToggleGCConnection()
	{
		CommunityManager cman = SingletonManager.CommunityManager;
		StaticDbg.__LOG("OnToggleGCConnection " + Platform.Instance.IsAuthenticated());
		if ( Platform.Instance.IsAuthenticated() )
		{
			cman.SignOutUser();
			ui_.UpdateGCStatus(false);
			// After a platform sign-out, the username is recomputed only when no Facebook session
			// remains; updatePlayerStatus also returns early while connected.
			if ( !cman.Facebook.IsSessionValid() ) updatePlayerStatus();
		}
		else
		{
			cman.Authenticate(false, loginGCFinished);
		}
	}
	
	public void OnMusicLinkSelected( GameObject obj )
	{
		string url = string.Empty;
		
		if (obj.name == "MusicList_Awolnation" )
		{
			url = "https://play.google.com/store/music/artist?id=Adzifrk3segrpcscvodlhlvkn4u";
		}
		else if (obj.name == "MusicList_New Beat Fund" )
		{
			url = "https://play.google.com/store/music/artist?id=Am2yum62sfmjsbzpzwtqjwdexi4";
		}
		
		// Only the two known link objects map to a URL; any other name does nothing.
		if (url != string.Empty)
		{
			SingletonManager.disable_gameleft_info_ = true;
			Application.OpenURL(url);
		}
	}
	
	public void OnRestorePurchases()
	{
		InAppStoreManager.Instance.RestorePurchases();
	}
	
	private void loginFBFinished(bool success)
	{
		StaticDbg.__LOG("loginFBFinished "+success);
		// The label reflects the real connection state even after a failed login; the name and
		// picture refresh only on success.
		ui_.UpdateFacebookStatus(SingletonManager.CommunityManager.IsConnectedToFacebook());
		
		if ( !success ) return;
		
		top_menu_.UpdateUsername( SingletonManager.SaveGame.Username );
		top_menu_.status_bar_.LoadPlayerFBPicture( SingletonManager.SaveGame.FacebookID );
	}
	
	private void loginGCFinished(bool success)
	{
		StaticDbg.__LOG("loginGCFinished "+success);
		ui_.UpdateGCStatus( Platform.Instance.IsAuthenticated() );
		
		if ( !success ) return;
		
		updatePlayerStatus();
		SingletonManager.MenuScene.SyncAchievements();			
	}
	
	private void updatePlayerStatus()
	{
		if ( SingletonManager.CommunityManager.IsConnectedToFacebook() ) return;

		SaveGame	save_game = SingletonManager.SaveGame;
		// The name becomes the platform user name when signed in, otherwise the localized
		// PLAYER_NAME, and is saved at once.
		save_game.Username = (Platform.Instance.IsAuthenticated() ) ? Platform.Instance.GetUserName() : Localization.Get("PLAYER_NAME");
		ManagedSaveData.Instance.Save();
		
		top_menu_.UpdateUsername( save_game.Username );
	}
	
	public void OnRedeemGameCode()
	{
		input_box_.InitInputMessage( Localization.Get("LB_ENTER_CODE"), this );
		// The options view hides while the input box shows; submit and dismiss both restore it
		// through the ui_.Show hide callback.
		ui_.Hide();
	}
	
	public void OnInputSubmit()
	{
		// The input box's first label holds the entered code.
		SingletonManager.MenuScene.RedeemGameCode( input_box_.msgs_[0].text );
		input_box_.HidePanel( ui_.Show );
	}
	
	public void OnInputDismissed()
	{
		input_box_.HidePanel( ui_.Show );
	}
	
	public void OnApplicationPause( bool paused )
	{
		if ( !paused ) SingletonManager.disable_gameleft_info_ = false;
	}
		
	public void OnCommunitySelected()
	{
		Hashtable popup = new Hashtable();
		popup["Header"] 	= "LB_COMMUNITY";
		popup["Message"] 	= "LB_COMMUNITY_TXT";
		// No PopUpType is set, so the pushed popup opens the community forum on accept.
		SingletonManager.GameStateManager.pushState("MessagePopUpState", popup );
	}
	
	public void OnSupportSelected()
	{
		string mail = SingletonManager.GameConfig.support_addr_;
		if ( "" == mail ) return; 
		
		SingletonManager.disable_gameleft_info_ = true;
		Application.OpenURL(SingletonManager.GameConfig.support_addr_);
	}
	
}
