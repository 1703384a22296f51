using System;
using UnityEngine;

/// <summary>
/// Implements the cup selection UI
/// Shows cups/series and lets selecting one of them
/// </summary>
public class CupSelectionUI : PositionTweenedPanel
{
    public CupDescriptor[] cups_;	//avaible cups
	public Transform enter_cup_tut_marker_;
    public UIWidget[] tutorial_hightlights_;

    /// <summary>
    /// Show the cup selection UI by activating its gameobject
    /// </summary>
    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
    }

    /// <summary>
    /// Hide the cup selection UI by deactivating its gameobject
    /// </summary>
    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Create the cups to be displayed by setup each cup with its data
    /// Requires a reference to a menu scene, a savegame and an UI atlas
    /// </summary>
    /// <param name="menuscene">A typical car or bike menu scene</param>
    /// <param name="savegame">A saved savegame</param>
    /// <param name="atlas">An UI atlas containing all necessary images for this UI</param>
    public void CreateCups(MenuSceneBase menuscene, SaveGame savegame, UIAtlas atlas)
    {
        // Old copies are removed first, so only one cup per series of the newly selected group
        // remains.
        ClearCups();

        int id = menuscene.SelectedSeriesGroup;
        EventSeriesGroup seriesgroup = menuscene.GetSelectedSeriesGroup();
        EventSeries[] series = seriesgroup.series_list_;

        // The array only grows. Extra slots from a larger earlier group stay null after ClearCups.
        if (cups_.Length < series.Length)
            Array.Resize(ref cups_, series.Length);

        // Create as many cups as needed for the selected series group
        for (int i = 0; i < series.Length; ++i)
        {
            EventSeries serie = series[i];

            // use the first cup as template
            CupDescriptor cup = null;
            if (i == 0)
            {
                // Slot 0 is the template and is reused as the first cup, so it must never be null.
                cup = cups_[0];
            }
            else
            {
                // create new cup from template and position it
                cups_[i] = Instantiate(cups_[0]) as CupDescriptor;
                cup = cups_[i];
                Utils.SetChild(cup.gameObject, transform);
                // Cups are spaced 360 units apart. For example, cup 2 sits 720 units to the right
                // of the template.
                Vector3 offset = new Vector3 (i * 360,0,0);
                cup.transform.localPosition = cups_[0].transform.localPosition + offset;
            }

            // initialize cup with data and state
            int status = (serie.IsUnlocked(menuscene, savegame)) ? serie.GetNumCompletedEvents(savegame.RaceResults) : -2;
            if (status < 0)
                for (int vid = 0; vid < serie.RequiredVehicleIDs.Length; ++vid)
                    if (savegame.hasBoughtVehicle(serie.RequiredVehicleIDs[vid]))
                    {
                        status = -1;
                        break;
                    }
            cup.Init(id, seriesgroup.GroupPicture, serie, status, menuscene.GetEventSeriesNotifications(id, i), atlas);
            // Only unlocked cups show a completion percentage.
            if (status >= 0)
                cup.SetPercentage(serie, savegame.RaceResults);

        }
    }

    /// <summary>
    /// Removes all created cups, the one used as template remains
    /// </summary>
    public void ClearCups()
    {
        // destroy all cups but the first instance
        // we use the first for templating and not destroying it
        // is faster than loading a prefab each time
        for (int i = 1; i < cups_.Length; ++i)
        {
            // DestroyImmediate removes the copies within the same call, before CreateCups
            // instantiates the new ones.
            if (cups_[i] != null)
                DestroyImmediate(cups_[i].gameObject);
            cups_[i] = null;
        }
    }
}
