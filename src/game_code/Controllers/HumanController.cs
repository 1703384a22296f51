/*
 * Turns a human player's touch, mouse and keyboard input into commands for the player's vehicle,
 * and keeps the in-game UI buttons in step with them. Start lays out a gas area and a lane-switch
 * area on screen for the player's quadrant. It registers both with the input monitor, whose
 * callbacks AcceleratePressed and LaneSwitchPressed drive throttle and lane changes.
 * registerEventListeners wires the shield, crash and recovery buttons and the vehicle's
 * lane-switch delegates, and OnDestroy unhooks what it can reach. The lane_switch_pending_ flag is
 * shared by the toggle methods and LaneSwitchEnd, so lane changes this controller did not start
 * never release the switch button.
 */
using System;
using UnityEngine;

public class HumanController : PlayerController
{
    /// <summary>
    /// Shield duration requested from setShieldActive in ActivateShield; the vehicle returns the
    /// time it actually applies, and that value is what the shield button shows.
    /// </summary>
    public float booster_shield_time_ = 15f;

    /// <summary>
    /// When nonzero, Update writes this straight into the vehicle's go_factor_ every frame and
    /// skips gas-button tracking and the editor keys.
    /// </summary>
    public float auto_go_factor_ = 0f;
    /// <summary>
    /// Set when this controller starts a lane change and cleared on cancel or in LaneSwitchEnd; it
    /// decides whether the switch button gets released.
    /// </summary>
    private bool lane_switch_pending_ = false;
    private bool accelerating_pressed_ = false;
    /// <summary>
    /// Reused buffer that IsInputActive fills by ref with the current gas touch position.
    /// </summary>
    private Vector2 input_pos_ = new Vector2();
    private InputButton gasbutton_ = null;
    private InputMonitor input_ = null;
    private GameObject switch_bt_ = null;
    /// <summary>
    /// Kept so Update and OnDestroy address the same input area, while the lane-switch area name is
    /// rebuilt from player_.name each time; the name must not change between Start and OnDestroy.
    /// </summary>
    private string gasbutton_name_ = null;
    /// <summary>
    /// Differs from NO_START while SetStartBoostType is simulating a held gas press; Update ends
    /// that press once the touch lifts.
    /// </summary>
    private StartType starttype_ = StartType.NO_START;
    private GameSceneBase gamescene_;

    void Awake()
    {
        gamescene_ = SingletonManager.GameScene;
    }

    public void Start()
    {
        int num_human_players = SingletonManager.GameInfo.num_human_players_;
        
        Rect gas_area, switch_area;
        // With two or fewer human players, quadrants 0 and 1 get a gas area 40% of width by 40% of
        // height in opposite corners, plus a fixed 240 by 240 switch square. Example at 1920x1080,
        // quadrant 0: gas Rect(1152, 0, 768, 432), switch Rect(0, 0, 240, 240).
        if(num_human_players <= 2)
        {
            switch (player_.quadrant_)
            {
                case 0:
                    gas_area = new Rect(Screen.width - Screen.width * 0.4f, 0, Screen.width * 0.4f, Screen.height * 0.4f);
                    switch_area = new Rect(0, 0, 240, 240);
                    break;
                case 1:
                    gas_area = new Rect(0, Screen.height - Screen.height * 0.4f, Screen.width * 0.4f, Screen.height * 0.4f);
                    switch_area = new Rect(Screen.width - 240, Screen.height - 240, 240, 240);
                    break;
                default:
                    // Any other quadrant falls back to quarter-screen areas.
                    gas_area = new Rect(Screen.width - Screen.width / 4, 0, Screen.width / 4, Screen.height / 4);
                    switch_area = new Rect(0, 0, Screen.width / 4, Screen.height / 4);
                    break;
            }
        }
        else
        {
            // With more than two players every area is a quarter of width and height. Screen.width
            // and Screen.height are ints, so /4 truncates; a width of 1366 gives 341.
            switch (player_.quadrant_)
            {
                case 0:
                    // Quadrant 0 at 1920x1080 gives gas Rect(1440, 0, 480, 270) next to switch
                    // Rect(960, 0, 480, 270).
                    gas_area = new Rect(Screen.width - Screen.width / 4, 0, Screen.width / 4, Screen.height / 4);
                    switch_area = new Rect(Screen.width / 2, 0, Screen.width / 4, Screen.height / 4);
                    break;
                case 1:
                    gas_area = new Rect(Screen.width / 2, Screen.height - Screen.height / 4, Screen.width / 4, Screen.height / 4);
                    switch_area = new Rect(Screen.width - Screen.width / 4, Screen.height - Screen.height / 4, Screen.width / 4, Screen.height / 4);
                    break;
                case 2:
                    gas_area = new Rect(Screen.width / 2 - Screen.width / 4, 0, Screen.width / 4, Screen.height / 4);
                    switch_area = new Rect(0, 0, Screen.width / 4, Screen.height / 4);
                    break;
                case 3:
                    gas_area = new Rect(Screen.width - Screen.width / 4, Screen.height - Screen.height / 4, Screen.width / 4, Screen.height / 4);
                    switch_area = new Rect(Screen.width / 2 - Screen.width / 4, Screen.height - Screen.height / 4, Screen.width / 4, Screen.height / 4);
                    break;
                default:
                    gas_area = new Rect(Screen.width - Screen.width / 4, 0, Screen.width / 4, Screen.height / 4);
                    switch_area = new Rect(0, 0, Screen.width / 4, Screen.height / 4);
                    break;
            }
        }

        // Both areas react to single and double taps, combined as flags.
        InputType t = InputType.NO_INPUT;
        t |= InputType.TAP;
        t |= InputType.DOUBLE_TAP;

        input_ = SingletonManager.Input;
        gasbutton_name_ = "GasTap" + player_.name;
        input_.registerInputArea<InputMode>(gasbutton_name_, t, gas_area, AcceleratePressed);
        input_.registerInputArea<InputMode>("LaneSwitchTap" + player_.name, t, switch_area, LaneSwitchPressed);

        // Marking the vehicle as human-driven comes first because the next call reads this flag
        // for its audio setup.
        player_.vehicle_.isAIControlled = false;
        if (player_.vehicle_)
        {
			player_.vehicle_.setAudioSourceParameters(player_.vehicle_.isAIControlled);

			if (player_.vehicle_.getVehicleEngineSoundRPM() != null) {
				player_.vehicle_.getVehicleEngineSoundRPM().setEnginePitch(false);
			}
        }

        // The gas button follows the touch in Update, and the switch button's active state gates
        // both lane-switch handlers.
        gasbutton_ = gamescene_.ingame_ui_.gas_button_;
        switch_bt_ = gamescene_.ingame_ui_.switch_button_.gameObject;
    }

