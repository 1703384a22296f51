// Stand-in for the game's Facebook sign-in component (FacebookWrapper over the Facebook SDK): no Facebook
// here. It is initialized after Init, never logged in unless a test's own call logs in (LogInForTest);
// Login answers through its callback on the next frame with the player still logged out. The player has no
// Facebook friends unless a test's own call adds them (FBFriendIDs, FBFriends).
using System;
using System.Collections.Generic;
using PluginStandIns;
using UnityEngine;

public class FacebookWrapper : MonoBehaviour
{
	bool logged_in_;
	List<string> friend_ids_ = new List<string>();
	List<Friend> friends_ = new List<Friend>();

	public bool Initialized { get; private set; }
	public string UserID { get; private set; } = string.Empty;
	public string AccessToken { get; private set; } = string.Empty;
	public DateTime TokenExpiresAt { get; private set; }
	public List<string> FBFriendIDs { get { return friend_ids_; } }
	public List<Friend> FBFriends { get { return friends_; } }

	public void Init()
	{
		Initialized = true;
	}

	public bool IsLoggedIn()
	{
		return logged_in_;
	}

	public bool IsSessionValid()
	{
		return logged_in_;
	}

	public void Login(bool reauthorize, string[] permissions, Action callback)
	{
		PluginCallbacks.Post(callback);
	}

	public void Logout()
	{
		logged_in_ = false;
		UserID = string.Empty;
		AccessToken = string.Empty;
	}

	public void SendMessageToPlayer(string title, string message, string facebookId, Action<bool> callback)
	{
		if (callback != null)
			PluginCallbacks.Post(() => callback(false));
	}

	public void ShowInviteFriends()
	{
	}

	// The stand-in's own, for tests only: the player is logged in to Facebook with this id.
	public void LogInForTest(string userId)
	{
		logged_in_ = true;
		UserID = userId;
		AccessToken = "TEST_TOKEN";
		TokenExpiresAt = DateTime.UtcNow.AddDays(60);
	}
}
