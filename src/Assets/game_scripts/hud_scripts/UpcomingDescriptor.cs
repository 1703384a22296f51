/*
 * Header strip that shows a series title, then optionally a cup name and a mode name laid out left
 * to right. SetSeriesInfo shows only the title and SetCupInfo adds the cup. SetModeName adds the
 * mode after the cup's printed text, so SetCupInfo should already have placed and filled the cup.
 */
using UnityEngine;

public class UpcomingDescriptor : PositionTweenedPanel
{
    public UISprite series_;
    public UILabel  cup_;
    public UILabel  mode_;
    public UILabel  total_events_;
    public UILabel  completed_events_;

    public Transform    cup_t_;
    public Transform    mode_t_;

    public void  SetSeriesInfo(string   series)
    {
        series_.spriteName = series + "_TITLE";
        series_.MakePixelPerfect();

        cup_.text = string.Empty;
        mode_.text = string.Empty;

        NGUITools.SetActive(cup_t_.gameObject, false);
        NGUITools.SetActive(mode_t_.gameObject, false);
    }

    public void   SetCupInfo(string   series, string   cup, int   total_events, int   won_events)
    {
        series_.spriteName = series + "_TITLE";
        series_.MakePixelPerfect();

        cup_.text = cup;
        mode_.text = string.Empty;

        // The cup is placed 40 units past the title's local x scale; for example, a scale of 300
        // puts the cup at x 340.
        cup_t_.localPosition = new Vector3(series_.transform.localScale.x + 40, cup_t_.localPosition.y, 0.0f);

        NGUITools.SetActive(cup_t_.gameObject, true);
        NGUITools.SetActive(mode_t_.gameObject, false);
    }

    public void  SetModeName(string   mode)
    {
        mode_.text = mode;

        Vector2 vec2 = cup_.printedSize;

        // The mode starts 40 units past the end of the cup text; for example, cup x 340 with
        // printed width 120 gives x 500.
        mode_t_.localPosition = new Vector3(cup_t_.localPosition.x + vec2.x + 40, mode_t_.localPosition.y, 0.0f);
        
        NGUITools.SetActive(cup_t_.gameObject, true);
        NGUITools.SetActive(mode_t_.gameObject, true);
    }
}
