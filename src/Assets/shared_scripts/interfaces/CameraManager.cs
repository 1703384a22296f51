/*
 * Manages the race cameras so that active_game_cam_ is the one game camera enabled. Initialize
 * chooses the starting camera, and NextGameCam cycles through them through switchCam, which plays
 * a click and toggles two objects. ShowIntroCam and ShowEndCam swap the intro camera with the
 * active one, so Initialize must run before them. InitGameCameras and SetCameraLateUpdateCallback
 * hand the track, the target vehicle and callbacks to each camera's ModuleTrackCam.
 */
using System;
using Holoville.HOTween;
using UnityEngine; 
using iTween = Holoville.HOTween.HOTween;

//Handles all game camera related constructs.. Schwing!
public class CameraManager : MonoBehaviour
{
    public GameObject active_game_cam_; 
    public GameObject[] game_cams_ = null;
	public GameObject end_race_cam_; 
    public GameObject intro_cam_ = null;
	
	public Camera[] trackpreview_cams_;

	private Transform target_fixed_camera_;
	public void setFixedCamera(Transform target){
		this.target_fixed_camera_ = target;
	}
	public Transform getFixedCamera(){
		return target_fixed_camera_;
	}

    public void Initialize(int active_cam)
    {
        // Only indices at or above the array length fall back to camera 0.
        if (active_cam >= this.game_cams_.Length)
        {
            active_cam = 0;
        }
        this.active_game_cam_ = this.game_cams_[active_cam];

        for (int i = 0; i < this.game_cams_.Length; i++)
        {
            this.game_cams_[i].SetActive(this.game_cams_[i] == this.active_game_cam_);
        }
        this.end_race_cam_.SetActive(false);
    }

    public void InitGameCameras(SlotVehicle target_vehicle, Track track)
    {
        for (int i = 0; i < this.game_cams_.Length; i++)
        {
            // Null entries and cameras without a ModuleTrackCam are skipped.
            if (this.game_cams_[i])
            {
                ModuleTrackCam trackcam = this.game_cams_[i].GetComponent<ModuleTrackCam>(); 
                if (trackcam)
                {
                    trackcam.track_ = track;
                    trackcam.target_vehicle_ = target_vehicle;
                } 
            }
        }
    }

    /// <summary>
    /// Switches to the next game camera and returns its index.
    /// </summary>
    public int NextGameCam()
    {
        // Low memory means a device build whose runtime quality level is 0 or lower.
        bool is_low_on_mem = (!Application.isEditor && RuntimeQualityManager.instance_.current_quality_level_ <= 0);

        int next_cam = 0;
        for (int i = 0; i < this.game_cams_.Length; i++)
        {
            if (this.active_game_cam_ == this.game_cams_[i])
            {
                // On low memory, camera 0 skips ahead by two. With 4 cameras this gives 0→2, 1→2,
                // 2→3 and 3→0, while with 2 cameras camera 0 stays at 0.
                if (is_low_on_mem &&  i == 0)
                {
                    if (i < this.game_cams_.Length - 2){
                        next_cam = i + 2;
					}
					else {
						next_cam = 0;
					}
					
                }else if (i < this.game_cams_.Length - 1)
                {
                    next_cam = i + 1;
                }else{
                    next_cam = 0;
                }

                break;
            }
        }


        // If the active camera is not in the array, next_cam stays 0.
        this.active_game_cam_ = this.switchCam(this.active_game_cam_, this.game_cams_[next_cam]);
        return next_cam;
    }

    public void ShowIntroCam(bool flag)
    {
        if (this.intro_cam_ == null)
            return;

        if (flag)
        {
            TweenPosition tween = this.intro_cam_.GetComponent<TweenPosition>();
            if (tween)
            {
                // Restarts the intro move as a linear 10 s tween after a 1 s delay.
                tween.method = UITweener.Method.Linear;
                tween.delay = 1f;
                tween.duration = 10f;
                tween.ResetToBeginning();
                tween.PlayForward();
            }
        }

        this.intro_cam_.SetActive(flag);
        this.active_game_cam_.SetActive(!flag);
    }

    /// <summary>
    /// Works on intro_cam_, snapping it to the tween's end position and stopping the tween before
    /// toggling.
    /// </summary>
    public void ShowEndCam(bool flag)
    {
        if (this.intro_cam_ == null)
            return;

        TweenPosition tween = this.intro_cam_.GetComponent<TweenPosition>();
        if (tween)
        {
            this.intro_cam_.transform.localPosition = tween.to;
            tween.enabled = false;
        }

        this.intro_cam_.SetActive(flag);
        this.active_game_cam_.SetActive(!flag);
    }

    public GameObject switchCam(GameObject obj_off, GameObject obj_on)
    {
        SingletonManager.SoundTools.playSoundOneShot("default_button", 0, SingletonManager.AudioMixer.default_button_vol_, true, SingletonManager.AudioMixer.default_button_pitch_, SingletonManager.AudioMixer.default_button_pitch_ + 0.01f);
        obj_off.SetActive(false);
        obj_on.SetActive(true);
        return obj_on;
    }
		
	/// <summary>
	/// The flag selects whether the callback is added to or removed from every track camera.
	/// </summary>
	public void SetCameraLateUpdateCallback(Action callback, bool flag)
	{
		for (int i = 0; i < this.game_cams_.Length; i++)
		{
			if (this.game_cams_[i])
			{
				ModuleTrackCam trackcam = this.game_cams_[i].GetComponent<ModuleTrackCam>();
				if (trackcam)
				{
					if(flag)
						trackcam.AddLateUpdateCallback(callback);
					else
						trackcam.RemoveLateUpdateCallback(callback);
				}
			}
		}
	}
}
