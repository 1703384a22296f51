// The start of the game: the game scene, as Unity loads it from its scene file. The race's scene object
// (held inactive until its track is loaded) with its UI camera and race UI, and the loading screen that
// loads the track of the selected event into it.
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
		game.fps_label_ = scene.Child<UILabel>(root, "FPS");

		loader(scene, game);

		scene.Load();
	}

	// the race HUD: its mode UI (the cup race's), result title, buttons and counters
	static IngameUI ingameUI(SceneFile scene, GameObject parent)
	{
		IngameUI ui = scene.Child<IngameUI>(parent, "IngameUI");
		GameObject go = ui.gameObject;

		ui.active_gameplay_ = scene.Child(go, "ActiveGameplay");

		LadderRaceUI ladder = scene.Child<LadderRaceUI>(go, "LadderRaceUI");
		GameObject progress = scene.Child(ladder.gameObject, "Progress");
		ladder.progress_bar_ = scene.Child<UISprite>(progress, "Bar");
		ladder.player_markers_ = new UISprite[] { scene.Child<UISprite>(progress, "Player0"), scene.Child<UISprite>(progress, "Player1"),
			scene.Child<UISprite>(progress, "Player2"), scene.Child<UISprite>(progress, "Player3") };
		ladder.popup_ = scene.Child<InfoPopup>(ladder.gameObject, "Popup");
		ladder.popup_.GetComponent<TweenPosition>().enabled = false;
		ladder.popup_.speedbar_ = speedBar(scene, ladder.popup_.gameObject);
		ladder.gameObject.SetActive(false);
		ui.mode_uis_ = new GameModeUI[] { ladder };

		ui.result_panel_ = panel<PositionTweenedPanel>(scene, go, "Result");
		ui.result_header_ = scene.Child<UILabel>(ui.result_panel_.gameObject, "Header");
		ui.result_icon_ = scene.Child<UISprite>(ui.result_panel_.gameObject, "Icon");

		ui.camera_button_ = scene.Child(scene.Child(go, "CameraButton"), "Icon").transform;
		ui.pause_button_ = scene.Child(scene.Child(go, "PauseButton"), "Icon").transform;
		ui.switch_button_ = scene.Child<InputButton>(go, "SwitchButton");
		ui.shield_button_ = scene.Child<PowerUpButton>(go, "ShieldButton");
		ui.shield_button_.charges_ = scene.Child<UILabel>(ui.shield_button_.gameObject, "Charges");
		ui.recovery_button_ = scene.Child<AttachedUIObject>(go, "RecoveryButton");
		ui.xp_counter_ = scene.Child<XPCounter>(go, "XPCounter");

		go.SetActive(false);
		return ui;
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
		ui.gameObject.SetActive(false);
		return ui;
	}

	// the countdown before the start
	static CountdownUI countdownUI(SceneFile scene, GameObject parent)
	{
		CountdownUI ui = scene.Child<CountdownUI>(parent, "CountdownUI");
		ui.ct_label_ = scene.Child<UILabel>(ui.gameObject, "Count");
		scene.Add<TweenAlpha>(ui.ct_label_.gameObject).enabled = false;
		return ui;
	}

	// the tutorial's messages, shown once the race starts
	static IngameTutorialUI tutorialUI(SceneFile scene, GameObject parent)
	{
		IngameTutorialUI ui = scene.Child<IngameTutorialUI>(parent, "TutorialUI");
		ui.gameObject.SetActive(false);
		return ui;
	}
}
