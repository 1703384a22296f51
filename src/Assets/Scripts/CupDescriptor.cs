using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each cup (series/season) is displayed by an instance of this class.
/// </summary>
public class CupDescriptor : MonoBehaviour
{
    public AlphaTweenedPanel panel_;
    public UILabel cupname_;
    public UILabel cartype_;
    public UILabel events_overview_;
    public UILabel locked_desc_;
    public UISprite image_;
	public UISprite unlock_icon_;
	public GameObject[] states_;
	public GameObject[] status_;

    /// <summary>
    /// Used to initialize the cup
    /// </summary>
    /// <param name="eventgroup">The ID of the eventgroup (e. g. GROUP_FIRST_TIER)</param>
    /// <param name="series_group">The ID of the seriesgroup (e. g. CAR)</param>
    /// <param name="series">A descriptor of the series</param>
    /// <param name="status">The status of the series</param>
    /// <param name="num_notifications">The number of unseen new events in this series</param>
    /// <param name="atlas">The UI atlas to use for icons</param>
    public void Init(int eventgroup, string series_group, EventSeries series, int status, int num_notifications, UIAtlas atlas)
    {
        // The GameObject name is set to the series name because CupSelection.OnCupSelected looks
        // the series up by this name.
        name = series.SeriesName;
        cupname_.text = Localization.Get("CUP_" + series.SeriesName);
        image_.atlas = atlas;
        image_.spriteName = series.SeriesPicture;
        // A status of zero or more means the cup is unlocked. A negative status means it is
        // locked: -1 shows the upgrade icon and any other negative value shows the buy icon.
        if (status >= 0)
        {
            events_overview_.text = System.String.Empty;
            image_.color = Color.white;
            NGUITools.SetActive(events_overview_.gameObject, true);
            NGUITools.SetActive(states_[0], true);
            NGUITools.SetActive(states_[1], false);
        }
        else
        {
			// Only the group "BIKE" uses the generic requirement text. Every other group gets the
			// car text.
			string car_notification = series_group == "BIKE" ? Localization.Get("LB_REQUIRES") : Localization.Get("LB_REQUIRES_CAR");
			// Every "%" in the localized text is replaced by the localized series group name.
			car_notification = car_notification.Replace("%", Localization.Get("SERIES_" + series_group));
			cartype_.text = car_notification;
			unlock_icon_.spriteName = (status == -1) ? "UPGRADE_CAR_ICON" : "BUY_CAR_ICON";
            // This uses the first entry of performanceindex_range_, so a locked series needs a
            // non-empty range.
            locked_desc_.text = series.performanceindex_range_[0].ToString();
            NGUITools.SetActive(events_overview_.gameObject, false);
            NGUITools.SetActive(states_[0], false);
            NGUITools.SetActive(states_[1], true);
        }

        // The badge's parent and the first status object are toggled together, so both are hidden
        // when there are no notifications.
        NGUITools.SetActive(status_[0].transform.parent.gameObject, (num_notifications > 0));
        NGUITools.SetActive(status_[0], (num_notifications > 0));
    }
    
    /// <summary>
    /// Sets the percentage of completion for this cup
    /// </summary>
    /// <param name="series"></param>
    /// <param name="results"></param>
    public void SetPercentage(EventSeries series, List<RaceResult> results)
    {
        events_overview_.text = series.GetCompletionPercentage(results).ToString() + "%";
    }
}
