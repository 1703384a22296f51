/*
 * Singleton base that keeps the achievement assets loaded from Resources and routes reports to
 * platform hooks that subclasses override; here those hooks do nothing. Awake registers listeners,
 * Start loads the Achievement assets and then fetches platform data if the user is already
 * authenticated, and OnDestroy unregisters. Reports look an achievement up by name and hand it to
 * unlockAchievement or setAchievementProgress. Identifiers the platform knows but no asset matches
 * are kept in unmanaged_achievements_, whose completed flags are set by addUnmanagedAchievement
 * and achievementCompleted.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementManager : ComponentSingleton<AchievementManager>
{
	protected PlatformCallback callback_;
	/// <summary>
	/// Null until loadAchievements runs in Start, so lookups made before then return null.
	/// </summary>
	protected Achievement[] achievements_;

	protected bool fetched_definition_;
	protected bool fetched_status_;
	/// <summary>
	/// Holds at most one entry per identifier, because addUnmanagedAchievement merges repeats.
	/// </summary>
	protected List<UnmanagedAchievement> unmanaged_achievements_ = new List<UnmanagedAchievement >();

	public PlatformCallback CurrentCallback {
		set { callback_ = value; }
	}

	public bool FetchedAchievementDefinition {
		get { return fetched_definition_; }
	}

	public bool FetchedAchievementStatus {
		get { return fetched_status_; }
	}

	public override void Awake()
	{
		base.Awake();
		registerListeners();
	}

	void Start()
	{
		// Loading has to come before the fetch, because the fetch matches platform data against
		// these assets.
		loadAchievements();

		if (Platform.Instance.IsAuthenticated())
			FetchAchievementData(null);
	}

	void OnDestroy()
	{
		unregisterListeners();
	}

	public Achievement GetAchievement(string name)
	{
		if (achievements_ == null)
		{
			StaticDbg.__LOG("no achievements found");
			return null;
		}

		// Linear search by asset name, and the first match wins.
		for (int i = 0; i < achievements_.Length; ++i)
		{
			if (achievements_[i].name == name)
				return achievements_[i];
		} 

		return null;
	}

	public bool ReportAchievementDone(string name, bool show_toast)
	{
		Achievement achievement = GetAchievement(name);
		if (achievement == null)
		{
			StaticDbg.__LOG("achievement with name " + name + " does not exist");
			return false;
		}

		unlockAchievement(achievement, show_toast);

		return true;
	}

	public bool ReportAchievementProgress(string name, float value)
	{
		Achievement achievement = GetAchievement(name);
		if (achievement == null)
		{
			StaticDbg.__LOG("achievement with name " + name + " does not exist");
			return false;
		}

		setAchievementProgress(achievement, value);

		return true;
	}

	public virtual void FetchAchievementData(PlatformCallback callback)
	{
	}

	public virtual void UpdateAchievementStatus()
	{
	}

	public virtual void ShowAchievementUI()
	{
	}

	public virtual void CompleteNonManagedAchievement(string identifier, bool show_toast)
	{
		// The unlock is skipped only when the identifier is already recorded as completed. Unknown
		// or incomplete identifiers are unlocked.
		for (int i = 0; i < unmanaged_achievements_.Count; ++i)
		{
			if (unmanaged_achievements_[i].identifier_ == identifier)
			{
				if (unmanaged_achievements_[i].completed_)
					return;

				break;
			}
		}

		unlockAchievement(identifier, show_toast);
	}

	protected virtual void registerListeners()
	{
	}

	protected virtual void unregisterListeners()
	{
	}

	protected virtual Achievement GetAchievementByIdentifier(string identifier)
	{
		return null;
	}

	protected virtual void unlockAchievement(Achievement achievement, bool show_toast)
	{
	}

	protected virtual void unlockAchievement(string identifier, bool show_toast)
	{
	}

	protected virtual void setAchievementProgress(Achievement achievement, float value)
	{
	}

	private void loadAchievements()
	{
		// Array.Resize on a null array allocates a new one, so achievements_ ends up the same
		// length as the loaded asset list.
		Object[] assets = Resources.LoadAll("Achievements", typeof(Achievement));
		if (assets == null)
		{ 
			StaticDbg.__LOG("Found 0 achievements");
			return;
		}

		System.Array.Resize(ref achievements_, assets.Length);

		for (int i = 0; i < assets.Length; ++i) 
		{
			achievements_[i] = assets[i] as Achievement;
		}
	}

	protected void addUnmanagedAchievement(string identifier, bool completed)
	{
		for (int i = 0; i < unmanaged_achievements_.Count; ++i)
		{
			if (unmanaged_achievements_[i].identifier_ == identifier)
			{
				// Completion only moves from false to true. A later report of false never clears
				// it.
				if (completed && !unmanaged_achievements_[i].completed_)
				{
					unmanaged_achievements_[i].completed_ = completed;
				}
				return;
			}
		}

		unmanaged_achievements_.Add(new UnmanagedAchievement(identifier, completed));
	}

	protected void achievementCompleted(string identifier)
	{
		Achievement achievement = GetAchievementByIdentifier(identifier);
		if (achievement != null)
			achievement.Completed = true;
		else 
		{
			// Reached only for identifiers with no matching asset. Every entry with that
			// identifier is marked, and identifiers that are tracked nowhere are ignored.
			for (int i = 0; i < unmanaged_achievements_.Count; ++i)
			{
				if (unmanaged_achievements_[i].identifier_ == identifier)
				{
					unmanaged_achievements_[i].completed_ = true;
				}
			}
		}
	}
}
