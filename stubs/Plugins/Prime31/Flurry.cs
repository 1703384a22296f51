// Stand-in for the Prime31 Flurry plug-in (telemetry): accepts the calls and sends nothing.
using System.Collections.Generic;

public static class FlurryAndroid
{
	public static void onStartSession(string apiKey, bool initializeInAppPurchaseTracking, bool enableTestAds)
	{
	}

	public static void setUserID(string userId)
	{
	}

	public static void logEvent(string eventName, bool isTimed)
	{
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
	}
}
