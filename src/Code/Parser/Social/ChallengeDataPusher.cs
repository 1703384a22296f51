using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
#if !NETFX_CORE
using System.Security.Cryptography;
#endif
using Parse;

/// <summary>
/// Parse helper class. Updates create or update a challenge with the provided stats.
/// </summary>
public class ChallengeDataPusher {
	public enum State
	{
		IDLE,
		CANCELLED,
        UPLOAD_PENDING,
        UPLOAD_FINISHED,
	}
    public enum ReportType
    { 
        REPORT_CHALLENGE,
        REPORT_WIN,
        REPORT_LOSS,
    }

    private State current_state_;
    private bool success_;
    private int times_tried_;
    private float retry_time_;
    private ReportType report_type_;
    private ChallengeUploadDescription challenge_desc_;
    private List<ParseObject> objs_to_update_ = new List<ParseObject>();

    /// Default constructor.
    public ChallengeDataPusher(ReportType type, ChallengeUploadDescription challenge_desc)
    {
        StaticDbg.__LOG("ChallengeDataPusher");
        if (challenge_desc == null)
            return;

        this.current_state_ = State.IDLE;
        this.report_type_ = type;
        this.challenge_desc_ = challenge_desc;

        objs_to_update_.Clear();

        if (this.challenge_desc_.challenge_obj_ == null)
        {
            StaticDbg.__LOG("challenge_desc_.challenge_obj_ == null");

            ///Set a new challenge object and initialise it with default fields.
            this.challenge_desc_.challenge_obj_ = new ParseObject("Challenges");
            this.challenge_desc_.challenge_obj_["createdBy"] = challenge_desc_.challenger_;
            this.challenge_desc_.challenge_obj_["active"] = true;
            this.challenge_desc_.challenge_obj_["wins"] = 0;
            this.challenge_desc_.challenge_obj_["losses"] = 0;

            ParseUser user = ParseUser.CurrentUser;
            if (user != null)
            {   // Update the user stats (total game entries).
                if (!user.ContainsKey("createdChallenges"))
                    user["createdChallenges"] = 1;
                else
                    user["createdChallenges"] = user.Get<int>("createdChallenges") + 1;

                objs_to_update_.Add(user);
            }
        }

        ParseObject challenge = this.challenge_desc_.challenge_obj_;
        if (challenge == null)
            return;

        //Set the challenge status to 0
        challenge["status"] = 0;

        string origin = challenge.ContainsKey("createdBy") ? challenge.Get<string>("createdBy") : report_type_ == ReportType.REPORT_CHALLENGE ? challenge_desc_.challenger_ : challenge_desc_.challengee_;
        bool was_challengee = (origin == challenge_desc_.challengee_);

        if (report_type_ == ReportType.REPORT_WIN)
        {
            StaticDbg.__LOG("report_type_ == ReportType.REPORT_WIN");

            if (was_challengee)
                challenge["wins"] = challenge.ContainsKey("wins") ? challenge.Get<int>("wins") + 1 : 1;
            else
                challenge["losses"] = challenge.ContainsKey("losses") ? challenge.Get<int>("losses") + 1 : 1;

            challenge["active"] = false;
        }
        else if (report_type_ == ReportType.REPORT_LOSS)
        {
            StaticDbg.__LOG("report_type_ == ReportType.REPORT_LOSS");

            if (was_challengee)
                challenge["losses"] = challenge.ContainsKey("losses") ? challenge.Get<int>("losses") + 1 : 1;
            else
                challenge["wins"] = challenge.ContainsKey("wins") ? challenge.Get<int>("wins") + 1 : 1;

            challenge["active"] = false;
        }
        else if (report_type_ == ReportType.REPORT_CHALLENGE && challenge_desc_.metadata_ != null)
        {
            StaticDbg.__LOG("report_type_ == ReportType.REPORT_CHALLENGE");

            challenge["active"] = true;
            challenge["challenger"] = challenge_desc_.challenger_;
            challenge["challengee"] = challenge_desc_.challengee_;
            challenge["track"] = challenge_desc_.track_;
            challenge["vehicle"] = challenge_desc_.vehicle_;

            if (this.challenge_desc_.metadata_obj_ == null)
            {
                this.challenge_desc_.metadata_obj_ = new ParseObject("ChallengeGhosts");
                challenge["Ghost"] = this.challenge_desc_.metadata_obj_;
            }
            this.challenge_desc_.metadata_obj_["Data"] = challenge_desc_.metadata_;

        }
        else
        {   StaticDbg.__LOG("ChallengeDataPusher - CancelUpload");
            CancelUpload();
            return;
        }

        objs_to_update_.Add(challenge_desc_.challenge_obj_);
        if (this.challenge_desc_.metadata_obj_ != null)
            objs_to_update_.Add(this.challenge_desc_.metadata_obj_);
    }

