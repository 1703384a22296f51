/*
 * Builds and switches the challenge-mode panels for `ChallengeMode`: the challenge list, track
 * selection, the create-challenge selector and the friend picker. Each list keeps its element 0 as
 * a template that stays in the scene. Rebuilding first destroys every clone at index 1 and above,
 * then clones the template, offsetting each clone by 360 units horizontally, with friends laid out
 * in a grid. `states_[0]` and `states_[1]` are the list and track panels, and the two tweened
 * selectors are overlays cleared when another view is chosen.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChallengeModeUI : MonoBehaviour 
{
	[SerializeField]
	public GameObject[] 			states_;
	[SerializeField]
	public GameObject 				create_challenge_card_;
	[SerializeField]
	public GameObject[] 			create_challenge_objs_;
	[SerializeField]
	public GameObject[] 			select_friends_objs_;
	[SerializeField]
	public GameObject[] 			empty_slots_;
	[SerializeField]
	public UILabel[] 				create_rewards_;
	[SerializeField]
	public UILabel 					fb_button_;
	[SerializeField]
	public UILabel[] 				gameservice_buttons_;
	[SerializeField]
	public AlphaTweenedPanel		create_challenge_selector_;
	[SerializeField]
	public AlphaTweenedPanel		friend_selector_;
	[SerializeField]
	public UIScrollView 			scroll_view_;
	[SerializeField]
	public TrackDescriptor[] 		tracks_;
	[SerializeField]
	public List<ChallengeCardDescriptor> 	challenges_;
	[SerializeField]
	public List<FriendEntryDescriptor> 		friends_;

	/// <summary>
	/// Page size for the friend grid; `ChallengeMode` also uses it as the paging step.
	/// </summary>
	public int max_friends_per_page_ = 9;

	//************************************
	//
	//************************************
	void Awake()
	{
	}

	//************************************
	// Visibility State
	//************************************
	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
	}

	//************************************
	//
	//************************************
	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}

	//************************************
	// States
	//************************************
	public void SetChallengeSelection(bool has_once_created_challenge, int reward)
	{
		// Swap between states
		NGUITools.SetActive(states_[0], true);
		NGUITools.SetActive(states_[1], false);

		// Reset state of tween panels
		if(create_challenge_selector_.AnimationActive())
		{
			create_challenge_selector_.ClearPanel();	
		}

		if(friend_selector_.AnimationActive())
		{
			friend_selector_.ClearPanel();	
		}
		
		// Set reward numbers according to selection
		if(has_once_created_challenge)
		{
			// Only the label that matches the creation history gets the reward; the label parents
			// are then toggled so exactly one of the two is visible.
			create_rewards_[1].text = Utils.GetFormattedNumber(reward);
		}
		else
		{
			create_rewards_[0].text = Utils.GetFormattedNumber(reward);
		}
		
		NGUITools.SetActive(create_rewards_[0].transform.parent.gameObject, !has_once_created_challenge);
		NGUITools.SetActive(create_rewards_[1].transform.parent.gameObject, has_once_created_challenge);
	}

	//************************************
	//
	//************************************
	public void SetTrackSelection()
	{
		// Swap between states
		NGUITools.SetActive(states_[1], true);
		NGUITools.SetActive(states_[0], false);
		
		// Reset state of tween panels
		if(create_challenge_selector_.AnimationActive())
		{
			create_challenge_selector_.ClearPanel();	
		}
		
		if(friend_selector_.AnimationActive())
		{
			friend_selector_.ClearPanel();	
		}
	}

	//************************************
	//
	//************************************
	public void SetCreateChallengeSelection(bool connected_to_platform, bool connected_to_fb)
	{
		// Both main panels are hidden because the creation selector is shown as an overlay.
		NGUITools.SetActive(states_[0], false);
		NGUITools.SetActive(states_[1], false);
		NGUITools.SetActive(create_challenge_objs_[2], true);
		NGUITools.SetActive(create_challenge_objs_[3], false);
		
		// Reset state of tween panels
		if(friend_selector_.AnimationActive())
		{
			friend_selector_.ClearPanel();
		}
		
		UpdateGameServiceStatus(connected_to_platform);
		UpdateFacebookStatus(connected_to_fb);
		create_challenge_selector_.ShowPanel(null);
	}

	//************************************
	//
	//************************************
	public void SetFriendSelection()
	{
		// Swap between states
		NGUITools.SetActive(states_[0], false);
		NGUITools.SetActive(states_[1], false);	

		// Reset state of tween panels
		if(create_challenge_selector_.AnimationActive())
		{
			create_challenge_selector_.ClearPanel();
		}
		
		friend_selector_.ShowPanel(null);
	}

	//************************************
	// Track List
	//************************************
	public void CreateTrackList(List<TrackDescription> tracks)
	{
		ClearTrackList();
		
		// Grows the array to fit all tracks; the template at slot 0 is never replaced.
		if(tracks_.Length < tracks.Count)
		{
			System.Array.Resize(ref tracks_, tracks.Count);
		}

		Transform tplate_trans = tracks_[0].transform;
		for(int i=0; i<tracks.Count; i++)
		{
			if(tracks[i] == null)
			{
				continue;
			}
			
			// Create new track if needed
			if(i > 0)
			{
				tracks_[i] = Instantiate(tracks_[0]) as TrackDescriptor;
				GameObject track = tracks_[i].gameObject;
				Utils.SetChild(track, tplate_trans.parent);
				
				// Places each clone to the right of the template; for example, i = 2 gives an x
				// offset of 720.
				Vector3 track_offset = new Vector3(i*360, 0.0f, 0.0f);
				track.transform.localPosition = tplate_trans.localPosition+track_offset;
			}
			
			// Update existing track
			tracks_[i].SetTrackInfo(tracks[i]);
		}
	}

	//************************************
	//
	//************************************
	public void ClearTrackList()
	{
		// Starts at 1 to keep the template. `DestroyImmediate` removes the old clones in the same
		// frame, before the new ones are placed.
		for(int i=1; i<tracks_.Length; i++)
		{
			if(tracks_[i])
			{
				DestroyImmediate(tracks_[i].gameObject);
				tracks_[i] = null;
			}
		}
	}

	//************************************
	// Challenge List
	//************************************
	public void CreateChallengeList(List<ChallengeDescription> challenges, int days_until_rechallenge)
	{
		ClearChallengeList();

		// Show correct reset of list (challenge card may shift with current page)
		if(scroll_view_.panel != null)
		{
			// Resets the scroll position and clip offset so the rebuilt list starts at its first
			// card.
			scroll_view_.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			scroll_view_.panel.clipOffset = new Vector2(0.0f, 0.0f);
		}

		int num_challenges = challenges == null ? 0 : challenges.Count;
		if(num_challenges <= 0)
		{
			// With no challenges, only the create card and every empty slot are shown.
			NGUITools.SetActive(create_challenge_card_, true);
			NGUITools.SetActive(challenges_[0].gameObject, false);

			for(int i=0; i<empty_slots_.Length; i++)
			{
				NGUITools.SetActive(empty_slots_[i], true);
			}

			return;
		}

		// From 10 challenges up, the create card is hidden and the template moves 360 units left
		// to take its slot.
		bool show_challenge_card = num_challenges < 10;

		NGUITools.SetActive(create_challenge_card_, show_challenge_card);
		NGUITools.SetActive(challenges_[0].gameObject, true);

		Transform tplate_trans = challenges_[0].transform;
		tplate_trans.localPosition = show_challenge_card ? new Vector3(0.0f, 0.0f, 0.0f) : new Vector3(-360.0f, 0.0f, 0.0f);

		bool own_challenge = false;
		int index = 0;
		string challenger = SingletonManager.SaveGame.CommunityID;
		for(int i=0; i<challenges.Count; i++)
		{
			if(!challenges[i].IsVisible)
			{
				continue;
			}

			own_challenge = challenges[i].OwnChallenge;
			// Looks up the other party: the challengee for own challenges, otherwise the
			// challenger. If that fails, it tries the opposite role when the local player holds
			// the looked-up role.
			Friend friend = SingletonManager.CommunityManager.GetFriendInfo(own_challenge ? challenges[i].Challengee : challenges[i].Challenger);

			// For own challenges, we should create/update cards we created and received
			if(friend == null)
			{
				if(own_challenge && challenger == challenges[i].Challengee)
				{
					friend = SingletonManager.CommunityManager.GetFriendInfo(challenges[i].Challenger);
				}
				else if(!own_challenge && challenger == challenges[i].Challenger)
				{
					friend = SingletonManager.CommunityManager.GetFriendInfo(challenges[i].Challengee);
				}
			}

			if(friend == null)
			{
				// Challenges whose opponent has no friend info get no card and do not count toward
				// the index.
				continue;
			}

			// Create new challenge if needed
			if(index > 0)
			{
				// Reuses slots that are already in the list, which are null after clearing, and
				// appends when there are more cards than slots.
				if(index < challenges_.Count)
				{
					challenges_[index] = Instantiate(challenges_[0]) as ChallengeCardDescriptor;
				}
				else 
				{
					challenges_.Add(Instantiate(challenges_[0]) as ChallengeCardDescriptor);
				}

				GameObject challenge = challenges_[index].gameObject;
				Utils.SetChild(challenge, tplate_trans.parent);
				
				Vector3 challenge_offset = new Vector3(index*360, 0.0f, 0.0f);
				challenge.transform.localPosition = tplate_trans.localPosition + challenge_offset;
			}
			
			challenges_[index].Init(challenges[i], friend, days_until_rechallenge);
			index++;
		}

		for(int i=0; i<empty_slots_.Length; i++)
		{
			// Empty slots fill the positions after the placed cards; for example, 1 card hides
			// slot 0 and shows the rest.
			NGUITools.SetActive(empty_slots_[i], i >= index);
		}

		// If list contains only own challenges, show create new card and hide remaining ones
		if(index <= 0)
		{
			// If every challenge was filtered out, it falls back to the same view as an empty
			// list.
			NGUITools.SetActive(create_challenge_card_, true);
			NGUITools.SetActive(challenges_[0].gameObject, false);
		}
	}

	//************************************
	//
	//************************************
	public void ClearChallengeList()
	{
		for(int i=1; i<challenges_.Count; i++)
		{
			if(challenges_[i])
			{
				DestroyImmediate(challenges_[i].gameObject);
				challenges_[i] = null;
			}
		}
	}

	//************************************
	//
	//************************************
	public void RemoveChallengeFromList(GameObject obj)
	{
		if(challenges_ == null || challenges_.Count < 0)
		{
			return;
		}
		
		int obj_index = -1;
		// Whether the first card is active decides which offset the shifted cards get.
		bool display_create_card = challenges_[0].gameObject.activeSelf;
		Transform tplate_trans = challenges_[0].transform;

		// Mark for deletion and gather new card position
		for(int i=0; i<challenges_.Count; i++)
		{
			// Does card state implies challenge is to removed
			if(obj_index < 0 && challenges_[i] && challenges_[i].gameObject == obj)
			{
				obj_index = i;
			}
			// Does connected card exist to set new card position to
			else if(obj_index >= 0 && challenges_[i])
			{
				// Each card after the removed one moves one slot left; for example, with the flag
				// set, index 3 goes to x = 720 from the template.
				Vector3 challenge_offset = display_create_card ? new Vector3((i-1)*360, 0.0f, 0.0f) : new Vector3((i-2)*360, 0.0f, 0.0f);
				challenges_[i].transform.localPosition = tplate_trans.localPosition + challenge_offset;
			}
		}

		// The template at index 0 is only hidden, never destroyed, because later rebuilds clone
		// it.
		if(obj_index == 0)
		{
			display_create_card = false;
			NGUITools.SetActive(challenges_[0].gameObject, false);
		}
		else if (obj_index > 0)
		{
			DestroyImmediate(challenges_[obj_index].gameObject);
			challenges_.RemoveAt(obj_index);
		}

		// Disable placeholders
		int num_challenges = challenges_ == null ? 0 : challenges_.Count;
		if(!display_create_card)
		{
			--num_challenges;
		}

		// Only the first two empty slots are updated, based on the remaining count minus the
		// hidden template.
		for(int i=0; i<2; i++)
		{
			NGUITools.SetActive(empty_slots_[i], i >= num_challenges);
		}
	}

	//************************************
	// Friends List
	//************************************
	public void CreateFriendsList(List<Friend> friends, int start_index, bool is_fb_selection)
	{
		ClearFriendList();

		// display fb icon or search icon depending on method
		NGUITools.SetActive(select_friends_objs_[0].gameObject, is_fb_selection);

		if(friends == null || friends.Count <= 0)
		{
			NGUITools.SetActive(friends_[0].gameObject, false);
			NGUITools.SetActive(select_friends_objs_[1].gameObject, false);
			NGUITools.SetActive(select_friends_objs_[2].gameObject, false);
			return;
		}

		NGUITools.SetActive(friends_[0].gameObject, true);
		// The previous button appears past the first page and the next button while more friends
		// follow; for example, with 20 friends, start 9 shows next (9 + 9 < 20) but start 18 does
		// not.
		NGUITools.SetActive(select_friends_objs_[1].gameObject, start_index > 0);
		NGUITools.SetActive(select_friends_objs_[2].gameObject, start_index+max_friends_per_page_ < friends.Count);

		Transform tplate_trans = friends_[0].transform;
		int index = 0;
		for(int i=start_index; i<friends.Count; i++)
		{
			if(index >= max_friends_per_page_)
			{
				break;
			}

			if(index > 0)
			{
				if(index < friends_.Count)
				{
					friends_[index] = Instantiate(friends_[0]) as FriendEntryDescriptor;
				}
				else 
				{
					friends_.Add(Instantiate(friends_[0]) as FriendEntryDescriptor);
				}
				
				GameObject friend = friends_[index].gameObject;
				Utils.SetChild(friend, tplate_trans.parent);
				
				// A three-column grid with rows 100 units apart; for example, index 4 is at column
				// 1 (x = 360) and row 1 (y = -100).
				Vector3 friend_offset = new Vector3((index%3)*360, (index/3)*-100, 0.0f);
				friend.transform.localPosition = tplate_trans.localPosition+friend_offset;
			}

			friends_[index].Init(friends[i]);
			index++;
		}
	}

	//************************************
	//
	//************************************
	public void ClearFriendList()
	{
		for(int i=1; i<friends_.Count; i++)
		{
			if(friends_[i])
			{
				DestroyImmediate(friends_[i].gameObject);
				friends_[i] = null;
			}
		}
	}

	//************************************
	// Buttons
	//************************************
	public void UpdateFacebookStatus(bool connected)
	{
		// A connected button shows the service name; otherwise it shows the localized connect
		// label.
		fb_button_.text = connected ? "Facebook" : Localization.Get("BT_CONNECT");
	}

	//************************************
	//
	//************************************
	public void UpdateGameServiceStatus(bool connected)
	{
		gameservice_buttons_[0].text = connected ? "Google Play" : Localization.Get("BT_CONNECT");
	}
}
