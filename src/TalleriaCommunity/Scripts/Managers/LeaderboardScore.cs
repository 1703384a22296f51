/*
 * Holds one leaderboard entry. User id, name, Facebook id and score are fixed by the constructor.
 * Rank, update time, metadata link and metadata buffer can be set afterwards.
 */
using System;

// one entry of a downloaded leaderboard
public class LeaderboardScore
{
	private string		user_id_;
	private string		username_;
	private string		fb_user_id_;
	private int			rank_;
	private int			score_;
	/// <summary>
	/// Not set by the constructor: it stays DateTime.MinValue until UpdatedAt is assigned.
	/// </summary>
	private DateTime	updated_at_;

	// link to the entry's ghost object and its data, once it was fetched
	private string		metadata_link_		= String.Empty;
	/// <summary>
	/// Null until MetadataBuffer is set.
	/// </summary>
	private byte[]		metadata_buffer_	= null;

	public LeaderboardScore(string user_id, string username, int rank, int score, string fb_user_id)
	{
		user_id_	= user_id;
		username_	= username;
		rank_		= rank;
		score_		= score;
		fb_user_id_	= fb_user_id;
	}

	public string		UserID				{ get { return user_id_; } }

	public string		Username			{ get { return username_; } }

	public string		FBUserID			{ get { return fb_user_id_; } }

	public int			Rank				{ get { return rank_; } set { rank_ = value; } }

	public int			Score				{ get { return score_; } }

	public DateTime		UpdatedAt			{ get { return updated_at_; } set { updated_at_ = value; } }

	public string		MetadataLink		{ get { return metadata_link_; } set { metadata_link_ = value; } }

	public byte[]		MetadataBuffer		{ get { return metadata_buffer_; } set { metadata_buffer_ = value; } }
}
