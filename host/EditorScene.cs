// The start of the game: the track editor scene, as Unity loads it from its scene file. The editor's scene
// object, its top menu, the track browser that it opens with, and the editor with its camera and the track
// builder.
using UnityEngine;

public static partial class Scenes
{
	static void buildTrackEditor()
	{
		var scene = new SceneFile();

		GameObject root = scene.Root("EditorScene");
		scene.Add<EditorSceneBase>(root);
		SharedTopMenu top_menu = topMenu(scene, root);

		TrackBrowser browser = scene.Add<TrackBrowser>(scene.Root("TrackBrowser"));
		browser.ui_ = trackBrowserUI(scene, root);
		browser.top_menu_ = top_menu;

		GameObject camera = scene.Root("EditorCamera");
		scene.Add<Camera>(camera);
		scene.Add<TrackEditorCamera>(camera).enabled = false;
		camera.transform.position = new Vector3(0f, 30f, -10f);
		camera.transform.rotation = Quaternion.Euler(60f, 0f, 0f);

		TrackBuilder builder = scene.Add<TrackBuilder>(scene.Root("TrackBuilder"));
		builder.build_track_ = scene.Add<Track>(scene.Root("Track"));

		TrackEditor editor = scene.Add<TrackEditor>(scene.Root("TrackEditor"));
		editor.track_builder_ = builder;
		editor.top_menu_ = top_menu;

		scene.Load();
	}

	// the slots of the player's tracks and the filters of the tracks of others
	static TrackBrowserUI trackBrowserUI(SceneFile scene, GameObject parent)
	{
		TrackBrowserUI ui = scene.Child<TrackBrowserUI>(parent, "TrackBrowserUI");
		GameObject main_view = scene.Child(ui.gameObject, "MainView");
		ui.main_view_ = new Transform[] { main_view.transform };
		ui.browser_page_ = scene.Child<UILabel>(main_view, "Page");
		ui.browser_tracks_ = scene.Child<UILabel>(main_view, "Tracks");
		ui.filter_buttons_ = new UISprite[4];
		for (int i = 0; i < ui.filter_buttons_.Length; ++i)
			ui.filter_buttons_[i] = scene.Child<UISprite>(main_view, "Filter" + i);
		ui.previews_ = new TrackPreviewer[6];
		for (int i = 0; i < ui.previews_.Length; ++i)
		{
			TrackPreviewer preview = scene.Child<TrackPreviewer>(main_view, "Track_" + i);
			preview.name_label_ = scene.Child<UILabel>(preview.gameObject, "Name");
			preview.preview_ = scene.Child<UITexture>(preview.gameObject, "Preview");
			preview.create_slot_ = scene.Child(preview.gameObject, "Create").transform;
			preview.buy_slot_ = scene.Child(preview.gameObject, "Buy").transform;
			ui.previews_[i] = preview;
		}
		ui.button_states_ = new Transform[] { scene.Child(ui.gameObject, "MyTrackButtons").transform, scene.Child(ui.gameObject, "OtherTrackButtons").transform };
		ui.trackoverview_ = scene.Child<TrackOverviewUI>(ui.gameObject, "TrackOverview");
		ui.trackupload_ = scene.Child<TrackUploadUI>(ui.gameObject, "TrackUpload");
		ui.gameObject.SetActive(false);
		return ui;
	}
}
