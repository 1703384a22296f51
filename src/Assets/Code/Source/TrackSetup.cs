using UnityEngine;
using System.Collections;

// between the track browser and the editor: hands the chosen track slot on to the editor
public class TrackSetup : GameState
{
	public override void OnLoad()
	{
	}

	public override void OnEnter(Hashtable info)
	{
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
