// The start of the game: the game scene, as Unity loads it from its scene file. The race's scene object
// (held inactive until its track is loaded) with its UI camera, race UI and the rewards after the race, and the
// loading screen that loads the track of the selected event into it.
using UnityEngine;

public static partial class Scenes
{
	static void buildGameScene()
	{
		var scene = new SceneFile();

		GameObject root = scene.InactiveRoot("GameScene");
		GameSceneBase game = scene.Add<GameSceneBase>(root);
		game.gameconfig_ = content_.game_config_;
		game.ui_scaler_ = scene.Add<UIScaler>(root);

		GameObject ui_camera = scene.Child(root, "UICamera");
		scene.Add<Camera>(ui_camera);
		game.ui_camera_ = scene.Add<UICamera>(ui_camera);
		ui_camera.SetActive(false);

		game.ingame_ui_ = ingameUI(scene, root);
		game.intro_ui_ = introUI(scene, root);
		game.countdown_ui_ = countdownUI(scene, root);
		game.tutorial_ui_ = tutorialUI(scene, root);
		game.rewards_ui_ = rewardsUI(scene, root);
		game.msg_box_ = ingameMessageBox(scene, root);
		game.pause_ui_ = pauseUI(scene, root);
		game.top_menu_ui_ = topMenu(scene, root);
		game.top_menu_ui_.gameObject.SetActive(false);
		// the sign-in of the rewards' Connect shows its box over the race, without the top menu
		game.top_menu_ui_.login_box_.transform.parent = root.transform;
		game.store_ui_ = inGameStoreUI(scene, root);
		game.fps_label_ = scene.Child<UILabel>(root, "FPS");

		loader(scene, game);

		scene.Load();
	}

