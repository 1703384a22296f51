// Leaderboards: the game uploads the player's race results to its backend (the Parse stand-in, an in-process
// store) and shows the ranking of the players in its leaderboards menu. The other players are in the store as
// their games put them there, through Parse calls. The competition of the week opens from the main menu. Friends
// on Facebook race each other's ghosts in the friends' race.
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LeaderboardTests : EngineTests
{
	public LeaderboardTests()
	{
		// Runs after EngineTests' constructor: every test starts online with an empty backend.
		OnlineSteps.Online();
	}

	public override void Dispose()
	{
		// The engine is reset first, then the backend is emptied and the device set offline, so
		// the next test inherits neither.
		base.Dispose();
		OnlineSteps.Offline();
	}

	// from the main menu into the leaderboards, until the ranking has come
	static LeaderboardUI openLeaderboards()
	{
		GameSteps.Press("LeaderboardButton");
		Assert.True(GameSteps.RunUntilIn("Leaderboards"));
		LeaderboardUI ui = ((Leaderboards)Scenes.ActiveState()).ui_;
		// The wait ends once the loading message is gone or replaced, so that either a ranking or
		// another message, such as LB_NOT_CONNECTED, follows.
		Assert.True(GameSteps.RunUntil(() => !ui.msg_.gameObject.activeSelf || ui.msg_.text != "LB_COMP_LOADING_DATA"));
		return ui;
	}

	// the lines shown: rank, name and time
	static string[] ranking(LeaderboardUI ui)
	{
		// Only the active lines count: an empty ranking gives an empty array.
		return ui.ranking_entries_.Where(l => l.gameObject.activeSelf)
			.Select(l => l.rank_.text + " " + l.name_.text + " " + l.result_.text).ToArray();
	}

	[Fact]
	public void TheLeaderboardShowsTheRankingOfThePlayers()
	{
		// Times are in milliseconds on leaderboard 101; 61000 ms is shown as 1:01.000.
		OnlineSteps.CupRaceTime(OnlineSteps.SignUp("GP_2001", "Rico"), 101, 61000);
		OnlineSteps.CupRaceTime(OnlineSteps.SignUp("GP_2002", "Mara"), 101, 59000);
		OnlineSteps.CupRaceTime(OnlineSteps.SignUp("GP_2003", "Jules"), 101, 64000);
		// the player's own time; his sign-up left his session on this device: the game logs in at its start
		OnlineSteps.CupRaceTime(OnlineSteps.SignUp(OnlineSteps.PLAYER, "Me"), 101, 60000);
		OnlineSteps.JoinedOnline();

		GameSteps.Restart();
		Assert.True(SingletonManager.CommunityManager.LoggedIn);
		Assert.True(GameSteps.ToMainMenu());
		LeaderboardUI ui = openLeaderboards();

		// the first leaderboard: the first cup race's, best time first; the player's own line stands out
		Assert.Equal(new[] { "1 Mara 0:59.000", "2 Me 1:00.000", "3 Rico 1:01.000", "4 Jules 1:04.000" }, ranking(ui));
		Assert.Equal(new[] { false, true, false, false }, ui.ranking_entries_.Take(4).Select(l => l.highlight_.activeSelf));
		Assert.False(ui.msg_.gameObject.activeSelf);
		// The friends' filter; it is hidden when nobody is logged in.
		Assert.True(ui.buttons_[0].activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void OfflineThereIsNoRankingAndLoggedOutNoFriendsFilter()
	{
		OnlineSteps.CupRaceTime(OnlineSteps.SignUp("GP_2001", "Rico"), 101, 61000);
		// Only Rico's entry stays in the store, and no session is left on the device.
		ParseUser.LogOut();
		GameSteps.PlayedTheTutorial();
		Application.internetReachability = NetworkReachability.NotReachable;

		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		LeaderboardUI ui = openLeaderboards();
		Assert.Empty(ranking(ui));
		Assert.True(ui.msg_.gameObject.activeSelf);
		Assert.Equal("LB_NOT_CONNECTED", ui.msg_.text);

		// online again, but not logged in: the ranking, without the filter of friends
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("MainMenu"));
		ui = openLeaderboards();
		Assert.Equal(new[] { "1 Rico 1:01.000" }, ranking(ui));
		Assert.False(ui.buttons_[0].activeSelf);
		Assert.False(SingletonManager.CommunityManager.LoggedIn);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// the player's entries of a leaderboard in the store
	static ParseObject[] entries(string leaderboard)
	{
		// The backend's tasks complete on the next frame, so the result is read only after one
		// frame has been run.
		var query = ParseObject.GetQuery(leaderboard).WhereEqualTo("userID", OnlineSteps.PLAYER).FindAsync();
		GameSteps.Run(1);
		return query.Result.ToArray();
	}

	// from the main menu: the first cup race, raced on the gas until its rewards; the upload has time to end
	static void raceTheFirstCupRace()
	{
		Assert.True(GameSteps.ToMainMenu());
		RaceSteps.SelectEvent("STREET_1", 1);
		RaceSteps.StartIntro();
		RaceSteps.RaceOnTheGas();
		// 150 frames, five seconds, for the upload to end.
		GameSteps.Run(30 * 5);
	}

	[Fact]
	public void ARaceTimeIsUploadedToTheLeaderboard()
	{
		ParseUser me = OnlineSteps.SignUp(OnlineSteps.PLAYER, "Me");
		RaceSteps.PlayedTheTutorial();
		OnlineSteps.JoinedOnline();
		GameSteps.Restart();

		raceTheFirstCupRace();

		// the cup race's time in milliseconds, in the player's entry of the cup races; the save keeps its id
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		ParseObject entry = Assert.Single(entries("CupRace"));
		// Seconds times 1000, with the fraction cut off by the cast: 61.2345 s is stored as 61234.
		Assert.Equal((int)(main.ResultTime * 1000f), entry.Get<int>("lb_101_Score"));
		Assert.Equal(me.ObjectId, entry.Get<ParseObject>("userPtr").ObjectId);
		Assert.Equal(entry.ObjectId, SingletonManager.SaveGame.GetRaceResult(1).upload_id_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ALoggedOutPlayersRaceIsNotUploaded()
	{
		OnlineSteps.SignUp(OnlineSteps.PLAYER, "Me");
		ParseUser.LogOut();
		RaceSteps.PlayedTheTutorial();
		OnlineSteps.JoinedOnline();
		GameSteps.Restart();

		raceTheFirstCupRace();

		Assert.False(SingletonManager.CommunityManager.LoggedIn);
		Assert.True(SingletonManager.SaveGame.GetRaceResult(1).best_rank_ > 0);
		Assert.Empty(entries("CupRace"));
		// An empty id means no upload.
		Assert.Equal(string.Empty, SingletonManager.SaveGame.GetRaceResult(1).upload_id_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void AnEntryLostOnTheServerIsRetriedAsANewOne()
	{
		OnlineSteps.SignUp(OnlineSteps.PLAYER, "Me");
		RaceSteps.PlayedTheTutorial();
		OnlineSteps.JoinedOnline();

		// the save has an older, slower time of the race and the id of its entry, which the server lost
		RaceResult old = new RaceResult();
		old.SetResult(1, 4, 60f, 120f);
		SingletonManager.SaveGame.SetRaceResult(old, false);
		// An id that the store, emptied at the test's start, has never held.
		SingletonManager.SaveGame.SetRaceResultUploadID(1, "LOST", string.Empty);
		// Written before the restart, so the new game starts with the old result.
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		GameSteps.Restart();

		raceTheFirstCupRace();

		// the entry was not found; the upload was tried again and made a new entry
		Player main = SingletonManager.PlayerManager.getMainPlayer();
		// Exactly one entry: the retry made a new one.
		ParseObject entry = Assert.Single(entries("CupRace"));
		Assert.Equal((int)(main.ResultTime * 1000f), entry.Get<int>("lb_101_Score"));
		Assert.Equal(entry.ObjectId, SingletonManager.SaveGame.GetRaceResult(1).upload_id_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// the player signed up and online, past the tutorial, in the main menu
	static void toTheMainMenuSignedUp()
	{
		OnlineSteps.SignUp(OnlineSteps.PLAYER, "Me");
		RaceSteps.PlayedTheTutorial();
		OnlineSteps.JoinedOnline();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
	}

	// from the main menu, the competition's race from the garage on the gas, until the credentials box at its end
	static IngameMessageBox raceTheCompetitionToItsCredentialsBox()
	{
		GameSteps.Press("Competition");
		Assert.True(GameSteps.RunUntilIn("CompetitionState"));
		GameSteps.Press("RaceButton");
		RaceSteps.StartFromTheGarage();
		RaceSteps.StartGhostIntro();
		RaceSteps.HoldGas();
		IngameMessageBox box = SingletonManager.GameScene.msg_box_;
		// states_[3] is the credentials box; the wait is bounded by a race's frames.
		Assert.True(GameSteps.RunUntil(() => box.states_[3].activeInHierarchy, RaceSteps.RACE_FRAMES));
		return box;
	}

	[Fact]
	public void TheRunningCompetitionIsRacedAndRankedFromTheMainMenu()
	{
		toTheMainMenuSignedUp();

		// its card in the main menu opens it: its name, prizes and end; back to the main menu
		GameSteps.Press("Competition");
		Assert.True(GameSteps.RunUntilIn("CompetitionState"));
		CompetitionOverview ui = ((CompetitionState)Scenes.ActiveState()).ui_;
		Assert.Equal("Oval Cup", ui.competition_name_.text);
		Assert.Equal("TOP 10", ui.prize_descs_[0].text);
		// its leaderboard, loaded: nobody has raced it yet, the player has no rank
		Assert.True(GameSteps.RunUntil(() => ui.states_[1].activeSelf));
		Assert.Equal("-", ui.player_desc_[0].text);
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("MainMenu"));
		Assert.False(ui.gameObject.activeSelf);

		// its race starts at the garage: the best lap against the others' ghosts
		// at its end the player ticks the terms, gives his name and address, and submits them; his time goes up
		IngameMessageBox box = raceTheCompetitionToItsCredentialsBox();
		box.checkbox_.value = true;
		foreach (UILabel field in box.input_fields_)
			field.text = "Me";
		// button_msg_[5] submits; the terms and all fields are filled first.
		UICamera.Notify(box.button_msg_[5].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		// The lap is cut to whole milliseconds before it is formatted: 31.23456 s becomes 31234
		// ms, 31.234 s.
		string lap = Utils.ConvertTimeString((int)(SingletonManager.PlayerManager.getMainPlayer().BestLapTime * 1000f) / 1000f, Utils.TimeType.MIN_SEC_MS_3DIGITS);
		Assert.Equal(1, SingletonManager.SaveGame.CompetitionResult.BestRank);
		// Rank 1, since the player is the only one in the store.
		Assert.Equal(1, Assert.Single(entries(SingletonManager.GameInfo.CompetitionLBName)).Get<int>("rank"));
		RaceSteps.ContinueThroughTheRewards();
		Assert.True(GameSteps.RunUntilIn("MainMenu"));

		// its ranking button opens its leaderboard, which lists the player's lap
		GameSteps.Press("Competition");
		Assert.True(GameSteps.RunUntilIn("CompetitionState"));
		GameSteps.Press("RankingButton");
		Assert.True(GameSteps.RunUntilIn("Leaderboards"));
		LeaderboardUI ranking_ui = ((Leaderboards)Scenes.ActiveState()).ui_;
		// The ranking loads after the state is entered, so the wait is for its first line.
		Assert.True(GameSteps.RunUntil(() => ranking(ranking_ui).Length > 0));
		Assert.Equal(new[] { "1 Me " + lap }, ranking(ranking_ui));
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void APlayerWhoDeclinesToGiveTheCompetitionHisAddressGoesOnToTheRewards()
	{
		toTheMainMenuSignedUp();

		// at the end of the competition's race he closes the credentials box: the race is evaluated without them
		IngameMessageBox box = raceTheCompetitionToItsCredentialsBox();
		// button_msg_[4] closes the box without the credentials.
		UICamera.Notify(box.button_msg_[4].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		Assert.False(SingletonManager.SaveGame.CompetitionResult.SentCredentials);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// the friends' race of the street cup, from its card to the start
	static void startTheFriendsRace()
	{
		// Event 4 of the street cup is the friends' race.
		RaceSteps.SelectEvent("STREET_1", 4);
		RaceSteps.StartGhostIntro();
	}

	[Fact]
	public void FriendsRaceAgainstEachOthersGhostAndAreRankedOnItsCard()
	{
		// Anna signs up with Facebook; no friend of hers has a time: she races the friends' race alone
		SingletonManager.SaveGame.Username = "Anna";
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		OnlineSteps.SignUpWithFacebook("1001");
		startTheFriendsRace();
		Assert.Equal("LB_IG_NO_GHOST_TXT", SingletonManager.GameScene.intro_ui_.first_one_labels_[1].text);
		RaceSteps.RaceOnTheGas();
		RaceSteps.ContinueThroughTheRewards();

		// Bert, on his device, is her friend on Facebook and signs up with it: the intro shows Anna, and her ghost
		// drives her lap while he lets go of the gas for a moment
		EngineLoop.Reset();
		ParseUser.LogOut();
		// A second device: its own save in a subfolder of this test's folder, so Dispose removes
		// it too; the backend is not emptied, so Anna's time stays.
		Application.persistentDataPath = System.IO.Path.Combine(data_path_, "Bert");
		// Set after the new path, so it goes into Bert's save.
		SingletonManager.SaveGame.Username = "Bert";
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		// Added after the restart and before the sign-up, so the game finds Anna among his friends
		// when he logs in.
		SingletonManager.CommunityManager.Facebook.FBFriendIDs.Add("1001");
		SingletonManager.CommunityManager.Facebook.FBFriends.Add(new Friend(string.Empty, "1001", "Anna Berg"));
		OnlineSteps.SignUpWithFacebook("1002");
		startTheFriendsRace();
		Assert.Equal("Anna", SingletonManager.GameScene.intro_ui_.opponents_[0].name_.text);
		RaceSteps.HoldGas();
		Player me = SingletonManager.PlayerManager.getMainPlayer();
		Transform ghost = SingletonManager.PlayerManager.getPlayers()[1].vehicle_.transform;
		// The gas is held until his second lap.
		Assert.True(GameSteps.RunUntil(() => me.CurrentLap == 2, RaceSteps.RACE_FRAMES));
		Vector3 start = ghost.position;
		// No touches: the gas is let go.
		Input.SetTouches();
		GameSteps.Run(10);
		// The ghost moves on without him.
		Assert.NotEqual(start, ghost.position);
		RaceSteps.RaceOnTheGas();

		// he is second behind Anna, in his result and in the rewards' ranking of the friends
		Assert.Equal(2, SingletonManager.GameInfo.last_result_.rank_);
		RewardsRanking ranking = SingletonManager.GameScene.rewards_ui_.rank_rewards_.rankings_[RewardsLbItem.RankingTypes.FRIENDS];
		// The friends' names fill in after the rewards show; the wait is for Bert's line.
		Assert.True(GameSteps.RunUntil(() => ranking.friend_names_[1].text == "Bert"));
		Assert.Equal(new[] { "1st Anna", "2nd Bert" }, new[] { 0, 1 }.Select(i => ranking.friend_ranks_[i].text + " " + ranking.friend_names_[i].text));

		// back at the cup, the friends' card shows his second place and Anna as its leader
		RaceSteps.ContinueThroughTheRewards();
		Assert.True(GameSteps.RunUntilIn("LevelSelection"));
		// The card is named after the track scene and the event's id, here 4.
		TrackDescriptor card = GameObject.Find(Content.TRACK_SCENE + "_4").GetComponent<TrackDescriptor>();
		Assert.Equal("SILVER_BIG", card.trophy_icon_.spriteName);
		Assert.Equal("Anna", card.owner_label_.text);
		Assert.Empty(EngineLoop.exceptions_);
	}
}
