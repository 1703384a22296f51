/*
 * Runs downloads as coroutines the caller steps each frame. One collects every challenge where the
 * player is challenger or challengee, and the other fetches the "Ghost" object of one challenge
 * into its upload description. Both share the status and the try counter, so a failed attempt
 * leaves a fetching status while retries remain and the caller can run the same method again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse;

/// Helper to download the challenges of a player and the ghost data of a challenge
public class ChallengeDataLoader
{
	public enum Status
	{
		NOT_STARTED,
		FETCHING_CHALLENGES,
		FETCHING_METADATA,

		CANCELLED,
		SUCCEEDED,
		FAILED
	}

	public List<ChallengeDescription>	challenges_			= new List<ChallengeDescription>();

	private ChallengeDownloadDescription	download_desc_;
	private Status						status_;
	private int							times_tried_;

	public ChallengeDataLoader(ChallengeDownloadDescription download_desc)
	{
		download_desc_	= download_desc;
		status_			= Status.NOT_STARTED;
	}

	public bool		HasStarted		{ get { return status_ != Status.NOT_STARTED; } }

	/// <summary>
	/// The terminal states are the last three enum values; reordering the enum changes this test.
	/// </summary>
	public bool		Finished		{ get { return status_ >= Status.CANCELLED; } }

	public void CancelDownload()
	{
		status_ = Status.CANCELLED;
	}

	public bool CanRetry()
	{
		return HasStarted && !Finished && times_tried_ < download_desc_.max_retries_;
	}

	public IEnumerator ExecuteDownloadChallengesAsync()
	{
		// Clearing first means a second run replaces the list instead of appending to it.
		challenges_.Clear();
		times_tried_++;

		status_ = Status.FETCHING_CHALLENGES;

		StaticDbg.__LOG("ExecuteDownloadChallengesAsync " + download_desc_.userid_);

		// the player is either the challenger or the challengee
		Task<IEnumerable<ParseObject>> challenger_t = ParseObject.GetQuery("Challenges")
			.WhereEqualTo("challenger", download_desc_.userid_).FindAsync();
		Task<IEnumerable<ParseObject>> challengee_t = ParseObject.GetQuery("Challenges")
			.WhereEqualTo("challengee", download_desc_.userid_).FindAsync();
		if (challenger_t == null || challengee_t == null)
		{
			StaticDbg.__LOG("Aborting download. Query == null");
			CancelDownload();
			yield break;
		}

		// The two queries run at once; the coroutine yields a frame until both are done.
		while (!challenger_t.IsCompleted || !challengee_t.IsCompleted)
			yield return null;

		if (challenger_t.IsFaulted || challengee_t.IsFaulted)
		{
			downloadFailed(challenger_t.IsFaulted ? challenger_t.Exception : challengee_t.Exception);
			yield break;
		}

		List<string> challenge_ids = new List<string>();
		foreach (IEnumerable<ParseObject> results in new IEnumerable<ParseObject>[] { challenger_t.Result, challengee_t.Result })
		{
			foreach (ParseObject obj in results)
			{
				// A challenge a player sent to himself comes back from both queries and is kept
				// once, by ObjectId.
				if (obj == null || challenge_ids.Contains(obj.ObjectId))
					continue;

				challenge_ids.Add(obj.ObjectId);
				challenges_.Add(new ChallengeDescription(obj, download_desc_.userid_));
			}
		}

		StaticDbg.__LOG("downloadFinished with challenges " + challenges_.Count);

		status_ = Status.SUCCEEDED;
	}

	// fetches the ghost of the challenge to answer
	public IEnumerator ExecuteDownloadChallengeMetadataAsync(ChallengeUploadDescription challenge_desc)
	{
		times_tried_++;

		status_ = Status.FETCHING_METADATA;

		StaticDbg.__LOG("ExecuteDownloadChallengeMetadataAsync " + download_desc_.userid_);

		ParseObject challenge = challenge_desc.challenge_obj_;
		if (challenge == null || !challenge.ContainsKey("Ghost") || challenge["Ghost"] == null)
		{
			StaticDbg.__LOG("Challenge has no metadata");
			// FAILED is terminal, so a challenge without a ghost allows no retry.
			status_ = Status.FAILED;
			yield break;
		}

		Task<ParseObject> fetch_t = challenge.Get<ParseObject>("Ghost").FetchIfNeededAsync();
		if (fetch_t == null)
		{
			StaticDbg.__LOG("Aborting download. metadata query == null");
			CancelDownload();
			yield break;
		}

		while (!fetch_t.IsCompleted)
			yield return null;

		if (fetch_t.IsFaulted)
		{
			downloadFailed(fetch_t.Exception);
			yield break;
		}

		challenge_desc.metadata_obj_ = fetch_t.Result;

		status_ = Status.SUCCEEDED;
	}

	private void downloadFailed(Exception ex)
	{
		// With max_retries_ 2, the first failure keeps the fetching status and the second cancels;
		// a null exception also cancels.
		if (ex != null && CanRetry())
		{
			StaticDbg.__LOG("Could not download challenges. Limit reached. Ex: " + ex.ToString());
		}
		else
		{
			StaticDbg.__LOG("Aborting download. Times tried = " + download_desc_.max_retries_);
			CancelDownload();
		}
	}
}
