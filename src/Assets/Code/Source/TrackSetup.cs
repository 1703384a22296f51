using UnityEngine;
using System.IO;
using System.Collections;

// between the track browser and the editor: sets the editor up for the chosen track slot (empty, or the slot's
// saved track) and hands the slot on to it
public class TrackSetup : GameState
{
	public override void OnLoad()
	{
	}

	public override void OnEnter(Hashtable info)
	{
		TrackEditor editor = SingletonManager.GameStateManager.getState("TrackEditor") as TrackEditor;
		Track track = editor.track_builder_.build_track_;
		
		// the last slot's track, selection and section buttons go
		foreach(TrackSection section in track.GetComponentsInChildren<TrackSection>())
			DestroyImmediate(section.gameObject);
		editor.selected_track_section_ = null;
		editor.track_builder_.filter_tag_ = null;
		foreach(Transform button in editor.onscreen_buttons_)
			NGUITools.SetActive(button.gameObject, false);
		
		string trackname = SingletonManager.SaveGame.Username+"_"+info["TrackID"];
		if(File.Exists(Application.persistentDataPath + "/tracks/" + trackname + ".track"))
			editor.track_builder_.DeserializeTrack(trackname);
		editor.ui_.TrackClosed(track.IsClosed());
		
		SingletonManager.GameStateManager.changeState("TrackEditor", info);
	}

	public override void OnLeave()
	{
	}

	public override void OnOverride()
	{
	}

	public override void OnResume(Hashtable info)
	{
	}

	public override void OnUpdate()
	{
	}

	public override bool HasPendingTasks()
	{
		return false;
	}

	public override void OnGUIUpdate()
	{
	}
}
