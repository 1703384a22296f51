// The start of the game: the menu states that stand in the menu scene with their UI: the promotion, the main
// menu, the cup selection, the garage and the store. Each state stands on a root named as the
// state machine names it; its UI stands under the menu, hidden until the state shows it. A button sends its
// message to its state (NGUI's UIButtonMessage), as the scene wires it.
using UnityEngine;

public static partial class Scenes
{
	static void menuStates(SceneFile scene, MenuSceneBase menu)
	{
		// The menu root is the parent of every state's UI, and each state's own object is passed
		// on as the receiver of that UI's buttons.
		GameObject root = menu.gameObject;
		SharedTopMenu top = menu.top_menu_;

		PromotionState promotion = scene.Add<PromotionState>(scene.Root("PromotionState"));
		promotion.ui_ = promotionUI(scene, root, promotion.gameObject);
		promotion.topmenu_ = top;
		// The promotion state takes its offer straight from the content, as the menu does for its
		// config.
		promotion.promotion_ = content_.promotion_;

		MainMenu main = scene.Add<MainMenu>(scene.Root("MainMenu"));
		main.ui_ = mainMenuUI(scene, root, main.gameObject);
		main.top_menu_ = top;

		CupSelection cups = scene.Add<CupSelection>(scene.Root("CupSelection"));
		cups.ui_ = cupSelectionUI(scene, root, cups.gameObject);
		cups.top_menu_ = top;

		Garage garage = scene.Add<Garage>(scene.Root("Garage"));
		garage.ui_ = garageUI(scene, root, garage.gameObject);
		garage.top_menu_ = top;

		Store store = scene.Add<Store>(scene.Root("Store"));
		store.ui_ = storeUI(scene, root, store.gameObject);
		store.top_menu_ = top;

		// The car reward and the UI camera are both children of the menu root.
		menu.car_reward_ = carReward(scene, root);
		menu.ui_camera_ = scene.Child<UICamera>(root, "UICamera");
		// The info states come last because they need the MainMenu built above: infoStates sets
		// main.competition_ to the competition UI it makes.
		infoStates(scene, menu, main);
	}

	// the question whether to take a save from the cloud: the top menu's message box, its buttons set by the question
	static void cloudSyncState(SceneFile scene, SharedTopMenu top)
	{
		CloudSyncState cloud_sync = scene.Add<CloudSyncState>(scene.Root("CloudSyncState"));
		// No box of its own is made: the state shares the top menu's message box, so topMenuBoxes
		// must already have set top.message_box_.
		cloud_sync.msg_box_ = top.message_box_;
	}

	// the top menu's message boxes and tutorial, and its store buttons on the player's cash and stars
	static void topMenuBoxes(SceneFile scene, SharedTopMenu top, GameObject menu)
	{
		GameObject go = top.gameObject;
		// Each of the four boxes is built by messagebox with 3 states and 5 buttons, under its own
		// name in the top menu.
		top.message_box_ = messagebox(scene, go, "MessageBox");
		top.conversion_box_ = messagebox(scene, go, "ConversionBox");
		top.prize_reward_box_ = messagebox(scene, go, "PrizeRewardBox");
		top.login_box_ = messagebox(scene, go, "LoginBox");
		top.unlock_box_ = unlockBox(scene, go, "UnlockBox");
		// cup_atlas_ holds the single atlas found under "CupAtlas".
		top.cup_atlas_ = new UIAtlas[] { scene.Child<UIAtlas>(go, "CupAtlas") };

		top.tutorial_ui_ = scene.Child<TutorialMessageUI>(go, "Tutorial");
		// The two tutorial panels are Message0 and Message1; txts_ at index i is the "Text" label
		// under panel i, so both arrays line up by index.
		top.tutorial_ui_.tut_panels_ = new AlphaTweenedPanel[] { panel<AlphaTweenedPanel>(scene, top.tutorial_ui_.gameObject, "Message0"), panel<AlphaTweenedPanel>(scene, top.tutorial_ui_.gameObject, "Message1") };
		top.tutorial_ui_.txts_ = new UILabel[] { scene.Child<UILabel>(top.tutorial_ui_.tut_panels_[0].gameObject, "Text"), scene.Child<UILabel>(top.tutorial_ui_.tut_panels_[1].gameObject, "Text") };
		// The tutorial object is hidden until the game shows it.
		top.tutorial_ui_.gameObject.SetActive(false);

		// The cash label's parent is the "Cash" object made in currencyStatus, so that whole
		// object becomes the button, and its click sends OpenCashStore to the menu root. The stars
		// work the same way with OpenPremiumStore.
		menuButton(scene, top.currency_status_.playercash_.transform.parent.gameObject, menu, "OpenCashStore");
		menuButton(scene, top.currency_status_.playerstars_.transform.parent.gameObject, menu, "OpenPremiumStore");
	}

