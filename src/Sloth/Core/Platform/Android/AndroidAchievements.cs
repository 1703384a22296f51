/*
 * Play Games implementation of the achievement manager, which matches platform identifiers against
 * each asset's google_id_. FetchAchievementData reads every achievement's metadata, applies it to
 * matching assets and records the rest as unmanaged, then reports success or failure through the
 * stored callback. Unlocks go out by google_id_, and the unlock-succeeded event feeds back into
 * achievementCompleted to mark the asset or unmanaged entry done. The other events are only
 * logged.
 */
using UnityEngine;
using System.Collections.Generic;

public class AndroidAchievements : AchievementManager
{
	public override void FetchAchievementData(PlatformCallback callback)
	{
		// Overwrites the shared callback_, including any value set through CurrentCallback. A null
		// argument clears it.
		callback_ = callback;

		StaticDbg.__LOG("FetchAchievementData");
		List<GPGAchievementMetadata> achievementMetadata = PlayGameServices.getAllAchievementMetadata();

		// Null or empty metadata counts as a failed fetch: the callback gets false and both
		// fetched flags keep their old values.
		if (achievementMetadata == null || achievementMetadata.Count <= 0)
		{
			if (achievementMetadata == null)
				StaticDbg.__LOG("achievementMetadata == null");
			else
				StaticDbg.__LOG("achievementMetadata " + achievementMetadata.Count);

			if (callback_ != null)
				callback_(false);

			return;
		}

		// Both flags are set before the loop, since one metadata list carries both definitions and
		// status.
		fetched_definition_ = true;
		fetched_status_ = true;

		for (int i = 0; i < achievementMetadata.Count; ++i)
		{
			Achievement ach = GetAchievementByIdentifier(achievementMetadata[i].achievementId);
			if (ach != null)
			{
				ach.SetStatus(achievementMetadata[i]);
			}
			else
			{
				// An identifier with no asset is stored as unmanaged, with completed set when its
				// state equals 0.
				addUnmanagedAchievement(achievementMetadata[i].achievementId, achievementMetadata[i].state == 0);
			}
		}

		if (callback_ != null)
			callback_(true);
	}

	public override void UpdateAchievementStatus()
	{
		// Passes null, so a refresh also drops any callback stored by an earlier fetch.
		FetchAchievementData(null);
	}

	public override void ShowAchievementUI()
	{
		PlayGameServices.showAchievements();
		// While this flag is set, a later resume skips silent authentication, until
		// IsAuthenticated or an authentication event clears it.
		Platform.Instance.ForceNativeSignInCheck();
	}

	protected override void registerListeners()
	{
		GPGManager.unlockAchievementFailedEvent += unlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent += unlockAchievementSucceededEvent;
		GPGManager.incrementAchievementFailedEvent += incrementAchievementFailedEvent;
		GPGManager.incrementAchievementSucceededEvent += incrementAchievementSucceededEvent;
		GPGManager.revealAchievementFailedEvent += revealAchievementFailedEvent;
		GPGManager.revealAchievementSucceededEvent += revealAchievementSucceededEvent;
	}

	protected override void unregisterListeners()
	{
		GPGManager.unlockAchievementFailedEvent -= unlockAchievementFailedEvent;
		GPGManager.unlockAchievementSucceededEvent -= unlockAchievementSucceededEvent;
		GPGManager.incrementAchievementFailedEvent -= incrementAchievementFailedEvent;
		GPGManager.incrementAchievementSucceededEvent -= incrementAchievementSucceededEvent;
		GPGManager.revealAchievementFailedEvent -= revealAchievementFailedEvent;
		GPGManager.revealAchievementSucceededEvent -= revealAchievementSucceededEvent;
	}

	protected override void unlockAchievement(Achievement achievement, bool show_toast)
	{
		// Managed achievements are unlocked by their google_id_, the same key that
		// achievementCompleted later matches on.
		unlockAchievement(achievement.google_id_, show_toast);
	}

	protected override void unlockAchievement(string identifier, bool show_toast)
	{
		StaticDbg.__LOG("unlockAchievement " + identifier);
		PlayGameServices.unlockAchievement(identifier, show_toast);
	}

	protected override Achievement GetAchievementByIdentifier(string identifier)
	{
		if (achievements_ == null)
		{
			StaticDbg.__LOG("no achievements found");
			return null;
		}

		for (int i = 0; i < achievements_.Length; ++i)
		{
			if (achievements_[i].google_id_ == identifier)
				return achievements_[i];
		} 

		return null;
	}

	void unlockAchievementFailedEvent(string achievementId, string error)
	{
		StaticDbg.__LOG("unlockAchievementFailedEvent. achievementId: " + achievementId +  ", error: " + error);
	}

	void unlockAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
	{
		StaticDbg.__LOG("unlockAchievementSucceededEvent. achievementId: " + achievementId + ", newlyUnlocked: " + newlyUnlocked);
		
		// The achievement is marked done locally only after the platform confirms the unlock.
		achievementCompleted(achievementId);
	}

	void incrementAchievementFailedEvent(string achievementId, string error)
	{
		StaticDbg.__LOG("incrementAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
	}
	
	void incrementAchievementSucceededEvent(string achievementId, bool newlyUnlocked)
	{
		StaticDbg.__LOG("incrementAchievementSucceededEvent. achievementId: " + achievementId + ", newlyUnlocked: " + newlyUnlocked);
	}

	void revealAchievementFailedEvent(string achievementId, string error)
	{
		StaticDbg.__LOG("revealAchievementFailedEvent. achievementId: " + achievementId + ", error: " + error);
	}
	
	void revealAchievementSucceededEvent(string achievementId)
	{
		StaticDbg.__LOG("revealAchievementSucceededEvent: " + achievementId);
	}
}
