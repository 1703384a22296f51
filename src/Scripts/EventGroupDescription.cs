/*
 * Serializable group of event configs with an unlock requirement and per-group AI upgrade values.
 * Its helpers count the events and check first-place finishes by matching each RaceResult's
 * race_id_ to an event's id_.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using com.torvatec.framework;

[Serializable]
public class EventGroupDescription 
{
    public int group_id_;
    public int unlock_requirement_;
    public EventConfig[] events_ = new EventConfig[3];
    public float[] ai_upgrades_ = new float[4];

    public int UnlockRequirement {get {return unlock_requirement_;}}

    public EventConfig GetEvent(int num) 
    {
        // An index past the array yields null, but an empty slot falls back to the first event.
        if (num >= events_.Length)
            return null;
        if (events_[num] == null)
            return events_[0];
        return events_[num];
    }

    public int GetNumEvents()
    {
        int count = 0;
        for (int i = 0; i < events_.Length; i++)
            if (events_[i] != null)
                count++;

        return count;
    }

    public int GetNumCompletedEvents(List<RaceResult> race_results)
    {
        int completed_count = 0;
        // The break makes an event count once, even if several rank-1 results share its id.
        for (int i = 0; i < events_.Length; i++)
            for (int j = 0; j < race_results.Count; j++)
                if (race_results[j].race_id_ == events_[i].id_ && race_results[j].best_rank_ == 1)
                {
                    completed_count++;
                    break;
                }

        return completed_count;
    }

    public bool AllEventsCompleted(List<RaceResult> race_results)
    {
        // Returns false at the first event with no rank-1 result; an empty events_ array gives
        // true.
        bool completed = false;
        for (int i = 0; i < events_.Length; i++)
        {
            completed = false;
            for (int j = 0; j < race_results.Count; j++)
                if (race_results[j].race_id_ == events_[i].id_ && race_results[j].best_rank_ == 1)
                {
                    completed = true;
                    break;
                }

            if (!completed)
                return false;
        }

        return true;
    }

    public bool IsFriendModeGroup()
    {
        for (int i = 0; i < events_.Length; i++)
            if (events_[i].mode_ == GameModeTypes.TIME_ATTACK_FRIENDS)
                return true;

        return false;
    }
}
