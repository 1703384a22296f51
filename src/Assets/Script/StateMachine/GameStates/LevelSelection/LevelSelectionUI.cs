/*
 * Builds and scrolls the level selection grid. ShowTrackSelection clones the first track group
 * once per event group, spaces the clones group_pos_ apart, fills each with tiles 360 units apart,
 * and sets each tile to locked, unlocked or online from the save data. Scrolling uses NGUI's
 * SpringPanel on the panel, and GetCurrentGroup turns the panel's x offset back into a group
 * index, biased by the last requested group. ClearTrackSelection destroys the clones and extra
 * tiles so the next build starts from the template alone. The friend-mode helpers address the
 * group at index 3 directly.
 */
using UnityEngine;

public class LevelSelectionUI : MonoBehaviour 
{
	public UIPanel panel_;	
	
	public TrackGroupSelection group_selection_;
	/// <summary>
	/// Element 0 is the scene template; elements above 0 are runtime clones that this class creates
	/// and destroys.
	/// </summary>
	public TrackGroupDescriptor[] track_groups_;
	
	public GameObject track_prefab_;
	
	public Transform select_mode_tut_marker_;
	public UIWidget[] tutorial_hightlights_;	
	
	/// <summary>
	/// Counts the groups filled by the last build; ClearTrackSelection does nothing while this is
	/// 0.
	/// </summary>
	private int active_tracks_ = 0;
	
	/// <summary>
	/// Last index passed to SwitchToTrackGroup; GetCurrentGroup uses it to bias rounding.
	/// </summary>
	private int current_group_ = 0;
	
	/// <summary>
	/// While true, SwitchToTrackGroup ignores requests; ClearTrackSelection resets it to false.
	/// </summary>
	private bool mover_active_ = false;

	/// <summary>
	/// Spring strength for animated group switches; instant switches use 100 instead.
	/// </summary>
	public float spring_strength_ = 4f;
	
	private Transform panel_t_ = null;
	private UICenterOnChild center_ = null;

	
	
	// guesstimation value for one group shift
	private float group_pos_ = 1110f;
	
	// Use this for initialization
	void Awake ()
	{
		panel_t_ = panel_.transform;
		center_ = panel_.GetComponent<UICenterOnChild>();
		if (center_ != null)
		{
			// When centering finishes, the selector is updated from the final scroll position.
			center_.onFinished = OnSpringFinished;
		}
	}

	public void Show()
	{
		NGUITools.SetActive(this.gameObject, true);
	}

	public void Hide()
	{
		NGUITools.SetActive(this.gameObject, false);
	}

