/*
 * Game state that carries a race from scene entry to the "RacePlaying" state. OnEnter resets the
 * per-race fields and either jumps to the countdown (developer mode) or starts a track preview
 * camera flight. When the flight ends, the opener UI appears over a static intro camera or an
 * orbiting fixed camera. OnStartIntro then either hides the opener, which starts the vehicle
 * intro, or finishes that vehicle intro and moves on to the countdown. OnUpdate counts whole
 * seconds from start_time_ and calls startRace at zero. Gas presses during the countdown set the
 * start type that startRace hands to human controllers.
 */
using UnityEngine;
using System.Collections;

public class RaceStart : GameState
{
	/// <summary>
	/// Last whole-second count handled by OnUpdate, so each countdown tick fires its UI update and
	/// sound only once.
	/// </summary>
	private int			last_ct_;
	private int			times_below_target_framerate_;
	/// <summary>
	/// Set in OnEnter and set again in beginCountdown; the countdown ticks and the gas-press timing
	/// are both measured from it.
	/// </summary>
	private float		start_time_;
	/// <summary>
	/// Stays false while the intros run; OnUpdate only counts down once beginCountdown sets it.
	/// </summary>
	private bool		start_countdown_;
	/// <summary>
	/// Copied into the scene's CalculateFPS in OnEnter; beginVehicleIntro reads it to decide
	/// whether to check the frame rate.
	/// </summary>
	private bool		check_fps_;
	/// <summary>
	/// NO_START until the first gas press in the countdown; registerControllers passes it to every
	/// human controller.
	/// </summary>
	private StartType	start_type_;

	private IntroUI				ui_;
	private CountdownUI			ct_ui_;
	/// <summary>
	/// Non-null only while its intro is running, so OnUpdate can skip it. OnStartIntro uses
	/// vehicle_intro_ to choose between starting the vehicle intro and finishing it.
	/// </summary>
	private TrackHightlightIntro track_intro_;
	private VehicleRaceIntro	vehicle_intro_;
	
	public RaceStart()
	{
	}

	public override void OnLoad()
	{
	}

	public override void OnEnter(System.Collections.Hashtable info)
	{
		GameSceneBase scene = SingletonManager.GameScene;

		start_time_ = Time.time;
		last_ct_ = 0;
		times_below_target_framerate_ = 0;
		start_countdown_ = false;
		start_type_ = StartType.NO_START;
		track_intro_ = null;
		vehicle_intro_ = null;

		ui_ = scene.intro_ui_;
		ct_ui_ = scene.countdown_ui_;

		// Clears the previous race's result before the new race begins.
		SingletonManager.GameInfo.last_result_.Clear();

		if( scene.gamemode_.type_ == GameModeTypes.TUTORIAL )
		{
			if( !PlayerPrefs.HasKey( "TutorialStarted" ) )
			{
				PlayerPrefs.SetInt( "TutorialStarted", 1 );
			}
			TelemetryUtils.SetCareerStep( "TutorialStarted" );
		}
		else if( scene.game_event_ != null && scene.game_event_.id_ >= 1 && scene.game_event_.id_ < 5 )
		{
			TelemetryUtils.SetCareerStep( "StartedEvent_" + scene.game_event_.id_.ToString() );
		}

		// Developer mode skips both camera intros and starts the countdown at once.
		if(scene.is_developer_mode_)
		{
			beginCountdown();
		}
		else
		{
			startTrackCamFlight();
		}

		SingletonManager.GameScene.CalculateFPS = check_fps_;

		if( scene.gamemode_.type_ == GameModeTypes.TUTORIAL )
		{
			// In the tutorial, a pending cloud save pushes CloudSyncState on top of this state
			// after the intro has already begun.
			if(ComponentSingleton<ManagedSaveData>.Instance.HasPendingCloudSave())
			{
				SingletonManager.GameStateManager.pushState("CloudSyncState");
				return;
			}
		}
	}

	public override void OnLeave()
	{
	}

	public override void OnOverride()
	{
		ui_.SetHidden(true);
	}
	
	public override void OnResume(System.Collections.Hashtable info)
	{
		ui_.SetHidden(false);
	}
	
