/*
 * Holds one leaderboard's fetched scores: the global and friend lists, the caller's own score, an
 * entry count and the local time of the last update. The constructor fills these through
 * SetResults, which later calls can reuse to refresh the same object.
 */
using System;
using System.Collections.Generic;


public class LeaderboardResults
{
    /// <summary>
    /// -1 marks an unset ID or count; the constructor overwrites both.
    /// </summary>
    int lb_id_ = -1;
    int num_entries_ = -1;
    DateTime timestamp_;
    /// <summary>
    /// Starting as empty lists means a null list argument leaves an empty list rather than null.
    /// </summary>
    List<LeaderboardScore> lb_global_results_ = new List<LeaderboardScore>();
    List<LeaderboardScore> lb_friend_results_ = new List<LeaderboardScore>();
    LeaderboardScore own_result_;

    public LeaderboardResults(int lb_id, int num_entries, List<LeaderboardScore> global_results, List<LeaderboardScore> friend_results, LeaderboardScore own_result)
    {
        lb_id_ = lb_id;
	    SetResults(num_entries, global_results, friend_results, own_result);
    }
    
    public int ID { get { return lb_id_; } }
    public int NumEntries { get { return num_entries_; } }
    public DateTime TimeStamp { get { return timestamp_; } }

    public List<LeaderboardScore> GlobalResults { get { return lb_global_results_; } }
    public List<LeaderboardScore> FriendResults { get { return lb_friend_results_; } }
    public LeaderboardScore OwnResult { get { return own_result_; } }

    /// <summary>
    /// Sets the leaderboard results.
    /// </summary>
    /// <param name="num_entries">Number entries.</param>
    /// <param name="global_results">Global results.</param>
    /// <param name="friend_results">Friend results.</param>
    /// <param name="own_result">Own result.</param>
    public void SetResults(int num_entries, List<LeaderboardScore> global_results, List<LeaderboardScore> friend_results, LeaderboardScore own_result)
    { 
        num_entries_ = num_entries;
        // Null arguments keep the previous value instead of clearing it, so SetResults(10, null,
        // friends, null) replaces only the friend list, while the count and timestamp change on
        // every call.
        if (global_results != null)
            lb_global_results_ = global_results;

        if (friend_results != null)
            lb_friend_results_ = friend_results;

        if (own_result != null)
            own_result_ = own_result;

        timestamp_ = System.DateTime.Now;
    }

    public bool HasEntries(bool friends_entries)
    {
        // Picks the friend or global list by the flag and returns true only when that list is
        // non-null and holds at least one score.
        return friends_entries ? ((lb_friend_results_ != null) && (lb_friend_results_.Count > 0)) : ((lb_global_results_ != null) && (lb_global_results_.Count > 0));
    }
}
