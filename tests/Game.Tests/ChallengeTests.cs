// Challenges: a player challenges another player to beat his lap on a track; the other player answers the
// challenge with a race against the ghost of that lap. Each logs in to the game's backend (the Parse
// stand-in, an in-process store) through the game's own login; a new player signs up through it.
using System.IO;
using Parse;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ChallengeTests : EngineTests
{
	const string RICO = "GP_2001";

	public ChallengeTests()
	{
		OnlineSteps.Online();
	}

	/// <summary>
	/// Each test points Application.persistentDataPath at one of these folders to act as a second
	/// device; deleting them keeps that device's save out of the next test.
	/// </summary>
	public override void Dispose()
	{
		base.Dispose();
		OnlineSteps.Offline();
		foreach (string other in new[] { data_path_ + "-rico", data_path_ + "-other" })
			if (Directory.Exists(other))
				Directory.Delete(other, true);
	}

	// the challenges button of the main menu: a player who is not logged in is logged in first
	static ChallengeMode openChallenges()
	{
		// A press while logged out only starts the login; the test waits until it is done and the
		// menu button is back, then presses again to open ChallengeMode.
		if (!SingletonManager.CommunityManager.LoggedIn)
		{
			GameSteps.Press("ChallengeButton");
			Assert.True(GameSteps.RunUntil(() => SingletonManager.CommunityManager.LoggedIn && GameObject.Find("ChallengeButton") != null));
		}
		GameSteps.Press("ChallengeButton");
		Assert.True(GameSteps.RunUntilIn("ChallengeMode"));
		return (ChallengeMode)Scenes.ActiveState();
	}

	// the player's challenges in the store
	static ParseObject[] challenges()
	{
		var query = ParseObject.GetQuery("Challenges").FindAsync();
		GameSteps.Run(1);
		return System.Linq.Enumerable.ToArray(query.Result);
	}

	[Fact]
	public void AChallengeIsSentToAnotherPlayerWhoAnswersIt()
	{
		OnlineSteps.SignUp(RICO, "Rico");
		OnlineSteps.SignUp(OnlineSteps.PLAYER, "Me");
		// Both accounts now exist in the store; logging out leaves the player to be logged in by
		// the game's own login in openChallenges.
		ParseUser.LogOut();
		RaceSteps.PlayedTheTutorial();
		OnlineSteps.JoinedOnline();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		// a new challenge to someone at random (Rico), with the first kart on its track
		openChallenges();
		GameSteps.Run(10);
		GameSteps.Press("CreateChallengeCard");
		Assert.True(GameSteps.RunUntil(() => GameObject.Find("RandomButton") != null));
		GameSteps.Press("RandomButton");
		Assert.True(GameSteps.RunUntilIn("Garage"));
		GameSteps.Press("ContinueButton");
		Assert.True(GameSteps.RunUntilIn("ChallengeMode"));
		GameSteps.Press(Content.TRACK_SCENE + "_1");
		Assert.True(GameSteps.RunUntilIn("PowerUpSelection"));
		GameSteps.Press("StartButton");
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("RaceStart")));
		Assert.Equal(GameModeTypes.TIME_CHALLENGE, SingletonManager.GameScene.gamemode_.type_);

		// the warm-up lap, then the timed lap with the thumb off the gas for a while; the challenge is sent
		RaceSteps.StartGhostIntro();
		RaceSteps.HoldGas();
		Player me = SingletonManager.PlayerManager.getMainPlayer();
		// Full gas through the warm-up lap, then 20 frames with no touch during the timed lap, so
		// this lap is slow enough for Rico's all-gas lap to beat it below.
		Assert.True(GameSteps.RunUntil(() => me.CurrentLap == 2));
		GameSteps.Run(10);
		Input.SetTouches();
		GameSteps.Run(20);
		RaceSteps.HoldGas();
		IngameUI hud = SingletonManager.GameScene.ingame_ui_;
		Assert.True(GameSteps.RunUntil(() => hud.challenge_continue_bt_.gameObject.activeInHierarchy));
		// Read before leaving the race; Rico's ghost must carry exactly this time as its target.
		float my_time = me.BestLapTime;
		UICamera.Notify(hud.challenge_continue_bt_.gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		GameSteps.Run(30);

		// Single also proves that only one challenge was stored.
		ParseObject challenge = Assert.Single(challenges());
		Assert.Equal(OnlineSteps.PLAYER, challenge.Get<string>("challenger"));
		Assert.Equal(RICO, challenge.Get<string>("challengee"));
		Assert.Equal(1, challenge.Get<int>("track"));
		Assert.True(challenge.Get<bool>("active"));
		Assert.NotEmpty(challenge.Get<ParseObject>("Ghost").Get<byte[]>("Data"));
		Assert.True(SingletonManager.SaveGame.has_created_challenge_);
		Assert.Empty(EngineLoop.exceptions_);

		// Rico's game, logged in on his device: the challenge is on his list
		EngineLoop.Reset();
		Application.persistentDataPath = data_path_ + "-rico";
		OnlineSteps.Done(ParseUser.LogInAsync(RICO, "NoPassSet"));
		// The new save is filled in by hand with Rico's id and his consent to the online service.
		SingletonManager.SaveGame.CommunityID = RICO;
		SingletonManager.SaveGame.AcceptedOnlineService = true;
		RaceSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		ChallengeMode state = openChallenges();
		// He has only this one challenge, so it is the first card.
		ChallengeCardDescriptor card = state.ui_.challenges_[0];
		Assert.True(GameSteps.RunUntil(() => card.gameObject.activeInHierarchy));
		Assert.Equal("Challenge_" + challenge.ObjectId, card.name);
		Assert.Equal("Me", card.name_.text);
		Assert.True(card.states_[1].activeSelf);

		// he answers it: his race against my ghost and my time, on the gas all the way, beats it
		GameSteps.Press("AcceptButton");
		RaceSteps.StartFromTheGarage();
		Assert.Equal(my_time, SingletonManager.GameScene.ghost_.targetscore_);
		RaceSteps.StartGhostIntro();
		RaceSteps.HoldGas();
		hud = SingletonManager.GameScene.ingame_ui_;
		Assert.True(GameSteps.RunUntil(() => hud.continue_bt_.gameObject.activeInHierarchy));
		Assert.True(SingletonManager.PlayerManager.getMainPlayer().BestLapTime < my_time);
		UICamera.Notify(hud.continue_bt_.gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("Rewards")));
		GameSteps.Run(30);

		// the challenge is over: a loss for me, its creator
		challenge = Assert.Single(challenges());
		Assert.False(challenge.Get<bool>("active"));
		// The result is counted for the creator: Rico's win is a loss for the player.
		Assert.Equal(0, challenge.Get<int>("wins"));
		Assert.Equal(1, challenge.Get<int>("losses"));

		// on from the result back to his challenges: the card of the challenge that is over challenges me again (its
		// garage opens), and deletes the challenge for him
		RaceSteps.ContinueThroughTheRewards();
		Assert.True(GameSteps.RunUntilIn("ChallengeMode"));
		card = ((ChallengeMode)Scenes.ActiveState()).ui_.challenges_[0];
		Assert.True(GameSteps.RunUntil(() => card.gameObject.activeInHierarchy && card.states_[2].activeSelf));
		GameSteps.Press("ReChallengeButton");
		Assert.True(GameSteps.RunUntilIn("Garage"));
		ChallengeUploadDescription rechallenge = SingletonManager.GameInfo.UpcomingChallenge;
		Assert.Equal(RICO, rechallenge.challenger_);
		Assert.Equal(OnlineSteps.PLAYER, rechallenge.challengee_);
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntilIn("ChallengeMode"));
		// Back from the garage, the same card is still shown in its finished state.
		Assert.True(GameSteps.RunUntil(() => card.gameObject.activeInHierarchy && card.states_[2].activeSelf));
		GameSteps.Press("DeleteButton");
		GameSteps.Run(30);
		Assert.False(card.gameObject.activeInHierarchy);
		challenge = Assert.Single(challenges());
		// Only the HIDDEN_FOR_CHALLENGEE bit of the status is checked; the challenge stays in the
		// store, so deleting hides it for Rico alone.
		Assert.Equal(ChallengeDescription.HIDDEN_FOR_CHALLENGEE, challenge.Get<int>("status") & ChallengeDescription.HIDDEN_FOR_CHALLENGEE);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void APlayerSignsUpThroughTheLoginBoxAndKeepsHisAccount()
	{
		// a player who has not joined the online service yet signs up with his Facebook id
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		OnlineSteps.SignUpWithFacebook("4711");
		// The community id is "FB_" followed by the Facebook id: 4711 gives FB_4711.
		Assert.Equal("FB_4711", SingletonManager.SaveGame.CommunityID);
		GameSteps.Run(10);
		ParseUser user = Assert.Single(users());
		Assert.Equal("FB_4711", user.Username);
		Assert.Equal("4711", user.Get<string>("facebookID"));

		// after a restart, the game logs him in to his account without the login box
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		GameSteps.Press("ChallengeButton");
		Assert.True(GameSteps.RunUntilIn("ChallengeMode"));
		Assert.Equal(user.ObjectId, ParseUser.CurrentUser.ObjectId);

		// on another device the name is taken: no second account, he is logged in to his own
		EngineLoop.Reset();
		// A second device: logged out and with no save, so the same Facebook id has to be matched
		// to the existing account.
		ParseUser.LogOut();
		Application.persistentDataPath = data_path_ + "-other";
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		OnlineSteps.SignUpWithFacebook("4711");
		Assert.Equal(user.ObjectId, Assert.Single(users()).ObjectId);
		Assert.Equal(user.ObjectId, ParseUser.CurrentUser.ObjectId);
		Assert.Empty(EngineLoop.exceptions_);
	}

	static ParseUser[] users()
	{
		var query = ParseUser.Query.FindAsync();
		GameSteps.Run(1);
		return System.Linq.Enumerable.ToArray(query.Result);
	}
}