	// the race HUD: the mode UIs (the cup race's, the elimination's, the time trial's, the drift's), the result, buttons, counters and messages
	static IngameUI ingameUI(SceneFile scene, GameObject parent)
	{
		IngameUI ui = scene.Child<IngameUI>(parent, "IngameUI");
		GameObject go = ui.gameObject;

		ui.active_gameplay_ = scene.Child(go, "ActiveGameplay");

		LadderRaceUI ladder = modeUI<LadderRaceUI>(scene, go, "LadderRaceUI");
		GameObject progress = scene.Child(ladder.gameObject, "Progress");
		ladder.progress_bar_ = scene.Child<UISprite>(progress, "Bar");
		ladder.player_markers_ = new UISprite[] { scene.Child<UISprite>(progress, "Player0"), scene.Child<UISprite>(progress, "Player1"),
			scene.Child<UISprite>(progress, "Player2"), scene.Child<UISprite>(progress, "Player3") };
		ladder.popup_own_time_ = scene.Child<UILabel>(ladder.popup_.content_, "OwnTime");
		ladder.popup_time_diff_ = scene.Child<UILabel>(ladder.popup_.content_, "TimeDiff");

		EliminationModeUI elimination = modeUI<EliminationModeUI>(scene, go, "EliminationUI");
		elimination.background_ = scene.Child<UISprite>(elimination.gameObject, "TimeLeftBar");
		elimination.rank_label_ = scene.Child<UILabel>(elimination.gameObject, "Rank");

		// the time trial's: the lap time against the time to beat, and the popup of a lap's time
		TimeTrialUI time_trial = modeUI<TimeTrialUI>(scene, go, "TimeTrialUI");
		time_trial.player_time_ = scene.Child<UILabel>(time_trial.gameObject, "PlayerTime");
		time_trial.opponent_time_ = scene.Child<UILabel>(time_trial.gameObject, "OpponentTime");
		time_trial.popup_own_time_ = scene.Child<UILabel>(time_trial.popup_.content_, "OwnTime");
		time_trial.popup_time_diff_ = scene.Child<UILabel>(time_trial.popup_.content_, "TimeDiff");
		time_trial.playerpic_ = scene.Child<UITexture>(time_trial.gameObject, "PlayerPicture");
		time_trial.rivalspics_ = new UITexture[] { scene.Child<UITexture>(time_trial.gameObject, "RivalPicture") };

		// the drift's and the crash mode's: the points, the points of the drift (or crash) going on, its multiplier
		DriftModeUI drift = modeUI<DriftModeUI>(scene, go, "DriftModeUI");
		drift.lbl_drift_points_ = scene.Child<UILabel>(drift.gameObject, "Points");
		drift.lbl_adding_points_ = scene.Child<UILabel>(drift.gameObject, "AddingPoints");
		drift.lbl_points_multi_ = scene.Child<UILabel>(drift.gameObject, "Multiplier");
		drift.countdown_ = scene.Child<UILabel>(drift.gameObject, "Countdown");

		ui.mode_uis_ = new GameModeUI[] { ladder, elimination, time_trial, drift };

		ui.result_panel_ = panel<PositionTweenedPanel>(scene, go, "Result");
		ui.result_header_ = scene.Child<UILabel>(ui.result_panel_.gameObject, "Header");
		ui.result_desc_ = scene.Child<UILabel>(ui.result_panel_.gameObject, "Description");
		ui.result_icon_ = scene.Child<UISprite>(ui.result_panel_.gameObject, "Icon");
		ui.continue_bt_ = scene.Child<UIEventTrigger>(ui.result_panel_.gameObject, "ContinueButton");
		// after a new challenge's race: send it, or race it again
		GameObject challenge_buttons = scene.Child(ui.result_panel_.gameObject, "ChallengeButtons");
		ui.challenge_continue_bt_ = scene.Child<UIEventTrigger>(challenge_buttons, "SendButton");
		ui.challenge_restart_bt_ = scene.Child<UIEventTrigger>(challenge_buttons, "RestartButton");
		challenge_buttons.SetActive(false);

		ui.laps_left_ = panel<AlphaTweenedPanel>(scene, go, "LapsLeft");
		ui.laps_bg_ = scene.Child<UISprite>(ui.laps_left_.gameObject, "Background");
		ui.laps_label_ = scene.Child<UILabel>(ui.laps_left_.gameObject, "Label");
		ui.premium_drop_ = panel<AlphaTweenedPanel>(scene, go, "PremiumDrop");

		ui.obj_marker_ = scene.Child<ObjectMarker>(go, "PlayerMarker");
		ui.obj_marker_.world_offset_ = new Vector3(0f, 1f, 0f);
		ui.obj_marker_.description_ = scene.Child<UILabel>(ui.obj_marker_.gameObject, "Description");
		ui.obj_marker_.danger_ = scene.Child<UISprite>(ui.obj_marker_.gameObject, "Danger");
		ui.rival_picture_ = scene.Child<AttachedUIObject>(go, "RivalPicture");

		ui.camera_button_ = scene.Child(scene.Child(go, "CameraButton"), "Icon").transform;
		// the pause button pauses the race as the back key does
		GameObject pause = scene.Child(go, "PauseButton");
		menuButton(scene, pause, parent, "executePause");
		ui.pause_button_ = scene.Child(pause, "Icon").transform;
		ui.gas_button_ = inputButton(scene, go, "GasButton");
		ui.switch_button_ = inputButton(scene, go, "SwitchButton");
		ui.shield_button_ = scene.Child<PowerUpButton>(go, "ShieldButton");
		ui.shield_button_.charges_ = scene.Child<UILabel>(ui.shield_button_.gameObject, "Charges");
		ui.shield_button_.slider_ = scene.Child<UISlider>(ui.shield_button_.gameObject, "Slider");
		ui.recovery_button_ = scene.Child<AttachedUIObject>(go, "RecoveryButton");
		ui.xp_counter_ = xpCounter(scene, go);

		go.SetActive(false);
		return ui;
	}

