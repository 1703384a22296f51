/*
 * Drives the in-race HUD. Show and Hide toggle the root object and register or unregister the
 * marker and rival-picture position updates with the scene's camera manager, so the two calls must
 * be paired. SetupGameMode should run before most other calls, because it stores the mode, keeps
 * one mode panel, destroys the rest and takes that panel's speed bar. SetPlayerSetup,
 * SetTutorialMode and SetBestLapTime all read what it stores. During play, the press and release
 * methods animate the input buttons, and the lap, XP and premium calls update labels and play
 * tweened panels whose completion callbacks fade them out. ShowEndResult swaps the gameplay
 * widgets for the result panel, and ResetUI(true) swaps them back.
 */
using UnityEngine;

public class IngameUI : MonoBehaviour {

    public GameObject active_gameplay_;
    public GameModeUI[] mode_uis_;
    public GameModeUI current_mode_ui_;

    public PositionTweenedPanel result_panel_;
    public UILabel result_header_;
    public UILabel result_desc_;
    public UILabel laps_label_;
    public UISprite result_icon_;
    public UISprite laps_bg_;

    public ObjectMarker obj_marker_;
    public SpeedBar speedbar_;

    public AttachedUIObject rival_picture_;
    public AttachedUIObject recovery_button_;

    public UIEventTrigger continue_bt_;
    public UIEventTrigger challenge_continue_bt_;
    public UIEventTrigger challenge_restart_bt_;

    public Transform camera_button_;
    public Transform pause_button_;

    public InputButton gas_button_;
    public InputButton switch_button_;
    public PowerUpButton shield_button_;

    public XPCounter xp_counter_;

    public AlphaTweenedPanel premium_drop_;
    public AlphaTweenedPanel laps_left_;

    /// <summary>
    /// Set by SetupGameMode and read by the lap, tutorial and power-up methods, so SetupGameMode
    /// must run before them.
    /// </summary>
    private GameMode current_mode_;

