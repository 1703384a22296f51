// Steps of the leaderboard and challenge tests: the players in the backend (the Parse stand-in), put there
// through Parse calls as their games do, the player who has joined the online service, and the sign-up with
// Facebook through the game's login.
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using Xunit;

public static class OnlineSteps
{
	public const string PLAYER = "GP_1001";

	// The device is online and the backend is empty; nobody is logged in.
	public static void Online()
	{
		// The store is emptied for each test; nothing from an earlier test is found.
		ParseObject.ResetStoreForTest();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
	}

	public static void Offline()
	{
		ParseObject.ResetStoreForTest();
		Application.internetReachability = NetworkReachability.NotReachable;
	}

	// A Parse call of a test, done (its task completes on the next frame).
	public static void Done(Task task)
	{
		GameSteps.Run(1);
		// A task still running or faulted after one frame fails the test.
		Assert.True(task.IsCompletedSuccessfully);
	}

	// A player of the game: his user as the game's sign-up makes it (his community id, the game's password),
	// with the name he shows. The sign-up logs him in on this device.
	public static ParseUser SignUp(string community_id, string display_name)
	{
		ParseUser user = new ParseUser { Username = community_id, Password = "NoPassSet" };
		// The name that the leaderboards show.
		user["displayName"] = display_name;
		Done(user.SignUpAsync());
		return user;
	}

	// The time a player's game uploaded for the cup race of that leaderboard.
	public static void CupRaceTime(ParseUser user, int lb_id, int time_ms)
	{
		ParseObject score = new ParseObject("CupRace");
		// userID, the community id, is what a player's entries are queried by; userPtr points to
		// his user.
		score["userID"] = user.Username;
		score["userPtr"] = user;
		// The key carries the leaderboard's id: 101 gives lb_101_Score.
		score["lb_" + lb_id + "_Score"] = time_ms;
		Done(score.SaveAsync());
	}

	// From the daily challenges to the main menu, its challenges button and the login box: the player signs up with
	// Facebook. The game asks Facebook to log him in, and he does with that id before its answer; the game takes
	// his Facebook friends who play it.
	public static void SignUpWithFacebook(string facebook_id)
	{
		Assert.True(GameSteps.ToMainMenu());
		GameSteps.Press("ChallengeButton");
		Messagebox login = SingletonManager.MenuScene.top_menu_.login_box_;
		Assert.True(GameSteps.RunUntil(() => login.gameObject.activeSelf && login.states_[0].activeSelf));
		// The Facebook button is clicked first, so the game is waiting for Facebook's answer when
		// the login comes.
		UICamera.Notify(login.button_msg_[2].gameObject, "OnClick", null);
		SingletonManager.CommunityManager.Facebook.LogInForTest(facebook_id);
		// Logged in and the box closed; a login that never comes fails here after a minute.
		Assert.True(GameSteps.RunUntil(() => SingletonManager.CommunityManager.LoggedIn && !login.gameObject.activeSelf));
	}

	// The player has played the tutorial and joined the online service with his community id, as "Me".
	public static void JoinedOnline()
	{
		SaveGame save = SingletonManager.SaveGame;
		// The same id as the users signed up with PLAYER, so the player's entries are found by it.
		save.CommunityID = PLAYER;
		save.AcceptedOnlineService = true;
		save.Username = "Me";
		// Saves everything set here along with the tutorial.
		GameSteps.PlayedTheTutorial();
	}
}
