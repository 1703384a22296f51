/*
 * View for the options screen, driven by the Options state. states_[0] is the settings view and
 * states_[1] the credits view, and os_buttons_ holds per-OS button sets of which only the entry at
 * os_type_ stays active.
 */
using UnityEngine;

public class OptionsUI : MonoBehaviour
{
	public PositionTweenedPanel window_;	
	public UISlider music_slider_;
	public UISlider soundfx_slider_;
	public UILabel	header_ ;
	public UILabel[] fb_labels_;
	public UILabel	gc_label_;
	public GameObject[] states_;
	public GameObject[] os_buttons_;
	public GameObject[] community_buttons_;
	
	/// <summary>
	/// Also picks which fb_labels_ entry UpdateFacebookStatus writes, so SetOSType has to run
	/// before it.
	/// </summary>
	private int os_type_;
	
	public void InitOptions(float music_volume, float soundfx_volume)
	{
		music_slider_.value		= music_volume;
		soundfx_slider_.value	= soundfx_volume;		
		header_.text			= Localization.Get("LB_SETTINGS");	

		// Only the first view stays active, which also closes the credits view.
		for ( int i=0; i < states_.Length; ++i)
			NGUITools.SetActive(states_[i], (i == 0));
	}
	
	public void InitCredits()
	{
		header_.text = Localization.Get("LB_CREDITS");
		
		NGUITools.SetActive(states_[0], false);
		NGUITools.SetActive(states_[1], true);
	}
	
	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
	}
	
	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}
	
	public void SetOSType( int os_type )
	{
		os_type_ = os_type;
		
		for (int i=0; i < os_buttons_.Length; ++i)
			NGUITools.SetActive( os_buttons_[i], i == os_type_ );
	}
	
	public void UpdateFacebookStatus( bool connected )
	{
		fb_labels_[os_type_].text = Localization.Get( connected ? "BT_DISCONNECT" : "BT_CONNECT" );
	}
	
	public void UpdateGCStatus( bool connected )
	{
		gc_label_.text = Localization.Get( connected ? "BT_DISCONNECT" : "BT_CONNECT" );
	}		
	
	public void ShowCommunityButtons( bool show_forum, bool show_support )
	{
		NGUITools.SetActive( community_buttons_[0], show_forum );
		NGUITools.SetActive( community_buttons_[1], show_support );
	} 
	
}
