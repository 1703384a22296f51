/*
 * Runs a stack of named GameState components that addState registers under their GameObject names.
 * changeState replaces the top state, pushState places a state over it, and popState returns to
 * the one below. While the top state reports pending tasks, a request is stored as a single
 * PendingState and retried from Update every frame; a newer request overwrites an older one. Each
 * transition passes the outgoing state's name under "PreviousState", and only the top state gets
 * OnUpdate.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A deferred transition: the target name, the command and the info table, which are fixed at
/// construction; pops carry an empty name and no info.
/// </summary>
public class PendingState {
	public PendingState(string state, GameStateCommands command, Hashtable info) {
		pending_state_    = state;
		pending_command_  = command;
		pending_info_     = info;
	}

	GameStateCommands	pending_command_;
	Hashtable			pending_info_;
	string				pending_state_ = string.Empty;

	public string	State {
		get {
			return pending_state_;
		}
	}
	public GameStateCommands	PendingCommand {
		get {
			return pending_command_;
		}
	}
	public Hashtable	Info {
		get {
			return pending_info_;
		}
	}
}

public class GameStateManager : MonoBehaviour {
	/// <summary>
	/// Holds at most one deferred request; every later deferral overwrites it.
	/// </summary>
	private PendingState pending_state_;

	/// <summary>
	/// All registered states, searched by GameObject name; lookups take the first match.
	/// </summary>
	public ArrayList			states_ = new ArrayList();

    public GameState ActiveState
    {
        get { return current_states_.Count > 0 ? current_states_.Peek() : null; }
    }

    /// <summary>
    /// The top entry is the active state, and lower entries were overridden by pushState and wait
    /// for OnResume.
    /// </summary>
    Stack<GameState> current_states_ = new Stack<GameState>();

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// The called method checks HasPendingTasks again and either performs the transition, which
		// clears the pending request, or stores it again for the next frame.
		if(pending_state_ != null) {
			switch(pending_state_.PendingCommand) {
				case GameStateCommands.CHANGE_STATE:	{
					changeState(pending_state_.State, pending_state_.Info);
					break;
				}
				case GameStateCommands.PUSH_STATE:		{
					pushState(pending_state_.State, pending_state_.Info);
					break;
				}
				case GameStateCommands.POP_STATE:	{
					popState();
					break;
				}
			}
		}

        if (current_states_.Count > 0)
        {
            current_states_.Peek().OnUpdate();
        }
	}

	public void createIngameStates() {
		// Each name is also the GameObject name that changeState, pushState and getState search
		// for.
		addState<Pause>("Pause");
		addState<RaceStart>("RaceStart");
		addState<RacePlaying>("RacePlaying");
		addState<RaceEnd>("RaceEnd");
		addState<Rewards>("Rewards");
		addState<IngameStore>("IngameStore");
		addState<CloudSyncState>("CloudSyncState");
	}
	public void createMenuStates() {
		addState<MainMenu>("MainMenu");
		addState<CupSelection>("CupSelection");
		addState<LevelSelection>("LevelSelection");
		addState<Garage>("Garage");
		addState<PowerUpSelection>("PowerUpSelection");
		addState<Store>("Store");
		addState<Options>("Options");
		addState<Statistics>("Statistics");
		addState<CompetitionState>("CompetitionState");
		addState<BatteryChargeState>("BatteryChargeState");
		addState<Objectives>("Objectives");
		addState<Leaderboards>("Leaderboards");
		addState<CloudSyncState>("CloudSyncState");
		addState<LevelChangeState>("LevelChangeState");
		addState<DailyChallengeState>("DailyChallengeState");
		addState<ChallengeMode>("ChallengeMode");
		addState<PromotionState>("PromotionState");
		addState<MessagePopUpState>("MessagePopUpState");
	}
	public void createEditorStates() {
		addState<TrackBrowser>("TrackBrowser");
		addState<TrackSetup>("TrackSetup");
		addState<TrackEditor>("TrackEditor");
	}

	/// <summary>
	/// Reuses a scene GameObject with this name if one exists, otherwise creates one with a T
	/// component. T must be a GameState subclass for the cast to yield a state. OnLoad runs at
	/// registration, and the object is parented under the manager.
	/// </summary>
	public void addState<T>(string name) where T : MonoBehaviour {
		GameState	state;

		GameObject	obj = GameObject.Find(name);
		if(obj) {
			state = obj.GetComponent<T>() as GameState;
			states_.Add(state);
		} else {
			obj = new GameObject(name);

			state = obj.AddComponent(typeof(T)) as GameState;
			states_.Add(state);
		}

		state.OnLoad();
		obj.transform.parent = transform;
	}
	public void clearStates() {
		// Destroys every registered state's GameObject and drops the stack and any deferred
		// request; OnLeave is not called.
		foreach(GameState state in states_) {
			Destroy(state.gameObject);
		}

        current_states_.Clear();

        pending_state_ = null;

		states_.Clear();
	}
	public void changeState(string state_name) {
		changeState(state_name, new Hashtable());
	}
	public void changeState(string state_name, Hashtable info) {
        GameState current_state = current_states_.Count > 0 ? current_states_.Peek() : null;
        // Asking for the state that is already on top does nothing.
        if (current_state != null && current_state.name == state_name)
        {
            return;
        }

        if (current_state && current_state.HasPendingTasks())
        {
            pending_state_ = new PendingState(state_name, GameStateCommands.CHANGE_STATE, info);
            return;
        }

        pending_state_ = null;
        // An unknown name leaves the stack unchanged, although any deferred request has already
        // been cleared.
        foreach (GameState state in states_)
        {
            if (state.name == state_name)
            {
                if (current_state)
                {
                    // The old top is popped and left before the new state enters; "PreviousState"
                    // is written into the caller's own info table.
                    current_states_.Pop();

                    info["PreviousState"] = current_state.name;
                    current_state.OnLeave();
                }

                current_states_.Push(state);
                state.OnEnter(info);

                break;
            }
        }
	}

	public void pushState(string state_name) {
		pushState(state_name, new Hashtable());
	}
	public void pushState(string state_name, Hashtable info) {
        GameState current_state = current_states_.Count > 0 ? current_states_.Peek() : null;
        if (current_state != null && current_state.name == state_name)
        {
            return;
        }
        
        if (current_state && current_state.HasPendingTasks())
        {
            pending_state_ = new PendingState(state_name, GameStateCommands.PUSH_STATE, info);
            return;
        }

        pending_state_ = null;
        foreach (GameState state in states_)
        {
            if (state.name == state_name)
            {
                // Unlike changeState, the old top stays on the stack and gets OnOverride instead
                // of OnLeave, so popState can resume it later.
                if (current_state)
                {
                    info["PreviousState"] = current_state.name;
                    current_state.OnOverride();
                }

                current_states_.Push(state);
                state.OnEnter(info);

                break;
            }
        }
	}
	public void popState() {
		// The bottom state is never popped, so at least one state always stays active once any
		// exists.
		if(current_states_.Count <= 1) {
			StaticDbg.__LOG("can't pop anymore - num states left: " + current_states_.Count);
			return;
		}

		GameState current_state = current_states_.Peek();
		if (current_state && current_state.HasPendingTasks())
        {
			pending_state_ = new PendingState(string.Empty, GameStateCommands.POP_STATE, null);
			return;
		}

		pending_state_ = null;

		// A fresh table carries "PreviousState" to the resumed state; deferred pops have no caller
		// info to pass on.
		Hashtable info = new Hashtable();
		info["PreviousState"] = current_state.name;

		current_state.OnLeave();

		current_states_.Pop();

		current_state = current_states_.Peek();
		if(current_state) {
			current_state.OnResume(info);
		}
	}
	
    public GameState getState(string state_name)
    {
        foreach (GameState state in states_)
        {
            if (state.name == state_name)
            {
                return state;
            }
        }

        return null;
    }

    public string GetActiveStateName()
    {
        GameState active_state = ActiveState;

        return (active_state == null) ? string.Empty : active_state.name;
    }

	public void PrintStack() {
		StaticDbg.__LOG("=======================");
		// A Stack enumerates from the top, so the active state is printed first.
		foreach(GameState state in current_states_) {
			StaticDbg.__LOG(state.name);
		}
		StaticDbg.__LOG("=======================");
	}
}