	/// <summary>
	/// Before the countdown, the only work is an editor shortcut: Return finishes the running
	/// intro, and the track intro is checked first.
	/// </summary>
	public override void OnUpdate()
	{
		if(start_countdown_ == false)
		{
			// for development mode, skip past track cam and vehicle intro logic
			if(track_intro_ != null || vehicle_intro_ != null)
			{
				if(Application.isEditor && Input.GetKeyDown(KeyCode.Return))
				{
					if(track_intro_ != null)
					{
						track_intro_.FinishEvent();
					}
					else
					{
						vehicle_intro_.FinishEvent();
					}
				}
			}
			return;
		}

		// Whole seconds since beginCountdown. Example: at 1.2 s count is 1, which is more than
		// last_ct_ 0, so the UI shows 4-1 = 3. At 2 s it shows 2, at 3 s it shows 1, and at 4 s it
		// shows 0.
		int count = (int)(Time.time - start_time_);
		if(count > last_ct_)
		{
			last_ct_ = count;
			int curr_count = 4 - last_ct_;
			ct_ui_.setCT(curr_count);

			SingletonManager.SoundTools.playSoundOneShot("count_down", 0, SingletonManager.AudioMixer.vol_count_down_, false, 1.0f, 1.0f);
			// when the counter hits zero start the race
			if(curr_count <= 0)
			{
				SingletonManager.SoundTools.playSoundOneShot("go", 0, SingletonManager.AudioMixer.vol_go_, false, 1.0f, 1.0f);
				startRace();
			}
		}
	}
	
	public override bool HasPendingTasks()
	{
		return false;
	}
	
	public override void OnGUIUpdate()
	{
	}
	
	private void OnFadeEnd()
	{
	}

	/// <summary>
	/// The first call shows the mode intro UI. Once a vehicle intro exists, a call ends it and
	/// continues to the countdown, the same as continueIntoTutorial.
	/// </summary>
	private void OnStartIntro()
	{
		if(vehicle_intro_ == null)
		{
			GameSceneBase scene = SingletonManager.GameScene;
			GameModeTypes mode_type = scene.gamemode_.type_;
			// In these modes player slot 1 takes the ghost's name, or an empty name when there is
			// no ghost. The cast needs gamemode_ to be a TimeTrialMode for each listed type.
			if(	mode_type == GameModeTypes.TIME_ATTACK_LOCAL ||
				mode_type == GameModeTypes.TIME_ATTACK_FRIENDS ||
				mode_type == GameModeTypes.COMPETITION_MODE ||
				mode_type == GameModeTypes.TIME_CHALLENGE ) 
			{
				SingletonManager.PlayerManager.getPlayers()[1].name = (scene.ghost_ != null) ? scene.ghost_.ghostname_ : string.Empty;
				((TimeTrialMode)scene.gamemode_).loadGhost();
			}

			showModeIntroUI();
		}
		else
		{
			// continue the intro into the vehicle intro
			vehicle_intro_.StartFinalTransition();

			continueFromVehicleIntro(vehicle_intro_);
		}
	}
	
	/// <summary>
	/// With preview cameras, a TrackHightlightIntro on this object flies through them and calls
	/// TrackCamFlightFinished when its 30 s timer ends. With none, the flight is skipped by calling
	/// the handler directly with null.
	/// </summary>
	private void startTrackCamFlight()
	{
		Camera[] track_cams = SingletonManager.GameScene.cam_mgr_.trackpreview_cams_;
		if(track_cams.Length > 0)
		{
			track_intro_ = CustomMonoBehaviour.GetComponent<TrackHightlightIntro>(this.gameObject, true);
			track_intro_.setEvent(ref track_cams);
			track_intro_.setTimer(30.0f, TrackCamFlightFinished);

			track_intro_.setEvent(ref track_cams);
		}
		else
		{
			TrackCamFlightFinished(null);
		}
	}

	private void TrackCamFlightFinished(TimedEvent t_event)
	{
		GameSceneBase scene = SingletonManager.GameScene;
		// Only the running track intro is cleared; the direct null call leaves track_intro_ as it
		// was.
		if(t_event == track_intro_)
		{
			track_intro_ = null;
		}

		// setup scene for 3D intro
		if(scene.cam_mgr_.intro_cam_ != null)
		{
			switchToStaticIntroCam(true);
		}
		else
		{
			startCamFlight();
		}

		bool tutorial = (scene.gamemode_.type_ == GameModeTypes.TUTORIAL);

		// show driver ai panel
		ui_.Show(tutorial, this);
		if(tutorial)
		{
			ui_.tutorial_opener_.ShowPanel();
		}
		else
		{
			ui_.opener_.ShowPanel();
		}
	}

