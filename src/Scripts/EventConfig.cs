/*
 * Asset holding one race event's settings, filled from a CSV row by UpdateFromCSV. When no track
 * is assigned, the properties fall back to placeholder scene and track names, to false, or to 0.
 */
using System;
using UnityEngine;
using com.torvatec.framework;

public class EventConfig : ScriptableObject
{
    public int id_;
    public int lb_id_;
    public int targetvehicle_;
    public TrackDescription track_;
    public GameModeTypes mode_;
    public bool reversemode_;
    public float cash_factor_;
    public float xp_factor_;
    public float override_time_;
    public float override_criteria_;

    public string TrackScene {get  {return track_ != null ? track_.scenename_ : "TestScene";}}
    public string TrackName {get  {return track_ != null ? track_.displayname_ : "TestTrack";}}
    public bool CustomTrack {get {return track_ != null ? (track_.type_ != TrackDescription.TrackType.SHIPPED_TRACK) : false;}}
    public bool OnlineTrack {get {return track_ != null ? (track_.type_ == TrackDescription.TrackType.ONLINEUSER_TRACK) : false;}}
    /// <summary>
    /// A positive override_time_ wins. Otherwise the track's target time for targetvehicle_ is
    /// used, or 0 when there is no track.
    /// </summary>
    public float TargetTime { get { return override_time_ > 0 ? override_time_ : track_ != null ? track_.GetTargetTime(targetvehicle_) : 0f; } }

    public void UpdateFromCSV(string[] values, TrackDescription track)
    {
        // Rows with fewer than 10 columns are ignored. Column 1 is not read. The float columns go
        // through the comma-separated parser.
        if (values.Length < 10)
            return;

        id_ = Convert.ToInt32(values[0]);
        lb_id_ = Convert.ToInt32(values[2]);
        reversemode_ = (Convert.ToInt32(values[3]) > 0) ? true : false;
        mode_ = (GameModeTypes)Convert.ToInt32(values[4]);
        targetvehicle_ = Convert.ToInt32(values[5]);
        cash_factor_ = Utils.GetFloatFromCommaSeparatedString(values[6]);
        xp_factor_ = Utils.GetFloatFromCommaSeparatedString(values[7]);
        
        override_criteria_ = Utils.GetFloatFromCommaSeparatedString(values[8]);
        override_time_ = Utils.GetFloatFromCommaSeparatedString(values[9]);

        // A null track keeps the previously assigned one.
        if (track != null)
            track_ = track;
    }
}
