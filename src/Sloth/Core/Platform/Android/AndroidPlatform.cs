/*
 * Google Play Games platform layer covering sign-in, player info, leaderboards, local
 * notifications, telemetry and push registration. It also creates the Android achievement and
 * store managers as child objects. Sign-in state is cached in signed_in_ and refreshed by
 * IsAuthenticated and by the authentication and sign-out events. A successful sign-in loads the
 * cloud save and, once per user, downloads leaderboard scores that scoresLoadedSucceededEvent
 * turns into platform friends. signed_in_ and force_native_check_ together decide whether resuming
 * the app attempts silent authentication.
 */
using UnityEngine;

public class AndroidPlatform : PlatformImpl
{
	bool personal = true;
	bool signed_in_;
	bool should_be_signed_in_;
	/// <summary>
	/// Set by ForceNativeSignInCheck and cleared by IsAuthenticated and by the authentication
	/// events. While it is set, resuming skips silent authentication.
	/// </summary>
	bool force_native_check_;
	/// <summary>
	/// ID of the user whose friend list has already been built. Empty means none, and sign-out
	/// resets it so the next user triggers a new download.
	/// </summary>
	string friends_fechted_for_id_ = string.Empty;
	
	public override void AuthenticateUser()
	{
		StaticDbg.__LOG("AuthenticateUser");
		should_be_signed_in_ = true;
		PlayGameServices.authenticate();
	}
	
	public override void SignOutUser()
	{
		signed_in_ = false;
		should_be_signed_in_ = false;

		friends_fechted_for_id_ = string.Empty;

		PlayGameServices.signOut();
	}

	public override void ForceNativeSignInCheck()
	{
		force_native_check_ = true;
	}

	public override bool IsAuthenticated()
	{
		// Any native check clears the forced-check flag, whatever its result.
		force_native_check_ = false;

		// Any exception from the native query is treated as being signed out.
		try
		{
			signed_in_ = PlayGameServices.isSignedIn();
			should_be_signed_in_ = signed_in_;
		}
		catch (System.Exception ex)
		{
			StaticDbg.__LOG("IsAuthenticated failed. Ex: " + ex.ToString());
			signed_in_ = false;
			should_be_signed_in_ = false;
		}
		
		return signed_in_;
	}
	
	public override string GetUserName()
	{
		GPGPlayerInfo player_info = PlayGameServices.getLocalPlayerInfo();
		if (player_info != null)
			return player_info.name;
		// Fallback name when no local player info is available. GetUserID falls back to "0" in the
		// same way.
		return "Player";
	}
	
	public override string GetUserID()
	{
		GPGPlayerInfo player_info = PlayGameServices.getLocalPlayerInfo();
		if (player_info != null)
			return player_info.playerId;
		return "0";
	}
	
	public override void downloadScore(string lb_id, bool friends)
	{
		personal = !personal;
		// Loads all-time scores and passes the friends flag straight through. The results arrive
		// in scoresLoadedSucceededEvent.
		PlayGameServices.loadScoresForLeaderboard(lb_id, GPGLeaderboardTimeScope.GPGLeaderboardTimeScopeAllTime, friends, false);
	}
	
	public override void submitScore(string lb_id, long score)
	{
		PlayGameServices.submitScore(lb_id, score);
	}
	
	public override void RegisterForPushNotifications()
	{
		StaticDbg.__LOG("RegisterForPushNotifications");
	}

	public override int SendLocalNotification(System.DateTime when, string title, string notification)
	{
		// The delay is in whole seconds from now, truncated toward zero: a time 90.7 seconds ahead
		// gives 90, and a time in the past gives a negative value.
		int seconds = (int)(when.Subtract(System.DateTime.Now).TotalSeconds);

		int id = ELANManager.SendNotification(title, notification, seconds);

		return id;
	}

	public override void CancelAllLocalNotifications()
	{
		StaticDbg.__LOG("ClearLocalNotifications");
		ELANManager.CancelAllNotifications();
	}

	public override void CancelLocalNotification(int id)
	{
		StaticDbg.__LOG("CancelNotification " + id);
		ELANManager.CancelLocalNotification(id);
	}
	
