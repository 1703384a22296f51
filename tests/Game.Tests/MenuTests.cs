// The menus: from the start with a save past the tutorial, the player goes from the main menu to the garage,
// the options, the store and the cups through the menus' own buttons, and back each time; the state machine
// opens each menu's state with its UI and closes it again.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuTests : EngineTests
{
	// a menu's button and the state it opens; back (the top menu's back button) returns to the main menu
	static void openAndGoBack(MainMenuUI main_ui, string button, string state, GameObject state_ui)
	{
		GameSteps.Press(button);
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs(state)), state);
		Assert.True(GameSteps.RunUntil(() => state_ui.activeInHierarchy && !main_ui.gameObject.activeInHierarchy), state + " shown");

		GameSteps.Run(10);
		GameSteps.Press("BackButton");
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs("MainMenu")), "back from " + state);
		Assert.True(GameSteps.RunUntil(() => main_ui.gameObject.activeInHierarchy && !state_ui.activeInHierarchy), state + " closed");
	}

	[Fact]
	public void ThePlayerGoesFromTheMainMenuToEachMenuAndBack()
	{
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());

		GameStateManager states = SingletonManager.GameStateManager;
		MainMenuUI main_ui = ((MainMenu)states.ActiveState).ui_;
		openAndGoBack(main_ui, "GarageButton", "Garage", ((Garage)states.getState("Garage")).ui_.gameObject);
		openAndGoBack(main_ui, "OptionsButton", "Options", ((Options)states.getState("Options")).ui_.gameObject);
		openAndGoBack(main_ui, "Cash", "Store", ((Store)states.getState("Store")).ui_.gameObject);
		openAndGoBack(main_ui, SingletonManager.MenuScene.SeriesGroups[0].GroupName, "CupSelection", ((CupSelection)states.getState("CupSelection")).ui_.gameObject);

		Assert.Empty(EngineLoop.exceptions_);
	}
}
