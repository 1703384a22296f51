/*
 * Sets hidden bits in a challenge's "status" field and saves it, as a coroutine the caller steps
 * each frame. The state tells the caller whether the save is pending, done or cancelled, and
 * whether another run is allowed.
 */
using System.Collections;
using System.Threading.Tasks;
using Parse;

/// Helper to remove a challenge from the challenge lists of the players
public class ChallengeDataDeletion
{
	public enum State
	{
		IDLE,
		CANCELLED,
		UPDATE_PENDING,
		UPDATE_FINISHED
	}

	private ParseObject	challenge_obj_;
	private State		current_state_;
	private int			times_tried_;
	private int			max_retries_	= 2;

	public ChallengeDataDeletion(ParseObject challenge_obj)
	{
		challenge_obj_	= challenge_obj;
		current_state_	= State.IDLE;
	}

	public bool		HasStarted		{ get { return current_state_ != State.IDLE; } }

	public bool		Finished		{ get { return current_state_ == State.UPDATE_FINISHED; } }

	public void CancelUpdate()
	{
		current_state_ = State.CANCELLED;
	}

	public bool CanRetry()
	{
		// With max_retries_ 2, the first failed save leaves times_tried_ at 1 and allows a retry,
		// and the second leaves 2 and cancels.
		return HasStarted && !Finished && times_tried_ < max_retries_;
	}

	// the challenge is hidden for both players
	public IEnumerator ExecuteDeleteChallengeAsync()
	{
		return saveHiddenStatus(ChallengeDescription.HIDDEN_FOR_CHALLENGER | ChallengeDescription.HIDDEN_FOR_CHALLENGEE);
	}

	// the challenge is hidden for the given player until it is updated again
	public IEnumerator ExecuteHideChallengeAsync(string hide_for)
	{
		// This method has no yield, so the bits are chosen at call time; the save only runs when
		// the returned enumerator is stepped.
		int hidden = 0;
		if (challenge_obj_ != null && challenge_obj_.ContainsKey("challenger") && challenge_obj_.Get<string>("challenger") == hide_for)
			hidden |= ChallengeDescription.HIDDEN_FOR_CHALLENGER;
		if (challenge_obj_ != null && challenge_obj_.ContainsKey("challengee") && challenge_obj_.Get<string>("challengee") == hide_for)
			hidden |= ChallengeDescription.HIDDEN_FOR_CHALLENGEE;

		return saveHiddenStatus(hidden);
	}

	private IEnumerator saveHiddenStatus(int hidden)
	{
		// A cancelled or saved update never runs again.
		if (current_state_ == State.CANCELLED || current_state_ == State.UPDATE_FINISHED)
			yield break;

		++times_tried_;
		StaticDbg.__LOG("saveHiddenStatus " + hidden + " " + times_tried_);

		current_state_ = State.UPDATE_PENDING;

		if (challenge_obj_ == null || hidden == 0)
		{
			StaticDbg.__LOG("Aborting update. Nothing to hide");
			CancelUpdate();
			yield break;
		}

		int status = 0;
		challenge_obj_.TryGetValue<int>("status", out status);
		// The bits are added to the existing ones, e.g. status 1 with hidden 2 saves 3.
		challenge_obj_["status"] = status | hidden;

		Task save_t = challenge_obj_.SaveAsync();
		if (save_t == null)
		{
			StaticDbg.__LOG("Aborting update. save == null");
			CancelUpdate();
			yield break;
		}

		while (!save_t.IsCompleted)
			yield return null;

		if (save_t.IsFaulted)
		{
			// On failure the state stays UPDATE_PENDING while a retry is allowed, so CanRetry
			// stays true for the caller.
			if (save_t.Exception != null && CanRetry())
			{
				StaticDbg.__LOG("Challenge was not updated. Limit reached. Ex: " + save_t.Exception.ToString());
			}
			else
			{
				StaticDbg.__LOG("Aborting update. Times tried = " + max_retries_);
				CancelUpdate();
			}
			yield break;
		}

		StaticDbg.__LOG("Challenge updated successfully!");
		current_state_ = State.UPDATE_FINISHED;
	}
}
