/*
 * Holds the player's state in one leaderboard competition. StartNewCompetition copies the prize
 * and identity fields from a CompetitionEvent and resets progress. The class also keeps the reward
 * and credential flags, a play count and the best RaceResult. Read and Write use one fixed field
 * order and end with the RaceResult record. The UTC flag, the play count and the leaderboard name
 * are included only when the save version is above the matching SaveGame constant. Read must be
 * given the version the data was written with.
 */
using System;
using System.IO;
using UnityEngine;

public class CompetitionResult
{
	private bool sent_credentials_ = false;
	private bool claimed_reward_ = false;

	private int lb_id_ = -1;
	private string lb_name_ = string.Empty;
	private int criteria_ = -1;
	private int cash_price_ = -1;
	private int premium_price_ = -1;
	private string name_ = string.Empty;
	private string image_path_ = string.Empty;
	private DateTime competition_end_;
	private bool is_utc_time_comp_ = false;
	private int times_played_ = 0;
	/// <summary>
	/// Created up front so BestRank and BestOverall work before Read or StartNewCompetition runs.
	/// </summary>
	private RaceResult result_ = new RaceResult();
	
	// Accessors
	public bool SentCredentials
	{
		get { return sent_credentials_; }
		set { sent_credentials_ = value; }
	}
	
	public bool ClaimedReward
	{
		get { return claimed_reward_; }
		set { claimed_reward_ = value; }
	}
	
	public int LeaderboardID
	{
		get { return lb_id_; }
	}
	
	public string LeaderboardName
	{
		get { return lb_name_; }
	}
	
	public int WinningCriteria
	{
		get { return criteria_; }
	}
	
	public int CashPrize
	{
		get { return cash_price_; }
	}
	
	public int PremiumPrize
	{
		get { return premium_price_; }
	}
	
	public string CompetitionName
	{
		get { return name_; }
	}
	
	public string ImagePath
	{
		get { return image_path_; }
	}
	
	public DateTime CompetitionEnd
	{
		get { return competition_end_; }
	}
	
	public bool UsesUTCTime
	{
		get { return is_utc_time_comp_; }
	}
	
	public int TimesPlayed
	{
		get { return times_played_; }
		set { times_played_ = value; }
	}
	
	public int BestRank
	{
		get { return result_.best_rank_; }
		set { result_.best_rank_ = value; }
	}
	
	public float BestOverall
	{
		get { return result_.best_overall_; }
	}
	
	public RaceResult Result 
	{
		get { return result_; }
		set { result_ = value; }
	}
	
	public CompetitionResult()
	{
	}
	
	/// <summary>
	/// MemberwiseClone is shallow, so the clone shares this object's RaceResult. Setting BestRank
	/// on one changes the other.
	/// </summary>
	public CompetitionResult Clone()
	{
		return (CompetitionResult)this.MemberwiseClone();
	}

	public void Read(BinaryReader reader, int version)
	{
		sent_credentials_ = reader.ReadBoolean();
		claimed_reward_ = reader.ReadBoolean();
		lb_id_ = reader.ReadInt32();
		criteria_ = reader.ReadInt32();
		cash_price_ = reader.ReadInt32();
		premium_price_ = reader.ReadInt32();
		name_ = reader.ReadString();
		image_path_ = reader.ReadString();
		// Only the ticks are stored, so the value comes back with DateTimeKind.Unspecified.
		// Whether it means UTC is carried separately by is_utc_time_comp_.
		competition_end_ = new DateTime(reader.ReadInt64());
		// Fields missing from older saves keep their defaults: false, 0 and an empty string.
		if (version > SaveGame.RELEASE_VERSION)
		{
			is_utc_time_comp_ = reader.ReadBoolean();
		}
		if (version > SaveGame.v1_3_VERSION)
		{
			times_played_ = reader.ReadInt32();
		}
		if (version > SaveGame.v1_5_VERSION)
		{
			lb_name_ = reader.ReadString();
		}
		
		result_.Read(reader, version);
		// The result's race id is replaced with the leaderboard id, whatever was saved.
		result_.race_id_ = lb_id_;
	}
	
	public void Write(BinaryWriter writer)
	{
		writer.Write(sent_credentials_);
		writer.Write(claimed_reward_);
		writer.Write(lb_id_);
		writer.Write(criteria_);
		writer.Write(cash_price_);
		writer.Write(premium_price_);
		writer.Write(name_);
		writer.Write(image_path_);
		writer.Write(competition_end_.Ticks);
		// The write uses the same gates against CURRENT_VERSION that Read uses, so a file written
		// now reads back correctly when given CURRENT_VERSION. The field order must stay identical
		// to Read.
		if (SaveGame.CURRENT_VERSION > SaveGame.RELEASE_VERSION)
		{
			writer.Write(is_utc_time_comp_);
		}
		if (SaveGame.CURRENT_VERSION > SaveGame.v1_3_VERSION)
		{
			writer.Write(times_played_);
		}
		if (SaveGame.CURRENT_VERSION > SaveGame.v1_5_VERSION)
		{
			writer.Write(lb_name_);
		}
		
		result_.Write(writer);
	}
	
	public void StartNewCompetition(CompetitionEvent comp_event)
	{
		claimed_reward_ = false;
		times_played_ = 0;
		// Only IsBrireRoCompetition events start with credentials unsent. All others are marked as
		// already sent.
		sent_credentials_ = comp_event.IsBrireRoCompetition ? false : true;
		lb_id_ = comp_event.lb_id_;
		lb_name_ = comp_event.LeaderboardName;
		criteria_ = comp_event.WinningCriteria;
		cash_price_ = comp_event.CashPrize;
		premium_price_ = comp_event.PremiumPrize;
		name_ = comp_event.CompetitionName;
		image_path_ = comp_event.ImagePathBig;
		competition_end_ = comp_event.EndDate;
		// Reset zeroes race_id_, so the id has to be assigned after it. Reset leaves the upload
		// and ghost ids untouched.
		result_.Reset();
		result_.race_id_ = comp_event.lb_id_;
	}
	
	/// <summary>
	/// Logs only the flags, id, criteria and prizes, not the name, dates or result.
	/// </summary>
	public void Print()
	{
		StaticDbg.__LOG("Sent Credentials " + sent_credentials_);
		StaticDbg.__LOG("Claimed Reward " + claimed_reward_);
		StaticDbg.__LOG("Leaderboard ID " + lb_id_);
		StaticDbg.__LOG("Winning Criteria " + criteria_);
		StaticDbg.__LOG("Cash Price " + cash_price_);
		StaticDbg.__LOG("Premium Price " + premium_price_);
	}
}
