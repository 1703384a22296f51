using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Player progress stored as a versioned binary record. Save and Load must handle fields in exactly
/// the same order and under the same version tests, or every later field is misread.
/// </summary>
public class SaveGame
{
	/// VERSION 0
	public static int RELEASE_VERSION = 35; // to be sure to load the right savegame version, update to the release version number.
	/// <summary>
	/// These are thresholds compared against the stored version_. A block is read only when the
	/// save is newer than its constant: a version 38 save reads the V14 block (38 &gt; 36) but not
	/// V16 (38 &gt; 38 is false).
	/// </summary>
	public static int v1_3_VERSION = 36;
	public static int v1_4_VERSION = 37;
	public static int v1_5_VERSION = 38;
	public static int v1_6_VERSION = 39;
	public static int v1_7_VERSION = 40;
	public static int v1_8_VERSION = 41;
	public static int v1_9_VERSION = 42;
	public static int CURRENT_VERSION = 43; // CAUTION: Make sure to update this when you have created a new savegame version!!!
	public int version_;

	private bool started_career_;
	public bool StartedCareer{
		set { started_career_ = value;}
		get { return started_career_;}
	}

	public float music_volume_ = 1f;
	public float soundfx_volume_ = 1f;

	// data used in versions 14 +
	private bool accepted_online_;	// whether the player has accepted to use the online service or not.
	public bool AcceptedOnlineService{
		set { accepted_online_ = value; }
		get { return accepted_online_; }
	}

	// data added in version 16
	private bool linked_with_facebook_ = false;	// whether the player has linked his Z4R account together with his facebook account. the online service can then be used to also interact with facebook.
	public bool LinkedWithFacebook{
		set { linked_with_facebook_ = value; }
		get { return linked_with_facebook_; }
	}

	private string nationality_ = string.Empty; // nationality of the player. used for the nationality leaderboards.

	 public string Nationality {
			set { nationality_ = value; }
			get { return nationality_; }
		}

	private string username_ = "Player"; // username used for HighScore upload
	public string Username {
		set { username_ = value; }
		get { return username_; }
	}

	private string community_id_ = string.Empty; // unique community id used for leaderboard upload
	public string CommunityID {
		set { community_id_ = value; }
		get { return community_id_; }
	}

	private string facebook_id_ = string.Empty; // id of the facebook account.
	public string FacebookID {
		set { facebook_id_ = value; }
		get { return facebook_id_; }
	}

	public int current_cash_;

	public int current_premium_;
	public int current_xp_;
	public int current_playerlvl_;

	# region last race settings
	public int last_vehicle_;
	public int last_active_cam_;
	private VehicleDescription vehicle_; // set by race events at run-time and discarded during save process
	public VehicleDescription CurrentVehicle{
		set{ vehicle_ = value;}
		get{ return vehicle_;}
	}

	# endregion

	# region race results
	public int bought_trackslots_ = 1;
	private List<RaceResult> race_results_ = new List<RaceResult>();
	public List<RaceResult> RaceResults{
		get { return race_results_; }
	}

	private CompetitionResult comp_result_ = new CompetitionResult();
	public CompetitionResult CompetitionResult{
		get { return comp_result_; }
	}

	private CompetitionResult last_comp_ = new CompetitionResult(); // used to backup the results of a competition which has ended
	public CompetitionResult LastCompetition{
		get { return last_comp_; }
	}

	#endregion

	# region tracking stats

	private List<BoughtVehicleStatus> bought_vehicles_ = new List<BoughtVehicleStatus>();
	private List<ObjectiveStatus> completed_objectives_ = new List<ObjectiveStatus>();

	public int times_bought_prem_;
	public int minutes_played_;

	private PlayerStats stats_ = new PlayerStats(); // holds the player stats. These are used to track the objectives.
	public PlayerStats PlayerStats{get {return stats_;} }

	private PlayerStats session_stats_ = new PlayerStats(); // the session statistics since last race
	public PlayerStats SessionStats{
		set { session_stats_ = value;}
		get { return session_stats_;}
	}

	public bool set_achieved_flurry_events_ = false;

	#endregion

	# region gameupdate

	private DateTime last_gameupdate_;
	public DateTime LastGameUpdate{
		set{ last_gameupdate_ = value;}
		get{ return last_gameupdate_;}
	}

	private DateTime time_left_;
	public DateTime TimeLeft{
		set{ time_left_ = value;}
		get{ return time_left_;}
	}

	#endregion

	#region powerups

	/// <summary>
	/// This array is indexed by powerup type, and Load resizes it to the stored length.
	/// </summary>
	private int[] bought_powerups_ = new int[4];

	#endregion

	#region tutorial

	private bool[] shown_tutorial_screens_ = new bool[11]; // "big number" + additional entries for the tutorial races.