	// a box that shows what was unlocked
	static UnlockBox unlockBox(SceneFile scene, GameObject parent, string name)
	{
		UnlockBox box = panel<UnlockBox>(scene, parent, name);
		box.unlock_img_ = scene.Child<UISprite>(box.gameObject, "Image");
		box.header_ = scene.Child<UILabel>(box.gameObject, "Header");
		// The labels are the direct children Label0 and Label1.
		box.labels_ = uiLabels(scene, box.gameObject, "Label", 2);
		// button_msg_ holds the accept button at index 0 and the close button at index 1.
		box.button_msg_ = new UIEventTrigger[] { scene.Child<UIEventTrigger>(box.gameObject, "AcceptButton"), scene.Child<UIEventTrigger>(box.gameObject, "CloseButton") };
		return box;
	}

	// a button: its click sends the message to the receiver, with the button
	static GameObject menuButton(SceneFile scene, GameObject parent, string name, GameObject receiver, string message)
	{
		// The child is wired and then returned, so the caller can look up labels or icons under
		// the button.
		GameObject go = scene.Child(parent, name);
		menuButton(scene, go, receiver, message);
		return go;
	}

	static void menuButton(SceneFile scene, GameObject go, GameObject receiver, string message)
	{
		// This overload wires go itself, with no child made. Only target and functionName are set,
		// so the component's trigger stays at its default.
		UIButtonMessage button = scene.Add<UIButtonMessage>(go);
		button.target = receiver;
		button.functionName = message;
	}

	// labels, each under an object of its own that the game shows and hides
	static UILabel[] framedLabels(SceneFile scene, GameObject parent, string name, int count)
	{
		// Each label sits one level down. For name "Message" and count 3 the paths are
		// Message0/Label, Message1/Label and Message2/Label; a count of 0 gives an empty array.
		var labels = new UILabel[count];
		for (int i = 0; i < count; ++i)
			labels[i] = scene.Child<UILabel>(scene.Child(parent, name + i), "Label");
		return labels;
	}

	static UILabel[] uiLabels(SceneFile scene, GameObject parent, string name, int count)
	{
		// Unlike framedLabels, the labels here are direct children: "Stat" with count 4 gives
		// Stat0 to Stat3.
		var labels = new UILabel[count];
		for (int i = 0; i < count; ++i)
			labels[i] = scene.Child<UILabel>(parent, name + i);
		return labels;
	}

	static GameObject[] uiObjects(SceneFile scene, GameObject parent, string name, int count)
	{
		// This makes the same numbered naming as uiLabels but for plain objects, for example
		// State0 and State1 for count 2.
		var objects = new GameObject[count];
		for (int i = 0; i < count; ++i)
			objects[i] = scene.Child(parent, name + i);
		return objects;
	}

	// a message box: the decision, loading and standard message, with their buttons
	static Messagebox messagebox(SceneFile scene, GameObject parent, string name)
	{
		// The plain box has 3 states and 5 buttons, so it gets State0 to State2, Header0 to
		// Header2 and Button0 to Button4.
		return messagebox<Messagebox>(scene, parent, name, 3, 5);
	}

