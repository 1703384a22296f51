using UnityEngine;
using System.Collections;
using System;

public class CloudSyncState : GameState
{
	public Messagebox msg_box_;

    private enum MessageState { ASK_TO_SYNC, ASK_TO_OVERWRITE_CLOUD, ASK_TO_OVERWRITE_LOCAL, DECIDED };
    private bool is_ingame_;
    private bool has_local_save_;
    private bool decided_;
    private MessageState msg_state_;

	// Use this for initialization
    public CloudSyncState() {}

    public override void OnLoad()
    {
    }

    public override void OnEnter(Hashtable info)
    {
        is_ingame_ = SingletonManager.GameScene != null;
        has_local_save_ = SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN);
        msg_box_ = is_ingame_ ? SingletonManager.GameScene.msg_box_ : SingletonManager.MenuScene.top_menu_.message_box_;
        decided_ = false;
        msg_state_ = MessageState.ASK_TO_SYNC;
        if (!ComponentSingleton<ManagedSaveData>.Instance.SupportsCloudSave() ||
            !ComponentSingleton<ManagedSaveData>.Instance.HasPendingCloudSave())
        {
            endCloudSync();
            return;
        }

        showMessage();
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

    public override void OnUpdate() {}
    public override bool HasPendingTasks() { return false; }
    public override void OnGUIUpdate() {}

    private void endCloudSync()
    {
        if (msg_state_ != MessageState.ASK_TO_OVERWRITE_CLOUD)
        {
            useCloudSave();
        }
        else
        {
            useLocalSave();
        }
        ComponentSingleton<ManagedSaveData>.Instance.Save();
    }

    private void useLocalSave()
    {
        StaticDbg.__LOG("useLocalSave");

        ComponentSingleton<ManagedSaveData>.Instance.DiscardCloudSave();

        if (is_ingame_)
        {
            SingletonManager.GameStateManager.popState();
        }
        else
        {
            continueToMenuState();
        }
    }

    private void useCloudSave()
    {
        StaticDbg.__LOG("useCloudSave");

        ComponentSingleton<ManagedSaveData>.Instance.SyncWithCloud();
        ComponentSingleton<ManagedSaveData>.Instance.ResetUserStatus();

        if (is_ingame_)
        {
            SingletonManager.GameScene.executeExit();
        }
        else
        {
            continueToMenuState();

#if!BUILD_FOR_MOBILE
            MenuSceneBase menu_scene = SingletonManager.MenuScene;
            if (menu_scene == null)
            {
                return;
            }

            SaveGame save_game = ComponentSingleton<ManagedSaveData>.Instance.SaveData;
            GameConfig game_config = menu_scene.gameconfig_;
            SharedTopMenu top_menu = menu_scene.top_menu_;
            if (top_menu == null || game_config == null)
            {
                return;
            }
            top_menu.SetPlayerStats(save_game.current_cash_, save_game.current_premium_);
            top_menu.SetPlayerLevelInfo(save_game.Username,
                save_game.current_playerlvl_,
                game_config.levelsys_.GetPercentToNextLevel(save_game.current_playerlvl_, save_game.current_xp_));

            top_menu.status_bar_.LoadPlayerFBPicture(save_game.FacebookID);
            menu_scene.CheckObjectives(true);
#endif // !BUILD_FOR_MOBILE
        }
    }

    private void continueToMenuState()
    {
        // Decide where to go next
        SaveGame save_game = SingletonManager.SaveGame;
        LevelSystem level_system = SingletonManager.MenuScene.gameconfig_.levelsys_;
        string state = (save_game.DaysSinceLastDaily <= 0) ? "PromotionState" : "DailyChallengeState";
        int new_level = level_system.GetCurrentPlayerLevel(save_game.current_xp_);
        if (save_game.current_playerlvl_ <= 0)
        {
            save_game.current_playerlvl_ = new_level;
        }
        else
        {
            if (save_game.current_playerlvl_ < new_level)
            {
                state = "LevelChangeState";
            }
        }
        SingletonManager.GameStateManager.changeState(state);
    }

    private void showMessage()
    {
        switch (msg_state_)
        {
            case MessageState.ASK_TO_OVERWRITE_LOCAL:
                msg_box_.InitDecisionMessage(Localization.Get("LB_ARE_YOU_SURE"), Localization.Get("LB_OVERWRITE_LOCALSAVE"), this);
                break;

            case MessageState.ASK_TO_OVERWRITE_CLOUD:
                msg_box_.InitDecisionMessage(Localization.Get("LB_ARE_YOU_SURE"), Localization.Get("LB_OVERWRITE_CLOUDSAVE"), this);
                break;

            default:
                string txt = Localization.Get("LB_CLOUDSAVE_DETECTED_TXT");
                DateTime cloud_save_date = ComponentSingleton<ManagedSaveData>.Instance.GetCloudSaveDate();
                DateTime.SpecifyKind(cloud_save_date, DateTimeKind.Utc);
                cloud_save_date = cloud_save_date.ToLocalTime();
                txt = txt.Replace("%", cloud_save_date.ToShortDateString() + " " + cloud_save_date.ToShortTimeString());
                msg_box_.InitDecisionMessage(Localization.Get("LB_CLOUDSAVE_DETECTED"), txt, this);

                msg_box_.SetDecisionButtonLabels(Localization.Get("BT_RESTORE"), Localization.Get("BT_CONTINUE"));
                break;
        }

        msg_box_.ShowPanel(null);
    }

    public void OnMessageAccepted()
    {
        if (msg_state_ == MessageState.ASK_TO_SYNC)
        {
            if (has_local_save_)
            {
                msg_state_ = MessageState.ASK_TO_OVERWRITE_LOCAL;
            }
            else
            {
                decided_ = true;
            }
        }
        else
        {
            decided_ = true;
        }
        msg_box_.HidePanel(OnMessageHidden);
    }

    public void OnMessageDismissed()
    {
        msg_state_ = (msg_state_ == MessageState.ASK_TO_SYNC) ? MessageState.ASK_TO_OVERWRITE_CLOUD : MessageState.ASK_TO_SYNC;
        msg_box_.HidePanel(OnMessageHidden);
    }

    public void OnMessageHidden()
    {
        if (decided_)
        {
            endCloudSync();
        }
        else
        {
            showMessage();
        }
    }
}
