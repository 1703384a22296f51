/*
 * Fills the statistics screen from the save game when the state is entered. Summed race counters,
 * won-event progress, and vehicle and upgrade progress are computed here and passed to
 * StatisticsUI, which then shows the player's name and picture and opens the window panel. Leaving
 * or being covered hides the UI, and back hides the panel and pops this state.
 */
using UnityEngine;
using System.Collections;

public class Statistics : GameState
{
	public StatisticsUI ui_;
	public SharedTopMenu top_menu_;

	public override void OnLoad ()
	{
	}

	public override void OnEnter (Hashtable info)
	{
		SaveGame save = SingletonManager.SaveGame;

		top_menu_.SetMenuStyle( TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack );
		top_menu_.SetBackButton( "LB_STATISTICS", this );

		SetCommonStats( save );
		SetEventStats( save );
		SetCarStats( save );

		ui_.Show();
		ui_.SetPlayerData( save.Username, save.FacebookID );
		ui_.window_.ShowPanel( null );
	}

	public override void OnLeave ()
	{
		ui_.Hide();
	}

	public override void OnOverride ()
	{
		top_menu_.SetBackButton( "LB_STATISTICS", this );
		ui_.Hide();
	}

	public override void OnResume (Hashtable info)
	{
		ui_.Show();
	}

	public override void OnUpdate ()
	{
	}

	public override bool HasPendingTasks ()
	{
		// The state reports pending work while the window's tween is still running.
		return ui_.window_.AnimationActive();
	}

	public override void OnGUIUpdate ()
	{
	}

	void OnExecuteBack()
	{
		ui_.window_.HidePanel( false, null );
		SingletonManager.GameStateManager.popState();
	}

	void SetCommonStats(SaveGame savedata)
	{
		PlayerStats stats = savedata.PlayerStats;
		// Values are passed by position, so the labels in StatisticsUI must be in this order:
		// content wins, friend rival wins, perfect laps, crashes. The first value sums cup,
		// elimination and rivals wins.
		int content_races 	= stats.GetValue( "CupRacesWon" ) + stats.GetValue( "EliminationRacesWon" ) + stats.GetValue( "RivalsRacesWon" );
		int friends_races 	= stats.GetValue( "FriendRivalsRacesWon" );
		int perfect_laps 	= stats.GetValue( "PerfectLaps" );
		int crashes 		= stats.GetValue( "TimesCrashed" );

		ui_.SetCommonStatistics( new string[]{content_races.ToString(), friends_races.ToString(), perfect_laps.ToString(), crashes.ToString()} );
	}

	void SetEventStats(SaveGame savedata)
	{
		int total_events 	= SingletonManager.MenuScene.GetNumTotalEvents();
		int won_events 		= savedata.GetNumWonRaces();
		float progress 		= (float)won_events / (float)total_events;

		// Only the displayed count is clamped to the total; progress is computed from the
		// unclamped count above.
		if(won_events > total_events) won_events = total_events;

		ui_.SetEventStatistics( won_events, total_events, progress );
	}

	void SetCarStats(SaveGame savedata)
	{
		int total_vehicles 		= SingletonManager.MenuScene.VehicleDescriptions.Length;
		int unlocked_vehicles 	= savedata.getNumBoughtVehicles();
		// Example: 10 vehicles and 50 bought upgrades give 50 / 200 = 0.25, shown as 25%.
		float upgrade_progress 	= (float)savedata.getTotalNumBoughtUpgrades()/(float)(total_vehicles * 20); // max upgrades per car is 20

		if(unlocked_vehicles > total_vehicles) unlocked_vehicles = total_vehicles;

		ui_.SetCarStatistics( unlocked_vehicles, total_vehicles, upgrade_progress );
	}
}
