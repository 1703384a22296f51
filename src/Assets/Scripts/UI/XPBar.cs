/*
 * Animates an XP bar and its XP counter. Init draws a static fill. StartBarAnim enables the
 * component, tweens the fill from the start to the end percentage with TweenResize components and
 * notifies the receiver through "XPFinished", while Update counts current_xp_ up to end_xp_ in the
 * label. StopXPBarAnim removes the tweens and jumps the counter to its end. The two fill sprites
 * move together: fg_[0] grows in width and fg_[1] in height, six units larger, so fg_ needs at
 * least two entries.
 */
using UnityEngine;

public class XPBar : MonoBehaviour
{
    public UILabel     current_lvl_;
    public UILabel     endlvl_;
    public UILabel     xp_add_;
    public UILabel     xp_total_;
    public UILabel     xp_desc_;
    public UISprite    bg_;
    public UISprite[]  fg_;

    private TweenResize[] scaler_;

    private int         current_xp_ = 0;
    private int         end_xp_ = 0;
    private int         xp_to_add_ = 0;
    private float       anim_time_ = 2.0f;

    void Awake()
    {
        // Disabled so that Update does nothing until StartBarAnim enables it.
        enabled = false;
        if(scaler_ == null)
        {
            scaler_ = new TweenResize[fg_.Length];
        }
    }

    void Update()
    {
        if(xp_to_add_ > 0)
        {
            // Steps by a constant share per frame, at least 1 while time advances. Adding 100 XP
            // over 2 s at 0.016 s per frame gives ceil(0.8) = 1 per frame, so counting can run
            // longer or shorter than anim_time_.
            float amount = Time.deltaTime / anim_time_;
            int perFrame = Mathf.CeilToInt(xp_to_add_ * amount);
            current_xp_ += perFrame;

            // Any overshoot is removed by snapping to end_xp_.
            if(current_xp_ >= end_xp_)
            {
                finishCounterAnim();
            }

            xp_total_.text = Utils.GetFormattedNumber(current_xp_);
        }
    }

    public void Init(int current_lvl, int current_xp, float current_perc)
    {
        current_lvl_.text = current_lvl.ToString();
        endlvl_.text = (current_lvl+1).ToString();

        xp_total_.text = Utils.GetFormattedNumber(current_xp);

        xp_add_.text = string.Empty;
        xp_desc_.text = string.Empty;
        
        // The fill width is the background width times the fraction, with a minimum of 1: a
        // background 300 wide at 0.25 gives 75, and fg_[1] gets a height of 81.
        int bgw = (int)(bg_.width * current_perc);
        if(bgw <= 0) { bgw = 1; }
        fg_[0].width = bgw;
        fg_[1].height = bgw+6;
    }

    public void StartBarAnim(XPGain xp_info, GameObject receiver)
    {
        enabled = true;
        current_xp_ = xp_info.start_xp_;
        xp_to_add_ = xp_info.xp_to_next_;
        end_xp_ = current_xp_ + xp_to_add_;

        if(scaler_ == null)
        {
            scaler_ = new TweenResize[fg_.Length];
        }

        current_lvl_.text = xp_info.start_lvl_.ToString();
        endlvl_.text = (xp_info.start_lvl_+1).ToString();
        xp_add_.text      = "+"+xp_info.xp_add_.ToString();
        xp_total_.text    = Utils.GetFormattedNumber(current_xp_);
        xp_desc_.text     = xp_info.xp_desc_;

        float end_value = xp_info.end_perc_;

        int bgw_from = (int)(bg_.width * xp_info.start_perc_);
        if(bgw_from <= 0) { bgw_from = 1; }

        fg_[0].width = bgw_from;
        fg_[1].height = bgw_from+6;
        
        // With no end fraction there is nothing to tween, so any earlier tweens are disabled and
        // no "XPFinished" target is set up.
        if(xp_info.end_perc_ > 0.0f)
        {
            for(int i=0; i<fg_.Length; ++i)
            {
                // Reuses an existing TweenResize or adds one with ease-out, then starts it from
                // the sprite's current size.
                scaler_[i] = fg_[i].gameObject.GetComponent<TweenResize>();
                if(scaler_[i] == null)
                {
                    scaler_[i] = fg_[i].gameObject.AddComponent<TweenResize>();
                    scaler_[i].method = UITweener.Method.EaseOut;
                }
                scaler_[i].from = new Vector2(fg_[i].width, fg_[i].height);
			}
			
            scaler_[0].eventReceiver = receiver;
            scaler_[0].callWhenFinished = "XPFinished";
            
            int bgw_to = (int)(bg_.width * end_value);
            if(bgw_to <= 0) { bgw_to = 1; }

            // An end fraction of 1 or more fills to the full background width, plus 6 for fg_[1].
            if(end_value >= 1.0f)
            {
                scaler_[0].to = new Vector2(bg_.width, fg_[0].height);
            }
            else
            {
                scaler_[0].to = new Vector2(bgw_to, fg_[0].height);
                
            }
            
            if(end_value >= 1.0f)
            {
                scaler_[1].to = new Vector2(fg_[1].width, bg_.width+6);
            }
            else
            {
                scaler_[1].to = new Vector2(fg_[1].width, bgw_to+6);
            }
			
            for(int i=0; i<scaler_.Length; ++i)
            {
                scaler_[i].duration = anim_time_;
                scaler_[i].ResetToBeginning();
                scaler_[i].PlayForward();
            }
        }
        else
        {
            if(scaler_!=null)
            {
                for(int i=0; i<scaler_.Length; ++i)
                {
                    if(scaler_[i]!=null)
                        scaler_[i].enabled=false;  
                }
            }
        }
    }

    public void StopXPBarAnim()
    {
        // Destroying the tweens means the next StartBarAnim adds fresh ones.
        for(int i=0; i<scaler_.Length; ++i)
        {
            if(scaler_[i] != null)
                GameObject.Destroy(scaler_[i]);
        }

        finishCounterAnim();
        xp_total_.text = Utils.GetFormattedNumber(current_xp_);
    }

    private void finishCounterAnim()
    {
        current_xp_ = end_xp_;
        xp_to_add_  = 0;
    }
}
