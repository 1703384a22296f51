// The start of the game: the track editor scene, as Unity loads it from its scene file. The editor's scene
// object, its top menu, the track browser that it opens with, and the editor with its camera, its UI and the
// track builder with the section types it offers.
using UnityEngine;

public static partial class Scenes
{
	public const string CUSTOM_TRACK_SCENE = "Custom_Track";

	static void buildTrackEditor()
	{
		var scene = new SceneFile();

		GameObject root = scene.Root("EditorScene");
		scene.Add<EditorSceneBase>(root);
		SharedTopMenu top_menu = topMenu(scene, root);
		top_menu.screen_bg_transform_ = scene.Child(top_menu.gameObject, "ScreenBackground").transform;

		TrackBrowser browser = scene.Add<TrackBrowser>(scene.Root("TrackBrowser"));
		browser.ui_ = trackBrowserUI(scene, root, browser.gameObject);
		browser.top_menu_ = top_menu;
		browser.localtrack_ = customTrackEvent("LocalTrack", TrackDescription.TrackType.LOCALUSER_TRACK);
		browser.onlinetrack_ = customTrackEvent("OnlineTrack", TrackDescription.TrackType.ONLINEUSER_TRACK);

		GameObject camera = scene.Root("EditorCamera");
		scene.Add<Camera>(camera);
		scene.Add<TrackEditorCamera>(camera).enabled = false;
		camera.transform.position = new Vector3(0f, 30f, -10f);
		camera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);

		TrackBuilder builder = trackBuilder(scene);

		GameObject editor_go = scene.Root("TrackEditor");
		TrackEditor editor = scene.Add<TrackEditor>(editor_go);
		editor.track_builder_ = builder;
		editor.top_menu_ = top_menu;
		editor.ui_ = trackEditorUI(scene, root, editor_go);
		editor.filters_ = new TrackTag[] { content_.straight_section_.type_tags_[0], content_.curve_section_.type_tags_[0], SceneFile.Asset(new TrackTag { name = "Special", tag_id_ = 3, tag_name_ = "Special" }) };
		editor.skyboxes_ = new Material[] { new Material("Shader \"RenderFX/Skybox\" {}") };
		// flip and remove the selected section, complete the track (shown once a section is selected)
		GameObject buttons = scene.Child(root, "OnScreenButtons");
		editor.onscreen_buttons_ = new Transform[]
		{
			menuButton(scene, buttons, "FlipButton", editor_go, "OnFlip").transform,
			menuButton(scene, buttons, "RemoveButton", editor_go, "OnRemove").transform,
			menuButton(scene, buttons, "AutoCompleteButton", editor_go, "OnAutoCompleteTrack").transform,
		};
		foreach (Transform button in editor.onscreen_buttons_)
			button.gameObject.SetActive(false);