	// a mode's HUD: the popup with the speed bar, and the performance of the last lap
	static T modeUI<T>(SceneFile scene, GameObject parent, string name) where T : GameModeUI
	{
		T ui = scene.Child<T>(parent, name);
		ui.popup_ = scene.Child<InfoPopup>(ui.gameObject, "Popup");
		ui.popup_.GetComponent<TweenPosition>().enabled = false;
		ui.popup_.content_ = scene.Child(ui.popup_.gameObject, "Content");
		ui.popup_.speedbar_ = speedBar(scene, ui.popup_.gameObject);
		ui.performance_desc_ = scene.Child<UILabel>(ui.gameObject, "Performance");
		ui.gameObject.SetActive(false);
		return ui;
	}

	// a button of the HUD that fades and grows while pressed
	static InputButton inputButton(SceneFile scene, GameObject parent, string name)
	{
		GameObject go = scene.Child(parent, name);
		scene.Add<TweenAlpha>(go).enabled = false;
		scene.Add<TweenScale>(go).enabled = false;
		InputButton button = scene.Add<InputButton>(go);
		button.sprite_ = scene.Child<UISprite>(go, "Icon");
		button.bg_ = scene.Child<UISprite>(go, "Background");
		return button;
	}

	// the XP and premium of the race, and the gains that fly to them
	static XPCounter xpCounter(SceneFile scene, GameObject parent)
	{
		XPCounter counter = scene.Child<XPCounter>(parent, "XPCounter");
		GameObject total = scene.Child(counter.gameObject, "Total");
		counter.xp_flyto_target_ = total.transform;
		counter.total_xp_ = scene.Child<UILabel>(total, "XP");
		counter.total_premium_ = scene.Child<UILabel>(counter.gameObject, "Premium");
		for (int i = 0; i < counter.active_labels_.Length; ++i)
		{
			UILabel label = scene.Child<UILabel>(counter.gameObject, "Gain" + i);
			counter.active_labels_[i] = label;
			counter.alpha_[i] = scene.Add<TweenAlpha>(label.gameObject);
			counter.alpha_[i].from = 1f;
			counter.alpha_[i].to = 0f;
			counter.mover_[i] = scene.Add<TweenPosition>(label.gameObject);
			counter.alpha_[i].enabled = counter.mover_[i].enabled = false;
			label.gameObject.SetActive(false);
		}
		return counter;
	}

	// the speed segments and the marker of the highest safe speed
	static SpeedBar speedBar(SceneFile scene, GameObject parent)
	{
		SpeedBar bar = scene.Child<SpeedBar>(parent, "SpeedBar");
		bar.speed_segments_ = new UISprite[10];
		for (int i = 0; i < bar.speed_segments_.Length; ++i)
			bar.speed_segments_[i] = scene.Child<UISprite>(bar.gameObject, "Segment" + i);
		bar.max_allowed_marker_ = scene.Child(bar.gameObject, "MaxAllowed").transform;
		return bar;
	}

