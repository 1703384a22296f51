/*
 * Icon-and-label entry in a track editor list; clicks on its icon go to editor_.OnSelected,
 * subscribed in Awake and removed in OnDestroy, so editor_ must be assigned before Awake.
 */
using UnityEngine;

public class TrackElement : MonoBehaviour 
{
    public UISprite     icon_;
    public UILabel      label_;
    public UILocalize   localization_;
    public TrackEditor  editor_;


    void  Awake()
    {
        UIEventListener.Get(icon_.gameObject).onClick += editor_.OnSelected;
    }

    void  OnDestroy()
    {
        UIEventListener.Get(icon_.gameObject).onClick -= editor_.OnSelected;
    }
    
    public void  Init(string   element_name, string element_icon)
    {
        // element_name serves as the GameObject name, the label text and the localization key, and
        // the localize component is enabled only after its key is set.
        gameObject.name = element_name;

        icon_.spriteName = element_icon;

        label_.text = element_name;
        localization_.key = element_name;
        localization_.enabled = true;

    }

}