	public override void StartTelemetry(string account_id, string user_id)
	{
		FlurryAndroid.onStartSession(account_id, false, false);
		
		// An empty user ID is not sent to the telemetry library.
		if (user_id != string.Empty)
			FlurryAndroid.setUserID(user_id);
	}
	
	public override void LogTelemetryEvent (string telemetry_event, bool is_timed)
	{
		FlurryAndroid.logEvent(telemetry_event, is_timed);
	}
	
	public override void LogTelemetryEvent (string telemetry_event, System.Collections.Generic.Dictionary<string, string> parameters, bool is_timed)
	{
		FlurryAndroid.logEvent(telemetry_event, parameters, is_timed);
	}

	public override void InitPlayService()
	{
		PlayGameServices.init("YOUR_CLIENT_ID.apps.googleusercontent.com", true, true, true);
	}

	public override void InitAchievementManager()
	{
		// The manager is parented under this object, so it is destroyed along with the platform.
		// Adding the component runs its Awake, which registers its listeners.
		GameObject am = new GameObject("AchievementManager");
		am.transform.parent = this.transform;
		am.AddComponent<AndroidAchievements>();
	}

	public override void InitInAppStore()
	{
		GameObject iab = new GameObject("InAppStore");
		iab.transform.parent = this.transform;
		iab.AddComponent<AndroidInAppStore>();
	}

	public override void RegisterListeners()
	{
		GPGManager.authenticationSucceededEvent += authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent += authenticationFailedEvent;
		GPGManager.licenseCheckFailedEvent += licenseCheckFailedEvent;
		GPGManager.profileImageLoadedAtPathEvent += profileImageLoadedAtPathEvent;
		GPGManager.userSignedOutEvent += userSignedOutEvent;
		GPGManager.reloadDataForKeyFailedEvent += reloadDataForKeyFailedEvent;
		GPGManager.reloadDataForKeySucceededEvent += reloadDataForKeySucceededEvent;
		GPGManager.loadScoresFailedEvent += scoresLoadedFailedEvent;
		GPGManager.loadScoresSucceededEvent += scoresLoadedSucceededEvent;
		GPGManager.submitScoreFailedEvent += scoresSubmittedFailedEvent;
		GPGManager.submitScoreSucceededEvent += scoresSubmittedSucceededEvent;
		
		// Push callbacks are set rather than added, so unregistering replaces them with null.
		GCM.SetRegisteredCallback(gcmRegistrationSucceeded);
		GCM.SetUnregisteredCallback(gcmUnregistrationFailed);
		GCM.SetMessageCallback(gcmNotificationReceived);
	}
	
	public override void UnregisterListeners()
	{
		GPGManager.authenticationSucceededEvent -= authenticationSucceededEvent;
		GPGManager.authenticationFailedEvent -= authenticationFailedEvent;
		GPGManager.licenseCheckFailedEvent -= licenseCheckFailedEvent;
		GPGManager.profileImageLoadedAtPathEvent -= profileImageLoadedAtPathEvent;
		GPGManager.userSignedOutEvent -= userSignedOutEvent;
		GPGManager.reloadDataForKeyFailedEvent -= reloadDataForKeyFailedEvent;
		GPGManager.reloadDataForKeySucceededEvent -= reloadDataForKeySucceededEvent;
		
		GPGManager.loadScoresFailedEvent -= scoresLoadedFailedEvent;
		GPGManager.loadScoresSucceededEvent -= scoresLoadedSucceededEvent;
		
		GPGManager.submitScoreFailedEvent -= scoresSubmittedFailedEvent;
		GPGManager.submitScoreSucceededEvent -= scoresSubmittedSucceededEvent;

		GCM.SetRegisteredCallback(null);
		GCM.SetUnregisteredCallback(null);
		GCM.SetMessageCallback(null);
	}

	public void OnApplicationPause(bool paused)
	{
		// Silent authentication is attempted only on resume, outside the editor, for a user cached
		// as signed in, and when no native check has been forced.
		if (Application.isEditor ||
			paused ||
			!signed_in_ ||
			force_native_check_)
			return;
			
		StaticDbg.__LOG("attemptSilentAuthentication after resuming application");
		PlayGameServices.attemptSilentAuthentication();
	}
	
