// Stand-in for the push and local notification plug-ins (GCM, ELAN): accept the calls and do nothing
// more; no registration, message or notification ever arrives.
using System;
using System.Collections.Generic;

public static class GCM
{
	public static void SetRegisteredCallback(Action<string> callback)
	{
	}

	public static void SetUnregisteredCallback(Action<string> callback)
	{
	}

	public static void SetMessageCallback(Action<Dictionary<string, object>> callback)
	{
	}
}

public static class ELANManager
{
	static int next_id_;

	// answers an id for the notification, which is never shown
	public static int SendNotification(string title, string message, int delaySeconds)
	{
		return ++next_id_;
	}

	public static void CancelLocalNotification(int id)
	{
	}

	public static void CancelAllNotifications()
	{
	}
}
