/*
 * Answers every platform call as a platform without services would. AuthenticateUser reports false
 * through its callback, push registration reports false with an empty string, and
 * SendLocalNotification returns -1. The other members do nothing, or return false or fixed values;
 * platform classes override what they support.
 */
using UnityEngine;
using System.Collections.Generic;

// Base of the platform implementations (AndroidPlatform ...): a platform without game service,
// notifications or telemetry. Platform creates the one of the platform the game runs on.
public class PlatformImpl : MonoBehaviour
{
	/// <summary>
	/// Set before an operation starts and called when it ends; here they are called at once, inside
	/// the call.
	/// </summary>
	protected PlatformCallback callback_;
	protected PlatformParamCallback param_callback_;

	public PlatformCallback CurrentCallback {
		set { callback_ = value; }
	}

	public PlatformParamCallback CurrentParamCallback {
		set { param_callback_ = value; }
	}

	public virtual void AuthenticateUser()
	{
		// Without a callback, the failure is reported to nobody.
		if (callback_ != null)
			callback_(false);
	}

	public virtual void SignOutUser()
	{
	}

	public virtual void ForceNativeSignInCheck()
	{
	}

	public virtual bool IsAuthenticated()
	{
		return false;
	}

	public virtual string GetUserName()
	{
		// A fixed name and id, returned when no platform account is present.
		return "Player";
	}

	public virtual string GetUserID()
	{
		return "0";
	}

	public virtual void downloadScore(string lb_id, bool friends)
	{
	}

	public virtual void submitScore(string lb_id, long score)
	{
	}

	public virtual void RegisterForPushNotifications()
	{
		if (param_callback_ != null)
			param_callback_(false, string.Empty);
	}

	public virtual void CancelAllRemoteNotifications()
	{
	}

	public virtual int SendLocalNotification(System.DateTime when, string title, string notification)
	{
		// -1 is returned as the id; nothing is scheduled.
		return -1;
	}

	public virtual void CancelAllLocalNotifications()
	{
	}

	public virtual void CancelLocalNotification(int id)
	{
	}

	public virtual void StartTelemetry(string account_id, string user_id)
	{
	}

	public virtual void LogTelemetryEvent(string telemetry_event, bool is_timed)
	{
	}

	public virtual void LogTelemetryEvent(string telemetry_event, Dictionary<string, string> parameters, bool is_timed)
	{
	}

	public virtual void InitPlayService()
	{
	}

	public virtual void InitAchievementManager()
	{
	}

	public virtual void InitInAppStore()
	{
	}

	public virtual void RegisterListeners()
	{
	}

	public virtual void UnregisterListeners()
	{
	}
}
