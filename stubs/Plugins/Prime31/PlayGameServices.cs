// Stand-in for the Prime31 Play Game Services plug-in: the player is not signed in. Sign-in attempts answer
// authenticationFailedEvent, unless a test's own call (SignInForTest) has put the player's account on the device:
// then they sign him in, and the cloud data that the game saves is kept in memory for his account and handed
// back. Score and achievement calls answer their failed events (all answers next frame).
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
	internal static void RaiseAuthenticationSucceeded(string id) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(id); }
	internal static void RaiseReloadDataForKeyFailed(string error) { if (reloadDataForKeyFailedEvent != null) reloadDataForKeyFailedEvent(error); }
	internal static void RaiseReloadDataForKeySucceeded(string key) { if (reloadDataForKeySucceededEvent != null) reloadDataForKeySucceededEvent(key); }
	internal static void RaiseLoadScoresFailed(string id, string error) { if (loadScoresFailedEvent != null) loadScoresFailedEvent(id, error); }
	internal static void RaiseSubmitScoreFailed(string id, string error) { if (submitScoreFailedEvent != null) submitScoreFailedEvent(id, error); }
	internal static void RaiseUnlockAchievementFailed(string id, string error) { if (unlockAchievementFailedEvent != null) unlockAchievementFailedEvent(id, error); }
}

public static class PlayGameServices
{
	const string NotSignedIn = "Not signed in (no Play Game Services here).";

	static GPGPlayerInfo account_;
	static bool signed_in_;
	// player id and key -> the cloud data saved for them
	static readonly Dictionary<string, byte[]> cloud_data_ = new Dictionary<string, byte[]>();

	public static void init(string clientId, bool requestAppStateScope, bool fetchMetadataAfterAuthentication, bool pauseUnityWhileShowingFullScreenViews)
	{
	}

	public static void authenticate()
	{
		PluginCallbacks.Post(signIn);
	}

	public static void attemptSilentAuthentication()
	{
		PluginCallbacks.Post(signIn);
	}

	static void signIn()
	{
		signed_in_ = account_ != null;
		if (signed_in_)
			GPGManager.RaiseAuthenticationSucceeded(account_.playerId);
		else
			GPGManager.RaiseAuthenticationFailed(NotSignedIn);
	}

	public static void signOut()
	{
		signed_in_ = false;
	}

	public static bool isSignedIn()
	{
		return signed_in_;
	}

	public static GPGPlayerInfo getLocalPlayerInfo()
	{
		return signed_in_ ? account_ : null;
	}

	public static void loadCloudDataForKey(int key)
	{
		PluginCallbacks.Post(() =>
		{
			if (signed_in_)
				GPGManager.RaiseReloadDataForKeySucceeded(key.ToString());
			else
				GPGManager.RaiseReloadDataForKeyFailed(NotSignedIn);
		});
	}

	// the data saved for the key; null if there is none
	public static byte[] getCloudDataForKey(int key)
	{
		byte[] data;
		return signed_in_ && cloud_data_.TryGetValue(account_.playerId + "/" + key, out data) ? data : null;
	}

	public static void setCloudDataForKey(int key, byte[] data)
	{
		if (signed_in_)
			cloud_data_[account_.playerId + "/" + key] = data;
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

	// The stand-in's own, for tests only: the player's account is on the device, and the game's sign-in signs
	// him in; ResetForTest takes it away with its cloud data.
	public static void SignInForTest(string playerId, string name)
	{
		account_ = new GPGPlayerInfo { playerId = playerId, name = name };
		signed_in_ = false;
	}

	public static void ResetForTest()
	{
		account_ = null;
		signed_in_ = false;
		cloud_data_.Clear();
	}
}
