using UnityEngine;

// marker over the player's vehicle: its rank or short messages, and the danger after a crash
public class ObjectMarker : AttachedUIObject
{
    public UILabel description_;
    public UISprite danger_;
    public float danger_fade_time_ = 1.0f;

    public SlotVehicle vehicle_;    // the vehicle the danger belongs to

    private string standing_text_ = string.Empty;  // shown when no message is
    private float message_time_;
    private bool fade_danger_;

    void Update()
    {
        if (message_time_ > 0)
        {
            message_time_ -= Time.deltaTime;
            if (message_time_ <= 0)
                description_.text = standing_text_;
        }

        // the danger fades once the vehicle is back on its slot
        if (fade_danger_ && (vehicle_ == null || vehicle_.current_state_ == CarState.ATTACHED))
        {
            danger_.alpha = Mathf.Max(0, danger_.alpha - Time.deltaTime / danger_fade_time_);
            fade_danger_ = danger_.alpha > 0;
        }
    }

    // a duration of 0 sets the text that stays, else the message is shown for that long
    public void SetDescription(string text, float duration)
    {
        if (duration <= 0)
            standing_text_ = text;

        if (duration > 0 || message_time_ <= 0)
        {
            description_.text = text;
            message_time_ = duration;
        }

        NGUITools.SetActive(description_.gameObject, true);
    }

    public void DisableDescription()
    {
        message_time_ = 0;
        NGUITools.SetActive(description_.gameObject, false);
    }

    public void SetDangerValue(float danger, bool fade_out)
    {
        danger_.alpha = Mathf.Clamp01(danger);
        fade_danger_ = fade_out;
    }
}
