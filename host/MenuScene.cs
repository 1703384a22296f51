// The start of the game: the menu scene, as Unity loads it from its scene file. The menu with its content
// and settings, its top menu and message box, and the menu states that stand in the scene with their UI.
using UnityEngine;

public static partial class Scenes
{
	static void buildMenu()
	{
		// Every object below goes into this one scene, and Load comes only at the end, after every
		// field of the menu, the states and their UI has been set.
		var scene = new SceneFile();

		GameObject root = scene.Root("MenuScene");
		// The menu component stands on the root named MenuScene; the content pack, game config,
		// competition and menu audio come from the content_ already held by Scenes.
		MenuSceneBase menu = scene.Add<MenuSceneBase>(root);
		// The menu gets a one-element array holding the single content pack.
		menu.content_packs_ = new ContentPack[] { content_.content_pack_ };
		menu.gameconfig_ = content_.game_config_;
		menu.competition_event_ = content_.competition_;
		menu.menu_scene_audio_ = content_.menu_audio_;
		// The UI scaler is added to the same root object as the menu, not to a child.
		menu.ui_scaler_ = scene.Add<UIScaler>(root);
		// The top menu must be built before the states: menuStates, the daily challenges and the
		// calls below all read menu.top_menu_, which is still unset before this line.
		menu.top_menu_ = topMenu(scene, root);
		// This is the menu's own message box under the root; the top menu keeps separate boxes of
		// its own, made in topMenuBoxes.
		menu.msg_box_ = panel<Messagebox>(scene, root, "MessageBox");
		menuStates(scene, menu);
		eventStates(scene, menu);

		// the states with UI of their own; the others the state machine makes itself
		DailyChallengeState daily = scene.Add<DailyChallengeState>(scene.Root("DailyChallengeState"));
		// The daily challenge UI is parented under the menu root like the other state UIs, while
		// its state stands on a root of its own.
		daily.ui_ = dailyChallengeUI(scene, root);
		daily.topmenu_ = menu.top_menu_;
		optionsState(scene, root, menu.top_menu_);
		leaderboardsState(scene, root, menu.top_menu_);
		challengeModeState(scene, root, menu.top_menu_);
		// The cloud sync state reuses top.message_box_, which topMenuBoxes sets while topMenu
		// runs, so this call only works after the top menu is built.
		cloudSyncState(scene, menu.top_menu_);

		scene.Load();
	}

	// the bar over the menus: the player's status, battery and currency, the menu buttons and the back button
	static SharedTopMenu topMenu(SceneFile scene, GameObject parent)
	{
		SharedTopMenu top = scene.Child<SharedTopMenu>(parent, "TopMenu");
		GameObject go = top.gameObject;

		PlayerStatusBar status = scene.Child<PlayerStatusBar>(go, "StatusBar");
		status.name_ = scene.Child<UILabel>(status.gameObject, "Name");
		status.level_ = scene.Child<UILabel>(status.gameObject, "Level");
		status.player_pic_ = scene.Child<UITexture>(status.gameObject, "Picture");
		status.default_pic_ = scene.Child<UITexture>(status.gameObject, "DefaultPicture");
		status.bg_ = scene.Child<UISprite>(status.gameObject, "XPBar");
		status.fg_ = scene.Child<UISprite>(status.gameObject, "XPFill");
		// The status bar object itself becomes the button, and its receiver is the parent passed
		// in, the menu root, so the message goes to the components on that root rather than to a
		// state.
		menuButton(scene, status.gameObject, parent, "OnStatisticsSelected");
		top.status_bar_ = status;

		BatteryStatus battery = scene.Child<BatteryStatus>(go, "Battery");
		battery.icon_ = scene.Child<UISprite>(battery.gameObject, "Icon");
		battery.background_ = scene.Child<UISprite>(battery.gameObject, "Background");
		// bg_t_ holds two sprites, the frame at index 0 and the shadow at index 1; charges_ below
		// holds a single sprite.
		battery.bg_t_ = new UISprite[] { scene.Child<UISprite>(battery.gameObject, "Frame"), scene.Child<UISprite>(battery.gameObject, "Shadow") };
		battery.charges_ = new UISprite[] { scene.Child<UISprite>(battery.gameObject, "Charge0") };
		battery.swoosh_ = scene.Child<UISprite>(battery.gameObject, "Swoosh");
		battery.drain_label_ = scene.Child<PositionFadeText>(battery.gameObject, "DrainLabel");
		menuButton(scene, battery.gameObject, parent, "OnBatterySelected");
		top.battery_status_ = battery;

		// The "Currency" child is handed in as the parent, and currencyStatus places its "Status"
		// object under it.
		top.currency_status_ = currencyStatus(scene, scene.Child(go, "Currency"));

		GameObject buttons = scene.Child(go, "Buttons");
		top.button_transform_ = buttons.transform;
		// The objectives button also sends to the menu root; its tutorial marker, icon and labels
		// are looked up under the button itself.
		GameObject objectives = menuButton(scene, buttons, "ObjectivesButton", parent, "OnObjectivesSelected");
		top.obj_tut_marker_ = scene.Child(objectives, "TutorialMarker").transform;
		top.obj_icon_ = scene.Child<UISprite>(objectives, "Icon");
		top.obj_overview_label_ = scene.Child<UILabel>(objectives, "Overview");
		top.obj_new_label_ = scene.Child<UILabel>(scene.Child(objectives, "New"), "Count");
		// The tutorial unlock box is only a panel with no fields filled, unlike the top menu's
		// unlock_box_ built by unlockBox.
		top.tutorial_unlock_box_ = panel<UnlockBox>(scene, go, "TutorialUnlockBox");
		top.back_button_ = scene.Child<UIEventTrigger>(go, "BackButton");
		top.backbutton_name_ = scene.Child<UILabel>(scene.Child(top.back_button_.gameObject, "NameFrame"), "Name");     // the frame hides when the name is empty
		// This must run after currency_status_ is set above, because topMenuBoxes reads its cash
		// and star labels to place the store buttons.
		topMenuBoxes(scene, top, parent);

		return top;
	}

