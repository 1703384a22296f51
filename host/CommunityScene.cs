// The start of the game: the menu's states of the options (the music and sound volume, the reset of the
// save), the leaderboards and the challenges, with their UI, as they stand in the menu scene. Sliders and
// buttons send their messages to their state, as the scene wires them.
using System.Collections.Generic;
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
		ui.fb_labels_ = new UILabel[2];
		for (int i = 0; i < ui.fb_labels_.Length; ++i)
			ui.fb_labels_[i] = scene.Child<UILabel>(menuButton(scene, ui.os_buttons_[i], "FacebookButton", options.gameObject, "OnToggleFBConnection"), "Label");
		ui.gc_label_ = scene.Child<UILabel>(menuButton(scene, ui.os_buttons_[1], "GooglePlayButton", options.gameObject, "OnToggleGCConnection"), "Label");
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

	// the challenges against other players: a card for each challenge and one to create a new challenge, the
	// ways to find an opponent (friends of Facebook or of the game service, or someone at random), the friends
	// to choose from and the tracks of the chosen vehicle. The cards, friends and tracks are named after what
	// they show, and the state reads that name when one is chosen.
	static void challengeModeState(SceneFile scene, GameObject parent, SharedTopMenu top)
	{
		ChallengeMode challenges = scene.Add<ChallengeMode>(scene.Root("ChallengeMode"));
		challenges.top_menu_ = top;
		GameObject state = challenges.gameObject;

		ChallengeModeUI ui = scene.Child<ChallengeModeUI>(parent, "ChallengeModeUI");
		GameObject go = ui.gameObject;
		ui.states_ = new GameObject[] { scene.Child(go, "Challenges"), scene.Child(go, "Tracks") };

		GameObject list = ui.states_[0];
		ui.scroll_view_ = scene.Child<UIScrollView>(list, "ScrollView");
		ui.create_challenge_card_ = menuButton(scene, ui.scroll_view_.gameObject, "CreateChallengeCard", state, "OnCreateChallenge");
		ui.create_rewards_ = framedLabels(scene, ui.create_challenge_card_, "Reward", 2);     // the first and the next ones
		ui.challenges_ = new List<ChallengeCardDescriptor> { challengeCard(scene, ui.scroll_view_.gameObject, challenges) };
		ui.empty_slots_ = uiObjects(scene, ui.scroll_view_.gameObject, "EmptySlot", 2);

		ui.create_challenge_selector_ = panel<AlphaTweenedPanel>(scene, go, "CreateChallenge");
		GameObject create = ui.create_challenge_selector_.gameObject;
		ui.create_challenge_objs_ = uiObjects(scene, create, "Option", 4);
		ui.fb_button_ = scene.Child<UILabel>(menuButton(scene, create, "FacebookButton", state, "OnCreateChallengeFacebook"), "Label");
		GameObject game_service = menuButton(scene, create, "GameServiceButton", state, "OnCreateChallengeGameService");
		ui.gameservice_buttons_ = new UILabel[] { scene.Child<UILabel>(game_service, "Label") };
		menuButton(scene, create, "RandomButton", state, "OnCreateChallengeRandom");

		ui.friend_selector_ = panel<AlphaTweenedPanel>(scene, go, "Friends");
		GameObject friends = ui.friend_selector_.gameObject;
		ui.select_friends_objs_ = new GameObject[]
		{
			scene.Child(friends, "FacebookIcon"),
			menuButton(scene, friends, "PreviousButton", state, "OnPreviousFriends"),
			menuButton(scene, friends, "NextButton", state, "OnNextFriends"),
		};
		menuButton(scene, friends, "InviteButton", state, "OnInviteFriends");
		FriendEntryDescriptor friend = scene.Child<FriendEntryDescriptor>(friends, "Friend");
		menuButton(scene, friend.gameObject, state, "OnFriendSelected");
		friend.name_ = scene.Child<UILabel>(friend.gameObject, "Name");
		friend.pic_ = scene.Child<UITexture>(friend.gameObject, "Picture");
		friend.default_pic_ = scene.Child(friend.gameObject, "DefaultPicture");
		ui.friends_ = new List<FriendEntryDescriptor> { friend };

		TrackDescriptor track = scene.Child<TrackDescriptor>(ui.states_[1], "Track");
		menuButton(scene, track.gameObject, state, "OnTrackSelected");
		track.name_label_ = scene.Child<UILabel>(track.gameObject, "Name");
		track.track_icon_ = scene.Child<UITexture>(track.gameObject, "Picture");
		ui.tracks_ = new TrackDescriptor[] { track };

		go.SetActive(false);
		challenges.ui_ = ui;
	}

	// a challenge: the opponent, the wins and losses, and whether to answer, challenge again or remove it. Its
	// buttons tell the state the card (the game names it after its challenge).
	static ChallengeCardDescriptor challengeCard(SceneFile scene, GameObject parent, ChallengeMode state)
	{
		ChallengeCardDescriptor card = scene.Child<ChallengeCardDescriptor>(parent, "Challenge");
		GameObject go = card.gameObject;
		card.name_ = scene.Child<UILabel>(go, "Name");
		card.wins_ = scene.Child<UILabel>(go, "Wins");
		card.losses_ = scene.Child<UILabel>(go, "Losses");
		card.reward_ = new UILabel[] { scene.Child<UILabel>(go, "Reward") };
		card.pic_ = scene.Child<UITexture>(go, "Picture");
		card.default_pic_ = scene.Child(go, "DefaultPicture");
		card.states_ = uiObjects(scene, go, "State", 3);     // own and open, to answer, over
		cardButton(scene, card.states_[0], "DeleteButton", state.OnChallengeDeleted);
		cardButton(scene, card.states_[1], "AcceptButton", state.OnChallengeAccepted);
		cardButton(scene, card.states_[2], "ReChallengeButton", state.OnReChallenge);
		cardButton(scene, card.states_[2], "DeleteButton", state.OnChallengeDeleted);
		go.SetActive(false);
		return card;
	}

	static void cardButton(SceneFile scene, GameObject card_state, string name, UIEventListener.VoidDelegate message)
	{
		scene.Child<UIEventListener>(card_state, name).onClick = button => message(button.transform.parent.parent.gameObject);
	}
}
