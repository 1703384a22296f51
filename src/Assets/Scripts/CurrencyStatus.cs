/*
 * Shows the player's cash and premium totals and, when either changes, counts the label from the
 * old value to the new one over about anim_time_ seconds while a scale and glow tween play.
 * AddCash and AddPremium set a start, end and per-run step, then enable the component so Update
 * runs. Update advances each running counter and snaps it to its end once it passes. When both
 * have arrived, finishedAnim resets colours and glows and disables the component again. Premium
 * changes also drive a looping diamond sound, which fades out at the end.
 */
using UnityEngine;

/// <summary>
/// Manages and animates the hard&soft currency display
/// </summary>
public class CurrencyStatus : MonoBehaviour
{
    public UILabel playercash_;
    public UILabel playerstars_;
    public UISprite cash_glow_;
    public UISprite stars_glow_;

    public UISprite cash_bg_;
    public UISprite stars_bg_;

    public TweenScale cash_scale_;
    public TweenScale stars_scale_;
    private TweenAlpha cash_glow_anim_;
    private TweenAlpha stars_glow_anim_;

    public float anim_time_ = 2.0f;

    void Awake()
    {
        // Update only runs between an AddCash or AddPremium call and finishedAnim.
        enabled = false;
        cash_glow_anim_ = cash_glow_.GetComponent<TweenAlpha>();
        stars_glow_anim_ = stars_glow_.GetComponent<TweenAlpha>();

        // Cached before any animation recolours the label or glows, so the stop methods and later
        // gain animations can restore these colours.
        font_color_ = playercash_.color;
        cashglow_color_ = cash_glow_.color;
        starsglow_color_ = stars_glow_.color;
    }
    
    // animate currency glow - faster in the beginning, slower at the end ~ quadratic ease-out
    void Update()
    {
        if (cash_add_ != 0 || premium_add_ != 0)
        {
            // Fraction of the total change applied this frame. With timeScale at zero deltaTime
            // gives no progress, so a fixed 0.03 keeps the count moving while paused.
            float remaining = (Time.timeScale <= 0) ? 0.03f : Time.deltaTime / anim_time_;
            bool done = true;

            if (cash_add_ != 0)
            {
                // Rounds away from zero so every frame moves at least one unit. Example: cash_add_
                // 1000, anim_time_ 2, deltaTime 0.016 gives 1000 × 0.008 = 8 per frame.
                int add = (cash_add_ < 0) ? Mathf.FloorToInt(cash_add_ * remaining) : Mathf.CeilToInt(cash_add_ * remaining);

                current_cash_ += add;

                // done stays true for this counter only if it has reached or passed end_cash_.
                if (cash_add_ > 0 && current_cash_ < end_cash_)
                    done = false;
                else if (cash_add_ < 0 && current_cash_ > end_cash_)
                    done = false;

                // On overshoot the value is clamped to end_cash_ and cash_add_ becomes 0, so later
                // frames skip this block.
                if (cash_add_ > 0 && current_cash_ > end_cash_)
                    stopCashAnim();
                else if (cash_add_ < 0 && current_cash_ < end_cash_)
                    stopCashAnim();
            }

            if (premium_add_ != 0)
            {
                if (!SingletonManager.SoundTools.getIsRewardScreen())
                {
                    // Records that the diamond sound was started, so it is faded out only in that
                    // case.
                    premium_added_ = true;
                    
                    // sound :
                    SoundTools.menuAudioSource_ENUM audio_type = SoundTools.menuAudioSource_ENUM.ADD_DIAMONDS;
                    AudioSource curr_audio_source = null;
                    curr_audio_source = SingletonManager.SoundTools.getFixedAudioSource ( audio_type );
                    float curr_pitch_decreased = SingletonManager.AudioMixer.diamonds_pitch_;
                    
                    if (premium_add_ < 0)
                    {
                        // Spending premium plays the sound at a lower pitch than gaining it.
                        curr_pitch_decreased = SingletonManager.AudioMixer.diamonds_pitch_ - SingletonManager.AudioMixer.diamonds_pitch_decreased_;
                    }
                    
                    // The sound is started only when it is not already playing, so it sustains
                    // rather than restarting every frame.
                    if (curr_audio_source != null && !curr_audio_source.isPlaying)
                    {
                        SingletonManager.SoundTools.playFixedAudioSource ( audio_type, curr_pitch_decreased, SingletonManager.AudioMixer.diamonds_vol_ );
                    }
                }

                int add = (premium_add_ < 0) ? Mathf.FloorToInt(premium_add_ * remaining) : Mathf.CeilToInt(premium_add_ * remaining);

                current_premium_ += add;

                if (premium_add_ > 0 && current_premium_ < end_premium_)
                    done = false;
                else if (premium_add_ < 0 && current_premium_ > end_premium_)
                    done = false;

                if (premium_add_ > 0 && current_premium_ > end_premium_)
                    stopPremiumAnim();
                else if (premium_add_ < 0 && current_premium_ < end_premium_)
                    stopPremiumAnim();
            }

            // True only when every running counter is at or past its end; an exact landing on the
            // end is finalised here rather than by the overshoot checks.
            if (done)
            {
                if (!SingletonManager.SoundTools.getIsRewardScreen() && premium_added_)
                {
                    //stop premium sound
                    premium_added_ = false;
                    SingletonManager.SoundTools.startFadeOutFixedAudioSource(SoundTools.menuAudioSource_ENUM.ADD_DIAMONDS, 0.02f);
                }
                finishedAnim();
            }

            // change display value
            if (cash_add_ != 0)
                playercash_.text = Utils.GetFormattedNumber(current_cash_);
            if (premium_add_ != 0)
                playerstars_.text = Utils.GetFormattedNumber(current_premium_);

            // Clears the reward-screen flag each animated frame, so a true value set elsewhere
            // mutes the diamond sound only until this point unless set again.
            SingletonManager.SoundTools.setIsRewardScreen(false);
        }
    }

