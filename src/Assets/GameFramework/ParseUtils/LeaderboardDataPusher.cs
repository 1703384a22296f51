/*
 * Uploads a player's score, and optionally a metadata blob, to a Parse leaderboard class, but
 * skips the write when the stored score is already as good. A caller runs ExecuteUploadScoreAsync
 * as a coroutine; it resumes from current_state_, so a later call re-enters at the stage already
 * reached. The score is looked up first, by saved object id or by userID. proceedWithFetchedResult
 * then compares scores and collects objects, and checkExistingMetadata may resolve the linked
 * Ghost object. startUpload optionally computes a rank first and then saves everything. finish
 * writes the resulting object ids back into the save game. Slot 0 of objs_to_update_ is the score
 * row and slot 1 the metadata row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

/// Helper to upload replay and score data, obey data retention (only store relevant data for the player)
/// but also check if a new upload is desireable, because the old score is better than the new one (no score overwrite)
/// To upload for example a replay to parse first check if there is already an entry of a relevant score.
/// If that is the case, check if the new score is better than the old one.
/// If that is not the case finish. If yes, upload the metadata and then modify the score object.
/// Also the user leaderboard position is backtracked for a clients score, to see how good it was
/// compared to existing scores at the same time.
public class LeaderboardDataPusher
{
	/// <summary>
	/// Order matters: startUpload tests current_state_ &lt; USERSCORE_PENDING, so the values must
	/// stay ascending in pipeline order.
	/// </summary>
	public enum State
	{
		IDLE = 0,
		CANCELLED,
		CHECK_EXISTING_SCORE_PENDING,
		CHECK_EXISTING_METADATA_PENDING,
		USERSCORE_PENDING,
		USERSCORE_FINISHED,
		UPLOAD_METADATA_PENDING,
		UPLOAD_METADATA_FINISHED,
		UPLOAD_FINISHED
	}
	
	// sets all relevant upload params
	public class UploadDescription
	{
		/// <summary>
		/// Defaults treat lower scores as better and allow two attempts; strings start as
		/// string.Empty because the pusher tests them against string.Empty rather than null.
		/// </summary>
		public UploadDescription(int event_id)
		{
			sort_lowest_best_ = true;
			is_competition_ = false;
			
			score_ 					= -1;
			max_retries_ 			= 2;

			event_id_ 				= event_id;
			userid_ 				= string.Empty;
			entry_id_ 				= string.Empty;
			lb_name_ 				= string.Empty;
			metadata_location_ 		= string.Empty;
			upload_prefix_ 			= string.Empty;

			uploaded_metadata_ 		= null;
		}

		/// <summary>
		/// Competition uploads read the ids from CompetitionResult, others from the race result
		/// stored for event_id_, so a repeat upload can address the same Parse rows. A null
		/// savedata leaves every field unchanged.
		/// </summary>
		public void SetPlayerData(bool is_competition, SaveGame savedata)
		{
			if (savedata == null)
				return;

			userid_ = savedata.CommunityID;

			is_competition_ = is_competition;
			RaceResult raceresult = is_competition_ ? savedata.CompetitionResult.Result : savedata.GetRaceResult(event_id_);
			entry_id_ = raceresult.upload_id_;
			ghost_id_ = raceresult.ghost_id_;
		}

		public bool sort_lowest_best_;
		public bool is_competition_;

		public int score_;
		public int event_id_;
		/// <summary>
		/// Caps times_tried_ in CanRetry.
		/// </summary>
		public int max_retries_;

		public string lb_name_;
		/// <summary>
		/// Parse class name used when creating or referencing the metadata object.
		/// </summary>
		public string metadata_location_;

		public string userid_;
		public string entry_id_;
		public string ghost_id_;
		/// <summary>
		/// Prepended to the "Score" and "Ghost" column names, so that several score sets can live
		/// in one row.
		/// </summary>
		public string upload_prefix_;

		/// <summary>
		/// When null, no Ghost object is fetched, created or saved.
		/// </summary>
		public byte[] uploaded_metadata_;
	}

	// internal data
	private UploadDescription upload_data_;
	/// <summary>
	/// When true, a rank is computed before saving and written to the "rank" column; a skipped
	/// upload also reports the stored score and rank.
	/// </summary>
	private bool get_userrank_;

	private State	current_state_;
	private bool	success_;
	private bool	pending_userrank_request_;
	/// <summary>
	/// Incremented once per ExecuteUploadScoreAsync call.
	/// </summary>
	private int		times_tried_;
	private int		userrank_ = -1;
	private int		userscore_ = -1;
	private float	retry_time_;
	private ParseOperationMode parse_mode_;
	private bool supports_parse_counting_;

	/// <summary>
	/// Slot 0 is the score row and slot 1 the metadata row; either may hold null until startUpload
	/// creates it.
	/// </summary>
	private List<ParseObject>	objs_to_update_ = new List<ParseObject>();
	/// <summary>
	/// Set only when the fetched row holds a score; its UpdatedAt is the reference time for
	/// tie-breaking in userScoreLoadFinished.
	/// </summary>
	private ParseObject			user_obj_;

	/// <summary>
	/// Page size of the rank query when counting is unsupported.
	/// </summary>
	private int max_entries_ = -1;
	
	public LeaderboardDataPusher(UploadDescription upload_data, bool get_userrank)
	{
		upload_data_ 		= upload_data;
		get_userrank_		= get_userrank;
		current_state_ = State.IDLE;

		// Without a GameConfig, parse_mode_ and supports_parse_counting_ keep their default
		// values.
		if (SingletonManager.GameConfig != null)
		{
			parse_mode_ = SingletonManager.GameConfig.parse_mode_;
			supports_parse_counting_ = SingletonManager.GameConfig.supports_parse_counting_;
		}
	}

	#region External Interface
	
	public State	CurrentState		{ get { return current_state_; } }
	public bool		Success				{ get { return success_; } }
	public int		UserRank			{ get { return userrank_; } }
	public int		UserScore			{ get { return userscore_; } }
	public bool		PendingUserRankRequest			{ get { return pending_userrank_request_; } }
	public bool		HasStarted			{ get { return current_state_ != State.IDLE; } }
	public bool		Finished			{ get { return (current_state_ == State.UPLOAD_FINISHED); } }
	public bool		Succeeded			{ get { return Finished && success_; } }
	public bool		Failed				{ get { return Finished && !success_; } }
	public bool		Canceled			{ get { return current_state_ == State.CANCELLED; } }

	/// <summary>
	/// IDLE or a pending score check restarts from the score lookup. A pending metadata check
	/// resumes with the first collected object, and a pending upload re-runs the save. Any other
	/// state does nothing.
	/// </summary>
	public IEnumerator ExecuteUploadScoreAsync()
	{
		times_tried_ += 1;
		StaticDbg.__LOG("ExecuteUploadScoreAsync " + times_tried_);

		if (current_state_ == State.IDLE || current_state_ == State.CHECK_EXISTING_SCORE_PENDING)
			yield return SingletonManager.CommunityManager.StartCoroutine(checkExistingScore());
		else if (current_state_ == State.CHECK_EXISTING_METADATA_PENDING && objs_to_update_.Count > 0)
			yield return SingletonManager.CommunityManager.StartCoroutine(checkExistingMetadata(objs_to_update_[0]));
		else if (current_state_ == State.UPLOAD_METADATA_PENDING)
			yield return SingletonManager.CommunityManager.StartCoroutine(startUpload());
	}

	/// <summary>
	/// CANCELLED is not UPLOAD_FINISHED, so Succeeded and Failed both stay false after a cancel;
	/// pending fetch callbacks and uploadFinished return early on this state.
	/// </summary>
	public void CancelUpload()
	{
		current_state_ = State.CANCELLED;
	}

	/// <summary>
	/// Example: with max_retries_ 2, after the second ExecuteUploadScoreAsync call times_tried_ is
	/// 2 and this returns false.
	/// </summary>
	public bool CanRetry()
	{
		return (HasStarted && !Finished && times_tried_ < upload_data_.max_retries_);
	}
	
	#endregion

	/// <summary>
	/// A known entry_id_ addresses the row directly: standard mode fetches it, while other modes
	/// build an unfetched reference. Without an id, rows are searched by userID and the first
	/// non-null one is used. A null task cancels the upload.
	/// </summary>
	private IEnumerator checkExistingScore()
	{
		current_state_ = State.CHECK_EXISTING_SCORE_PENDING;

		ParseQuery<ParseObject> query = null;
		if (upload_data_.entry_id_ != string.Empty)
		{
			// we already have a score. just check it
			if (parse_mode_ == ParseOperationMode.STANDARD_MODE)
			{
				query = ParseObject.GetQuery(upload_data_.lb_name_);

				var query_t = query.GetAsync(upload_data_.entry_id_);
				if (query_t == null)
				{
					StaticDbg.__LOG("Aborting upload. existing object query == null");
					CancelUpload();
					yield break;
				}

				while (!query_t.IsCompleted)
					yield return null;

				yield return SingletonManager.CommunityManager.StartCoroutine(fetchedExistingObject(query_t));
			}
			else
			{
				var existing_score = ParseObject.CreateWithoutData(upload_data_.lb_name_, upload_data_.entry_id_);
	
				// The null Ghost key makes proceedWithFetchedResult route into
				// checkExistingMetadata, which in this mode can reuse the saved ghost id without a
				// fetch.
				string ghost_key = upload_data_.upload_prefix_ + "Ghost";
				if (!existing_score.ContainsKey(ghost_key))
					existing_score.Add(ghost_key, null);
				
				yield return SingletonManager.CommunityManager.StartCoroutine(proceedWithFetchedResult(existing_score));
			}
		}
		else
		{
			// search for the user and use his last record
			query = ParseObject.GetQuery(upload_data_.lb_name_).WhereEqualTo("userID", upload_data_.userid_);
			
			var query_t = query.FindAsync();
			if (query_t == null)
			{
				StaticDbg.__LOG("Aborting upload. existing user query == null");
				CancelUpload();
				yield break;
			}

			while (!query_t.IsCompleted)
				yield return null;

			yield return SingletonManager.CommunityManager.StartCoroutine(searchedExistingUser(query_t));
		}
	}

	/// <summary>
	/// Standard mode, or a missing ghost id, reads the Ghost pointer from the row and fetches it if
	/// needed; a row without a pointer passes null on, so startUpload creates a new metadata
	/// object. Otherwise an unfetched reference is built from metadata_location_ and ghost_id_.
	/// </summary>
	private IEnumerator checkExistingMetadata(ParseObject obj)
	{
		current_state_ = State.CHECK_EXISTING_METADATA_PENDING;

		if (upload_data_.ghost_id_ == string.Empty || parse_mode_ == ParseOperationMode.STANDARD_MODE)
		{
			var ghost = obj.Get<ParseObject>(upload_data_.upload_prefix_ + "Ghost");
			if (ghost == null)
			{
				yield return SingletonManager.CommunityManager.StartCoroutine(proceedWithFetchedResult(null));
				yield break;
			}
			var query_t = ghost.FetchIfNeededAsync();
			if (query_t == null)
			{
				StaticDbg.__LOG("Aborting upload. metadata query == null");
				CancelUpload();
				yield break;
			}
			
			while (!query_t.IsCompleted)
				yield return null;
			
			yield return SingletonManager.CommunityManager.StartCoroutine(fetchedExistingObject(query_t));
		} 
		else
		{
			var existing_ghost = ParseObject.CreateWithoutData(upload_data_.metadata_location_, upload_data_.ghost_id_);
			yield return SingletonManager.CommunityManager.StartCoroutine(proceedWithFetchedResult(existing_ghost));
		}
	}

	private IEnumerator fetchedExistingObject(Task<ParseObject> result)
	{
		if (current_state_ == State.CANCELLED)
			yield break;

		StaticDbg.__LOG("fetchedExistingObject " + !result.IsFaulted);

		if (result.IsFaulted)
		{
			StaticDbg.__LOG("Could not fetch existing object. Limit reached");
			// Clearing the id makes a retry from CHECK_EXISTING_SCORE_PENDING fall back to the
			// userID search.
			upload_data_.entry_id_ = string.Empty;
			yield break;
		}
		
		yield return SingletonManager.CommunityManager.StartCoroutine(proceedWithFetchedResult(result.Result));

		yield break;
	}

	private IEnumerator searchedExistingUser(Task<IEnumerable<ParseObject>> result)
	{
		if (current_state_ == State.CANCELLED)
			yield break;

		StaticDbg.__LOG("searchedExistingUser " + !result.IsFaulted);

		if (result.IsFaulted)
		{
			StaticDbg.__LOG("Could not find existing user. Limit reached");
			// State stays pending, so a later ExecuteUploadScoreAsync repeats the search.
			yield break;
		}

		ParseObject found_obj = null;
		var results = result.Result;
		foreach (var obj in results)
			if (obj != null)
		{
			found_obj = obj;
			break;
		}
		
		yield return SingletonManager.CommunityManager.StartCoroutine(proceedWithFetchedResult(found_obj));
		
		yield break;
	}

	/// <summary>
	/// Only standard mode compares scores. Example with lowest-best: stored 50 and new 55 gives 50
	/// &lt;= 55, so the pipeline finishes successfully without writing; stored 50 and new 45
	/// continues to the upload. Equal scores are skipped as well.
	/// </summary>
	private IEnumerator proceedWithFetchedResult(ParseObject fetched_obj)
	{
		StaticDbg.__LOG("proceedWithFetchedResult " + current_state_);
		// check if the score is worth uploading or leave everything as it is
		if (fetched_obj != null && fetched_obj.ContainsKey(upload_data_.upload_prefix_ + "Score"))
		{
			user_obj_ = fetched_obj;
			int score = user_obj_.Get<int>(upload_data_.upload_prefix_ + "Score");

			if (parse_mode_ == ParseOperationMode.STANDARD_MODE)
			{
				// abort here if no competitive score
				if ((upload_data_.sort_lowest_best_ && score <= upload_data_.score_)
				    || (!upload_data_.sort_lowest_best_ && score >= upload_data_.score_))
				{
					current_state_ = State.UPLOAD_METADATA_FINISHED;
					finish(true);

					if (get_userrank_)
					{
						userscore_ = score;
						if (user_obj_.ContainsKey("rank"))
							userrank_ = user_obj_.Get<int>("rank");
					}
					yield break;
				}
			}
		}
		
		// Null is appended too, which keeps the slot layout: the call from the score check fills
		// slot 0, and the call from the metadata check fills slot 1.
		objs_to_update_.Add(fetched_obj);

		// From the score check, the Ghost object is resolved only when metadata is being uploaded
		// and the row already links one; otherwise the save starts directly.
		if (current_state_ == State.CHECK_EXISTING_SCORE_PENDING)
		{
			if (upload_data_.uploaded_metadata_ != null 
			    && fetched_obj != null 
			    && fetched_obj.ContainsKey(upload_data_.upload_prefix_ + "Ghost"))
			{
				StaticDbg.__LOG("Fetching Ghost");
				yield return SingletonManager.CommunityManager.StartCoroutine(checkExistingMetadata(fetched_obj));
			}
			else
			{
				yield return SingletonManager.CommunityManager.StartCoroutine(startUpload());
			}
		}
		else if (current_state_ == State.CHECK_EXISTING_METADATA_PENDING)
		{
			yield return SingletonManager.CommunityManager.StartCoroutine(startUpload());
		}
	}
	
	private IEnumerator startUpload()
	{
		// delay until we've downloaded the user ranking (only once)
		if (get_userrank_ && current_state_ < State.USERSCORE_PENDING)
		{
			yield return SingletonManager.CommunityManager.StartCoroutine(RequestUserRank());
		}

		StaticDbg.__LOG("startUpload " + upload_data_.lb_name_);

		current_state_ = State.UPLOAD_METADATA_PENDING;

		// No existing row was found, so a fresh row in the leaderboard class is created.
		if (objs_to_update_[0] == null)
		{
			objs_to_update_[0] = new ParseObject(upload_data_.lb_name_);
		}
		
		objs_to_update_[0]["userID"]	= upload_data_.userid_;
		objs_to_update_[0]["userPtr"]	= ParseUser.CurrentUser;
		// The rank is written only when one was computed; the initial -1 is never stored.
		if (userrank_ > 0)
			objs_to_update_[0]["rank"]		= userrank_;
		objs_to_update_[0][upload_data_.upload_prefix_ + "Score"]	= upload_data_.score_;

		// A missing metadata object is created and linked from the row's Ghost key. An existing
		// one is linked only if the row lacks a non-null link. Its Data field is overwritten in
		// both cases.
		if (upload_data_.uploaded_metadata_ != null)
		{
			string ghost_key = upload_data_.upload_prefix_ + "Ghost";
			if (objs_to_update_.Count < 2 || objs_to_update_[1] == null)
			{
				if (objs_to_update_.Count < 2)
				{
					objs_to_update_.Add(new ParseObject(upload_data_.metadata_location_));
				}
				else
				{
					objs_to_update_[1] = new ParseObject(upload_data_.metadata_location_);
				}

				objs_to_update_[0][ghost_key] = objs_to_update_[1];
			}
			else if (!objs_to_update_[0].ContainsKey(ghost_key)
				 	 || objs_to_update_[0][ghost_key] == null)
			{
				objs_to_update_[0][ghost_key] = objs_to_update_[1];
			}
			objs_to_update_[1]["Data"]						= upload_data_.uploaded_metadata_;
		}

		// Both objects are saved in one call; completion is polled once per frame.
		var save_t = ParseObject.SaveAllAsync(objs_to_update_);
		if (save_t == null)
		{
			StaticDbg.__LOG("Aborting upload. save == null");
			CancelUpload();
			yield break;
		}

		while (!save_t.IsCompleted)
			yield return null;

		uploadFinished(save_t);

		yield break;
	}

	/// <summary>
	/// On a fault with attempts left, the state stays UPLOAD_METADATA_PENDING, so the next
	/// ExecuteUploadScoreAsync re-runs the save; otherwise the upload is cancelled.
	/// </summary>
	private void uploadFinished(Task result)
	{
		if (current_state_ == State.CANCELLED)
			return;

		StaticDbg.__LOG("uploadFinished");

		if (result.IsFaulted)
		{
			// possibly retry upload? return and label task as "error"
			if (result.Exception != null && CanRetry())
			{
				StaticDbg.__LOG("Score did not submit. Limit reached. Ex: " + result.Exception.ToString());
			}
			else
			{
				StaticDbg.__LOG("Aborting download. Times tried = " + upload_data_.max_retries_);
				CancelUpload();
			}
			
			return;
		}

		StaticDbg.__LOG("Score submitted successfully!");
		current_state_ = State.UPLOAD_METADATA_FINISHED;
		finish(true);
	}
	
	/// <summary>
	/// Selects rows whose score is equal to or better than the new score, best first. With
	/// counting, the rank is the count plus one, for example 7 such rows give rank 8. Without
	/// counting, up to max_entries_ rows are fetched and evaluated by userScoreLoadFinished. An
	/// empty lb_name_ returns without changing the state.
	/// </summary>
	public IEnumerator RequestUserRank()
	{
		// no leaderboard => no searching
		if (upload_data_.lb_name_ == string.Empty)
			yield break;

		current_state_ = State.USERSCORE_PENDING;
		
		// search for scores in range that are smaller
		ParseQuery<ParseObject> query = null;
		if (upload_data_.sort_lowest_best_)
		{
			query = ParseObject.GetQuery(upload_data_.lb_name_)
				.WhereLessThanOrEqualTo(upload_data_.upload_prefix_ + "Score", upload_data_.score_);
		}
		else
		{
			query = ParseObject.GetQuery(upload_data_.lb_name_)
				.WhereGreaterThanOrEqualTo(upload_data_.upload_prefix_ + "Score", upload_data_.score_);
		}
		
		// sort descending and get the first one
		if (upload_data_.sort_lowest_best_)
		{
			query = query.OrderBy(upload_data_.upload_prefix_ + "Score");
		}
		else
		{
			query = query.OrderByDescending(upload_data_.upload_prefix_ + "Score");
		}

		if (supports_parse_counting_)
		{
			var query_t2 = query.CountAsync();
			if (query_t2 == null)
			{
				StaticDbg.__LOG("Aborting upload. counting query == null");
				CancelUpload();
				yield break;
			}
			
			while (!query_t2.IsCompleted)
				yield return null;
			
			userCountingFinished(query_t2);
		} 
		else
		{
			// parse has no val counting        
			max_entries_ = 100;
			query = query.Limit(max_entries_);
			var query_t = query.FindAsync();
			if (query_t == null)
			{
				StaticDbg.__LOG("Aborting upload. userrank query == null");
				CancelUpload();
				yield break;
			}
			
			while (!query_t.IsCompleted)
				yield return null;

			userScoreLoadFinished(query_t);
		}

		yield break;
	}

	/// <summary>
	/// Below 100 rows, every equal-or-better row is visible, so rank = rows - newer ties + 1. For
	/// example, 40 rows with 3 equal-score rows updated no earlier than the user's row give 38. At
	/// 100 rows, the rank stored on the most recently updated other row is used instead, raised to
	/// at least 100, plus that row's list index and the older ties.
	/// </summary>
	private void userScoreLoadFinished(Task<IEnumerable<ParseObject>> result)
	{
		current_state_ = State.USERSCORE_FINISHED;
		
		try
		{
			double smallest_delay = 0;
			int total_num_scores = 0;
			int out_of_range_rank = 0;
			int num_same_index = 0;

			int num_same_newer = 0;
			int num_same_older = 0;

			int raceresult_score = upload_data_.score_;
			// A stored score already reported when the upload was skipped is kept; otherwise the
			// new score is reported.
			if (userscore_ > 0)
			{
				if ((upload_data_.sort_lowest_best_ && userscore_ < upload_data_.score_)
				    || (!upload_data_.sort_lowest_best_ && userscore_ > upload_data_.score_))
				{
					raceresult_score = userscore_;
				}
			} 
			else
			{
				userscore_ = raceresult_score;
			}

			// if the UpdatedAt value is not set, the time is set to now
			System.DateTime cur_time = System.DateTime.UtcNow;
			
			// the time of the users object
			System.DateTime obj_updated = cur_time;
			// Falls back to the current time when there is no existing row, or when it has no
			// UpdatedAt.
			if (user_obj_ != null)
			{
				if (user_obj_.UpdatedAt.HasValue)
				{
					obj_updated = user_obj_.UpdatedAt.Value;
					obj_updated = obj_updated.ToUniversalTime();
				}
			}
			
			var query_results = result.Result;
			foreach (var user_res in query_results)
			{
				++total_num_scores;

				// Skipped rows still count in total_num_scores but not in ties or the nearest-rank
				// pick.
				if (!user_res.ContainsKey("rank") || !user_res.ContainsKey("userID"))
					continue;

				// exclude the upload user because we want the closest time to any other score
				if (upload_data_.userid_ == user_res.Get<string>("userID"))
					continue;

				// if an entry does not have an updated time (noone will have entered a competition)      
				// we set it to the current date (means delay = 0)
				System.DateTime item_updated = user_res.UpdatedAt.HasValue ? user_res.UpdatedAt.Value.ToUniversalTime() : cur_time;

				// calculate the time difference in minutes
				double cur_delay = cur_time.Subtract(item_updated).TotalMinutes;

				// is the first score closer in time than the previous one?
				if (smallest_delay == 0 || cur_delay < smallest_delay)
				{
					smallest_delay = cur_delay;
					out_of_range_rank = user_res.Get<int>("rank");
					num_same_index = total_num_scores - 1;
				}

				// if the score is the same we compare the time
				int user_res_score = user_res.Get<int>(upload_data_.upload_prefix_ + "Score");
				if (user_res_score == upload_data_.score_)
				{
					// if the item was put online earlier then it will count as more worthy
					double time_diff = obj_updated.Subtract(item_updated).TotalSeconds;
					// A positive difference means the other row was updated before the user's row,
					// so it counts as an older tie.
					if (time_diff > 0)
					{
						++num_same_older;
					}
					else
					{
						++num_same_newer;
					}
				}
			}

			if (total_num_scores < 100)
			{
				StaticDbg.__LOG("num_entries " + total_num_scores + " num_same_newer " + num_same_newer);
				userrank_ = total_num_scores - num_same_newer + 1;
			}
			else
			{
				if (out_of_range_rank < 100)
				{
					out_of_range_rank = 100;
				}
				userrank_ = out_of_range_rank + num_same_index + num_same_older;
			}
		}
		catch (System.Exception ex)
		{
			StaticDbg.__LOG("Failed to evaluate user score. Exception: " + ex.ToString());
		}
		
		StaticDbg.__LOG("found rank " + userrank_ + " and score " + userscore_);
	}

	/// <summary>
	/// Sets USERSCORE_FINISHED before checking the result. A fault with attempts left turns
	/// counting off for this instance; otherwise it calls CancelUpload. In both fault cases
	/// userrank_ is not changed.
	/// </summary>
	private void userCountingFinished(Task<int> result)
	{
		current_state_ = State.USERSCORE_FINISHED;
		
		if (result.IsFaulted)
		{
			// possibly retry upload? return and label task as "error"
			if (result.Exception != null && CanRetry())
			{
				// retry
				supports_parse_counting_ = false;
				StaticDbg.__LOG("Aborting upload. counting failed. Ex " + result.Exception.ToString());
			}
			else
			{
				CancelUpload();
				if (result.Exception != null)
				{
					StaticDbg.__LOG("Aborting upload. counting failed. Ex " + result.Exception.ToString());
				}
				else
				{
					StaticDbg.__LOG("Aborting upload. counting failed.");
				}
			}
			
			return;
		}
		
		int raceresult_score = upload_data_.score_;
		if (userscore_ > 0)
		{
			if ((upload_data_.sort_lowest_best_ && userscore_ < upload_data_.score_)
			    || (!upload_data_.sort_lowest_best_ && userscore_ > upload_data_.score_))
			{
				raceresult_score = userscore_;
			}
		} 
		else
		{
			userscore_ = raceresult_score;
		}
		
		// The counted rows score equal to or better than the new score, so the new entry ranks
		// just behind them.
		userrank_ = result.Result + 1;

		StaticDbg.__LOG("found rank " + userrank_ + " and score " + userscore_);
	}

	/// <summary>
	/// Runs its body only once, because a second call sees UPLOAD_FINISHED. On success it stores
	/// the row id, and the metadata id or string.Empty, in the save game so that the next upload
	/// can address these rows directly, then persists the save data.
	/// </summary>
	private void finish(bool success)
	{
		if (current_state_ == State.UPLOAD_FINISHED)
			return;

		StaticDbg.__LOG("finished upload " + success);

		current_state_ = State.UPLOAD_FINISHED;
		success_ = success;

		if (success_ && objs_to_update_.Count > 0 && objs_to_update_[0] != null)
		{
			var object_id = objs_to_update_[0].ObjectId;
			var data_file_id = (objs_to_update_.Count > 1 && objs_to_update_[1] != null) 
				? objs_to_update_[1].ObjectId : string.Empty;
			StaticDbg.__LOG("Saved object ids " + object_id + " " + data_file_id);
			if (upload_data_.is_competition_)
				SingletonManager.SaveGame.SetCompetitionResultUploadID(object_id, data_file_id);
			else
				SingletonManager.SaveGame.SetRaceResultUploadID(upload_data_.event_id_, object_id, data_file_id);
			ComponentSingleton<ManagedSaveData>.Instance.Save();
		}
	}
}
