/*
 * NGUI view for the track browser. It switches between the main grid, the track information
 * overlay and the upload overlay by activating and deactivating their objects. Show always starts
 * from the main view with both overlays closed.
 */
using UnityEngine;
using System;

public class TrackBrowserUI : MonoBehaviour
{	
	public UILabel browser_page_;
	public UILabel browser_tracks_;
	public TrackPreviewer[] previews_;
	public UISprite[] filter_buttons_;
	
	public Transform[] main_view_;
	public Transform[] button_states_;
	public TrackOverviewUI trackoverview_;
	public TrackUploadUI trackupload_;
	
	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
		
		CloseTrackInformationScreen();
		CloseTrackUploadScreen();
		
		ShowMainView();
	}
	
	public void Hide()
	{ 
		NGUITools.SetActive(gameObject, false);
	}
	
	public void ShowMainView()
	{
		for(int a=0; a<main_view_.Length; a++)
		{
			NGUITools.SetActive(main_view_[a].gameObject, true);
		}
	}
	
	/// <summary>
	/// filter is both the filter's enum value and the index of the button to highlight; every other
	/// button gets the normal sprite.
	/// </summary>
	public void ShowFilter(int filter, string page_desc, string tracks_desc)
	{
		browser_page_.text = page_desc;
		browser_tracks_.text = tracks_desc;
		
		for(int a=0; a<filter_buttons_.Length; a++)
		{
			if(a == filter)
				filter_buttons_[a].spriteName = "BUTTON_ORANGE_GLOSS_SIMPLE";
			else
				filter_buttons_[a].spriteName = "BUTTON_YELLOW_GLOSS_SIMPLE";
		}
	}
	
	/// <summary>
	/// Hides the grid and shows the overview together with one of two button groups: group 0 for
	/// the player's own tracks, group 1 for the others.
	/// </summary>
	public void ShowTrackInformationScreen(bool my_track, TrackPreview track)
	{
		for(int a=0; a<main_view_.Length; a++)
		{
			NGUITools.SetActive(main_view_[a].gameObject, false);
		}
		NGUITools.SetActive(trackoverview_.gameObject, true);
		NGUITools.SetActive(button_states_[my_track ? 0 : 1].gameObject, true);
		
		string trackname = track.Name;
		
		// The username is the text before the last underscore, so "a_b_3" gives "a_b". A name
		// without an underscore makes Substring throw.
		int index = trackname.LastIndexOf("_");
		string username = trackname.Substring(0, index);
		trackoverview_.Set(trackname, username, track.ImageData);
	}
	
	/// <summary>
	/// The result is read from activeSelf, so the browser's back logic follows whatever overlay is
	/// actually visible.
	/// </summary>
	public bool IsTrackInformationScreenActive()
	{
		return trackoverview_.gameObject.activeSelf;
	}
	
	public void CloseTrackInformationScreen()
	{
		for(int a=0; a<button_states_.Length; a++)
		{
			NGUITools.SetActive(button_states_[a].gameObject, false);
		}
		NGUITools.SetActive(trackoverview_.gameObject, false);
	}
	
	public void ShowTrackUploadMessage(string trackname)
	{ 
		trackupload_.Set(trackname);
		NGUITools.SetActive(trackupload_.gameObject, true); 
	}
	
	public void UpdateTrackUploadMessage(string message, Color color)
	{ 
		trackupload_.ShowUploadMessage(message, color);
	}
	
	public bool IsTrackUploadScreenActive()
	{
		return trackupload_.gameObject.activeSelf;
	}
	
	public void CloseTrackUploadScreen()
	{
		NGUITools.SetActive(trackupload_.gameObject, false);
	}
}
