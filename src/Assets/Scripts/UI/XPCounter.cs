/*
 * Shows floating "N XP" labels that fade and fly toward the XP total, then bumps the total. As
 * many labels as there are slots can run at once. Each label's alpha tween ends in
 * OnAlphaAnimationEnd, which frees a faded slot and pulses the total. When the pulse ends,
 * temp_total_, the highest total passed to ShowXPValue, is written to the label.
 */
using UnityEngine;

public class XPCounter : MonoBehaviour
{
    public Transform  xp_flyto_target_;
    public UILabel    total_xp_;
    public UILabel    total_premium_;

    public UILabel[]      active_labels_  = new UILabel[3];
    public TweenAlpha[]   alpha_          = new TweenAlpha[3];
    public TweenPosition[] mover_         = new TweenPosition[3];

    private TweenScale    scaler_;

    private int           temp_total_;

    public void Init(int xp, int premium)
    {
        total_xp_.text = Utils.GetFormattedNumber(xp);
        total_premium_.text = premium.ToString();
    }

    public void Reset()
    {
        total_xp_.text = "0";
        total_premium_.text = "0";
    }

    /// <summary>
    /// Uses the first slot that is inactive or has empty text and returns true. Returns false when
    /// every slot is busy, and the value is then not shown.
    /// </summary>
    public bool ShowXPValue(int num_xp, int new_total)
    {
        for(int i=0; i<active_labels_.Length; ++i)
        {            
            if((active_labels_[i] && !active_labels_[i].gameObject.activeSelf) || active_labels_[i].text == string.Empty)
            {
                if(new_total > temp_total_)
                    temp_total_ = new_total;

                initXPLabel(i, num_xp);
                return true;
            }
        }
        return false;
    }

    public bool ShowPremium(int new_total)
    {
        total_premium_.text = new_total.ToString();
        // Always returns false after setting the premium label.
        return false;
    }

    private void initXPLabel(int num_label, int xp_amount)
    {
        UILabel lab = active_labels_[num_label];
        TweenAlpha a = alpha_[num_label];
        TweenPosition m = mover_[num_label];

        lab.text = xp_amount.ToString() + " XP";
        if(a != null)
        {
            a.SetOnFinished(this.OnAlphaAnimationEnd);
            a.ResetToBeginning();
            a.PlayForward();
        }
        if(m != null)
        {
            // Each slot starts 12 units above the previous one and flies to the target's local
            // position.
            m.from = new Vector3(0, num_label*12, 0);
            m.to = xp_flyto_target_.localPosition;
            m.ResetToBeginning();
            m.PlayForward();
        }

        NGUITools.SetActive(active_labels_[num_label].gameObject, true);
    }

    private void updateTotalXP()
    {
        // The first call only creates and configures the scale tween, which shrinks from 1.1 to 1
        // in 0.1 s; later calls replay it.
        if(scaler_ == null)
        {
            scaler_ = total_xp_.transform.parent.gameObject.AddComponent<TweenScale>();
            scaler_.delay = 0.00f;
            scaler_.duration = 0.1f;
            scaler_.method = UITweener.Method.EaseOut;
            scaler_.from = new Vector3(1.1f, 1.1f, 1.0f);
            scaler_.to = new Vector3(1.0f, 1.0f, 1.0f);
            scaler_.SetOnFinished(this.OnScaleAnimationEnd);
        }
        else
        {
            scaler_.ResetToBeginning();
            scaler_.PlayForward();
        }
    }

    private void OnAlphaAnimationEnd()
    {
        for(int i=0; i<active_labels_.Length; ++i)
        {
            // Frees only the first fully faded label per call; its empty text marks the slot as
            // free for ShowXPValue.
            if(active_labels_[i].alpha <= 0.0f)
            {
                updateTotalXP();

                active_labels_[i].text = string.Empty;
                NGUITools.SetActive(active_labels_[i].gameObject, false);
                return;
            }
        }
    }

    private void OnScaleAnimationEnd()
    {
        total_xp_.text = Utils.GetFormattedNumber(temp_total_);
    }
}
