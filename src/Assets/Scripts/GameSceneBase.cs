/*
 * Sets up and runs one race scene, then controls its pause, restart, exit and in-game tutorial.
 * Awake calls Initialize, which registers this component as the scene singleton and destroys any
 * duplicate. Initialize then finds the vehicle manager, track and camera manager, scales the UI,
 * and creates the player and controller managers, players, vehicles, game states, UI and tutorial
 * state before the game mode loads. Start links players to vehicles, places the vehicles, points
 * the cameras at the main player and enters the "RaceStart" state. Each tutorial page pauses time
 * and routes UI input to a tutorial layer, and OnTutorialAccepted or OnTutorialHidden moves on
 * according to the recorded tutorial status.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

public class GameSceneBase : MonoBehaviour
{
    /// <summary>
    /// Sum of per-frame FPS samples in the current interval; CurrentFPS divides it by frames_, and
    /// Update resets both when the interval ends.
    /// </summary>
    private float accum_ = 0;
    private int   frames_ = 0;
    /// <summary>
    /// Seconds left in the current measuring interval. It starts at 0, so the first measured frame
    /// ends an interval at once and sets the next one to 0.5 s.
    /// </summary>
    private float timeleft_;
    /// <summary>
    /// Lets Initialize run only once. It is set before the duplicate check, so a duplicate that
    /// destroys itself is also marked.
    /// </summary>
    private bool  init_ = false;

    /// <summary>
    /// Initialize forces this to false outside the editor.
    /// </summary>
    public bool      is_developer_mode_;      // enables some shortcuts for testing purpose
    /// <summary>
    /// Kept in step with Time.timeScale by PauseGameplay; executePause reads it so it does not push
    /// the Pause state twice.
    /// </summary>
    public bool      is_paused_;
    public IntroUI   intro_ui_;
    public CountdownUI countdown_ui_;
    public IngameUI  ingame_ui_;       // only visible during gameplay
    public PauseUI   pause_ui_;         // only visible while we are paused
    public RewardsUI rewards_ui_;
    public StoreUI   store_ui_;
    public IngameTutorialUI tutorial_ui_;
    public SharedTopMenu    top_menu_ui_;

    public List<LeaderboardScore> opponent_results_ = new List<LeaderboardScore>();

    public IngameMessageBox msg_box_;           // to give hints if rival is in sight or new position

    public UICamera ui_camera_;
    public UIScaler ui_scaler_;
    public UILabel  fps_label_;

    public VehicleManager vehicle_mgr_;     // the VehicleManger handles all kind of vehicle spawning
    public Track          track_;
    public GameMode       gamemode_;
    public Objective[]    objectives_;      // each track has a specific set of objective
    public GameConfig     gameconfig_;
    public CameraManager  cam_mgr_;
    public GhostDescription ghost_;       // only needed for time attack
    public AiConfig       ai_config_;         // the AI configuration
    public EventConfig    game_event_;
    /// <summary>
    /// Used only in the editor, by Start and executeRestart, to set the event info from this
    /// series. The two ids below pick the group and the event, each passed through Mathf.Min with
    /// the array length.
    /// </summary>
    public EventSeries    editor_event_series_;      // only for editor testing
    public int            editor_event_group_id_;
    public int            editor_event_track_id_;

    private bool          calculate_fps_;
    private bool          show_fps_counter_ = false;    // shall we display the fps counter on the screen or not?
    /// <summary>
    /// Layer indices resolved in Awake. They are shifted into single-bit masks for the UI camera,
    /// so that either only the normal UI or only the tutorial UI receives input.
    /// </summary>
    private int           ngui_layer_;
    private int           ngui_tutorial_layer_;
    /// <summary>
    /// Found by tag in setupTutorial and deactivated there; ShowLaneChangeTutorialMessage activates
    /// it again.
    /// </summary>
    private GameObject    tutorial_roadblock_;
    /// <summary>
    /// Progress through the tutorial. ShowCrashRecoveryTutorialMessage compares it with &gt;=, so
    /// the order of the enum values matters.
    /// </summary>
    private IngameTutorialStatus tutorial_status_;

    // the ui-scaler
    bool manual_scaling_ = true;

    public bool ManualScalingEnabled { get { return manual_scaling_; } }

    // the ui elements
    public Transform[] X_Y_Z_scaled_elements;
    public Transform[] X_Z_scaled_elements;
    public Transform[] Y_Z_scaled_elements;

    // the current machine fps
    public float CurrentFPS
    {
        get
        {
            // Returns the average of the samples taken so far in this interval, or 30 if no frame
            // has been sampled since the last reset. Example: accum_ 120 over 2 frames gives 60.
            return (frames_ > 0) ? (accum_ / frames_) : (30);
        }
    }

    /// <summary>
    /// Turns on frame measuring without showing the label, so CurrentFPS has data for other code.
    /// The property is write-only.
    /// </summary>
    public bool CalculateFPS
    {
        set
        {
            calculate_fps_ = value;
        }
    }

    public IngameTutorialStatus TutorialStatus
    {
        get { return tutorial_status_; }
    }

    void Awake()
    {
        try
        {
            // Initialize catches its own exceptions, so the layer lookups below still run if part
            // of the setup fails.
            Initialize();
            ngui_layer_ = LayerMask.NameToLayer("NGUI");
            ngui_tutorial_layer_ = LayerMask.NameToLayer("NGUITutorial");
        }
        catch (Exception e)
        {
            Debug.LogError("Failed while awake. Ex: " + e.ToString());
        }
    }

    public void Initialize()
    {
        try
        {
            if (init_)
            {
                return;
            }

            if (!Application.isEditor)
                is_developer_mode_ = false;

            init_ = true;

            // A second scene instance destroys its whole GameObject and skips the rest of setup.
            // Start repeats the same check.
            if (SingletonManager.GameScene && SingletonManager.GameScene != this)
            {
                DestroyImmediate(gameObject);
                return;
            }

            if (!vehicle_mgr_)
            {
                Logger.Log(Developer.CSTOCKER, "Searching for VehicleManager");
                // If no VehicleManager is assigned, one is looked up in the scene. Update,
                // setupPlayers and others do nothing while it stays null.
                vehicle_mgr_ = FindObjectOfType(typeof(VehicleManager)) as VehicleManager;
            }

            if (!track_)
            {
                Logger.Log(Developer.CSTOCKER, "Searching for Track");
                // Only the first Track found is used, and it is enabled. If none exists, track_
                // stays null and setupVehicles returns early.
                Track[] tracks = FindObjectsOfType(typeof(Track)) as Track[];
                if (tracks.Length > 0)
                {
                    track_ = tracks[0];
                    track_.enabled = true;
                }
            }

            if (cam_mgr_ == null)
                cam_mgr_ = FindObjectOfType(typeof(CameraManager)) as CameraManager;

            if (cam_mgr_ == null)
            {
                Debug.LogError("Please use the CameraManager prefab in gameplay/CameraManager. To see how its used, please look at DesertSmall1");
            }
            else
            {
                // Restores the camera the player last switched to; executeToggleCam stores that
                // index in the save game.
                cam_mgr_.Initialize(SingletonManager.SaveGame.last_active_cam_);
            }

            UIRoot ui_root = GetComponent<UIRoot>();
            if (ui_root != null)
                manual_scaling_ = (ui_root.scalingStyle == UIRoot.Scaling.Flexible);

            // check the screen aspect ratio and scale the user interfaces if needed
            float wanted_screen_scale = Utils.GetScaleFactor();

            if (manual_scaling_)
            {
                // Scale factors from 1.0 to 1.2 inclusive leave the UI as it is. For example, 1.1
                // changes nothing, while 0.9 or 1.3 rescales the elements.
                if (wanted_screen_scale < 1.0f || wanted_screen_scale > 1.2f)
                {
                    ui_scaler_.ScaleUIElements(wanted_screen_scale);
                }
            }

            // The order matters. createGameplayObjects asks SingletonManager.PlayerManager to
            // create players, and createGameplayManagers adds that manager first. createUIElements
            // and setupTutorial read gamemode_ before LoadMode runs.
            SingletonManager.setGameScene(this);
            createGameplayManagers();
            createGameplayObjects();
            createGamestates();
            createUIElements();
            setupTutorial();
            gamemode_.LoadMode();
            SingletonManager.GameInfo.WasInGamescene = true;
            // The restart counter starts at zero for each scene; executeRestart increments it.
            SingletonManager.GameInfo.restarts_ = 0;

            // adjust visibility of some elements according to options
            NGUITools.SetActive(fps_label_.gameObject, show_fps_counter_);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed while initializing objects. Ex: " + e.ToString());
        }
    }

    void Start()
    {
        try
        {
            if (SingletonManager.GameScene && SingletonManager.GameScene != this)
            {
                DestroyImmediate(gameObject);
                return;
            }

            // Local time attack with no ghost assigned loads a bundled ghost chosen by the
            // player's best rank.
            if (gamemode_.type_ == GameModeTypes.TIME_ATTACK_LOCAL && ghost_ == null)
            {
                StaticDbg.__LOG("No ghost available at start - loading local ghost");
                LoadLocalGhost();
            }

            // handling for event testing
            if (Application.isEditor && editor_event_series_)
            {
                // Editor-only override: the chosen group and event replace the event info, and the
                // AI config and game event come from them.
                EventGroupDescription group = editor_event_series_.event_groups_[Mathf.Min(editor_event_series_.event_groups_.Length, editor_event_group_id_)];
                SingletonManager.GameInfo.SetEventInfo(editor_event_series_, group, Mathf.Min(group.events_.Length, editor_event_track_id_), 0, null);
                ai_config_ = SingletonManager.GameInfo.SelectedAIConfig;
                game_event_ = group.events_[Mathf.Min(group.events_.Length, editor_event_track_id_)];
            }


            // Players must get their vehicles before vehicles are placed, and cameras follow the
            // main player's vehicle, so these three calls keep this order.
            setupPlayers();
            setupVehicles(false);
            setupCameras();
            ui_camera_.gameObject.SetActive(true);

            // official, bad solution (jumping in music volume, but good enough for now)
            if (game_event_ != null && game_event_.track_ != null && game_event_.track_.scenename_ == "Winter_DLC_05_Village_Xmas")
            {
                // The music is muted for this one scene; OnDestroy restores the saved volume for
                // the same scene.
                SingletonManager.JukeboxPlayer.setMusicVolume(0);
            }

            SingletonManager.GameStateManager.changeState("RaceStart");
        }
        catch(Exception e)
        {
            Debug.LogError("Failed while setting up objects. Ex: "+e.ToString());
        }
    }

    void OnDestroy()
    {
        // reset Volume
        if (game_event_ != null && game_event_.track_ != null && game_event_.track_.scenename_ == "Winter_DLC_05_Village_Xmas")
        {
            SingletonManager.JukeboxPlayer.setMusicVolume(SingletonManager.SaveGame.music_volume_);
        }

        // Unregisters the scene. The game states are cleared only if the singleton manager and its
        // state manager still exist during teardown.
        SingletonManager.setGameScene(null);

        if (SingletonManager.Instance && SingletonManager.GameStateManager)
        {
            SingletonManager.GameStateManager.clearStates();
        }
    }

    void Update()
    {
        // Nothing is measured until a vehicle manager is known.
        if (vehicle_mgr_ == null)
            return;
        if (calculate_fps_ || show_fps_counter_)
        {
            timeleft_ -= Time.deltaTime;
            // One sample is timeScale divided by the frame time; for example, timeScale 1 and
            // deltaTime 0.02 add 50 to the sum.
            accum_ += (Time.timeScale / Time.deltaTime);
            ++frames_;

            // Interval ended - update GUI text and start new interval
            if (timeleft_ <= 0.0)
            {
                // The label shows the quality level and the average to two decimals. It is colored
                // red below 10 FPS, yellow below 30 and green otherwise.
                if (show_fps_counter_)
                {
                    float fps = CurrentFPS;
                    string displayThis = "Setting: " + RuntimeQualityManager.instance_.current_quality_level_ + "\n";
                    displayThis += String.Format("{0:F2} FPS", fps);
                    this.fps_label_.text = displayThis;

                    // DebugDataMessageBox don't always occur correctly - so for now we display the fps in color
                    if (fps < 10)
                        fps_label_.color = Color.red;
                    else if (fps < 30)
                        fps_label_.color = Color.yellow;
                    else
                        fps_label_.color = Color.green;
                }
                // Starts a new 0.5 s interval from zero, whether or not the label is shown.
                timeleft_ = 0.5f;
                accum_ = 0;
                frames_ = 0;
            }
        }
    }

    public void OnApplicationPause(bool paused)
    {
        // Reacts only in builds and only while "RacePlaying" is the active state. Regaining focus
        // does not resume; the player must leave the Pause state.
        if (Application.isEditor || SingletonManager.GameStateManager.ActiveState == null || SingletonManager.GameStateManager.ActiveState.name != "RacePlaying")
            return;

        // Only going into the background is handled; paused == false does nothing here.
        if (paused)
        {
            executePause();
        }
    }

    /// <summary>
    /// The flag is true on restart, where track sections are not reordered. The game mode sets up
    /// the vehicles, the track registers them, and the game mode then places them on the start
    /// positions.
    /// </summary>
    void setupVehicles(bool track_restarted_)
    {
        try
        {
            if (track_ == null)
                return;

            gamemode_.SetupVehicles();

            track_.registerVehicles();

            // vehicles are already aligned if we restart a race
            if (!track_restarted_)
                track_.orderTrackSections();

            gamemode_.PlaceVehicles();

            // Clears the race-end flag on the audio mixer so a new or restarted race starts with
            // it reset.
            SingletonManager.AudioMixer.race_end_ = false;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed while setting up vehicles. Ex: " + e.ToString());
        }
    }

    void setupPlayers()
    {
        try
        {
            if (vehicle_mgr_ == null)
                return;

            SlotVehicle[] vehicles = vehicle_mgr_.getVehicles();
            Player[] players = SingletonManager.PlayerManager.getPlayers();
            int profile_counter = 0;
            for (int i = 0; i < players.Length; ++i)
            {

                // make sure that we attach the correct vehicle to the player - if there are more players than positions, some dummy vehicle will be created
                if (players[i].Quadrant < vehicles.Length)
                    players[i].vehicle_ = vehicles[players[i].Quadrant];
                else
                    StaticDbg.__LOG("Found no vehicle for player " + players[i].name);

                // attach different ai profiles
                if(players[i].PlayerType == Player.PlayerTypes.AI && ai_config_.profile_collection_.Length > 0)
                {
                    // AI profiles are handed out in order and the last one is repeated. Example: 3
                    // profiles and 5 AI players get profiles 0, 1, 2, 2, 2. Human players do not
                    // move the counter.
                    players[i].SetAttachedProfile(ai_config_.profile_collection_[profile_counter % ai_config_.profile_collection_.Length].profile_);
                    if (profile_counter < ai_config_.profile_collection_.Length - 1)        // last profile should be reused if possible
                        ++profile_counter;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed while setting up players. Ex: " + e.ToString());
        }
    }

    void setupCameras()
    {
        try
        {
            // Cameras are only set up when there is a main player; they follow its vehicle on
            // track_.
            Player main_player = SingletonManager.PlayerManager.getMainPlayer();
            if (!main_player)
                return;

            cam_mgr_.InitGameCameras(main_player.vehicle_, track_);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed while setting up cameras. Ex: " + e.ToString());
        }
    }

    public void setupUI(bool active_gameplay)
    {
        // true shows the gameplay UI and hides the pause UI; false does the opposite.
        NGUITools.SetActive(ingame_ui_.gameObject, active_gameplay);

        if (active_gameplay)
            pause_ui_.Hide();
        else
            pause_ui_.Show();
    }

    public void PauseGameplay(bool flag)
    {
        if (flag)
        {
            // Freezing or restoring timeScale stops or restarts physics and time-based gameplay,
            // and the sound effects are paused to match. Resuming always sets the scale to 1.
            Time.timeScale = 0.0f;
            is_paused_ = true;
        }
        else
        {
            Time.timeScale = 1.0f;
            is_paused_ = false;
        }
        SingletonManager.SoundTools.pauseSoundEffects(is_paused_);
    }

    public void executePause()
    {
        // Repeated pause requests do nothing, so "Pause" is pushed onto the state stack at most
        // once.
        if (is_paused_)
        {
            return;
        }

        PauseGameplay(true);
        SingletonManager.GameStateManager.pushState("Pause");
    }

    public void executeRestart()
    {
        // Teardown runs in order: unpause, drop controllers, remove players, unregister vehicles
        // from the track, then delete them. After that the same creation steps as Initialize and
        // Start run again, with setupVehicles(true).
        PauseGameplay(false);
        SingletonManager.ControllerManager.unregisterAllControllers();
        SingletonManager.PlayerManager.removeAllPlayer();
        track_.unregisterVehicles();
        vehicle_mgr_.DeleteAllVehicles();

        // do we need this as its mostly called by the editor only anyways, but has to be in a normal game as well for
        // proper results
        if (Application.isEditor && editor_event_series_)
        {
            EventGroupDescription group = editor_event_series_.event_groups_[Mathf.Min(editor_event_series_.event_groups_.Length, editor_event_group_id_)];
            SingletonManager.GameInfo.SetEventInfo(editor_event_series_, group, Mathf.Min(group.events_.Length, editor_event_track_id_), 0, null);
        }

        // Restores the saved camera before the cameras are re-attached to the new main player's
        // vehicle in setupCameras.
        if (cam_mgr_)
            cam_mgr_.Initialize(SingletonManager.SaveGame.last_active_cam_);

        createGameplayObjects();
        setupPlayers();
        setupVehicles(true);
        setupCameras();

        // update bookkeeping
        SingletonManager.GameInfo.restarts_++;

        SingletonManager.GameStateManager.changeState("RaceStart");
        // Gameplay and pause UI are hidden while the state returns to "RaceStart".
        NGUITools.SetActive(ingame_ui_.gameObject, false);
        pause_ui_.Hide();
    }

    public void executeExit()
    {
        // Time is restored first, so the next scene does not start frozen.
        PauseGameplay(false);

        // use charges of powerup
        usePowerupCharges();

        // unload level specific resources of the used race vehicles
        SlotVehicle[] game_vehicles = vehicle_mgr_.getVehicles();
        for (int i = 0; i < game_vehicles.Length; ++i)
        {
            if (game_vehicles[i])
            {
                game_vehicles[i].UnloadResources();
            }
        }

        // The controller and player managers were added as children of the singleton manager by
        // createGameplayManagers; destroying them lets the next race scene create fresh ones.
        SingletonManager.Input.clearAllInputAreas();

        // cleanup the most important singletons which may be gameplay or level related
        Destroy(SingletonManager.ControllerManager.gameObject);
        Destroy(SingletonManager.PlayerManager.gameObject);

        ComponentSingleton<ExternalTextureManager>.Instance.ClearTextures(false, true);
        // Textures are cleared before the menu scene loads, and pending audio is deleted
        // afterwards.
        Application.LoadLevel("BackToMenu");

        SingletonManager.SoundTools.deletePendingAudio();
    }

    public void executeResume()
    {
        PauseGameplay(false);
    }

    public void executeToggleCam()
    {
        if (cam_mgr_ == null)
            return;

        // The new camera index is saved so Initialize and executeRestart reopen this view. The UI
        // parts that project world positions onto the screen are handed the new camera.
        int cur_cam_index = cam_mgr_.NextGameCam();

        SingletonManager.SaveGame.last_active_cam_ = cur_cam_index;

        // maybe we need to update the objective markers
        ingame_ui_.obj_marker_.SetCamera(cam_mgr_.active_game_cam_.camera);

        // the rival image doesnt work with multiple cameras atm
        ingame_ui_.rival_picture_.SetCamera(cam_mgr_.active_game_cam_.camera);

        // the recovery button too
        ingame_ui_.recovery_button_.SetCamera(cam_mgr_.active_game_cam_.camera);
    }

    public void executeStore()
    {
        SingletonManager.GameStateManager.pushState("IngameStore");
    }

    // create all the game play related managers
    void createGameplayManagers()
    {
        // Both managers become children of the singleton manager's object, where SingletonManager
        // finds them and executeExit destroys them.
        Utils.addChildWithComponent<ControllerManager>("ControllerManager", SingletonManager.Instance.transform);
        Utils.addChildWithComponent<PlayerManager>("PlayerManager", SingletonManager.Instance.transform);
    }

    // create the objects we need for playing
    void createGameplayObjects()
    {
        try
        {
            // The player count is capped by the track's start positions when it has any, human
            // players are capped by that total, and the rest are AI. Example: the mode wants 6,
            // the track has 4 positions and 2 humans are set, giving 4 players, 2 of them AI. With
            // 0 positions no cap applies.
            int num_players_needed = gamemode_.GetNumPlayers();
            int num_positions_available = track_.found_start_positions_.Count;
            if (num_positions_available > 0 && num_players_needed > num_positions_available)
                num_players_needed = num_positions_available;

            int num_human_players = SingletonManager.GameInfo.num_human_players_;
            if (num_human_players > num_players_needed)
                num_human_players = num_players_needed;

            int num_ai_players = num_players_needed - num_human_players;
            // 1 for the time trial, time attack (local or friends), competition and time challenge
            // modes, otherwise 0. The same value goes to both the player and the vehicle manager.
            int create_active_vehicles = (gamemode_.type_ == GameModeTypes.TIME_TRIAL || gamemode_.type_ == GameModeTypes.TIME_ATTACK_LOCAL || gamemode_.type_ == GameModeTypes.TIME_ATTACK_FRIENDS || gamemode_.type_ == GameModeTypes.COMPETITION_MODE || gamemode_.type_ == GameModeTypes.TIME_CHALLENGE) ? (1) : (0);
            SingletonManager.PlayerManager.CreatePlayers(num_human_players, num_ai_players, create_active_vehicles);

            vehicle_mgr_.CreateVehicles(num_human_players + num_ai_players, create_active_vehicles);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed while creating gameplay objects. Ex: " + e.ToString());
        }
    }

    void createGamestates()
    {
        SingletonManager.GameStateManager.createIngameStates();
    }

    void createUIElements()
    {
        // assign players and game mode to ingame ui
        ingame_ui_.SetupGameMode(gamemode_);
        ingame_ui_.SetPlayerSetup(SingletonManager.GameInfo.num_human_players_);

        // for widescreens: apply scaling for the elements
        float aspectRatio = Utils.GetAspectRatio();
        // Narrower screens shrink the listed elements. Example: 4:3 (1.33) gives 0.87, 3:2 (1.5)
        // gives 0.95, and 16:9 (1.78) is left unscaled.
        if (aspectRatio <= 1.4f)
        {
            scaleMenuElements(0.87f);
        }
        else if (aspectRatio <= 1.5f)
        {
            scaleMenuElements(0.95f);
        }
    }

    void setupTutorial()
    {
        // Tutorial mode starts at the controls page; any other mode is marked FINISHED, and its
        // tutorial UI is destroyed and the field set to null.
        tutorial_status_ = gamemode_.type_ == GameModeTypes.TUTORIAL ? IngameTutorialStatus.CONTROLS_EXPLAINED : IngameTutorialStatus.FINISHED;

        if (tutorial_status_ == IngameTutorialStatus.FINISHED)
        {
            Destroy(tutorial_ui_.gameObject);
            tutorial_ui_ = null;
        }
        else
        {
            // In tutorial mode the lane switch button stays hidden until
            // ShowLaneChangeTutorialMessage shows it.
            NGUITools.SetActive(ingame_ui_.switch_button_.gameObject, false);
        }

        tutorial_roadblock_ = GameObject.FindGameObjectWithTag("TutorialRoadBlock");
        if (tutorial_roadblock_ != null)
        {
            tutorial_roadblock_.SetActive(false);
        }
    }

    void usePowerupCharges()
    {
        SaveGame save_game = SingletonManager.SaveGame;
        // One charge is used for each of the power-up slots 0, 1 and 2 when leaving the race.
        save_game.usePowerUpCharge(0);
        save_game.usePowerUpCharge(1);
        save_game.usePowerUpCharge(2);
    }

    public void LoadLocalGhost()
    {
        if (game_event_ == null)
            return;

        int ghosttype = 2;
        // The resource name is the event id, "_" and a ghost type taken from the best rank: rank 1
        // or 2 gives 0, rank 3 gives 1, anything else gives 2. Example: event 17 with best rank 3
        // loads "GhostData/17_1" with currentrank_ 2.
        string ghostname = game_event_.id_.ToString() + "_";
        RaceResult best_result = SingletonManager.SaveGame.GetRaceResult(game_event_.id_);
        switch (best_result.best_rank_)
        {
            case 1:
            case 2:
                ghosttype = 0;
                break;
            case 3:
                ghosttype = 1;
                break;
            default:
                ghosttype = 2;
                break;
        }
        ghostname += ghosttype;

        GhostDescription ghost_desc = new GhostDescription();
        // If the asset is missing, ghost_ still receives an empty GhostDescription.
        TextAsset ghostdata = (TextAsset)Resources.Load("GhostData/" + ghostname);

        if (ghostdata)
        {
            StaticDbg.__LOG("Loading ghost " + ghostname);
            Stream stream = new MemoryStream(ghostdata.bytes);
            BinaryReader reader = new BinaryReader(stream);
            ghost_desc.currentrank_ = ghosttype + 1;
            // The binary layout is read in a fixed order: version, name, vehicle id, performance
            // index, target score, sample count, then each sample reads its own fields.
            ghost_desc.version_ = reader.ReadInt32();
            ghost_desc.ghostname_ = reader.ReadString();
            ghost_desc.ghostvehicle_ = reader.ReadInt32();
            ghost_desc.performance_index_ = reader.ReadInt32();
            ghost_desc.targetscore_ = reader.ReadSingle();

            // make sure that ghosts work with some of the more recent vehicles (keep checking each time we get a new vehicle)
            if (ghost_desc.ghostvehicle_ == 12 && ghost_desc.performance_index_ < 400)
                ghost_desc.performance_index_ += 200;
            if (ghost_desc.ghostvehicle_ == 13 && ghost_desc.performance_index_ >= 400)
                ghost_desc.performance_index_ -= 200;

            int sample_count = reader.ReadInt32();

            ghost_desc.ghostdata_ = new GhostSample[sample_count];

            for (int i = 0; i < sample_count; ++i)
            {
                ghost_desc.ghostdata_[i] = new GhostSample();
                ghost_desc.ghostdata_[i].Read(reader);
            }
            reader.Close();

            // The stored ghost name is replaced by the name of the AI profile at the same index,
            // if that profile exists.
            if (ghosttype < ai_config_.profile_collection_.Length)
                ghost_desc.ghostname_ = ai_config_.profile_collection_[ghosttype].profile_.user_name_;
        }
        else
        {
            StaticDbg.__LOG("can't load ghost " + ghostname);
        }

        ghost_ = ghost_desc;

        // The text asset is released after its bytes have been parsed.
        Resources.UnloadAsset(ghostdata);
    }

    public void ShowControlsTutorialMessage()
    {
        // Each tutorial page records its status, freezes time, lets only the tutorial layer
        // receive UI input, shows the page and hides the gameplay UI.
        tutorial_status_ = IngameTutorialStatus.CONTROLS_EXPLAINED;
        PauseGameplay(true);
        ui_camera_.eventReceiverMask.value = 1 << ngui_tutorial_layer_;
        tutorial_ui_.ShowTutorial(4);
        ingame_ui_.Hide();
    }

    public void ShowGasTutorialMessage()
    {
        tutorial_status_ = IngameTutorialStatus.GAS_EXPLAINED;
        PauseGameplay(true);
        ui_camera_.eventReceiverMask.value = 1 << ngui_tutorial_layer_;
        tutorial_ui_.ShowTutorial(0);
        ingame_ui_.Hide();
    }

    public void ShowCornersTutorialMessage()
    {
        tutorial_status_ = IngameTutorialStatus.CORNERS_EXPLAINED;
        PauseGameplay(true);
        ui_camera_.eventReceiverMask.value = 1 << ngui_tutorial_layer_;
        tutorial_ui_.ShowTutorial(3);
        ingame_ui_.Hide();
    }

    public void ShowLaneChangeTutorialMessage()
    {
        tutorial_status_ = IngameTutorialStatus.LANECHANGE_EXPLAINED;
        // The lane change page also activates the road block and shows the lane switch button
        // again.
        if (tutorial_roadblock_ != null)
        {
            tutorial_roadblock_.SetActive(true);
        }
        PauseGameplay(true);
        ui_camera_.eventReceiverMask.value = 1 << ngui_tutorial_layer_;
        tutorial_ui_.ShowTutorial(1);
        ingame_ui_.Hide();
        NGUITools.SetActive(ingame_ui_.switch_button_.gameObject, true);
    }

    public void ShowCrashRecoveryTutorialMessage()
    {
        // if we already showed this message, continue the game as usual
        if (tutorial_status_ >= IngameTutorialStatus.CRASH_RECOVERY_EXPLAINED)
        {
            return;
        }

        tutorial_status_ = IngameTutorialStatus.CRASH_RECOVERY_EXPLAINED;
        PauseGameplay(true);
        ui_camera_.eventReceiverMask.value = 1 << ngui_tutorial_layer_;
        tutorial_ui_.ShowTutorial(2);
        ingame_ui_.SetTutorialMode(true);
        ingame_ui_.obj_marker_.SetDescription(string.Empty, 0.0f);
        ingame_ui_.obj_marker_.SetDangerValue(1.0f, true);
        NGUITools.SetActive(ingame_ui_.recovery_button_.gameObject, false);
    }

    public void OnTutorialAccepted()
    {
        SlotVehicle main_player_vehicle = SingletonManager.PlayerManager.getMainPlayer().vehicle_;
        bool hide_tutorial = true;

        // The controls page leads straight to the gas page and returns before the tutorial is
        // hidden. The gas page sets go_factor_ to 1 and adds a slow-motion curve from 0.2 to 1.
        // The lane change page clears a pending lane switch, corners resumes acceleration, and
        // crash recovery finishes the tutorial and respawns the vehicle.
        switch (tutorial_status_)
        {
            case IngameTutorialStatus.CONTROLS_EXPLAINED:
                ShowGasTutorialMessage();
                return;
            case IngameTutorialStatus.GAS_EXPLAINED:
                ingame_ui_.Show();
                main_player_vehicle.go_factor_ = 1.0f;
                Slowmo slowmo_script = gameObject.AddComponent<Slowmo>();
                slowmo_script.slowmo_time_factor_ = AnimationCurve.EaseInOut(0.0f, 0.2f, 1.0f, 1.0f);
                break;
            case IngameTutorialStatus.LANECHANGE_EXPLAINED:
                if (main_player_vehicle.lane_change_pending_ != 0)
                {
                    PlayerController controller = SingletonManager.ControllerManager.getController(SingletonManager.PlayerManager.getMainPlayer());
                    if (controller != null)
                    {
                        ((HumanController)controller).ClearLaneSwitch();
                    }
                }
                ingame_ui_.Show();
                break;
            case IngameTutorialStatus.CORNERS_EXPLAINED:
                PlayerController player_controller = SingletonManager.ControllerManager.getController(SingletonManager.PlayerManager.getMainPlayer());
                if (player_controller != null)
                {
                    ((HumanController)player_controller).stopAccelerating(false);
                }
                ingame_ui_.Show();
                break;
            case IngameTutorialStatus.CRASH_RECOVERY_EXPLAINED:
                tutorial_status_ = IngameTutorialStatus.FINISHED;
                main_player_vehicle.RespawnVehicle();
                ingame_ui_.SetTutorialMode(false);
                break;
        }

        if (hide_tutorial)
        {
            // Input goes back to the normal UI layer, the tutorial closes and time runs again.
            ui_camera_.eventReceiverMask.value = 1 << ngui_layer_;
            tutorial_ui_.Hide();
            PauseGameplay(false);
        }
    }

    void OnTutorialHidden()
    {
        bool hide_tutorial = true;

        // While the gas page is active, hiding leaves the tutorial open and the game paused. Lane
        // change shows the gameplay UI and adds slow motion, and crash recovery finishes the
        // tutorial and respawns the main player's vehicle.
        switch (tutorial_status_)
        {
            case IngameTutorialStatus.GAS_EXPLAINED:
                hide_tutorial = false;
                break;
            case IngameTutorialStatus.LANECHANGE_EXPLAINED:
                ingame_ui_.Show();
                Slowmo slowmo_script = gameObject.AddComponent<Slowmo>();
                slowmo_script.slowmo_time_factor_ = AnimationCurve.EaseInOut(0.0f, 0.2f, 1.0f, 1.0f);
                break;
            case IngameTutorialStatus.CRASH_RECOVERY_EXPLAINED:
                tutorial_status_ = IngameTutorialStatus.FINISHED;
                SingletonManager.PlayerManager.getMainPlayer().vehicle_.RespawnVehicle();
                ingame_ui_.SetTutorialMode(false);
                break;
        }

        if (hide_tutorial)
        {
            ui_camera_.eventReceiverMask.value = 1 << ngui_layer_;
            tutorial_ui_.Hide();
            PauseGameplay(false);
        }
    }
    // scale the menus to fit resolutions with higher aspect ratio than 1.5

    void scaleMenuElements(float scalefactor)
    {
        // Each element's current local scale is multiplied, so calling this twice compounds the
        // factor. Example: 0.87 applied twice gives about 0.76.
        if (X_Y_Z_scaled_elements != null)
        {
            foreach (Transform element in X_Y_Z_scaled_elements)
            {
                element.localScale = new Vector3(element.localScale.x * scalefactor, element.localScale.y * scalefactor, element.localScale.z * scalefactor);
            }
        }

        if (X_Z_scaled_elements != null)
        {
            foreach (Transform element in X_Z_scaled_elements)
            {
                element.localScale = new Vector3(element.localScale.x * scalefactor, element.localScale.y, element.localScale.z * scalefactor);
            }
        }

        if (Y_Z_scaled_elements != null)
        {
            foreach (Transform element in Y_Z_scaled_elements)
            {
                element.localScale = new Vector3(element.localScale.x, element.localScale.y * scalefactor, element.localScale.z * scalefactor);
            }
        }
    }
}