	#endregion


	#region battery

	private bool had_freerecharge_;
	public bool HadFreeRecharge{
		set{ had_freerecharge_ = value; }
		get{ return had_freerecharge_; }
	}

	private int battery_status_ = 10;
	public int BatteryStatus{
		set{ battery_status_ = value; }
		get{ return battery_status_; }
	}

	private DateTime last_battery_drain_;
	public DateTime LastBatteryDrain{
		set{ last_battery_drain_ = value; }
		get{ return last_battery_drain_; }
	}

	#endregion

	#region telemetry

	private DateTime start_timestamp_ = DateTime.Now; // timestamp when the session started.
	public DateTime StartTimeStamp{
		set{ start_timestamp_ = value; }
		get{ return start_timestamp_; }
	}

	private int events_until_rating_;
	public int EventsUntilRating{
		set{ events_until_rating_ = value; }
		get{ return events_until_rating_; }
	}

	private string last_saved_ = string.Empty;
	public string SaveTimeStamp{
		get { return last_saved_; }
	}

	private bool telemetry_disabled_;
	public bool TelemetryDisabled{
		set { telemetry_disabled_ = value; }
		get { return telemetry_disabled_; }
	}

	#endregion

	#region competitions

	private bool played_competitions_;
	public bool PlayedCompetitions{
		set { played_competitions_ = value; }
		get { return played_competitions_; }
	}

	#endregion

	#region Daily Challenges

	public List<int> send_notifications_ = new List<int>();
	private DateTime last_daily_;
	private List<ObjectiveStatus> current_dailys_ = new List<ObjectiveStatus>(); // one entry can hold multiple daily-challenges.

	public List<ObjectiveStatus> CurrentDailys{
		get{ return current_dailys_; }
	}

	public int DaysSinceLastDaily{
		// The count is truncated to whole days. If no daily was ever added, last_daily_ is
		// DateTime.MinValue and this gives a very large count.
		get{ return (int)(DateTime.Now.Subtract(last_daily_).TotalDays);}
	}

	public DateTime LastDaily{
		get { return last_daily_; }
	}

	#endregion

	#region Friendship ranks

	public bool has_created_challenge_ = false;
	private DateTime last_promotion_;
	public DateTime LastPromotionStart{
		set{ last_promotion_ = value;}
		get{ return last_promotion_;}
	}

	#endregion

	#region Welcome package

	public bool welcome_package_presented_ = false; // whether the player was shown the welcome package up front. this is used to determine eligibility for the welcome package.
	public bool xmas_package_presented_ = false; // whether the player was shown the xmas package up front. this is used to determine eligibility for the welcome package.
	public bool has_bought_welcome_package_ = false;
	public bool has_bought_xmas_package_ = false;
	public List<string> bought_storepacks_ = new List<string>();

	#endregion

	#region functions

	#region race result functions
	/// <summary>
	/// Adds the new race result for a given event if there is a better result than the already existing one.
	/// </summary>
	/// <param name="new_result">the new result</param>
	/// <param name="bigger_is_better"> whether it is an achievement to have a higher result (distance traveled) or a lower result (finih time)</param>
	public void SetRaceResult(RaceResult new_result, bool bigger_is_better){
		// Keeps at most one entry per race_id. An existing entry is only improved, never replaced.
		foreach(RaceResult res in race_results_){
			if (res.race_id_ == new_result.race_id_){
				res.SetImprovedResult(new_result, bigger_is_better);
				return;
			}
		}

		// no result found for this event, add a new one
		race_results_.Add(new_result);
	}

	/// <summary>
	/// Adds the new race result for a given event and forces a new ranking entry for the given result. Used in freeride where the distance during the last race is desired.
	/// </summary>
	public void SetRaceResultAndForceRanking(RaceResult new_result){
		foreach(RaceResult res in race_results_){
			if (res.race_id_ == new_result.race_id_){
				res.SetResultAndForceRanking(new_result);
				return;
			}
		}

		// no result found for this event, add a new one
		race_results_.Add(new_result);
	}

	/// <summary>
	/// Sets the race_result upload ID.
	/// </summary>
	/// <param name="race_id">Race id.</param>
	/// <param name="upload_id">Upload id.</param>
	/// <param name="ghost_id">Ghost id.</param>
	public void SetRaceResultUploadID(int race_id, string upload_id, string ghost_id){
		for (int i=0; i<race_results_.Count; i++){
			if (race_results_[i].race_id_ == race_id){
				race_results_[i].upload_id_ = upload_id;
				// Race ids with no stored result are ignored.
				race_results_[i].ghost_id_ = ghost_id;
				return;
			}
		}
	}