	void authenticationSucceededEvent(string user_id)
	{
		StaticDbg.__LOG("authenticationSucceededEvent: " + user_id);
		signed_in_ = true;
		force_native_check_ = false;
		// The stored callback receives the authentication result. The failure handler below
		// reports false in the same way.
		if (callback_ != null)
			callback_(true);
		
		//get cloudsave data
		ComponentSingleton<ManagedSaveData>.Instance.LoadTempSaveFromCloud();

		// Friend scores are fetched only when the list has not yet been built for this user.
		if (friends_fechted_for_id_ != user_id)
			downloadScore("CgkI_fTKhMwNEAIQNA", true);
	}
	
	void authenticationFailedEvent(string error)
	{
		StaticDbg.__LOG("authenticationFailedEvent: " + error);
		signed_in_ = false;
		should_be_signed_in_ = false;
		force_native_check_ = false;
		if (callback_ != null)
			callback_(false);
	}
	
	void licenseCheckFailedEvent()
	{
	}
	
	void profileImageLoadedAtPathEvent(string path)
	{
	}
	
	void userSignedOutEvent()
	{
		signed_in_ = false;
		should_be_signed_in_ = false;
	}
	
	void reloadDataForKeyFailedEvent(string error)
	{
	}
	
	void reloadDataForKeySucceededEvent(string param)
	{
	}
	
	void scoresLoadedFailedEvent(string lb, string error)
	{
		StaticDbg.__LOG("scoresLoadedFailedEvent for " + lb + " with error " + error);
	}
	
	void scoresLoadedSucceededEvent(System.Collections.Generic.List<GPGScore> scores)
	{
		StaticDbg.__LOG("scoresLoadedSucceededEvent");
		// Guards against null results and against building the list twice for the same user, since
		// every successful score load lands here.
		if (scores == null || friends_fechted_for_id_ == GetUserID())
			return;

		StaticDbg.__LOG("scoresLoadedSucceededEvent " + scores.Count);

		friends_fechted_for_id_ = GetUserID();

		System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
		System.Collections.Generic.List<Friend> friends = new System.Collections.Generic.List<Friend>();
		for (int i = 0; i < scores.Count; ++i)
		{
			// The local player is left out, and each friend ID gets a prefix: playerId 123 becomes
			// GP_123.
			if (scores[i].playerId != friends_fechted_for_id_)
			{
				string id = "GP_" + scores[i].playerId;
				ids.Add(id);
				friends.Add(new Friend(id, string.Empty, scores[i].displayName));
			}
			StaticDbg.__LOG("scoresLoadedEvent: " + scores[i].playerId + " " + scores[i].displayName + " " + scores[i].avatarUrl);
		}
		
		// Runs as a coroutine on this object, so it stops if this object is destroyed.
		StartCoroutine(SingletonManager.CommunityManager.AddPlatformFriends(ids, friends));
	}
	
	void scoresSubmittedFailedEvent(string lb, string error)
	{
		StaticDbg.__LOG("scoresSubmittedFailedEvent for " + lb + " with error " + error);
	}
	
	void scoresSubmittedSucceededEvent(string lb, System.Collections.Generic.Dictionary<string, object> info)
	{
		StaticDbg.__LOG("scoresSubmittedSucceededEvent for " + lb);
	}
	
	void gcmRegistrationFailed(string error)
	{
		StaticDbg.__LOG("gcmRegistrationFailed with error " + error);
		// Reports the push registration result to param_callback_ as a success flag plus either
		// the error text or the registration ID.
		if (param_callback_ != null)
			param_callback_(false, error);
	}
	
	void gcmRegistrationSucceeded(string reg_id)
	{
		StaticDbg.__LOG("gcmRegistrationSucceeded with id " + reg_id);
		if (param_callback_ != null)
			param_callback_(true, reg_id);
	}
	
	void gcmUnregistrationFailed(string error)
	{
		StaticDbg.__LOG("gcmUnregistrationFailed with error " + error);
	}
	
	void gcmUnregistrationSucceeded()
	{
		StaticDbg.__LOG("gcmUnregistrationSucceeded");
	}
	
	void gcmNotificationReceived(System.Collections.Generic.Dictionary<string, object> notification)
	{
		StaticDbg.__LOG("gcmNotificationReceived");
		Prime31.Utils.logObject(notification);
	}
}
