// The start of the game: the menu states that the top menu and the start open, as they stand in the menu
// scene with their UI: the statistics, the objectives, the battery's recharge, the level change, the message
// pop-up and the competition. Each state stands on a root named as the state machine names it; its UI stands
// under the menu, hidden until the state shows it. A button sends its message to its state (NGUI's
// UIButtonMessage), as the scene wires it.
using UnityEngine;

public static partial class Scenes
{
	static void infoStates(SceneFile scene, MenuSceneBase menu, MainMenu main)
	{
		GameObject root = menu.gameObject;
		SharedTopMenu top = menu.top_menu_;

		Statistics statistics = scene.Add<Statistics>(scene.Root("Statistics"));
		statistics.ui_ = statisticsUI(scene, root);
		statistics.top_menu_ = top;

		Objectives objectives = scene.Add<Objectives>(scene.Root("Objectives"));
		objectives.ui_ = objectivesUI(scene, root, objectives.gameObject);
		objectives.top_menu_ = top;

		BatteryChargeState battery = scene.Add<BatteryChargeState>(scene.Root("BatteryChargeState"));
		battery.ui_ = batteryUI(scene, root, battery.gameObject);
		battery.top_menu_ = top;

		LevelChangeState level = scene.Add<LevelChangeState>(scene.Root("LevelChangeState"));
		level.ui_ = levelUpUI(scene, root, level.gameObject);
		level.topmenu_ = top;

		scene.Add<MessagePopUpState>(scene.Root("MessagePopUpState")).topmenu_ = top;

		CompetitionState competition = scene.Add<CompetitionState>(scene.Root("CompetitionState"));
		competition.ui_ = competitionUI(scene, root, competition.gameObject);
		competition.top_menu_ = top;
		main.competition_ = competition.ui_;
	}

	// ---- the statistics: the player's card, the races won, the events and vehicles of the game ----

	static StatisticsUI statisticsUI(SceneFile scene, GameObject parent)
	{
		StatisticsUI ui = scene.Child<StatisticsUI>(parent, "StatisticsUI");
		ui.window_ = panel<PositionTweenedPanel>(scene, ui.gameObject, "Window");
		GameObject go = ui.window_.gameObject;
		ui.player_name_ = scene.Child<UILabel>(go, "PlayerName");
		ui.player_pic_ = scene.Child<UITexture>(go, "Picture");
		ui.default_pic_ = scene.Child<UITexture>(go, "DefaultPicture");
		ui.common_stats_values_ = uiLabels(scene, go, "Stat", 4);     // cup races, friends' races, perfect laps, crashes
		ui.events_overview_ = scene.Child<UILabel>(go, "EventsOverview");
		ui.event_progress_ = scene.Child<UILabel>(go, "EventProgress");
		ui.event_progressbar_ = scene.Child<UISlider>(go, "EventProgressBar");
		ui.cars_overview_ = scene.Child<UILabel>(go, "CarsOverview");
		ui.car_progress_ = scene.Child<UILabel>(go, "CarProgress");
		ui.car_progressbar_ = scene.Child<UISlider>(go, "CarProgressBar");
		ui.gameObject.SetActive(false);
		return ui;
	}

	// ---- the objectives: an entry for each daily challenge and objective, its claim button named after it ----

	static ObjectivesRewardDesc objectivesUI(SceneFile scene, GameObject parent, GameObject state)
	{
		ObjectivesRewardDesc ui = panel<ObjectivesRewardDesc>(scene, parent, "ObjectivesUI");
		ui.scroll_view_ = scene.Child<UIScrollView>(ui.gameObject, "ScrollView");
		ui.overview_label_ = scene.Child<UILabel>(ui.gameObject, "Overview");
		ui.achievements_bt_ = menuButton(scene, ui.gameObject, "AchievementsButton", state, "OnShowAchievements");

		// the first entry; the game copies it for the others
		ObjectivesDescriptor entry = scene.Child<ObjectivesDescriptor>(ui.scroll_view_.gameObject, "Objective");
		entry.desc_ = scene.Child<UILabel>(entry.gameObject, "Description");
		entry.progress_ = scene.Child<UILabel>(entry.gameObject, "Progress");
		entry.reward_ = scene.Child<UILabel>(entry.gameObject, "Reward");
		entry.progress_bar_ = scene.Child<UISprite>(entry.gameObject, "ProgressBar");
		entry.badges_ = new UISprite[3];
		for (int i = 0; i < entry.badges_.Length; ++i)
			entry.badges_[i] = scene.Child<UISprite>(entry.gameObject, "Badge" + i);
		entry.claim_bt_ = menuButton(scene, entry.gameObject, "ClaimButton", state, "OnObjectiveSelected");
		ui.objectives_ = new ObjectivesDescriptor[] { entry };
		return ui;
	}

