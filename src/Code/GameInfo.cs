/*
 * Holds the settings and progress of the current play session so menus and race states can share
 * them. The settings cover the chosen series, cup, event, AI setup, vehicle, objectives,
 * challenges, rewards, promotion, competition text and restart count. SetEventInfo,
 * SetTutorialEvent and SetCustomTrack each zero the restart count and overwrite the event fields,
 * with different choices of cup name, AI config, battery cost and upgrade permission. Reset swaps
 * in fresh event, result and reward objects. GetAIUpgradeStatus derives AI upgrade levels per slot
 * from the event's AI upgrades and the player's vehicle_upgradestatus_.
 */
using UnityEngine;

using System.Collections.Generic;

public class GameInfo : MonoBehaviour {

	Objective[] current_objectives_;
	Challenge[] current_challenges_;
	VehicleDescription selected_vehicle_;
	MaterialSwitch material_switch_;

	/// <summary>
	/// Series, cup, event and AI data live here together, so Reset can drop them all at once by
	/// replacing this object.
	/// </summary>
	GameEventInfo	event_info_ = new GameEventInfo();

	public VehicleDescription[] allowed_vehicles_;

	/// <summary>
	/// Per-slot upgrade levels of the player's vehicle; GetAIUpgradeStatus compares the event's AI
	/// levels against these slot by slot.
	/// </summary>
	public float[] vehicle_upgradestatus_ = new float[4];
	public int num_human_players_ = 1;

	public string SelectedSeries {
		get {
			return event_info_.selected_series_;
		}
		set {
			event_info_.selected_series_ = value;
		}
	}
	public string SelectedCup {
		get {
			return event_info_.selected_cup_;
		}
	}
	public EventConfig SelectedEvent {
		get {
			return event_info_.selected_event_;
		}
	}
	public AiConfig SelectedAIConfig {
		get {
			return event_info_.ai_config_;
		}
	}
	public Objective[] SelectedObjectives {
		get {
			return current_objectives_;
		}
	}

	public Challenge[] SelectedChallenges {
		get {
			return current_challenges_;
		}
	}

	/// <summary>
	/// Series race setup: the event is picked from the group by selected_track, the AI config comes
	/// from the series and the AI upgrades from the group, and any material override is cleared.
	/// Without save data, unlocked_event_ and the upcoming challenge keep their earlier values.
	/// </summary>
	public void	SetEventInfo(EventSeries series, EventGroupDescription eventgroup, int selected_track, int req_battery, SaveGame savedata) {
		event_info_.selected_cup_ = series.SeriesName;
		event_info_.selected_event_ = eventgroup.GetEvent(selected_track);
		event_info_.ai_config_ = series.ai_config_;
		event_info_.ai_upgrades_ = eventgroup.ai_upgrades_;
		material_switch_ = null;
		restarts_ = 0;
		battery_required_ = req_battery;
		allow_upgrades_ = true;

		if(savedata == null) {
			return;
		}

		RaceResult result = savedata.GetRaceResult(event_info_.selected_event_.id_);
		// A best rank of 0 or below means the event has no recorded finish, so the series supplies
		// the event that finishing it would unlock; otherwise -1 marks that nothing new unlocks.
		if(result.best_rank_ <= 0 && event_info_.selected_event_ != null) {
			unlocked_event_ = series.GetNextUnlockableEventID(event_info_.selected_event_.id_);
		} else {
			unlocked_event_ = -1;
		}

		// Only local time attack prepares a new upload description; in other modes
		// upcoming_challenge_ keeps whatever it held.
		if(event_info_.selected_event_.mode_ == GameModeTypes.TIME_ATTACK_LOCAL) {
			upcoming_challenge_ = new ChallengeUploadDescription(true);
			// People don't run local challenges => Always use the CommunityID
			upcoming_challenge_.SetChallengeData(SingletonManager.SaveGame.CommunityID, string.Empty);
		}
	}

