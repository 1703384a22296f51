/*
 * Runs the pre-race intro. setEvent hides the real vehicles, places copies of their render poses a
 * few units behind their start points and moves the engine sound objects onto those copies.
 * EventStart swaps the game camera for the intro cameras, and each camera step tweens a copy
 * forward, fades and narrows the field of view. Listeners added through addOnVehicleStartDelegate
 * receive each vehicle index, and -1 on the last camera. StartFinalTransition moves a cloned
 * camera to the game camera and ends the event, and EventFinish returns sound, vehicles and camera
 * to the race.
 */
using UnityEngine;

public class VehicleRaceIntro : TimedEvent {
	
	/// <summary>
	/// Invoked without a null check in setTween and camTimerFinished, so a listener must be added
	/// before the event starts.
	/// </summary>
	RaceIntroDelegate OnVehicleStartDelegate;
	
	public void addOnVehicleStartDelegate(RaceIntroDelegate listener) {
		OnVehicleStartDelegate += listener;
	}
	
	public void removeOnVehicleStartDelegate(RaceIntroDelegate listener) {
		OnVehicleStartDelegate -= listener;
	}
	
	// referenceto the "trailer" type thingie :D.  Could be stored with React physics object.
	private SlotVehicle[] featured_vehicles_ = null;
	private VehicleEngineSoundRPM[] featured_vehicle_sound_ = null;
	private BikeEngineSound[] featured_bike_sound_ = null;
	
	private GameObject[] featured_renderables_ = null;
	
	/// <summary>
	/// Next index passed to the start listeners; each setTween call increments it.
	/// </summary>
	private int active_vehicle_; 
	// level data for sample data
    private Track selected_track_;
	
	
	
	// timer event for camera changeover
	private TimedEvent cam_event_timer_;
	
	// Camera objects:
	//     var definitions for the camera positions and focus data
    private GameObject[] intro_cams_ = null;
	/// <summary>
	/// Delay in seconds before setFinalTransition runs once StartFinalTransition is called.
	/// </summary>
	private float time_in_final_ = 0.2f;
	/// <summary>
	/// Distance in world units that each copy starts behind its vehicle and then travels forward.
	/// </summary>
	private float moving_distance_ = 4.0f;
	public GameObject transition_cam_ = null;
	private float fov_shift_ = 10.0f;
	private float fov_duration_ =0.5f; 
	
