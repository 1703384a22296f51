// The menus: from the start with a save past the tutorial, the player goes from the main menu to the garage,
// the options, the store and the cups through the menus' own buttons, and back each time; the state machine
// opens each menu's state with its UI and closes it again. The options connect and disconnect the player's
// accounts and open the forum.
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class MenuTests : EngineTests
{
	// a menu's button and the state it opens; back (the top menu's back button) returns to the main menu
	static void openAndGoBack(MainMenuUI main_ui, string button, string state, GameObject state_ui)
	{
		GameSteps.Press(button);
		// The message names the step that failed.
		Assert.True(GameSteps.RunUntil(() => GameSteps.StateIs(state)), state);
		// The state is entered before its UI is shown, so the UI is awaited apart from it.
		Assert.True(GameSteps.RunUntil(() => state_ui.activeInHierarchy && !main_ui.gameObject.activeInHierarchy), state + " shown");

		// Ten frames before back, so the state is not left in the frame it has opened.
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
		// The cash display in the top menu opens the store.
		openAndGoBack(main_ui, "Cash", "Store", ((Store)states.getState("Store")).ui_.gameObject);
		// The group's button is named after the group.
		openAndGoBack(main_ui, SingletonManager.MenuScene.SeriesGroups[0].GroupName, "CupSelection", ((CupSelection)states.getState("CupSelection")).ui_.gameObject);

		Assert.Empty(EngineLoop.exceptions_);
	}

	[Fact]
	public void TheOptionsConnectTheAccountsAndOpenTheForum()
	{
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		// Logged in before the options open, so their Facebook button offers to disconnect.
		SingletonManager.CommunityManager.Facebook.LogInForTest("4711");
		GameSteps.Press("OptionsButton");
		Assert.True(GameSteps.RunUntilIn("Options"));
		OptionsUI ui = ((Options)Scenes.ActiveState()).ui_;

		// Facebook, connected, is disconnected by its button; Google Play, not signed in, is tried and stays so
		Assert.Equal(Localization.Get("BT_DISCONNECT"), ui.fb_labels_[1].text);
		GameSteps.Press("FacebookButton");
		// Ten frames for the logout to show in the label.
		GameSteps.Run(10);
		Assert.False(SingletonManager.CommunityManager.Facebook.IsSessionValid());
		Assert.Equal(Localization.Get("BT_CONNECT"), ui.fb_labels_[1].text);
		GameSteps.Press("GooglePlayButton");
		GameSteps.Run(10);
		// Without a sign-in the label still offers to connect.
		Assert.Equal(Localization.Get("BT_CONNECT"), ui.gc_label_.text);

		// the forum's button asks first, then goes back to the options
		GameSteps.Press("ForumButton");
		Assert.True(GameSteps.RunUntilIn("MessagePopUpState"));
		Messagebox message = SingletonManager.MenuScene.top_menu_.message_box_;
		Assert.Equal(Localization.Get("LB_COMMUNITY_TXT"), message.msgs_[2].text);
		// button_msg_[2] answers the question and goes back.
		UICamera.Notify(message.button_msg_[2].gameObject, "OnClick", null);
		Assert.True(GameSteps.RunUntilIn("Options"));
		// The message box closes after the state has changed, so it is awaited apart from it.
		Assert.True(GameSteps.RunUntil(() => !message.gameObject.activeSelf));
		Assert.Empty(EngineLoop.exceptions_);
	}
}
