// The start of the game: the game's scenes, as Unity loads them from its scene files. Register() puts a
// builder for each scene that the game loads by name into the engine's table; BuildFirstScene() builds the
// scene Unity opens at start. Each scene is the plainest set of objects and components, with the inspector
// fields filled that the game's code reads on its way to its first state.
using System;
using System.IO;
using UnityEngine;

public static partial class Scenes
{
	public const string FIRST_SCENE = "SplashScreen";
	public const string MENU = "Menu";
	public const string BACK_TO_MENU = "BackToMenu";
	public const string GAME_SCENE = "GameSceneBase";
	public const string TRACK_EDITOR = "EditorSceneBase";

	// The game's resources that its code loads by path (music, the localization table), beside the program.
	public static readonly string RESOURCES = Path.Combine(AppContext.BaseDirectory, "Resources");

	static Content content_;

	// The scenes of the build, in Unity's build order (the first one is opened at start).
	public static void Register()
	{
		content_ = new Content();

		EngineLoop.RegisterScene(FIRST_SCENE, () => BuildFirstScene());
		EngineLoop.RegisterScene(MENU, buildMenu);
		EngineLoop.RegisterScene(BACK_TO_MENU, buildBackToMenu);
		EngineLoop.RegisterScene(GAME_SCENE, buildGameScene);
		EngineLoop.RegisterScene(Content.TRACK_SCENE, buildTrack);
		EngineLoop.RegisterScene(TRACK_EDITOR, buildTrackEditor);
		EngineLoop.RegisterScene(CUSTOM_TRACK_SCENE, buildCustomTrack);
	}

	// Steps frames until the game's state machine has entered a state; null if it did not within max_frames.
	public static GameState RunToFirstState(int max_frames)
	{
		for (int frame = 0; frame < max_frames; ++frame)
		{
			EngineLoop.Step(1f / 30f);

			GameState state = ActiveState();
			if (state != null)
				return state;
		}
		return null;
	}

	// The state the game's state machine is in, or null (also while the game has not made its managers).
	public static GameState ActiveState()
	{
		if (!SingletonManager.IsCreated() || SingletonManager.GameStateManager == null)
			return null;
		return SingletonManager.GameStateManager.ActiveState;
	}

	// ---- SplashScreen: the game's initialization ----

	public static GameObject BuildFirstScene()
	{
		var scene = new SceneFile();

		GameInitialization init = scene.Add<GameInitialization>(scene.Root("GameInitialization"));
		init.font_selector_ = scene.Add<FontSelector>(scene.Root("FontSelector"));
		init.loader_ = loader(scene, null);
		init.tutorial_ = content_.tutorial_;
		init.tutorial_vehicle_ = content_.tutorial_vehicle_;
		init.event_series_ = content_.series_groups_;

		return scene.Load();
	}

	// A loading screen that loads the menu, or the selected event into the game scene.
	static GameSceneLoader loader(SceneFile scene, GameSceneBase gamescene)
	{
		GameObject root = scene.Root("GameSceneLoader");
		GameSceneLoader loader = scene.Add<GameSceneLoader>(root);

		GameObject screen = scene.Child(root, "LoadingScreen");
		loader.ui_ = screen;
		loader.loading_txt_ = scene.Child<UILabel>(screen, "LoadingText");
		if (gamescene != null)
		{
			loader.gamescene_ = gamescene;
			loader.modes_ = content_.game_modes_;
			loader.builder_ = raceTrackBuilder(scene);
		}
		return loader;
	}

	// ---- BackToMenu: the loading screen on the way back from a race ----

	static void buildBackToMenu()
	{
		var scene = new SceneFile();
		loader(scene, null).use_selected_track_ = false;
		scene.Load();
	}

	// A panel that fades or moves in and out; hidden until the game shows it.
	static T panel<T>(SceneFile scene, GameObject parent, string name) where T : Component
	{
		T panel = scene.Child<T>(parent, name);
		foreach (UITweener tween in panel.GetComponents<UITweener>())
		{
			tween.enabled = false;
			tween.duration = 0.3f;
			if (tween is TweenAlpha alpha)
			{
				alpha.from = 0f;
				alpha.to = 1f;
			}
		}
		panel.gameObject.SetActive(false);
		return panel;
	}
}
