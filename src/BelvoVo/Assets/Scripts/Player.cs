using UnityEngine;
using System;
using System.Collections.Generic;

// A participant of the race: its vehicle and what the game modes count for it (laps, times, rank, xp ...)
public class Player : MonoBehaviour, IComparable<Player>
{
	public enum PlayerTypes { HUMAN, AI, GHOST }

	// xp for the events of the race
	public int corner_xp_ = 10;		// for a perfect corner, less for worse ones
	public int collision_xp_ = 20;	// for crashing into another vehicle
	public int overtake_xp_ = 15;

	public int quadrant_;
	public SlotVehicle vehicle_;
	public AiProfile attached_profile_;

	private PlayerTypes player_type_;
	private string player_picture_ = string.Empty;

	// race and lap times
	private float race_start_time_;
	private float lap_start_time_;
	private float last_lap_done_time_ = -1f;
	private List<float> lap_times_ = new List<float>();
	private float best_lap_time_;
	private int current_lap_ = 1;
	private bool finished_;
	private bool finished_on_line_;		// finished as it crossed the line (not eliminated, not stopped)
	private float result_time_;

	// ranking
	private int current_rank_;
	private float race_progress_;
	private float race_distance_;

	// corners of the current lap
	private float lap_corner_sum_;
	private int lap_corners_;
	private int lap_perfect_corners_;
	private float last_lap_corner_accuracy_;

	private int times_crashed_;
	private bool crashed_;
	private int points_;
	private int premium_;
	private int[] xp_ = new int[(int)XPTypes.NUM_TYPES];

	public int Quadrant { get { return quadrant_; } }
	public PlayerTypes PlayerType { get { return player_type_; } }
	public string PlayerPicture { get { return player_picture_; } set { player_picture_ = value; } }

	public int CurrentLap { get { return current_lap_; } }
	public float BestLapTime { get { return best_lap_time_; } }
	public float ResultTime { get { return result_time_; } }
	public bool Finished { get { return finished_; } }

	public int CurrentRank { get { return current_rank_; } set { current_rank_ = value; } }
	public float CurrentRaceProgress { get { return race_progress_; } set { race_progress_ = value; } }
	public float CurrentRaceDistance { get { return race_distance_; } set { race_distance_ = value; } }

	public int TimesCrashed { get { return times_crashed_; } }
	public int Points { get { return points_; } set { points_ = value; } }
	public int Premium { get { return premium_; } }

	public void Init(int quadrant, PlayerTypes type)
	{
		quadrant_ = quadrant;
		player_type_ = type;
	}

	// the ai drives under the profile's name
	public void SetAttachedProfile(AiProfile profile)
	{
		attached_profile_ = profile;
		if (profile != null)
			name = profile.user_name_;
	}

	// the ghost's player shows the ghost's driver and has the time to beat as its best lap
	public void SetGhostData(string ghost_name, string picture, float target_time)
	{
		name = ghost_name;
		player_picture_ = picture;
		best_lap_time_ = target_time;
	}

	public void StartRace()
	{
		race_start_time_ = Time.time;
		lap_start_time_ = race_start_time_;
		current_lap_ = 1;
		lap_times_.Clear();
	}

	// returns true for a new best lap; a warm-up lap (best_time) starts the best lap timing but does not count itself
	public bool LapDone(bool best_time)
	{
		float lap_time = Time.time - lap_start_time_;
		lap_times_.Add(lap_time);
		lap_start_time_ = Time.time;
		last_lap_done_time_ = Time.time;
		++current_lap_;

		last_lap_corner_accuracy_ = (lap_corners_ > 0) ? lap_corner_sum_ / lap_corners_ : 0f;
		// a lap whose corners were all perfect counts as a perfect lap in the statistics
		if (lap_corners_ > 0 && lap_perfect_corners_ == lap_corners_)
			SingletonManager.SaveGame.PlayerStats.AddValue("PerfectLaps", 1);
		lap_corner_sum_ = 0f;
		lap_corners_ = 0;
		lap_perfect_corners_ = 0;

		if (best_time)
			return false;

		if (best_lap_time_ <= 0f || lap_time < best_lap_time_)
		{
			best_lap_time_ = lap_time;
			return true;
		}
		return false;
	}

