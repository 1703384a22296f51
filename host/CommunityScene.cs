// The start of the game: the menu's states of the options (the music and sound volume, the reset of the save)
// and of the leaderboards, with their UI, as they stand in the menu scene. Sliders and buttons send their
// messages to their state, as the scene wires them.
using UnityEngine;

public static partial class Scenes
{
	// the volume sliders, the account buttons, the reset of the save and the credits; the box to enter a code
	static void optionsState(SceneFile scene, GameObject parent, SharedTopMenu top)
	{
		Options options = scene.Add<Options>(scene.Root("Options"));
		options.top_menu_ = top;
		options.input_box_ = messagebox(scene, parent, "CodeInputBox");

		OptionsUI ui = scene.Child<OptionsUI>(parent, "OptionsUI");
		ui.window_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "Window");
		GameObject window = ui.window_.gameObject;
		ui.header_ = scene.Child<UILabel>(window, "Header");
		ui.states_ = uiObjects(scene, window, "State", 2);
		ui.music_slider_ = scene.Child<UISlider>(ui.states_[0], "MusicSlider");
		ui.music_slider_.onChange.Add(new EventDelegate(options, "OnMusicVolumeChange"));
		ui.soundfx_slider_ = scene.Child<UISlider>(ui.states_[0], "SoundSlider");
		ui.soundfx_slider_.onChange.Add(new EventDelegate(options, "OnSoundFXVolumeChange"));
		ui.os_buttons_ = uiObjects(scene, ui.states_[0], "PlatformButtons", 2);
		ui.fb_labels_ = new UILabel[] { scene.Child<UILabel>(ui.os_buttons_[0], "FacebookLabel"), scene.Child<UILabel>(ui.os_buttons_[1], "FacebookLabel") };
		ui.gc_label_ = scene.Child<UILabel>(ui.os_buttons_[1], "GooglePlayLabel");
		ui.community_buttons_ = new GameObject[]
		{
			menuButton(scene, ui.states_[0], "ForumButton", options.gameObject, "OnCommunitySelected"),
			menuButton(scene, ui.states_[0], "SupportButton", options.gameObject, "OnSupportSelected"),
		};
		menuButton(scene, ui.states_[0], "ResetButton", options.gameObject, "OnResetSaveGame");
		menuButton(scene, ui.states_[0], "CodeButton", options.gameObject, "OnRedeemGameCode");
		menuButton(scene, ui.states_[0], "CreditsButton", options.gameObject, "OnCredits");
		ui.gameObject.SetActive(false);
		options.ui_ = ui;
	}

	// the ranking of a leaderboard: the setting it is for, a line for each of the best, the player's own line
	// below them, the filter of friends and the invitation of friends
	static void leaderboardsState(SceneFile scene, GameObject parent, SharedTopMenu top)
	{
		Leaderboards leaderboards = scene.Add<Leaderboards>(scene.Root("Leaderboards"));
		leaderboards.top_menu_ = top;
		GameObject state = leaderboards.gameObject;

		LeaderboardUI ui = panel<LeaderboardUI>(scene, parent, "LeaderboardUI");
		GameObject go = ui.gameObject;
		ui.selection_ = scene.Child(go, "Selection");
		ui.settings_filter_ = new UILabel[4];
		string[] settings = { "Series", "Cup", "Mode", "Track" };
		for (int i = 0; i < settings.Length; ++i)
		{
			GameObject setting = scene.Child(ui.selection_, settings[i]);
			ui.settings_filter_[i] = scene.Child<UILabel>(setting, "Label");
			menuButton(scene, setting, "Next", state, "On" + settings[i] + "Next");
			menuButton(scene, setting, "Prev", state, "On" + settings[i] + "Prev");
		}
		ui.lb_name_ = scene.Child<UILabel>(go, "Name");
		ui.entry_type_ = scene.Child<UILabel>(go, "EntryType");
		ui.decoration_ = scene.Child<UISprite>(go, "Decoration");
		ui.msg_ = scene.Child<UILabel>(go, "Message");
		ui.buttons_ = new GameObject[]
		{
			menuButton(scene, go, "FilterButton", state, "OnFilterPressed"),
			menuButton(scene, go, "InviteButton", state, "OnInviteFriends"),
		};
		ui.filter_lbl_ = scene.Child<UILabel>(ui.buttons_[0], "Label");

		ui.ranking_entries_ = new RankingLine[10];
		for (int i = 0; i < ui.ranking_entries_.Length; ++i)
			ui.ranking_entries_[i] = rankingLine(scene, go, "Rank" + i);
		ui.player_ = rankingLine(scene, go, "Player");
		leaderboards.ui_ = ui;
	}

	static RankingLine rankingLine(SceneFile scene, GameObject parent, string name)
	{
		RankingLine line = scene.Child<RankingLine>(parent, name);
		line.rank_ = scene.Child<UILabel>(line.gameObject, "Rank");
		line.name_ = scene.Child<UILabel>(line.gameObject, "Name");
		line.result_ = scene.Child<UILabel>(line.gameObject, "Result");
		line.pic_ = scene.Child<UITexture>(line.gameObject, "Picture");
		line.highlight_ = scene.Child(line.gameObject, "Highlight");
		line.gameObject.SetActive(false);
		return line;
	}
}