		scene.Load();
	}

	// the builder with the section types, and the track it builds
	static TrackBuilder trackBuilder(SceneFile scene)
	{
		TrackBuilder builder = scene.Add<TrackBuilder>(scene.Root("TrackBuilder"));
		builder.section_types_ = sectionTypes();
		builder.lane_split_tag_ = SceneFile.Asset(new TrackTag { name = "LaneSplit", tag_id_ = 4, tag_name_ = "LaneSplit" });
		builder.build_track_ = scene.Add<Track>(scene.Root("Track"));
		return builder;
	}

	// the builder of the game scene's loader, that builds a saved track for the race, with the vehicle manager
	// of its cars
	static TrackBuilder raceTrackBuilder(SceneFile scene)
	{
		TrackBuilder builder = trackBuilder(scene);
		builder.build_track_.vehicle_manager_ = scene.Add<VehicleManager>(scene.Root("VehicleManager"));
		builder.build_track_.vehicle_manager_.vehicle_prefab_ = content_.vehicle_prefab_;
		return builder;
	}

	// the track scene of a saved track: the race cameras around the track that the game scene's builder builds
	static void buildCustomTrack()
	{
		var scene = new SceneFile();
		cameras(scene);
		scene.Load();
	}

	// The section types of the editor and of the tracks it builds: the oval's sections, each with its prefab
	// (laid out as the oval's, with the volume where no other section may lie, kept over scene loads as Unity
	// keeps its assets) and the tag of the filter that shows it.
	static TrackSectionDesc[] sectionTypes()
	{
		TrackSectionDesc[] types = { content_.start_section_, content_.straight_section_, content_.curve_section_ };
		if (content_.start_section_.section_prefab_ != null)
			return types;

		var scene = new SceneFile();
		GameObject prefabs = new GameObject("SectionPrefabs");
		prefabs.SetActive(false);
		Object.DontDestroyOnLoad(prefabs);

		// each laid out at the origin (its objects are placed in the world as it is built), heading on
		Vector3 position = Vector3.zero;
		float heading = 0f;
		Vector3 straight_center = new Vector3(0f, 0f, STRAIGHT_LENGTH / 2f), straight_footprint = new Vector3(2f * LANE_WIDTH, 1f, STRAIGHT_LENGTH);
		TrackSection start = straight(scene, prefabs, 0, content_.start_section_, ref position, ref heading);
		start.starting_positions_ = new VehicleStartPoint[]
		{
			startPoint(scene, start, 0, 4), startPoint(scene, start, 1, 4), startPoint(scene, start, 0, 2), startPoint(scene, start, 1, 2),
		};
		introCams(scene, start);
		placementTriggers(scene, start, straight_center, straight_footprint);
		content_.start_section_.section_prefab_ = start.gameObject;

		position = Vector3.zero;
		TrackSection straight_section = straight(scene, prefabs, 0, content_.straight_section_, ref position, ref heading);
		placementTriggers(scene, straight_section, straight_center, straight_footprint);
		content_.straight_section_.section_prefab_ = straight_section.gameObject;
		content_.straight_section_.type_tags_ = new TrackTag[] { SceneFile.Asset(new TrackTag { name = "Straight", tag_id_ = 1, tag_name_ = "Straight" }) };

		// the half circle's box: across both its ends, out to the outer edge of its middle
		position = Vector3.zero;
		TrackSection curve_section = curve(scene, prefabs, 0, content_.curve_section_, ref position, ref heading);
		float outer = CURVE_RADIUS + LANE_WIDTH;
		placementTriggers(scene, curve_section, new Vector3(CURVE_RADIUS, 0f, outer / 2f), new Vector3(2f * outer, 1f, outer));
		content_.curve_section_.section_prefab_ = curve_section.gameObject;
		content_.curve_section_.type_tags_ = new TrackTag[] { SceneFile.Asset(new TrackTag { name = "Curve", tag_id_ = 2, tag_name_ = "Curve" }) };
		return types;
	}

	// The volume where no other section may be placed (the editor's SectionPlacement finds its dispatcher): the
	// section's footprint around its local center, a little inside, so that joined neighbours do not touch it.
	static void placementTriggers(SceneFile scene, TrackSection section, Vector3 center, Vector3 footprint)
	{
		const float INSET = 0.2f;
		TriggerDispatcher dispatcher = scene.Child<TriggerDispatcher>(section.gameObject, "PlacementTriggers");
		GameObject volume = scene.Child(dispatcher.gameObject, "Volume");
		scene.Add<TriggerListener>(volume);
		scene.Add<Rigidbody>(volume).isKinematic = true;
		BoxCollider box = scene.Add<BoxCollider>(volume);
		box.isTrigger = true;
		box.center = center;
		box.size = footprint - new Vector3(2f * INSET, 0f, 2f * INSET);
	}

	// a time trial on a track of the player (local) or of another player (online), built from its saved file
	static EventConfig customTrackEvent(string name, TrackDescription.TrackType type)
	{
		TrackDescription track = SceneFile.Asset(new TrackDescription { name = name, scenename_ = CUSTOM_TRACK_SCENE, type_ = type });
		return SceneFile.Asset(new EventConfig { name = name, lb_id_ = -1, mode_ = GameModeTypes.TIME_TRIAL, track_ = track, cash_factor_ = 1f, xp_factor_ = 1f });
	}

	// the slots of the player's tracks and the filters of the tracks of others
	static TrackBrowserUI trackBrowserUI(SceneFile scene, GameObject parent, GameObject browser)
	{
		TrackBrowserUI ui = scene.Child<TrackBrowserUI>(parent, "TrackBrowserUI");
		GameObject main_view = scene.Child(ui.gameObject, "MainView");
		ui.main_view_ = new Transform[] { main_view.transform };
		ui.browser_page_ = scene.Child<UILabel>(main_view, "Page");
		ui.browser_tracks_ = scene.Child<UILabel>(main_view, "Tracks");
		string[] filters = { "OnFilterMine", "OnFilterFriends", "OnFilterNewest", "OnFilterPopular" };
		ui.filter_buttons_ = new UISprite[filters.Length];
		for (int i = 0; i < filters.Length; ++i)
			ui.filter_buttons_[i] = scene.Add<UISprite>(menuButton(scene, main_view, "Filter" + i, browser, filters[i]));
		ui.previews_ = new TrackPreviewer[6];
		for (int i = 0; i < ui.previews_.Length; ++i)
		{
			GameObject slot = menuButton(scene, main_view, "Track_" + i, browser, "OnTrackSelected");
			TrackPreviewer preview = scene.Add<TrackPreviewer>(slot);
			preview.name_label_ = scene.Child<UILabel>(slot, "Name");
			preview.preview_ = scene.Child<UITexture>(slot, "Preview");
			preview.create_slot_ = scene.Child(slot, "Create").transform;
			preview.buy_slot_ = scene.Child(slot, "Buy").transform;
			ui.previews_[i] = preview;
		}

		// the buttons of the selected track: play or upload one of the player's, play one of another player's
		GameObject my_track = scene.Child(ui.gameObject, "MyTrackButtons");
		menuButton(scene, my_track, "PlayButton", browser, "OnPlayTrack");
		menuButton(scene, my_track, "UploadButton", browser, "OnUploadTrack");
		GameObject other_track = scene.Child(ui.gameObject, "OtherTrackButtons");
		menuButton(scene, other_track, "PlayButton", browser, "OnPlayTrack");
		ui.button_states_ = new Transform[] { my_track.transform, other_track.transform };

		ui.trackoverview_ = scene.Child<TrackOverviewUI>(ui.gameObject, "TrackOverview");
		ui.trackoverview_.trackname_label_ = scene.Child<UILabel>(ui.trackoverview_.gameObject, "TrackName");
		ui.trackoverview_.username_label_ = scene.Child<UILabel>(ui.trackoverview_.gameObject, "UserName");
		ui.trackoverview_.preview_ = scene.Child<UITexture>(ui.trackoverview_.gameObject, "Preview");
		ui.trackupload_ = scene.Child<TrackUploadUI>(ui.gameObject, "TrackUpload");
		ui.trackupload_.trackname_label_ = scene.Child<UILabel>(ui.trackupload_.gameObject, "TrackName");
		ui.trackupload_.message_label_ = scene.Child<UILabel>(ui.trackupload_.gameObject, "Message");
		menuButton(scene, ui.trackupload_.gameObject, "ContinueButton", browser, "OnUploadContinue");
		ui.gameObject.SetActive(false);
		return ui;
	}

	// the filters of the section types, the list of the sections to add, the save button and the warning of an
	// unsaved track
	static TrackEditorUI trackEditorUI(SceneFile scene, GameObject parent, GameObject editor)
	{
		TrackEditorUI ui = scene.Child<TrackEditorUI>(parent, "TrackEditorUI");
		GameObject go = ui.gameObject;
		ui.filter_buttons_ = new Transform[]
		{
			menuButton(scene, go, "StraightFilter", editor, "OnStraightFilterSelected").transform,
			menuButton(scene, go, "CurveFilter", editor, "OnCurveFilterSelected").transform,
			menuButton(scene, go, "SpecialFilter", editor, "OnSpecialFilterSelected").transform,
		};
		ui.back_to_filters_ = menuButton(scene, go, "BackToFilters", editor, "OnBackToFilters").transform;
		ui.save_button_ = menuButton(scene, go, "SaveButton", editor, "OnSaveTrack").transform;
		ui.save_button_.gameObject.SetActive(false);
		ui.warning_window_ = scene.Child(go, "SaveWarning").transform;
		menuButton(scene, ui.warning_window_.gameObject, "AcknowledgeButton", editor, "OnAcknowledge");
		menuButton(scene, ui.warning_window_.gameObject, "DismissButton", editor, "OnDismiss");

		// a module: root (named after its section type) > holder > button, and its icon
		ui.modules_root_ = scene.Child(go, "Modules").transform;
		GameObject module = scene.Child(scene.InactiveRoot("EditorPrefabs"), "Module");
		scene.Child<UIButtonMessage>(scene.Child(module, "Holder"), "Button");
		scene.Child<UISprite>(module, "Icon");
		ui.module_prefab_ = module;
		ui.module_target_ = editor;

		go.SetActive(false);
		return ui;
	}
}
