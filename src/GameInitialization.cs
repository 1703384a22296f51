using UnityEngine;
using System;
using System.IO;

/**
 * @brief Game initialization class.
 * 
 */
public class GameInitialization : MonoBehaviour
{
    public FontSelector font_selector_;
    public GameSceneLoader loader_;
    public EventSeries tutorial_;
    public VehicleDescription tutorial_vehicle_;
    
#if !SANS_MANAGED
    public EventSeriesGroup[] event_series_;
#endif

    private void Start()
    {
        StaticDbg.__LOG("GameInitialization - start");

        if (loader_ == null)
            loader_ = gameObject.AddComponent<GameSceneLoader>();

        loader_.enabled = false;

        if (!SingletonManager.IsCreated())
        {
#if !SANS_MANAGED
            SingletonManager.CommunityManager.Init();
            SingletonManager.CommunityManager.SetRivalNotificationIDs(event_series_);

            createCustomDirectories();
            applySavedSettings();
            initLocalization();
#endif
        }
    }

    private void Update()
    {
        if (loader_ && !loader_.enabled)
        {
            startGame();
        }
    }
    
    private void createCustomDirectories()
    {
        if (!Directory.Exists(Application.persistentDataPath + "/tracks"))
            Directory.CreateDirectory(Application.persistentDataPath + "/tracks");
    }
    
    private void applySavedSettings()
    {
#if !SANS_MANAGED
        SaveGame savegame = SingletonManager.SaveGame;
        SingletonManager.JukeboxPlayer.music_volume_ = savegame.music_volume_;
        SingletonManager.SoundTools.setSoundVolume(savegame.soundfx_volume_);
#endif
    }
    
    private void initLocalization()
    {
        // Falls back to english if language not supported
        SystemLanguage current_language = Application.systemLanguage;
        
        string locale_language = "English";
        string font_group = "Standard";
        switch (current_language)
        {
            case SystemLanguage.German  : locale_language = "German"; break;
            case SystemLanguage.French  : locale_language = "French"; break;
            case SystemLanguage.Italian : locale_language = "Italian"; break;
            case SystemLanguage.Spanish : locale_language = "Spanish"; break;
            case SystemLanguage.Portuguese : locale_language = "Portuguese"; break;
            case SystemLanguage.Russian : locale_language = "Russian"; font_group = "Russian"; break;
            case SystemLanguage.Korean  : locale_language = "Korean"; font_group = "Korean"; break;
            case SystemLanguage.Japanese: locale_language = "Japanese"; font_group = "Japanese"; break;
                
            case SystemLanguage.Chinese :
                try
                {
                    AndroidJavaObject LocaleObject = new AndroidJavaClass("java/util/Locale").CallStatic<AndroidJavaObject>("getDefault");
                    if (LocaleObject != null && LocaleObject.Call<string>("toString") == "zh_TW")
                    {
                        locale_language = "Chinese_Traditional";
                    }else{
                        locale_language = "Chinese_Simplified";
                    }                        
                }
                catch (Exception e)
                {
                    StaticDbg.__LOG("Exception: Failed to get local language " + e.ToString());
                    locale_language = "Chinese_Simplified";
                }
                
                PlayerPrefs.SetString("ChineseType", locale_language);
                font_group = locale_language;
                break;
                
            default     : locale_language = "English"; font_group = "Standard"; break;
        }
        
        // Store locale language string in preferences
        PlayerPrefs.SetString("GameLanguage", locale_language);
        
        // Tell the localization component to use selected language as current setting
        Localization.language = locale_language;
        
        font_selector_.LoadFonts(font_group);
    }
    
    private void startTelemetry()
    {
        if (Application.isEditor)
            return;

        string uniqueid = String.Empty;

#if !SANS_MANAGED
        if (SingletonManager.CommunityManager.ComServiceState >= CommunityManager.CommunityServiceState.PLAYER_LOGGED_IN)
            uniqueid = SingletonManager.SaveGame.CommunityID;
#endif

        string flurry_project_id = "YOUR_FLURRY_API_KEY"; // release id

#if !SANS_MANAGED
        ComponentSingleton<Platform>.Instance.StartTelemetry(flurry_project_id, uniqueid);
#endif
        if (!PlayerPrefs.HasKey("ReportedFlurryGameLoaded"))
        {
            PlayerPrefs.SetInt("ReportedFlurryGameLoaded",1);
            if(SingletonManager.SaveGame.version_ <= SaveGame.v1_5_VERSION)
                TelemetryUtils.SetCareerStep("GameLoadedPreV16");
            else
                TelemetryUtils.SetCareerStep("GameLoadedPostV16");
        }
    }

    private void startUpsight()
    {
        Upsight.init("YOUR_UPSIGHT_APP_TOKEN", "YOUR_UPSIGHT_APP_SECRET", "YOUR_GCM_SENDER_ID");
        Upsight.requestAppOpen();
    }
    
	private void startGame()
	{
        StaticDbg.__LOG("startGame");

        startTelemetry();
        startUpsight();
        Vungle.init("YOUR_VUNGLE_ANDROID_APP_ID", "YOUR_VUNGLE_IOS_APP_ID");

        SingletonManager.CommunityManager.Authenticate(true, null);

        ComponentSingleton<NotificationService>.Instance.ClearLocalNotifications();

        if (!SingletonManager.SaveGame.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN) &&
            Application.levelCount > 3) // start tutorial mode
        {
            setTutorialInfo();

            string game_date = SingletonManager.SaveGame.LastGameUpdate.ToString("yyyy-MM-dd HH:mm:ss");
            SingletonManager.ServerMessageController.UpdateGameConfiguration(game_date, SingletonManager.SaveGame.Nationality);

            Application.LoadLevel("GameSceneBase");
        }
        else // start regular game
        {
            loader_.enabled = true;
            GameObject.Destroy(gameObject);
        }
        
        ImmersiveMode.AddCurrentActivity();
	}
    
    private void setTutorialInfo()
    {
        SaveGame save = SingletonManager.SaveGame;
        if (save != null && save.Username == "Player")
            save.Username = Localization.Get("PLAYER_NAME");
        
        // attribute a tutorial vehicle
        tutorial_.event_groups_[0].events_[0].targetvehicle_ = tutorial_vehicle_.id_;
        
        GameInfo info = SingletonManager.GameInfo;

        // The tutorial mini-series provides the essential info
        info.SelectedSeries = "STREET";
        info.SetEventInfo(tutorial_, tutorial_.event_groups_[0], 0, 0, null);
        info.SelectedVehicle = tutorial_vehicle_;
        
        // Set the initial first car you will get after finishing the tutorial mini-series
        UpcomingCarReward new_car = new UpcomingCarReward();
        new_car.id_ = 6;
        new_car.car_name_ = "Kart 250cc";
        new_car.car_pi_ = 400;
        new_car.price_ = 0;
        new_car.price_reduction_ = .0f;
        new_car.required_level_ = 1;
        new_car.category_name_ = "FORMULA";
        new_car.picture_path_ = "FORMULA_1";
        info.SetUpcomingCarReward(new_car);
    }
}