	/// <summary>
	/// Fades in from black over 0.5 s and turns the active game camera into a rotating fixed
	/// camera. The track-following camera and the guide drawing are turned off; endCamFlight and
	/// enableGuide turn them back on.
	/// </summary>
	private void startCamFlight()
	{
		CameraFade.StartAlphaFade(Color.black, true, 0.5f, 0.0f, OnFadeEnd);

		GameObject game_cam = SingletonManager.GameScene.cam_mgr_.active_game_cam_;
		FixedCamera fixed_cam = game_cam.GetComponent<FixedCamera>();
		if(fixed_cam)
		{
			fixed_cam.enabled = true;
			fixed_cam.rotate_ = true;

			// setup the view sphere
			if(SingletonManager.GameScene.cam_mgr_.getFixedCamera() == null)
			{
				// create dummy view sphere for static camera target
				Vector3 center = Vector3.zero;
				Vector3 bounds = Vector3.one;

				VectorUtils.getCenterAndMaxFromChildren(SingletonManager.GameScene.track_.transform, out center, out bounds);
				GameObject view_sphere = new GameObject("CameraTarget");
				view_sphere.transform.position = center;
				bounds.y = 0;
				view_sphere.transform.localScale = bounds;

				SingletonManager.GameScene.cam_mgr_.setFixedCamera(view_sphere.transform);
			}

			fixed_cam.camera.fieldOfView = 35.0f;
			fixed_cam.target_ = SingletonManager.GameScene.cam_mgr_.getFixedCamera();
			fixed_cam.rotate_ = true;

			// turn off track-cam
			ModuleTrackCam track_cam = game_cam.GetComponent<ModuleTrackCam>();
			if(track_cam)
			{
				track_cam.enabled = false;
			}

			// turn off guide
			GLGuideDraw gl_guide_draw_ = game_cam.GetComponent<GLGuideDraw>();
			if(gl_guide_draw_)
			{
				gl_guide_draw_.enabled = false;
			}
		}
	}

	/// <summary>
	/// Fades only when switching the intro camera on; switching it off in beginVehicleIntro has no
	/// fade.
	/// </summary>
	private void switchToStaticIntroCam(bool flag)
	{
		if(flag)
		{
			CameraFade.StartAlphaFade( Color.black, true, 0.5f, 0.0f, OnFadeEnd);			
		}
		else
		{

		}

		SingletonManager.GameScene.cam_mgr_.ShowIntroCam(flag);
	}
	
	/// <summary>
	/// Undoes startCamFlight by disabling the fixed camera and re-enabling the track camera.
	/// </summary>
	private void endCamFlight()
	{
		GameObject camera = SingletonManager.GameScene.cam_mgr_.active_game_cam_;
		FixedCamera fixed_cam = camera.GetComponent<FixedCamera>();
		
		if(fixed_cam)
		{
			fixed_cam.enabled = false;

			ModuleTrackCam track_cam = camera.GetComponent<ModuleTrackCam>();
			track_cam.enabled = true;
		}
	}
	
	private void showModeIntroUI()
	{
		// beginVehicleIntro runs as the callback once the title opener has hidden.
		ui_.HideTitleOpener(beginVehicleIntro);
	}

	private void beginVehicleIntro()
	{
		// When frame-rate checking is on and the rate is below 30, the saved camera choice is
		// reset to index 0 and the camera manager is re-initialised with it.
		if(check_fps_)
		{
			if(SingletonManager.GameScene.CurrentFPS < 30.0f)
			{
				SingletonManager.SaveGame.last_active_cam_ = 0;
				SingletonManager.GameScene.cam_mgr_.Initialize(SingletonManager.SaveGame.last_active_cam_);
			}
		}

		// Leaves whichever intro camera TrackCamFlightFinished set up.
		if(SingletonManager.GameScene.cam_mgr_.intro_cam_ != null)
		{
			switchToStaticIntroCam(false);
		}
		else
		{
			endCamFlight();
		}
		
		GameSceneBase scene = SingletonManager.GameScene;
		// Each call adds a new VehicleRaceIntro; vehicleStarted receives its per-vehicle
		// callbacks.
		vehicle_intro_ = gameObject.AddComponent<VehicleRaceIntro>();
		vehicle_intro_.setEvent(ref scene.vehicle_mgr_.vehicles_, SingletonManager.GameScene.track_);

		vehicle_intro_.addOnVehicleStartDelegate(vehicleStarted);
	}

