using Parse;

// sets all relevant params of a challenge that is created or answered
public class ChallengeUploadDescription
{
    public ChallengeUploadDescription(bool new_challenge)
    {
        new_challenge_ = new_challenge;
        max_retries_ = 2;

        challenger_ = string.Empty;
        challengee_ = string.Empty;
        track_ = -1;
        vehicle_ = -1;

        metadata_ = null;
        challenge_obj_ = null;
        metadata_obj_ = null;
    }

    public void SetChallengeData(string challenger, string challengee)
    {
        challenger_ = challenger;
        challengee_ = challengee;
    }

    // the player creates a new challenge as challenger or answers one as challengee
    public bool IsChallengeCreator()
    {
        if (challenge_obj_ == null || !challenge_obj_.ContainsKey("createdBy"))
            return true;

        string player = new_challenge_ ? challenger_ : challengee_;
        return (challenge_obj_.Get<string>("createdBy") == player);
    }

    // wins and losses are counted for the creator of the challenge
    public void GetStandings(ref int wins, ref int losses)
    {
        if (challenge_obj_ == null)
            return;

        if (challenge_obj_.ContainsKey("wins"))
            wins = challenge_obj_.Get<int>("wins");
        if (challenge_obj_.ContainsKey("losses"))
            losses = challenge_obj_.Get<int>("losses");
    }

    public bool new_challenge_;
    public int max_retries_;

    public string challenger_;
    public string challengee_;
    public int track_;
    public int vehicle_;

    public byte[] metadata_;
    public ParseObject challenge_obj_;
    public ParseObject metadata_obj_;
}
