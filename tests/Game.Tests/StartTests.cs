// The start: the game is started from its first scene the way the host starts it (the host's scene
// builders, frames stepped) and reaches the first state of its state machine, for a new save and for a save
// past the tutorial.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class StartTests : EngineTests
{
	[Fact]
	public void ANewSaveStartsWithTheTutorialRace()
	{
		Scenes.BuildFirstScene();

		// Stepping stops at MAX_FRAMES; a start that never reaches a state gives null instead of
		// hanging the test.
		GameState state = Scenes.RunToFirstState(GameSteps.MAX_FRAMES);

		Assert.NotNull(state);
		Assert.Equal("RaceStart", state.name);
		Assert.Equal(Scenes.GAME_SCENE, Application.loadedLevelName);
		Assert.Equal(GameModeTypes.TUTORIAL, SingletonManager.GameScene.gamemode_.type_);
		// An exception the engine loop caught does not stop the start, so it is checked on its
		// own.
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void ASavePastTheTutorialStartsInTheMenu()
	{
		// the player has seen the career start screen; the game keeps that in its save
		GameSteps.PlayedTheTutorial();

		GameState state = GameSteps.Restart();

		Assert.NotNull(state);
		Assert.Equal("DailyChallengeState", state.name);
		Assert.NotNull(SingletonManager.MenuScene);
		Assert.True(SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN));
		Assert.Empty(EngineLoop.exceptions_);
	}
}