	/// <summary>
	/// Sets the competition result if it is better then the old one.
	/// </summary>
	/// <param name="lb_id">the competition tier</param>
	/// <param name="new_result">New result.</param>
	public void SetCompetitionResult(int lb_id, RaceResult new_result){
		// Finish time counts here, so smaller is better (false). A result for a different
		// leaderboard id replaces the stored one outright.
		played_competitions_ = true;
		if (comp_result_.LeaderboardID == lb_id){
			comp_result_.Result.SetImprovedResult(new_result, false);
		} else {
			comp_result_.Result = new_result;
		}
	}

	/// <summary>
	/// Sets the competition result upload ID.
	/// </summary>
	/// <param name="upload_id">Upload identifier.</param>
	/// <param name="ghost_id">Ghost identifier.</param>
	public void SetCompetitionResultUploadID(string upload_id, string ghost_id){
		comp_result_.Result.upload_id_ = upload_id;
		comp_result_.Result.ghost_id_ = ghost_id;
	}

	/// <summary>
	/// Backups the no longer active competition. The user can still submit a highscore for the previous competition at competition start.
	/// </summary>
	/// <param name="result">Result.</param>
	public void BackupCompetitionResult(CompetitionResult result){
		last_comp_ = result.Clone();
	}

	/// <summary>
	/// Gets the race result for an event.
	/// </summary>
	/// <returns>The race result, or a new one if none exists.</returns>
	/// <param name="race_id">race id.</param>
	public RaceResult GetRaceResult(int race_id){
		foreach(RaceResult res in race_results_){
			if (res.race_id_ == race_id)
				return res;
		}
		// The returned result is not added to race_results_. Callers must pass it to SetRaceResult
		// to keep it.
		return new RaceResult(); // nothing found, return new ranking
	}

	/// <summary>
	/// Gets the number of races the player has won (best rank = 1)
	/// </summary>
	/// <returns>The number of won races.</returns>
	public int GetNumWonRaces(){
		int num_won = 0;
		for (int i=0; i<race_results_.Count; i++){
			if (race_results_[i] != null){
				if (race_results_[i].best_rank_ == 1)
					num_won ++;
			}
		}
		return num_won;
	}
	#endregion

	#region objective getter functions
	/// <summary>
	/// Determines whether player has achieved the objective tier specified.
	/// </summary>
	/// <returns><c>true</c> if this instance is objective tier completed the specified obj tier; otherwise, <c>false</c>.</returns>
	/// <param name="obj_id">Objective ID.</param>
	/// <param name="tier">Tier.</param>
	public bool IsObjectiveTierCompleted(int obj_id, int tier){
		// The tier test is >=, so completing tier 3 also counts tiers 1 and 2.
		for(int i=0; i<completed_objectives_.Count; i++){
			if (completed_objectives_[i].id_ == obj_id)
				return completed_objectives_[i].status_ >= tier;
		}
		return false;
	}

	/// <summary>
	/// Objectives that were never completed return 0.
	/// </summary>
	public int GetCompletedTier(int obj_id){
		for(int i=0; i<completed_objectives_.Count; i++){
			if (completed_objectives_[i].id_ == obj_id)
				return completed_objectives_[i].status_;
		}
		return 0;
	}

	#endregion



	#region player funcs
	public bool unlockVehicle(int id, int premium_price){
		// All checks run before any premium is spent, so a failed call changes nothing.
		if (current_premium_ < premium_price){
			return false;
		}

		if (hasBoughtVehicle(id)){
			return false;
		}

		current_premium_ -= premium_price;
		bought_vehicles_.Add(new BoughtVehicleStatus(id));
		stats_.SetValue("CarsUnlocked", bought_vehicles_.Count);
		return true;		
	}

	public bool buyVehicle(int id, int price = 0, int deliverytime = 0){
		if (current_cash_ < price){
			return false;
		}

		if (hasBoughtVehicle(id)){
			return false;
		}

		// Cash is taken at purchase even when the vehicle arrives later by delivery. CarsUnlocked
		// then leaves it out until UpdateDeliveries or RemoveDelivery adds it.
		current_cash_ -= price;

		if (deliverytime > 0){
			// add delivery!
			AddDelivery(id, -1, deliverytime);
		} else {
			bought_vehicles_.Add(new BoughtVehicleStatus(id));
		}

		stats_.SetValue("CarsUnlocked", bought_vehicles_.Count);
		return true;
	}

	public bool hasBoughtVehicle(int id){
		foreach(BoughtVehicleStatus vehicle in bought_vehicles_){
			if (vehicle.vehicle_id_ == id)
				return true;
		}
		return false;
	}

	public int getNumBoughtVehicles(){
		return bought_vehicles_.Count;
	}

