// Stand-in for the Prime31 Play Game Services plug-in: the player is never signed in. Sign-in attempts
// answer authenticationFailedEvent, score and achievement calls their failed events (next frame).
using System;
using System.Collections.Generic;
using PluginStandIns;

public enum GPGLeaderboardTimeScope
{
	GPGLeaderboardTimeScopeAllTime
}

public class GPGPlayerInfo
{
	public string playerId;
	public string name;
}

public class GPGScore
{
	public string playerId;
	public string displayName;
	public string avatarUrl;
}

public class GPGAchievementMetadata
{
	public string achievementId;
	public string name;
	public int state;
	public double progress;
}

public static class GPGManager
{
	public static event Action<string> authenticationSucceededEvent;
	public static event Action<string> authenticationFailedEvent;
	public static event Action licenseCheckFailedEvent;
	public static event Action<string> profileImageLoadedAtPathEvent;
	public static event Action userSignedOutEvent;
	public static event Action<string> reloadDataForKeyFailedEvent;
	public static event Action<string> reloadDataForKeySucceededEvent;
	public static event Action<string, string> loadScoresFailedEvent;
	public static event Action<List<GPGScore>> loadScoresSucceededEvent;
	public static event Action<string, string> submitScoreFailedEvent;
	public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
	public static event Action<string, string> unlockAchievementFailedEvent;
	public static event Action<string, bool> unlockAchievementSucceededEvent;
	public static event Action<string, string> incrementAchievementFailedEvent;
	public static event Action<string, bool> incrementAchievementSucceededEvent;
	public static event Action<string, string> revealAchievementFailedEvent;
	public static event Action<string> revealAchievementSucceededEvent;

	internal static void RaiseAuthenticationFailed(string error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
	internal static void RaiseLoadScoresFailed(string id, string error) { if (loadScoresFailedEvent != null) loadScoresFailedEvent(id, error); }
	internal static void RaiseSubmitScoreFailed(string id, string error) { if (submitScoreFailedEvent != null) submitScoreFailedEvent(id, error); }
	internal static void RaiseUnlockAchievementFailed(string id, string error) { if (unlockAchievementFailedEvent != null) unlockAchievementFailedEvent(id, error); }
}

public static class PlayGameServices
{
	const string NotSignedIn = "Not signed in (no Play Game Services here).";

	public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews)
	{
	}

	public static void authenticate()
	{
		PluginCallbacks.Post(() => GPGManager.RaiseAuthenticationFailed(NotSignedIn));
	}

	public static void attemptSilentAuthentication()
	{
		PluginCallbacks.Post(() => GPGManager.RaiseAuthenticationFailed(NotSignedIn));
	}

	public static void signOut()
	{
	}

	public static bool isSignedIn()
	{
		return false;
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return null;
	}

	public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow)
	{
		PluginCallbacks.Post(() => GPGManager.RaiseLoadScoresFailed(leaderboardId, NotSignedIn));
	}

	public static void submitScore(string leaderboardId, long score)
	{
		PluginCallbacks.Post(() => GPGManager.RaiseSubmitScoreFailed(leaderboardId, NotSignedIn));
	}

	public static List<GPGAchievementMetadata> getAllAchievementMetadata()
	{
		return new List<GPGAchievementMetadata>();
	}

	public static void showAchievements()
	{
	}

	public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
	{
		PluginCallbacks.Post(() => GPGManager.RaiseUnlockAchievementFailed(achievementId, NotSignedIn));
	}
}
