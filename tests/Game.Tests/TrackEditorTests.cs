// The track editor: from the menu the player opens the track browser, creates a track in a slot, builds it
// in the editor, saves it and finds it in the browser; then the rules the job rests on: a track that is not
// closed is not saved, nor one that crosses itself, leaving a closed track unsaved warns, auto-complete is
// offered only where it can close the track, a track slot is bought, each slot opens its own track, a saved
// track is read back for the race as it was built, and a track is shared through the game's server.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class TrackEditorTests : EngineTests
{
	/// <summary>
	/// The cash the next track slot costs.
	/// </summary>
	const int SLOT_PRICE = 5000;

	[Fact]
	public void APlayerBuildsATrackAndFindsItInTheBrowser()
	{
		TrackBrowser browser = openTrackBrowser();
		// Set before saving: the track's file and its label take the name, as name_slot.
		SingletonManager.SaveGame.Username = "Race_Fan";

		TrackEditor editor = openEditor(browser, 0);
		addSection(editor, "StartStraight");
		click(editor.onscreen_buttons_[2]);         // auto-complete
		click(editor.ui_.save_button_);
		click(editor.top_menu_.back_button_);

		string track = "Race_Fan_0";
		// Back from the editor to the same browser object, not a new one.
		Assert.Same(browser, enter<TrackBrowser>());
		Assert.True(File.Exists(Path.Combine(data_path_, "tracks", track + ".track")));
		Assert.Equal(track, browser.ui_.previews_[0].name_label_.text);
		// The slot no longer offers to create a track.
		Assert.False(browser.ui_.previews_[0].create_slot_.gameObject.activeSelf);

		// selected, it is the player's own: his name and the buttons for his tracks
		click(browser.ui_.previews_[0]);
		Assert.Equal("Race_Fan", browser.ui_.trackoverview_.username_label_.text);
		Assert.True(browser.ui_.button_states_[0].gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- saving: only a closed track is saved; leaving a closed track unsaved warns ----

	[Fact]
	public void AnOpenTrackIsNotSavedAndLeavesTheSlotEmpty()
	{
		TrackBrowser browser = openTrackBrowser();
		TrackEditor editor = openEditor(browser, 0);
		addSection(editor, "StartStraight");
		click(editor.ui_.filter_buttons_[0]);       // the straights
		addSection(editor, "Straight");

		Assert.False(editor.track_builder_.build_track_.IsClosed());
		Assert.False(editor.ui_.save_button_.gameObject.activeSelf);
		// The save button is hidden, so its message is sent directly: the save itself must refuse
		// an open track.
		editor.SendMessage("OnSaveTrack");      // as the button would
		click(editor.top_menu_.back_button_);

		Assert.Same(browser, enter<TrackBrowser>());
		Assert.False(File.Exists(Path.Combine(data_path_, "tracks", SingletonManager.SaveGame.Username + "_0.track")));
		// The slot still offers to create a track.
		Assert.True(browser.ui_.previews_[0].create_slot_.gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void LeavingAClosedUnsavedTrackWarnsAndSavesOnlyIfThePlayerAgrees(bool agree)
	{
		TrackEditor editor = openEditor(openTrackBrowser(), 0);
		addSection(editor, "StartStraight");
		click(editor.onscreen_buttons_[2]);
		// A closed but unsaved track: back warns instead of leaving.
		click(editor.top_menu_.back_button_);

		Assert.Equal("TrackEditor", Scenes.ActiveState().name);
		Assert.True(editor.ui_.warning_window_.gameObject.activeSelf);
		// Either answer leaves the editor; only Acknowledge writes the file.
		click(editor.ui_.warning_window_.Find(agree ? "AcknowledgeButton" : "DismissButton"));

		enter<DailyChallengeState>();
		Assert.NotNull(SingletonManager.MenuScene);
		Assert.Equal(agree, File.Exists(Path.Combine(data_path_, "tracks", SingletonManager.SaveGame.Username + "_0.track")));
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- placement: a section laid over another blocks the save while it is there ----

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ATrackThatCrossesItselfIsSavedOnlyOnceTheCrossingSectionIsRemoved(bool remove)
	{
		TrackEditor editor = openEditor(openTrackBrowser(), 0);
		addSection(editor, "StartStraight");
		click(editor.ui_.filter_buttons_[1]);       // the curves
		addSection(editor, "Curve180");
		addSection(editor, "Curve180");             // a second right turn, back over the start straight
		if (remove)
			click(editor.onscreen_buttons_[1]);     // the selected section: the second curve
		click(editor.onscreen_buttons_[2]);         // auto-complete

		Assert.True(editor.track_builder_.build_track_.IsClosed());
		// Closed either way; the save is offered only once the crossing curve is gone.
		Assert.Equal(remove, editor.ui_.save_button_.gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- auto-complete: offered while the sections it may add can close the track ----

	[Fact]
	public void AutoCompleteIsNotOfferedForATrackTooLongToCloseWithTheSectionsItMayAdd()
	{
		TrackEditor editor = openEditor(openTrackBrowser(), 0);
		Track track = editor.track_builder_.build_track_;

		// a straight line that needs more than 40 sections to come back: as long back and two curves
		addSection(editor, "StartStraight");
		click(editor.ui_.filter_buttons_[0]);
		// With the start, 39 sections in a line; going back takes as many again plus two curves.
		for (int i = 0; i < 38; ++i)
			addSection(editor, "Straight");
		// Counted first, so an auto-complete that added anything would show.
		int sections = track.GetComponentsInChildren<TrackSection>().Length;

		Assert.False(editor.onscreen_buttons_[2].gameObject.activeSelf);
		// Sent directly since the button is hidden; it must add nothing.
		editor.SendMessage("OnAutoCompleteTrack");      // as the button would
		GameSteps.Run(2);
		Assert.Equal(sections, track.GetComponentsInChildren<TrackSection>().Length);
		Assert.False(track.IsClosed());
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- track slots: the next one is bought for cash, those beyond it wait ----

	[Fact]
	public void TheNextTrackSlotIsBoughtForCashAndThoseBeyondItWait()
	{
		TrackBrowser browser = openTrackBrowser();
		SaveGame save = SingletonManager.SaveGame;
		int cash = save.current_cash_;
		// One slot is owned at first; slot 1 is the next to buy.
		Assert.Equal(1, save.bought_trackslots_);
		Assert.True(browser.ui_.previews_[1].buy_slot_.gameObject.activeSelf);

		// Slot 2 lies beyond the next: the click buys nothing and takes no cash.
		click(browser.ui_.previews_[2]);
		Assert.Equal(1, save.bought_trackslots_);
		Assert.Equal(cash, save.current_cash_);

		click(browser.ui_.previews_[1]);
		Assert.Equal(2, save.bought_trackslots_);
		// The cash less 5000 for the slot.
		Assert.Equal(cash - SLOT_PRICE, save.current_cash_);
		Assert.True(browser.ui_.previews_[1].create_slot_.gameObject.activeSelf);
		// Slot 2 is now the next to buy.
		Assert.True(browser.ui_.previews_[2].buy_slot_.gameObject.activeSelf);
		// Buying keeps the browser; it does not open the editor.
		Assert.Equal("TrackBrowser", Scenes.ActiveState().name);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- the race: the saved track is built again from its file, as it was built in the editor ----

	[Fact]
	public void ASavedTrackIsRacedAsItWasBuilt()
	{
		TrackBrowser browser = openTrackBrowser();
		TrackEditor editor = openEditor(browser, 0);
		addSection(editor, "StartStraight");
		click(editor.ui_.filter_buttons_[1]);       // the curves
		addSection(editor, "Curve180");
		click(editor.onscreen_buttons_[0]);         // flipped: a left turn
		click(editor.onscreen_buttons_[2]);
		// Described before saving and ordered by section index, so the race is compared with the
		// editor's track in its order, not with the file.
		string built = describe(editor.track_builder_.build_track_.GetComponentsInChildren<TrackSection>().OrderBy(s => s.GetSectionIndex()));
		click(editor.ui_.save_button_);
		click(editor.top_menu_.back_button_);
		enter<TrackBrowser>();

		click(browser.ui_.previews_[0]);
		click(browser.ui_.button_states_[0].Find("PlayButton"));

		enter<RaceStart>();
		GameSceneBase game = SingletonManager.GameScene;
		// A track from the editor is raced as a time trial.
		Assert.Equal(GameModeTypes.TIME_TRIAL, game.gamemode_.type_);
		Assert.Equal(built, describe(game.track_.track_sections_));
		Assert.NotNull(SingletonManager.PlayerManager.getMainPlayer().vehicle_.getCoreVehicleDefinition());
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- each slot: its own track in the editor, and on its own place in the browser ----

	[Fact]
	public void ATrackSavedInASlotOpensAgainThereAndAnotherSlotOpensEmpty()
	{
		TrackBrowser browser = openTrackBrowser();
		click(browser.ui_.previews_[1]);            // buys slot 1
		string built = buildAndSave(browser, 1);

		// Slot 0 was never built: it still offers to create.
		Assert.True(browser.ui_.previews_[0].create_slot_.gameObject.activeSelf);
		TrackEditor editor = openEditor(browser, 0);
		// Slot 0 opens empty, not with slot 1's track.
		Assert.Empty(editor.track_builder_.build_track_.GetComponentsInChildren<TrackSection>());
		Assert.False(editor.ui_.save_button_.gameObject.activeSelf);
		click(editor.top_menu_.back_button_);
		enter<TrackBrowser>();

		editor = openEditor(browser, 1);
		Assert.Equal(built, describe(editor.track_builder_.build_track_.GetComponentsInChildren<TrackSection>().OrderBy(s => s.GetSectionIndex())));
		Assert.True(editor.ui_.save_button_.gameObject.activeSelf);
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- sharing: an uploaded track is found under the newest tracks and raced from the server ----

	[Fact]
	public void AnUploadedTrackIsFoundUnderNewestAndRacedFromThere()
	{
		TrackBrowser browser = openTrackBrowser();
		string built = buildAndSave(browser, 0);
		click(browser.ui_.previews_[0]);
		click(browser.ui_.button_states_[0].Find("UploadButton"));
		Assert.Equal("Your track is now uploaded to the community.", browser.ui_.trackupload_.message_label_.text);
		click(browser.ui_.trackupload_.transform.Find("ContinueButton"));

		// gone from this device: the race takes the track that the server sends
		string track = SingletonManager.SaveGame.Username + "_0";
		// Deleted so the race can only take the server's copy.
		File.Delete(Path.Combine(data_path_, "tracks", track + ".track"));
		click(browser.ui_.filter_buttons_[2]);      // the newest tracks
		Assert.Equal(track, browser.ui_.previews_[0].name_label_.text);
		click(browser.ui_.previews_[0]);
		// button_states_[1] here, not [0]: the track is now found among the server's, not as the
		// player's own.
		click(browser.ui_.button_states_[1].Find("PlayButton"));

		enter<RaceStart>();
		Assert.Equal(built, describe(SingletonManager.GameScene.track_.track_sections_));
		Assert.Empty(EngineLoop.exceptions_);
	}

	// ---- the player's steps ----

	// the game from its start with a save past the tutorial, through the main menu to the track browser
	static TrackBrowser openTrackBrowser()
	{
		GameSteps.PlayedTheTutorial();
		GameSteps.Restart();
		Assert.True(GameSteps.ToMainMenu());
		GameSteps.Press("TrackEditorButton");
		return enter<TrackBrowser>();
	}

	static TrackEditor openEditor(TrackBrowser browser, int slot)
	{
		click(browser.ui_.previews_[slot]);
		return enter<TrackEditor>();
	}

	// a closed track (a start and what auto-complete adds) built and saved in that slot, back in the browser;
	// the track as built
	static string buildAndSave(TrackBrowser browser, int slot)
	{
		TrackEditor editor = openEditor(browser, slot);
		addSection(editor, "StartStraight");
		click(editor.onscreen_buttons_[2]);
		string built = describe(editor.track_builder_.build_track_.GetComponentsInChildren<TrackSection>().OrderBy(s => s.GetSectionIndex()));
		click(editor.ui_.save_button_);
		click(editor.top_menu_.back_button_);
		enter<TrackBrowser>();
		return built;
	}

	// picks a section type in the editor's list of sections that may follow the selected one
	static void addSection(TrackEditor editor, string section_type)
	{
		// The section's button sits under its type's entry, in its Holder.
		click(editor.ui_.modules_root_.Find(section_type + "/Holder/Button"));
	}

	// a press of that button as NGUI raises it, and the frames until the game has acted on it
	static void click(Component button)
	{
		UICamera.Notify(button.gameObject, "OnClick", null);
		GameSteps.Run(10);
	}

	// steps frames until the game's state machine is in the state of that type
	static T enter<T>() where T : GameState
	{
		Assert.True(GameSteps.RunUntilIn(typeof(T).Name));
		return (T)Scenes.ActiveState();
	}

	// a track's sections (type, flipped) from the start's place (the race closes the snapping gaps between the
	// others)
	static string describe(System.Collections.Generic.IEnumerable<TrackSection> sections)
	{
		// Only the first section's place is compared; the others' positions may shift when the
		// race closes gaps. First() on no sections throws.
		return string.Join(", ", sections.Select(s => s.getSectionType().name + (s.section_is_flipped_ ? " flipped" : "")))
			+ " from " + sections.First().transform.position + " " + sections.First().transform.eulerAngles;
	}
}