	public bool upgradeVehicle(int vehicle_id, int upgrade_type, int upgrade_lvl, int cash_price, int prem_price, int deliverytime){
		// No currency is taken unless the vehicle is owned and CanUpgradeVehicle allows the level.
		if (current_cash_ < cash_price || current_premium_ < prem_price)
			return false;

		for(int i=0; i<bought_vehicles_.Count; i++){ 
			if (bought_vehicles_[i].vehicle_id_ == vehicle_id){
				if (bought_vehicles_[i].CanUpgradeVehicle(upgrade_type, upgrade_lvl)){
					current_cash_ -= cash_price;
					current_premium_ -= prem_price;
					if (deliverytime > 0){
						// just add delivery. once it is delivered the vehicle will be upgraded in RemoveDelivery
						AddDelivery(vehicle_id, upgrade_type, deliverytime);
					} else {
						bought_vehicles_[i].UpgradeVehicle(upgrade_type, upgrade_lvl);
					}
					return true;
				}
				return false;
			}
		}
		return false;
	}

	public int[] getUpgradeLevels(int vehicle_id){
		foreach(BoughtVehicleStatus vehicle in bought_vehicles_){			
			if (vehicle.vehicle_id_ == vehicle_id){
				return vehicle.upgrades_;
			}
		}
		return null;
	}

	public int getUpgradeLevel(int upgrade_type, int vehicle_id){
		foreach(BoughtVehicleStatus vehicle in bought_vehicles_){			
			if (vehicle.vehicle_id_ == vehicle_id){
				return vehicle.GetUpgradeLevel(upgrade_type);
			}
		}
		return 0;
	}

	public int getTotalNumBoughtUpgrades(){
		int num = 0;
		foreach(BoughtVehicleStatus vehicle in bought_vehicles_)
			num += getNumBoughtUpgrades(vehicle.vehicle_id_);

		return num;
	}

	public int getNumBoughtUpgrades(int vehicle_id){
		int[] upgrades = getUpgradeLevels(vehicle_id);

		if (upgrades == null){
			return 0;
		}

		int num_upgrades = 0;
		for (int i=0; i<upgrades.Length; i++){
			num_upgrades += upgrades[i];
		}
		return num_upgrades;
	}

	public int getNumFullyUpgradedVehicles(){
		int num_vehicles = 0;
		foreach(BoughtVehicleStatus vehicle in bought_vehicles_){
			// Counts vehicles whose upgrade levels sum to exactly 20.
			if (getNumBoughtUpgrades(vehicle.vehicle_id_) == 20)
				num_vehicles ++;
		}
		return num_vehicles;
	}

	public bool buyPowerup(int type, int charges, int price, int premiumprice){
		if (current_cash_ < price || current_premium_ < premiumprice){
			return false;
		}

		if (type >= bought_powerups_.Length){
			return false;
		}

		current_cash_ -= price;
		current_premium_ -= premiumprice;
		
		bought_powerups_[type] += charges;
		return true;
	}

	public int getNumPowerUps(int type){
		// Out-of-range types return -1, which is distinct from a valid count of 0.
		if (type >= bought_powerups_.Length)
			return -1;

		return bought_powerups_[type];
	}

	/// <summary>
	/// Reduces the given powerup charges by 1.
	/// </summary>
	/// <param name="type">Type.</param>
	public bool usePowerUpCharge(int type){
		// Fails without change when no charge is left, so this method never takes a count below 0.
		if (type >= bought_powerups_.Length || bought_powerups_[type] <= 0)
			return false;

		bought_powerups_[type] --;
		stats_.AddValue("BoostersUsed", 1);
		return true;
	}

	/// <summary>
	/// Determines whether the given tutorial screen was shown or not.
	/// </summary>
	/// <returns><c>true</c> if the tutorial was shown; otherwise, <c>false</c>.</returns>
	/// <param name="screen_id">Screen identifier.</param>
	public bool wasTutorialScreenShown(TutorialScreens screen_type){
		int screen_id = (int)screen_type;

		if (screen_id >= shown_tutorial_screens_.Length)
			return false;

		return shown_tutorial_screens_[screen_id];
	}

	public void setTutorialScreenShown(TutorialScreens screen_type){
		int s_id = (int)screen_type;
		// Arrays loaded shorter than 11 entries are grown before writing, so every screen id up to
		// 10 stays in range.
		if (shown_tutorial_screens_.Length < 11){
			Array.Resize(ref shown_tutorial_screens_, 11);
		} 
		shown_tutorial_screens_[s_id] = true;
	}

	public bool CompleteObjectiveTier(Objective obj, int reward){
		// if the status entry already exists update it. if not it will be added as new.
		if (IsObjectiveTierCompleted(obj.id_, obj.CurrentTier)){
			return true; // important, return true here! this is exploitable, would allow upgrades again without spending any coins.
		}

		// The reward is paid once per tier; the early return above skips it for repeats.
		current_premium_ += reward;

		for(int i=0; i<completed_objectives_.Count; i++){			
			if (completed_objectives_[i].id_ == obj.id_){
				completed_objectives_[i].status_ = obj.CurrentTier;
				return true;
			}
		}
		completed_objectives_.Add(new ObjectiveStatus(obj.id_, obj.CurrentTier));
		return true;
	}

