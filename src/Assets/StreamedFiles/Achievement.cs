/*
 * Keeps one achievement's platform ids along with its title, hidden, completed and progress
 * status, which SetStatus copies from Play Games metadata.
 */
using UnityEngine;

public class Achievement : ScriptableObject
{
    private const int STATE_UNLOCKED = 0;
    private const int STATE_HIDDEN   = 2;

    public  string  ios_id_;
    public  string  google_id_;

    private string  title_;
    private bool    hidden_;
    private bool    completed_;
    private float   progress_;

    public string Title { get { return title_; } }
    public bool Hidden { get { return hidden_; } }

    public bool Completed
    {
        get { return completed_; }
        set { completed_ = value; }
    }

    public float Progress { get { return progress_; } }

    /// <summary>
    /// Ignores metadata for any other id. State 2 marks the achievement hidden, and state 0 marks
    /// it unlocked, which counts as completed; any other state clears both flags.
    /// </summary>
    public void SetStatus(GPGAchievementMetadata metadata)
    {
        if(google_id_ != metadata.achievementId)
            return;

        title_      = metadata.name;
        hidden_     = (metadata.state == STATE_HIDDEN);
        completed_  = (metadata.state == STATE_UNLOCKED);
        progress_   = (float)metadata.progress;
    }
}
