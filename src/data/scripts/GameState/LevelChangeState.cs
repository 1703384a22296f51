/*
 * Shows the level-up screen after XP changes by comparing the level computed from current XP with
 * the saved level; with no gain the state passes straight on. On a gain, OnContinue grants premium
 * currency per level gained, stores the new level and saves before moving on. In both cases the
 * next state is PromotionState when DaysSinceLastDaily is 0 or less, otherwise
 * DailyChallengeState.
 */
using UnityEngine;
using System.Collections;

public class LevelChangeState : GameState
{
    public LevelUpDescriptor ui_;
    public SharedTopMenu topmenu_;

    private int lvl_diff_ = 0;

    public override void OnLoad()
    {
    }

    public override void OnEnter(Hashtable info)
    {
        SaveGame savegame = SingletonManager.SaveGame;
        MenuSceneBase ms_ = SingletonManager.MenuScene;
        int old_lvl = savegame.current_playerlvl_;
        int new_lvl = ms_.gameconfig_.levelsys_.GetCurrentPlayerLevel(savegame.current_xp_);
        // Can span several levels, e.g. saved level 4 and XP level 6 gives 2.
        lvl_diff_ = new_lvl - old_lvl;

        if (lvl_diff_ <= 0)
        {
            string next_state = ((savegame.DaysSinceLastDaily <= 0) ? "PromotionState" : "DailyChallengeState");
            SingletonManager.GameStateManager.changeState(next_state);
        }
        else
        {
            ui_.Init(new_lvl, lvl_diff_);
            ui_.ShowPanel(onUIShown);
            ms_.InitTopMenu();
            topmenu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITHOUT_BACK_BUTTON, null);
            topmenu_.Show();
        }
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


    public override bool HasPendingTasks() { return false; }

    public override void OnGUIUpdate()
    {
        // If we want to draw something directly
    }

    //// Helpers ////

    private void onUIShown()
    {
        // The reward display starts only once the panel has finished showing.
        StartCoroutine(ui_.ShowStandardReward());
    }

    public void OnContinue()
    {
        SaveGame savegame = SingletonManager.SaveGame;
        GameConfig game_config = SingletonManager.MenuScene.gameconfig_;
        int curr_prem = savegame.current_premium_;
        // E.g. 5 premium per level and 2 levels gained gives 10.
        int reward_prem = game_config.premium_per_levelup_ * lvl_diff_;
        string next_state = ((savegame.DaysSinceLastDaily <= 0) ? "PromotionState" : "DailyChallengeState");

        // Receives the balance before the reward is added.
        topmenu_.AddPremium(curr_prem, reward_prem);
        savegame.current_premium_ += reward_prem;
        savegame.current_playerlvl_ += lvl_diff_;
        // Keeps the saved level within the level table.
        if(savegame.current_playerlvl_ > game_config.levelsys_.GetNumLevels()) { savegame.current_playerlvl_ = game_config.levelsys_.GetNumLevels(); }

        // Saved before changing state so the reward and new level persist.
        ComponentSingleton<ManagedSaveData>.Instance.Save();

        SingletonManager.GameStateManager.changeState(next_state);

        ui_.HidePanel(null);
    }
}
