/*
 * List entry for a vehicle that shows its name, performance index and a status icon, and recolours
 * itself on selection. SetStatus stores the status that Select and Deselect later read. For status
 * 2, icons 0 and 3 appear only while the entry is selected.
 */
using UnityEngine;

public class VehicleSelectionDescriptor : MonoBehaviour
{
    public UILabel      name_;
    public UILabel      current_pi_;
    public UILabel      max_pi_;
    public UISprite     background_;
    public UISprite     car_image_;
    public UISprite     engine_icon_;
    public UISprite[]   status_icons_;

    private bool        showroom_mode_ = false;
    private int         status_ = 0;

    public bool    ShowroomMode { set { showroom_mode_ = value; } }

    public void    SetStatus(int   status)
    {
        status_ = status;

        // Icon 0 is skipped here: status s shows icon s + 1 and hides the others, so status 1
        // shows icon 2, and a status whose icon index is past the end hides them all.
        for (int k = 1; k < status_icons_.Length; k++)
        {
          

            NGUITools.SetActive(status_icons_[k].gameObject, k == status + 1);
        }
    }

    public void    SetDescription(string name, string image, int level_req, int price, int current_pi, int   max_pi)
    {
        name_.text = name;

        car_image_.spriteName = image;
        car_image_.MakePixelPerfect();

        current_pi_.text = current_pi.ToString();
        max_pi_.text = "/ " + max_pi.ToString();
    }

    public void    Select(bool  instant)
    {
        background_.color = UIUtils.COLOR_RB_RED;
        name_.color = Color.white;
        current_pi_.color = Color.white;
        max_pi_.color = Color.white;
        engine_icon_.color = Color.white;

        // For status 2, icons 0 and 3 are shown on selection and hidden again by Deselect.
        if (status_ == 2)
        {
            NGUITools.SetActive(status_icons_[0].gameObject, true);
            NGUITools.SetActive(status_icons_[3].gameObject, true);
        }

        // Selected colours invert the deselected ones: icon 0 turns white and the other icons red.
        status_icons_[0].color = Color.white;

        for (int k = 1; k < status_icons_.Length; k++)
        {
            status_icons_[k].color = UIUtils.COLOR_RB_RED;
        }
    }

    public void Deselect()
    {
        background_.color = Color.white;
        name_.color = UIUtils.COLOR_RB_BLUE;
        current_pi_.color = UIUtils.COLOR_RB_BLUE;
        max_pi_.color = UIUtils.COLOR_RB_BLUE;
        engine_icon_.color = UIUtils.COLOR_RB_BLUE;


        if (status_ == 2)
        {
            NGUITools.SetActive(status_icons_[0].gameObject, false);
            NGUITools.SetActive(status_icons_[3].gameObject, false);
        }

        status_icons_[0].color = UIUtils.COLOR_RB_RED;

        for (int k = 1; k < status_icons_.Length; k++)
        {
            status_icons_[k].color = Color.white;
        }
    }
}
