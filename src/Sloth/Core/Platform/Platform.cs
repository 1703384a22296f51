using UnityEngine;
using System.Collections.Generic;

// Hands the calls on to the implementation of the platform the game runs on, which it creates
// together with the platform's achievements and in-app store.
public class Platform : ComponentSingleton<Platform>
{
	private PlatformImpl impl_;

	public override void Awake()
	{
		base.Awake();

#if UNITY_ANDROID
		impl_ = gameObject.AddComponent<AndroidPlatform>();
#else
		impl_ = gameObject.AddComponent<PlatformImpl>();
#endif

		impl_.RegisterListeners();
		impl_.InitPlayService();
		impl_.InitAchievementManager();
		impl_.InitInAppStore();
	}

	void OnDestroy()
	{
		impl_.UnregisterListeners();
	}

	public void AuthenticateUser(PlatformCallback callback)
	{
		impl_.CurrentCallback = callback;
		impl_.AuthenticateUser();
	}

	public void SignOutUser()
	{
		impl_.SignOutUser();
	}

	public void ForceNativeSignInCheck()
	{
		impl_.ForceNativeSignInCheck();
	}

	public bool IsAuthenticated()
	{
		return impl_.IsAuthenticated();
	}

	public string GetUserName()
	{
		return impl_.GetUserName();
	}

	public string GetUserID()
	{
		return impl_.GetUserID();
	}

	public void submitScore(string lb_id, long score)
	{
		impl_.submitScore(lb_id, score);
	}

	public void RegisterForPushNotifications(PlatformParamCallback callback)
	{
		impl_.CurrentParamCallback = callback;
		impl_.RegisterForPushNotifications();
	}

	public void CancelAllRemoteNotifications()
	{
		impl_.CancelAllRemoteNotifications();
	}

	public int SendLocalNotification(System.DateTime when, string title, string notification)
	{
		return impl_.SendLocalNotification(when, title, notification);
	}

	public void CancelAllLocalNotifications()
	{
		impl_.CancelAllLocalNotifications();
	}

	public void CancelLocalNotification(int id)
	{
		impl_.CancelLocalNotification(id);
	}

	public void StartTelemetry(string account_id, string user_id)
	{
		impl_.StartTelemetry(account_id, user_id);
	}

	public void LogTelemetryEvent(string telemetry_event, Dictionary<string, string> parameters, bool is_timed)
	{
		// no telemetry of players who cheated
		if (SingletonManager.SaveGame.TelemetryDisabled)
			return;

		impl_.LogTelemetryEvent(telemetry_event, parameters, is_timed);
	}
}
