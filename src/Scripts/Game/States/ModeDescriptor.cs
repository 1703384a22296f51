/*
 * Fills one series card from an event series group. It sets a localized title from
 * "SERIES_"+GroupName, the group picture with a "_CARD" suffix, and the completion percentage
 * computed from the race results. Init hides the notification badge, and SetNotifications shows it
 * again only for a count above zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModeDescriptor : MonoBehaviour 
{
    public UILabel 		title_name_;
    public UILabel 		events_overview_;
    public UILabel 		notifications_;
    public UISprite 	image_;
    public GameObject 	start_bt_;
    
    public void Init( EventSeriesGroup groupdesc, List<RaceResult> race_results )
    {
		title_name_.text = Localization.Get("SERIES_"+groupdesc.GroupName);
		image_.spriteName = groupdesc.GroupPicture+"_CARD";
		
		events_overview_.text = groupdesc.GetCompletionPercentage( race_results ) + "%";
		NGUITools.SetActive( events_overview_.gameObject, true );
		NGUITools.SetActive( notifications_.transform.parent.gameObject, false );
	}
	
	public void SetNotifications( int num_notifications )
	{
		notifications_.text = num_notifications.ToString();
		NGUITools.SetActive( notifications_.transform.parent.gameObject, num_notifications > 0 );
	}
}
