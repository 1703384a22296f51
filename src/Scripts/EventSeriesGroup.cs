/*
 * Asset bundling event series under a group name and picture. It sums or averages their event
 * counts and completion, and searches them in order for a track or an event config.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.torvatec.framework;

public class EventSeriesGroup : ScriptableObject
{
    public string group_name_;
    public string group_picture_;

    public EventSeries[] series_list_ = new EventSeries[3];

    public string GroupName {get {return group_name_;}}
    public string GroupPicture {get {return group_picture_;}}

    public int GetNumEvents()
    {
        int sum = 0;

        for (int i = 0; i < series_list_.Length; i++)
        {
            sum += series_list_[i].GetNumEvents();
        }

        return sum;
    }

    public int GetNumCompletedEvents(List<RaceResult> race_results)
    {
        // Null or empty results return 0 before any series is visited.
        if (series_list_.Length <= 0 || race_results == null || race_results.Count <= 0)
            return 0;

        int sum = 0;
        for (int i = 0; i < series_list_.Length; i++)
        {
            sum += series_list_[i].GetNumCompletedEvents(race_results);
        }

        return sum;
    }

    public int GetCompletionPercentage(List<RaceResult> race_results)
    {
        if (series_list_.Length <= 0 || race_results == null || race_results.Count <= 0)
            return 0;

        int sum = 0;
        for (int i = 0; i < series_list_.Length; i++)
        {
            sum += series_list_[i].GetCompletionPercentage(race_results);
        }

        // Integer mean of the per-series percentages: 100, 50 and 1 give 151 / 3 = 50 after
        // truncation.
        return sum / series_list_.Length;
    }

    public TrackDescription GetTrack(int trackid)
    {
        TrackDescription desc = null;
        // The first series holding a match wins; later series are not searched.
        for (int i = 0; i < series_list_.Length; i++)
        {
            desc = series_list_[i].GetTrack(trackid);
            if (desc != null)
                return desc;
        }

        return null;
    }

    public EventConfig GetEventConfig(int event_id)
    {
        EventConfig config = null;
        for (int i = 0; i < series_list_.Length; i++)
        {
            config = series_list_[i].GetEvent(event_id);
            if (config != null)
                return config;
        }

        // Here config is still null, because any match returned earlier.
        return config;
    }
}