	/// <summary>
	/// Tutorial runs carry no AI config, and the battery requirement and upgrade permission stay as
	/// the last setup left them.
	/// </summary>
	public void SetTutorialEvent(EventConfig selected_event) {
		restarts_ = 0;

		event_info_.selected_cup_ = "TUTORIAL";
		event_info_.selected_event_ = selected_event;

		event_info_.ai_config_ = null;
	}
	/// <summary>
	/// Custom tracks get an empty cup name and no AI config, while the battery cost and upgrade
	/// permission come from the caller.
	/// </summary>
	public void SetCustomTrack(EventConfig custom_track, int required_battery, bool allow_upgrades) {
		restarts_ = 0;
		battery_required_ = required_battery;
		allow_upgrades_ = allow_upgrades;

		event_info_.selected_cup_ = string.Empty;
		event_info_.selected_event_ = custom_track;

		event_info_.ai_config_ = null;
	}
	public void SetObjectives(Objective[] objectives) {
		current_objectives_ = objectives;
	}
	public void SetChallenges(Challenge[] challenges) {
		current_challenges_ = challenges;
	}
	public void	SetUpcomingCarReward(UpcomingCarReward reward) {
		upcoming_car_reward_ = reward;
	}
	public void SetAllowedVehicles(List<VehicleDescription> vehicles) {
		// The list is copied into a new array, so changing the list afterwards does not change
		// allowed_vehicles_.
		allowed_vehicles_ = vehicles.ToArray();
	}

	/// <summary>
	/// Challenges, allowed vehicles, restarts, upgrade status and promotion data are not touched
	/// here.
	/// </summary>
	public void	Reset() {
		event_info_ = new GameEventInfo();
		last_result_  = new LastResult();
		upcoming_car_reward_ = new UpcomingCarReward();

		current_objectives_ = null;

		selected_vehicle_ = null;
	}

	// Score
	public	LastResult	last_result_  = new LastResult();
	// Rewards
	public	UpcomingCarReward	upcoming_car_reward_ = new UpcomingCarReward();
	/// <summary>
	/// -1 marks "none" for these three ids.
	/// </summary>
	public	int			last_vehicle_ = -1;
	public int unlocked_event_ = -1;
	public int unlocked_vehicle_ = -1;

	public VehicleDescription GetVehicleDescriptionFromID(int vehicle_id) {
		// Returns null when no vehicles are set, when the id is negative, or when nothing matches;
		// null entries in the array are skipped.
		if(allowed_vehicles_ == null || vehicle_id < 0) {
			return null;
		}

		for(int ii = 0; ii < allowed_vehicles_.Length; ++ii) {
			if(allowed_vehicles_[ii] != null && allowed_vehicles_[ii].id_ == vehicle_id) {
				return allowed_vehicles_[ii];
			}
		}

		return null;
	}

	// Get an AI upgradestatus that doesn't exceed the previously accumulated vehicle_upgradestatus_
	// While adjusting the AI difficulty for higher number of AI's
	public float[] GetAIUpgradeStatus(int num_ai) {
		// With no event AI upgrades, the player's own array is returned itself rather than a copy,
		// so writing into the result changes vehicle_upgradestatus_.
		if(event_info_.ai_upgrades_ == null || event_info_.ai_upgrades_.Length <= 0) {
			return vehicle_upgradestatus_;
		}
		// A single AI gets the event's upgrade array as is, also without copying.
		if(num_ai <= 1) {
			return event_info_.ai_upgrades_;
		}

		// Per slot: if the player is already above the AI level, the AI keeps its level; otherwise
		// the AI level drops by 0.1 per AI beyond the first but never below the player. Example
		// with 3 AI and an AI level of 0.8: the boost is 0.2, so a player at 0.5 gives 0.6, a
		// player at 0.7 gives 0.7, and a player at 0.9 gives 0.8.
		float[] ai_upgradestatus = new float[event_info_.ai_upgrades_.Length];
		for(int ii = 0; ii < ai_upgradestatus.Length; ++ii) {
			if(vehicle_upgradestatus_[ii] > event_info_.ai_upgrades_[ii]) {
				ai_upgradestatus[ii] = event_info_.ai_upgrades_[ii];
			} else {
				// Depending on the number of AI add difficultyboost
				float diffboost = 0.1f * (num_ai - 1);
				if(event_info_.ai_upgrades_[ii] - diffboost > vehicle_upgradestatus_[ii]) {
					ai_upgradestatus[ii] = event_info_.ai_upgrades_[ii] - diffboost;
				} else {
					ai_upgradestatus[ii] = vehicle_upgradestatus_[ii];
				}
			}
		}

		return ai_upgradestatus;
	}

