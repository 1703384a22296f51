// sets all relevant params to download the challenges of a player
public class ChallengeDownloadDescription
{
	public string	userid_;
	public int		max_retries_;

	public ChallengeDownloadDescription(string user_id)
	{
		userid_			= user_id;
		max_retries_	= 2;
	}
}
