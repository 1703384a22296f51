/*
 * Connects the player to a Parse backend, links platform and Facebook identities to the Parse
 * user, and caches friends, leaderboard results and challenges for the UI. Login runs as
 * coroutines. signIntoParse calls a cloud sign-up function and, on success or an existing account,
 * hands over to loginToParse through retry_task_, which Update drains via retryTask.
 * onLoginFinished then moves com_state_ to PLAYER_LOGGED_IN through initUser and reports to
 * login_callback_. Facebook login finishes through a flag that Update turns into linking and
 * friend queries. Leaderboard and challenge coroutines retry their loaders once per second, store
 * results in results_ or challenges_, and call back only while the callback is still in
 * lb_callbacks_.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Parse;
using System.Threading.Tasks;
using System.Linq;
using System;

using UnityEngine.SocialPlatforms;


/// <summary>
/// Runs as a component on a GameObject and adds FacebookWrapper and PushBehaviorScript components
/// to that same GameObject when they are first needed.
/// </summary>
public class CommunityManager : MonoBehaviour
{
	/// <summary>
	/// Login, authentication, upload and download operations report through this delegate with a
	/// single success flag; the call sites check for null before invoking it.
	/// </summary>
	public delegate void TaskFinishCallback(bool success);

	/// <summary>
	/// Cache of downloaded leaderboard data with at most one entry per leaderboard ID, because
	/// AddLeaderboardResults updates a matching entry instead of adding a second one.
	/// </summary>
	public List<LeaderboardResults> results_ = new List<LeaderboardResults>();
	/// <summary>
	/// Starts at NOT_INIT. initParseService and ConnectToCommunity move it to LOGIN_PENDING,
	/// initUser moves it to PLAYER_LOGGED_IN, and UpdateLoginState drops it back to NOT_INIT when
	/// the cached Parse user is gone.
	/// </summary>
	private CommunityServiceState com_state_ = CommunityServiceState.NOT_INIT;
	/// <summary>
	/// Kept through failed attempts and cleared only by ClearLoginCallback, so a login window that
	/// shows a failure can still report a later retry or the close.
	/// </summary>
	private TaskFinishCallback login_callback_ = null;
	/// <summary>
	/// Not cleared after AuthenticationFinished runs; it stays set until
	/// ClearAuthenticationCallback is called or the next Authenticate call replaces it.
	/// </summary>
	private TaskFinishCallback auth_callback_ = null;
	/// <summary>
	/// At most one of upload_ and challenge_upload_ is set at a time, because InitUpload and
	/// InitChallengeUpload each null the other one.
	/// </summary>
	private LeaderboardDataPusher upload_ = null;
	private ChallengeDataPusher challenge_upload_ = null;
	public List<ChallengeDescription> challenges_ = new List<ChallengeDescription>();
	private int num_friends_ = 0;
	public List<Friend> all_friends_ = new List<Friend>();
	public List<Friend> platform_friends_ = new List<Friend>();
	public List<Friend> fb_friends_ = new List<Friend>();
	/// <summary>
	/// People met through challenges, or added with AddKnownPerson, who are not friends;
	/// GetFriendInfo falls back to this list when all_friends_ has no match.
	/// </summary>
	public List<Friend> known_persons_ = new List<Friend>();
	/// <summary>
	/// Registry of callbacks that may still be invoked. Coroutines check membership before calling
	/// back, so RemoveLeaderboardCallback lets a screen stop its notification while the coroutine
	/// keeps running. The coroutines add entries but do not remove them.
	/// </summary>
	private List<TaskFinishCallback> lb_callbacks_ = new List<TaskFinishCallback>();
	private bool authentication_shown_ = false;
	private FacebookWrapper fb_mgr_ = null;

	// Login via Parse cloud code could fail due to high load/etc.
	// This helper stores which function was last used for retrying later
	enum RetryParseTask
	{
		NO_TASK,
		STD_SIGNUP,
		FB_SIGNUP,
		STD_LOGIN,
		FB_LOGIN
	}
	/// <summary>
	/// Set by the login coroutines when a Parse call should be issued again. Update passes it to
	/// retryTask on the next frame, which restarts the matching coroutine and resets it to NO_TASK.
	/// </summary>
	private RetryParseTask retry_task_ = RetryParseTask.NO_TASK;
	/// <summary>
	/// Counts retries since the last ConnectToCommunity. Only that method resets it, so the other
	/// login entry points continue with the existing count.
	/// </summary>
	private int num_retries_ = 0;

	/// <summary>
	/// Set by OnFBLoginFinished and consumed by Update, which runs proceedOnFBLogin once and clears
	/// the flag.
	/// </summary>
	private bool fb_login_finished_ = false;

	// leaderboards & challenge lists will not be updated until some minutes passed
	public int lb_valid_time_ = 15; // in minutes
	public int challenge_valid_time_ = 5; // in minutes
	/// <summary>
	/// Starts as the default DateTime, far in the past, so the first DownloadChallenges always
	/// queries. UploadScore resets it to that value after a challenge upload, which forces the next
	/// download.
	/// </summary>
	private DateTime last_challenge_check_;

	/// <summary>
	/// True while a user save task is awaited. saveParseUser waits on it, while
	/// saveParseUserViaCloud only sets and clears it.
	/// </summary>
	private bool parse_save_in_progress_ = false;
	private PushBehaviorScript parse_push_ = null;
	private List<RivalEvent> rival_events_ = new List<RivalEvent>();
	

	// ########## PROPERTIES ##########

	public bool LoggedIn
	{
		get { return (com_state_ == CommunityServiceState.PLAYER_LOGGED_IN); }
	}

	public CommunityServiceState ComServiceState
	{
		get { return com_state_; }
	}

	public LeaderboardDataPusher Upload
	{
		get { return upload_; }
	}

	public ChallengeDataPusher ChallengeUpload
	{
		get { return challenge_upload_; }
	}
	
	public int NumberOfFriends
	{
		get { return num_friends_; }
		// The value only grows. Setting 3 and then 2 leaves 3, so a smaller friend-score download
		// does not lower the stored count.
		set { num_friends_ = ((value > num_friends_) ? value : num_friends_); }
	}

	public bool AuthenticationShown
	{
		get { return authentication_shown_; }
	}

	public FacebookWrapper Facebook
	{
		get { return fb_mgr_; }
	}


	// ########## API ##########

	void Update()
	{
		// Callbacks and coroutines only raise flags or set retry_task_. The follow-up coroutines
		// are started here on the next frame.
		if (fb_login_finished_)
			proceedOnFBLogin();

		if (retry_task_ != RetryParseTask.NO_TASK)
			retryTask();
	}

	/// <summary>
	/// Facebook is set up first because initUser calls IsConnectedToFacebook. Without a wrapper,
	/// that check fails inside its try block and reports not connected.
	/// </summary>
	public void Init()
	{
		initFacebook();
		initParseService();
	}

	/// <summary>
	/// With only_once set, any earlier attempt makes this return without calling back. The flag is
	/// set before the platform answers, so it records that authentication was attempted, not that
	/// it succeeded.
	/// </summary>
	public void Authenticate(bool only_once, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("Authenticate");

		if (only_once && authentication_shown_)
			return;

		auth_callback_ = callback;
		authentication_shown_ = true;
	
		// Players who are already authenticated skip the platform dialog and get the same
		// post-authentication handling synchronously.
		if (ComponentSingleton<Platform>.Instance.IsAuthenticated())
		{
			AuthenticationFinished(true);
		}
		else
		{
			// while the authentication is open, we don't want to show status infos that could 
			// be visible if the user cancels the authentication (e.g. game left info)
			SingletonManager.disable_gameleft_info_ = true;

			// this will also try to sign the user in silently
			ComponentSingleton<Platform>.Instance.AuthenticateUser(AuthenticationFinished);
		}
	}


	// will be called when the users changes the online service. 
	public void SignOutUser()
	{
		// Platform friends are dropped even when no platform user is signed in.
		platform_friends_.Clear();
	
		if (!ComponentSingleton<Platform>.Instance.IsAuthenticated())
			return;

		// if user didn't change his name so far, use the platform name
		SaveGame savedata = SingletonManager.SaveGame;
		// The name check runs before SignOutUser because it needs the name of the platform user
		// who is still signed in.
		if (savedata.Username == ComponentSingleton<Platform>.Instance.GetUserName())
			savedata.Username = Localization.Get("PLAYER_NAME");

		ComponentSingleton<Platform>.Instance.SignOutUser();
	}

	private void AuthenticationFinished(bool success)
	{
		// Re-enables the game-left info and calls auth_callback_ on failure as well as on success;
		// only success changes the save name or the Parse user.
		StaticDbg.__LOG("AuthenticationFinished " + success);

		// game left info was disabled beforehand
		SingletonManager.disable_gameleft_info_ = false;

		if (success)
		{
			// if user didn't change his name, use the platform name
			SaveGame savedata = SingletonManager.SaveGame;
			// Both the literal default and the localized default count as a name the player never
			// changed.
			if (savedata.Username == "Player" || savedata.Username == Localization.Get("PLAYER_NAME"))
				savedata.Username = ComponentSingleton<Platform>.Instance.GetUserName();
			

			// update the links to the online service
			ParseUser user = ParseUser.CurrentUser;
			// Without a cached Parse user only the save name changes; the account fields are then
			// written later, for example by UpdateUserStatus after login.
			if (user != null)
			{
				bool save = false;

				// link to platform network
				if (!user.ContainsKey("platformID"))
				{
					user["platformID"] = createPlatformID();
					save = true;
				}

				// update displayname
				if (!user.ContainsKey("displayName")
					&& savedata.Username != "Player" 
					&& savedata.Username != Localization.Get("PLAYER_NAME"))
				{
					save = true;
				}

				// displayName is written whenever any save is needed, so a missing platformID
				// alone also refreshes displayName from the save name.
				if (save)
				{
					user["displayName"] = savedata.Username;
					// Not awaited: the cloud save runs as its own coroutine, and auth_callback_
					// below fires before it completes.
					StartCoroutine(saveParseUserViaCloud());
				}
			}
		}
		
		if (auth_callback_ != null)
			auth_callback_(success);
	}


	public void ConnectToCommunity(TaskFinishCallback callback)
	{
		StaticDbg.__LOG("ConnectToCommunity " + com_state_);

		// A player who is already logged in returns here without the callback being called.
		if (com_state_ == CommunityServiceState.PLAYER_LOGGED_IN)
			return;

		login_callback_ = callback;
		com_state_ = CommunityServiceState.LOGIN_PENDING;
		// Each call to this method gets a fresh retry budget.
		num_retries_ = 0;

		// Players who accepted the service before already have an account and log in directly.
		// Everyone else first gets the login option window.
		if (SingletonManager.SaveGame.AcceptedOnlineService)
		{
			StartCoroutine(loginToParse(IsConnectedToFacebook()));
		}
		else
		{
			setLoginWindowStatus(LoginStatus.SELECT_LOGIN_OPTION);
		}
	}

	public void UpdateLoginState()
	{
		// A pending login completes only if initUser finds a cached Parse user; otherwise the
		// state stays LOGIN_PENDING.
		switch (com_state_)
		{
			case CommunityServiceState.LOGIN_PENDING:
				initUser();
				break;

			case CommunityServiceState.PLAYER_LOGGED_IN:
				// A logged-in state without a Parse user falls back to NOT_INIT, which lets
				// initParseService run again.
				if (ParseUser.CurrentUser == null)
					com_state_ = CommunityServiceState.NOT_INIT;
				break;
		}
	}

	public void ClearLoginCallback()
	{
		login_callback_ = null;
		SingletonManager.disable_gameleft_info_ = false;
	}

	public void ClearAuthenticationCallback()
	{
		auth_callback_ = null;
	}

	// ---- Login window ----

	enum LoginStatus
	{
		SELECT_LOGIN_OPTION,
		CONNECTING_TO_SERVER,
		LOGIN_FAILED,
		LOGIN_SUCCEEDED
	}

	/// <summary>
	/// Closing reports the current state before the callback is dropped, so a user who cancels
	/// before login completes gets false.
	/// </summary>
	private void OnCloseLogin()
	{
		closeLoginWindow();
		reportLoginResult();
		ClearLoginCallback();
	}

	private void setLoginWindowStatus(LoginStatus status)
	{
		// The menu scene's login box takes precedence over the game scene's.
		Messagebox wnd = null;
		if (SingletonManager.MenuScene != null)
			wnd = SingletonManager.MenuScene.top_menu_.login_box_;
		else if (SingletonManager.GameScene != null)
			wnd = SingletonManager.GameScene.top_menu_ui_.login_box_;

		// With no login box in either scene, status changes are dropped. Progress states are also
		// ignored once the user has closed the window, and only SELECT_LOGIN_OPTION reopens it.
		if (wnd == null)
			return;

		// in case the login window was already closed, break here
		if (status != LoginStatus.SELECT_LOGIN_OPTION && !wnd.Active)
			return;

		// open login window, if it was closed
		if (status == LoginStatus.SELECT_LOGIN_OPTION && !wnd.Active)
			wnd.ShowLoginOptions(true, this);
		else
			wnd.SwitchToLoginState((int)status);
	}

	private void closeLoginWindow()
	{
		Messagebox wnd = null;
		if (SingletonManager.MenuScene != null)
			wnd = SingletonManager.MenuScene.top_menu_.login_box_;
		else if (SingletonManager.GameScene != null)
			wnd = SingletonManager.GameScene.top_menu_ui_.login_box_;

		// Already closed windows are left alone, so reportLoginResult and OnCloseLogin can both
		// call this without side effects.
		if (wnd == null || !wnd.Active)
			return;

		wnd.ShowLoginOptions(false, this);
	}


	// ---- login with game service ----

	private void OnLoginWithGameService()
	{
		// In the editor the platform check is bypassed and login proceeds as if the player were
		// authenticated.
		StaticDbg.__LOG("OnLoginWithGameService");

		// check if player is already authenticated
		if (ComponentSingleton<Platform>.Instance.IsAuthenticated() || Application.isEditor)
		{
			loginWithGameService(true);
		}
		else
		{
			// authenticate the player first
			Authenticate(false, loginWithGameService);
		}
	}

	private void loginWithGameService(bool successfully_logged_in)
	{
		// Serves both as a direct continuation and as the Authenticate callback, so the flag is
		// the platform authentication result.
		StaticDbg.__LOG("loginWithGameService " + successfully_logged_in);;

		if (!successfully_logged_in)
		{
			onLoginFinished(false);
			return;
		}

		setLoginWindowStatus(LoginStatus.CONNECTING_TO_SERVER);

		// Players who accepted the service log in with their stored CommunityID. New players sign
		// up first, and the sign-up then continues into login.
		if (SingletonManager.SaveGame.AcceptedOnlineService)
			StartCoroutine(loginToParse(false));
		else
			StartCoroutine(signIntoParse(false));
	}


	// ---- login with facebook ----

	private void OnLoginWithFacebook()
	{
		StaticDbg.__LOG("OnLoginWithFacebook");

		// Moves the window to the connecting state before deciding between Parse login, sign-up
		// and a Facebook login.
		setLoginWindowStatus(LoginStatus.CONNECTING_TO_SERVER);

		if (IsConnectedToFacebook())
		{
			if (SingletonManager.SaveGame.AcceptedOnlineService)
				StartCoroutine(loginToParse(true));
			else
				StartCoroutine(signIntoParse(true));
		}
		else
		{
			// The editor has no Facebook session, so the attempt fails there. On devices
			// LoginToFacebook receives the current login_callback_ and keeps the same callback.
			if (Application.isEditor)
				onLoginFinished(false);
			else
				LoginToFacebook(false, login_callback_);
		}
	}


	// ---- Signup & Login ----

	IEnumerator signIntoParse(bool via_facebook)
	{
		// Picks a CommunityID and asks the signUpUser cloud function to create that account. On
		// success, or when the account already exists, the login is scheduled through retry_task_
		// instead of running here, so it counts against num_retries_.
		StaticDbg.__LOG("signIntoParse - via facebook: " + via_facebook);

		SaveGame savedata = SingletonManager.SaveGame;

		// The editor uses a fixed ID, Facebook sign-up uses "FB_" plus the Facebook user ID, and
		// platform sign-up uses createPlatformID. A request that matches none of these fails
		// immediately without a retry.
		if (Application.isEditor)
		{
			savedata.CommunityID = "FB_4";
		}
		else if (via_facebook && Facebook.UserID != null && Facebook.UserID != string.Empty)
		{
			savedata.CommunityID = "FB_" + Facebook.UserID;
		}
		else if (!via_facebook
			&& ComponentSingleton<Platform>.Instance.IsAuthenticated())
		{
			savedata.CommunityID = createPlatformID();
		}
		else
		{
			onLoginFinished(false);
			yield break;
		}

		bool failed = true;

		StaticDbg.__LOG("signIntoParse4");

		Task<IDictionary<string, object>> signup_t = null;
		try
		{
			// send the community id to the Cloud code script
			Dictionary<string, object> signup_params = new Dictionary<string, object> 
					{ 
						{"username", savedata.CommunityID},
					};

			signup_t = ParseCloud.CallFunctionAsync<IDictionary<string, object>>("signUpUser", signup_params);
		}
		catch (System.Exception ex)
		{
			StaticDbg.__LOG("Exception: Failed to sign into Parse " + ex.ToString());
			onLoginFinished(false);
			yield break;
		}

		if (signup_t == null)
		{
			onLoginFinished(false);
			yield break;
		}

		// Polls once per frame so the frame loop keeps running while the cloud call is pending.
		while (!signup_t.IsCompleted)
			yield return null;

		failed = signup_t.IsFaulted;
		// A faulted call is retried as the same kind of sign-up on the next Update, up to the
		// limit checked in retryTask.
		if (failed)
		{
			StaticDbg.__LOG("Exception: Failed to sign up to Parse " + signup_t.Exception.ToString());
			retry_task_ = (via_facebook) ? RetryParseTask.FB_SIGNUP : RetryParseTask.STD_SIGNUP;
			yield break;
		}

		IDictionary<string, object> result = signup_t.Result;
		if (result != null)
		{
			try
			{
				// on success or if the user already exists (code 202), continue with the login
				object code = null;
				// The code must arrive as a boxed long. Any other type makes the cast throw, and
				// the catch below turns that into a failed sign-up.
				if (result.ContainsKey("success") || 
					(result.TryGetValue("code", out code) && code != null && (long)code == (long)202))
				{
					retry_task_ = (via_facebook) ? RetryParseTask.FB_LOGIN : RetryParseTask.STD_LOGIN;
					yield break;
				}
				else
				{
					if (code != null)
						StaticDbg.__LOG("Failed to sign up to Parse. Code " + code);
				}
			}
			catch (System.Exception ex)
			{
				StaticDbg.__LOG("Failed to sign up to Parse. Ex: " + ex.ToString());
			}

			// Reached when the result holds neither success nor code 202, or when reading the
			// result threw.
			failed = true;
		}

		onLoginFinished(!failed);
	}

	IEnumerator loginToParse(bool via_facebook)
	{
		// facebook not working atm
		Task login_t = null;
		// Because via_facebook is overwritten with false, the Facebook branch below does not run,
		// and every call, FB_LOGIN retries included, logs in with the stored CommunityID.
		via_facebook = false;

		StaticDbg.__LOG("loginToParse - via facebook: " + via_facebook);

		if (via_facebook && ParseUser.CurrentUser != null)
		{
			try
			{
				// connect to parse via facebook
				// Parse calls FB.API for name, etc. and calls callback, which didn't work so far
				// (no response). thus, parse calls FB.Api recursively and unity crashes.
				login_t = ParseFacebookUtils.LogInAsync(
						Facebook.UserID, Facebook.AccessToken, Facebook.TokenExpiresAt);
			}
			catch (System.Exception ex)
			{
				StaticDbg.__LOG("Exception: Failed to login into Parse via facebook " + ex.ToString());
				onLoginFinished(false);
				yield break;
			}
		}
		else
		{		
			// Without a stored CommunityID there is no username to log in with, so login fails
			// without a retry.
			if (SingletonManager.SaveGame.CommunityID == string.Empty)
			{
				onLoginFinished(false);
				yield break;
			}

			// connect to parse via custom profile ID
			try
			{
				// The CommunityID serves as the Parse username together with a fixed password
				// string.
				login_t = ParseUser.LogInAsync(SingletonManager.SaveGame.CommunityID, "NoPassSet");
			}
			catch (System.Exception ex)
			{
				StaticDbg.__LOG("Exception: Failed to login into Parse " + ex.ToString());
				onLoginFinished(false);
				yield break;
			}
		}
		
		if (login_t == null)
		{
			onLoginFinished(false);
			yield break;
		}

		while (!login_t.IsCompleted)
			yield return null;
		
		// Any exception schedules another login attempt through retryTask instead of failing at
		// once.
		if (login_t.Exception != null)
		{
			StaticDbg.__LOG("Exception: Failed to login into Parse " + login_t.Exception.ToString());
			retry_task_ = (via_facebook) ? RetryParseTask.FB_LOGIN : RetryParseTask.STD_LOGIN;
			yield break;
		}

		onLoginFinished(!login_t.IsFaulted);
	}

	private void retryTask()
	{
		StaticDbg.__LOG("retryTask " + retry_task_ + " - times tried: " + num_retries_);

		// The count is checked before it is raised. After the first attempt, up to six retries run
		// (counts 0 to 5), and the seventh consecutive failure ends with onLoginFinished(false).
		if (num_retries_ > 5)
		{
			retry_task_ = RetryParseTask.NO_TASK;
			onLoginFinished(false);
			return;
		}

		++num_retries_;

		switch (retry_task_)
		{
			case RetryParseTask.STD_SIGNUP:
			case RetryParseTask.FB_SIGNUP:
				StartCoroutine(signIntoParse(retry_task_ == RetryParseTask.FB_SIGNUP));
				break;

			case RetryParseTask.STD_LOGIN:
			case RetryParseTask.FB_LOGIN:
				StartCoroutine(loginToParse(retry_task_ == RetryParseTask.FB_LOGIN));
				break;
		}

		// Cleared after the coroutine has started, so Update does not start the same retry again
		// on the next frame.
		retry_task_ = RetryParseTask.NO_TASK;
	}

	private void reportLoginResult()
	{
		// Success is read from com_state_ rather than passed in, so the reported result reflects
		// whether initUser actually found a Parse user.
		bool success = (com_state_ == CommunityServiceState.PLAYER_LOGGED_IN);

		SingletonManager.disable_gameleft_info_ = false;

		if (login_callback_ != null)
			login_callback_(success);

		closeLoginWindow();
	}

	private void onLoginFinished(bool success)
	{
		StaticDbg.__LOG("onLoginFinished " + success);

		// On failure the window shows the failed state and login_callback_ is kept, so the user
		// can try another option or close the window, which then reports false.
		if (!success)
		{
			setLoginWindowStatus(LoginStatus.LOGIN_FAILED);
			return;
		}

		// update gamecenter/parse & facebook links
		UpdateLoginState();

		// send callback & close login box(es)
		reportLoginResult();
		ClearLoginCallback();
	}


	// ---- update user account ----

	public void UpdateUserStatus()
	{
		StaticDbg.__LOG("UpdateUserStatus1 " + com_state_);

		// Relies on the enum order: NOT_INIT and LOGIN_PENDING both compare below
		// PLAYER_LOGGED_IN.
		if (com_state_ < CommunityServiceState.PLAYER_LOGGED_IN)
		{
			// not connected to game service
			return;
		}

		ParseUser user = ParseUser.CurrentUser;
		if (user == null)
			return;

		bool save = false;
		SaveGame savedata = SingletonManager.SaveGame;

		// we are already logged in, i.e. check if we need to update sth
		if (!savedata.AcceptedOnlineService)
		{
			// after agreeing to the service, give user an compensation 
			int compensation = 1000;
			// The first acceptance is saved together with a cash bonus. The UI receives the
			// pre-bonus total and the bonus; for example, 500 cash becomes 1500 and AddCash(500,
			// 1000) is shown.
			savedata.AcceptedOnlineService = true;
			savedata.current_cash_ += compensation;
			ComponentSingleton<ManagedSaveData>.Instance.Save();

			// update cash UI
			if (SingletonManager.MenuScene != null)
				SingletonManager.MenuScene.top_menu_.AddCash(savedata.current_cash_ - compensation, compensation);
			else if (SingletonManager.GameScene != null)
				SingletonManager.GameScene.rewards_ui_.AddCash(savedata.current_cash_ - compensation, compensation);


			// on Editor, parse user is created via FB login, update some things
			if (Application.isEditor)
			{
				// In the editor, facebookID comes from the save, and a placeholder display name is
				// set only if none exists.
				user["facebookID"] = savedata.FacebookID;

				if (!user.ContainsKey("displayName"))
					user["displayName"] = "EditorPlayer";
	
				save = true;
			}
		}
		
		// might happen if no CommunityID is in savegame and we are using anonymous user
		else if (savedata.CommunityID == string.Empty)
		{
			// find out if anonymous user already uses a communityID
			if (user.Username.Contains("_"))
				savedata.CommunityID = user.Username;
			else if (Facebook.UserID != null && Facebook.UserID != string.Empty)
				savedata.CommunityID = "FB_" + Facebook.UserID;
			
			// Recovers a missing CommunityID. A username containing "_" is taken as an already
			// prefixed ID; otherwise the Facebook ID is used. With neither, the empty ID is saved
			// unchanged.
			ComponentSingleton<ManagedSaveData>.Instance.Save();
		}
		
		// update status of gamecenter connection
		if (ComponentSingleton<Platform>.Instance.IsAuthenticated()
			&& !user.ContainsKey("platformID"))
		{
			// platformID is written only once; an existing value is not overwritten.
			user["platformID"] = createPlatformID();
			save = true;
		}
		
		// update status of facebook connection
		if (IsConnectedToFacebook()
			&& !user.ContainsKey("facebookID"))
		{
			user["facebookID"] = Facebook.UserID;
			save = true;
		}


		// update displayname
		if (!user.ContainsKey("displayName"))
		{
			// A missing displayName forces a save, and any other change rewrites displayName as
			// well.
			save = true;
		}

		if (save)
		{
			// With Facebook connected the save name is used; otherwise the platform user name is
			// used.
			user["displayName"] = (IsConnectedToFacebook()) 
					? savedata.Username
					: ComponentSingleton<Platform>.Instance.GetUserName();

			StartCoroutine(saveParseUserViaCloud());
		}
	}


	// ---- facebook ----

	public void LoginToFacebook(bool reauthorize, TaskFinishCallback callback)
	{
		// Replaces login_callback_, so this call takes over whichever login callback was pending.
		login_callback_ = callback;

		if (IsConnectedToFacebook())
		{
			StartCoroutine(linkFBWithUser());
			return;
		}

		// while the login window is open, we don't want to show status infos that could 
		// be visible if the user cancels the authentication (e.g. game left info)
		SingletonManager.disable_gameleft_info_ = true;
		try
		{
			string[] perms = new string[]
			{ 
				"public_profile",
				"user_friends"
			};
			
			// The result arrives in OnFBLoginFinished, which only sets a flag; linking and the
			// friend query run on the next Update.
			Facebook.Login(reauthorize, perms, OnFBLoginFinished);
		}
		catch (System.Exception ex)
		{
			StaticDbg.__LOG("Exception: Failed to login into Facebook " + ex.ToString());
			onLoginFinished(false);
		}
	}

	public void OnFBLoginFinished()
	{
		StaticDbg.__LOG("OnFBLoginFinished");

		fb_login_finished_ = true;
	}


	private void proceedOnFBLogin()
	{
		// The flag is cleared first so Update runs this once per Facebook login. Linking and the
		// friend query then run as separate coroutines side by side.
		fb_login_finished_ = false;

		StartCoroutine(linkFBWithUser());
		StartCoroutine(AddFacebookFriends(Facebook.FBFriendIDs, Facebook.FBFriends));
	}


	IEnumerator linkFBWithUser()
	{
		// There are three outcomes. Without a Parse user, a Facebook sign-up starts. An already
		// linked save reports success at once. Otherwise the Facebook ID, a missing platformID and
		// the display name are written and saved through the cloud.
		if (!IsConnectedToFacebook())
		{
			onLoginFinished(false);
			yield break;
		}

		StaticDbg.__LOG("linkFBWithUser");

		SaveGame savedata = SingletonManager.SaveGame;
		// The Facebook ID is stored in the save before any Parse check, so it remains there even
		// if linking fails.
		savedata.FacebookID = Facebook.UserID;


		// check current user
		ParseUser current_user = ParseUser.CurrentUser;

		if (current_user == null)
		{
			// user is not logged in yet
			StaticDbg.__LOG("No user yet - sign into parse");
			yield return StartCoroutine(signIntoParse(true));
			yield break;
		}

		// LinkedWithFacebook in the save, not a field on the Parse user, decides whether the
		// account is treated as already linked.
		if (savedata.LinkedWithFacebook)
		{
			StaticDbg.__LOG("User is already linked");

			onLoginFinished(true);
			yield break;
		}


		// in case, the ID is connected to another user, overwrite it
		current_user = ParseUser.CurrentUser;
		if (current_user == null)
		{
			StaticDbg.__LOG("Still no user here");
			onLoginFinished(true);
			yield break;
		}

		current_user["facebookID"] = Facebook.UserID;
		if (ComponentSingleton<Platform>.Instance.IsAuthenticated()
			&& !current_user.ContainsKey("platformID"))
		{
			current_user["platformID"] = createPlatformID();
		}
		
		current_user["displayName"] = savedata.Username;

		// The cloud save is started but not awaited; the link flag, the local save and success are
		// recorded immediately.
		StartCoroutine(saveParseUserViaCloud());
		
		savedata.LinkedWithFacebook = true;
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		
		onLoginFinished(true);
	}

	// this will be called when the user deactivates his facebook connection
	public IEnumerator LogoutFromFacebook()
	{
		StaticDbg.__LOG("LogoutFromFacebook");

		// Nothing happens without a valid Facebook session. The rollback of connection bonuses
		// runs only while the menu scene is loaded.
		if (!Facebook.IsSessionValid())
			yield break;

		// this also removes the bonuses the user got for being connected
		if (SingletonManager.MenuScene != null)
			SingletonManager.MenuScene.DoFacebookRollback();

		Facebook.Logout();
		SaveGame savedata = SingletonManager.SaveGame;
		
		ParseUser current_user = ParseUser.CurrentUser;
		if (current_user == null)
			yield break;

		StaticDbg.__LOG("clearing fb id " + savedata.FacebookID);
		current_user["facebookID"] = savedata.FacebookID;
		current_user["displayName"] = savedata.Username;

		// Unlike the other callers, this coroutine waits for the cloud save before clearing
		// LinkedWithFacebook.
		yield return StartCoroutine(saveParseUserViaCloud());

		savedata.LinkedWithFacebook = false;
		ComponentSingleton<ManagedSaveData>.Instance.Save();

		StaticDbg.__LOG("LogoutFromFacebook done");
	}

	public bool IsConnectedToFacebook()
	{
		// The editor and a missing network both count as not connected. An exception from the
		// wrapper also counts as not connected, so callers get false instead of an exception.
		if (Application.isEditor || Application.internetReachability == NetworkReachability.NotReachable)
			return false;

		bool logged_in = false;
		try
		{
			logged_in = Facebook.IsLoggedIn();
		}
		catch (System.Exception ex)
		{
			StaticDbg.__LOG("Exception: Failed to check login state " + ex.ToString());
			logged_in = false;
		}

		StaticDbg.__LOG("IsConnectedToFacebook " + logged_in);
		return logged_in;
	}

	private void initFacebook()
	{
		// Reuses an existing wrapper and calls Init again only while it reports not initialized,
		// so repeated calls add no second component.
		if (fb_mgr_ != null && fb_mgr_.Initialized)
			return;

		if (fb_mgr_ == null)
			fb_mgr_ = gameObject.AddComponent<FacebookWrapper>();

		fb_mgr_.Init();
	}


	// ---- user account ----

	private void initParseService()
	{
		// Runs only from NOT_INIT; calls made in any later state are ignored.
		if (com_state_ != CommunityServiceState.NOT_INIT)
			return;

		com_state_ = CommunityServiceState.LOGIN_PENDING;
		initUser();
	}

	private void initUser()
	{
		StaticDbg.__LOG("initUser");

		ParseUser user = ParseUser.CurrentUser;
		// Without a cached Parse user the state is left as it was, typically LOGIN_PENDING.
		if (user == null)
			return;

		StaticDbg.__LOG("initUser - fb status: " + IsConnectedToFacebook());
		// The state is set before linkFBWithUser starts. That coroutine can reach onLoginFinished
		// before its first yield, and UpdateLoginState would otherwise call initUser again.
		com_state_ = CommunityServiceState.PLAYER_LOGGED_IN;

		if (IsConnectedToFacebook())
		{
			StartCoroutine(linkFBWithUser());
		}
		
		UpdateUserStatus();
	}

	// ---- push notifications ----

	// this should only be called after the first PlayGame() start to prevent 
	// dialoges to overlap with google play login dialog
	public void RegisterPushNotifications()
	{
		// The push component and its Init run only once, using the CommunityID current at that
		// moment; remote notifications are cancelled on every call.
		if (parse_push_ == null)
		{
			parse_push_ = gameObject.AddComponent<PushBehaviorScript>();
		}

		if (!parse_push_.IsInitialized)
		{
			parse_push_.Init(SingletonManager.SaveGame.CommunityID);
		}

		ComponentSingleton<Platform>.Instance.CancelAllRemoteNotifications();
	}


	// ---- friends ----

	public IEnumerator AddPlatformFriends(List<string> friend_ids, List<Friend> friend_infos)
	{
		// Matches Parse users whose username is in friend_ids and pairs each match with its
		// friend_infos entry by CommunityID, using the shortened name and no Facebook ID. Empty
		// input ends the coroutine without changing anything.
		if (friend_ids == null || friend_infos == null 
			|| friend_ids.Count <= 0)
			yield break;

		StaticDbg.__LOG("query platform friends " + friend_ids.Count);
			
		// load friendlist via community id
		ParseQuery<ParseUser> query = ParseUser.Query.WhereContainedIn("username", friend_ids);	
		Task<IEnumerable<ParseUser>> query_t = query.FindAsync();
		
		while (!query_t.IsCompleted)
			yield return null;

		if (query_t.IsFaulted)
		{
			StaticDbg.__LOG("Couldn't filter friends. Ex: " + query_t.Exception.ToString());
			yield break;
		}
		
		// The list is cleared only after a successful query, so a failed query keeps the previous
		// platform friends.
		platform_friends_.Clear();
		IEnumerable<ParseUser> results = query_t.Result;
		foreach (var user in results)
		{
			if (user == null)
				continue;
			
			for (int i = 0; i < friend_infos.Count; ++i)
			{
				if (friend_infos[i].CommunityID == user.Username)
					platform_friends_.Add(new Friend(user.Username, "", 
						getFormatedUserName(friend_infos[i].Name)));
			}
		}
	
		combineFriendsLists();
	}

	public IEnumerator AddFacebookFriends(List<string> friend_ids, List<Friend> friend_infos)
	{
		// Same flow as AddPlatformFriends, but it matches on the facebookID field and keeps the
		// Facebook ID in each Friend.
		if (friend_ids == null || friend_infos == null 
			|| friend_ids.Count <= 0)
			yield break;
	
		StaticDbg.__LOG("query FB friends " + friend_ids.Count);
	
		// load friendlist from facebook
		ParseQuery<ParseUser> query = ParseUser.Query.WhereContainedIn("facebookID", friend_ids);		
		Task<IEnumerable<ParseUser>> query_t = query.FindAsync();
		
		while (!query_t.IsCompleted)
			yield return null;
		
		if (query_t.IsFaulted)
		{
			StaticDbg.__LOG("Couldn't filter friends. Ex: " + query_t.Exception.ToString());
			yield break;
		}
		
		fb_friends_.Clear();
		IEnumerable<ParseUser> results = query_t.Result;

		StaticDbg.__LOG("enumerating friends");

		foreach (var user in results)
		{
			// Users without a facebookID field are skipped before the field is read.
			if (user == null || !user.ContainsKey("facebookID"))
				continue;

			StaticDbg.__LOG("found fb ob");

			for (int i = 0; i < friend_infos.Count; ++i)
			{
				if (friend_infos[i].FacebookID == user.Get<string>("facebookID"))
					fb_friends_.Add(new Friend(user.Username, friend_infos[i].FacebookID, 
						getFormatedUserName(friend_infos[i].Name)));
			}
		}

		StaticDbg.__LOG("fb_friends_ " + fb_friends_.Count);

		combineFriendsLists();
	}

	private string getFormatedUserName(string name)
	{
		// Returns the first name plus the initial of the surname. "Anna Smith" has its space at 4
		// and length 10 > 7, so it becomes "Anna S.". "Ann Li" (length 6, not > 6) becomes "Ann".
		// A name with no space or a leading space is returned unchanged.
		if (string.IsNullOrEmpty(name))
			return string.Empty;
		
		int last = name.IndexOf(" ");
		if (last <= 0)
			return name;
		
		// returns the first name plus the initial of the last name
		string fname = (name.Length > last + 3) 
			? name.Substring(0, last + 2) + "."
			: name.Substring(0, last);
		
		return fname;
	}

	private void combineFriendsLists()
	{
		// Facebook friends come first. A platform friend is added only if no entry with the same
		// CommunityID exists yet, so someone found through both keeps the Facebook entry and its
		// Facebook ID.
		all_friends_.Clear();
		for (int i = 0; i < fb_friends_.Count; ++i)
			all_friends_.Add(fb_friends_[i]);
		
		for (int i = 0; i < platform_friends_.Count; ++i)
		{
			bool duplicated = false;
			
			for (int j = 0; j < all_friends_.Count; ++j)
				if (all_friends_[j].CommunityID == platform_friends_[i].CommunityID)
					duplicated = true;

			if (!duplicated)
				all_friends_.Add(platform_friends_[i]);
		}
		
		StaticDbg.__LOG("player has " + all_friends_.Count + " friends. "
			+ fb_friends_.Count + " of them are from facebook");
	}



	// ---- scores & leaderboards

	public void InitUpload(LeaderboardDataPusher.UploadDescription upload, bool get_userrank)
	{
		StaticDbg.__LOG("InitUpload");

		// Preparing a leaderboard upload discards any prepared challenge upload.
		challenge_upload_ = null;
		upload_ = new LeaderboardDataPusher(upload, get_userrank);
	}

	public void InitChallengeUpload(ChallengeDataPusher.ReportType report_type, ChallengeUploadDescription upload)
	{
		StaticDbg.__LOG("InitChallengeUpload " + report_type);

		upload_ = null;
		challenge_upload_ = new ChallengeDataPusher(report_type, upload);
	}

	public bool OverrideChallengee(string challengee)
	{
		// Returns false when no challenge upload is prepared, for example after InitUpload cleared
		// it.
		if (challenge_upload_ == null)
			return false;

		challenge_upload_.OverrideChallengee(challengee);
		return true;
	}


	public IEnumerator UploadScore(TaskFinishCallback callback)
	{
		// Without a prepared upload or a network connection the callback gets false at once and is
		// never registered.
		if ((upload_ == null && challenge_upload_ == null) || Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		StaticDbg.__LOG("UploadScore");

		// Registering makes the final callback possible. IsLeaderboardCallbackValid is checked
		// before each later call, so removing the callback meanwhile suppresses it. The download,
		// delete and hide coroutines below use the same pattern.
		AddLeaderboardCallback(callback);


		// leaderboard
		if (upload_ != null)
		{
			// Runs the upload at least once, then keeps retrying after a one-second pause for as
			// long as the pusher reports CanRetry.
			while (!upload_.HasStarted || upload_.CanRetry())
			{
				if (upload_.HasStarted)
					yield return new WaitForSeconds(1.0f);

				yield return StartCoroutine(upload_.ExecuteUploadScoreAsync());
			}
		}

		// challenge
		else if (challenge_upload_ != null)
		{
			while (!challenge_upload_.HasStarted || challenge_upload_.CanRetry())
			{
				if (challenge_upload_.HasStarted)
					yield return new WaitForSeconds(1.0f);

				yield return StartCoroutine(challenge_upload_.ExecuteUpdateChallengeAsync());
			}

			// Resetting the timestamp makes the next DownloadChallenges skip its
			// challenge_valid_time_ cache and fetch fresh data.
			last_challenge_check_ = new DateTime();
		}

		// error
		else
		{
			StaticDbg.__LOG("No upload ready");

			if (IsLeaderboardCallbackValid(callback) && callback != null)
				callback(false);

			yield break;
		}


		// all done
		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}

	public IEnumerator DownloadGlobalScore(LeaderboardDataLoader.DownloadDescription download_desc, int skip_entries, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("DownloadGlobalScore");;

		// Only lb_ids_[0] is stored below, so download_desc must hold at least one leaderboard ID.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		AddLeaderboardCallback(callback);

		LeaderboardDataLoader loader = new LeaderboardDataLoader(download_desc);
		while (!loader.HasStarted || loader.CanRetry())
		{
			if (loader.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(loader.ExecuteGetGlobalScoresAsync(skip_entries));
		}

		// If the global page did not include the player's own score, the same loader is reset and
		// fetches it. Both branches then store the results the same way.
		if (download_desc.load_userscore_ && loader.UserScore == null)
		{
			loader.Reset();
			while (!loader.HasStarted || loader.CanRetry())
			{
				if (loader.HasStarted)
					yield return new WaitForSeconds(1.0f);

				yield return StartCoroutine(loader.ExecuteGetUserScoreAsync());
			}

			AddGlobalLeaderboardResults(download_desc.lb_ids_[0], loader.Entries, loader.Scores, loader.UserScore);
			if (IsLeaderboardCallbackValid(callback) && callback != null)
				callback(true);
		}
		else
		{
			AddGlobalLeaderboardResults(download_desc.lb_ids_[0], loader.Entries, loader.Scores, loader.UserScore);
			if (IsLeaderboardCallbackValid(callback) && callback != null)
				callback(true);
		}
	}

	public IEnumerator DownloadFriendsScore(LeaderboardDataLoader.DownloadDescription download_desc, bool download_userscore, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("DownloadFriendsScore");

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		// The query covers every combined friend's CommunityID, plus the player's own ID when
		// download_userscore is set.
		List<string> friends = new List<string>();
		for (int i = 0; i < all_friends_.Count; ++i)
			friends.Add(all_friends_[i].CommunityID);

		if (download_userscore)
			friends.Add(SingletonManager.SaveGame.CommunityID);

		AddLeaderboardCallback(callback);

		LeaderboardDataLoader loader = new LeaderboardDataLoader(download_desc);
		while (!loader.HasStarted || loader.CanRetry())
		{
			if (loader.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(loader.ExecuteGetFriendScoresAsync(friends));
		}

		AddFriendLeaderboardResults(download_desc.lb_ids_[0], loader.Entries, loader.Scores, loader.UserScore);
		// The friend count is the number of returned scores, and the NumberOfFriends setter only
		// ever raises the stored value.
		NumberOfFriends = ((loader.Scores == null) ? 0 : loader.Scores.Count);

		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}

	public IEnumerator DownloadSummaryScore(LeaderboardDataLoader.DownloadDescription download_desc, bool download_userscore, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("DownloadSummaryScore");

		// Unlike the other downloads, summaries also require a logged-in player.
		if (Application.internetReachability == NetworkReachability.NotReachable || com_state_ != CommunityServiceState.PLAYER_LOGGED_IN)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		List<string> friends = new List<string>();
		for (int i = 0; i < all_friends_.Count; ++i)
			friends.Add(all_friends_[i].CommunityID);

		if (download_userscore)
			friends.Add(SingletonManager.SaveGame.CommunityID);

		AddLeaderboardCallback(callback);

		LeaderboardDataLoader loader = new LeaderboardDataLoader(download_desc);
		while (!loader.HasStarted || loader.CanRetry())
		{
			if (loader.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(loader.ExecuteGetSummaryScoresAsync(friends));
		}

		// One loader run returns data for all leaderboards. Entry i of SummaryFriendsData and
		// SummaryUserData belongs to lb_ids_[i], and IDs beyond the returned data are skipped.
		for (int i = 0; i < download_desc.lb_ids_.Count; ++i)
		{
			if (i >= loader.SummaryFriendsData.Count)
				break;

			AddFriendLeaderboardResults(download_desc.lb_ids_[i], loader.Entries, loader.SummaryFriendsData[i], loader.SummaryUserData[i]);
		}

		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}

	public IEnumerator DownloadUserScore(LeaderboardDataLoader.DownloadDescription download_desc, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("DownloadUserScore");

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		AddLeaderboardCallback(callback);

		LeaderboardDataLoader loader = new LeaderboardDataLoader(download_desc);
		while (!loader.HasStarted || loader.CanRetry())
		{
			if (loader.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(loader.ExecuteGetUserScoreAsync());
		}

		// When an own score exists, a second loader asks for its rank. If that returns nothing,
		// the unranked score is stored instead.
		if (loader.UserScore != null)
		{
			LeaderboardDataLoader rank_loader = new LeaderboardDataLoader(download_desc);
			while (!rank_loader.HasStarted || rank_loader.CanRetry())
			{
				if (rank_loader.HasStarted)
					yield return new WaitForSeconds(1.0f);

				yield return StartCoroutine(rank_loader.ExecuteGetUserRankAsync(loader.UserScore));
			}

			if (rank_loader.UserScore != null)
				AddUserLeaderboardResults(download_desc.lb_ids_[0], loader.Entries, loader.Scores, rank_loader.UserScore);
			else
				AddUserLeaderboardResults(download_desc.lb_ids_[0], loader.Entries, loader.Scores, loader.UserScore);

			if (IsLeaderboardCallbackValid(callback) && callback != null)
				callback(true);
		}
		else
		{
			AddUserLeaderboardResults(download_desc.lb_ids_[0], loader.Entries, loader.Scores, loader.UserScore);
			if (IsLeaderboardCallbackValid(callback) && callback != null)
				callback(true);
		}
	}



	// ---- challenges ----

	public IEnumerator DownloadChallenges(ChallengeDownloadDescription download_desc, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("DownloadChallenges");

		// Example: if the last check was 3 minutes ago and challenge_valid_time_ is 5, the
		// callback gets true at once and challenges_ is left untouched.
		if (DateTime.Now.Subtract(last_challenge_check_).TotalMinutes < challenge_valid_time_)
		{
			if (callback != null)
				callback(true);
			yield break;
		}

		// The list is emptied before the connection check, so an offline or logged-out call leaves
		// no cached challenges.
		challenges_.Clear();
		if (Application.internetReachability == NetworkReachability.NotReachable || com_state_ != CommunityServiceState.PLAYER_LOGGED_IN)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		AddLeaderboardCallback(callback);

		ChallengeDataLoader loader = new ChallengeDataLoader(download_desc);
		while (!loader.HasStarted || loader.CanRetry())
		{
			if (loader.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(loader.ExecuteDownloadChallengesAsync());
		}

		string community_id = SingletonManager.SaveGame.CommunityID;
		List<string> unknown_players = new List<string>();
		// For each challenge where neither side is a friend or known person, the side that is not
		// the player is queued for a name lookup.
		for (int i = 0; i < loader.challenges_.Count; ++i)
		{
			if (GetFriendInfo(loader.challenges_[i].Challengee) == null
				&& GetFriendInfo(loader.challenges_[i].Challenger) == null)
				unknown_players.Add((community_id == loader.challenges_[i].Challengee) ? loader.challenges_[i].Challenger : loader.challenges_[i].Challengee);
		}


		bool success = false;
		IEnumerable<ParseUser> results = null;
		if (unknown_players.Count > 0)
		{
			// load nicknames known persons
			ParseQuery<ParseUser> query = ParseUser.Query.WhereContainedIn("username", unknown_players);	
			Task<IEnumerable<ParseUser>> query_t = query.FindAsync();
			
			while (!query_t.IsCompleted)
				yield return null;

			success = !query_t.IsFaulted;
			if (success)
				results = query_t.Result;

		}

		// known_persons_ is replaced only after a successful lookup. With no unknown players,
		// nothing is queried and the list keeps its entries.
		if (success && results != null)
		{
			known_persons_.Clear();
			foreach (var user in results)
			{
				if (user == null)
					continue;
			
				string fb_id = string.Empty;
				string display_name = string.Empty;
				user.TryGetValue<string>("displayName", out display_name);
				user.TryGetValue<string>("facebookID", out fb_id);

				if (display_name == null)
					display_name = string.Empty;
				if (fb_id == null)
					fb_id = string.Empty;

				known_persons_.Add(new Friend(user.Username, fb_id, display_name));
			}
		}

		// The loader's list is adopted as is, so later DeleteChallenge and HideChallenge calls
		// edit this same list.
		challenges_ = loader.challenges_;
		last_challenge_check_ = DateTime.Now;
		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}

	public IEnumerator DownloadChallengeMetadata(ChallengeUploadDescription challenge_desc, TaskFinishCallback callback)
	{
		// Looks up the challenge object between the player and challenge_desc.challengee_ through
		// a loader built for that person, then reports once the loader stops retrying.
		StaticDbg.__LOG("DownloadChallenges");

		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		AddLeaderboardCallback(callback);

		// find out if player has a challenge object to given person
		ChallengeDownloadDescription download_desc = new ChallengeDownloadDescription(challenge_desc.challengee_);
		ChallengeDataLoader loader = new ChallengeDataLoader(download_desc);
		while (!loader.HasStarted || loader.CanRetry())
		{
			if (loader.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(loader.ExecuteDownloadChallengeMetadataAsync(challenge_desc));
		}


		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}

	public IEnumerator DeleteChallenge(string challenge_id, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("DeleteChallenge");

		if (challenges_ == null || challenges_.Count < 0)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		// The challenge must be in the cached list. An unknown ID or a missing network gives false
		// without registering the callback.
		int challenge_index = -1;
		for (int i = 0; i < challenges_.Count; ++i)
		{
			if (challenges_[i].ChallengeID == challenge_id)
			{
				challenge_index = i;
				break;
			}
		}

		if (challenge_index < 0 || Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		AddLeaderboardCallback(callback);

		ChallengeDataDeletion deleter = new ChallengeDataDeletion(challenges_[challenge_index].FullObject);
		while (!deleter.HasStarted || deleter.CanRetry())
		{
			if (deleter.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(deleter.ExecuteDeleteChallengeAsync());
		}

		// challenge_index was found before the yields, so it still points at the right entry only
		// if challenges_ was not replaced meanwhile, for example by DownloadChallenges.
		challenges_.RemoveAt(challenge_index);
		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}

	public IEnumerator HideChallenge(string challenge_id, string hide_for, TaskFinishCallback callback)
	{
		StaticDbg.__LOG("HideChallenge");

		if (challenges_ == null || challenges_.Count < 0)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		int challenge_index = -1;
		for (int i = 0; i < challenges_.Count; ++i)
		{
			if (challenges_[i].ChallengeID == challenge_id)
			{
				challenge_index = i;
				break;
			}
		}

		if (challenge_index < 0 || Application.internetReachability == NetworkReachability.NotReachable)
		{
			if (callback != null)
				callback(false);
			yield break;
		}

		AddLeaderboardCallback(callback);

		ChallengeDataDeletion deleter = new ChallengeDataDeletion(challenges_[challenge_index].FullObject);
		while (!deleter.HasStarted || deleter.CanRetry())
		{
			if (deleter.HasStarted)
				yield return new WaitForSeconds(1.0f);

			yield return StartCoroutine(deleter.ExecuteHideChallengeAsync(hide_for));
		}

		// Hiding keeps the entry but marks it invisible, and GetNotChallengedFriends and
		// GetNumWaitingChallenges skip invisible entries.
		challenges_[challenge_index].IsVisible = false;
		if (IsLeaderboardCallbackValid(callback) && callback != null)
			callback(true);
	}


	// ---- callbacks ----

	public bool IsLeaderboardCallbackValid(TaskFinishCallback callback)
	{
		// Delegate equality compares target and method, so a new delegate for the same method on
		// the same object also counts as registered.
		if (lb_callbacks_ == null)
			return false;

		for (int i = 0; i < lb_callbacks_.Count; ++i)
		{
			if (lb_callbacks_[i] == callback)
				return true;
		}

		return false;
	}
	

	/// <summary>
	/// Adding the same callback twice keeps a single entry.
	/// </summary>
	public void AddLeaderboardCallback(TaskFinishCallback callback)
	{
		if (lb_callbacks_ == null)
			return;

		for (int i = 0; i < lb_callbacks_.Count; ++i)
		{
			if (lb_callbacks_[i] == callback)
				return;
		}

		lb_callbacks_.Add(callback);
	}

	/// <summary>
	/// Removes only the first match; AddLeaderboardCallback keeps at most one match anyway.
	/// </summary>
	public void RemoveLeaderboardCallback(TaskFinishCallback callback)
	{
		if (lb_callbacks_ == null)
			return;

		for (int i = 0; i < lb_callbacks_.Count; ++i)
		{
			if (lb_callbacks_[i] == callback)
			{
				lb_callbacks_.RemoveAt(i);
				break;
			}
		}
	}


	// ---- leaderboards ----

	public bool HasWaitingUpload()
	{
		// True when a prepared upload of either kind is still in its IDLE state.
		return ((upload_ != null && upload_.CurrentState == LeaderboardDataPusher.State.IDLE)
			|| (challenge_upload_ != null && challenge_upload_.CurrentState == ChallengeDataPusher.State.IDLE));
	}

	public bool HasPendingUpload()
	{
		// Checks only the leaderboard upload; a challenge upload never counts as pending here.
		return (upload_ != null && upload_.CurrentState != LeaderboardDataPusher.State.UPLOAD_FINISHED);
	}

	public int GetFriendsRanking(int lb_id, int score)
	{
		List<LeaderboardScore> results = GetLeaderboardResults(lb_id, true);
		if (results == null)
			return 1;

		// Each friend score that is less than or equal to the given score raises the rank. With
		// friends at 100, 200 and 300, a score of 250 gives rank 3, and a score of 200 also gives
		// 3 because ties count. Without cached friend results the rank is 1.
		int rank = 1;
		for (int i = 0; i < results.Count; ++i)
		{
			if (score >= results[i].Score)
				++rank;
		}

		return rank;
	}

	/// <summary>
	/// Global results need a list; a missing list is ignored.
	/// </summary>
	public void AddGlobalLeaderboardResults(int lb_id, int num_entries, List<LeaderboardScore> results, LeaderboardScore own_result)
	{
		if (results == null)
			return;

		AddLeaderboardResults(lb_id, num_entries, results, null, own_result);
	}

	/// <summary>
	/// Friend results are kept if either the list or the own score is present.
	/// </summary>
	public void AddFriendLeaderboardResults(int lb_id, int num_entries, List<LeaderboardScore> results, LeaderboardScore own_result)
	{
		if (results == null && own_result == null)
			return;

		AddLeaderboardResults(lb_id, num_entries, null, results, own_result);
	}

	/// <summary>
	/// User results are kept only when the player's own score is present; the accompanying list
	/// goes into the friend slot.
	/// </summary>
	public void AddUserLeaderboardResults(int lb_id, int num_entries, List<LeaderboardScore> results, LeaderboardScore own_result)
	{
		if (own_result == null)
			return;

		AddLeaderboardResults(lb_id, num_entries, null, results, own_result);
	}

	public void AddLeaderboardResults(int lb_id, int num_entries, List<LeaderboardScore> global_results, List<LeaderboardScore> friend_results, LeaderboardScore own_result)
	{
		if (global_results == null && friend_results == null && own_result == null)
			return;

		// Updates the existing entry for lb_id in place; only an unknown ID adds a new
		// LeaderboardResults.
		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
			{
				results_[i].SetResults(num_entries, global_results, friend_results, own_result);
				return;
			}
		}

		results_.Add(new LeaderboardResults(lb_id, num_entries, global_results, friend_results, own_result));
	}
	
	public bool HasLeaderboardResults(int lb_id, bool friends_lb, bool check_valid_time)
	{
		// only show leaderboards with some age
		if (results_ == null)
			return false;

		// Returns at the first entry with this ID. With check_valid_time and lb_valid_time_ 15,
		// results stamped 10 minutes ago count, while results stamped 20 minutes ago do not.
		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
				return (results_[i].HasEntries(friends_lb) 
					&& (!check_valid_time || DateTime.Now.Subtract(results_[i].TimeStamp).TotalMinutes <= lb_valid_time_));
		}

		return false;
	}

	public bool HasLeaderboardUserResult(int lb_id, bool check_valid_time)
	{
		// only show leaderboards with some age
		if (results_ == null)
			return false;
		
		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
				return (results_[i].OwnResult != null && (!check_valid_time || DateTime.Now.Subtract(results_[i].TimeStamp).TotalMinutes <= lb_valid_time_));
		}
		
		return false;
	}

	public int GetNumLeaderboardEntries(int lb_id)
	{
		if (results_ == null)
			return 0;

		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
				return results_[i].NumEntries;
		}

		return 0;
	}

	public List<LeaderboardScore> GetLeaderboardResults(int lb_id, bool friends_scores)
	{
		if (results_ == null)
			return null;

		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
				return (friends_scores) ? results_[i].FriendResults : results_[i].GlobalResults;
		}

		return null;
	}

	public LeaderboardScore GetOwnLeaderboardResult(int lb_id)
	{
		if (results_ == null)
			return null;

		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
				return results_[i].OwnResult;
		}

		return null;
	}

	public void RemoveLeaderboardResults(int lb_id)
	{
		if (results_ == null)
			return;

		for (int i = 0; i < results_.Count; ++i)
		{
			if (results_[i].ID == lb_id)
			{
				results_.RemoveAt(i);
				break;
			}
		}
	}

	public void RemoveOutdatedResults()
	{
		if (results_ == null)
			return;

		try
		{
			// Walks backwards so that RemoveAt does not skip the element that moves into the freed
			// index.
			for (int i = results_.Count - 1; i >= 0; --i)
			{
				if (DateTime.Now.Subtract(results_[i].TimeStamp).TotalMinutes > lb_valid_time_)
				{
					StaticDbg.__LOG("remove lb result " + results_[i].ID);
					results_.RemoveAt(i);
				}
			}
		}
		catch (System.Exception ex)
		{
			StaticDbg.__LOG("Exception: Failed to remove outdated results " + ex.ToString());
		}
	}

	// ---- challenges ----

	public ChallengeDescription GetChallenge(string challenge_id)
	{
		// Returns the first entry with this ID, or null.
		for (int i = 0; i < challenges_.Count; ++i)
		{
			if (challenges_[i].ChallengeID == challenge_id)
				return challenges_[i];
		}

		return null;
	}

	public ChallengeDescription GetChallengeOfFriend(string friend_id)
	{
		// Returns the first challenge in which the friend is either side, whether it is visible or
		// not.
		for (int i = 0; i < challenges_.Count; ++i)
		{
			if (challenges_[i].Challenger == friend_id || challenges_[i].Challengee == friend_id)
				return challenges_[i];
		}

		return null;
	}


	// ---- rivals & notifications ----

	public void SetRivalNotificationIDs(EventSeriesGroup[] event_series)
	{
		// Rebuilds the list from scratch, flattening every group and series; series without friend
		// events are skipped.
		rival_events_.Clear();

		for (int i = 0; i < event_series.Length; ++i)
		{
			for (int j = 0; j < event_series[i].series_list_.Length; ++j)
			{
				EventConfig[] events = event_series[i].series_list_[j].GetFriendEvents();
				
				if (events == null)
					continue;
			
				for (int k = 0; k < events.Length; ++k)
					rival_events_.Add(new RivalEvent(events[k].id_, events[k].lb_id_));
			}
		}
	}

	public void CheckRivalNotifications(SaveGame savedata)
	{
		if (com_state_ < CommunityServiceState.PLAYER_LOGGED_IN)
		{
			return;
		}

	}


	// ---- community services - parse  / GP ----

	private string createPlatformID()
	{
		StaticDbg.__LOG("createPlatformID");

		// Returns empty when no platform user is authenticated, otherwise "GP_" plus the platform
		// user ID. The result serves as a CommunityID in signIntoParse and as the platformID field
		// on the Parse user.
		if (!ComponentSingleton<Platform>.Instance.IsAuthenticated())
			return string.Empty;

		string id = string.Empty;

		id = "GP_";
		id += ComponentSingleton<Platform>.Instance.GetUserID();

		StaticDbg.__LOG("createPlatformID2");
			
		return id;
	}

	public Friend GetFriendInfo(string friend_id)
	{
		// Friends are searched before known persons, so a friend's entry wins when both lists hold
		// the same CommunityID.
		for (int i = 0; i < all_friends_.Count; ++i)
			if (all_friends_[i].CommunityID == friend_id)
				return all_friends_[i];

		for (int i = 0; i < known_persons_.Count; ++i)
			if (known_persons_[i].CommunityID == friend_id)
				return known_persons_[i];

		return null;
	}

	public void AddKnownPerson(ParseUser user)
	{
		if (user == null)
			return;

		// A person already known by username is not added again; missing displayName or facebookID
		// values become empty strings.
		for (int i = 0; i < known_persons_.Count; ++i)
		{
			if (known_persons_[i].CommunityID == user.Username)
				return;
		}

		string fb_id = string.Empty;
		string display_name = string.Empty;
		user.TryGetValue<string>("displayName", out display_name);
		user.TryGetValue<string>("facebookID", out fb_id);

		if (display_name == null)
			display_name = string.Empty;
		if (fb_id == null)
			fb_id = string.Empty;
		
		known_persons_.Add(new Friend(user.Username, fb_id, display_name));
	}

	// returns usable challenge challenge object, e.g. to give friends a new jumpstart
	public ParseObject GetCurrentFriendChallenge(string friend_id)
	{
		// Returns the Parse object of the first challenge in which the friend is either side,
		// whether it is visible or not.
		for (int i = 0; i < challenges_.Count; ++i)
		{
			if (challenges_[i].Challenger == friend_id || challenges_[i].Challengee == friend_id)
				return challenges_[i].FullObject;
		}

		return null;
	}

	public List<Friend> GetNotChallengedFriends(bool from_fb)
	{
		// Only visible challenges count, so a friend whose only challenge was hidden is offered
		// again.
		bool was_challenge = false;
		List<Friend> not_challenged_friends = new List<Friend>();
		if (from_fb)
		{
			for (int i = 0; i < fb_friends_.Count; ++i)
			{
				was_challenge = false;
				for (int j = 0; j < challenges_.Count; ++j)
				{
					if (fb_friends_[i].CommunityID == challenges_[j].Challengee 
						|| fb_friends_[i].CommunityID == challenges_[j].Challenger)
					{
						if (challenges_[j].IsVisible)
						{
							was_challenge = true;
							break;
						}
					}
				}
				
				if (!was_challenge)
					not_challenged_friends.Add(fb_friends_[i]);
			}
		}
		else
		{
			for (int i = 0; i < platform_friends_.Count; ++i)
			{
				was_challenge = false;
				for (int j = 0; j < challenges_.Count; ++j)
				{
					if (platform_friends_[i].CommunityID == challenges_[j].Challengee 
						|| platform_friends_[i].CommunityID == challenges_[j].Challenger)
					{
						if (challenges_[j].IsVisible)
						{
							was_challenge = true;
							break;
						}
					}
				}
				
				if (!was_challenge)
					not_challenged_friends.Add(platform_friends_[i]);
			}
		}

		StaticDbg.__LOG("not_challenged_friends " + not_challenged_friends.Count);
		return not_challenged_friends;
	}

	public List<Friend> GetNotChallengedFriends()
	{
		// Same rule as the overload, applied to the combined friends list.
		bool was_challenge = false;
		List<Friend> not_challenged_friends = new List<Friend>();
		for (int i = 0; i < all_friends_.Count; ++i)
		{
			was_challenge = false;
			for (int j = 0; j < challenges_.Count; ++j)
			{
				if (all_friends_[i].CommunityID == challenges_[j].Challengee 
					|| all_friends_[i].CommunityID == challenges_[j].Challenger)
				{
					if (challenges_[j].IsVisible)
					{
						was_challenge = true;
						break;
					}
				}
			}
			
			if (!was_challenge)
				not_challenged_friends.Add(all_friends_[i]);
		}
		
		StaticDbg.__LOG("not_challenged_friends " + not_challenged_friends.Count);
		return not_challenged_friends;
	}

	
	public int GetNumWaitingChallenges(int days_until_rechallenge)
	{
		if (challenges_ == null)
			return 0;

		int num = 0;
		for (int i = 0; i < challenges_.Count; ++i)
		{
			if (!challenges_[i].IsVisible)
				continue;

			// A visible challenge is waiting if the other side started it, if it is inactive, or
			// if it has gone days_until_rechallenge days without an update. For example, with 3, a
			// 4-day-old active own challenge counts, while 0 turns the age test off.
			if ((!challenges_[i].OwnChallenge) || 
				(days_until_rechallenge > 0 && challenges_[i].DaysSinceLastUpdate >= days_until_rechallenge) ||
				(!challenges_[i].IsActive))
				++num;
		}

		return num;
	}

	// saves the user object, waiting a while for a save that is already in progress
	IEnumerator saveParseUser()
	{
		StaticDbg.__LOG("saveParseUser");

		// Starts with a 2-second delay, then waits up to five more 2-second rounds for another
		// save. A save still running after about 12 seconds in total makes it give up.
		yield return new WaitForSeconds(2.0f);

		// another save is already in progress, wait for it to be finished
		if (parse_save_in_progress_)
		{
			for (int i = 0; i < 5; ++i)
			{
				if (parse_save_in_progress_)
					yield return new WaitForSeconds(2.0f);
				else
					break;
			}

			// give up if still in use
			if (parse_save_in_progress_)
				yield break;
		}

		// start the save
		if (ParseUser.CurrentUser == null)
			yield break;

		Task save_t = ParseUser.CurrentUser.SaveAsync();
		if (save_t == null)
			yield break;

		// The flag is raised only after the task exists, so a failed start leaves it untouched.
		parse_save_in_progress_ = true;

		while (!save_t.IsCompleted)
			yield return null;

		parse_save_in_progress_ = false;

		if (save_t.IsFaulted)
		{
			StaticDbg.__LOG("Couldn't save playerobject. Ex: " + save_t.Exception.ToString());
			yield break;
		}
	}

	IEnumerator saveParseUserViaCloud()
	{
		StaticDbg.__LOG("saveParseUserViaCloud");

		// Sends only the fields that are present on the cached user; CurrentUser must be set when
		// this runs.
		ParseUser current_user = ParseUser.CurrentUser;

		// send the user's display name and linked ids to the Cloud code script
		Dictionary<string, object> save_params = new Dictionary<string, object>();
		if (current_user.ContainsKey("displayName")) 
			save_params["displayName"] = current_user.Get<string>("displayName");
		if (current_user.ContainsKey("platformID"))
			save_params["platformID"] = current_user.Get<string>("platformID");
		if (current_user.ContainsKey("facebookID"))
			save_params["facebookID"] = current_user.Get<string>("facebookID");
		
		Task<IDictionary<string, object>> save_t 
			= ParseCloud.CallFunctionAsync<IDictionary<string, object>>("saveUser", save_params);			
		if (save_t == null)
			yield break;

		StaticDbg.__LOG("saveParseUser2");

		// Raised for the duration of the cloud call so that saveParseUser waits instead of saving
		// at the same time.
		parse_save_in_progress_ = true;
		
		while (!save_t.IsCompleted)
			yield return null;
		
		parse_save_in_progress_ = false;
		
		if (save_t.IsFaulted)
		{
			StaticDbg.__LOG("Couldn't save playerobject. Ex: " + save_t.Exception.ToString());
			yield break;
		}

		IDictionary<string, object> result = save_t.Result;
		if (result != null)
		{
			if (result.ContainsKey("success"))
			{
				StaticDbg.__LOG("saveParseUserViaCloud success");
			}
			else if (result.ContainsKey("code"))
			{
				StaticDbg.__LOG("saveParseUserViaCloud failed with error code");
				
				object code = null;
				// The error code is expected as a boxed long, the same as in signIntoParse.
				if (result.TryGetValue("code", out code))
					StaticDbg.__LOG("error code " + (long)code);
				
				object message = null;
				if (result.TryGetValue("message", out message))
					StaticDbg.__LOG("error message " + message);
			}
			else
			{
				StaticDbg.__LOG("saveParseUserViaCloud failed without error code");
			}
		}
	}

	/// <summary>
	/// The order of these values matters, because UpdateUserStatus and CheckRivalNotifications
	/// compare states with &lt;.
	/// </summary>
	public enum CommunityServiceState
	{
		NOT_INIT,
		LOGIN_PENDING,
		PLAYER_LOGGED_IN
	}
}
