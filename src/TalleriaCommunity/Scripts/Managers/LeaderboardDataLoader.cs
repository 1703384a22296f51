/*
 * Fetches leaderboard rows from Parse inside Unity coroutines: a page of global scores, friends'
 * scores, the user's own row, per-board summaries across several boards, and the user's rank. Each
 * Execute coroutine increments the try counter, sets a FETCHING status, builds a query on the
 * class named by the DownloadDescription, and polls the task once per frame. It then hands the
 * result to a processing step that fills scores_, user_score_ or the summary lists, may attach
 * ghost metadata, and sets SUCCEEDED. Callers poll the status properties. A faulted query with
 * retries left keeps the FETCHING status, so Finished stays false and CanRetry reports whether
 * another Execute call is allowed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class LeaderboardDataLoader
{
	
	/// <summary>
	/// The current user's entry, kept apart from scores_. It is filled when a downloaded row's
	/// userID equals download_desc_.userid_, or passed in by ExecuteGetUserRankAsync. Neither Reset
	/// nor the Execute calls clear it.
	/// </summary>
	private LeaderboardScore			user_score_			= null;
	
	private int							leaderboard_id_;
	
	/// <summary>
	/// Entries other than the user's. Global and friend fetches clear it first; the user-score
	/// fetch appends to it.
	/// </summary>
	private List<LeaderboardScore>		scores_				= new List<LeaderboardScore>();
	
	private List<string>				friends_;

	/// <summary>
	/// One inner list per entry of download_desc_.lb_ids_, index-aligned with summary_user_data_.
	/// </summary>
	private List<List<LeaderboardScore>> summary_friends_data_ = new List<List<LeaderboardScore>>();

	/// <summary>
	/// Holds the user's entry per board, or null where the user has no score on that board.
	/// </summary>
	private List<LeaderboardScore>		summary_user_data_	= new List<LeaderboardScore>();

	/// <summary>
	/// Number of accepted rows in the last processDownloadData run; -1 means nothing has been
	/// counted yet.
	/// </summary>
	private int							lb_entries_			= -1;
	private string						entries_filter_		= String.Empty;
	
	/// <summary>
	/// Incremented by every Execute call and zeroed only by Reset; CanRetry compares it with
	/// max_retries_.
	/// </summary>
	private int							times_tried_;
	/// <summary>
	/// Row limit of the last list query: 20 for a global page and 100 for the rank scan. Friend and
	/// user fetches leave it as it was. processDownloadData and userRankLoadFinished use it to tell
	/// a short, complete result from a truncated one.
	/// </summary>
	private int							max_entries_		= -1;

	/// <summary>
	/// Chooses between a server CountAsync and a 100-row scan for rank lookups; a faulted count
	/// turns it off.
	/// </summary>
	private bool						supports_parse_counting_;

	public Status						status_;
	
	private DownloadDescription			download_desc_;
	
	// PUBLIC FUNCTIONS //////////////////////////////////////////////////////////
	
	public				LeaderboardDataLoader(DownloadDescription download_desc)
	{
		this.download_desc_ = download_desc;
		this.status_		= Status.NOT_STARTED;
		this.lb_entries_ = -1;

		// Without a game config, counting stays false and rank lookups use the row scan.
		if(SingletonManager.GameConfig != null)
			supports_parse_counting_ = SingletonManager.GameConfig.supports_parse_counting_;
	}
	
	public List<LeaderboardScore>	Scores					{ get { return scores_; } }
	
	public LeaderboardScore			UserScore				{ get { return user_score_; } }

	public List<List<LeaderboardScore>>	SummaryFriendsData	{ get { return summary_friends_data_; } }
	
	public List<LeaderboardScore>	SummaryUserData			{ get { return summary_user_data_; } }
	
	public int						LeaderboardID			{ get { return leaderboard_id_; } }
	
	public int						Entries					{ get { return lb_entries_; } }

	public string					EntriesFilter			{ set { entries_filter_ = value; } }

	public bool						HasStarted				{ get { return status_ != Status.NOT_STARTED; } }
	
	/// <summary>
	/// Relies on the enum order: CANCELLED, SUCCEEDED and FAILED are the last members, so any value
	/// from CANCELLED onward counts as done.
	/// </summary>
	public bool						Finished				{ get { return status_ >= Status.CANCELLED; } }
	
	public bool						Succeeded				{ get { return status_ == Status.SUCCEEDED; } }
	
	public bool						Failed					{ get { return status_ == Status.FAILED; } }

	public bool						Canceled				{ get { return status_ == Status.CANCELLED; } }

	/// <summary>
	/// Ascending order, used for boards where the lowest score is best.
	/// </summary>
	private static int				SortByTime(LeaderboardScore a, LeaderboardScore b)
	{
		if(a.Score < b.Score)
		{
			return -1;
		} 
		else if(a.Score > b.Score)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Descending order, used for boards where the highest score is best.
	/// </summary>
	private static int				SortByDistance(LeaderboardScore a, LeaderboardScore b)
	{
		if(a.Score > b.Score)
		{
			return -1;
		} 
		else if(a.Score < b.Score)
		{
			return 1;
		}
		return 0;
	}
	
	/// <summary>
	/// Only sets the status; a query task that is still running is not stopped.
	/// </summary>
	public void						CancelDownload()
	{
		status_ = Status.CANCELLED;
	}

	/// <summary>
	/// True only while a fetch is underway, not finished, and tries remain. For example, with
	/// max_retries_ = 2, it is false after the second Execute call.
	/// </summary>
	public bool						CanRetry()
	{
		return HasStarted && !Finished && times_tried_ < download_desc_.max_retries_;
	}

	/// <summary>
	/// Clears the progress counters but keeps downloaded scores and user_score_.
	/// </summary>
	public void						Reset()
	{
		status_				= Status.NOT_STARTED;
		times_tried_		= 0;
		lb_entries_			= -1;
	}
	
	/// <summary>
	/// Downloads one page of up to 20 rows ordered by the score column, starting skip_entries rows
	/// in.
	/// </summary>
	public IEnumerator				ExecuteGetGlobalScoresAsync(int skip_entries)
	{
		scores_.Clear();
		times_tried_++;
		
		status_ = Status.FETCHING_GLOBAL_SCORES;

		max_entries_ = 20;

		StaticDbg.__LOG("ExecuteGetGlobalScoresAsync " + download_desc_.lb_name_ + " " + download_desc_.field_to_sort_ + " " + skip_entries);
		
		var query = ParseObject.GetQuery(download_desc_.lb_name_);
		// The score column is field_to_sort_ followed by "Score"; rows lacking it are left out.
		query = query.WhereExists(download_desc_.field_to_sort_  + "Score");
		// Including the user pointer brings displayName and facebookID back in the same response.
		query = query.Include("userPtr");

		if(download_desc_.sort_lowest_best_)
		{
			query = query.OrderBy(download_desc_.field_to_sort_  + "Score");
		}
		else
		{
			query = query.OrderByDescending(download_desc_.field_to_sort_ + "Score");
		}
		
		if(skip_entries > 0)
		{
			query = query.Skip(skip_entries);
		}
		
		query = query.Limit(max_entries_);

		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> query_t = query.FindAsync();
		if(query_t == null)
		{
			StaticDbg.__LOG("Aborting download. Query == null");
			CancelDownload();
			yield break;
		}
		
		// Yields one frame at a time until the Parse task completes, so the main thread is not
		// blocked.
		while(!query_t.IsCompleted)
			yield return null;

		// Runs processing as a nested coroutine so that the optional metadata download finishes
		// before this coroutine ends.
		yield return SingletonManager.CommunityManager.StartCoroutine(processDownloadData(query_t));
	}

	/// <summary>
	/// Same ordered query as the global page, but restricted to the given user IDs and with no row
	/// limit.
	/// </summary>
	public IEnumerator				ExecuteGetFriendScoresAsync(List<string> friends)
	{
		scores_.Clear();
		times_tried_++;
		friends_ = friends;

		status_ = Status.FETCHING_FRIEND_SCORES;
		
		StaticDbg.__LOG("ExecuteGetFriendScoresAsync " + download_desc_.lb_name_);
		
		var query = ParseObject.GetQuery(download_desc_.lb_name_);
		query = query.WhereExists(download_desc_.field_to_sort_  + "Score");
		query = query.Include("userPtr");
		query = query.WhereContainedIn("userID", friends_);
		
		if(download_desc_.sort_lowest_best_)
		{
			query = query.OrderBy(download_desc_.field_to_sort_  + "Score");
		}
		else
		{
			query = query.OrderByDescending(download_desc_.field_to_sort_ + "Score");
		}

		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> query_t = query.FindAsync();
		if(query_t == null)
		{
			StaticDbg.__LOG("Aborting download. Query == null");
			CancelDownload();
			yield break;
		}
		while(!query_t.IsCompleted)
			yield return null;

		yield return SingletonManager.CommunityManager.StartCoroutine(processDownloadData(query_t));
	}

	/// <summary>
	/// Downloads every friend row with no score filter or ordering, because one row carries a score
	/// column per board. Ranks are worked out locally in processSummaryData.
	/// </summary>
	public IEnumerator				ExecuteGetSummaryScoresAsync(List<string> friends)
	{
		summary_friends_data_.Clear();
		summary_user_data_.Clear();
		times_tried_++;
		friends_ = friends;
		status_ = Status.FETCHING_SUMMARY_SCORES;
		
		StaticDbg.__LOG("ExecuteGetSummaryScoresAsync " + download_desc_.lb_name_);
		
		var query = ParseObject.GetQuery(download_desc_.lb_name_);
		query = query.WhereContainedIn("userID", friends_);
		query = query.Include("userPtr");

		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> query_t = query.FindAsync();
		if(query_t == null)
		{
			StaticDbg.__LOG("Aborting download. Query == null");
			CancelDownload();
			yield break;
		}
		while(!query_t.IsCompleted)
			yield return null;
			

		yield return SingletonManager.CommunityManager.StartCoroutine(processSummaryData(query_t));
	}

	/// <summary>
	/// Fetches the rows whose userID equals download_desc_.userid_; a matching row ends up in
	/// user_score_.
	/// </summary>
	public IEnumerator				ExecuteGetUserScoreAsync()
	{
		times_tried_++;
		
		status_ = Status.FETCHING_USER_SCORE;

		StaticDbg.__LOG("ExecuteGetUserScoreAsync " + download_desc_.userid_ + " for " + download_desc_.lb_name_);
		
		var query = ParseObject.GetQuery(download_desc_.lb_name_);
		query = query.WhereEqualTo("userID", download_desc_.userid_);
		query = query.Include("userPtr");

		System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> query_t = query.FindAsync();
		if(query_t == null)
		{
			StaticDbg.__LOG("Aborting download. Query == null");
			CancelDownload();
			yield break;
		}
		
		while(!query_t.IsCompleted)
			yield return null;
			
		yield return SingletonManager.CommunityManager.StartCoroutine(processDownloadData(query_t));
	}

	/// <summary>
	/// Ranks user_score_ by querying the rows whose score is as good as or better than it, then
	/// counting or scanning them.
	/// </summary>
	public IEnumerator				ExecuteGetUserRankAsync(LeaderboardScore user_score)
	{
		times_tried_++;

		user_score_ = user_score;

		status_ = Status.FETCHING_USER_RANK;
		
		string field_criteria = download_desc_.field_to_sort_ + "Score";;

		StaticDbg.__LOG("ExecuteGetUserRankAsync " + download_desc_.lb_name_);

		// A rank needs a score to compare against; without one, the lookup fails at once.
		if(user_score_ == null)
		{
			status_ = Status.FAILED;
			yield break;
		}

		ParseQuery<ParseObject> query = null;
		
		// For example, on a lowest-best board with a user score of 50, rows scoring 40 and 50
		// match and 60 does not. Ties, including the user's own row when it is stored with this
		// score, are therefore counted.
		if(download_desc_.sort_lowest_best_)
		{
			query = ParseObject.GetQuery(download_desc_.lb_name_).WhereLessThanOrEqualTo(field_criteria, user_score_.Score);
		}
		else
		{ 
			query = ParseObject.GetQuery(download_desc_.lb_name_).WhereGreaterThanOrEqualTo(field_criteria, user_score_.Score);
		}

		// Ordering matters only for the scan path, where the limit of 100 keeps the best rows.
		if(download_desc_.sort_lowest_best_)
		{
			query = query.OrderBy(field_criteria);
		}
		else
		{
			query = query.OrderByDescending(field_criteria);
		}

		if(supports_parse_counting_)
		{
			System.Threading.Tasks.Task<int> query_t = query.CountAsync();
			if(query_t == null)
			{
				StaticDbg.__LOG("Aborting download. counting query == null");
				CancelDownload();
				yield break;
			}
			
			while(!query_t.IsCompleted)
				yield return null;
			
			userCountingFinished(query_t);
		}
		else
		{
			// The scan reads at most 100 rows; userRankLoadFinished extrapolates when the list is
			// full.
			max_entries_ = 100;
			query = query.Limit(max_entries_);

			System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> query_t = query.FindAsync();
			if(query_t == null)
			{
				StaticDbg.__LOG("Aborting download. Query == null");
				CancelDownload();
				yield break;
			}
			
			while(!query_t.IsCompleted)
				yield return null;
				
			userRankLoadFinished(query_t);
		}
	}

	// PRIVATE FUNCTIONS /////////////////////////////////////////////////////
	
	private IEnumerator				processDownloadData(System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> result)
	{
		// With retries left, the status stays at FETCHING, so the caller can see CanRetry true and
		// call Execute again. Otherwise the download is cancelled.
		if(result.IsFaulted) 
		{
			if(result.Exception != null && CanRetry())
			{
				StaticDbg.__LOG("Could not download scores. Limit reached. Ex: " + result.Exception.ToString());
			}
			else
			{
				StaticDbg.__LOG("Aborting download. Times tried = " + download_desc_.max_retries_);
				CancelDownload();
			}
			yield break;
		}
		
		lb_entries_		= -1;
		string metadata_link = String.Empty;

		if(result.Result != null)
		{
			// Becomes true once any row carries a server-side "rank" value.
			bool vague_ranking			= false;
			int temp_user_rank 			= -1;
			LeaderboardScore selected_score = null;

			// Pointer column to the ghost object for this score field.
			string metadata_key			= download_desc_.field_to_sort_ + "Ghost";
			string lb_score_field		= download_desc_.field_to_sort_ + "Score";

			int num_entries = 0;
			int rank = 0;

			// A negative value turns off ghost selection. With 0, the last row with a ghost wins.
			// A positive value keeps the first row with a ghost, then replaces it with any later
			// row scoring below the value. For example, with 100 and ghost rows scoring 120, 90
			// and 80, the row scoring 80 is selected.
			int metadata_comparer = download_desc_.score_compare_;
			foreach(var obj in result.Result)
			{
				// Incomplete rows are skipped and do not count toward num_entries or ranks.
				if(!obj.ContainsKey("userID") || !obj.ContainsKey("userPtr") || !obj.ContainsKey(lb_score_field))
				{
					continue;
				}

				var user = obj.Get<ParseObject>("userPtr");
				if(!user.ContainsKey("displayName"))
				{
					continue;
				}

				num_entries++;

				// Override server ranks since its selection for friend leaderboards excludes non-friends from their positions

				if(status_ != Status.FETCHING_FRIEND_SCORES && obj.ContainsKey("rank"))
				{
					vague_ranking = true;
					int temp_rank = obj.Get<int>("rank");
					if(temp_rank > 0)
					{
						rank = temp_rank > rank ? temp_rank : rank + 1;
					}
				}
				else
				{
					rank++;
				}

				// A rank is never below the row's 1-based position among accepted rows.
				if(rank < num_entries)
					rank = num_entries;

				string fb_id = user.ContainsKey("facebookID") ? user.Get<string>("facebookID") : string.Empty;

				LeaderboardScore new_score = new LeaderboardScore(obj.Get<string>("userID"), user.Get<string>("displayName"), rank, obj.Get<int>(lb_score_field), fb_id);

				if(obj.UpdatedAt.HasValue)
					new_score.UpdatedAt = obj.UpdatedAt.Value.ToUniversalTime();

				StaticDbg.__LOG("adding " + new_score.Username + " at rank " + rank + " with score " + new_score.Score);

				//Forcing always pick latest ghost
				if(metadata_comparer >= 0 && obj.ContainsKey(metadata_key))
				{
					if(metadata_comparer == 0 || metadata_link == String.Empty || new_score.Score < metadata_comparer)
					{
						metadata_link = obj.Get<ParseObject>(metadata_key).ObjectId;
						selected_score = new_score;
					}
				}

				// temp_user_rank is the user's 1-based position among accepted rows.
				if(new_score.UserID == download_desc_.userid_)
				{
					temp_user_rank = num_entries;
					user_score_ = new_score;
				}
				else
				{
					scores_.Add(new_score);
				}
			}

			lb_entries_ = num_entries;
			if(selected_score != null)
			{
				// Only the chosen entry gets the link, so fetchMetadata can match a single score.
				selected_score.MetadataLink = metadata_link;
			}

			// A page shorter than the limit holds every remaining row, so server ranks are
			// replaced by positions and the user's slot is skipped. For example, with the user in
			// position 3, scores_[0] and scores_[1] get ranks 1 and 2, and scores_[2] gets rank 4.
			if(max_entries_ > 0 && num_entries < max_entries_ && vague_ranking)
			{
				if(user_score_ != null)
					user_score_.Rank = temp_user_rank;
				for(int i=0; i < scores_.Count; ++i)
				{
					if(i < temp_user_rank - 1 || temp_user_rank < 0)
					{
						scores_[i].Rank = (i+1);
					}
					else
					{
						scores_[i].Rank = (i+2);
					}
				}
			}
		}

		StaticDbg.__LOG("downloadFinished with results " + scores_.Count);

		if(metadata_link != String.Empty)
		{
			StaticDbg.__LOG("Metadata id " + metadata_link);
		}

		if(user_score_ != null)
		{
			StaticDbg.__LOG("found user score " + user_score_.Username + " with score " + user_score_.Score + " and rank " + user_score_.Rank);
		}
		
		// Waits for the ghost data before setting SUCCEEDED.
		if(metadata_link != String.Empty)
		{
			yield return SingletonManager.CommunityManager.StartCoroutine(fetchMetadata(metadata_link));
		}
		
		status_ = Status.SUCCEEDED;
	}

	private IEnumerator				processSummaryData(System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> result)
	{
		if(result.IsFaulted) 
		{
			if(result.Exception != null && CanRetry())
			{
				StaticDbg.__LOG("Could not download scores. Limit reached. Ex: " + result.Exception.ToString());
			}
			else
			{
				StaticDbg.__LOG("Aborting download. Times tried = " + download_desc_.max_retries_);
				CancelDownload();
			}
			yield break;
		}
		
		if(result.Result != null)
		{
			// Scans all rows once per board id, reading the column "lb_<id>_Score".
			for(int i=0; i < download_desc_.lb_ids_.Count; ++i)
			{
				summary_friends_data_.Add(new List<LeaderboardScore>());
				// A null placeholder keeps summary_user_data_ index-aligned with
				// summary_friends_data_ when the user has no row for this board.
				summary_user_data_.Add(null);

				string lb_score_field = "lb_" + download_desc_.lb_ids_[i] + "_Score";

				foreach(var obj in result.Result)
				{
					if(!obj.ContainsKey("userID") || !obj.ContainsKey("userPtr") || !obj.ContainsKey(lb_score_field))
					{
						continue;
					}
					
					var user = obj.Get<ParseObject>("userPtr");
					if(!user.ContainsKey("displayName"))
					{
						continue;
					}
					
					string fb_id = user.ContainsKey("facebookID") ? user.Get<string>("facebookID") : string.Empty;

					LeaderboardScore new_score = new LeaderboardScore(obj.Get<string>("userID"), user.Get<string>("displayName"), -1, obj.Get<int>(lb_score_field), fb_id);

					if(obj.UpdatedAt.HasValue)
						new_score.UpdatedAt = obj.UpdatedAt.Value.ToUniversalTime();

					StaticDbg.__LOG("adding " + new_score.Username + " with score " + new_score.Score);

					if(new_score.UserID == download_desc_.userid_)
					{
						summary_user_data_[i] = new_score;
					}
					else
					{
						summary_friends_data_[i].Add(new_score);
					}
				}	
			}
		}

		// Sorts friends best first and slots the user in at the first friend they beat or tie with
		// an earlier UpdatedAt; friends from there on shift down by one. For example, on a
		// lowest-best board with friends at 40, 60, 80 and the user at 55, the ranks are 40→1,
		// user→2, 60→3, 80→4.
		for(int i=0; i < summary_friends_data_.Count; ++i)
		{
			if(download_desc_.sort_lowest_best_)
			{
				summary_friends_data_[i].Sort(SortByTime);
			}
			else
			{
				summary_friends_data_[i].Sort(SortByDistance);
			}

			int player_offset = 0;
			for(int j=0; j < summary_friends_data_[i].Count; ++j)
			{
				if(summary_friends_data_[i][j] != null)
				{
					if(summary_user_data_[i] != null && player_offset == 0)
					{
						if((download_desc_.sort_lowest_best_ && summary_user_data_[i].Score < summary_friends_data_[i][j].Score) ||
							(!download_desc_.sort_lowest_best_ && summary_user_data_[i].Score > summary_friends_data_[i][j].Score) ||
							(summary_user_data_[i].Score == summary_friends_data_[i][j].Score && summary_user_data_[i].UpdatedAt.Ticks < summary_friends_data_[i][j].UpdatedAt.Ticks))
						{
							summary_user_data_[i].Rank = j+1;
							player_offset = 1;
						}
					}

					summary_friends_data_[i][j].Rank = (j+1 + player_offset);
				}
			}

			// A user who beat nobody is ranked after every friend.
			if(summary_user_data_[i] != null && player_offset == 0)
			{
				summary_user_data_[i].Rank = summary_friends_data_[i].Count + 1;
			}
		}
		
		StaticDbg.__LOG("downloadFinished with results " + summary_friends_data_.Count + " " + summary_user_data_.Count);

		status_ = Status.SUCCEEDED;
	}

	/// <summary>
	/// Loads the ghost object with this id from the metadata_location_ class. An empty location
	/// skips the download.
	/// </summary>
	private IEnumerator				fetchMetadata(string metadata_link)
	{
		if(download_desc_.metadata_location_ == String.Empty)
		{
			yield break;
		}

		var query = ParseObject.GetQuery(download_desc_.metadata_location_);

		System.Threading.Tasks.Task<ParseObject> query_t = query.GetAsync(metadata_link);
		if(query_t == null)
		{
			StaticDbg.__LOG("Aborting download. metadata query == null");
			CancelDownload();
			yield break;
		}
		
		while(!query_t.IsCompleted)
			yield return null;
		
		if(query_t.IsFaulted) 
		{
			StaticDbg.__LOG("Failed to download metadata");
			CancelDownload();
			yield break;
		}

		ParseObject ghost = query_t.Result;

		if(ghost != null && ghost.ContainsKey("Data"))
		{
			// Stores the "Data" bytes on whichever entry was given this link, checking the user's
			// entry first.
			if(user_score_ != null && user_score_.MetadataLink == metadata_link)
			{
				user_score_.MetadataBuffer = ghost.Get<byte[]>("Data");
			}
			else
			{
				for(int i=0; i < scores_.Count; ++i)
				{
					if(scores_[i].MetadataLink == metadata_link)
					{
						scores_[i].MetadataBuffer = ghost.Get<byte[]>("Data");
						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Works out the user's rank from the scanned rows. list_entries counts every row, including
	/// skipped ones. Among other users' rows, it notes the most recently updated row's server rank
	/// and 0-based position. Rows tied with the user are split into those updated earlier
	/// (less_recent_ranked) and those updated at the same time or later (tied_counter).
	/// </summary>
	private void					userRankLoadFinished(System.Threading.Tasks.Task<System.Collections.Generic.IEnumerable<ParseObject>> result)
	{
		if(user_score_ == null)
		{
			status_ = Status.FAILED;
			return;
		}

		try
		{
			string lb_score_field		= download_desc_.field_to_sort_ + "Score";

			double top_date				= 0;
			int list_entries			= 0;
			int rank					= 0;
			int top_date_list_entry		= 0;
			int tied_counter			= 0;
			int less_recent_ranked		= 0;
			DateTime now				= DateTime.UtcNow;
			DateTime user_updated_at	= user_score_.UpdatedAt.ToUniversalTime();
			foreach(var obj in result.Result)
			{
				list_entries++;

				if(!obj.ContainsKey("rank") || !obj.ContainsKey("userID"))
				{
					continue;
				}

				if(user_score_.UserID == obj.Get<string>("userID"))
				{
					continue;
				}

				// A row without UpdatedAt is treated as updated now, giving a difference of 0
				// minutes.
				DateTime updated_at = (obj.UpdatedAt == null) ? now : obj.UpdatedAt.Value.ToUniversalTime();
				double diff = now.Subtract(updated_at).TotalMinutes;
				if(top_date == 0 || diff < top_date)
				{
					top_date = diff;
					rank = obj.Get<int>("rank");
					top_date_list_entry = (list_entries - 1);
				}

				int score = obj.Get<int>(lb_score_field);
				if(score == user_score_.Score)
				{
					if(user_updated_at.Subtract(updated_at).TotalSeconds > 0)
					{
						less_recent_ranked++;
					}
					else
					{
						tied_counter++;
					}
				}
			}

			// A short list is complete, so the rank is the row count minus the later-or-equal
			// ties. For example, 10 rows with 2 such ties give rank 8. A full list of 100 instead
			// uses the recent row's server rank, raised to at least 100, plus its position and the
			// earlier ties.
			if(list_entries < max_entries_)
			{
				user_score_.Rank = list_entries - tied_counter;
			}
			else
			{
				if(rank < max_entries_)
				{
					rank = max_entries_;
				}
				user_score_.Rank = rank + top_date_list_entry + less_recent_ranked;
			}

			status_ = Status.SUCCEEDED;
			StaticDbg.__LOG("found rank " + user_score_.Rank + " and score " + user_score_.Score);
		}
		catch(Exception ex)
		{
			status_ = Status.FAILED;
			StaticDbg.__LOG("Failed to evaluate user score. Exception: " + ex.ToString());
		}
	}

	private void					userCountingFinished(System.Threading.Tasks.Task<int> result)
	{
		if(user_score_ == null)
		{
			status_ = Status.FAILED;
			return;
		}

		if(result.IsFaulted) 
		{
			// Counting is turned off so a retried lookup uses the row scan. With retries left, the
			// status stays FETCHING_USER_RANK; otherwise it becomes FAILED.
			supports_parse_counting_ = false;
			if(result.Exception != null && CanRetry())
			{
				StaticDbg.__LOG("Could not count scores. Limit reached. Ex: " + result.Exception.ToString());
			}
			else
			{
				status_ = Status.FAILED;
				if(result.Exception != null)
				{
					StaticDbg.__LOG("Aborting download. Counting failed. Ex " + result.Exception.ToString());
				}
				else
				{
					StaticDbg.__LOG("Aborting download. Counting failed.");
				}
			}
			return;
		}

		// The count includes the user's own row when it is stored with this score, so the best
		// user gets 1.
		user_score_.Rank = result.Result;
		status_ = Status.SUCCEEDED;

		StaticDbg.__LOG("found rank " + user_score_.Rank + " and score " + user_score_.Score);
	}

	// PUBLIC STRUCTS & ENUMS ////////////////////////////////////////////////
	
	public class DownloadDescription
	{
		/// <summary>
		/// True orders ascending and compares with less-or-equal; false uses the reverse.
		/// </summary>
		public bool			sort_lowest_best_;
		public bool			load_userscore_;
		/// <summary>
		/// -1 turns off ghost selection; see processDownloadData for 0 and positive values.
		/// </summary>
		public int			score_compare_;
		public int			max_retries_;
		
		/// <summary>
		/// Parse class that is queried for every fetch.
		/// </summary>
		public string		lb_name_;
		/// <summary>
		/// Parse class holding ghost objects; an empty string skips metadata loading.
		/// </summary>
		public string		metadata_location_;
		public string		userid_;
		public string		entry_id_;
		/// <summary>
		/// Prefix for the "Score" and "Ghost" column names; the summary path uses lb_ids_ instead.
		/// </summary>
		public string		field_to_sort_;

		
		public List<int>	lb_ids_			= new List<int>();

		public DownloadDescription(int lb_id, string lb_name, string metadata_location, string user_id)
		{
			lb_ids_.Clear();
			lb_ids_.Add(lb_id);

			init(lb_name, metadata_location, user_id);
		}

		/// <summary>
		/// Stores the caller's list itself, so later changes to it are seen here.
		/// </summary>
		public DownloadDescription(List<int> lb_ids, string lb_name, string metadata_location, string user_id)
		{
			lb_ids_ = lb_ids;
			
			init(lb_name, metadata_location, user_id);
		}

		/// <summary>
		/// Defaults: lowest score best, no ghost selection, two tries.
		/// </summary>
		private void init(string lb_name, string metadata_location, string user_id)
		{
			lb_name_			= lb_name;
			metadata_location_	= metadata_location;
			userid_				= user_id;
			sort_lowest_best_	= true;
			load_userscore_		= false;
			entry_id_			= string.Empty;
			field_to_sort_		= string.Empty;
			score_compare_		= -1;
			max_retries_		= 2;
		}
	}
	
	//-----------------------------------------------------------------------//

	public enum			Status
	{
		NOT_STARTED,
		PENDING,
		
		FETCHING_GLOBAL_SCORES,
		FETCHING_FRIEND_SCORES,
		FETCHING_SUMMARY_SCORES,
		FETCHING_USER_SCORE,
		FETCHING_USER_RANK,

		/// <summary>
		/// Members from here on count as finished, so new in-progress states must be placed above
		/// this line.
		/// </summary>
		CANCELLED,
		SUCCEEDED,
		FAILED
	}
}