	static T messagebox<T>(SceneFile scene, GameObject parent, string name, int states, int buttons) where T : Messagebox
	{
		T box = panel<T>(scene, parent, name);
		// states_ and header_ share the same count, so header i belongs to state i. msgs_ and
		// bt_labels_ below always have 3 entries whatever the count of states.
		box.states_ = uiObjects(scene, box.gameObject, "State", states);
		box.header_ = uiLabels(scene, box.gameObject, "Header", states);
		box.msgs_ = framedLabels(scene, box.gameObject, "Message", 3);
		box.bt_labels_ = uiLabels(scene, box.gameObject, "ButtonLabel", 3);
		// The button array is sized by the buttons argument, and each slot is filled from the
		// matching child Button0, Button1 and so on.
		box.button_msg_ = new UIEventTrigger[buttons];
		for (int i = 0; i < box.button_msg_.Length; ++i)
			box.button_msg_[i] = scene.Child<UIEventTrigger>(box.gameObject, "Button" + i);
		// The sprite sits one level down, under the "Graphic" child.
		box.graphic_ = scene.Child<UISprite>(scene.Child(box.gameObject, "Graphic"), "Sprite");
		return box;
	}

	// ---- the promotion: an offer of a vehicle or of the welcome package ----

	static PromotionUI promotionUI(SceneFile scene, GameObject parent, GameObject state)
	{
		PromotionUI ui = panel<PromotionUI>(scene, parent, "PromotionUI");
		// The three package states sit under the "Packages" child rather than directly under the
		// UI.
		ui.states_ = uiObjects(scene, scene.Child(ui.gameObject, "Packages"), "State", 3);
		ui.header_ = uiLabels(scene, ui.gameObject, "Header", 2);
		// Both prices are framed labels (OldPrice0/Label and so on), unlike the bonus labels,
		// which are direct children.
		ui.old_price_ = framedLabels(scene, ui.gameObject, "OldPrice", 2);
		ui.new_price_ = framedLabels(scene, ui.gameObject, "NewPrice", 2);
		ui.cash_bonus_ = uiLabels(scene, ui.gameObject, "CashBonus", 2);
		ui.premium_bonus_ = uiLabels(scene, ui.gameObject, "PremiumBonus", 2);
		ui.price_reduction_ = scene.Child<UILabel>(scene.Child(ui.gameObject, "PriceReduction"), "Label");
		ui.xp_bonus_ = scene.Child<UILabel>(ui.gameObject, "XPBonus");
		ui.days_left_ = scene.Child<UILabel>(ui.gameObject, "DaysLeft");
		ui.vehicle_ = new UITexture[] { scene.Child<UITexture>(ui.gameObject, "Vehicle0"), scene.Child<UITexture>(ui.gameObject, "Vehicle1"), scene.Child<UITexture>(ui.gameObject, "Vehicle2") };
		ui.strikethrough_ = scene.Child<UISprite>(ui.gameObject, "Strikethrough");
		// The buy button is kept so that its "Label" child can become bt_label_.
		GameObject buy = menuButton(scene, ui.gameObject, "BuyButton", state, "OnPromotionAccepted");
		ui.bt_label_ = scene.Child<UILabel>(buy, "Label");
		menuButton(scene, ui.gameObject, "CloseButton", state, "OnPromotionClosed");
		return ui;
	}

	// ---- the main menu: a card for each series group, the competition and the menu's buttons ----

