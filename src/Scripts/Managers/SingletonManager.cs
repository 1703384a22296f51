/*
 * Keeps one persistent manager GameObject and static references to the game's services, created
 * lazily the first time any static accessor finds no instance. init finds or builds the
 * SingletonManager. Create then reuses or builds the state manager and game info and builds the
 * remaining services as children of it, so they survive scene loads with it. Scene objects
 * register themselves through the set* methods. The same component also handles application pause
 * and quit: it tracks session minutes, sends leave telemetry, schedules local notifications and
 * blocks any rebuilding during shutdown.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

// singleton class, allowing classes to store top-level objects like the 
// PlayerManager, GameStateManager, etc.
// access via SingletonManager.*variable*
// see public variables and properties for more information

public class SingletonManager : MonoBehaviour
{
    // if set, we don't get the gameleft information :(
    public static bool disable_gameleft_info_ = false;

    // used to track loading times
    public static float loading_time_ = 0;

    /// <summary>
    /// Every reference is static, so all callers share it and it stays set across scene loads.
    /// Create fills the service ones; the scene-bound ones are filled by the set* methods.
    /// </summary>
    private static SingletonManager instance_;
	private static PlayerManager player_mgr_;
	private static GameStateManager state_mgr_;
	private static ControllerManager controller_mgr_;
    private static AudioMixer audio_mixer_;
    private static SoundTools sound_tools_;
    private static JukeboxPlayer jukebox_player_;
    private static InputMonitor input_;
    private static GameInfo game_info_;
    private static GameSceneBase gamescene_;
    private static MenuSceneBase menuscene_;
    private static Platform platform_;
    private static ManagedSaveData save_data_;
    private static ServerMessageController servermessage_ctr_;
	private static CommunityManager community_manager_;

    // make this true if we allow the Singletons to be re-created (for example when 
    // we restart the game)
    private static bool allow_creating_ = true;

    /// <summary>
    /// Runs from every accessor while instance_ is null. A SingletonManager already in the scene is
    /// reused; otherwise a new Managers object is built with the manager and three helper
    /// components. Create runs in both cases and fills any missing service.
    /// </summary>
    private static void init()
    {
        // After OnApplicationQuit this returns at once, so accessors hand back whatever the static
        // fields hold instead of building new objects.
        if (!allow_creating_)
            return;

        if (instance_ == null)
        {
            instance_ = FindObjectOfType(typeof(SingletonManager)) as SingletonManager;
        }

        if (instance_ == null)
        {
            GameObject manageable = new GameObject("Managers");
            instance_ = manageable.AddComponent<SingletonManager>();

            manageable.AddComponent<RuntimeQualityManager>();
            manageable.AddComponent<ExternalTextureManager>();
            manageable.AddComponent<NotificationService>();
        }

        // make sure everything's #alright
        instance_.Create();
    }

	public static bool IsCreated()
	{
		// Unlike the accessors, this never calls init, so it checks for the manager without
		// creating it.
		return instance_ != null;
	}
	
    public static SingletonManager Instance
    {
        get
        {
            // if there's no instance yet, init it
            if (instance_ == null)
            {
                // The first access from any script builds the whole set of managers.
                init();
            }

            return instance_;
        }
    }


	public static PlayerManager PlayerManager
	{
		get
		{
            if (instance_ == null)
            {
                init();
            }

			return player_mgr_;
		}
	}

	public static GameStateManager GameStateManager
	{
		get
		{
            if (instance_ == null)
            {
                init();
            }

			return state_mgr_;
		}
	}

	public static ControllerManager ControllerManager
	{
		get
		{
            if (instance_ == null)
            {
                init();
            }

			return controller_mgr_;
		}
	}

    public static AudioMixer AudioMixer
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return audio_mixer_;
        }
    }

    public static SoundTools SoundTools
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return sound_tools_;
        }
    }

    public static JukeboxPlayer JukeboxPlayer
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return jukebox_player_;
        }
    }

    public static InputMonitor Input
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return input_;
        }
    }

    public static GameInfo GameInfo
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return game_info_;
        }
    }

    public static GameSceneBase GameScene
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return gamescene_;
        }
    }

    public static MenuSceneBase MenuScene
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return menuscene_;
        }
    }

    public static Platform Platform
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return platform_;
        }
    }

    public static SaveGame SaveGame
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            // Reads through ManagedSaveData each time, so a value stored by the setter is what
            // later reads return.
            return save_data_.SaveData;
        }
        set
        {
            if (instance_ == null)
            {
                init();
            }

            save_data_.SaveData = value;
        }
    }

    public static GameConfig GameConfig
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            // The menu scene's config wins when both scenes are registered, and the result is null
            // when neither is. Registering a game scene does not clear menuscene_.
            return 
                null != menuscene_ ? menuscene_.gameconfig_ : 
                null != gamescene_ ? gamescene_.gameconfig_ :
                null;

        }
    }

    public static void ResetSaveGame()
    {
        if (instance_ == null)
        {
            // hmm, nobody around to reset...
            return;
        }

        // Resets the save data, then refreshes the community status and resets game info. Unlike
        // the accessors, this method never creates the manager.
        save_data_.ResetSaveData();

		if (community_manager_ != null)
			community_manager_.UpdateUserStatus();

		game_info_.Reset();
    }  // ResetSaveGame()

    public static ServerMessageController ServerMessageController
    {
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return servermessage_ctr_;
        }
    }
	
	public static CommunityManager CommunityManager
	{
        get
        {
            if (instance_ == null)
            {
                init();
            }

            return community_manager_;
        }
    }

    private void Awake()
    {
        // Keeps the manager across scene loads. The services parented to it in Create and
        // setPlayerManager stay with it.
        DontDestroyOnLoad(this);
    }

    private void OnApplicationQuit()
    {
        // Blocking init here means accessor calls made late in shutdown cannot build a new set of
        // managers.
        allow_creating_ = false;

        player_mgr_ = null;
        state_mgr_ = null;
        controller_mgr_ = null;
        input_ = null;
        gamescene_ = null;
        menuscene_ = null;
        sound_tools_ = null;
        audio_mixer_ = null;
        jukebox_player_ = null;
        servermessage_ctr_ = null;
		community_manager_ = null;
        save_data_ = null;
        platform_ = null;

        if (state_mgr_)
        {
            Destroy(state_mgr_.gameObject);
            state_mgr_ = null;
        }

        if (game_info_)
        {
            Destroy(game_info_.gameObject);
            game_info_ = null;
        }

        // Removes the manager object together with the child services parented to it.
        Destroy(gameObject);
        instance_ = null;
    }

    // make sure the mandatory objects are created
    public void Create()
    {
        // A state manager or game info already in the scene is reused as found, without
        // reparenting. Only newly built ones are placed under the manager.
        if (state_mgr_ == null)
        {
            state_mgr_ = FindObjectOfType(typeof(GameStateManager)) as GameStateManager;
            if (state_mgr_ == null)
            {
                GameObject gsm = new GameObject("GameStateManager");
                state_mgr_ = gsm.AddComponent<GameStateManager>();
                state_mgr_.transform.parent = instance_.transform;
            }
        }

        if (game_info_ == null)
        {
            game_info_ = FindObjectOfType(typeof(GameInfo)) as GameInfo;
            if (game_info_ == null)
            {
                GameObject gi = new GameObject("GameInfo");
                game_info_ = gi.AddComponent<GameInfo>();
                game_info_.transform.parent = instance_.transform;
            }
        }

        if (save_data_ == null)
        {
            GameObject sd = new GameObject("ManagedSaveData");
            save_data_ = sd.AddComponent<ManagedSaveData>();
            // Load runs as soon as the component is added, before any later service in this method
            // is built.
            save_data_.Load();
            save_data_.transform.parent = instance_.transform;
        } // ManagedSaveData

        if (servermessage_ctr_ == null)
        {
            // A plain object rather than a component, so it has no GameObject and relies on this
            // manager to run its coroutines.
            servermessage_ctr_ = new ServerMessageController();
        }

        if (community_manager_ == null)
        {
            GameObject cm = new GameObject("CommunityManager");
            community_manager_ = cm.AddComponent<CommunityManager>();
            community_manager_.transform.parent = instance_.transform;
        } // CommunityManager

        // input stuff.

        if (input_ == null)
        {  
            GameObject input = new GameObject("InputMonitor");
            input_ = input.AddComponent<InputMonitor>();
            input_.transform.parent = instance_.transform;
        }

        if (sound_tools_ == null)
        {
            GameObject snd_tools = new GameObject("SoundTools");
            sound_tools_ = snd_tools.AddComponent<SoundTools>();
            sound_tools_.transform.parent = instance_.transform;
        }

        if (audio_mixer_ == null)
        {
            GameObject audio_input = new GameObject("AudioMixer");
            audio_mixer_ = audio_input.AddComponent<AudioMixer>(); 
            audio_mixer_.transform.parent = instance_.transform;
        }

        if (jukebox_player_ == null)
        {
            GameObject jbx = new GameObject("JukeboxPlayer");
            jukebox_player_ = jbx.AddComponent<JukeboxPlayer>(); 
            jukebox_player_.transform.parent = instance_.transform;
        }

        // platform stuff needs to follow creation of other services
        if (platform_ == null)
        {
            StaticDbg.__LOG("adding platform");
            GameObject plat = new GameObject("Platform");
            platform_ = plat.AddComponent<Platform>();
            plat.transform.parent = instance_.transform;
        }
    }

    public static void setPlayerManager(PlayerManager mgr)
    {
        if (instance_ == null)
        {
            init();
        }

        player_mgr_ = mgr;
        // Reparents the player manager under the persistent manager so it survives scene loads
        // along with it.
        player_mgr_.transform.parent = instance_.transform;
    }

    public static void setGameScene(GameSceneBase gamescene)
    {
        if (instance_ == null)
        {
            init();
        }

        gamescene_ = gamescene;
        // Each scene registration restarts the loading timer that the game-left telemetry sorts
        // into ranges.
        loading_time_ = 0;
    }

    public static void setMenuScene(MenuSceneBase menuscene)
    {
        if (instance_ == null)
        {
            init();
        }

        menuscene_ = menuscene;
        loading_time_ = 0;
    }

    public static void setControllerManager(ControllerManager mgr)
    {
        if (instance_ == null)
        {
            init();
        }

        controller_mgr_ = mgr;
    }

    public static void setSoundTools(SoundTools soundtools)
    {
        if (instance_ == null)
        {
            init();
        }

        // These setters only replace references that Create may already have filled; they do not
        // reparent or destroy the old objects.
        sound_tools_ = soundtools;
    }

    public static void setAudioMixer(AudioMixer audiomixer)
    {
        if (instance_ == null)
        {
            init();
        }

        audio_mixer_ = audiomixer;
    }

    public static void setJukeboxPlayer(JukeboxPlayer jbx_player)
    {
        if (instance_ == null)
        {
            init();
        }

        jukebox_player_ = jbx_player;
    }

    public static void setPlatform(Platform platform)
    {
        if (instance_ == null)
        {
            init();
        }
    }

    public void OnApplicationPause(bool paused)
    {
        StaticDbg.__LOG("OnApplicationPause " + paused);
        // Both the resume path and the pause path are skipped in the editor.
        if (Application.isEditor)
            return;

        // resetting the timer on unpause, just in case we don't properly reset it via other means
        if (!paused)
        {
            StaticDbg.__LOG("OnApplicationResume - resetting timestamp");
            // Resetting the session start on resume makes the next pause count only the minutes
            // since returning.
            save_data_.SaveData.StartTimeStamp = DateTime.Now;

            // make sure we're not sending notifications while the player is back in the game
            ComponentSingleton<NotificationService>.Instance.ClearLocalNotifications();

			// notify Upsight's of the game open event
			Upsight.requestAppOpen();

            return;
        }
        // Telemetry is sent before the come-back notifications are scheduled.
        sendGameLeftTelemetry();

        // set 'Come Back' notifications
        ComponentSingleton<NotificationService>.Instance.SetLocalNotifications();
    }

    private void sendGameLeftTelemetry()
    {
        // Skipped when save data is gone, as it is after OnApplicationQuit, or when the static
        // flag disables it.
        if (save_data_ == null || disable_gameleft_info_)
        {
            StaticDbg.__LOG("Not sending game left telemetry " + disable_gameleft_info_);
            return;
        }
        StaticDbg.__LOG("Sending game left telemetry");
        // Minutes since StartTimeStamp, cut toward zero by the int cast: 25.9 minutes becomes 25.
        // That same value is added to minutes_played_ and sent.
        int total_minutes = (int)(DateTime.Now.Subtract(save_data_.SaveData.StartTimeStamp)).TotalMinutes;
        save_data_.SaveData.minutes_played_ += total_minutes;

        TelemetryUtils.SetGameLeftTelemetry(total_minutes, game_info_);

        // The first-leave report is sent once per PlayerPrefs store, and only after the tutorial
        // has started. The flag is written first, so later pauses skip this block.
        if (!PlayerPrefs.HasKey("LeftGameFirstTime") 
            && PlayerPrefs.HasKey("TutorialStarted"))
        {
            PlayerPrefs.SetInt("LeftGameFirstTime", 1);
            if (gamescene_ != null)
            {
                TelemetryUtils.SetCareerStep("LeftFirstTimeInGameplay");
                if (gamescene_.gamemode_ != null
                    && gamescene_.gamemode_.type_ == GameModeTypes.TUTORIAL)
                {
                    TelemetryUtils.SetCareerStep("TutorialStepsBeforeLeft_" + gamescene_.TutorialStatus);
                }
                if (player_mgr_ != null && player_mgr_.getMainPlayer() != null)
                {
                    Player player = player_mgr_.getMainPlayer();
                    // Sorts the crash count into ranges: 2 gives <3, 3 or 4 give 3-5, and 5 or
                    // more give 5+.
                    if (player.TimesCrashed < 3)
                    {
                        TelemetryUtils.SetCareerStep("TimesBailedBeforeLeft_<3");
                    }
                    else if (player.TimesCrashed >= 3 && player.TimesCrashed < 5)
                    {
                        TelemetryUtils.SetCareerStep("TimesBailedBeforeLeft_3-5");
                    }
                    else
                    {
                        TelemetryUtils.SetCareerStep("TimesBailedBeforeLeft_5+");
                    }

                    // will send something like RankBeforeLeft_1
                    TelemetryUtils.SetCareerStep("RankBeforeLeft_" + player.CurrentRank.ToString());
                    // will send something like LapsBeforeLeft_3
                    TelemetryUtils.SetCareerStep("LapsBeforeLeft_" + player.CurrentLap.ToString());
                   
                    // these might be 0 in case there was no countdown
                    if (loading_time_ > 0)
                    {
                        // Sorts the stored loading time into ranges: 9.5 gives <10, exactly 10 or
                        // 30 give 10-30, and 30.1 gives 30+.
                        if (loading_time_ < 10)
                        {
                            TelemetryUtils.SetCareerStep("LoadingTimeBeforeLeft_<10");
                        }
                        else if (loading_time_ >= 10 && loading_time_ <= 30)
                        {
                            TelemetryUtils.SetCareerStep("LoadingTimeBeforeLeft_10-30");
                        }
                        else
                        {
                            TelemetryUtils.SetCareerStep("LoadingTimeBeforeLeft_30+");
                        }
                    }
                }                
            }
            else
            {
                // With no game scene registered, the player is counted as leaving from the menu.
                TelemetryUtils.SetCareerStep("LeftFirstTimeInMenu");
            }

            TelemetryUtils.SetGameLeftFirstTimeTelemetry(total_minutes);
            TelemetryUtils.SetCareerStep("LeftGameFirstTime");
        } // first time left game
    } // sendGameLeftTelemetry
}