	public void FinishedRace(float result_time)
	{
		if (!finished_)
			finished_on_line_ = (last_lap_done_time_ == Time.time);

		finished_ = true;
		result_time_ = result_time;
	}

	public float getCurrentLapTime()
	{
		return Time.time - lap_start_time_;
	}

	public float getTotalTime()
	{
		return Time.time - race_start_time_;
	}

	// lap: index of a finished lap, starting at 0
	public float GetLapTime(int lap)
	{
		return (lap >= 0 && lap < lap_times_.Count) ? lap_times_[lap] : 0f;
	}

	// the race time at the end of the given number of laps
	public float GetRaceTime(int laps)
	{
		float time = 0f;
		for (int i = 0; i < laps && i < lap_times_.Count; ++i)
			time += lap_times_[i];
		return time;
	}

	// average evaluation of the corners of the last finished lap [0..1]
	public float GetLapCornerAccurarcy()
	{
		return last_lap_corner_accuracy_;
	}

	public void FinishedCorner(float evaluation_factor)
	{
		evaluation_factor = Mathf.Clamp01(evaluation_factor);
		lap_corner_sum_ += evaluation_factor;
		++lap_corners_;
		if (evaluation_factor >= SingletonManager.GameScene.gameconfig_.perfect_corner_val_)
			++lap_perfect_corners_;

		addXP(XPTypes.CORNERS, Mathf.RoundToInt(evaluation_factor * corner_xp_));
	}

	public void Crashed(CrashType type)
	{
		++times_crashed_;
		crashed_ = true;
		SingletonManager.SaveGame.PlayerStats.AddValue("TimesCrashed", 1);
	}

	public void Respawned()
	{
		crashed_ = false;
	}

	// a crashed vehicle tumbling into others earns nothing
	public void CrashedOtherVehicle(CollisionType type)
	{
		if (!crashed_)
			addXP(XPTypes.COLLISIONS, collision_xp_);
	}

	public void PlayerOvertaken()
	{
		addXP(XPTypes.OVERTAKES, overtake_xp_);
	}

	public void AddPremiumCurrency()
	{
		++premium_;

		IngameUI ui = getIngameUI();
		if (ui)
			ui.AddPremium(premium_);
	}

	public int GetTotalXP()
	{
		int total = 0;
		for (int i = 0; i < xp_.Length; ++i)
			total += xp_[i];
		return total;
	}

	// type: see XPTypes
	public int GetTotalXP(int type)
	{
		return xp_[type];
	}

	// more laps first; players that finished at the line of the same lap by the time they crossed it,
	// the others by how far they got in the race
	public int CompareTo(Player other)
	{
		if (current_lap_ != other.current_lap_)
			return other.current_lap_.CompareTo(current_lap_);

		if (finished_on_line_ && other.finished_on_line_ && last_lap_done_time_ != other.last_lap_done_time_)
			return last_lap_done_time_.CompareTo(other.last_lap_done_time_);

		if (race_progress_ != other.race_progress_)
			return other.race_progress_.CompareTo(race_progress_);

		return quadrant_.CompareTo(other.quadrant_);
	}

	private void addXP(XPTypes type, int amount)
	{
		if (amount <= 0)
			return;

		xp_[(int)type] += amount;

		IngameUI ui = getIngameUI();
		if (ui)
			ui.AddXP(amount, GetTotalXP());
	}

	// the hud shows the local player only
	private IngameUI getIngameUI()
	{
		if (quadrant_ != 0 || !SingletonManager.GameScene)
			return null;
		return SingletonManager.GameScene.ingame_ui_;
	}
}