	#region deliveries

	private List<DeliveryDesc> delivery_list_ = new List<DeliveryDesc>();

	public bool HasActiveDelivery(int object_id){
		if (delivery_list_.Count > 0){
			for(int i=0; i<delivery_list_.Count; i++){
				if (delivery_list_[i].object_id_ == object_id){
					return true;
				}
			}
		}
		return false;
	}

	public DeliveryDesc GetActiveDelivery(int object_id){
		if (delivery_list_.Count > 0){
			for(int i=0; i<delivery_list_.Count; i++){
				if (delivery_list_[i].object_id_ == object_id){
					return delivery_list_[i];
				}
			}
		}
		return null;
	}

	public void AddDelivery(int object_id, int sub_id, int time){
		for(int i=0; i<delivery_list_.Count; i++){
			// Entries are unique per (object_id, sub_id). A sub_id of -1 marks a vehicle purchase;
			// any other value is an upgrade type.
			if (delivery_list_[i].object_id_ == object_id && delivery_list_[i].subid_ == sub_id){
				return; // skip! it is already considered
			}
		}
		delivery_list_.Add(new DeliveryDesc(object_id, sub_id, time));
	}

	// instant deliveries. pay premium and instantly finish the delivery process.
	public bool RemoveDelivery(int object_id, int sub_id, int premiumprice){
		if (premiumprice > current_premium_){
			return false;
		}

		bool found = false;
		for(int i=0; i<delivery_list_.Count; i++){
			if (delivery_list_[i].object_id_ == object_id && delivery_list_[i].subid_ == sub_id){
				found = true;
				if (delivery_list_[i].subid_ < 0){
					// car delivery
					buyVehicle(delivery_list_[i].object_id_, 0, 0);
				} else {
					int up_lvl = getUpgradeLevel(delivery_list_[i].subid_, delivery_list_[i].object_id_);
					upgradeVehicle(delivery_list_[i].object_id_, delivery_list_[i].subid_, up_lvl+1, 0, 0, 0);
				}

				// Premium is taken once per matching entry, and AddDelivery keeps at most one.
				current_premium_ -= premiumprice;
				// Step back so the element shifted into slot i is still checked.
				delivery_list_.RemoveAt(i); i--;
			}
		}
		return found;
	}

	public void UpdateDeliveries(){
		for(int i=0; i<delivery_list_.Count; i++){
			// This gives the seconds left. With deliverytime 600, bought 650 s ago, the result is
			// -50, so the item is delivered now.
			int remaining_time = delivery_list_[i].deliverytime_ - (int)(DateTime.Now.Subtract(delivery_list_[i].time_of_purchase_).TotalSeconds);
			if (remaining_time <= 0){
				if (delivery_list_[i].subid_ < 0){
					// car delivery
					buyVehicle(delivery_list_[i].object_id_, 0, 0);
				} else {
					int up_lvl = getUpgradeLevel(delivery_list_[i].subid_, delivery_list_[i].object_id_);
					// The upgrade goes through upgradeVehicle at zero cost, one level above the
					// current one.
					upgradeVehicle(delivery_list_[i].object_id_, delivery_list_[i].subid_, up_lvl+1, 0, 0, 0);
				}

				// Step back so the element shifted into slot i is still checked.
				delivery_list_.RemoveAt(i); i--;
			}
		}
	}
	#endregion

	#endregion

	public bool DrainBatteryCharge(int total_charges, int drain_charges){
		// no battery charge left. additionally do nothing! this would case the battery status to wraparound
		if (battery_status_ - drain_charges < 0){
			return false;
		}

		// before starting a new race every 30 minutes one charge will be added. if the battery is full (battery_status_ == total_charges) and you start a race the timer must be reset here.
		if (battery_status_ == total_charges){
			last_battery_drain_ = DateTime.Now;
		}
		battery_status_ -= drain_charges;
		return true;
	}

