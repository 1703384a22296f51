/*
 * Menu state that tops up the saved daily challenges on entry and shows them as cards. When there
 * are none to show, or when the continue button calls OnContinue, it slides the UI away and
 * switches to PromotionState. Leaving clears the menu scene's challenge flag and hides the UI.
 * HasPendingTasks stays true while the UI animates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.torvatec.framework;

public class DailyChallengeState : GameState
{
    public DailyChallengeUI ui_;
    public SharedTopMenu topmenu_;

    public override void OnLoad() 
    {
    }
    
	public override void OnEnter(Hashtable info)
    {
        MenuSceneBase scene = SingletonManager.MenuScene;
        SaveGame savedata = SingletonManager.SaveGame;

        List<int> daily_ids = savedata.GetDailyChallengeIDs();

        // A first run adds 1; otherwise the count is the days since the last daily, capped at 3
        // and at the free slots out of 3. For example, 5 days with 2 held gives 3, then 3 - 2 = 1.
        // Holding more than 3 makes the count negative, so nothing is added.
        int new_dailys = (savedata.LastDaily == DateTime.MinValue) ? 1 : savedata.DaysSinceLastDaily;
        if (new_dailys > 3)
            new_dailys = 3;
        if (new_dailys + daily_ids.Count > 3)
            new_dailys = 3 - daily_ids.Count;

        //add dailys
        if (new_dailys > 0)
        {
            for (int i = 0; i < new_dailys; i++)
            {
                savedata.AddDailyChallenge(scene.GetDailyChallengeIDByRandomChance(savedata, daily_ids));
                // The id list is reread after each addition, so the next random pick is given the
                // challenge just added.
                daily_ids = savedata.GetDailyChallengeIDs();
            }
            // Saved once, after all additions.
            ComponentSingleton<ManagedSaveData>.Instance.Save();
        }

        //show dailys
        if (savedata.CurrentDailys.Count <= 0)
        {
            OnContinue();
            return;
        }

        daily_ids = savedata.GetDailyChallengeIDs();
        Challenge[] dailys = new Challenge[daily_ids.Count];
        for (int i = 0; i < daily_ids.Count; i++)
            dailys[i] = scene.GetDailyChallengeByID(daily_ids[i]);

        // The last card animates in only when a challenge was added on this entry; the UI's button
        // is wired to this state's OnContinue.
        ui_.CreateChallengeCards(dailys, savedata, new_dailys > 0, this);
        ui_.ShowPanel();
        
        scene.InitTopMenu();
        topmenu_.SetMenuStyle(TopMenuStyle.CASH_INFO_WITHOUT_BACK_BUTTON);
        topmenu_.Show();
    }
    
    public override void OnLeave() 
    {
        SingletonManager.MenuScene.SetChallenges(false);
        ui_.Hide();
    }

    public override void OnOverride()   
    {
        ui_.Hide();
    }

    public override void OnResume(Hashtable info)
    {
        ui_.Show();
    }

    public override void OnUpdate() {}

    public override bool HasPendingTasks() {return ui_.AnimationActive();}

    public override void OnGUIUpdate() {}

    public void OnContinue()
    {
        // The UI slides to x = 1200 over 0.1s before the state changes.
        ui_.MovePanelTo(new UnityEngine.Vector3(1200, 0, 0), 0.1f);

        SaveGame savedata = SingletonManager.SaveGame;
        LevelSystem levelsys = SingletonManager.MenuScene.gameconfig_.levelsys_;
        
        string new_state = "PromotionState";
        SingletonManager.GameStateManager.changeState(new_state);
    }
}