	// the race's title and the button that starts the intro
	static IntroUI introUI(SceneFile scene, GameObject parent)
	{
		IntroUI ui = scene.Child<IntroUI>(parent, "IntroUI");
		ui.opener_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "Opener");
		ui.tutorial_opener_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "TutorialOpener");
		ui.button_msgs_ = new UIEventTrigger[]
		{
			scene.Child<UIEventTrigger>(ui.opener_.gameObject, "StartButton"),
			scene.Child<UIEventTrigger>(ui.tutorial_opener_.gameObject, "StartButton"),
		};
		ui.button_ = scene.Child<UILabel>(ui.opener_.gameObject, "ButtonLabel");

		// the drivers on the grid, one card per start position
		ui.driver_intro_panel_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "DriverIntro");
		ui.driver_intros_ = new DriverIntroDescriptor[4];
		for (int i = 0; i < ui.driver_intros_.Length; ++i)
		{
			DriverIntroDescriptor intro = panel<DriverIntroDescriptor>(scene, ui.driver_intro_panel_.gameObject, "Driver" + i);
			intro.startpos_ = scene.Child<UILabel>(intro.gameObject, "StartPos");
			intro.playername_ = scene.Child<UILabel>(intro.gameObject, "PlayerName");
			intro.vehiclename_ = scene.Child<UILabel>(intro.gameObject, "VehicleName");
			intro.upgradestatus_ = scene.Child<UILabel>(intro.gameObject, "Upgrades");
			intro.fb_picture_ = scene.Child<UITexture>(intro.gameObject, "Picture");
			ui.driver_intros_[i] = intro;
		}

		// the player against the rivals, and the note when there is none
		ui.time_attack_scroller_ = scene.Child<TweenPosition>(ui.gameObject, "TimeAttack");
		ui.player_scroller_ = scene.Child<TweenPosition>(ui.time_attack_scroller_.gameObject, "PlayerScroller");
		ui.opponent_scroller_ = scene.Child<TweenPosition>(ui.time_attack_scroller_.gameObject, "OpponentScroller");
		ui.player_desc_ = opponentDescriptor(scene, ui.player_scroller_.gameObject, "Player");
		GameObject opponents = scene.Child(ui.opponent_scroller_.gameObject, "Opponents");
		// the three rivals of the rivals' race, one below the other
		ui.opponents_ = new OpponentDescriptor[3];
		for (int i = 0; i < ui.opponents_.Length; ++i)
		{
			ui.opponents_[i] = opponentDescriptor(scene, opponents, "Opponent" + i);
			ui.opponents_[i].transform.localPosition = new Vector3(0f, 160f - i * 160f, 0f);
		}
		ui.vs_bg_ = scene.Child<TweenAlpha>(ui.time_attack_scroller_.gameObject, "VsBackground");
		ui.vs_icon_ = scene.Child<TweenResize>(ui.time_attack_scroller_.gameObject, "VsIcon");
		GameObject first_one = scene.Child(ui.time_attack_scroller_.gameObject, "FirstOne");
		ui.first_one_labels_ = new UILabel[] { scene.Child<UILabel>(first_one, "Title"), scene.Child<UILabel>(first_one, "Text") };
		// the intro goes on from the rivals with a button of their own
		UIEventTrigger time_attack_start = scene.Child<UIEventTrigger>(ui.time_attack_scroller_.gameObject, "ContinueButton");
		ui.button_msgs_ = new UIEventTrigger[] { ui.button_msgs_[0], ui.button_msgs_[1], time_attack_start };
		foreach (UITweener tween in new UITweener[] { ui.time_attack_scroller_, ui.player_scroller_, ui.opponent_scroller_, ui.vs_bg_, ui.vs_icon_ })
			tween.enabled = false;
		ui.time_attack_scroller_.gameObject.SetActive(false);
		ui.gameObject.SetActive(false);
		return ui;
	}

	// the countdown before the start
	static CountdownUI countdownUI(SceneFile scene, GameObject parent)
	{
		CountdownUI ui = scene.Child<CountdownUI>(parent, "CountdownUI");
		ui.ct_label_ = scene.Child<UILabel>(ui.gameObject, "Count");
		scene.Add<TweenAlpha>(ui.ct_label_.gameObject).enabled = false;
		ui.gas_bt_ = scene.Child<UIEventTrigger>(ui.gameObject, "GasButton");
		ui.gas_bt_.gameObject.SetActive(false);
		return ui;
	}

	// the tutorial's messages, shown once the race starts
	static IngameTutorialUI tutorialUI(SceneFile scene, GameObject parent)
	{
		IngameTutorialUI ui = scene.Child<IngameTutorialUI>(parent, "TutorialUI");
		// the pages: the gas, the lane switch, the crash recovery, the corners, the controls
		ui.tutorials_ = new GameObject[5];
		for (int i = 0; i < ui.tutorials_.Length; ++i)
			ui.tutorials_[i] = scene.Child(ui.gameObject, "Tutorial" + i);
		GameObject gas = scene.Child(ui.tutorials_[0], "GasButton");
		scene.Add<TweenScale>(gas).enabled = false;
		ui.gas_elements_ = new UIWidget[] { scene.Child<UISprite>(gas, "Icon") };
		ui.gameObject.SetActive(false);
		return ui;
	}

	// a driver of a time attack: name, rank, time, vehicle, performance and picture (the game copies the
	// first opponent for more online rivals)
	static OpponentDescriptor opponentDescriptor(SceneFile scene, GameObject parent, string name)
	{
		OpponentDescriptor driver = scene.Child<OpponentDescriptor>(parent, name);
		GameObject go = driver.gameObject;
		driver.name_ = scene.Child<UILabel>(go, "Name");
		driver.rank_ = scene.Child<UILabel>(go, "Rank");
		driver.score_ = scene.Child<UILabel>(go, "Score");
		driver.vehicle_ = scene.Child<UILabel>(go, "Vehicle");
		driver.performance_ = scene.Child<UILabel>(go, "Performance");
		driver.picture_ = scene.Child<UITexture>(go, "Picture");
		driver.beaten_ = scene.Child(go, "Beaten");
		return driver;
	}

	// the result of a challenge: the first reward (premium) or the cash, the standings of the player and his
	// opponent with their pictures
	static ChallengeRewardDesc challengeRewards(SceneFile scene, GameObject parent)
	{
		ChallengeRewardDesc reward = panel<ChallengeRewardDesc>(scene, parent, "ChallengeReward");
		GameObject go = reward.gameObject;
		reward.desc_ = scene.Child<UILabel>(go, "Description");
		reward.states_ = uiObjects(scene, go, "State", 4);     // the text, the premium, the cash, the standings
		reward.reward_ = new UILabel[2];
		for (int i = 0; i < reward.reward_.Length; ++i)
			reward.reward_[i] = scene.Child<UILabel>(reward.states_[i + 1], "Amount");
		GameObject player = scene.Child(reward.states_[3], "Player");
		GameObject opponent = scene.Child(reward.states_[3], "Opponent");
		reward.playerdesc_ = new UILabel[] { scene.Child<UILabel>(player, "Name"), scene.Child<UILabel>(player, "Wins") };
		reward.opponentdesc_ = new UILabel[] { scene.Child<UILabel>(opponent, "Name"), scene.Child<UILabel>(opponent, "Wins") };
		reward.pic_tex_ = new UITexture[] { scene.Child<UITexture>(player, "Picture"), scene.Child<UITexture>(opponent, "Picture") };
		reward.fb_icon_ = scene.Child(go, "FacebookIcon");
		return reward;
	}

	// the store of the race, as the menu's: its state sets the clicks of the entries itself
	static StoreUI inGameStoreUI(SceneFile scene, GameObject parent)
	{
		StoreUI ui = storeUI(scene, parent, null);
		scene.Add<UIEventTrigger>(ui.premium_clip_.gameObject);
		scene.Add<UIEventTrigger>(ui.premium_entries_[0].gameObject);
		return ui;
	}

	// the menu of the paused race: resume, restart, back to the menu
	static PauseUI pauseUI(SceneFile scene, GameObject parent)
	{
		PauseUI ui = scene.Child<PauseUI>(parent, "PauseUI");
		ui.resume_bt_ = scene.Child<UIEventTrigger>(ui.gameObject, "ResumeButton");
		ui.restart_bt_ = scene.Child<UIEventTrigger>(ui.gameObject, "RestartButton");
		ui.exit_bt_ = scene.Child<UIEventTrigger>(ui.gameObject, "ExitButton");
		ui.gameObject.SetActive(false);
		return ui;
	}
}