	#region Save and Load
	/// <summary>
	/// Save this instance to the given BinaryWriter stream.
	/// </summary>
	/// <param name="writer">Writer.</param>
	public void Save(BinaryWriter writer){
		if (writer == null) return;

		// version_ always records CURRENT_VERSION, so Load picks the matching layout.
		version_ = CURRENT_VERSION;
		last_saved_ = DateTime.UtcNow.Ticks.ToString(); // must be written before CURRENT VERSION
		
		writer.Write(version_);
		writer.Write(last_gameupdate_.Ticks);
		writer.Write(time_left_.Ticks);
		writer.Write(started_career_);
		writer.Write(music_volume_);
		writer.Write(soundfx_volume_);
		writer.Write(accepted_online_);
		writer.Write(nationality_);
		writer.Write(username_);
		// Saves at or below v1_5 held an int in this slot. Load reads an Int32 here for those
		// versions and a string otherwise.
		if (CURRENT_VERSION <= v1_5_VERSION){
			writer.Write(0);
		}
		else{
			writer.Write(community_id_);
		}
		writer.Write(facebook_id_);
		writer.Write(current_cash_);
		writer.Write(current_premium_);
		writer.Write(current_xp_);
		writer.Write(last_vehicle_);
		writer.Write(last_active_cam_);
		writer.Write(times_bought_prem_);
		writer.Write(minutes_played_);
		writer.Write(bought_trackslots_);
		writer.Write(battery_status_);
		writer.Write(last_battery_drain_.Ticks);
		writer.Write(had_freerecharge_);
		writer.Write(events_until_rating_);
		// Optional blocks come after the fixed fields and before the lists, in ascending version
		// order. Load calls its readers in the same order under the same tests.
		if (CURRENT_VERSION > SaveGame.v1_3_VERSION){
			writeV14(writer);
		}
		if (CURRENT_VERSION > SaveGame.v1_5_VERSION){
			writeV16(writer);
		}
		if (CURRENT_VERSION > SaveGame.v1_6_VERSION){
			writeV17(writer);
		}
		if (CURRENT_VERSION > SaveGame.v1_7_VERSION){
			writeV18(writer);
		}
		if (CURRENT_VERSION > SaveGame.v1_8_VERSION){
			writeV19(writer);
		}
		writer.Write(race_results_.Count);
		foreach(RaceResult result in race_results_){
			result.Write(writer);
		}

		comp_result_.Write(writer);
		last_comp_.Write(writer);

		writer.Write(bought_vehicles_.Count);
		foreach(BoughtVehicleStatus newvehicle in bought_vehicles_){
			newvehicle.Write(writer);
		}

		// Array lengths are written first so Load can resize to what was saved.
		writer.Write(bought_powerups_.Length);
		foreach(int powerup_charges in bought_powerups_){
			writer.Write(powerup_charges);
		}

		writer.Write(shown_tutorial_screens_.Length);
		foreach(bool screen_triggered in shown_tutorial_screens_){
			writer.Write(screen_triggered);
		}

		writer.Write(completed_objectives_.Count);
		foreach(ObjectiveStatus status in completed_objectives_){
			status.Write(writer);
		}

		writer.Write(delivery_list_.Count);
		foreach(DeliveryDesc delivery in delivery_list_){
			delivery.Write(writer);
		}

		writer.Write(bought_storepacks_.Count);
		for(int i=0; i<bought_storepacks_.Count; i++){
			writer.Write(bought_storepacks_[i]);
		}

		#region VERSION 5 (v1.3)
		// Player stats are always last, and Load reads them after the store packs.
		stats_.Write(writer);
		#endregion
	}

	private void writeV14(BinaryWriter writer){
		#region VERSION 14
		writer.Write(last_saved_);

		writer.Write(telemetry_disabled_);

		writer.Write(played_competitions_);

		writer.Write(current_playerlvl_);
		
		writer.Write(send_notifications_.Count);
		for(int i=0; i<send_notifications_.Count; i++){
			writer.Write(send_notifications_[i]);
		}

		#endregion
	}

	private void writeV16(BinaryWriter writer){
		#region VERSION 16
		writer.Write(linked_with_facebook_);
		writer.Write(set_achieved_flurry_events_);
		writer.Write(last_daily_.Ticks);
		writer.Write(current_dailys_.Count);
		for(int i=0; i<current_dailys_.Count; i++){
			current_dailys_[i].Write(writer);
		}
		#endregion
	}

	private void writeV17(BinaryWriter writer){
		#region VERSION 17
		writer.Write(has_created_challenge_);
		#endregion
	}

	private void writeV18(BinaryWriter writer){
		#region VERSION 18
		writer.Write(welcome_package_presented_);
		writer.Write(has_bought_welcome_package_);
		#endregion
	}

	private void writeV19(BinaryWriter writer){
		#region VERSION 19
		writer.Write(xmas_package_presented_);
		writer.Write(has_bought_xmas_package_);
		#endregion
	}

	/// <summary>
	/// Saves the game to player prefs using binary writer.
	/// </summary>
	public void SaveToPlayerPrefs(){
		Debug.Log("SaveToPlayerPrefs");
		MemoryStream stream = new MemoryStream();
		BinaryWriter writer = new BinaryWriter(stream);
		Save(writer);
		// PlayerPrefs holds only strings, so the bytes are stored as Base64 under the key
		// CareerProgress.
		string sg = Convert.ToBase64String(stream.ToArray());
		PlayerPrefs.SetString("CareerProgress", sg);
		writer.Close();
	}