	static MainMenuUI mainMenuUI(SceneFile scene, GameObject parent, GameObject state)
	{
		// The main menu UI is a plain child rather than a panel, and it is hidden at the end of
		// this method.
		MainMenuUI ui = scene.Child<MainMenuUI>(parent, "MainMenuUI");
		PositionTweenedPanel series = panel<PositionTweenedPanel>(scene, ui.gameObject, "Series");
		PositionTweenedPanel buttons = panel<PositionTweenedPanel>(scene, ui.gameObject, "Buttons");
		// menu_tweens_ holds the series panel at index 0 and the buttons panel at index 1.
		ui.menu_tweens_ = new PositionTweenedPanel[] { series, buttons };

		// the first card; the game copies it for the other groups, named after its group
		ModeDescriptor mode = scene.Child<ModeDescriptor>(scene.Child(series.gameObject, "Modes"), "Mode");
		mode.title_name_ = scene.Child<UILabel>(mode.gameObject, "Title");
		mode.events_overview_ = scene.Child<UILabel>(mode.gameObject, "Overview");
		mode.notifications_ = scene.Child<UILabel>(scene.Child(mode.gameObject, "Notifications"), "Count");
		mode.image_ = scene.Child<UISprite>(mode.gameObject, "Image");
		mode.start_bt_ = scene.Child(mode.gameObject, "StartButton");
		// The whole mode card is the button that sends OnModeSelected; start_bt_ above is only
		// stored here and gets no message of its own.
		menuButton(scene, mode.gameObject, state, "OnModeSelected");
		ui.modes_ = new ModeDescriptor[] { mode };
		ui.enter_series_tut_marker_ = scene.Child(series.gameObject, "TutorialMarker").transform;

		GameObject competition = menuButton(scene, series.gameObject, "Competition", state, "OnCompetitionSelected");
		// The competition button gets a BoxCollider, kept in comp_collider_.
		ui.comp_collider_ = scene.Add<BoxCollider>(competition);
		ui.competition_name_ = scene.Child<UILabel>(competition, "Name");
		ui.competition_type_ = scene.Child<UILabel>(competition, "Type");
		ui.competition_image_ = scene.Child<UITexture>(competition, "Image");
		ui.competition_rank_ = scene.Child<UILabel>(scene.Child(competition, "Rank"), "Value");
		// comp_label_transform_ is the same transform as the competition name label.
		ui.comp_label_transform_ = ui.competition_name_.transform;

		menuButton(scene, buttons.gameObject, "GarageButton", state, "OnGarageSelected");
		menuButton(scene, buttons.gameObject, "LeaderboardButton", state, "OnLeaderboardSelected");
		menuButton(scene, buttons.gameObject, "OptionsButton", state, "OnOptionsSelected");
		menuButton(scene, buttons.gameObject, "TrackEditorButton", state, "OnTrackEditorSelected");
		GameObject challenges = menuButton(scene, buttons.gameObject, "ChallengeButton", state, "OnChallengeModeSelected");
		// The count of new challenges sits at ChallengeButton/New/Count.
		ui.new_challenges_ = scene.Child<UILabel>(scene.Child(challenges, "New"), "Count");

		ui.gameObject.SetActive(false);
		return ui;
	}

	// ---- the cup selection: a card for each cup of the selected group ----

	static CupSelectionUI cupSelectionUI(SceneFile scene, GameObject parent, GameObject state)
	{
		CupSelectionUI ui = panel<CupSelectionUI>(scene, parent, "CupSelectionUI");
		ui.enter_cup_tut_marker_ = scene.Child(ui.gameObject, "TutorialMarker").transform;

		// the first cup; the game copies it for the others, named after its cup
		CupDescriptor cup = scene.Child<CupDescriptor>(ui.gameObject, "Cup");
		cup.cupname_ = scene.Child<UILabel>(cup.gameObject, "Name");
		cup.cartype_ = scene.Child<UILabel>(cup.gameObject, "CarType");
		cup.events_overview_ = scene.Child<UILabel>(cup.gameObject, "Overview");
		cup.locked_desc_ = scene.Child<UILabel>(cup.gameObject, "LockedDescription");
		cup.image_ = scene.Child<UISprite>(cup.gameObject, "Image");
		cup.unlock_icon_ = scene.Child<UISprite>(cup.gameObject, "UnlockIcon");
		// The cup has two states, State0 and State1, and its start button exists only under
		// State0.
		cup.states_ = uiObjects(scene, cup.gameObject, "State", 2);
		// status_ holds the single "New" object found under "Status".
		cup.status_ = new GameObject[] { scene.Child(scene.Child(cup.gameObject, "Status"), "New") };
		menuButton(scene, cup.states_[0], "StartButton", state, "OnCupSelected");
		ui.cups_ = new CupDescriptor[] { cup };
		return ui;
	}

	// ---- the garage: a card for each vehicle with its upgrades, and the vehicle categories ----