	// the player's cash and stars
	static CurrencyStatus currencyStatus(SceneFile scene, GameObject parent)
	{
		// The currency component sits on a child named "Status" of the given parent, with "Cash"
		// and "Stars" below it.
		CurrencyStatus currency = scene.Child<CurrencyStatus>(parent, "Status");
		GameObject cash = scene.Child(currency.gameObject, "Cash");
		currency.playercash_ = scene.Child<UILabel>(cash, "Amount");
		currency.cash_bg_ = scene.Child<UISprite>(cash, "Background");
		currency.cash_glow_ = scene.Child<UISprite>(cash, "Glow");
		GameObject stars = scene.Child(currency.gameObject, "Stars");
		currency.playerstars_ = scene.Child<UILabel>(stars, "Amount");
		currency.stars_bg_ = scene.Child<UISprite>(stars, "Background");
		currency.stars_glow_ = scene.Child<UISprite>(stars, "Glow");
		// the amounts grow when they change, and their glow fades
		currency.cash_scale_ = scene.Add<TweenScale>(currency.playercash_.gameObject);
		currency.stars_scale_ = scene.Add<TweenScale>(currency.playerstars_.gameObject);
		// All four tweens start disabled so none of them plays when the scene loads. Only the two
		// scale tweens are kept in fields; the two alpha tweens on the glows are added here and
		// kept in no field.
		foreach (UITweener tween in new UITweener[] { currency.cash_scale_, currency.stars_scale_, scene.Add<TweenAlpha>(currency.cash_glow_.gameObject), scene.Add<TweenAlpha>(currency.stars_glow_.gameObject) })
			tween.enabled = false;
		return currency;
	}

	// the daily challenges: a card to show one, copied for more
	static DailyChallengeUI dailyChallengeUI(SceneFile scene, GameObject parent)
	{
		DailyChallengeUI ui = panel<DailyChallengeUI>(scene, parent, "DailyChallenges");
		// The continue button is an event trigger with no UIButtonMessage, so no message is wired
		// to it here.
		ui.button_ = scene.Child<UIEventTrigger>(ui.gameObject, "ContinueButton");

		DailyChallengeCard card = panel<DailyChallengeCard>(scene, ui.gameObject, "ChallengeCard");
		card.desc_txt_ = scene.Child<UILabel>(card.gameObject, "Description");
		card.series_txt_ = scene.Child<UILabel>(card.gameObject, "Series");
		card.reward_txt_ = scene.Child<UILabel>(card.gameObject, "Reward");
		card.progress_txt_ = scene.Child<UILabel>(card.gameObject, "Progress");
		GameObject progress = scene.Child(card.gameObject, "ProgressBar");
		card.progress_bar_ = new UISprite[] { scene.Child<UISprite>(progress, "Fill") };
		// The reward stages are ordered bronze, silver, gold at indexes 0, 1 and 2.
		card.reward_stages_ = new GameObject[] { scene.Child(card.gameObject, "Bronze"), scene.Child(card.gameObject, "Silver"), scene.Child(card.gameObject, "Gold") };
		card.completed_state_ = scene.Child(card.gameObject, "Completed");
		// The UI starts with just this one card in cards_.
		ui.cards_ = new DailyChallengeCard[] { card };

		return ui;
	}
}
