// The start of the game: the game scene's screens after the race, as Unity loads them from its scene file. The
// rewards (the rank with its cash and the ranking, the XP, the daily challenges, the vehicle unlocked) and the
// message box of the race; hidden until the game shows them.
using UnityEngine;

public static partial class Scenes
{
	const int RANKING_LINES = 4;

	// the buttons of the rewards screen, each under its panel: continue (rank, XP), unlock the upcoming vehicle,
	// continue (vehicle), connect, continue (daily challenges), send a message
	static RewardsUI rewardsUI(SceneFile scene, GameObject parent)
	{
		RewardsUI ui = scene.Child<RewardsUI>(parent, "RewardsUI");
		GameObject go = ui.gameObject;

		ui.mode_name_ = scene.Child<UILabel>(go, "ModeName");
		ui.reward_category_ = scene.Child<UILabel>(go, "Category");
		ui.currency_status_ = currencyStatus(scene, scene.Child(go, "Currency"));
		GameObject icons = scene.Child(scene.Child(go, "Categories"), "Icons");
		ui.category_icons_ = uiObjects(scene, icons, "Icon", 3);

		ui.rank_rewards_ = rankRewards(scene, go);
		ui.challenge_rewards_ = challengeRewards(scene, go);
		ui.xp_rewards_ = xpRewards(scene, go);
		ui.car_reward_ = carReward(scene, go);
		ui.daily_challenge_reward_ = dailyChallengeUI(scene, go);

		ui.buttons_ = new UIEventTrigger[]
		{
			scene.Child<UIEventTrigger>(go, "ContinueButton"),     // on from the result: the rank, or the challenge's
			scene.Child<UIEventTrigger>(ui.xp_rewards_.gameObject, "ContinueButton"),
			scene.Child<UIEventTrigger>(ui.xp_rewards_.unlock_scaler_.gameObject, "UnlockButton"),
			ui.car_reward_.continue_bt_,
			scene.Child<UIEventTrigger>(ui.rank_rewards_.connect_bt_, "Button"),
			ui.daily_challenge_reward_.button_,
			scene.Child<UIEventTrigger>(ui.challenge_rewards_.gameObject, "MessageButton"),
		};

		go.SetActive(false);
		return ui;
	}

	// the rank, its trophy and cash, and the ranking of the race (or of the friends)
	static RankRewardDesc rankRewards(SceneFile scene, GameObject parent)
	{
		RankRewardDesc rank = panel<RankRewardDesc>(scene, parent, "RankReward");
		GameObject go = rank.gameObject;
		rank.rank_num_ = scene.Child<UILabel>(go, "Rank");
		rank.rank_desc_ = scene.Child<UILabel>(go, "RankDescription");
		rank.rank_num_small_ = scene.Child<UILabel>(go, "RankSmall");
		rank.result_desc_ = scene.Child<UILabel>(go, "Result");
		rank.mode_score_desc_ = new UILabel[] { scene.Child<UILabel>(go, "ScoreType") };
		rank.trophy_ = scene.Child<UISprite>(scene.Child(go, "Trophy"), "Sprite");
		rank.cash_desc_ = scene.Child<UILabel>(scene.Child(go, "Cash"), "Amount");
		rank.connect_bt_ = scene.Child(go, "Connect");
		GameObject challenge = scene.Child(go, "ChallengeCreator");
		rank.challenge_reward_label_ = scene.Child<UILabel>(challenge, "Amount");
		rank.challenge_reward_icon_ = scene.Child<UISprite>(challenge, "Icon");

		GameObject rankings = scene.Child(go, "Rankings");
		rank.rankings_ = new RewardsRanking[] { ranking(scene, rankings, "Race"), ranking(scene, rankings, "Friends") };
		return rank;
	}

	static RewardsRanking ranking(SceneFile scene, GameObject parent, string name)
	{
		RewardsRanking ranking = scene.Child<RewardsRanking>(parent, name);
		ranking.ranking_header_ = scene.Child<UILabel>(ranking.gameObject, "Header");
		ranking.friend_ranks_ = new UILabel[RANKING_LINES];
		ranking.friend_names_ = new UILabel[RANKING_LINES];
		ranking.friend_scores_ = new UILabel[RANKING_LINES];
		ranking.friend_bg_ = new UISprite[RANKING_LINES];
		ranking.friend_pictures_ = new UITexture[RANKING_LINES];
		for (int i = 0; i < RANKING_LINES; ++i)
		{
			GameObject line = scene.Child(ranking.gameObject, "Line" + i);
			ranking.friend_ranks_[i] = scene.Child<UILabel>(line, "Rank");
			ranking.friend_names_[i] = scene.Child<UILabel>(line, "Name");
			ranking.friend_scores_[i] = scene.Child<UILabel>(line, "Score");
			ranking.friend_bg_[i] = scene.Child<UISprite>(line, "Background");
			ranking.friend_pictures_[i] = scene.Child<UITexture>(line, "Picture");
		}
		return ranking;
	}

