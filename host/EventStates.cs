// The start of the game: the menu states on the way from a cup to its race, as they stand in the menu scene
// with their UI: the event selection (a card for each event of the cup's groups) and the power-ups before the
// start. A card or button sends its message to its state (NGUI's UIButtonMessage), as the scene wires it.
using UnityEngine;

public static partial class Scenes
{
	const int TRACK_GROUPS = 4;     // the groups of a cup that the selection shows, the friends' group the last

	static void eventStates(SceneFile scene, MenuSceneBase menu)
	{
		LevelSelection levels = scene.Add<LevelSelection>(scene.Root("LevelSelection"));
		levels.ui_ = levelSelectionUI(scene, menu.gameObject, levels.gameObject);
		levels.top_menu_ = menu.top_menu_;

		PowerUpSelection powerups = scene.Add<PowerUpSelection>(scene.Root("PowerUpSelection"));
		powerups.ui_ = powerUpUI(scene, menu.gameObject, powerups.gameObject);
		powerups.top_menu_ = menu.top_menu_;
	}

	// ---- the event selection: the groups of the cup side by side, a card for each event ----

	static LevelSelectionUI levelSelectionUI(SceneFile scene, GameObject parent, GameObject state)
	{
		LevelSelectionUI ui = scene.Child<LevelSelectionUI>(parent, "LevelSelectionUI");
		ui.panel_ = scene.Child<UIPanel>(ui.gameObject, "Groups");

		TrackGroupSelection selection = panel<TrackGroupSelection>(scene, ui.gameObject, "GroupSelection");
		selection.backgrounds_ = new UISprite[TRACK_GROUPS];
		selection.icons_ = new UISprite[TRACK_GROUPS];
		selection.labels_ = new UILabel[TRACK_GROUPS];
		selection.locked_icons_ = new Transform[TRACK_GROUPS];
		for (int i = 0; i < TRACK_GROUPS; ++i)
		{
			GameObject tab = menuButton(scene, selection.gameObject, "Group_" + i, state, "OnGroupSelected");
			selection.backgrounds_[i] = scene.Child<UISprite>(tab, "Background");
			selection.icons_[i] = scene.Child<UISprite>(tab, "Icon");
			selection.labels_[i] = scene.Child<UILabel>(tab, "Label");
			selection.locked_icons_[i] = scene.Child(tab, "Locked").transform;
		}
		selection.num_challenges_ = scene.Child<UILabel>(selection.gameObject, "Challenges");
		ui.group_selection_ = selection;

		// the first group with its first card; the game copies them for the other groups and events
		TrackGroupDescriptor group = scene.Child<TrackGroupDescriptor>(ui.panel_.gameObject, "Group");
		group.connect_bonus_ = scene.Child(scene.Child(group.gameObject, "Connect"), "Bonus");
		TrackDescriptor card = trackCard(scene, group.gameObject, state);
		group.trackdescriptors_ = new TrackDescriptor[] { card };
		ui.track_groups_ = new TrackGroupDescriptor[] { group };
		ui.track_prefab_ = card.gameObject;

		ui.gameObject.SetActive(false);
		return ui;
	}

	// an event's card: a click on it selects the event (the game names the card after it)
	static TrackDescriptor trackCard(SceneFile scene, GameObject parent, GameObject state)
	{
		GameObject go = scene.Child(parent, "TrackPrefab");
		menuButton(scene, go, state, "OnTrackSelected");
		TrackDescriptor card = scene.Add<TrackDescriptor>(go);
		card.name_label_ = scene.Child<UILabel>(go, "Name");
		card.desc_label_ = scene.Child<UILabel>(go, "Mode");
		card.rank_label_ = scene.Child<UILabel>(scene.Child(go, "Rank"), "Label");
		card.owner_label_ = scene.Child<UILabel>(go, "Owner");
		card.new_icon_ = scene.Child(scene.Child(go, "New"), "Icon").transform;
		card.decoration_ = scene.Child(go, "Decoration").transform;
		card.uppercorner_ = scene.Child(go, "UpperCorner").transform;
		card.mode_icon_ = scene.Child<UISprite>(go, "ModeIcon");
		card.trophy_icon_ = scene.Child<UISprite>(scene.Child(go, "Trophy"), "Icon");
		card.card_bg_ = scene.Child<UISprite>(go, "Background");
		card.track_icon_ = scene.Child<UITexture>(go, "TrackImage");
		card.friend_label_ = scene.Child<UILabel>(go, "FriendLabel");
		card.friendpic_ = scene.Child<UITexture>(scene.Child(go, "Friend"), "Picture");
		card.states_ = uiObjects(scene, go, "State", 2);
		return card;
	}

	// ---- the power-ups: a card for each power-up with its buy button, and the start of the race ----

	static PowerUpUI powerUpUI(SceneFile scene, GameObject parent, GameObject state)
	{
		PowerUpUI ui = scene.Child<PowerUpUI>(parent, "PowerUpUI");
		ui.poweruplist_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "PowerUps");
		ui.bottom_buttons_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "BottomButtons");
		ui.bottom_states_ = uiObjects(scene, ui.bottom_buttons_.gameObject, "State", 2);
		menuButton(scene, ui.bottom_states_[0], "StartButton", state, "OnStartSelected");
		menuButton(scene, ui.bottom_states_[1], "StartButton", state, "OnStartSelected");
		menuButton(scene, ui.bottom_states_[1], "FreeBoosterButton", state, "OnFreeBoosterSelected");
		ui.select_powerup_tut_marker_ = scene.Child(ui.gameObject, "TutorialMarker").transform;

		for (int type = 0; type < ui.powerups_.Length; ++type)
		{
			PowerUpDescriptor powerup = scene.Child<PowerUpDescriptor>(ui.poweruplist_.gameObject, "PowerUp" + type);
			GameObject go = powerup.gameObject;
			powerup.name_ = scene.Child<UILabel>(go, "Name");
			powerup.desc_ = scene.Child<UILabel>(go, "Description");
			powerup.num_loads_ = scene.Child<UILabel>(go, "Loads");
			powerup.background_ = scene.Child<UISprite>(go, "Background");
			powerup.num_left_icon_ = scene.Child<UISprite>(go, "LoadsIcon");
			powerup.powerup_icon_ = scene.Child<UISprite>(go, "Icon");
			powerup.loads_bg_ = scene.Child<UISprite>(go, "LoadsBackground");
			// the buy button, named after its power-up's type
			powerup.buy_button_ = menuButton(scene, go, type + "_Buy", state, "OnPowerUpBuy");
			powerup.price_ = scene.Child<UILabel>(powerup.buy_button_, "Price");
			powerup.price_icon_ = scene.Child<UISprite>(powerup.buy_button_, "PriceIcon");
			powerup.price_bg_ = scene.Child<UISprite>(powerup.buy_button_, "Background");
			powerup.free_label_ = scene.Child<UILabel>(powerup.buy_button_, "Free");
			ui.powerups_[type] = powerup;
		}

		ui.gameObject.SetActive(false);
		return ui;
	}
}