    public void registerInputAreas()
    {
        if (gamescene_ == null)
            gamescene_ = SingletonManager.GameScene;
        
        if (gamescene_.ingame_ui_ == null)
            return;
    }

    public void registerEventListeners()
    {
        // Fetches the scene if Awake has not cached it yet, and does nothing when there is no
        // in-game UI.
        if (gamescene_ == null)
            gamescene_ = SingletonManager.GameScene;
        
        if (gamescene_ == null || gamescene_.ingame_ui_ == null)
            return;

        // Crash mode turns the shield button into a crash trigger; every other mode spends a
        // shield power-up.
        if (gamescene_.gamemode_.type_ == GameModeTypes.CRASH_MODE)
        {
            gamescene_.ingame_ui_.shield_button_.SetListener(ActivateCrash);
        }
        else
        {
            gamescene_.ingame_ui_.shield_button_.SetListener(ActivateShield);
        }
        UIEventListener.Get(gamescene_.ingame_ui_.recovery_button_.gameObject).onClick += ActivateQuickRecovery;

        // LaneSwitchEnd then releases the switch button when a lane change started here completes;
        // OnDestroy removes both delegates.
        player_.vehicle_.AddSwitchIncomingEvaluateDelegate(LaneSwitchStart);
        player_.vehicle_.AddSwitchEvaluateDelegate(LaneSwitchEnd);
    }

    public void OnDestroy()
    {
        // Unity's bool conversion also treats destroyed objects as missing, so a torn-down vehicle
        // ends cleanup here.
        if (!player_ || !player_.vehicle_)
            return;

        player_.vehicle_.RemoveSwitchIncomingEvaluateDelegate(LaneSwitchStart);
        player_.vehicle_.RemoveSwitchEvaluateDelegate(LaneSwitchEnd);

        // Passes false so the gas button UI is not touched.
        stopAccelerating(false);

        if (gamescene_ && gamescene_.ingame_ui_)
        {
            // Without this, a lane change still pending at destruction would leave the switch
            // button shown as pressed.
            if (lane_switch_pending_)
                gamescene_.ingame_ui_.ReleaseLaneSwitchButton();

            gamescene_.ingame_ui_.shield_button_.RemoveListener(ActivateShield);
            UIEventListener.Get(gamescene_.ingame_ui_.recovery_button_.gameObject).onClick -= ActivateQuickRecovery;
        }

        // Removes both areas using the same names built in Start.
        if (SingletonManager.Input)
        {
            input_.removeInputArea(gasbutton_name_);
            input_.removeInputArea("LaneSwitchTap" + player_.name);
        }
    }