	// the XP bar, the level up and the vehicle to unlock next
	static XPRewardDesc xpRewards(SceneFile scene, GameObject parent)
	{
		XPRewardDesc xp = panel<XPRewardDesc>(scene, parent, "XPReward");
		GameObject go = xp.gameObject;

		XPBar bar = scene.Child<XPBar>(scene.Child(scene.Child(go, "XP"), "Bar"), "XPBar");
		bar.current_lvl_ = scene.Child<UILabel>(bar.gameObject, "Level");
		bar.endlvl_ = scene.Child<UILabel>(bar.gameObject, "NextLevel");
		bar.xp_add_ = scene.Child<UILabel>(bar.gameObject, "Added");
		bar.xp_total_ = scene.Child<UILabel>(bar.gameObject, "Total");
		bar.xp_desc_ = scene.Child<UILabel>(bar.gameObject, "Description");
		bar.bg_ = scene.Child<UISprite>(bar.gameObject, "Background");
		bar.fg_ = new UISprite[] { scene.Child<UISprite>(bar.gameObject, "Fill"), scene.Child<UISprite>(bar.gameObject, "FillEnd") };
		xp.xp_bar_ = bar;

		LevelUpDescriptor level_up = panel<LevelUpDescriptor>(scene, go, "LevelUp");
		level_up.level_ = scene.Child<UILabel>(level_up.gameObject, "Level");
		level_up.premium_ = scene.Child<UILabel>(level_up.gameObject, "Premium");
		level_up.standard_reward_ = scene.Child(level_up.gameObject, "StandardReward");
		level_up.car_reward_ = scene.Child(level_up.gameObject, "CarReward");
		level_up.car_name_ = scene.Child<UILabel>(level_up.car_reward_, "Name");
		level_up.car_picture_ = scene.Child<UITexture>(level_up.car_reward_, "Picture");
		xp.lvl_up_desc_ = level_up;

		GameObject upcoming = scene.Child(go, "UpcomingCar");
		xp.upcoming_reward_lvl_ = new UILabel[] { scene.Child<UILabel>(upcoming, "Level") };
		xp.upcoming_car_name_ = scene.Child<UILabel>(upcoming, "Name");
		xp.upcoming_performance_index_ = scene.Child<UILabel>(upcoming, "PerformanceIndex");
		xp.upcoming_series_name_ = scene.Child<UILabel>(scene.Child(upcoming, "Series"), "Name");
		xp.upcoming_series_types_ = new UILabel[] { scene.Child<UILabel>(upcoming, "SeriesType") };
		xp.upcoming_car_picture_ = scene.Child<UITexture>(upcoming, "Picture");
		xp.upcoming_unknown_ = scene.Child(go, "UnknownCar");
		xp.price_reduction_ = scene.Child<UILabel>(scene.Child(upcoming, "Reduction"), "Label");

		xp.lvl_scaler_ = scene.Add<TweenScale>(bar.current_lvl_.gameObject);
		xp.unlock_scaler_ = scene.Child<TweenScale>(scene.Child(go, "Unlock"), "Scaler");
		xp.unlock_price_ = scene.Child<UILabel>(xp.unlock_scaler_.gameObject, "Price");
		xp.lvl_scaler_.enabled = xp.unlock_scaler_.enabled = false;
		return xp;
	}

	// the message box of the race, as the menu's (the in-race store's messages); the credentials of the
	// competition (state 3: the player's name, e-mail, address and birth date, the terms' checkbox, buttons 3 to 6)
	// and a message to a friend (state 4, buttons 7 and 8) use it too
	static IngameMessageBox ingameMessageBox(SceneFile scene, GameObject parent)
	{
		IngameMessageBox box = messagebox<IngameMessageBox>(scene, parent, "MessageBox", 5, 9);
		box.input_fields_ = uiLabels(scene, box.states_[3], "Input", 10);
		box.checkbox_ = scene.Child<UIToggle>(box.states_[3], "TermsCheckbox");
		box.submit_bt_ = scene.Child<UISprite>(box.button_msg_[5].gameObject, "Background");
		return box;
	}
}
