using System.Collections;
using UnityEngine;

/// <summary>
/// Cup selection screen for the menu
/// Native to this screen are the handling of the menu buttons 
/// and initialization, showing and hiding the cup selection UI
/// </summary>
public class CupSelection : GameState
{
    public CupSelectionUI ui_;
    public SharedTopMenu top_menu_;
    private bool from_customization_;

    /// <summary>
    /// Cup selection doesn't need to track some actions like quest etc
    /// so we doesn't override TrackMenuState
    /// </summary>
    public override void OnLoad()
    {
    }

    /// <summary>
    /// Inits the cups/series/championships/seasons, show the cup selection UI, setup the menu buttons
    /// </summary>
    /// <param name="info">A container storing the menu parameters</param>
    public override void OnEnter(Hashtable info)
    {
        MenuSceneBase menuscene = SingletonManager.MenuScene;
        // This records whether the player came from Customization, so that a later switch to
        // Garage can ask for the vehicle animation. A missing key reads as null and compares
        // false.
        from_customization_ = ((string)info["PreviousState"] == "Customization");

        // reset the group id of the LevelSelection as it is used to identify the firstrun state
        LevelSelection ls = (LevelSelection)SingletonManager.GameStateManager.getState("LevelSelection");
        // The LevelSelection group is reset to 0 because that value marks its first-run state.
        if(ls)
            ls.last_group_ = 0;

        // preselect currently selected series group
        SingletonManager.GameInfo.SelectedSeries = menuscene.GetSelectedSeriesGroup().GroupName;

        // show cup selection UI
        ui_.Show();
        ui_.ShowPanel(null);
        // A group index beyond the available cup atlases falls back to the first atlas.
        ui_.CreateCups(menuscene,
                       SingletonManager.SaveGame,
                       (menuscene.SelectedSeriesGroup < top_menu_.cup_atlas_.Length)
                            ? top_menu_.cup_atlas_[menuscene.SelectedSeriesGroup] : top_menu_.cup_atlas_[0]);

        // initialize and show menu buttons
        top_menu_.SetMenuStyle( TopMenuStyle.FULL_INFO_WITH_BACK_BUTTON, OnExecuteBack);
        top_menu_.SetBackButton("LB_CUPS", this);
    }

    /// <summary>
    /// Hide the cup selection UI
    /// </summary>
    public override void OnLeave()
    {
        ui_.Hide();
    }

    /// <summary>
    /// If overriden, hide the cup selection UI
    /// </summary>
    public override void OnOverride()
    {
        ui_.Hide();
    }

    /// <summary>
    /// After overriden state gets active again, show the cup selection UI back and refresh the menu buttons
    /// </summary>
    /// <param name="info">A container storing the menu parameters</param>
    public override void OnResume(Hashtable info)
    {
        ui_.Show();
        top_menu_.SetBackButton("LB_CUPS", this);
    }

    public override void OnUpdate()
    {
    }

    /// <summary>
    /// The state reports pending work for as long as the cup panel is still animating.
    /// </summary>
    public override bool HasPendingTasks()
    {
        return ui_.AnimationActive();
    }

    public override void OnGUIUpdate()
    {
    }

    /// <summary>
    /// When back button is pressed, move cup selection ui away and go to main menu
    /// </summary>
    void OnExecuteBack()
    {
        // While the tutorial is active, the back button completes the tutorial step instead of
        // leaving directly.
        if (top_menu_.IsTutorialActive())
        {
            OnTutorialAccepted();
        }
        else
        {
            // The panel slides 1800 units to the right before the state changes.
            ui_.MovePanelTo(new Vector3(1800, 0, 0), 0.1f);
            SingletonManager.GameStateManager.changeState("MainMenu");
        }
    }

    /// <summary>
    /// When a cup is selected, select the event series
    /// </summary>
    /// <param name="obj">The cup which was selected</param>
    public void OnCupSelected(GameObject obj)
    {
        string series_name = obj.name;
        // The start button sits two levels below the cup object, and that cup object is named
        // after its series.
        if (series_name == "StartButton")
            series_name = obj.transform.parent.parent.name;

        MenuSceneBase mnu = SingletonManager.MenuScene;
        EventSeries[] series = mnu.GetSelectedSeriesGroup().series_list_;
        for (int i = 0; i < series.Length; ++i)
        {
            if (series[i].SeriesName == series_name)
            {
                SaveGame save = SingletonManager.SaveGame;
                // The series is selected before the unlock check, so both the level-selection path
                // and the garage path see it as the current one.
                mnu.SelectEventSeries(i);
                    // check if series is unlocked and either select vehicle and move on or ask user
                    if (series[i].IsUnlocked(mnu, save))
                    {
                        mnu.SetAvailableSeriesVehiclesSelectable(i, -1, save);
                        if (top_menu_.IsTutorialActive())
                        {
                            OnTutorialAccepted();
                        }
                        else
                        {
                            goToLevelSelection();
                        }
                    }
                    else
                    {
                        // Tapping a locked cup during the tutorial does nothing.
                        if (!top_menu_.IsTutorialActive())
                        {
                            Hashtable info = new Hashtable();
                            info["PlayVehicleAnim"] = from_customization_;
                            
                            mnu.SetSeriesVehiclesSelectable(i, save);
                            SingletonManager.GameStateManager.changeState("Garage", info);
                        }
                    }
                    // Only the first series with a matching name is handled.
                    break;
            }
        }
    }

    /// <summary>
    /// A beginner cup points the tutorial at the first cup. Otherwise the top buttons are hidden
    /// and the tutorial points at the back button.
    /// </summary>
    void showTutorialUI(bool entered_beginner_cup)
    {
        if (entered_beginner_cup)
        {
            top_menu_.tutorial_ui_.SetTutorialMarker(ui_.enter_cup_tut_marker_);
            SingletonManager.MenuScene.ShowTutorialMessage(0, Localization.Get("CUP_MENU_INTRODUCTION_TEXT"), ui_.cups_[0].gameObject);
        }
        else
        {
            NGUITools.SetActive(top_menu_.button_transform_.gameObject, false);
            top_menu_.tutorial_ui_.SetTutorialMarker(top_menu_.back_button_marker_);
            SingletonManager.MenuScene.ShowTutorialMessage(0, Localization.Get("CUP_MENU_INTRODUCTION_TEXT2"), top_menu_.back_button_.gameObject);
        }
    }

    void OnTutorialAccepted()
    {
        MenuSceneBase mnu = SingletonManager.MenuScene;
        SaveGame save = SingletonManager.SaveGame;
        // The tutorial screen is marked as shown before the message hides, so it is not offered
        // again.
        save.setTutorialScreenShown(TutorialScreens.CUP_MENU_INTRODUCTION);
        // In series group 0 the tutorial continues into level selection. Any other group is sent
        // back to the main menu.
        if (mnu.SelectedSeriesGroup == 0)
        {
            mnu.HideTutorialMessage(ui_.cups_[0].gameObject, goToLevelSelection);
        }
        else
        {
            NGUITools.SetActive(top_menu_.button_transform_.gameObject, false);
            mnu.HideTutorialMessage(top_menu_.back_button_.gameObject, OnExecuteBack);
        }
    }

    /// <summary>
    /// Move cup selection UI away and go to level selection
    /// </summary>
    void goToLevelSelection()
    {
        ui_.MovePanelTo(new Vector3(1800, 0, 0), 0.1f);
        SingletonManager.GameStateManager.changeState("LevelSelection");
    }
}