	private void continueFromVehicleIntro(TimedEvent t_event)
	{
		ui_.Hide();

		GameSceneBase scene = SingletonManager.GameScene;
		GameModeTypes mode_type = scene.gamemode_.type_;
		//this should never happen, unless race is exited before ghost download completes.
		if(mode_type == GameModeTypes.TIME_ATTACK_FRIENDS ||
			mode_type == GameModeTypes.COMPETITION_MODE ||
			mode_type == GameModeTypes.TIME_CHALLENGE)
		{
			if(scene.ghost_ == null && Application.internetReachability == NetworkReachability.NotReachable)
			{
				scene.executeExit();
				return;
			}
		}

		// TIME_TRIAL starts racing with no countdown; every other mode counts down first.
		if( mode_type != GameModeTypes.TIME_TRIAL )
		{
		beginCountdown();
	}
		else
		{
			startRace();
		}
	}

	private void beginCountdown()
	{
		// Restarting the clock here makes the first tick appear one second later.
		start_time_ = Time.time;
		start_countdown_ = true;

		enableVehicleSounds();
		enableRaceIntroSound(true);

		GameSceneBase scene = SingletonManager.GameScene;
		GameModeTypes mode_type = scene.gamemode_.type_;
		if(	mode_type == GameModeTypes.TIME_ATTACK_FRIENDS ||
			mode_type == GameModeTypes.COMPETITION_MODE ||
			mode_type == GameModeTypes.TIME_CHALLENGE)
		{
			// Without usable ghost data, the render pose of every vehicle other than the main
			// player's is hidden, so only the player's car shows.
			if(scene.ghost_ == null || scene.ghost_.ghostdata_ == null || scene.ghost_.ghostdata_.Length <= 0)
			{
				Player player = SingletonManager.PlayerManager.getMainPlayer();
				
				SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
				
				for(uint i = 0; i < vehicles.Length; ++i)
				{
					if(player.vehicle_ == null || vehicles[i] == null) continue;
					
					if(player.vehicle_ != vehicles[i])
					{
						if(vehicles[i].render_pose != null)
							vehicles[i].render_pose.gameObject.SetActive(false);
					}
				}
			}
		}

		scene.countdown_ui_.setup(this);
	}

	/// <summary>
	/// A value of -1 starts the mode-specific presentation coroutines. A valid vehicle index shows
	/// that vehicle's driver intro, except in the ghost and time-attack modes.
	/// </summary>
	private void vehicleStarted(int vehicle)
	{
		GameSceneBase scene = SingletonManager.GameScene;
		GameModeTypes mode_type = scene.gamemode_.type_;
		if(vehicle == -1)
		{
			// show driver ais, play voice
			switch(mode_type)
			{
				case GameModeTypes.TUTORIAL:
					StartCoroutine(continueIntoTutorial());
					break;
				case GameModeTypes.TIME_ATTACK_LOCAL:
				case GameModeTypes.TIME_ATTACK_FRIENDS:
				case GameModeTypes.COMPETITION_MODE:
				case GameModeTypes.TIME_CHALLENGE:
					StartCoroutine(ui_.SetOpponentSelection(SingletonManager.PlayerManager.getMainPlayer(), scene.ghost_));
					break;
				default:
					StartCoroutine(ui_.SetupDriverIntro());
					StartCoroutine(ui_.showDriverIntroSound());
					StartCoroutine(ui_.showDriverIntroOpenSound());
					break;
			}
		}
		
		// Out-of-range indices, including -1, stop here, as do the ghost and time-attack modes.
		if(vehicle < 0 || vehicle >= scene.vehicle_mgr_.vehicles_.Length || 
			mode_type == GameModeTypes.TIME_ATTACK_LOCAL ||
			mode_type == GameModeTypes.TIME_ATTACK_FRIENDS ||
			mode_type == GameModeTypes.COMPETITION_MODE ||
			mode_type == GameModeTypes.TIME_CHALLENGE )
		{
			return;
		}
		
		// find the player
		Player player = SingletonManager.PlayerManager.getPlayerByVehicle(SingletonManager.GameScene.vehicle_mgr_.vehicles_[vehicle]);
		
		// find the vehicle root
		VehicleRoot vehicle_root = player.vehicle_.transform.parent.GetComponent<VehicleRoot>();
		
		ui_.ShowDriverIntro(vehicle, player, vehicle_root);
	}

