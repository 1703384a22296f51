/*
 * Displays the statistics screen. It shows or hides its game object, writes the player's name and
 * online picture, and fills the common counters and the event and car progress labels and bars
 * from values the Statistics state computes.
 */
using UnityEngine;
using System;

public class StatisticsUI : MonoBehaviour
{
	public PositionTweenedPanel window_;
	// player card section
	public UILabel player_name_;
	public UITexture player_pic_;
	public UITexture default_pic_;

	// stats
	public UILabel[] common_stats_values_;

	public UILabel events_overview_;
	public UILabel event_progress_;
	public UISlider event_progressbar_;

	public UILabel cars_overview_;
	public UILabel car_progress_;
	public UISlider car_progressbar_;
	
	public void Show()
	{
		NGUITools.SetActive(this.gameObject, true);
	}
	
	public void Hide()
	{
		// A full garbage collection is forced each time the screen is hidden.
		System.GC.Collect();
		NGUITools.SetActive(this.gameObject, false);
	}

	public void SetPlayerData(string name, string pic_path)
	{
		player_name_.text = name;
		
		// An empty pic_path shows the default picture instead of loading one.
		NGUITools.SetActive( player_pic_.gameObject, pic_path != string.Empty );
		NGUITools.SetActive( default_pic_.gameObject, pic_path == string.Empty );
		
		// The 99×99 picture is loaded only when this texture is not already bound under
		// "PlayerMedium", and it is then kept forever, so later visits reuse it.
		if( pic_path != string.Empty && !ComponentSingleton<ExternalTextureManager>.Instance.UsesTexture( "PlayerMedium", player_pic_ ) )
		{
			ComponentSingleton<ExternalTextureManager>.Instance.LoadOnlineTexture( "PlayerMedium", "http://graph.facebook.com/" + pic_path + "/picture?width=99&height=99", player_pic_ );
			ComponentSingleton<ExternalTextureManager>.Instance.SetTextureLifeTime( "PlayerMedium", TextureLifetime.KEEP_FOREVER );
		}
	}

	public void SetCommonStatistics(string[] stats)
	{
		for(int i = 0; i < stats.Length; i++)
		{
			// Values beyond the number of labels are dropped; labels past the last value keep
			// their old text.
			if( i >= common_stats_values_.Length ) break;

			common_stats_values_[i].text = stats[i];
		}
	}

	public void SetEventStatistics(int events_won, int total_events, float progress)
	{
		events_overview_.text = events_won.ToString() + "/" + total_events.ToString();

		// The cast truncates, so 0.678 shows as 67% while the bar gets the exact value.
		int formated_progress = (int)(progress * 100.0f);
		event_progress_.text = formated_progress.ToString() + "%";

		event_progressbar_.value = progress;
	}

	public void SetCarStatistics(int cars_unlocked, int total_cars, float upgrade_progress)
	{
		cars_overview_.text = cars_unlocked.ToString() + "/" + total_cars.ToString();

		int formated_progress = (int)(upgrade_progress * 100.0f);
		car_progress_.text = formated_progress.ToString() + "%";

		car_progressbar_.value = upgrade_progress;
	}
}