	/// <summary>
	/// Load from the given BinaryReader stream.
	/// </summary>
	/// <param name="reader">Reader.</param>
	public bool Load(BinaryReader reader){
		if (reader == null) return false;
		#region VERSION 0
		try {
			version_ = reader.ReadInt32();
			// An older save is rejected here; every field except version_ keeps its previous
			// value.
			if (version_ < RELEASE_VERSION){ // discard save games starting from the debug builds and below.
				return false;
			} else { // load save game from version 0 on.
				last_gameupdate_ = new DateTime(reader.ReadInt64());
				time_left_ = new DateTime(reader.ReadInt64());
				started_career_ = reader.ReadBoolean();

				music_volume_ = reader.ReadSingle();
				soundfx_volume_ = reader.ReadSingle();

				accepted_online_ = reader.ReadBoolean();
				nationality_ = reader.ReadString();
				username_ = reader.ReadString();
				if (version_ <= SaveGame.v1_5_VERSION){
					// Saves at or below v1_5 always load with the online service not accepted.
					accepted_online_ = false;
					reader.ReadInt32(); // skip this. using string based community ids since v1_6_VERSION
				}
				else{
					community_id_ = reader.ReadString();
				}
				facebook_id_ = reader.ReadString();

				current_cash_ = reader.ReadInt32();

				current_premium_ = reader.ReadInt32();
				current_xp_ = reader.ReadInt32();
				
				last_vehicle_ = reader.ReadInt32();
				last_active_cam_ = reader.ReadInt32();
				
				times_bought_prem_ = reader.ReadInt32();
				minutes_played_ = reader.ReadInt32();
				
				bought_trackslots_ = reader.ReadInt32();

				battery_status_ = reader.ReadInt32();
				last_battery_drain_ = new DateTime(reader.ReadInt64());
				had_freerecharge_ = reader.ReadBoolean();

				events_until_rating_ = reader.ReadInt32();

				// These are separate ifs, not else-ifs, so a save reads every block up to its own
				// version.
				if (version_ > SaveGame.v1_3_VERSION){
					loadV14(reader);
				} if (version_ > SaveGame.v1_5_VERSION){
					loadV16(reader);
				} if (version_ > SaveGame.v1_6_VERSION){
					loadV17(reader);
				} if (version_ > SaveGame.v1_7_VERSION){
					loadV18(reader);
				} if (version_ > SaveGame.v1_8_VERSION){
					loadV19(reader);
				}

				int cnt = 0;
				race_results_.Clear();
				cnt = reader.ReadInt32();
				for(int i=0; i<cnt; i++){
					RaceResult newevent = new RaceResult();
					newevent.Read(reader, version_);
					race_results_.Add(newevent);
				}

				// The stored version is passed on so these readers can follow the saved layout.
				comp_result_.Read(reader, version_);
				last_comp_.Read(reader, version_);

				bought_vehicles_.Clear();
				cnt = reader.ReadInt32();				
				for(int i=0; i<cnt; i++){
					BoughtVehicleStatus newvehicle = new BoughtVehicleStatus();
					newvehicle.Read(reader);
					bought_vehicles_.Add(newvehicle);					
				}

				cnt = reader.ReadInt32();
				// The arrays take the saved length, whatever their default size was. A save with 4
				// powerup slots gives a 4-slot array.
				Array.Resize(ref bought_powerups_, cnt);
				for(int i=0; i<cnt; i++){
					bought_powerups_[i] = reader.ReadInt32();
				}

				cnt = reader.ReadInt32();
				Array.Resize(ref shown_tutorial_screens_, cnt);
				for (int i=0; i<cnt; i++){
					shown_tutorial_screens_[i] = reader.ReadBoolean();
				}

				cnt = reader.ReadInt32();
				for(int i=0; i<cnt; i++){
					ObjectiveStatus newstatus = new ObjectiveStatus();
					newstatus.Read(reader);
					completed_objectives_.Add(newstatus);
				}

				delivery_list_.Clear();
				cnt = reader.ReadInt32();				
				for(int i=0; i<cnt; i++){
					DeliveryDesc newdeliver = new DeliveryDesc();
					newdeliver.Read(reader);
					delivery_list_.Add(newdeliver);					
				}

				bought_storepacks_.Clear();
				cnt = reader.ReadInt32();
				for(int i=0; i<cnt; i++){
					bought_storepacks_.Add(reader.ReadString());
				}

				#region VERSION 5 (v1.3)
				stats_.Read(reader);
				
				#endregion
				// This runs after every successful load and resets premium above 10000 to 0.
				applyValueCorrection();
				#endregion
			}
		}
		catch(Exception e){
			// Running past the end or reading malformed data ends here. Fields read before the
			// failure keep their new values.
			StaticDbg.__LOG("Tried to load version " + version_ + ". Exception: Failed to load savegame " + e);
			return false;
		}
		return true;
	}