	public void ShowTrackSelection(EventSeries series, int best_performance_index, SaveGame savedata)
	{
		MenuSceneBase menu = SingletonManager.MenuScene;
		
		EventGroupDescription[] groups = series.event_groups_;
		
		ClearTrackSelection();
		// Groups are created before they are filled; with zero groups only the template slot
		// remains.
		createTrackGroups(groups.Length);

		int prefab_start_layer = LayerMask.NameToLayer("NGUI");
		
		bool event_available = false;
		
		for (int i=0; i<groups.Length; ++i)
		{
			if (i >= track_groups_.Length)
			{
				break;
			}
			
			if (groups[i] == null)
			{
				continue;
			}
			
			event_available = true;
			
			track_groups_[i].name = "Group_"+groups[i].group_id_;
			
			if (groups[i].IsFriendModeGroup())
			{
				// Friend groups look unlocked only when logged in; otherwise they show a connect
				// prompt.
				group_selection_.InitGroup(i, (int)GroupUnlockStatus.SOCIAL);
				if (SingletonManager.CommunityManager.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
				{
					track_groups_[i].SetUnlocked(false);
				}
				else
				{
					// if user has not accepted the service terms, we also show the alert outline
					track_groups_[i].SetNeedToConnect(!savedata.AcceptedOnlineService);
				}
			}				
			else if (event_available)
			{
				// Other groups show INACTIVE once every event is completed and OPEN otherwise.
				GroupUnlockStatus unlockstatus = groups[i].AllEventsCompleted(savedata.RaceResults) ? GroupUnlockStatus.INACTIVE : GroupUnlockStatus.OPEN;
				group_selection_.InitGroup(i, (int)unlockstatus);
				track_groups_[i].SetUnlocked(false);
			}
			else
			{
				group_selection_.InitGroup(i, (int)GroupUnlockStatus.BLOCKED);
				track_groups_[i].SetLocked(menu.GetSelectedEventSeries().SeriesName, groups[i].UnlockRequirement);
			}
			
			// make sure the child actually has enough tracks, that have created in the group prefab
			if (track_groups_[i].trackdescriptors_.Length < groups[i].events_.Length)
			{
				// Grows the descriptor array to one slot per event; Array.Resize keeps existing
				// entries.
				System.Array.Resize(ref track_groups_[i].trackdescriptors_, groups[i].events_.Length);
			}
			
			Transform prefab_t = track_groups_[i].transform;
			for (int j=0; j<groups[i].events_.Length; ++j)
			{
				GameObject track_obj;
				
				if (j == 0)
				{
					// The first track reuses each group's template child named "TrackPrefab";
					// later tracks are new instances of track_prefab_ put on the NGUI layer.
					track_obj = track_groups_[i].transform.FindChild("TrackPrefab").gameObject;
				}
				else
				{
					track_obj = NGUITools.AddChild(prefab_t.gameObject, track_prefab_);
					track_obj.layer = prefab_start_layer;
				}
				
				TrackDescriptor track_desc = track_obj.GetComponent<TrackDescriptor>();
				
				// align horizontally
				Vector3 new_pos = track_prefab_.transform.localPosition;
				// Example: tracks 0, 1 and 2 sit at x = -360, 0 and 360.
				new_pos.x = -360 + 360*j;
				track_obj.transform.localPosition = new_pos;

				
				if (groups[i].IsFriendModeGroup())
				{
					if (SingletonManager.CommunityManager.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
					{
						RaceResult race_result = savedata.GetRaceResult(groups[i].events_[j].id_);
						
						track_desc.SetUnlocked(race_result.best_rank_, groups[i].events_[j]);

						// mark as (checking) for online highscore
						if (race_result.best_rank_ > 0)
						{
							// Rank -1 with empty names shows the tile as still checking until
							// setFriendsData calls UpdateTrackRank.
							track_desc.SetOnlineRanking(-1, string.Empty, string.Empty);
						}
					}
					else
					{
						track_desc.SetOnlineLocked(groups[i].events_[j]);
					}
					
				}
				else
				{
					bool unlocked = menu.full_unlock_ || series.IsTrackUnlocked(i, j, savedata);
					if (unlocked)
					{
						RaceResult race_result = savedata.GetRaceResult(groups[i].events_[j].id_);
						track_desc.SetUnlocked(race_result.best_rank_, groups[i].events_[j]);
					}
					else
					{
						track_desc.SetLocked(groups[i].events_[j]);
					}

				}
				
				track_groups_[i].trackdescriptors_[j] = track_desc;
			}
			
			// Counts filled groups, not individual tracks.
			active_tracks_++;
		}
		
		// start showing the track selection
		group_selection_.ShowPanel(null);
	}
	
	public void HideTrackSelection()
	{
		group_selection_.HidePanel(true, null);
	}
	
	public void ClearTrackSelection()
	{		
		// Nothing has been built, so there is nothing to destroy.
		if (active_tracks_ <= 0)
		{
			return;
		}
		
		if (track_groups_[0])
		{
			// Destroys every tile under group 0 whose object is not track_prefab_.
			TrackDescriptor[] ch = track_groups_[0].gameObject.GetComponentsInChildren<TrackDescriptor>();
			for (int i=0; i<ch.Length; ++i)
			{
				if (ch[i].gameObject != track_prefab_)
				{
					DestroyImmediate(ch[i].gameObject);
				}
			}
			// reset name, this is used to determine which event has been selected
			
			track_prefab_.name = "TrackPrefab";
		}
		
		// Clones from index 1 up are destroyed and their slots set to null; the next
		// createTrackGroups resets the array length.
		for (int i=1; i<track_groups_.Length; ++i)
		{
			if (track_groups_[i])
			{
				DestroyImmediate(track_groups_[i].gameObject);
				track_groups_[i] = null;
			}
		}
		
		active_tracks_ = 0;
		
		mover_active_ = false;
	}

	public bool AnimationActive()
	{
		if (group_selection_.AnimationActive())
		{
			return true;
		}

		return false;
	}
	
	public void UpdateTrackRank(int track, int rank, string owner_name, string owner_fb_id)
	{
		// The friend group is expected at index 3; a missing group or a track index out of range
		// is ignored.
		if ((track_groups_.Length < 4) || (track_groups_[3] == null) || (track_groups_[3].trackdescriptors_.Length <= track))
		{
			return;
		}
		track_groups_[3].trackdescriptors_[track].SetOnlineRanking(rank, owner_name, owner_fb_id);
	}

	public void SetNumberOfFriendChallenges(int num_challenges)
	{
		group_selection_.num_challenges_.text = num_challenges.ToString();
	}
	
	public void UpdateFriendsModeGroup()
	{
		bool connected = SingletonManager.CommunityManager.ComServiceState == CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN;
		if (connected)
		{
			// Friend group at index 3 shows unlocked when logged in, otherwise the connect prompt.
			track_groups_[3].SetUnlocked(true);
		}
		else
		{
			track_groups_[3].SetNeedToConnect(!SingletonManager.SaveGame.AcceptedOnlineService);
		}
	}
		
	public void SwitchToPreviousTrackGroup()
	{
		int new_group = GetCurrentGroup();
		
		// Stays put at the first group.
		if (new_group > 0)
		{
			SwitchToTrackGroup(new_group-1, false);
		}
	}
	
	public void SwitchToNextTrackGroup()
	{
		int new_group = GetCurrentGroup();
		
		if(new_group < (track_groups_.Length-1))
		{
			SwitchToTrackGroup(new_group+1, false);
		}
	}

	public void SwitchToTrackGroup(int group, bool instant)
	{
		if (group >= track_groups_.Length || mover_active_)
		{
			return;	
		}
		
		current_group_ = group;
		
		float new_group_pos = track_groups_[group].transform.localPosition.x;
		
		// Moves the panel by minus the group's x to center it; if the template sits at x 0, group
		// 2 sits at 2220 and the panel targets -2220.
		SpringPanel.Begin(panel_.gameObject,new Vector3(-new_group_pos, panel_t_.localPosition.y, 0f), instant ? 100f : spring_strength_);

		group_selection_.SelectGroup(group);
	}
	
	private void createTrackGroups(int num_groups)
	{
		// At least one slot is kept so the template at index 0 survives; slots beyond the old
		// length start as null.
		System.Array.Resize(ref track_groups_, Mathf.Max(1, num_groups));
		if (num_groups > 1)
		{
			
			for (int i=1; i<num_groups; ++i)
			{
				// Each clone copies group 0, is placed under the same parent, and keeps the
				// template's position until shifted below.
				track_groups_[i] = Object.Instantiate(track_groups_[0]) as TrackGroupDescriptor;
				// init tracks, i really hope the name is not used afterwards...
				Utils.SetChild(track_groups_[i].gameObject, track_groups_[0].transform.parent);
				
				// Clone i is offset i * 1110 from the template's x.
				track_groups_[i].transform.localPosition += new Vector3(i * group_pos_, 0f, 0f);
			}
		}
	}
	
	/// <summary>
	/// Example: with current_group_ 1 and panel x -1500, 1500/1110 is about 1.35, which is not
	/// below 1, so the threshold is 0.3 and the fraction 0.35 rounds up to 2. With current_group_
	/// 2, the same 1.35 uses threshold 0.7 and rounds down to 1.
	/// </summary>
	public int GetCurrentGroup()
	{
		int current_group = 0;
		
		float move_distance = Mathf.Abs(panel_t_.localPosition.x);
		float current_group_matched = move_distance / group_pos_;
		
		float add_predicion = current_group_matched < current_group_ ? 0.7f : 0.3f;

		int floor_val = Mathf.FloorToInt(current_group_matched);
		current_group = (current_group_matched - floor_val <= add_predicion) ? floor_val : Mathf.CeilToInt(current_group_matched);
		
		
		return current_group;
	}
	
	private void OnDragAnimationFinished()
	{
		if (mover_active_)
		{
			return;
		}
		
		
	}
	

	
	
	private void OnSpringFinished()
	{
		// After a drag settles, the selector highlights the group that is now centered.
		group_selection_.SelectGroup(GetCurrentGroup());
	}		
}
