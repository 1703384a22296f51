/*
 * Holds the main menu's widgets and exposes the operations the menu state calls: showing and
 * hiding the root object, sliding the two menu panels in and out, building the row of series
 * buttons, and filling the competition, challenge, car and friend indicators. Series buttons are
 * clones of modes_[0] placed side by side under its parent. Each button's object is named after
 * its group so a click can be traced back to that group. Index 0 stays the template across
 * rebuilds.
 */
using UnityEngine;
using System;

public class MainMenuUI : MonoBehaviour
{
    public ModeDescriptor[] modes_ = null;
    public UILabel competition_name_ = null;
    public UILabel competition_rank_ = null;
    public UILabel competition_type_ = null;
    public UILabel new_challenges_ = null;
    public UITexture competition_image_ = null;
    public Transform comp_label_transform_ = null;
    public Transform enter_series_tut_marker_ = null;
    public GameObject[] car_icons_ = null;
    public GameObject[] friend_icons_ = null;
    public PositionTweenedPanel[] menu_tweens_ = null;
    public SpringPanel spring_ = null;
    public BoxCollider comp_collider_;

    private void Awake()
    {
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Needs at least two tweens. With true, both panels are shown and the callback is attached to
    /// the first. With false, the first panel moves to (1800, 2.5, 0) and the second hides, with no
    /// callback on either.
    /// </summary>
    public void StartMenuAnim(bool flag, Action callback)
    {
        if (flag)
        {
            menu_tweens_[0].ShowPanel(callback);
            menu_tweens_[1].ShowPanel(null);
        }
        else
        {
            menu_tweens_[0].MovePanelTo(new Vector3(1800.0f, 2.5f, 0.0f), 0.1f, null);
            menu_tweens_[1].HidePanel(true, null);
        }
    }

    public bool IsMenuAnimActive()
    {
        for (int i = 0; i < menu_tweens_.Length; i++)
        {
            if (menu_tweens_[i].AnimationActive())
                return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the active state of the series buttons' shared parent; with no buttons it returns
    /// false.
    /// </summary>
    public bool IsRaceSeriesActive()
    {
        if (modes_ == null || modes_.Length == 0)
            return false;

        return modes_[0].transform.parent.gameObject.activeInHierarchy;
    }

    public void ShowRaceSeries(bool flag)
    {
        NGUITools.SetActive(modes_[0].transform.parent.gameObject, flag);
    }

    /// <summary>
    /// Destroys earlier clones first. modes_ grows when there are more groups than slots, then
    /// modes_[0] is reused for group 0 and cloned for the rest. Clone i sits 372 * i to the right
    /// of the template; for example, the third group is placed at +744 on x. Each button is named
    /// after its group and initialised with the saved race results.
    /// </summary>
    public void FillEventSeries(EventSeriesGroup[] series_group)
    {
        ClearEventList();

        if (modes_.Length < series_group.Length)
        {
            Array.Resize(ref modes_, series_group.Length);
        }

        for (int i = 0; i < series_group.Length; i++)
        {
            GameObject obj = null;
            ModeDescriptor mode = null;
            if (i == 0)
            {
                mode = modes_[0];
                obj = mode.gameObject;
            }
            else
            {
                modes_[i] = UnityEngine.Object.Instantiate(modes_[0]) as ModeDescriptor;
                mode = modes_[i];
                obj = mode.gameObject;                

                Utils.SetChild(obj, modes_[0].transform.parent);
                Vector3 offset = new Vector3(i * 372, 0.0f, 0.0f);
                obj.transform.localPosition = modes_[0].transform.localPosition + offset;
            }

            obj.name = series_group[i].GroupName;

            mode.Init(series_group[i], SingletonManager.SaveGame.RaceResults);
        }

        SetScaling();
    }

    public void UpdateNotifications()
    {
        for (int i = 0; i < modes_.Length; i++)
        {
            modes_[i].SetNotifications(SingletonManager.MenuScene.GetSeriesGroupNotifications(i));
        }
    }

    /// <summary>
    /// Starts at index 1 so the template survives. DestroyImmediate removes the clones at once,
    /// before new clones with the same names are created.
    /// </summary>
    public void ClearEventList()
    {
        for (int i = 1; i < modes_.Length; i++)
        {
            UnityEngine.Object.DestroyImmediate(modes_[i].gameObject);
            modes_[i] = null;
        }
    }

    /// <summary>
    /// Disabling the collider stops the competition entry from taking clicks, and the rank display
    /// is hidden.
    /// </summary>
    public void DeactivateCompetition()
    {
        StaticDbg.__LOG("DeactivateCompetition");
        comp_collider_.enabled = false;
        competition_name_.text = Localization.Get("LB_COMING_SOON");
        NGUITools.SetActive(competition_rank_.transform.parent.gameObject, false);
    }

    /// <summary>
    /// A null event falls back to the deactivated look.
    /// </summary>
    public void SetCompetitionInfo(CompetitionEvent comp_event)
    {
        if (comp_event == null)
        {
            DeactivateCompetition();
            return;
        }

        comp_collider_.enabled = true;
        competition_name_.text = comp_event.CompetitionName;

        VehicleDescription vehicle_description = SingletonManager.MenuScene.GetVehicleDescription(comp_event.targetvehicle_);
        if (vehicle_description != null)
        {
            competition_type_.text = Localization.Get("SERIES_" + vehicle_description.category_);
        }

        // The small image is loaded only if the event has a path and no CompetitionSmall texture
        // is held yet. It is read from storage first; otherwise it is fetched online, saved to
        // storage and kept until the scene changes.
        if (comp_event.ImagePathSmall != string.Empty && !ExternalTextureManager.Instance.HasTexture("CompetitionSmall"))
        {
            string storage_path = Application.persistentDataPath + "/CompetitionSmall.png";

            if (!ExternalTextureManager.Instance.LoadTextureFromStorage("CompetitionSmall", storage_path, competition_image_))
            {
                ExternalTextureManager.Instance.LoadOnlineTexture("CompetitionSmall", comp_event.ImagePathSmall, competition_image_);
                ExternalTextureManager.Instance.SaveTextureToStorage("CompetitionSmall", storage_path);
                ExternalTextureManager.Instance.SetTextureLifeTime("CompetitionSmall", TextureLifetime.KEEP_UNTIL_SCENE_CHANGE);
            }
        }
    }

    /// <summary>
    /// Ranks of zero or below leave the label and its parent unchanged.
    /// </summary>
    public void SetCompetitionRank(int rank)
    {
        if (rank <= 0)
            return;
        
        competition_rank_.text = Utils.ConvertRankToString(rank);
        NGUITools.SetActive(competition_rank_.transform.parent.gameObject, true);
    }


    /// <summary>
    /// Car icons beyond the flag array are hidden. Friend icon i shows when i is below num_friends,
    /// so 2 friends shows icons 0 and 1.
    /// </summary>
    public void SetButtonInfos(bool[] unlocked_cars, int num_friends)
    {
        for (int i = 0; i < car_icons_.Length; i++)
        {
            if (i < unlocked_cars.Length)
                NGUITools.SetActive(car_icons_[i], unlocked_cars[i]);
            else
                NGUITools.SetActive(car_icons_[i], false);
        }

        for (int i = 0; i < friend_icons_.Length; i++)
        {
            NGUITools.SetActive(friend_icons_[i], i < num_friends);
        }
    }

    private void SetScaling()
    {
    }

    /// <summary>
    /// The badge's parent is hidden when there are no challenges.
    /// </summary>
    public void SetChallengeInfo(int num_challenges)
    {
        new_challenges_.text = num_challenges.ToString();
        NGUITools.SetActive(new_challenges_.transform.parent.gameObject, num_challenges > 0);
    }
}