	static GarageUI garageUI(SceneFile scene, GameObject parent, GameObject state)
	{
		GarageUI ui = scene.Child<GarageUI>(parent, "GarageUI");
		// The "Cards" panel becomes the parent of the vehicle card at the end of this method.
		ui.panel_ = scene.Child<UIPanel>(ui.gameObject, "Cards");
		ui.pi_scaler_ = scene.Child<TweenScale>(ui.gameObject, "PIScaler");
		// The scale tween starts disabled, so it does not play when the scene loads.
		ui.pi_scaler_.enabled = false;

		ui.categories_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "Categories");
		// There is one category button per series group, and the label and background arrays match
		// it by index. With 3 groups you get Category_0 to Category_2, each sending
		// OnVehicleCategorySelected; with 0 groups the arrays are empty and no button is made.
		int groups = content_.series_groups_.Length;
		ui.category_labels_ = new UILabel[groups];
		ui.category_bgs_ = new UISprite[groups];
		for (int i = 0; i < groups; ++i)
		{
			GameObject category = menuButton(scene, ui.categories_.gameObject, "Category_" + i, state, "OnVehicleCategorySelected");
			ui.category_labels_[i] = scene.Child<UILabel>(category, "Label");
			ui.category_bgs_[i] = scene.Child<UISprite>(category, "Background");
		}

