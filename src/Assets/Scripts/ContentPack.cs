using System;
using UnityEngine;

/// <summary>
/// Contains all kind of data used by the game. Also used to pack custom data as your own tracks.
/// To modify the content of your game session or add custom game data, duplicate the file ContentPackDefault
/// and add/modify your own data there.
/// </summary>
public class ContentPack : ScriptableObject
{
    public EventSeriesGroup[]           series_group_;          //!< cup/season/series grouping
    public VehicleDescription[]         vehicle_descriptions_;  //!< vehicle description, includes riders
    public VehicleUpgradeDescription[]  vehicle_upgrades_;      //!< vehicles upgrade view description
    public Objective[]                  objectives_;            //!< new objectives when racing challenges
    public Challenge[]                  daily_challenges_;      //!< new daily and weekly challenges
    public Booster[]                    booster_;               //!< new booster for objectives
    public TrackDescription[]           tracks_;                //!< track description, part of custom track pack

    /// <summary>
    /// Adding a serie group to the game
    /// </summary>
    /// <param name="content">Takes the array containing all series groups and add the elements to it</param>
    public void AddSeriesContent(ref EventSeriesGroup[] content)
    {
        // An empty or null pack leaves content untouched, so a null content stays null. Every
        // Add*Content method below follows this same append pattern.
        if (series_group_ != null && series_group_.Length > 0)
        {
            // The old length is read before resizing so the pack's entries land after the existing
            // ones. For example, 3 existing groups plus 2 from the pack gives length 5, with the
            // new groups at indices 3 and 4.
            int old_size = (content == null) ? 0 : content.Length;
            // A null target gets a new array, because Array.Resize cannot be used to read an old
            // length from it. The ref parameter is needed because both branches replace the
            // caller's array reference.
            if (content == null)
                content = new EventSeriesGroup[series_group_.Length];
            else
                Array.Resize(ref content, content.Length + series_group_.Length);
            // Entries are appended in pack order and never checked for duplicates, so adding the
            // same pack twice lists its entries twice.
            for (int i = 0; i < series_group_.Length; ++i)
                content[i + old_size] = series_group_[i];
        }
    }

    /// <summary>
    /// Add new vehicles/riders to the game
    /// </summary>
    /// <param name="content">Takes the array containing all vehicles and add the elements to it</param>
    public void AddVehiclesContent(ref VehicleDescription[] content)
    {
        if (vehicle_descriptions_ != null && vehicle_descriptions_.Length > 0)
        {
            // The target is grown and never shrunk, and the existing entries keep their positions.
            int old_size = (content == null) ? 0 : content.Length;
            if (content == null)
                content = new VehicleDescription[vehicle_descriptions_.Length];
            else
                Array.Resize(ref content, content.Length + vehicle_descriptions_.Length);
            for (int i = 0; i < vehicle_descriptions_.Length; ++i)
                content[i + old_size] = vehicle_descriptions_[i];
        }
    }

    /// <summary>
    /// Add new vehicles upgrade views to the game
    /// </summary>
    /// <param name="content">Takes the array containing all upgrades and add the elements to it</param>
    public void AddUpgradesContent(ref VehicleUpgradeDescription[] content)
    {
        if (vehicle_upgrades_ != null && vehicle_upgrades_.Length > 0)
        {
            int old_size = (content == null) ? 0 : content.Length;
            if (content == null)
                content = new VehicleUpgradeDescription[vehicle_upgrades_.Length];
            else
                Array.Resize(ref content, content.Length + vehicle_upgrades_.Length);
            for (int i = 0; i < vehicle_upgrades_.Length; ++i)
                content[i + old_size] = vehicle_upgrades_[i];
        }
    }

    /// <summary>
    /// Add new objective to the game
    /// </summary>
    /// <param name="content">Takes the array containing all objectives and add the elements to it</param>
    public void AddObjectivesContent(ref Objective[] content)
    {
        if (objectives_ != null && objectives_.Length > 0)
        {
            int old_size = (content == null) ? 0 : content.Length;
            if (content == null)
                content = new Objective[objectives_.Length];
            else
                Array.Resize(ref content, content.Length + objectives_.Length);
            for (int i = 0; i < objectives_.Length; ++i)
                content[i + old_size] = objectives_[i];
        }
    }
    
    /// <summary>
    /// Add new challenges to the game
    /// </summary>
    /// <param name="content">Takes the array containing all challenges and add the elements to it</param>
    public void AddChallengeContent(ref Challenge[] content)
    {
        if (daily_challenges_ != null && daily_challenges_.Length > 0)
        {
            int old_size = (content == null) ? 0 : content.Length;
            if (content == null)
                content = new Challenge[daily_challenges_.Length];
            else
                Array.Resize(ref content, content.Length + daily_challenges_.Length);
            for (int i = 0; i < daily_challenges_.Length; ++i)
                content[i + old_size] = daily_challenges_[i];
        }
    }

    /// <summary>
    /// Add new boosters to the game
    /// </summary>
    /// <param name="content">Takes the array containing all boosters and add the elements to it</param>
    public void AddBoosterContent(ref Booster[] content)
    {
        if (booster_ != null && booster_.Length > 0)
        {
            int old_size = (content == null) ? 0 : content.Length;
            if (content == null)
                content = new Booster[booster_.Length];
            else
                Array.Resize(ref content, content.Length + booster_.Length);
            for (int i = 0; i < booster_.Length; ++i)
                content[i + old_size] = booster_[i];
        }
    }

    /// <summary>
    /// Add new tracks to the game
    /// </summary>
    /// <param name="content">Takes the array containing all tracks and add the elements to it</param>
    public void AddTrackContent(ref TrackDescription[] content)
    {
        if (tracks_ != null && tracks_.Length > 0)
        {
            // Tracks follow the same append rule: a null or empty pack array adds nothing, and
            // existing tracks keep their indices.
            int old_size = (content == null) ? 0 : content.Length;
            if (content == null)
                content = new TrackDescription[tracks_.Length];
            else
                Array.Resize(ref content, content.Length + tracks_.Length);
            for (int i = 0; i < tracks_.Length; ++i)
                content[i + old_size] = tracks_[i];
        }
    }
}
