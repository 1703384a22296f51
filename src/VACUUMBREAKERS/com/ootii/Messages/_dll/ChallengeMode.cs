/*
 * Drives the challenge-mode menu state: it picks a sub-screen on entry, lets the player browse,
 * accept, re-issue or hide challenges, and creates new challenges against friends or a random
 * opponent. Downloads and the random-opponent search run as coroutines, and their callbacks check
 * the flags `checking_challenges_` and `fetching_random_opponent_`. `OnLeave` and `OnCancelAction`
 * clear those flags, so late results are dropped. Each creation path fills `upcoming_challenge_`
 * and then changes state. `OnLeave` copies `upcoming_challenge_` into `GameInfo` for the states
 * that follow.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;

public class ChallengeMode : GameState
{
	public ChallengeModeUI ui_;
	public SharedTopMenu top_menu_;

	// Data
	ChallengeModeConfig challenge_event_;

	// State
	private enum InternalState
	{
		CHALLENGE_SELECTION = 0,
		CHALLENGE_CREATION = 1,
		FRIENDS_SELECTION = 2,
		TRACK_SELECTION = 3
	}
	/// <summary>
	/// Tracks which sub-screen is shown, and `OnExecuteBack` uses it to decide where Back leads.
	/// </summary>
	InternalState state_ = InternalState.CHALLENGE_SELECTION;
	int friends_index_ = 0;
	/// <summary>
	/// Starts at -1 so that the first entry into track selection always builds the track list.
	/// After that, the list is rebuilt only when the vehicle stored in `GameInfo` changes.
	/// </summary>
	int last_vehicle_ = -1;
	bool use_fb_friends_ = false;
	/// <summary>
	/// Set while a challenge download is pending; `challengesDownloaded` ignores its result once
	/// this has been cleared.
	/// </summary>
	bool checking_challenges_ = false;
	/// <summary>
	/// Set while the random-opponent query runs; clearing it through cancel makes the coroutine
	/// stop after the query completes.
	/// </summary>
	bool fetching_random_opponent_ = false;
	/// <summary>
	/// The challenge being prepared; every creation or accept path assigns a new instance before
	/// `finalizeChallengeCreation` uses it.
	/// </summary>
	ChallengeUploadDescription upcoming_challenge_ = null;

	//****************************************
	// Actions
	//****************************************
	public ChallengeMode()
	{
	}

	//****************************************
	//
	//****************************************
	public override void OnLoad()
	{
	}

	//****************************************
	//
	//****************************************
	public override void OnEnter(Hashtable info)
	{
		MenuSceneBase menu_scene = SingletonManager.MenuScene;
		SaveGame save_game = SingletonManager.SaveGame;
		challenge_event_ = menu_scene.gameconfig_.challengemode_;

		use_fb_friends_ = false;
		checking_challenges_ = false;
		fetching_random_opponent_ = false;
		friends_index_ = 0;
		// Callers pass a "TrackNeeded" key to open directly on track selection instead of the
		// challenge list.
		state_ = info.Contains("TrackNeeded") ? InternalState.TRACK_SELECTION : InternalState.CHALLENGE_SELECTION;

		menu_scene.InitTopMenu();
		top_menu_.Show();
		top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
		top_menu_.SetBackButton("LB_CHALLENGEMODE", this);

		if(state_ == InternalState.CHALLENGE_SELECTION)
		{
			// The flag is set before the coroutine starts so that the completion callback sees it
			// as still pending.
			checking_challenges_ = true;
			ui_.SetChallengeSelection(save_game.has_created_challenge_, save_game.has_created_challenge_ ? challenge_event_.std_reward_ : challenge_event_.firsttime_reward_);

			// Show informational message and fetch challenges
			top_menu_.message_box_.InitLoadingMessage(Localization.Get("LB_CHECKING_CHALLENGES"), this);
			top_menu_.message_box_.ShowPanel(null);

			ChallengeDownloadDescription desc = new ChallengeDownloadDescription(save_game.CommunityID);
			StartCoroutine(SingletonManager.CommunityManager.DownloadChallenges(desc, challengesDownloaded));
		}
		else
		{
			// The comparison with the cached vehicle avoids destroying and rebuilding track cards
			// when the vehicle is unchanged.
			if(last_vehicle_ != SingletonManager.GameInfo.last_vehicle_)
			{
				setupTracks();
			}
			
			ui_.SetTrackSelection();
			ui_.Show();
		}
	}

	//****************************************
	//
	//****************************************
	public override void OnLeave()
	{
		// Copies the prepared challenge (null if none was set) to `GameInfo` before leaving, and
		// drops any pending download or search result.
		SingletonManager.GameInfo.UpcomingChallenge = upcoming_challenge_;

		use_fb_friends_ = false;
		checking_challenges_ = false;
		fetching_random_opponent_ = false;

		ui_.Hide();
	}

	//****************************************
	//
	//****************************************
	public override void OnOverride()
	{
		ui_.Hide();
	}

	//****************************************
	//
	//****************************************
	public override void OnResume (Hashtable info)
	{
		ui_.Show();
		top_menu_.SetBackButton("LB_CHALLENGEMODE", this);
	}

	//****************************************
	//
	//****************************************
	public override void OnUpdate ()
	{
	}

	//****************************************
	//
	//****************************************
	public override bool HasPendingTasks()
	{
		// The state reports pending work while the top-menu text box is animating.
		return top_menu_.IsTextBoxAnimActive();
	}

	//****************************************
	//
	//****************************************
	public override void OnGUIUpdate()
	{
	}

	//****************************************
	// Actions
	//****************************************
	private void OnExecuteBack()
	{
		// Back first dismisses an animating message box. From the challenge list it goes to the
		// main menu, and from any other sub-screen it returns to the challenge list.
		if(top_menu_.IsTextBoxAnimActive())
		{
			OnCancelAction();
		}
		else if(state_ == InternalState.CHALLENGE_SELECTION)
		{
			SingletonManager.GameStateManager.changeState("MainMenu");
		}
		else
		{
			state_ = InternalState.CHALLENGE_SELECTION;

			ui_.SetChallengeSelection(SingletonManager.SaveGame.has_created_challenge_, 
				SingletonManager.SaveGame.has_created_challenge_ ? challenge_event_.std_reward_ : challenge_event_.firsttime_reward_);
		}
	}

	//****************************************
	//
	//****************************************
	private void OnCancelAction()
	{
		StaticDbg.__LOG("OnCancelAction");
		top_menu_.message_box_.HidePanel(null);
		
		// During the random-opponent search, cancel brings the UI back; in any other case, such as
		// the download loading box, it leaves to the main menu.
		if(fetching_random_opponent_)
		{
			// Handle Cancel message hide during the fetch process
			fetching_random_opponent_ = false;
			ui_.Show();
		}
		else
		{
			SingletonManager.GameStateManager.changeState("MainMenu");
		}
	}

	//****************************************
	//
	//****************************************
	private void OnMessageAccepted()
	{
		StaticDbg.__LOG("OnMessageAccepted");
		top_menu_.message_box_.HidePanel(null);
		SingletonManager.GameStateManager.changeState("MainMenu");
	}

	//****************************************
	//
	//****************************************
	public void OnCreateChallenge()
	{
		state_ = InternalState.CHALLENGE_CREATION;
		// Shows the creation options with the current sign-in status of both services, so the
		// buttons can show the connect label.
		ui_.SetCreateChallengeSelection(ComponentSingleton<Platform>.Instance.IsAuthenticated(),
			SingletonManager.CommunityManager.IsConnectedToFacebook());
	}

	//****************************************
	//
	//****************************************
	public void OnCreateChallengeFacebook()
	{
		// If Facebook is not connected, it only starts the login; the player must press again
		// after `loginFBFinished` updates the button.
		if(!SingletonManager.CommunityManager.IsConnectedToFacebook())
		{
			SingletonManager.CommunityManager.LoginToFacebook(false, loginFBFinished);
			return;
		}

		state_ = InternalState.FRIENDS_SELECTION;
		use_fb_friends_ = true;
		friends_index_ = 0;
		SetFriendsList();
	}

	//****************************************
	//
	//****************************************
	public void OnCreateChallengeGameService()
	{
		// The same as the Facebook path: an unauthenticated player is only sent to authenticate,
		// and the friend list opens on a later press.
		if(!ComponentSingleton<Platform>.Instance.IsAuthenticated())
		{
			SingletonManager.CommunityManager.Authenticate(false, loginGameServiceFinished);
			return;
		}

		state_ = InternalState.FRIENDS_SELECTION;
		use_fb_friends_ = false;
		friends_index_ = 0;
		SetFriendsList();
	}

	//****************************************
	//
	//****************************************
	private void loginGameServiceFinished(bool success)
	{
		ui_.UpdateGameServiceStatus(ComponentSingleton<Platform>.Instance.IsAuthenticated());

		if(!success)
		{
			return;
		}

		SaveGame save_game = SingletonManager.SaveGame;
		// The service name replaces the username only while it still equals the literal "Player"
		// or the localized default, so a custom name is kept.
		if(save_game.Username == "Player" || save_game.Username == Localization.Get("PLAYER_NAME"))
		{
			if(ComponentSingleton<Platform>.Instance.IsAuthenticated())
			{
				// No custom name set up, so save name being found via service call
				save_game.Username = ComponentSingleton<Platform>.Instance.GetUserName();
				ComponentSingleton<ManagedSaveData>.Instance.Save();
				
				top_menu_.UpdateUsername(save_game.Username);
			}
		}

		SingletonManager.MenuScene.SyncAchievements();
	}

	//****************************************
	//
	//****************************************
	private void loginFBFinished(bool success)
	{
		StaticDbg.__LOG("loginFBFinished " + success);
		ui_.UpdateFacebookStatus(SingletonManager.CommunityManager.IsConnectedToFacebook());

		if(!success)
		{
			return;
		}

		top_menu_.UpdateUsername(SingletonManager.SaveGame.Username);
		top_menu_.status_bar_.LoadPlayerFBPicture(SingletonManager.SaveGame.FacebookID);
	}

	//****************************************
	//
	//****************************************
	private void SetFriendsList()
	{
		ui_.SetFriendSelection();
		// Lists only friends not yet challenged, from the chosen source, starting at the current
		// page offset.
		ui_.CreateFriendsList(SingletonManager.CommunityManager.GetNotChallengedFriends(use_fb_friends_), friends_index_, use_fb_friends_);
	}

	//****************************************
	//
	//****************************************
	public void OnCreateChallengeRandom()
	{
		// The search runs with the UI hidden and a cancellable loading box shown.
		upcoming_challenge_ = new ChallengeUploadDescription(true);
		fetching_random_opponent_ = true;
		
		ui_.Hide();

		// Show informational message and search for an opponent
		top_menu_.message_box_.InitLoadingMessage(Localization.Get("LB_SEARCHING_OPPONENT"), this);
		top_menu_.message_box_.ShowPanel(null);

		StartCoroutine(fetchRandomOpponent());
	}

	//****************************************
	//
	//****************************************
	private IEnumerator fetchRandomOpponent()
	{
		CommunityManager com_mgr = SingletonManager.CommunityManager;
		var query = ParseUser.Query;
		// Takes up to 50 users sorted by their `createdChallenges` field.
		query = query.OrderBy("createdChallenges");
		query = query.Limit(50);
		Task<System.Collections.Generic.IEnumerable<ParseUser>> query_t = query.FindAsync();
		
		if(query_t == null)
		{
			StaticDbg.__LOG("Aborting random fetch. Query == null");
			yield break;
		}
		else
		{
			// Waits frame by frame until the task finishes, so the main thread is not blocked.
			while(!query_t.IsCompleted) { yield return null; }

			if(query_t.IsFaulted)
			{
				if(query_t.Exception != null)
				{
					StaticDbg.__LOG("Could not fetch random opponent. Limit reached. Ex: " + query_t.Exception.ToString());
				}
				
				top_menu_.message_box_.InitStandardMessage("", Localization.Get("CONNECTION_ERROR"), true, this);
				yield break;
			}

			// The player cancelled during the query, so the results are thrown away.
			if(!fetching_random_opponent_)
			{
				yield break;
			}
			
			fetching_random_opponent_ = false;
			string current_user = SingletonManager.SaveGame.CommunityID;
			ParseUser challengee = null;
			ParseUser fallback = null;

			IEnumerable<ParseUser> results = query_t.Result;
			foreach(ParseUser user in results)
			{
				// The player's own account (matched by `CommunityID`) and null entries are never
				// chosen.
				if(user == null || user.Username == current_user) 
				{
					continue;
				}
				
				if(fallback == null)
				{
					fallback = user;
				}

				// `Range(0, 5)` returns an int from 0 to 4, so each non-friend has a 1-in-5 chance
				// of being picked. If no one is picked, the first valid user becomes the opponent.
				int rand = UnityEngine.Random.Range(0, 5);
				if(com_mgr.GetFriendInfo(user.Username) == null && rand == 1)
				{
					challengee = user;
					break;
				}
			}

			if(challengee == null)
			{
				challengee = fallback;
			}
			
			top_menu_.message_box_.ClearPanel();
			ui_.Show();
			
			// An empty or self-only result leaves the player on the challenge UI with nothing
			// created.
			if(challengee == null)
			{
				yield break;
			}

			com_mgr.AddKnownPerson(challengee);
			finalizeChallengeCreation(challengee.Username);
		}
	}

	//****************************************
	//
	//****************************************
	private void finalizeChallengeCreation(string challengee)
	{
		StaticDbg.__LOG("finalizeChallengeCreation = " + challengee);
		
		// An empty name aborts, leaving the current state unchanged.
		if(challengee == string.Empty)
		{
			return;
		}

		// Sets the local player as challenger and the given name as challengee, replacing any data
		// a caller set earlier. It then attaches this friend's current challenge object.
		upcoming_challenge_.SetChallengeData(SingletonManager.SaveGame.CommunityID, challengee);
		upcoming_challenge_.challenge_obj_ = SingletonManager.CommunityManager.GetCurrentFriendChallenge(challengee);

		Hashtable state_info = new Hashtable();
		state_info["FullSelection"] = true;
		SingletonManager.CommunityManager.RegisterPushNotifications();
		SingletonManager.GameStateManager.changeState("Garage", state_info);
	}

	//****************************************
	//
	//****************************************
	public void OnChallengeAccepted(GameObject obj)
	{
		string name = obj.name;
		if(!name.Contains("_")) 
		{
			return;
		}
		
		// Card names carry the challenge object ID after the first underscore; for example,
		// "Card_ab_1" gives "ab_1".
		string challenge_objID = name.Substring(name.IndexOf("_")+1);
		ChallengeDescription challenge = SingletonManager.CommunityManager.GetChallenge(challenge_objID);
		if(challenge == null)
		{
			return;
		}
		
		int vehicle = challenge.Vehicle;
		// Whether the challenge's vehicle is owned chooses the next state: Garage if owned,
		// otherwise PowerUpSelection.
		bool bought_vehcile = SingletonManager.SaveGame.hasBoughtVehicle(vehicle);

		TrackDescription track = SingletonManager.MenuScene.GetTrackByID(challenge.Track);
		if(track == null)
		{
			return;
		}
		
		upcoming_challenge_ = new ChallengeUploadDescription(false);
		upcoming_challenge_.SetChallengeData(challenge.Challenger, SingletonManager.SaveGame.CommunityID);
		upcoming_challenge_.challenge_obj_ = challenge.FullObject;
		
		challenge_event_.track_ = track;
		MenuSceneBase menu_scene = SingletonManager.MenuScene;
		GameInfo game = SingletonManager.GameInfo;
		menu_scene.SetVehicleSelectable(vehicle);
		game.last_vehicle_ = vehicle;
		// The challenge's track is put into the shared event config, which becomes the custom
		// track for the race.
		game.SetCustomTrack(challenge_event_, 0, bought_vehcile);
		game.SelectedSeries = menu_scene.GetEventSeriesGroupNameOfVehicle(vehicle);
		
		if(bought_vehcile)
		{
			SingletonManager.GameStateManager.changeState("Garage");
		}
		else
		{
			SingletonManager.GameStateManager.changeState("PowerUpSelection");
		}
	}

	//****************************************
	//
	//****************************************
	public void OnReChallenge(GameObject obj)
	{
		string name = obj.name;
		if(!name.Contains("_")) 
		{
			return;
		}
		
		string challenge_objID = name.Substring(name.IndexOf("_")+1);
		ChallengeDescription challenge = SingletonManager.CommunityManager.GetChallenge(challenge_objID);
		if(challenge == null)
		{
			return;
		}

		SaveGame save_game = SingletonManager.SaveGame;
		// Picks the other party: the original challenger, unless the local player was the
		// challenger, in which case the challengee.
		string challengee = save_game.CommunityID != challenge.Challenger ? challenge.Challenger : challenge.Challengee;
		
		upcoming_challenge_ = new ChallengeUploadDescription(true);
		upcoming_challenge_.SetChallengeData(save_game.CommunityID, challengee);
		upcoming_challenge_.challenge_obj_ = challenge.FullObject;
		finalizeChallengeCreation(challengee);
	}

	//****************************************
	//
	//****************************************
	public void OnChallengeDeleted(GameObject obj)
	{
		string name = obj.name;
		if(!name.Contains("_")) 
		{
			return;
		}
		
		string challenge_objID = name.Substring(name.IndexOf("_")+1);
		ui_.RemoveChallengeFromList(obj);
		// The card is removed from the UI at once, while the hide request runs in the background
		// with no callback.
		StartCoroutine(SingletonManager.CommunityManager.HideChallenge(challenge_objID, SingletonManager.SaveGame.CommunityID, null));
	}

	//****************************************
	//
	//****************************************
	public void OnFriendSelected(GameObject obj)
	{
		string username = obj.name;
		// Entry objects are named by username, and names without friend info are ignored.
		if(SingletonManager.CommunityManager.GetFriendInfo(username) == null)
		{
			return;
		}

		upcoming_challenge_ = new ChallengeUploadDescription(true);
		ChallengeDescription challenge = SingletonManager.CommunityManager.GetChallengeOfFriend(username);
		if(challenge != null)
		{
			upcoming_challenge_.SetChallengeData(SingletonManager.SaveGame.CommunityID, challenge.Challenger);
			upcoming_challenge_.challenge_obj_ = challenge.FullObject;
		}

		finalizeChallengeCreation(username);
	}

	//****************************************
	//
	//****************************************
	public void OnInviteFriends()
	{
		SingletonManager.CommunityManager.Facebook.ShowInviteFriends();
	}

	//****************************************
	//
	//****************************************
	public void OnPreviousFriends()
	{
		// Moves back one page and clamps at 0; for example, with 9 per page, 9 goes to 0 and 0
		// goes to -9 and then back to 0.
		friends_index_ -= ui_.max_friends_per_page_;
		if(friends_index_ <= 0)
		{
			friends_index_ = 0;
		}

		SetFriendsList();
	}

	//****************************************
	//
	//****************************************
	public void OnNextFriends()
	{
		// There is no upper clamp here; the UI shows the next button only while more friends
		// remain.
		friends_index_ += ui_.max_friends_per_page_;
		SetFriendsList();
	}

	//****************************************
	//
	//****************************************
	public void OnTrackSelected(GameObject track_obj)
	{
		string name = track_obj.name;
		if(!name.Contains("_")) 
		{
			return;
		}

		// The track ID is the number after the last underscore, so "Track_x_12" gives 12. A suffix
		// that is not a number makes `Convert.ToInt32` throw.
		int track_id = Convert.ToInt32(name.Substring(name.LastIndexOf("_")+1));
		MenuSceneBase menu_scene = SingletonManager.MenuScene;
		GameInfo game = SingletonManager.GameInfo;
		TrackDescription track = menu_scene.GetTrackByID(track_id);
		if(track == null)
		{
			return;
		}

		challenge_event_.track_ = track;
		game.SetCustomTrack(challenge_event_, 0, true);
		// Uses the cached `last_vehicle_` from `setupTracks`, so the series matches the vehicle
		// the track list was built for.
		game.SelectedSeries = menu_scene.GetEventSeriesGroupNameOfVehicle(last_vehicle_);
		SingletonManager.GameStateManager.changeState("PowerUpSelection");
	}

	//****************************************
	//
	//****************************************
	void setupTracks()
	{
		last_vehicle_ = SingletonManager.GameInfo.last_vehicle_;
		List<TrackDescription> tracks = SingletonManager.MenuScene.GetTracksForVehicleID(last_vehicle_);
		ui_.CreateTrackList(tracks);
	}

	//****************************************
	//
	//****************************************
	void challengesDownloaded(bool success)
	{
		// Ignores results that arrive after the state was left or the download was cancelled.
		if(!checking_challenges_)
		{
			return;
		}

		checking_challenges_ = false;

		StaticDbg.__LOG("challengesDownloaded " + success);
		if(!success)
		{
			// A failed download replaces the loading box with a connection error message.
			top_menu_.message_box_.InitStandardMessage("", Localization.Get("CONNECTION_ERROR"), true, this);
			return;
		}
		
		top_menu_.message_box_.ClearPanel();
		ui_.CreateChallengeList(SingletonManager.CommunityManager.challenges_, challenge_event_.days_until_rechallenge_);
		ui_.Show();
	}
}