    public override void Update()
    {
        if (!player_.vehicle_)
            return;

        if (starttype_ != StartType.NO_START)
        {
            // Ends a simulated start press when no touch remains, or in the editor when the left
            // mouse button is up. The release goes through AcceleratePressed just like a real
            // finger lift.
            if ((Application.isEditor && !Input.GetMouseButton(0)) || Input.touchCount == 0)
            {
                starttype_ = StartType.NO_START;
                AcceleratePressed(InputMode.INPUT_RELEASE); // release touch input
            }
        }

        if (auto_go_factor_ != 0f) // no user input
        {
            player_.vehicle_.go_factor_ = auto_go_factor_;
            return;
        }

        // The gas button graphic follows the finger only while gas is held, the game is not
        // paused, and the input monitor reports the gas area as active.
        if (accelerating_pressed_ && !gamescene_.is_paused_ && input_.IsInputActive(gasbutton_name_, ref input_pos_)) // update gas button position
        {
            gasbutton_.SetPosition(input_pos_);
        }

        if (Application.isEditor) // keyboard handling for debugging
        {
            // Either arrow key toggles a lane switch; StartLaneSwitch ignores its argument.
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
            {
                StartLaneSwitch(null);
            }
        }
    }

    public void SetStartBoostType(StartType type)
    {
        // Proceeds only when at least one touch is down and, in the editor, the left mouse button
        // is also held; otherwise nothing is simulated and starttype_ keeps its old value.
        if ((Application.isEditor && !Input.GetMouseButton(0)) || Input.touchCount == 0)
            return;

        starttype_ = type;

        // Any other StartType value is stored without a simulated press.
        switch (starttype_)
        {
            case StartType.SLOW_START: // simulate gas button input 
                AcceleratePressed(InputMode.INPUT_START);
                break;
            case StartType.BOOST_START: // activate nitro because due to the early event, the semaphore correctly isnt visible  
                AcceleratePressed(InputMode.INPUT_START);
                player_.vehicle_.setNitroActive(true);
                break;
        }
    }

    public void LaneSwitchStart(SlotVehicle vehicle, float factor)
    {
        // nothing to do here for now
    }

    public void LaneSwitchEnd(SlotVehicle vehicle, float factor)
    {
        // make sure a lane switch is pending and not done by another variable (powerups etc.)
        if (!lane_switch_pending_)
            return;

        // Each completed lane change that the player started adds 1 to the LaneSwitch stat.
        lane_switch_pending_ = false;
        gamescene_.ingame_ui_.ReleaseLaneSwitchButton();

        SingletonManager.SaveGame.PlayerStats.AddValue("LaneSwitch", 1);
    }

    public void Accelerate(GameObject obj, bool flag)
    {
        if (flag)
            startAccelerating();
        else
            stopAccelerating(true);
    }

    public void AcceleratePressed(InputMode mode)
    {
        // While paused, a gas tap can only dismiss the gas tutorial when its panel is showing; it
        // never reaches the throttle.
        if (gamescene_.is_paused_)
        {
            if (gamescene_.TutorialStatus == IngameTutorialStatus.GAS_EXPLAINED && gamescene_.tutorial_ui_.gameObject.activeSelf ) // in tutorial mode and showing?
            {
                gamescene_.OnTutorialAccepted();
            }
            return;
        }

        // Any mode other than start or release changes nothing.
        if (mode == InputMode.INPUT_START)
        {
            startAccelerating();
        }
        else if (mode == InputMode.INPUT_RELEASE)
        {
            stopAccelerating(true);
        }
    }

    public void startAccelerating()
    {
        if (!player_.vehicle_)
            return;

        accelerating_pressed_ = true;
        // Full throttle; stopAccelerating sends 0 and setCurrentSpeedFactor passes any factor
        // through unchanged.
        player_.vehicle_.Accelerate(1f);

        // Gas button pressed gets raised here instead the item, to make it also available for multiplayer
        if (gamescene_.ingame_ui_)
            gamescene_.ingame_ui_.PressGasButton();
    }

    // stop any kind of acceleration
    public void stopAccelerating(Boolean release_ui_bt)
    {
        if (!player_.vehicle_)
            return;

        accelerating_pressed_ = false;
        player_.vehicle_.Accelerate(0f);

        // OnDestroy passes false, so only ordinary releases update the gas button.
        if (release_ui_bt && gamescene_.ingame_ui_)
            gamescene_.ingame_ui_.ReleaseGasButton();
    }

