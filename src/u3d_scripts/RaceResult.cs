/*
 * Holds the best rank, lap and overall value for one race, plus upload and ghost ids. It offers
 * two rules for merging in a new result, and versioned binary IO. A best_rank_ of zero or less
 * means no result yet, so either merge copies the incoming id, rank, lap and overall unchanged.
 */
using System.IO;

public class RaceResult
{
	public int race_id_;
	public int best_rank_ = -1;
	public float best_lap_;
	public float best_overall_;
	public string upload_id_ = string.Empty;
	public string ghost_id_ = string.Empty;
	public RaceResult ()
	{
	}
	
	/// <summary>
	/// The upload and ghost ids are not touched here, so neither merge copies them.
	/// </summary>
	public void SetResult(int id, int rank, float lap, float overall)
	{
		race_id_ 			= id;
		best_rank_ 			= rank;
		best_lap_			= lap;
		best_overall_		= overall;
	}
	
	/// <summary>
	/// Example with bigger_is_better false: stored rank 3, lap 40, overall 120 merged with rank 5,
	/// lap 38, overall 125 gives rank 3, lap 38, overall 120. The race id is kept.
	/// </summary>
	public void SetImprovedResult(RaceResult result, bool bigger_is_better)
	{
		if (best_rank_ <= 0)
		{
			SetResult(result.race_id_, result.best_rank_, result.best_lap_, result.best_overall_);
		}
		else
		{
			best_rank_ 			= result.best_rank_ < best_rank_ ? result.best_rank_ : best_rank_;
			best_lap_			= result.best_lap_ < best_lap_ ? result.best_lap_ : best_lap_;
			if (bigger_is_better)
			{
				best_overall_ 		= result.best_overall_ > best_overall_ ? result.best_overall_ : best_overall_;
			}
			else
			{
				best_overall_ 		= result.best_overall_ < best_overall_ ? result.best_overall_ : best_overall_;
			}
		}
	}
	
	// this is a force merge, if you dont beat it, will set to result anyhow
	public void SetResultAndForceRanking(RaceResult result)
	{
		if (best_rank_ <= 0)
		{
			SetResult(result.race_id_, result.best_rank_, result.best_lap_, result.best_overall_);
		}
		else
		{
			// Rank always takes the incoming value, even if worse. Lap and overall keep the
			// smaller value, with no direction flag.
			best_rank_ 			= result.best_rank_;
			best_lap_			= result.best_lap_ < best_lap_ ? result.best_lap_ : best_lap_;
			best_overall_		= result.best_overall_ < best_overall_ ? result.best_overall_ : best_overall_;
		}
	}
	
	public void Reset()
	{
		race_id_ 			= 0;
		best_rank_ 			= -1;
		best_lap_			= 0;
		best_overall_		= 0;
	}
	
	public void Read(BinaryReader reader, int version)
	{
		race_id_ 			= reader.ReadInt32();
		best_rank_ 			= reader.ReadInt32();
		best_lap_			= reader.ReadSingle();
		best_overall_		= reader.ReadSingle();
		// Gated like CompetitionResult; older saves leave both ids as empty strings.
		if (version > SaveGame.v1_5_VERSION)
		{
			upload_id_ = reader.ReadString();
		}
		if (version > SaveGame.v1_8_VERSION)
		{
			ghost_id_ = reader.ReadString();
		}
	}
	
	public void Write(BinaryWriter writer)
	{
		writer.Write(race_id_);
		writer.Write(best_rank_);
		writer.Write(best_lap_);
		writer.Write(best_overall_);
		if (SaveGame.CURRENT_VERSION > SaveGame.v1_5_VERSION)
		{
			writer.Write(upload_id_);
		}
		if (SaveGame.CURRENT_VERSION > SaveGame.v1_8_VERSION)
		{
			writer.Write(ghost_id_);
		}
	}
}