	public VehicleDescription		SelectedVehicle {
		get {
			return selected_vehicle_;
		}
		set {
			selected_vehicle_ = value;
		}
	}
	public MaterialSwitch		OverrideMaterialSwitch {
		get {
			return material_switch_;
		}
		set {
			material_switch_ = value;
		}
	}

	// Total Restarts
	public int			restarts_		= 0;

	// Intro has been played
	bool	was_in_gamescene_ = false;
	public bool		WasInGamescene {
		get {
			return was_in_gamescene_;
		}
		set {
			was_in_gamescene_ = value;
		}
	}

	// Skybox
	public int			selected_skybox_ = 0;

	// Cheats
	bool		cheat_active_ = false;
	public bool		CheatsActive {
		get {
			return cheat_active_;
		}
	}

	// Competitions
	string		competition_terms_ = string.Empty;
	string		credentials_txt_   = string.Empty;
	string		leaderboard_name_  = string.Empty;

	public string	CompetitionTerms {
		get {
			return competition_terms_;
		}
		set {
			competition_terms_ = value;
		}
	}
	public string	CompetitionCredentialsText {
		get {
			return credentials_txt_;
		}
		set {
			credentials_txt_ = value;
		}
	}
	public string	CompetitionLBName {
		get {
			return leaderboard_name_;
		}
		set {
			leaderboard_name_ = value;
		}
	}

	// Upcoming challenge
	ChallengeUploadDescription upcoming_challenge_;
	public ChallengeUploadDescription UpcomingChallenge {
		get {
			return upcoming_challenge_;
		}
		set {
			upcoming_challenge_ = value;
		}
	}

	/// <summary>
	/// Stays 1 until SetEventInfo or SetCustomTrack sets it.
	/// </summary>
	int battery_required_ = 1;
	public int BatteryChargesRequired {
		get {
			return battery_required_;
		}
	}

	bool allow_upgrades_ = true;
	public bool AllowUpgrades {
		get {
			return allow_upgrades_;
		}
	}

	public List<int>	upcoming_lbs_ = new List<int>();

	float xp_boost_ = 0f;
	public float XPBoost {
		get {
			return xp_boost_;
		}
		set {
			xp_boost_ = value;
		}
	}

	PromotionInfo promotion_info_ = new PromotionInfo();
	public float PromotionXPBoost {
		get {
			// only evaluates to TRUE if the selected vehicle is the actual promotion vehicle
			return selected_vehicle_ != null && selected_vehicle_.id_ == promotion_info_.vehicle_ ? promotion_info_.xp_bonus_ : 0f;
		}
	}

	public float PromotionPriceReduction {
		get {
			return promotion_info_.price_reduction_;
		}
	}

	public int PromotionVehicle {
		get {
			return promotion_info_.vehicle_;
		}
	}

	/// <summary>
	/// Returns the stored object itself, so changes made through it alter what PromotionXPBoost,
	/// PromotionPriceReduction and PromotionVehicle report.
	/// </summary>
	public PromotionInfo CurrentPromotion {
		get {
			return promotion_info_;
		}
	}
}