	// transition stuff 
	private int current_camera_itt= 0;
	
	
	public void setEvent(ref SlotVehicle[] featured_vehicles, Track track)
	{
		update_timer_ = false;
		active_vehicle_ = 0;
		
		// Camera objects are looked up by name under the first track section, with a prefix that
		// depends on whether there are exactly two featured vehicles.
		string mid_str_name =  featured_vehicles.Length == 2 ? "intro_cam_" : "4intro_cam_" ;
			
		int num_cams = 1;
        intro_cams_ = new GameObject[num_cams];
		// With num_cams at 1 this loop runs zero times, so only the final camera is looked up.
		for( int i = 0; i <  intro_cams_.Length - 1 ; ++i )
		{
            intro_cams_[i] = getChildByName(track.track_sections_[0].gameObject, mid_str_name + "pos_" + i);
		}
		
        intro_cams_[num_cams - 1] = getChildByName(track.track_sections_[0].gameObject, mid_str_name + "final");
		
		for( int i = 0; i <  intro_cams_.Length; ++i ){
	        if (intro_cams_[i] == null)
	        {
	            Debug.LogError("intro cam has not been set!");
	            FinishEvent();
	            return;
	        }
			intro_cams_[i].camera.depth = -1.0f;
		}
		
		featured_vehicles_ = featured_vehicles;
		event_finish_time_ = 30.0f;
		
		if (featured_vehicles_ != null)
		{
			featured_renderables_ = new GameObject[featured_vehicles_.Length];
			featured_vehicle_sound_ = new VehicleEngineSoundRPM[featured_vehicles_.Length];
			featured_bike_sound_ = new BikeEngineSound[featured_vehicles_.Length];
			
			//Create renderable models for the camera movements and intro event
			for (int i = 0; i < featured_renderables_.Length; ++i)
			{
				// Vehicles without a core definition get no copy; their renderable and sound slots
				// stay null, and later loops check for that.
				if (featured_vehicles_[i].getCoreVehicleDefinition() == null) {
					continue;
				}
				
				// Each copy sits 0.1 above the pivot pin and moving_distance_ behind it along the
				// vehicle's forward axis, so the forward tween in setTween ends near the start
				// point.
				Transform tmp_renderable = Instantiate(featured_vehicles_[i].render_pose, 
					featured_vehicles_[i].pivot_pin_position.position 
					+ Vector3.up * 0.1f  // slight nugde up to remove collision with floor
					- (featured_vehicles_[i].guided_rigid_body_transform_.forward * moving_distance_) ,// slightly behind the point of focus
					featured_vehicles_[i].guided_rigid_body_transform_.rotation) as Transform;// duplicate the target rotation
				
				featured_renderables_[i] = tmp_renderable.gameObject;

				featured_vehicle_sound_[i] = featured_vehicles_[i].gameObject.GetComponentInChildren( typeof( VehicleEngineSoundRPM ) ) as VehicleEngineSoundRPM;
				featured_bike_sound_[i] = featured_vehicles_[i].gameObject.GetComponentInChildren( typeof( BikeEngineSound ) ) as BikeEngineSound;
				
				if( featured_vehicle_sound_[i] != null )
				{
					featured_vehicle_sound_[i].enableRaceIntroSound = true;
					// Reparenting lets the sound objects follow the moving copy while the real
					// vehicles are inactive; EventFinish moves them back.
					featured_vehicle_sound_[i].transform.parent = featured_renderables_[i].transform;
					featured_vehicle_sound_[i].transform.position = featured_renderables_[i].transform.position;
				}
			
				if( featured_bike_sound_[i] != null )
				{
					featured_bike_sound_[i].enableRaceIntroSound = true;
					featured_bike_sound_[i].transform.parent = featured_renderables_[i].transform;
					featured_bike_sound_[i].transform.position = featured_renderables_[i].transform.position;
				}
			}
			
			// turn off the vehicles for now
			for( uint i = 0; i < featured_vehicles_.Length; ++i )
			{
				if(featured_vehicles_[i] == null){
					continue;
				}
				// Deactivates the parent of each vehicle, not the vehicle itself; EventFinish
				// reactivates that same parent.
				featured_vehicles_[i].transform.parent.gameObject.SetActive( false );
			}
		}
	// dislable hte current cam
		transition_cam_ =  Instantiate( intro_cams_[0] ) as GameObject;
		// This clone of the first intro camera becomes the moving camera for the final transition
		// and stays hidden until then.
		transition_cam_.SetActive( false );
		
	}
	
	public void StartFinalTransition()
	{
		// Adds a new TimedEvent on each call, and setupTimedCamTransition reuses it, so this must
		// run before setFinalTransition.
		cam_event_timer_ = gameObject.AddComponent<TimedEvent>();
		cam_event_timer_.setTimer ( 
			time_in_final_, 
			new TimedEventDelegate(setFinalTransition)
		);
	}
	
	protected override void EventStart()
	{
		setCoreCameraEnabled( SingletonManager.GameScene.cam_mgr_.active_game_cam_, false  );
		
		/***********\
 		***camera ***
		\***********/
		intro_cams_[current_camera_itt].SetActive(true);
		// With one intro camera, every copy starts its forward tween at once, each made longer by
		// half its index, so copy 2 runs one second more. With several cameras, only the copy
		// matching the current camera moves.
		if (featured_renderables_ != null && intro_cams_.Length > 1)
		{
			int index = Mathf.Min( current_camera_itt,featured_renderables_.Length-1);
            if (featured_renderables_[index] != null)
				setTween(featured_renderables_[index], 0);
		}
		else if (featured_renderables_ != null && intro_cams_.Length <= 1)
		{
			for (int n = 0; n < featured_renderables_.Length; ++n)
			{
				if (featured_renderables_[n] != null)
					setTween(featured_renderables_[n], n*1.0f); // sort of hard static number but ok
			}
		}
		
		// Resetting to -1 lets camTimerFinished step to camera 0 through the same path as later
		// steps.
		current_camera_itt = -1;
		camTimerFinished( null );
	}
	