    public GameObject[] keyboard_info_;

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);

        // The recovery button starts hidden each time the HUD is shown, and ResetUI(true) then
        // restores the gameplay widgets and clears the result panel.
        recovery_button_.Hide();

        ResetUI(true);

        // The marker and rival picture follow world objects, so they are repositioned in the
        // camera's late-update pass; Hide passes false for the same delegates to remove them.
        if (obj_marker_)
            SingletonManager.GameScene.cam_mgr_.SetCameraLateUpdateCallback(obj_marker_.UpdatePosition, true);

        if (rival_picture_)
            SingletonManager.GameScene.cam_mgr_.SetCameraLateUpdateCallback(rival_picture_.UpdatePosition, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);

        if (obj_marker_)
            SingletonManager.GameScene.cam_mgr_.SetCameraLateUpdateCallback(obj_marker_.UpdatePosition, false);

        if (rival_picture_)
            SingletonManager.GameScene.cam_mgr_.SetCameraLateUpdateCallback(rival_picture_.UpdatePosition, false);
    }

    public void SetPlayerSetup(int num_players)
    {
        // Only the power-up buttons depend on this setup, and their setup reads current_mode_, so
        // SetupGameMode must have run first.
        setupPowerUpButtons();
    }

    public void SetupGameMode(GameMode mode)
    {
        current_mode_ = mode;

        GameModeTypes type = current_mode_.type_;

        switch (type)
        {
            case GameModeTypes.LADDER_RACE:
            case GameModeTypes.RALLYCROSS:
            case GameModeTypes.HEAD_TO_HEAD:
            case GameModeTypes.ENDURANCE:
            case GameModeTypes.TUTORIAL:

                // Slot 0 serves race-style modes, slot 1 elimination, slot 2 timed modes, and slot
                // 3 both drift and crash. Mode types not listed keep the previous panel and icon.
                current_mode_ui_ = mode_uis_[0];
                result_icon_.spriteName = "MODE_TITLE_CUP";

                break;

            case GameModeTypes.ELIMINATION:

                current_mode_ui_ = mode_uis_[1];
                result_icon_.spriteName = "MODE_TITLE_ELIM";

                break;

            case GameModeTypes.TIME_TRIAL:
            case GameModeTypes.TIME_ATTACK_LOCAL:
            case GameModeTypes.TIME_ATTACK_FRIENDS:
            case GameModeTypes.COMPETITION_MODE:
            case GameModeTypes.TIME_CHALLENGE:

                current_mode_ui_ = mode_uis_[2];

                if(current_mode_.type_ == GameModeTypes.TIME_ATTACK_FRIENDS)
                    result_icon_.spriteName = "MODE_TITLE_FRIVALS";
                else
                    result_icon_.spriteName = "MODE_TITLE_RIVALS";
                
                
                break;
           
            // Drift and crash set no result icon, so the sprite already on result_icon_ stays.
            case GameModeTypes.DRIFT_MODE:

                current_mode_ui_ = mode_uis_[3];

                break;
            case GameModeTypes.CRASH_MODE:

                current_mode_ui_ = mode_uis_[3];

                break;

            default:
                break;
        }

        // Resizes the icon to its sprite's native size, since the sprite name may just have
        // changed.
        result_icon_.MakePixelPerfect();


        // Every panel other than the chosen one is destroyed and its slot nulled. After this, a
        // later call can only reuse the slot kept here.
        for (int i = 0; i < mode_uis_.Length; i++)
        {
            if (mode_uis_[i] != null && mode_uis_[i] != current_mode_ui_)
            {
                Destroy(mode_uis_[i].gameObject);
                mode_uis_[i] = null;
            }
        }


        if (current_mode_ui_ != null)
        {
            // The speed bar reference is taken from the active panel's popup and replaces whatever
            // was assigned before.
            speedbar_ = current_mode_ui_.popup_.speedbar_;
            NGUITools.SetActive(current_mode_ui_.gameObject, true);
        }

        NGUITools.SetActive(active_gameplay_, true);
        NGUITools.SetActive(camera_button_.parent.gameObject, true);
        NGUITools.SetActive(pause_button_.parent.gameObject, true);
        NGUITools.SetActive(xp_counter_.gameObject, true);
        // Hides the parent of the result labels, so results stay hidden until ShowEndResult.
        NGUITools.SetActive(result_header_.transform.parent.gameObject, false);
    }

    public void ResetUI( bool flag )
    {
        // With false, nothing changes.
        if (flag)
        {
            NGUITools.SetActive(active_gameplay_, true);
            NGUITools.SetActive(camera_button_.parent.gameObject, true);
            NGUITools.SetActive(pause_button_.parent.gameObject, true);
            NGUITools.SetActive(xp_counter_.gameObject, true);

            result_panel_.ClearPanel();

            xp_counter_.Reset();
        }
    }

    public void SetTutorialMode(bool flag)
    {
        NGUITools.SetActive(gas_button_.gameObject, !flag);
        NGUITools.SetActive(switch_button_.gameObject, !flag);
        // Needs current_mode_ui_ to have been set by SetupGameMode.
        NGUITools.SetActive(current_mode_ui_.gameObject, !flag);
        NGUITools.SetActive(camera_button_.parent.gameObject, !flag);
        NGUITools.SetActive(pause_button_.parent.gameObject, !flag);
        NGUITools.SetActive(xp_counter_.xp_flyto_target_.gameObject, !flag);
    }

    public void PressGasButton()
    {
        if (gas_button_ == null) return;

        // A press grows the button from 1 to 1.1; release reverses the scale and fades it from 1
        // to 0.
        gas_button_.Scale(new Vector3(1,1,1), new Vector3(1.1f,1.1f,1.1f));
    }

    public void ReleaseGasButton()
    {
        if (gas_button_ == null) return;

        gas_button_.Fade(1, 0, true);
        gas_button_.Scale(new Vector3(1.1f,1.1f,1.1f), new Vector3(1,1,1));
    }

    public void PressLaneSwitchButton()
    {
        if (switch_button_ == null) return;

        // The lane switch shrinks to 0.9 and springs back to 1, turning red with its background
        // on. Release only restores white and hides the background, leaving the scale alone.
        switch_button_.Scale(new Vector3(0.9f, 0.9f, 0.9f), new Vector3(1, 1, 1));
        switch_button_.sprite_.color = UIUtils.COLOR_RB_RED;
        NGUITools.SetActive(switch_button_.bg_.gameObject, true);
    }

    public void ReleaseLaneSwitchButton()
    {
        if (switch_button_ == null) return;

        switch_button_.sprite_.color = Color.white;
        NGUITools.SetActive(switch_button_.bg_.gameObject, false);
    }

    public void setPlayerQuadrantStatus(int quadrant, bool flag)
    {

    }

    public void SetBestLapTime( int current_lap, float lap_time )
    {
        string lap_text = "LAP " + current_lap.ToString();

        if (current_mode_.Laps > 0)
        {
            if (current_mode_.Laps == current_lap)
                lap_text = "FINAL LAP!";
            else
                lap_text = lap_text + "/" + current_mode_.Laps.ToString();
        }
    }

    public void SetLapPerformance(int laps_left, int performance)
    {
        if (current_mode_ui_ != null)
        {
            // Performance is shown as a plain percentage, so 87 becomes 87%. This updates even
            // when the lap banner below is skipped.
            current_mode_ui_.performance_desc_.text = performance.ToString() + "%";
        }
        
        // Zero or negative laps left shows no banner.
        if (laps_left <= 0)
            return;

        // The premium banner is cleared so it does not overlap the laps banner.
        premium_drop_.ClearPanel();

        if (laps_left == 1)
        {
            SetLapsLabelText(Localization.Get("LB_IG_FINAL_LAP"));
            laps_label_.color = Color.white;
            laps_bg_.color = UIUtils.COLOR_RB_RED;
        }
        else
        {
            string txt = Localization.Get("LB_IG_LAPS_LEFT");

            // The localized text carries a % placeholder, and each % is replaced by the count:
            // with 3 laps left, each % becomes 3.
            txt = txt.Replace("%", laps_left.ToString());

            SetLapsLabelText(txt);

            laps_label_.color = UIUtils.COLOR_RB_BLUE;
            laps_bg_.color = Color.white;
        }

        // Clearing first restarts the banner even if an earlier one is still playing. When the
        // show finishes, lapsLeftAnimFinished fades it out.
        laps_left_.ClearPanel();

        laps_left_.ShowPanel(lapsLeftAnimFinished);
    }

    public void ShowWarmUpLabel()
    {
        SetLapsLabelText(Localization.Get("LB_IG_WARMUP"));

        laps_label_.color = UIUtils.COLOR_RB_BLUE;
        laps_bg_.color = Color.white;

        laps_left_.ClearPanel();
        laps_left_.ShowPanel( lapsLeftAnimFinished);
    }

    public void ShowMessage(IngameMessageDesc msg)
    {
      
    }

    public void AddXP(int amount, int new_total)
    {
        xp_counter_.ShowXPValue(amount, new_total);
    }

    public void AddPremium(int new_total)
    {
        xp_counter_.ShowPremium(new_total);
    }


    public void UpdatePowerUpButtons()
    {
        // Index 3 of the saved power-up counts is the shield count, the same index
        // setupPowerUpButtons reads.
        shield_button_.ReInitCharges( SingletonManager.SaveGame.getNumPowerUps(3));
    }

    public void ShowEndResult(string header, string desc)
    {
        // Hides the same gameplay widgets that ResetUI(true) and SetupGameMode turn back on.
        NGUITools.SetActive(active_gameplay_, false);
        NGUITools.SetActive(camera_button_.parent.gameObject, false);
        NGUITools.SetActive(pause_button_.parent.gameObject, false);
        NGUITools.SetActive(xp_counter_.gameObject, false);

        result_panel_.ShowPanel(null);

        result_header_.text = header;
        result_desc_.text = desc;
    }

    public void ShowPremiumDrop()
    {
        // The laps banner is cleared so the premium banner plays alone.
        laps_left_.ClearPanel();

        float vol = SingletonManager.AudioMixer.diamond_drop_vol_;
        SingletonManager.SoundTools.playSoundOneShot("premium_drop", 0, vol, false, 1.0f, 1.0f);

        premium_drop_.ClearPanel();
        premium_drop_.ShowPanel(premiumDropAnimFinished);
    }

    private void setupPowerUpButtons()
    {
        SaveGame save = SingletonManager.SaveGame;
        int num_shield = save.getNumPowerUps(3);
        // Index 3 counts shields and index 2 counts recovery kits. The recovery button is active
        // only when the kit count is zero or less.
        bool no_recovery_kits = save.getNumPowerUps(2) <= 0;

        if (num_shield > 0)
            shield_button_.Init(num_shield);

        // Crash mode always shows the shield button, even with no charges and without Init. Other
        // modes show it only when charges exist.
        if (current_mode_.type_ == GameModeTypes.CRASH_MODE)
            NGUITools.SetActive(shield_button_.gameObject, true);
        else
            NGUITools.SetActive(shield_button_.gameObject, num_shield > 0);

        NGUITools.SetActive(recovery_button_.gameObject, no_recovery_kits);
    }

    private void lapsLeftAnimFinished()
    {
        // Runs when the banner's show animation completes: it starts the fade out and marks the
        // panel inactive.
        laps_left_.startAlphaFade(1, 0, 1, 1.5f, null);
        laps_left_.Active = false;
    }

    private void premiumDropAnimFinished()
    {
        premium_drop_.startAlphaFade(1, 0, 1, 1.5f, null);
        premium_drop_.Active = false;
    }

    private void SetLapsLabelText(string txt)
    {
        laps_label_.text = txt;

        Vector2 size = laps_label_.printedSize;

        // The background width is the label's printed width rounded up plus 10, with a minimum of
        // 66. A printed width of 73.2 gives 84; one of 40 gives 50, which is raised to 66.
        int w = Mathf.CeilToInt(size.x) + 10;

        if (w < 66)
            w = 66;

        laps_bg_.width = w;
    }
}