	IEnumerator continueIntoTutorial()
	{
		// The tutorial waits 2.5 s after the vehicle intro starts, then finishes it without player
		// input.
		yield return new WaitForSeconds(2.5f);

		vehicle_intro_.StartFinalTransition();

		continueFromVehicleIntro(vehicle_intro_);
	}
	
	/// <summary>
	/// Controllers are registered before the state change so that RacePlaying starts with input and
	/// the AI ready. The intro engine sound is turned off here.
	/// </summary>
	private void startRace()
	{
		registerControllers();
		enableGuide();
		enableVehicleSounds();
		enableRaceIntroSound(false);

		EventConfig scene_event = SingletonManager.GameScene.game_event_;
		if (scene_event != null)
		{
			TelemetryUtils.SetEventStartTelemetry(scene_event, SingletonManager.SaveGame, SingletonManager.CommunityManager.ComServiceState);
		}
		SingletonManager.GameStateManager.changeState("RacePlaying");
	}

	/// <summary>
	/// Sets the intro-sound flag on both the car and the bike engine sound where present; null
	/// vehicles are skipped.
	/// </summary>
	private void enableRaceIntroSound(bool enabled)
	{
		SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
		foreach(SlotVehicle slot_car in vehicles)
		{
			if(slot_car != null)
			{
				if(slot_car.getVehicleEngineSoundRPM() != null)
				{
					slot_car.getVehicleEngineSoundRPM().enableRaceIntroSound = enabled;
				}
				if(slot_car.getBikeEngineSound() != null)
				{
					slot_car.getBikeEngineSound().enableRaceIntroSound = enabled;
				}
			}
		}

	}

	private void enableVehicleSounds()
	{
		SlotVehicle[] vehicles = SingletonManager.GameScene.vehicle_mgr_.getVehicles();
		foreach(SlotVehicle slot_car in vehicles)
		{
			if(slot_car != null && slot_car.getVehicleSoundBehavior() != null)
			{
				slot_car.getVehicleSoundBehavior().setSoundEffectsEnabled(true);
			}
		}
	}
	
	private void enableGuide()
	{
		GLGuideDraw gl_guide_draw_ = SingletonManager.GameScene.cam_mgr_.active_game_cam_.GetComponent<GLGuideDraw>();
		
		if(gl_guide_draw_)
		{
			gl_guide_draw_.enabled = true;
		}
	}
	
	/// <summary>
	/// Players without a vehicle get no controller. Humans get input areas, listeners and the start
	/// boost type. AI players get the event's target time and a priority equal to their player
	/// index.
	/// </summary>
	private void registerControllers()
	{
		Player[] players = SingletonManager.PlayerManager.getPlayers();
		
		for( int i = 0; i < players.Length; ++i )
		{
			if(players[i].vehicle_ == null) continue;
			
			switch( players[i].PlayerType )
			{
			case Player.PlayerTypes.HUMAN:
				{
					HumanController controller_ = SingletonManager.ControllerManager.registerController<HumanController>(players[i]) as HumanController;
					
					controller_.registerInputAreas();
					controller_.registerEventListeners();
					controller_.SetStartBoostType(start_type_);
				}
				break;
			case Player.PlayerTypes.AI :
				{
					AIController controller_ = SingletonManager.ControllerManager.registerController<AIController>(players[i]) as AIController;
					if(SingletonManager.GameScene.game_event_ != null)
					{
						controller_.target_time_seconds_ = SingletonManager.GameScene.game_event_.TargetTime;
					}
					controller_.setTimePriority(i);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Only the first press counts. Example: with "go" at 4 s, a press at 3.7 s gives BOOST_START,
	/// and a press at 2.0 s gives SLOW_START.
	/// </summary>
	public void OnCountdownGasPressed()
	{
		if(start_type_ != StartType.NO_START)
			return;

		float dt = Time.time - start_time_;
		if(dt >= 3.6f)
			start_type_ = StartType.BOOST_START;
		else
			start_type_ = StartType.SLOW_START;
		
	}
}