    /// <summary>
    /// Gets the current state.
    /// </summary>
    /// <value>The current state.</value>
    public State CurrentState { get { return current_state_; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="ChallengeDataPusher"/> was successful.
    /// </summary>
    /// <value><c>true</c> if success; otherwise, <c>false</c>.</value>
	public bool Success { get { return success_; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="ChallengeDataPusher"/> has started uploading the score.
    /// </summary>
    /// <value><c>true</c> if has started; otherwise, <c>false</c>.</value>
    public bool HasStarted { get { return current_state_ != State.IDLE; } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="ChallengeDataPusher"/> is finished.
    /// </summary>
    /// <value><c>true</c> if finished; otherwise, <c>false</c>.</value>
	public bool Finished { get { return (current_state_ == State.UPLOAD_FINISHED); } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="ChallengeDataPusher"/> succeeded. 
    /// </summary>
    /// <value><c>true</c> if succeeded; otherwise, <c>false</c>.</value>
	public bool Succeeded { get { return (Finished && success_); } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="ChallengeDataPusher"/> failed.
    /// </summary>
    /// <value><c>true</c> if failed; otherwise, <c>false</c>.</value>
	public bool Failed { get { return (Finished && !success_); } }
    /// <summary>
    /// Gets a value indicating whether this <see cref="ChallengeDataPusher"/> was cancelled.
    /// </summary>
    /// <value><c>true</c> if cancelled; otherwise, <c>false</c>.</value>
	public bool Canceled { get { return (current_state_ == State.CANCELLED); } }

    /// <summary>
    /// Runs an CR task that pushes challenge data to Parse.
    /// </summary>
    /// <returns>A coroutine</returns>
    public IEnumerator ExecuteUpdateChallengeAsync()
    {
        if (current_state_ == State.CANCELLED || current_state_ == State.UPLOAD_FINISHED)
            yield break;

        ++times_tried_;
        StaticDbg.__LOG("ExecuteUpdateChallengeAsync " + times_tried_);

        ///Mark the class as upload pending.
        current_state_ = State.UPLOAD_PENDING;

        System.Threading.Tasks.Task save_t = ParseObject.SaveAllAsync(objs_to_update_);
        /// In Parse there is no difference between saving vs a update.

        if (save_t == null)
        {
            StaticDbg.__LOG("Aborting upload. save == null");
            CancelUpload();
            yield break;
        }

        while (save_t.IsCompleted == false)
            yield return null;

        this.challengeUploadFinished(save_t);
    }

    /// <summary>
    /// Cancel the upload.
    /// </summary>
    public void CancelUpload()
    {
        StaticDbg.__LOG("CancelUpload");
        current_state_ = State.CANCELLED;
    }

    /// <summary>
    /// Determines whether this instance can retry the submission.
    /// </summary>
    /// <returns><c>true</c> if this instance can retry; otherwise, <c>false</c>.</returns>
    public bool CanRetry() { return (HasStarted && (!Finished)) && (times_tried_ < challenge_desc_.max_retries_); }

    /// Called when the new challenge submit has finished
    private void challengeUploadFinished(System.Threading.Tasks.Task result)
    {
        if (current_state_ == State.CANCELLED)
            return;

        StaticDbg.__LOG("challengeUploadFinished");
        if (result.IsFaulted)
        {
            if ((result.Exception != null) && CanRetry())
                StaticDbg.__LOG("Score did not submit. Limit reached. Ex: " + result.Exception.ToString());
            else
            {
                StaticDbg.__LOG("Aborting download. Times tried = " + challenge_desc_.max_retries_);
                CancelUpload();
            }
            return;
        }

        StaticDbg.__LOG("Challenge submitted successfully!");
        finish(true);
    }

    /// Mark the widget as finished with success or failure.
    private void finish(bool success)
    {
        if (current_state_ == State.UPLOAD_FINISHED)
            return;

        StaticDbg.__LOG("finished challenge " + success);
        current_state_ = State.UPLOAD_FINISHED;
        success_ = success;

        if (success_ && (challenge_desc_.challenge_obj_ != null))
            StaticDbg.__LOG("Saved object id " + challenge_desc_.challenge_obj_.ObjectId);
    }

    public void OverrideChallengee(string challengee)
    {
        StaticDbg.__LOG("OverrideChallengee " + challengee);

        if ((objs_to_update_ != null) && (objs_to_update_.Count > 0))
        {
            for (int i = 0; i < objs_to_update_.Count; ++i)
            {
                if (objs_to_update_[i].ContainsKey("challenger"))
                { 
                    objs_to_update_[i]["challengee"] = challengee;
                    break;
                }
            }
        }
    }
}
