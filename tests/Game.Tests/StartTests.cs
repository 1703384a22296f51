// The start: the game is started from its first scene the way the host starts it (the host's scene
// builders, frames stepped) and reaches the first state of its state machine, for a new save and for a save
// past the tutorial.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartTests : IDisposable
{
	const int MAX_FRAMES = 30 * 60;

	readonly string data_path_ = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));

	// Each test starts the game anew: the engine's objects are gone, so the game's SingletonManager finds its
	// managers destroyed and makes them again, as it does on a restart.
	public StartTests()
	{
		EngineLoop.Reset();
		Application.persistentDataPath = data_path_;
		Resources.root = Scenes.RESOURCES;
		Scenes.Register();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		if (Directory.Exists(data_path_))
			Directory.Delete(data_path_, true);
	}

	[Fact]
	public void ANewSaveStartsWithTheTutorialRace()
	{
		Scenes.BuildFirstScene();

		GameState state = Scenes.RunToFirstState(MAX_FRAMES);

		Assert.NotNull(state);
		Assert.Equal("RaceStart", state.name);
		Assert.Equal(Scenes.GAME_SCENE, Application.loadedLevelName);
		Assert.Equal(GameModeTypes.TUTORIAL, SingletonManager.GameScene.gamemode_.type_);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ASavePastTheTutorialStartsInTheMenu()
	{
		// the player has seen the career start screen; the game keeps that in its save
		SingletonManager.SaveGame.setTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN);
		ComponentSingleton<ManagedSaveData>.Instance.Save();
		EngineLoop.Reset();
		Scenes.Register();

		Scenes.BuildFirstScene();

		GameState state = Scenes.RunToFirstState(MAX_FRAMES);

		Assert.NotNull(state);
		Assert.Equal("DailyChallengeState", state.name);
		Assert.NotNull(SingletonManager.MenuScene);
		Assert.True(SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN));
		Assert.Empty(EngineLoop.exceptions_);
	}
}
