/*
 * Asset describing one event series: its groups of events, the vehicles it requires, and an
 * allowed performance-index range. Element 0 of the range is the minimum and an optional element 1
 * is the maximum. Progress helpers walk every group and event and match race results by id. The
 * navigation helpers treat the groups as one ordered sequence of events, so the event after a
 * group's last one is the next group's first.
 */
using System.Collections.Generic;
using UnityEngine;
using com.torvatec.framework;

public class EventSeries : ScriptableObject
{
    public int id_;
    public string series_name_;
    public string pic_;

    public EventGroupDescription[] event_groups_;

    public AiConfig ai_config_;

    public int[] req_vehicle_ = new int[1];
    public int[] performanceindex_range_ = new int[1];

    public int[] RequiredVehicleIDs { get { return req_vehicle_; } }
    public string SeriesName {get {return series_name_;}}
    public string SeriesPicture { get { return pic_; } }

    public int GetNumEvents()
    {
        int sum = 0;

        // Null groups contribute nothing to the sum.
        for (int i = 0; i < event_groups_.Length; i++)
        {
            if (event_groups_[i] == null)
                continue;
            sum += event_groups_[i].GetNumEvents();
        }

        return sum;
    }

    public int GetNumCompletedEvents(List<RaceResult> race_results)
    {
        int completed_count = 0;
        // Counts events that have a rank-1 result; the break stops duplicate results for one event
        // from counting twice.
        for (int i = 0; i < event_groups_.Length; i++)
            for (int j = 0; j < event_groups_[i].events_.Length; j++)
                for (int k = 0; k < race_results.Count; k++)
                    if (race_results[k].race_id_ == event_groups_[i].events_[j].id_ && race_results[k].best_rank_ == 1)
                    {
                        completed_count++;
                        break;
                    }

        return completed_count;
    }

    public bool HasNewEvent(List<RaceResult> race_results)
    {
        for (int i = 0; i < event_groups_.Length; i++)
            for (int j = 0; j < event_groups_[i].events_.Length; j++)
            {
                // Friends-mode groups are ignored. Any other event is new when no result exists
                // for it or its result has a negative best rank.
                if (event_groups_[i].IsFriendModeGroup())
                    continue;

                bool completed = false;
                for (int k = 0; k < race_results.Count; k++)
                    if (race_results[k].race_id_ == event_groups_[i].events_[j].id_)
                    {
                        if (race_results[k].best_rank_ < 0)
                            return true;

                        completed = true;
                        break;
                    }

                if (!completed)
                    return true;
            }

        return false;
    }

    public int GetCompletionPercentage(List<RaceResult> race_results)
    {
        int total_events = 0;
        int total_points = 0;

        bool friend_group = false;

        for (int i = 0; i < event_groups_.Length; i++)
        {
            // Each event can earn 3 points: rank 1 gives 3, rank 2 gives 2, rank 3 gives 1, and
            // any placed finish in a friends group gives 3. Missing or unplaced results give 0,
            // and ranks above 4 subtract. For example, 6 events with ranks 1, 1 and 2 give 8 of 18
            // points, which floors to 44 percent.
            friend_group = event_groups_[i].IsFriendModeGroup();
            for (int j = 0; j < event_groups_[i].events_.Length; j++)
            {
                total_events++;
                for (int k = 0; k < race_results.Count; k++)
                    if (race_results[k].race_id_ == event_groups_[i].events_[j].id_)
                    {
                        if (race_results[k].best_rank_ > 0)
                        {
                            if (friend_group)
                                total_points += 3;
                            else
                                total_points += 4 - race_results[k].best_rank_;
                        }
                        break;
                    }
            }
        }

        if (total_events <= 0)
            return 0;

        float progress = (float)total_points / (float)(total_events * 3);
        // The ratio is clamped to 0..1 before conversion, so negative points cannot produce a
        // negative percentage.
        if (progress > 1f)
            progress = 1f;
        else if (progress < 0f)
            progress = 0f;

        return Mathf.FloorToInt(progress * 100f);
    }

    public EventConfig[] GetFriendEvents()
    {
        // Returns the events array of the first friends-mode group, or null when there is none.
        for (int i = 0; i < event_groups_.Length; i++)
            if (event_groups_[i].IsFriendModeGroup())
                return event_groups_[i].events_;

        return null;
    }
    
    public EventConfig GetEvent(int event_id)
    {
        for (int j = 0; j < event_groups_.Length; j++)
        {
            for (int i = 0; i < event_groups_[j].events_.Length; i++)
            {
                if (event_groups_[j].events_[i].id_ == event_id)
                    return event_groups_[j].events_[i];
            }
        }

        return null;
    }
    
    public int GetGroupNumOfEventID(int event_id)
    {
        for (int j = 0; j < event_groups_.Length; j++)
        {
            for (int i = 0; i < event_groups_[j].events_.Length; i++)
            {
                if (event_groups_[j].events_[i].id_ == event_id)
                    return j;
            }
        }
        
        // An unknown id also returns 0, the same result as an event in the first group.
        return 0;
    }
    
