/*
 * Plays a reel of fixed cameras before a race. The game camera is turned off, each camera in turn
 * fades in and pans sideways, and after the last one the game camera is restored. A second
 * TimedEvent, added by setEvent, alternates between a fade step and a camera-change step, so
 * setEvent must run before EventStart. With the defaults each camera gets time_per_cam_: 0.5 s of
 * fade lead plus 3.5 s on screen.
 */
using UnityEngine;

public class TrackHightlightIntro : TimedEvent {

	private Camera[] camera_positions_;
	public Color camera_fade_color_ = Color.black;
	public float half_camera_fade_Time_ = 0.5f;
	public float time_per_cam_ = 4.0f;
	public float cam_pan_distance_ = 5.0f;	
	private int current_camera_it = -1;

	private TimedEvent cam_change_event_timer_;
    private Camera target_camera_;
    private GameObject target_transform_;

    private void FollowCamEnded(TrackFollower track_follower)
    {
        GameObject.Destroy(target_camera_.gameObject.GetComponent<TrackFollower>());
        FinishEvent();
    }
	
	public void setEvent(ref Camera[] camera_reel)
	{
        StaticDbg.__LOG(" Enter Track Intro " + camera_reel.Length);
		camera_positions_ = camera_reel ;
		
		// The cycle timer is kept after each firing and stays disabled until EventStart drives it;
		// EventFinish destroys it.
		cam_change_event_timer_ = gameObject.AddComponent<TimedEvent>();
		cam_change_event_timer_.destroy_on_finish_ = false;
		cam_change_event_timer_.enabled = false;
	}
	
	protected override void EventStart()
	{
		SingletonManager.GameScene.cam_mgr_.active_game_cam_.SetActive( false );
		// start createing the camera event calls to run through all the cameras
		if( cam_change_event_timer_ )
		{
			CamChangeFadeEvent( null );
		}
	}
	
	protected override void EventUpdate()
	{
	}
	
	protected override void EventFinish()
	{
		if( cam_change_event_timer_ )
		{ 
			GameObject.Destroy( cam_change_event_timer_ );
		}
		
		if( camera_positions_ != null )
		{
			for(int i = 0; i < camera_positions_.Length; ++i)
			{
				camera_positions_[i].gameObject.SetActive(false);
				
				TweenPosition twp = camera_positions_[i].GetComponent<TweenPosition>();
				if(twp)
				{
					twp.ResetToBeginning();
					GameObject.Destroy(twp, 0.1f);
				}
			}
		}

        if (target_camera_)
        {
            target_camera_.gameObject.SetActive(false);
        }
        target_camera_ = null;

        if (target_transform_)
        {
            GameObject.Destroy(target_transform_);
        }
        target_transform_ = null;
		
		SingletonManager.GameScene.cam_mgr_.active_game_cam_.SetActive( true );
	}
	
	private bool setCamera( int camera_id )
	{
		// The previous camera is turned off even when no next camera exists, so the last one is
		// hidden before the event finishes.
		if( current_camera_it >= 0 && current_camera_it < camera_positions_.Length )
			camera_positions_[ current_camera_it ].gameObject.SetActive( false );
		
		if( camera_positions_.Length <= camera_id )
			return false;

		current_camera_it = camera_id;
		Camera curr = camera_positions_[ current_camera_it ];
		
		// make sure we enable the right camera
		curr.gameObject.SetActive( true );
		
		// set the nice fade in intro
		CameraFade.StartAlphaFade( camera_fade_color_, true , half_camera_fade_Time_, 0 );
		
		// sets this callback camera for them fun movement between 2 transforsm
		TweenPosition track_move = CustomMonoBehaviour.GetComponent<TweenPosition>(curr.gameObject, true);
		
		// The pan covers twice cam_pan_distance_ along the camera's right axis: 5 gives a 10-unit
		// move over time_per_cam_.
		Vector3 cam_past_vec = curr.transform.right * cam_pan_distance_;
			
		track_move.duration = time_per_cam_;
		track_move.from = curr.transform.position - cam_past_vec;
		track_move.to = curr.transform.position + cam_past_vec;
		track_move.method = UITweener.Method.Linear;

		return true;
	}
	
	// someone calls this whenever its to move from one place to another
	private void CamChangeEvent( TimedEvent current_event )
	{
        StaticDbg.__LOG(" CamChangeEvent " + current_camera_it + " time : " + Time.time);
		// Returns false once every camera has been shown, which ends the event.
		if( setCamera( current_camera_it + 1 ) )
		{
			SetTimer();
		}
		else
		{
			FinishEvent();
		}
	}
	
	// called after we fade into the previous camera
	private void CamChangeFadeEvent( TimedEvent current_event )
	{
		CameraFade.StartAlphaFade( camera_fade_color_, false, half_camera_fade_Time_ * 2.0f, 0 );
		// The camera change fires after half the fade time, midway through the fade just started.
		cam_change_event_timer_.setTimer( half_camera_fade_Time_, new TimedEventDelegate( CamChangeEvent ), true);
    }
	
	// called after we fade into the previous camera
	private void SetTimer()
	{
		// Subtracting the fade lead keeps each camera's slot at time_per_cam_: 4.0 - 0.5 = 3.5 s
		// here, plus 0.5 s from the fade step.
		cam_change_event_timer_.setTimer( time_per_cam_ - half_camera_fade_Time_, new TimedEventDelegate( CamChangeFadeEvent ) , true);
    }
}
