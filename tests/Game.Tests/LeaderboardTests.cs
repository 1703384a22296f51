// Leaderboards and challenges: the game's community code against the backend (the Parse stand-in, an
// in-process store). Other players are in the store as their games put them there, through Parse calls.
using System;
using System.IO;
using Parse;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class LeaderboardTests : IDisposable
{
	const string PLAYER = "GP_1001";

	readonly string data_path_ = Path.Combine(Path.GetTempPath(), "leaderboard-tests-" + Guid.NewGuid().ToString("N"));

	public LeaderboardTests()
	{
		EngineLoop.Reset();
		ParseObject.ResetStoreForTest();
		Application.persistentDataPath = data_path_;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Resources.root = Scenes.RESOURCES;
		Scenes.Register();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		ParseObject.ResetStoreForTest();
		Application.internetReachability = NetworkReachability.NotReachable;
		if (Directory.Exists(data_path_))
			Directory.Delete(data_path_, true);
	}

	// a player of the game: his user, as the cloud code signs him up (his community id, no password of his
	// own), with the name he shows; the sign-up logs him in
	static ParseUser signUp(string community_id, string display_name)
	{
		ParseUser user = new ParseUser { Username = community_id, Password = "NoPassSet" };
		user["displayName"] = display_name;
		Assert.True(user.SignUpAsync().IsCompletedSuccessfully);
		return user;
	}

	// the time a player's game uploaded for a cup race
	static void cupRaceTime(ParseUser user, int lb_id, int time_ms)
	{
		ParseObject score = new ParseObject("CupRace");
		score["userID"] = user.Username;
		score["userPtr"] = user;
		score["lb_" + lb_id + "_Score"] = time_ms;
		Assert.True(score.SaveAsync().IsCompletedSuccessfully);
	}

	// the player has played the tutorial and joined the online service with his community id
	static void joinedOnline()
	{
		SaveGame save = SingletonManager.SaveGame;
		save.CommunityID = PLAYER;
		save.AcceptedOnlineService = true;
		save.Username = "Me";
		GameSteps.PlayedTheTutorial();
	}

	[Fact]
	public void TheLeaderboardShowsTheRankingOfThePlayers()
	{
		cupRaceTime(signUp("GP_2001", "Rico"), 101, 61000);
		cupRaceTime(signUp("GP_2002", "Mara"), 101, 59000);
		cupRaceTime(signUp("GP_2003", "Jules"), 101, 64000);
		cupRaceTime(signUp(PLAYER, "Me"), 101, 60000);
		joinedOnline();

		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		GameSteps.Press("LeaderboardButton");
		Assert.True(GameSteps.RunUntilIn("Leaderboards"));
		GameSteps.Run(60);

		LeaderboardUI ui = ((Leaderboards)Scenes.ActiveState()).ui_;
		foreach (RankingLine line in ui.ranking_entries_)
			Console.WriteLine(line.gameObject.activeSelf + " " + line.rank_.text + " " + line.name_.text + " " + line.result_.text + " " + line.highlight_.activeSelf);
		Console.WriteLine(ui.msg_.text + " " + ui.msg_.gameObject.activeSelf);
		foreach (var e in EngineLoop.exceptions_) Console.WriteLine(e);
	}
}