    public int GetNextUnlockableEventID(int event_id)
    {
        for (int j = 0; j < event_groups_.Length; j++)
        {
            for (int i = 0; i < event_groups_[j].events_.Length; i++)
            {
                if (event_groups_[j].events_[i].id_ == event_id)
                {
                    // With groups of 3, the third event's successor is the first event of the next
                    // group. The last event of the last group yields -1, and so does an id that is
                    // not found.
                    if (i + 1 < event_groups_[j].events_.Length)
                        return event_groups_[j].events_[i + 1].id_;
                    
                    if (j + 1 < event_groups_.Length)
                        return event_groups_[j + 1].events_[0].id_;
                    
                    return -1;
                }
            }
        }
        
        return -1;
    }


    public bool IsUnlocked(MenuSceneBase menu_scene, SaveGame savegame)
    {
        // Full unlock, or a null or empty range, unlocks the series outright. Otherwise any
        // required vehicle whose player index is in range unlocks it: with a range of [300, 400],
        // an index of 350 passes, and a single-element range has no upper bound.
        if (menu_scene.full_unlock_ || performanceindex_range_ == null || performanceindex_range_.Length <= 0)
            return true;

        for (int i = 0; i < req_vehicle_.Length; i++)
        {
            int performanceindex = menu_scene.GetPerformanceIndexOfPlayerVehicle(req_vehicle_[i], savegame);
            if (performanceindex >= performanceindex_range_[0])
            {
                if (performanceindex_range_.Length == 1 || performanceindex <= performanceindex_range_[1])
                    return true;
            }
        }

        return false;
    }

    public bool WillUnlockWithVehicle(MenuSceneBase menu_scene, VehicleDescription vehicle, SaveGame savegame)
    {
        bool allows_vehicle = false;
        for (int i = 0; i < req_vehicle_.Length; i++)
            if (req_vehicle_[i] == vehicle.id_)
            {
                allows_vehicle = true;
                break;
            }

        // Applies only to a required vehicle on a series that is still locked. It tests the
        // description's performanceindex_, not the player's index from the menu scene.
        if (!allows_vehicle || IsUnlocked(menu_scene, savegame))
            return false;

        int performanceindex = vehicle.performanceindex_;
        if (performanceindex >= performanceindex_range_[0])
        {
            if (performanceindex_range_.Length == 1 || performanceindex <= performanceindex_range_[1])
                return true;
        }

        return false;
    }

    public bool WillUnlockWithUpgrade(MenuSceneBase menu_scene, VehicleDescription vehicle, int add_pi, SaveGame savegame)
    {
        bool allows_vehicle = false;
        for (int i = 0; i < req_vehicle_.Length; i++)
            if (req_vehicle_[i] == vehicle.id_)
            {
                allows_vehicle = true;
                break;
            }

        if (!allows_vehicle || IsUnlocked(menu_scene, savegame))
            return false;

        // The player's current index plus add_pi is tested, so 290 + 20 = 310 against a minimum of
        // 300 returns true.
        int performanceindex = menu_scene.GetPerformanceIndexOfPlayerVehicle(vehicle.id_, savegame) + add_pi;
        if (performanceindex >= performanceindex_range_[0])
        {
            if (performanceindex_range_.Length == 1 || performanceindex <= performanceindex_range_[1])
                return true;
        }

        return false;
    }

    public bool IsTrackUnlocked(int group_index, int track_index, SaveGame savedata)
    {
        bool unlocked = false;
        // The first event of the first group is open from the start. The first event of a later
        // group needs a placed finish (best rank > 0) in the previous group's last event. Any
        // other event needs a placed finish in the event before it.
        if (group_index == 0 && track_index == 0)
            unlocked = true;
        else if (group_index > 0 && track_index == 0)
            unlocked = savedata.GetRaceResult(event_groups_[group_index - 1].events_[event_groups_[group_index - 1].events_.Length - 1].id_).best_rank_ > 0;
        else if (track_index > 0)
            unlocked = savedata.GetRaceResult(event_groups_[group_index].events_[track_index - 1].id_).best_rank_ > 0;

        return unlocked;
    }


    /// <summary>
    /// The same range test as IsUnlocked, but for a given vehicle id and index instead of the saved
    /// player data.
    /// </summary>
    public bool AllowsVehicle(int vehicle_id, int performance_index)
    {
        for (int i = 0; i < req_vehicle_.Length; i++)
            if (req_vehicle_[i] == vehicle_id && performance_index >= performanceindex_range_[0])
            {
                if ( performanceindex_range_.Length == 1 || performance_index <= performanceindex_range_[1])
                    return true;
            }

        return false;
    }

    public int GetMaxPerformanceIndex()
    {
        // -1 means no upper bound is set.
        return performanceindex_range_.Length > 1 ? performanceindex_range_[1] : -1;
    }

    public TrackDescription GetTrack(int trackid)
    {
        for (int j = 0; j < event_groups_.Length; j++)
            for (int i = 0; i < event_groups_[j].events_.Length; i++)
                if (event_groups_[j].events_[i].track_.trackid_ == trackid)
                    return event_groups_[j].events_[i].track_;

        return null;
    }

    /// <summary>
    /// Events with a negative leaderboard id are left out of the list.
    /// </summary>
    public List<int> GetLBIDsOfEventType(GameModeTypes mode)
    {
        List<int> ids = new List<int>();
        for (int j = 0; j < event_groups_.Length; j++)
            for (int i = 0; i < event_groups_[j].events_.Length; i++)
                if (event_groups_[j].events_[i].mode_ == mode && event_groups_[j].events_[i].lb_id_ >= 0)
                    ids.Add(event_groups_[j].events_[i].lb_id_);

        return ids;
    }
}
