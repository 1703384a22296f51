/*
 * Runs the objectives menu as a game state. On entry it lays out daily challenges first and
 * objectives after them in one shared list of UI descriptors, then shows completed-versus-total
 * tier counts. Selecting an objective entry claims a completed tier: it advances the tier, grants
 * premium currency, may unlock an achievement, and marks the save to be written when the state is
 * left. The achievements button opens the platform UI, signing the user in first if needed.
 */
using UnityEngine;
using System.Collections;

public class Objectives : GameState
{
	public ObjectivesRewardDesc ui_;	
	public SharedTopMenu top_menu_;
	
	/// <summary>
	/// Set when a tier is claimed; OnLeave saves only when this is true.
	/// </summary>
	private bool needs_saving_ = false;	
	
	/// <summary>
	/// Offset into the descriptor list: objective o uses slot o + num_challenges_, so both loops
	/// that index objectives depend on it.
	/// </summary>
	private int num_challenges_ = 0;
	
	public override void OnLoad()
	{
	}

	public override void OnEnter( Hashtable info )
	{	
		needs_saving_ = false;
		num_challenges_ = 0;
		
		if ( top_menu_.IsTutorialActive() )
		{
			SingletonManager.SaveGame.setTutorialScreenShown(TutorialScreens.OBJECTIVE_MENU_INTRODUCTION);	
			SingletonManager.MenuScene.HideTutorialMessage( top_menu_.obj_icon_.transform.parent.gameObject, objectiveTutorialHidden );			
		}
				
		initObjectives();
		
		ui_.ShowPanel();
		ui_.Show();
		ui_.scroll_view_.ResetPosition();
		
		Platform.Instance.ForceNativeSignInCheck();
		ui_.ShowAchievementsButton( Platform.Instance.IsAuthenticated() );	
		top_menu_.SetMenuStyle(TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
		top_menu_.SetBackButton("LB_OBJECTIVES", this);
	}
	
	public override void OnLeave()
	{
		SingletonManager.disable_gameleft_info_ = false;
		ui_.ClearPanel();
		
		// OnOverride does not save, so claims made before another state is pushed on top are
		// written once this state is left.
		if ( needs_saving_ ) ManagedSaveData.Instance.Save();		
	}
	
	public override void OnOverride()
	{
		SingletonManager.disable_gameleft_info_ = false;
		ui_.ClearPanel();
	}
	
	public override void OnResume( Hashtable info )
	{
		top_menu_.SetBackButton( "LB_OBJECTIVES", this );
		ui_.ShowPanelInstantly();
	}

	public override void OnUpdate()
	{
	}
	
	public override bool HasPendingTasks()
	{
		return ui_.AnimationActive();
	}

	public override void OnGUIUpdate()
	{
	}
	
	private void OnExecuteBack()
	{
		ui_.HidePanel(false);
		SingletonManager.GameStateManager.popState();
	}
	
	private void initObjectives()
	{
		SaveGame  	save_game 	= SingletonManager.SaveGame;
		PlayerStats pstats 		= save_game.PlayerStats;
		Objective[] obj 		= SingletonManager.GameInfo.SelectedObjectives;
		Challenge[] chall		= SingletonManager.GameInfo.SelectedChallenges;
		
		// A null challenge array counts as zero challenges, so objectives start at slot 0.
		num_challenges_ = ( null == chall ) ? 0 : chall.Length;
		
		ui_.CreateObjectivesList( num_challenges_, obj.Length );
		
		int total_completed = 0;
		int total_num = 0;		
		ObjectivesDescriptor[] odescriptors = ui_.objectives_;
		
		if ( num_challenges_ > 0 )
		{
			for ( int o = 0; o < chall.Length; ++o )
			{		
				ObjectiveStatus ostatus = ( null == chall[o] ) ? null : save_game.GetDailyChallengeStatus(chall[o].id_);
				
				// A challenge with no entry or no saved status has its slot hidden, if the
				// descriptor list is long enough to have that slot.
				if ( null == chall[o] || null == ostatus )
				{
					if ( o < odescriptors.Length ) NGUITools.SetActive(odescriptors[o].gameObject, false);
					continue;
				}
				
				ui_.InitChallenge( o, chall[o], ostatus.status_);
			}		
		}
		
		for ( int o = 0; o < obj.Length; ++o )
		{	
			// For example, with 2 challenges, objective 0 goes in slot 2.
			int idx = o+num_challenges_;
		
			if ( null == obj[o] ) 
			{
				if ( idx < odescriptors.Length ) NGUITools.SetActive(odescriptors[idx].gameObject, false);
				continue;
			}
			
			// Each requirement is one tier and CurrentTier counts claimed tiers, so an objective
			// with 3 requirements at tier 1 adds 1 of 3.
			total_num 	+= obj[o].requirements_.Length;
			total_completed += obj[o].CurrentTier;
			ui_.InitObjective( idx, obj[o], pstats.GetValue(obj[o].statname_));
		}
		
		ui_.SetObjectiveOverview( total_completed, total_num );
	}
	
	public void OnObjectiveSelected(GameObject obj)
	{
		string obj_name = obj.transform.name;
		// The id is the text after the first underscore, so "obj_7" gives 7; a name with no
		// underscore is parsed whole.
		int o_id = System.Convert.ToInt32(obj_name.Substring( obj_name.IndexOf("_")+1 ));
		
		int total_num = 0;
		int total_obj_done = 0;
		int total_chall_done = 0;
		
		SaveGame  	save_game 	= SingletonManager.SaveGame;
		Objective[] obj_list 	= SingletonManager.GameInfo.SelectedObjectives;
					
		for (int o = 0; o < obj_list.Length; ++o)
		{
			int idx = o+num_challenges_;
			
			if ( obj_list[o].id_ == o_id )
			{
				int    value = save_game.PlayerStats.GetValue(obj_list[o].statname_);
				
				// Completion is checked against the current stat value before the tier is
				// advanced.
				bool isCompleted = obj_list[o].IsCompleted(value);
				
				if ( isCompleted )
				{
					
					needs_saving_ = true;
					int reward		 = obj_list[o].GetReward();
					string achi_id = obj_list[o].GetAchievementID();
					
					obj_list[o].CurrentTier++;
					
					// CurrentTier-1 is the tier that was just claimed.
					ui_.ShowBadgeRewardAnimation(idx, obj_list[o].CurrentTier-1);
					
					ui_.InitObjective( idx, obj_list[o], value );
					top_menu_.AddPremium( save_game.current_premium_, reward );
					save_game.CompleteObjectiveTier( obj_list[o], reward );
					
					// An empty achievement id means this tier unlocks no platform achievement.
					if ( achi_id != string.Empty )
					{
						AchievementManager.Instance.CompleteNonManagedAchievement( achi_id, true );							
						TelemetryUtils.SetAchievementUnlocked(obj_list[o].statname_+"_"+obj_list[o].CurrentTier);
					}
				}
				
			}
			
			total_num += obj_list[o].requirements_.Length;
			total_obj_done += obj_list[o].CurrentTier;
			// Counted after any claim above, so it reflects the tier that was just advanced.
			if ( obj_list[o].IsCompleted(save_game.PlayerStats.GetValue(obj_list[o].statname_)) ) ++total_chall_done;
		}
		
		ui_.SetObjectiveOverview( total_obj_done, total_num );
		
		top_menu_.SetObjectivesStatus(total_obj_done, total_num, total_chall_done);
	}
	
	private void objectiveTutorialHidden()
	{
		top_menu_.HideTutorial();
	}
	
	public void OnShowAchievements()
	{
		// Set before the external UI opens; OnLeave and OnOverride clear it again.
		SingletonManager.disable_gameleft_info_ = true;
		
		if ( Platform.Instance.IsAuthenticated() ) AchievementManager.Instance.ShowAchievementUI();
		else Platform.Instance.AuthenticateUser( OnAuthenticationFinished );
	}
	
	private void OnAuthenticationFinished( bool success )
	{
		if ( !success ) return;
		
		SingletonManager.disable_gameleft_info_ = true;
		AchievementManager.Instance.ShowAchievementUI();
	}
	
}
