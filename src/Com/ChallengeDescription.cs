/*
 * Reads one challenge object once into fields: missing or null player names become empty strings,
 * and the status bits are resolved into whether the challenge is visible to the given user. The
 * fields are not refreshed when the object changes later, and IsVisible can be set locally without
 * touching the object.
 */
using System;
using Parse;

// a challenge between two players, as downloaded from the "Challenges" class
public class ChallengeDescription
{
	// bits of the challenge status for the players that have hidden it.
	// every update of the challenge sets its status to 0 again
	public const int HIDDEN_FOR_CHALLENGER = 1;
	/// <summary>
	/// The two bits are independent, so a status of 3 hides the challenge for both players.
	/// </summary>
	public const int HIDDEN_FOR_CHALLENGEE = 2;

	private ParseObject	challenge_obj_;
	private string		challenger_;
	private string		challengee_;
	private string		created_by_;
	private int			track_;
	private int			vehicle_;
	private int			wins_;
	private int			losses_;
	private bool		is_active_;
	private bool		own_challenge_;
	private bool		is_visible_;
	private DateTime	updated_at_;

	public ChallengeDescription(ParseObject challenge_obj, string user_id)
	{
		challenge_obj_ = challenge_obj;

		if (!challenge_obj_.TryGetValue<string>("challenger", out challenger_) || challenger_ == null)
			challenger_ = string.Empty;
		if (!challenge_obj_.TryGetValue<string>("challengee", out challengee_) || challengee_ == null)
			challengee_ = string.Empty;
		if (!challenge_obj_.TryGetValue<string>("createdBy", out created_by_) || created_by_ == null)
			created_by_ = string.Empty;

		challenge_obj_.TryGetValue<int>("track", out track_);
		challenge_obj_.TryGetValue<int>("vehicle", out vehicle_);
		challenge_obj_.TryGetValue<int>("wins", out wins_);
		challenge_obj_.TryGetValue<int>("losses", out losses_);
		challenge_obj_.TryGetValue<bool>("active", out is_active_);

		// the player's own challenge is the one he has sent and that waits for an answer
		own_challenge_ = (challenger_ == user_id);

		int status = 0;
		challenge_obj_.TryGetValue<int>("status", out status);
		// The user's bit depends on his side, e.g. status 1 hides it when he is the challenger but
		// keeps it visible when he is the challengee.
		is_visible_ = ((status & (own_challenge_ ? HIDDEN_FOR_CHALLENGER : HIDDEN_FOR_CHALLENGEE)) == 0);

		// A challenge that was never saved counts as updated now, so its age is 0 days.
		updated_at_ = challenge_obj_.UpdatedAt.HasValue ? challenge_obj_.UpdatedAt.Value.ToUniversalTime() : DateTime.UtcNow;
	}

	public ParseObject	FullObject				{ get { return challenge_obj_; } }

	public string		ChallengeID				{ get { return challenge_obj_.ObjectId; } }

	public string		Challenger				{ get { return challenger_; } }

	public string		Challengee				{ get { return challengee_; } }

	public string		CreatedBy				{ get { return created_by_; } }

	public int			Track					{ get { return track_; } }

	public int			Vehicle					{ get { return vehicle_; } }

	public int			Wins					{ get { return wins_; } }

	public int			Losses					{ get { return losses_; } }

	public bool			IsActive				{ get { return is_active_; } }

	public bool			OwnChallenge			{ get { return own_challenge_; } }

	public bool			IsVisible				{ get { return is_visible_; } set { is_visible_ = value; } }

	/// <summary>
	/// Whole days are truncated, e.g. 1.9 days gives 1.
	/// </summary>
	public int			DaysSinceLastUpdate		{ get { return (int)DateTime.UtcNow.Subtract(updated_at_).TotalDays; } }
}
