/*
 * Shows a vehicle's speed as a row of segment sprites and lights segments up to speed_factor_ each
 * frame. SetMarker freezes that update, places a limit marker, hides lit segments above it and
 * shows crash segments. RemoveMarker, which Init also calls, hides the marker and crash segments
 * and resumes updates.
 */
using UnityEngine;

public class SpeedBar : MonoBehaviour
{
    public UISprite[]     speed_segments_;
    public GameObject[]   crash_segments_;
    public TweenAlpha[]   crash_fader_;
    public Transform      max_allowed_marker_;

    public SlotVehicle    vehicle_;

    private int num_active_;
    private bool update_;

    void Update()
    {
        if(vehicle_ == null || !update_)
            return;

        // Maps speed_factor_ onto a segment index and clamps it to the array: with 10 segments, a
        // factor of 0.55 gives round(4.95) = 5.
        int active = Mathf.RoundToInt((speed_segments_.Length-1) * vehicle_.speed_factor_);        
        if(active >= speed_segments_.Length)
        {
            active = speed_segments_.Length-1;
        }
        else if(active < 0)
        {
            active = 0;
        }

        // Only segments between the previous and the new index are touched; brightened ones get
        // alpha 1 and dimmed ones 0.3.
        if(active > num_active_)
        {
            for(int i=num_active_; i<=active; ++i)
                speed_segments_[i].alpha = 1.0f;
        }
        else if(active < num_active_)
        {
            for(int i=num_active_; i>=active; --i)
                speed_segments_[i].alpha = 0.30f;
        }

        num_active_ = active;
    }

    public void Init(SlotVehicle vehicle)
    {
        vehicle_ = vehicle;
        RemoveMarker();
    }

    public void SetMarker(float percentage)
    {
        update_ = false;

        if(percentage > 1.0f)        { percentage = 1.0f; }
        else if(percentage < 0.0f)   { percentage = 0.0f; }
        
        // The marker sits 15 units per segment from x = -135: a 0.6 limit on 10 segments gives
        // index 5 and x = -60.
        int active_bar_id = Mathf.RoundToInt((speed_segments_.Length-1) * percentage);

        max_allowed_marker_.localPosition = new Vector3(-135 + active_bar_id*15, 0, 0);
        NGUITools.SetActive(max_allowed_marker_.gameObject, true);

        // diff counts the lit segments above the marker. Those segments are hidden, and the same
        // number of crash segments, starting from the first, have their faders restarted and are
        // shown. When diff is zero or negative, neither loop runs.
        int diff = num_active_ - active_bar_id;
        int num_seg = speed_segments_.Length;
        for(int i=0; i<diff; ++i)
        {
            int bari = active_bar_id+1+i;
            if(bari > num_seg)
                break;
            speed_segments_[bari].alpha = 0.0f;
        }

        int num_crash_segments = crash_segments_.Length-1;        
        for(int i=0; i<diff; ++i)
        {
            if(i > num_crash_segments)
                break;
            if(crash_fader_[i] != null)
                crash_fader_[i].ResetToBeginning();
            NGUITools.SetActive(crash_segments_[i], true);
        }
    }

    public void RemoveMarker()
    {
        update_ = true;
        NGUITools.SetActive( max_allowed_marker_.gameObject, false);
        for(int i=0; i<crash_segments_.Length; ++i)
        {
            NGUITools.SetActive(crash_segments_[i], false);
        }
    }
}
