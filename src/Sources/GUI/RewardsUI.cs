/*
 * Drives the post-race rewards screen. It switches one category label and icon set between the
 * ranking, time challenge, driver XP, car unlock and daily challenge panels. It also updates the
 * cash and premium counters, resizes their backgrounds and runs a paged friend picker. Init must
 * run first so the buttons send their clicks to the receiver, and each Set or Show method hides
 * the panels that would overlap it. Picking a friend passes the challenge to CommunityManager and
 * credits a reward to both the save game and the counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardsUI : MonoBehaviour
{
	public UILabel mode_name_;
	public CurrencyStatus currency_status_;

	// rank reward stuff
	public RankRewardDesc rank_rewards_;
	public ChallengeRewardDesc challenge_rewards_;
	public XPRewardDesc xp_rewards_;
	public CarRewardDescriptor car_reward_;
	public DailyChallengeUI daily_challenge_reward_;

	public UILabel reward_category_;
	public UIEventTrigger[] buttons_;
	public GameObject[] category_icons_;
	
	public AlphaTweenedPanel friends_selector_;
	public GameObject[] select_friends_objs_;
	/// <summary>
	/// Element 0 is the template entry placed in the scene; entries 1 and up are clones made by
	/// setFriendsList and destroyed by ClearFriendList.
	/// </summary>
	public List<FriendEntryDescriptor> friends_;
	/// <summary>
	/// Index, in the not-challenged friend list, of the first entry on the current page; it moves
	/// in steps of max_friends_per_page_.
	/// </summary>
	private int start_index_;
	private int max_friends_per_page_ = 9;
	
	public void Init(MonoBehaviour receiver)
	{
		mode_name_.text =  Localization.Get(SingletonManager.GameScene.gamemode_.type_.ToString() ); 

		// Index i of this array is the message sent by buttons_[i], so button order in the scene
		// matters; index 6 is the send-message button that SetChallengeReward toggles. Any button
		// past the seventh is left unwired by the loop below.
		string[] receiver_calls = { 
			"OnRewardsFinished", 
			"OnRewardsFinished", 
			"OnRewardUnlocked" , 
			"OnRewardsFinished", 
			"OnConnectToCommunity", 
			"OnRewardsFinished" ,
			"OnShowMessageInputBox"
		};

		for(int i=0; i<buttons_.Length; i++)
		{
			if(i >= receiver_calls.Length)
				break;
			buttons_[i].SetOnClickTrigger(receiver, receiver_calls[i]);
		}
	}
	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
	}
	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}

	public void SetPlayerStats(int cash, int premium)
	{
		currency_status_.Init(cash, premium);
	}

	public void AddCash(int old_cash, int cash_add)
	{
		// The label is set to the final total before measuring, so organizeStatsPositions sizes
		// the backgrounds for the new number rather than the old one.
		currency_status_.playercash_.text = Utils.GetFormattedNumber(old_cash + cash_add);
		organizeStatsPositions();
		currency_status_.AddCash(old_cash, cash_add);
	}

	public IEnumerator AddCash(int old_cash, int cash_add, float delay)
	{
		yield return new WaitForSeconds(delay);
		AddCash(old_cash, cash_add);
	}

	public IEnumerator AddPremium(int old_premium, int premium_add, float delay)
	{
		yield return new WaitForSeconds(delay);

		currency_status_.playerstars_.text = Utils.GetFormattedNumber(old_premium + premium_add);
		organizeStatsPositions();
		currency_status_.AddPremium(old_premium, premium_add);
	}

	/// <summary>
	/// Widens each currency background to fit its printed label plus fixed padding, with a minimum
	/// width, and places the cash background a set distance left of the stars background. Example:
	/// a stars label 50.3 px wide gives ceil 51 + 120 = 171, raised to 176. The cash offset is 51 +
	/// 45 = 96, raised to 106. A cash label 80 px wide gives 80 + 86 = 166.
	/// </summary>
	private void organizeStatsPositions()
	{
		UILabel cash_label = currency_status_.playercash_;
		UILabel stars_label = currency_status_.playerstars_;

		float bg_size = 0.0f;

		Transform cash_bg_transform = cash_label.transform.parent;
		Transform stars_bg_transform = stars_label.transform.parent;

		Vector2 label_size;

		label_size = stars_label.printedSize;
		bg_size = Mathf.CeilToInt(label_size.x) + 120;
		if(bg_size < 176)
		    bg_size = 176;

		currency_status_.stars_bg_.width = (int)bg_size;

		bg_size = Mathf.CeilToInt(label_size.x) + 45;
		if(bg_size < 106)
		    bg_size = 106;

		cash_bg_transform.localPosition = 
			new Vector3(stars_bg_transform.localPosition.x - bg_size, cash_bg_transform.localPosition.y, 0);

		label_size = cash_label.printedSize;
		bg_size = Mathf.CeilToInt(label_size.x) + 86;
		if(bg_size < 142)
		    bg_size = 142;

		currency_status_.cash_bg_.width = (int)bg_size;
	}

	public void SetRankReward(LastResult result, bool logged_in)
	{
		// category label
		reward_category_.text = Localization.Get("LB_RWD_RANKING");

		// category icons
		for(int i=0; i<category_icons_.Length; i++)
			NGUITools.SetActive(category_icons_[i], i==0);

		// display rank sprites
		rank_rewards_.ShowRewardDescription(result.rank_, result.cash_won_, 
			result.score_txt_, result.score_type_, logged_in);
	}
	public void HideRankReward()
	{
		NGUITools.SetActive(rank_rewards_.gameObject, false);
		NGUITools.SetActive(challenge_rewards_.gameObject, false);
	}

	public void SetChallengeReward(bool won, int reward, bool show_msg_button, ChallengeUploadDescription challenge, SaveGame savedata)
	{
		// category label
		reward_category_.text = Localization.Get("TIME_CHALLENGE");

		// category icons
		for(int i=0; i<category_icons_.Length; i++)
			NGUITools.SetActive(category_icons_[i], i==1);

		// display rank sprites
		challenge_rewards_.ShowRewardDescription(won, reward, challenge, savedata);

		NGUITools.SetActive(buttons_[6].gameObject, show_msg_button);
	}

	public void DisableSendMessageButton()
	{
		NGUITools.SetActive(buttons_[6].gameObject, false);
	}


	// xp stuff
	public void SetXPInfo(int current_lvl, int current_xp, float current_perc, System.Action callback)
	{
		// category label
		reward_category_.text = Localization.Get("LB_RWD_DRIVERXP");

		// category icons
		for(int i=0; i<category_icons_.Length; i++)
			NGUITools.SetActive(category_icons_[i], i==1);

		// Clears the ranking, challenge and daily panels so they do not overlap the XP panel; the
		// icon loop above selects icon 1, the same icon the challenge view uses.
		HideRankReward();
		HideDailyChallengeReward();

		xp_rewards_.ShowRewardDescription(current_lvl, current_xp, current_perc);
		xp_rewards_.ShowPanel(callback);
	}
	public void ShowXPGain(XPGain xp_info, float start_delay, GameObject callback)
	{
		StartCoroutine(xp_rewards_.StartXPBar(xp_info, start_delay, callback));
	}
	public void HideXPReward()
	{
		xp_rewards_.ShowUnlockButton(false);
		NGUITools.SetActive(xp_rewards_.xp_bar_.transform.parent.gameObject, false);
	}
	public void ReShowXPReward(bool show_unlock)
	{
		HideLevelUpReward();
		HideCarReward();

		// category label
		reward_category_.text = Localization.Get("LB_RWD_DRIVERXP");

		xp_rewards_.ShowUnlockButton(show_unlock);

		// ShowCarReward hides the bar's grandparent and HideXPReward hides only its parent, so
		// both levels are re-enabled here.
		NGUITools.SetActive(xp_rewards_.xp_bar_.transform.parent.parent.gameObject, true);
		NGUITools.SetActive(xp_rewards_.xp_bar_.transform.parent.gameObject, true);
	}
	public void ShowLevelUpReward(int new_lvl, int num_premium, UpcomingCarReward car_reward)
	{
		// When no premium was granted, no level-up panel is shown and the XP panel is left as it
		// is.
		if(num_premium <= 0)
			return;

		HideXPReward();
		HideCarReward();

		reward_category_.text = Localization.Get("LB_RWD_DRIVERXP");
		// The second argument comes from integer division: 30 premium at 10 per level-up gives 3,
		// and 25 gives 2.
		xp_rewards_.lvl_up_desc_.Init(new_lvl, num_premium / SingletonManager.GameConfig.premium_per_levelup_);

		// The car variant shows only when an upcoming car exists and the new level meets its
		// required level; otherwise the standard reward plays.
		if(car_reward != null && car_reward.required_level_ <= new_lvl)
			StartCoroutine(xp_rewards_.lvl_up_desc_.ShowCarReward(car_reward));
		else
			StartCoroutine(xp_rewards_.lvl_up_desc_.ShowStandardReward());
	}

	public void HideLevelUpReward()
	{
		NGUITools.SetActive(xp_rewards_.lvl_up_desc_.gameObject, false);
	}


	// car reward
	public void ShowCarReward(UpcomingCarReward car_reward)
	{
		HideXPReward();
		HideLevelUpReward();

		reward_category_.text = Localization.Get("LB_RWD_CARUNLOCK");

		// category icons
		for(int i=0; i<category_icons_.Length; i++)
			NGUITools.SetActive(category_icons_[i], i==2);

		NGUITools.SetActive(xp_rewards_.xp_bar_.transform.parent.parent.gameObject, false);
		car_reward_.ShowReward(car_reward);
	}
	public void HideCarReward()
	{
		NGUITools.SetActive(car_reward_.gameObject, false);
	}


	// daily challenge reward
	public void ShowDailyChallengeReward(Challenge[] challenges, SaveGame savedata)
	{
		HideRankReward();

		reward_category_.text = Localization.Get("LB_RWD_DAILYS");
		
		// category icons
		for(int i=0; i<category_icons_.Length; i++)
			NGUITools.SetActive(category_icons_[i], i==0);
		
		daily_challenge_reward_.CreateChallengeCards(challenges, savedata, false, null);
		daily_challenge_reward_.ShowPanel(null);
	}
	public void HideDailyChallengeReward()
	{
		daily_challenge_reward_.ClearPanel();
	}


	// friends dialog
	public void ShowFriendsDialog()
	{
		// Always opens on the first page; the ranking panel and the category icons' container are
		// hidden while the picker is up, and HideFriendsDialog restores them.
		start_index_ = 0;
		NGUITools.SetActive(rank_rewards_.gameObject, false);
		NGUITools.SetActive(category_icons_[0].transform.parent.parent.gameObject, false);
		friends_selector_.ShowPanel(null);
		ClearFriendList();
		setFriendsList();
	}

	public void ClearFriendList()
	{
		// Starts at 1 so the template at index 0 survives; slots are nulled rather than removed,
		// and setFriendsList refills them by index.
		for(int i=1; i<friends_.Count; i++)
		{
			if(friends_[i])
			{
				GameObject.DestroyImmediate(friends_[i].gameObject);
				friends_[i] = null;
			}
		}
	}

	private void setFriendsList()
	{
		CommunityManager com = SingletonManager.CommunityManager;
		List<Friend> friends = com.GetNotChallengedFriends();

		// Element 0 shows only with a Facebook connection; elements 1 and 2 act as previous and
		// next controls, shown when earlier or later friends exist.
		NGUITools.SetActive(select_friends_objs_[0].gameObject, com.IsConnectedToFacebook());

		// With no friends, the template is hidden and neither page control shows.
		if(friends == null || friends.Count <= 0)
		{
			NGUITools.SetActive(friends_[0].gameObject, false);
			NGUITools.SetActive(select_friends_objs_[1].gameObject, false);
			NGUITools.SetActive(select_friends_objs_[2].gameObject, false);
			return;
		}

		NGUITools.SetActive(friends_[0].gameObject, true);
		NGUITools.SetActive(select_friends_objs_[1].gameObject, start_index_ > 0);
		// Example: with 20 friends and start_index_ at 9, entries 9 to 17 are shown, and both
		// controls are visible since 9 > 0 and 18 < 20.
		NGUITools.SetActive(select_friends_objs_[2].gameObject, 
			start_index_ + max_friends_per_page_ < friends.Count);

		// first one is the original one
		Transform first_desc = friends_[0].transform;

		int count = 0;
		for(int i=start_index_; i<friends.Count; i++)
		{
			if(count >= max_friends_per_page_)
				break;

			// Slot 0 reuses the template; each later slot gets a fresh clone, stored in a nulled
			// slot or appended when the list is too short.
			if(count > 0)
			{
				if(count < friends_.Count)
					friends_[count] = Instantiate(friends_[0]) as FriendEntryDescriptor;
				else
					friends_.Add(Instantiate(friends_[0]) as FriendEntryDescriptor);

				GameObject child = friends_[count].gameObject;
				Utils.SetChild(child, first_desc.parent);
				// Lays entries out in a three-column grid relative to the template: count 4 is
				// column 1, row 1, giving an offset of (360, -100).
				Vector3 pos_offset = new Vector3((float)(count % 3) * 360, (float)(count / 3) * -100, 0);
				child.transform.localPosition = first_desc.localPosition + pos_offset;
			}

			friends_[count].Init(friends[i]);
			
			count++;
		}
	}

	public void HideFriendsDialog()
	{
		friends_selector_.HidePanel(null);
		NGUITools.SetActive(rank_rewards_.gameObject, true);
		NGUITools.SetActive(category_icons_[0].transform.parent.parent.gameObject, true);
	}

	public void OnFriendSelected(GameObject obj)
	{
		HideFriendsDialog();
		rank_rewards_.HideChallengeCreator();

		CommunityManager com = SingletonManager.CommunityManager;
		// The clicked entry's GameObject name is read as the Facebook id for the lookup.
		string facebook_id = obj.name;
		Friend info = com.GetFriendInfo(facebook_id);

		if(info == null)
			return;

		// A reward is paid only when CommunityManager accepts this friend as the challengee. The
		// upload coroutine runs on CommunityManager, so it keeps running if this panel is
		// deactivated.
		if(com.OverrideChallengee(facebook_id))
		{
			com.StartCoroutine(com.UploadScore(null));

            SaveGame savedata = SingletonManager.SaveGame;
            // True when the save game has no created challenge yet. That first creation pays the
            // first-time reward in premium and sets the flag; later creations pay the standard
            // reward in cash.
            bool had_challenged = !savedata.has_created_challenge_;
            int reward = had_challenged ? SingletonManager.GameConfig.challengemode_.firsttime_reward_ :
                SingletonManager.GameConfig.challengemode_.std_reward_;

            if(had_challenged)
            {
                // The counter animation starts from the value before the reward, and the save
                // total is raised right after, so both end on the same number.
                StartCoroutine(AddPremium(savedata.current_premium_, reward, 0));
                savedata.has_created_challenge_ = true;
                savedata.current_premium_ += reward;
            }
            else
            {
                StartCoroutine(AddCash(savedata.current_cash_, reward, 0));
                savedata.current_cash_ += reward;
            }
		}
	}

	public void OnInviteFriends()
	{
		SingletonManager.CommunityManager.Facebook.ShowInviteFriends();
	}

	public void OnPreviousFriends()
	{
		// Clamped at 0; OnNextFriends needs no clamp because its control only shows when more
		// friends remain.
		start_index_ -= max_friends_per_page_;
		if(start_index_ <= 0)
			start_index_ = 0;
		ClearFriendList();
		setFriendsList();
	}

	public void OnNextFriends()
	{
		start_index_ += max_friends_per_page_;
		ClearFriendList();
		setFriendsList();
	}
}