		// The garage starts with only the one card built by vehicleCard.
		ui.vehicle_cards_ = new VehicleCard[] { vehicleCard(scene, ui.panel_.gameObject, state) };
		ui.gameObject.SetActive(false);
		return ui;
	}

	// the first card; the game copies it for the other vehicles, named after its slot. A locked card is
	// unlocked by a click on it; its upgrade buttons are named after their upgrade.
	static VehicleCard vehicleCard(SceneFile scene, GameObject parent, GameObject state)
	{
		VehicleCard card = scene.Child<VehicleCard>(parent, "VehicleCard_0");
		GameObject go = card.gameObject;
		// The card object itself sends OnUnlockSelected. Its continue and upgrade buttons further
		// down carry UIButtonMessage components of their own, with other messages.
		menuButton(scene, go, state, "OnUnlockSelected");

		card.vehicle_rotator_ = scene.Child(go, "Rotator").transform;
		// The vehicle slot is a child of the rotator, so it moves and turns with it.
		card.vehicle_slot_ = scene.Child(card.vehicle_rotator_.gameObject, "VehicleSlot").transform;
		card.vehicle_name_ = scene.Child<UILabel>(go, "Name");
		card.performance_index_ = scene.Child<UILabel>(go, "PerformanceIndex");
		card.level_requirement_ = scene.Child<UILabel>(go, "LevelRequirement");
		card.level_requirement_txt_ = scene.Child<UILabel>(go, "LevelRequirementText");
		card.unlock_price_ = scene.Child<UILabel>(go, "UnlockPrice");
		card.time_offer_left_ = scene.Child<UILabel>(scene.Child(go, "OfferTime"), "Label");
		card.xp_bonus_ = scene.Child<UILabel>(scene.Child(go, "XPBonus"), "Label");
		card.price_reduction_ = scene.Child<UILabel>(scene.Child(go, "PriceReduction"), "Label");
		GameObject progress = scene.Child(go, "Progress");
		// progress_bar_ holds the background at index 0 and the fill at index 1; status_ below
		// holds Locked at 0 and Unlocked at 1.
		card.progress_bar_ = new UISprite[] { scene.Child<UISprite>(progress, "Background"), scene.Child<UISprite>(progress, "Fill") };
		card.status_ = new GameObject[] { scene.Child(go, "Locked"), scene.Child(go, "Unlocked") };
		card.continue_bt_ = menuButton(scene, go, "ContinueButton", state, "OnContinueSelected");

		card.upgrade_bts_ = scene.Child(go, "Upgrades");
		card.upgrade_prices_ = new UILabel[4];
		card.upgrade_icons_ = new UISprite[4];
		// The indicators form a 4 by 5 grid, one row per button Upgrade_0 to Upgrade_3, each with
		// Indicator0 to Indicator4 as direct children of that button.
		var indicators = new UISprite[4][];
		for (int i = 0; i < 4; ++i)
		{
			GameObject upgrade = menuButton(scene, card.upgrade_bts_, "Upgrade_" + i, state, "OnUpgradeSelected");
			card.upgrade_prices_[i] = scene.Child<UILabel>(scene.Child(upgrade, "Price"), "Label");
			card.upgrade_icons_[i] = scene.Child<UISprite>(upgrade, "Icon");
			indicators[i] = new UISprite[5];
			for (int k = 0; k < indicators[i].Length; ++k)
				indicators[i][k] = scene.Child<UISprite>(upgrade, "Indicator" + k);
		}
		// The rows are spread over four fields numbered from one: row 0 goes to
		// upgrade1_indicators_ and row 3 to upgrade4_indicators_.
		card.upgrade1_indicators_ = indicators[0];
		card.upgrade2_indicators_ = indicators[1];
		card.upgrade3_indicators_ = indicators[2];
		card.upgrade4_indicators_ = indicators[3];
		return card;
	}

	// the new vehicle, shown once it is bought
	static CarRewardDescriptor carReward(SceneFile scene, GameObject parent)
	{
		CarRewardDescriptor reward = panel<CarRewardDescriptor>(scene, parent, "CarReward");
		reward.reward_name_ = scene.Child<UILabel>(reward.gameObject, "Name");
		reward.reward_performance_index_ = scene.Child<UILabel>(reward.gameObject, "PerformanceIndex");
		reward.reward_texture_ = scene.Child<UITexture>(reward.gameObject, "Picture");
		// car_series_ holds a single label, while the unlocked series label sits one level down
		// under "UnlockedSeries".
		reward.car_series_ = new UILabel[] { scene.Child<UILabel>(reward.gameObject, "Series") };
		reward.unlocked_series_ = scene.Child<UILabel>(scene.Child(reward.gameObject, "UnlockedSeries"), "Label");
		reward.continue_bt_ = scene.Child<UIEventTrigger>(reward.gameObject, "ContinueButton");
		return reward;
	}

	// ---- the store: an entry for each product; a click on an entry buys its product ----

	static StoreUI storeUI(SceneFile scene, GameObject parent, GameObject state)
	{
		StoreUI ui = panel<StoreUI>(scene, parent, "StoreUI");
		// The clip entry is built separately under "Clip", and premium_entries_ starts with one
		// entry named "Entry"; both send OnBuySelected to the store state.
		ui.premium_clip_ = storeEntry(scene, ui.gameObject, "Clip", state);
		ui.premium_entries_ = new StoreDescriptor[] { storeEntry(scene, ui.gameObject, "Entry", state) };
		// store_atlas_ holds the premium atlas at index 0 and the cash atlas at index 1.
		ui.store_atlas_ = new UIAtlas[] { scene.Child<UIAtlas>(ui.gameObject, "PremiumAtlas"), scene.Child<UIAtlas>(ui.gameObject, "CashAtlas") };
		ui.icons_ = new string[] { "STORE_PACK_1", "STORE_PACK_2", "STORE_PACK_3" };
		return ui;
	}

	static StoreDescriptor storeEntry(SceneFile scene, GameObject parent, string name, GameObject state)
	{
		StoreDescriptor entry = scene.Child<StoreDescriptor>(parent, name);
		GameObject go = entry.gameObject;
		// The entry object itself is the button, so a click on it sends OnBuySelected.
		menuButton(scene, go, state, "OnBuySelected");
		entry.name_ = scene.Child<UILabel>(go, "Name");
		entry.amount_ = scene.Child<UILabel>(scene.Child(go, "Amount"), "Label");
		entry.price_ = scene.Child<UILabel>(go, "Price");
		entry.conversion_price_ = scene.Child<UILabel>(go, "ConversionPrice");
		entry.special_offer_ = scene.Child<UILabel>(scene.Child(go, "SpecialOffer"), "Label");
		// The three package lines are framed labels under "Package", at Content0/Label to
		// Content2/Label.
		entry.welcome_package_ = framedLabels(scene, scene.Child(go, "Package"), "Content", 3);
		entry.amount_icon_ = scene.Child<UISprite>(go, "AmountIcon");
		entry.type_icon_ = scene.Child<UISprite>(go, "TypeIcon");
		entry.top_border_ = scene.Child<UISprite>(go, "TopBorder");
		entry.bottom_border_ = scene.Child<UISprite>(go, "BottomBorder");
		// button_type_ holds the two objects Button0 and Button1, which are only stored here and
		// get no message.
		entry.button_type_ = uiObjects(scene, go, "Button", 2);
		return entry;
	}
}