	public void setTween (GameObject g_object, float variation)
	{
		if(g_object == null){
			Debug.LogError(" null preview object " + current_camera_itt);
			return;
		}
		// Passes the index and then increments it, so successive calls report 0, 1, 2 and so on.
		OnVehicleStartDelegate(active_vehicle_++);
		
		// setup cruising forward
		TweenPosition sub_tween = g_object.AddComponent<TweenPosition>();
		sub_tween.from = g_object.transform.position;
		sub_tween.to = sub_tween.from + g_object.transform.forward * moving_distance_ ;
		sub_tween.method = UITweener.Method.EaseOut;
		sub_tween.duration += variation * 0.5f;
	}
	
	protected override void EventUpdate()
	{
		// Plays the intro engine sounds each frame for every slot that found a component.
		for( int i = 0 ; i < featured_vehicle_sound_.Length ; ++i )
		{
			if( featured_bike_sound_[i] != null ){
				featured_bike_sound_[i].updateRaceIntro();}
			if ( featured_vehicle_sound_[i] != null ){
				featured_vehicle_sound_[i].updateRaceIntro( );}
		}
	}
	
	protected override void EventFinish()
	{
		
		setCoreCameraEnabled( SingletonManager.GameScene.cam_mgr_.active_game_cam_, true  );
		
		// disable the car objects
		if (featured_renderables_ != null)
		{
			for (uint i = 0;
		         i < featured_renderables_.Length; ++i)
			{
				if(featured_renderables_[i] != null)
					featured_renderables_[i].gameObject.SetActive(false);
				
				// Sound objects go back under the real vehicles before those vehicles are
				// reactivated below.
				if( featured_vehicle_sound_[i] != null )
				{
					featured_vehicle_sound_[i].transform.parent = featured_vehicles_[i].transform;
					featured_vehicle_sound_[i].transform.position = featured_vehicles_[i].transform.position;
				}
				
				if( featured_bike_sound_[i] != null ) 
				{
					featured_bike_sound_[i].transform.parent = featured_vehicles_[i].transform;
					featured_bike_sound_[i].transform.position = featured_vehicles_[i].transform.position;
				}
			}
		}
		
		// re-enable the cars
		if (featured_vehicles_ != null)
		{
			for (uint i = 0;
		         i < featured_vehicles_.Length; ++i)
			{
				// Only vehicles with a core definition are reactivated, matching those that got a
				// copy in setEvent.
				if(featured_vehicles_[i].getCoreVehicleDefinition() != null){
				featured_vehicles_[i].transform.parent.gameObject.SetActive( true );
				}
			}
		}
		
		if (featured_renderables_ != null)
		{
			for (uint i = 0;
		         i < featured_renderables_.Length; ++i)
			{
				if(featured_renderables_[i] != null)
				{
					// The delay argument is the index: copy 0 is destroyed at once, copy 1 after
					// one second, copy 2 after two.
					GameObject.Destroy(featured_renderables_[i].gameObject, i);
				}
			}
		}
		
		if( intro_cams_ != null ) { // just incase something happened
		for (int cam_it = 0; cam_it < intro_cams_.Length; ++cam_it)
		{
			if( intro_cams_[cam_it].gameObject.activeInHierarchy ) { 
			intro_cams_[cam_it].SetActive(false);
				}
		}
		}
		
		if( transition_cam_ != null )
		GameObject.Destroy( transition_cam_, 1.0f );
		transition_cam_ = null;
		
		featured_renderables_ = null;
		featured_vehicles_ = null;
		intro_cams_ = null;
	}
	