    public void setCurrentSpeedFactor(float factor)
    {
        if (!player_.vehicle_)
            return;

        player_.vehicle_.Accelerate(factor);
    }

    public void StartLaneSwitch(GameObject obj)
    {
        // Keyboard path: toggles at once, unlike LaneSwitchPressed, which waits for a non-start
        // mode and handles the tutorial.
        if (gamescene_.is_paused_ || !switch_bt_.activeSelf)
            return;

        // A second press while a change is pending cancels it.
        if (lane_switch_pending_)
        {
            lane_switch_pending_ = false;

            player_.vehicle_.StopLaneChange();
            gamescene_.ingame_ui_.ReleaseLaneSwitchButton();
        }
        else
        {
            lane_switch_pending_ = true;

            // Direction comes from the lane item at index 3 of the registered slot vehicle: lane
            // index 0 calls StartLaneChange(false), and any other index calls
            // StartLaneChange(true).
            if (player_.vehicle_.getRegisteredSlotVehicle().current_lane_items_[3].current_lane_index_ == 0)
            {
                player_.vehicle_.StartLaneChange(false);
            }
            else
            {
                player_.vehicle_.StartLaneChange(true);
            }
            gamescene_.ingame_ui_.PressLaneSwitchButton();
        }
    }

    public void LaneSwitchPressed(InputMode mode)
    {
        if (gamescene_.is_paused_ || !switch_bt_.activeSelf)
        {
            // While paused, a lane-switch tap only dismisses the lane-change tutorial when it is
            // showing; with the switch button inactive, the tap is dropped.
            if (gamescene_.is_paused_ && gamescene_.TutorialStatus == IngameTutorialStatus.LANECHANGE_EXPLAINED && gamescene_.tutorial_ui_.gameObject.activeSelf) // in tutorial mode and showing?
            {
                gamescene_.OnTutorialAccepted();
            }
            return;
        }

        // Touch-down is ignored, so the toggle happens on a later mode such as release.
        if (mode == InputMode.INPUT_START)
            return;

        if (lane_switch_pending_)
        {
            lane_switch_pending_ = false;

            player_.vehicle_.StopLaneChange();
            gamescene_.ingame_ui_.ReleaseLaneSwitchButton();
        }
        else
        {
            lane_switch_pending_ = true;

            if (player_.vehicle_.getRegisteredSlotVehicle().current_lane_items_[3].current_lane_index_ == 0)
            {
                player_.vehicle_.StartLaneChange(false);
            }
            else
            {
                player_.vehicle_.StartLaneChange(true);
            }
            gamescene_.ingame_ui_.PressLaneSwitchButton();
        }
    }

    /// <summary>
    /// Same cancel branch as the toggles, callable from outside; it is a no-op when nothing is
    /// pending.
    /// </summary>
    public void ClearLaneSwitch()
    {
        if (lane_switch_pending_)
        {
            lane_switch_pending_ = false;

            player_.vehicle_.StopLaneChange();
            gamescene_.ingame_ui_.ReleaseLaneSwitchButton();
        }
    }

    public void ActivateShield(GameObject obj)
    {
        // Does nothing while a shield is still running, so no charge is spent to refresh it.
        bool activate = player_.vehicle_.getShieldBoosterRemainingTime() > 0;
        if(activate) 
        { 
            return; // only start if the player does not have already an active shield 
        }

        // Spends one charge of power-up id 3; the button then shows the count left after this use,
        // so 2 charges become 1.
        int amount = SingletonManager.SaveGame.getNumPowerUps(3);
        if (amount > 0)
        {
            SingletonManager.SaveGame.usePowerUpCharge(3);
            float shield_time = player_.vehicle_.setShieldActive(true, booster_shield_time_);
            gamescene_.ingame_ui_.shield_button_.Activate(shield_time, amount - 1);

            SingletonManager.SoundTools.playSoundOneShot("lane_change", 0, SingletonManager.AudioMixer.vol_lane_change_, false, 1f, 1f);
        }
    }

    public void ActivateQuickRecovery(GameObject obj)
    {
        player_.vehicle_.RespawnVehicle();
        // Recovery is one-shot: it hides the button and unhooks the camera late-update callback
        // that positioned it.
        NGUITools.SetActive(gamescene_.ingame_ui_.recovery_button_.gameObject, false);
        gamescene_.cam_mgr_.SetCameraLateUpdateCallback(gamescene_.ingame_ui_.recovery_button_.UpdatePosition, false);
    }

    /// <summary>
    /// Crash-mode listener for the shield button, wired in registerEventListeners.
    /// </summary>
    public void ActivateCrash(GameObject obj)
    {
        player_.vehicle_.DriftCrash();
    }
}