	private void loadV14(BinaryReader reader){
		#region VERSION 14
		last_saved_ = reader.ReadString();

		telemetry_disabled_ = reader.ReadBoolean();
		
		played_competitions_ = reader.ReadBoolean();

		current_playerlvl_ = reader.ReadInt32();
		
		send_notifications_.Clear();
		int cnt = reader.ReadInt32();
		for (int i=0; i<cnt; i++){
			send_notifications_.Add(reader.ReadInt32());
		}
		#endregion
	}

	private void loadV16(BinaryReader reader){
		#region VERSION 16
		linked_with_facebook_ = reader.ReadBoolean();
		set_achieved_flurry_events_ = reader.ReadBoolean();
		last_daily_ = new DateTime(reader.ReadInt64());
		current_dailys_.Clear();
		int cnt = reader.ReadInt32();
		for(int i=0; i<cnt; i++){
			ObjectiveStatus o = new ObjectiveStatus();
			o.Read(reader);
			current_dailys_.Add(o);
		}
		#endregion
	}

	private void loadV17(BinaryReader reader){
		#region VERSION 17
		has_created_challenge_ = reader.ReadBoolean();
		#endregion
	}

	private void loadV18(BinaryReader reader){
		#region VERSION 18
		welcome_package_presented_ = reader.ReadBoolean();
		has_bought_welcome_package_ = reader.ReadBoolean();
		#endregion
	}

	private void loadV19(BinaryReader reader){
		#region VERSION 19
		xmas_package_presented_ = reader.ReadBoolean();
		has_bought_xmas_package_ = reader.ReadBoolean();
		#endregion
	}

	/// <summary>
	/// Loads the game from a binary stream in PlayerPrefs.
	/// </summary>
	public bool LoadFromPlayerPrefs(){
		Debug.Log ("LoadFromPlayerPrefs");
		string base64String = PlayerPrefs.GetString("CareerProgress");
		byte[] contentAsBytes = Convert.FromBase64String(base64String);
		MemoryStream stream = new MemoryStream(contentAsBytes);
		BinaryReader reader = new BinaryReader(stream);
		bool success = Load(reader);
         Debug.Log("success " + success + " " + base64String);
		reader.Close();

		return success;
	}
	#endregion

	#region Daily Challenges

	public ObjectiveStatus GetDailyChallengeStatus(int id){
		for(int i=0; i<current_dailys_.Count; i++){
			if (current_dailys_[i] != null && current_dailys_[i].id_ == id){
				return current_dailys_[i];
			}
		}
		return null;
	}

	public List<int> GetDailyChallengeIDs(){
		List<int> ids = new List<int>();
		for (int i=0; i<current_dailys_.Count; i++){
			ids.Add(current_dailys_[i].id_);
		}
		return ids;
	}

	/// <summary>
	/// Adds the daily challenge.
	/// </summary>
	/// <param name="id">Identifier. Set -1 to discard this call!</param>
	public void AddDailyChallenge(int id){
		if (id < 0){
			return;
		}
		// Each added challenge restarts the DaysSinceLastDaily count. Negative ids change nothing.
		last_daily_ = DateTime.Now;
		current_dailys_.Add(new ObjectiveStatus(id, 0));
	}

	public void CompleteDailyChallenge(Challenge challenge){
		for (int i=0; i<current_dailys_.Count; i++){
			// Rewards are paid only if the challenge is still listed, and only the first matching
			// entry is removed.
			if (current_dailys_[i].id_ == challenge.id_){
				current_cash_ += challenge.GetCashReward();
				current_premium_ += challenge.GetPremiumReward();
				current_dailys_.RemoveAt(i);
				break;
			}
		}
	}

	#endregion

	#region DEBUG FUNCTIONS

	private void applyValueCorrection(){
		if (current_premium_ > 10000){
			current_premium_ = 0;
		}
	}

	#endregion

	#region MP FUNCTIONS
	public void Merge(SaveGame other_save){
		StaticDbg.__LOG("Merging save");
	}

	public bool compareWithSave(SaveGame other_save){
		// Two saves count as matching when they share a timestamp, when neither has seen the
		// career start screen, or when xp, cash and premium are all equal.
		if (last_saved_ == other_save.SaveTimeStamp){
			return true;
		}
		if (!wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN) && !other_save.wasTutorialScreenShown(TutorialScreens.CAREER_START_SCREEN))
			return true;
		if (current_xp_ == other_save.current_xp_ && current_cash_ == other_save.current_cash_ && current_premium_ == other_save.current_premium_)
			return true;
		return false;
	}
	#endregion

	#endregion
}