	private void camTimerFinished(TimedEvent t_event)
	{
        if (intro_cams_ == null)
            return;

		// Every intro camera is turned off first, so only the one at the new index ends up active.
		for( int i = 0 ; i < intro_cams_.Length ; ++i )
		{
			if( intro_cams_[i].gameObject.activeInHierarchy ) { 
				intro_cams_[i].SetActive(false);
			}
		}
		current_camera_itt++;

		
		if (intro_cams_.Length <= current_camera_itt)
		{
			FinishEvent();
			return;
		}
		intro_cams_[current_camera_itt].SetActive(true);
		if(featured_renderables_ != null &&
           current_camera_itt <= featured_renderables_.Length - 1  )
			setTween(featured_renderables_[current_camera_itt], 0);
		
		if(current_camera_itt == intro_cams_.Length-1){
			OnVehicleStartDelegate(-1);
		}
		
		// do some fade !
		CameraFade.StartAlphaFade( Color.white, true, 0.66f, 0 );
		
		// tween the fov //movement
		TweenFOV sub_tween = intro_cams_[current_camera_itt].gameObject.AddComponent<TweenFOV>();
		// The field of view starts fov_shift_ wider and settles to the camera's own value over
		// fov_duration_: a 60 degree camera goes from 70 to 60 in 0.5 s.
		sub_tween.to =  intro_cams_[current_camera_itt].camera.fieldOfView;
		sub_tween.from =  intro_cams_[current_camera_itt].camera.fieldOfView + fov_shift_;
		sub_tween.duration = fov_duration_;
	}
	
	
	private void setFinalTransition(TimedEvent t_event)
	{
      // Only an index above 0 turns its camera off here, so camera 0 stays on under the transition
      // camera; the braced block below runs unconditionally.
      if( current_camera_itt > 0 && current_camera_itt < intro_cams_.Length )
			intro_cams_[ current_camera_itt ].SetActive(false);
		{
			if( transition_cam_ )
			{
			// The transition uses a duration of 0, moving from the current intro camera to the
			// game camera and calling endIntro when cam_event_timer_ fires.
			setupTimedCamTransition( 0.0f, 
				transition_cam_.camera, 
				intro_cams_[current_camera_itt].camera, 
				SingletonManager.GameScene.cam_mgr_.active_game_cam_.camera,
				new TimedEventDelegate(endIntro));
				
			}
			current_camera_itt++;
		}
		
	}

	private void endIntro(TimedEvent t_event)
	{
		if( transition_cam_ )
			transition_cam_.SetActive( false );
		FinishEvent();
	}
	
	private void setCoreCameraEnabled( GameObject go_object, bool enabled )
	{
		// Switches the camera and its AudioListener together, so the game camera neither renders
		// nor listens while the intro cameras run.
		Camera old_camera = go_object.camera;
		if( old_camera ){
			old_camera.enabled = enabled;}
			
		AudioListener old_camera_audio = go_object.GetComponent<AudioListener>();
		if( old_camera_audio ){
			old_camera_audio.enabled = enabled;}
	}
	
	
	private void setupTimedCamTransition( float time, Camera moving_cam , Camera cam_from, Camera cam_to_, TimedEventDelegate OnTimeEndDelegate )
	{
		moving_cam.gameObject.SetActive( true );
		TweenTransform tween = moving_cam.gameObject.AddComponent<TweenTransform>();
		tween.from = cam_from.transform;
		tween.to = cam_to_.transform;
		tween.duration = time;
		
		TweenFOV fov_tween =  moving_cam.gameObject.AddComponent<TweenFOV>();
		fov_tween.from = cam_from.fieldOfView;
		fov_tween.to = cam_to_.fieldOfView;
		fov_tween.duration = time;

		// Relies on the cam_event_timer_ created by StartFinalTransition.
		cam_event_timer_.setTimer( 
			time, 
			OnTimeEndDelegate );
		
		cam_event_timer_.enabled = true;
		CameraFade.StartAlphaFade( Color.black, true, 0.66f, 0 );
	}
}
