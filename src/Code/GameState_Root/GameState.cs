/*
 * Defines the lifecycle hooks GameStateManager calls on a state: load, enter, override, resume,
 * leave, per-frame update and the pending-task check.
 */
using System.Collections;
using UnityEngine;

public abstract class GameState : MonoBehaviour {
	public abstract void OnLoad();
	public abstract void OnEnter(Hashtable info);
	public abstract void OnLeave();
	public abstract void OnOverride();
	public abstract void OnResume(Hashtable info);
	public abstract void OnUpdate();
	public abstract bool HasPendingTasks();
	public abstract void OnGUIUpdate();
}