    /// <summary>
    /// Sets both labels directly with no animation.
    /// </summary>
    public void Init(int cash, int premium)
    {
        playercash_.text = Utils.GetFormattedNumber(cash);
        playerstars_.text = Utils.GetFormattedNumber(premium);
    }

    // adds currency by animating the currency display
    public void AddCash(int old_cash, int cash_add)
    {
        // A zero change leaves the component disabled and the display untouched.
        if (cash_add == 0)
            return;

        current_cash_ = old_cash;
        // Example: AddCash(500, -200) counts the label down from 500 to 300 in red.
        end_cash_ = old_cash + cash_add;
        cash_add_ = cash_add;

        playercash_.text = Utils.GetFormattedNumber(old_cash);
        playercash_.color = cash_add > 0 ? UIUtils.COLOR_RB_YELLOW : UIUtils.COLOR_RB_RED;
        // Gains use the cached glow colour; losses tint the glow the same red as the text.
        cash_glow_.color = cash_add > 0 ? cashglow_color_ : playercash_.color;

        NGUITools.SetActive(cash_glow_.gameObject, true);
        enabled = true;

        // Restarting the tweens lets a new change replay the pop even if a previous one is still
        // running.
        cash_scale_.ResetToBeginning();
        cash_scale_.PlayForward();
        cash_glow_anim_.ResetToBeginning();
        cash_glow_anim_.PlayForward();
    }

    // adds currency by animating the currency display
    public void AddPremium(int old_premium, int premium_add)
    {
        if (premium_add == 0)
            return;

        current_premium_ = old_premium;
        end_premium_ = old_premium + premium_add;
        premium_add_ = premium_add;

        playerstars_.text = Utils.GetFormattedNumber(old_premium);
        playerstars_.color = premium_add > 0 ? UIUtils.COLOR_RB_YELLOW : UIUtils.COLOR_RB_RED;
        stars_glow_.color = premium_add > 0 ? starsglow_color_ : playerstars_.color;
        
        NGUITools.SetActive(stars_glow_.gameObject, true);
        enabled = true;

        stars_scale_.ResetToBeginning();
        stars_scale_.PlayForward();
        stars_glow_anim_.ResetToBeginning();
        stars_glow_anim_.PlayForward();
    }

    void stopCashAnim()
    {
        // Writes the final value and restores the normal text colour, ending any overshoot.
        current_cash_ = end_cash_;
        if (cash_add_ != 0)
            playercash_.text = Utils.GetFormattedNumber(end_cash_);
        cash_add_ = 0;
        playercash_.color = font_color_;
        NGUITools.SetActive(cash_glow_.gameObject, false);
    }

    void stopPremiumAnim()
    {
        // Returns early when nothing is running, so the colour and glow are left as they are.
        if (premium_add_ == 0 && current_premium_ == end_premium_)
            return;

        current_premium_ = end_premium_;
        if (premium_add_ != 0)
            playerstars_.text = Utils.GetFormattedNumber(end_premium_);
        premium_add_ = 0;
        playerstars_.color = font_color_;
        NGUITools.SetActive(stars_glow_.gameObject, false);
    }

    void finishedAnim()
    {
        stopCashAnim();
        stopPremiumAnim();
        enabled = false;
    }

    /// <summary>
    /// Per-currency animation state: the value currently shown, the target, and the signed total
    /// change, which is 0 when that counter is idle.
    /// </summary>
    int current_cash_;
    int end_cash_;
    int cash_add_;

    int current_premium_;
    int end_premium_;
    int premium_add_;

    bool premium_added_;

    /// <summary>
    /// White until Awake replaces each with the colour set on the corresponding widget.
    /// </summary>
    private Color font_color_ = Color.white;
    private Color cashglow_color_ = Color.white;
    private Color starsglow_color_ = Color.white;
}
