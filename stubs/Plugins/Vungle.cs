// Stand-in for the Vungle video ads plug-in: no advert is ever available; playAd shows nothing.
using System;

public class AdFinishedEventArgs : EventArgs
{
	public bool IsCompletedView { get; set; }
	public double TimeWatched { get; set; }
	public double TotalDuration { get; set; }
}

public static class Vungle
{
	public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

	public static void init(string androidAppId, string iosAppId)
	{
	}

	public static bool isAdvertAvailable()
	{
		return false;
	}

	public static void playAd(bool incentivized, string user, int orientation)
	{
	}
}