	// ---- the battery: the time until it is charged, its recharge for premium or for a clip ----

	static BatteryRechargeUI batteryUI(SceneFile scene, GameObject parent, GameObject state)
	{
		BatteryRechargeUI ui = panel<BatteryRechargeUI>(scene, parent, "BatteryUI");
		GameObject go = ui.gameObject;
		ui.states_ = uiObjects(scene, go, "State", 4);     // charges missing, full; without clips, with clips
		ui.full_charge_txt_ = scene.Child<UILabel>(ui.states_[0], "ChargedIn");
		ui.charge_time_ = scene.Child<UILabel>(ui.states_[0], "Time");
		GameObject recharge = menuButton(scene, ui.states_[0], "RechargeButton", state, "OnRechargePressed");
		ui.charge_costs_ = new UILabel[] { scene.Child<UILabel>(recharge, "Price") };
		ui.free_recharge_ = scene.Child<UILabel>(ui.states_[1], "Full");
		GameObject clip = menuButton(scene, ui.states_[3], "ClipButton", state, "OnViewClipPressed");
		scene.Add<BoxCollider>(clip);
		ui.ad_button_ = scene.Child<UISprite>(clip, "Background");
		ui.back_bt_ = menuButton(scene, go, "CloseButton", state, "OnExecuteBack");
		return ui;
	}

	// ---- the level change: the new level and its premium, the vehicle it brings ----

	static LevelUpDescriptor levelUpUI(SceneFile scene, GameObject parent, GameObject state)
	{
		LevelUpDescriptor ui = panel<LevelUpDescriptor>(scene, parent, "LevelUpUI");
		GameObject go = ui.gameObject;
		ui.level_ = scene.Child<UILabel>(go, "Level");
		ui.standard_reward_ = scene.Child(go, "Reward");
		ui.premium_ = scene.Child<UILabel>(ui.standard_reward_, "Premium");
		ui.car_reward_ = scene.Child(go, "CarReward");
		ui.car_name_ = scene.Child<UILabel>(ui.car_reward_, "Name");
		ui.car_picture_ = scene.Child<UITexture>(ui.car_reward_, "Picture");
		menuButton(scene, go, "ContinueButton", state, "OnContinue");
		return ui;
	}

	// ---- the competition: its name, text and end, its prizes and the best of its leaderboard ----

	static CompetitionOverview competitionUI(SceneFile scene, GameObject parent, GameObject state)
	{
		CompetitionOverview ui = panel<CompetitionOverview>(scene, parent, "CompetitionUI");
		GameObject go = ui.gameObject;
		ui.competition_name_ = scene.Child<UILabel>(go, "Name");
		ui.competition_text_ = scene.Child<UILabel>(go, "Text");
		ui.ends_in_ = scene.Child<UILabel>(go, "EndsIn");
		ui.competition_image_ = scene.Child<UITexture>(go, "Image");
		ui.prize_descs_ = uiLabels(scene, scene.Child(go, "Prizes"), "Prize", 3);     // the ranks, cash, premium
		ui.states_ = uiObjects(scene, go, "State", 2);     // loading, the leaderboard
		GameObject board = ui.states_[1];
		const int LINES = 3;
		ui.names_ = new UILabel[LINES];
		ui.scores_ = new UILabel[LINES];
		ui.score_diffs_ = new UILabel[LINES - 1];     // behind the first
		ui.pics_ = new UITexture[LINES];
		for (int i = 0; i < LINES; ++i)
		{
			GameObject line = scene.Child(board, "Rank" + i);
			ui.names_[i] = scene.Child<UILabel>(line, "Name");
			ui.scores_[i] = scene.Child<UILabel>(line, "Score");
			ui.pics_[i] = scene.Child<UITexture>(line, "Picture");
			if (i > 0)
				ui.score_diffs_[i - 1] = scene.Child<UILabel>(line, "Difference");
			line.SetActive(false);
		}
		ui.player_desc_ = new UILabel[] { scene.Child<UILabel>(scene.Child(board, "Player"), "Rank") };
		menuButton(scene, go, "RaceButton", state, "OnCompetitionAccepted");
		menuButton(scene, go, "RankingButton", state, "OnCompetitionLB");
		return ui;
	}
}
