/*
 * Pairs an event ID with a leaderboard ID; both are fixed by the constructor.
 */
using Parse;

public class RivalEvent
{
    int event_id_;
    int lb_id_;

    public RivalEvent (int event_id, int lb_id)
    {
        event_id_ = event_id;
        lb_id_ = lb_id;
    }

    public int EventID { get { return event_id_; } }
    public int LeaderboardID { get { return lb_id_; } } 

}
