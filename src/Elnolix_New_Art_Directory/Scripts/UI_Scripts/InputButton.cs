/*
 * Moves, fades and scales an on-screen button sprite using its own TweenAlpha and TweenScale.
 * Awake caches the transform, its parent, the starting local position and a screen-to-UI scale
 * factor. SetPosition uses these to place the button under a screen point.
 */
using UnityEngine;

public class InputButton : MonoBehaviour
{
    public TweenAlpha alpha_tween_;
    public TweenScale scale_tween_;
    public UISprite sprite_;
    public UISprite bg_;
    
    Transform t_;
    Transform parent_t_;
    Vector3 original_position_ = new Vector2();
    float scalefactor_;
    EventDelegate fade_cb_;

    void Awake()
    {
        alpha_tween_ = this.GetComponent<TweenAlpha>();
        scale_tween_ = this.GetComponent<TweenScale>();
        fade_cb_ = new EventDelegate(this.FadeToOrigin);

        t_ = this.transform;
        parent_t_ = t_.parent;
        original_position_ = t_.localPosition;
        // UI units per screen pixel: an active height of 720 on a 1440-pixel screen gives 0.5;
        // without a UIRoot it is 1.
        scalefactor_ = UIRoot.list.Count >= 1 ? UIRoot.list[0].activeHeight / (float)Screen.height : 1.0f;
    }

    public void Fade(float from, float to, bool reset_pos)
    {
        if (alpha_tween_ == null)
            return;
        alpha_tween_.from = from;
        alpha_tween_.to = to;
        // With reset_pos, FadeToOrigin runs when this fade ends, putting the button back in place
        // and fading it in.
        if (reset_pos)
            alpha_tween_.SetOnFinished(fade_cb_);
        alpha_tween_.ResetToBeginning();
        alpha_tween_.PlayForward();
    }

    public void Scale(Vector3 from, Vector3 to)
    {
        if (scale_tween_ == null)
            return;
        scale_tween_.from = from;
        scale_tween_.to = to;
        scale_tween_.ResetToBeginning();
        scale_tween_.PlayForward();
    }

    public void SetPosition(Vector2 pos)
    {
        // Converts a screen point to a local position relative to the parent. Example: on a
        // 1920-wide screen, x 1460 with scale 0.5 and parent x 100 gives 100 - 250 = -150, so
        // local x is 150.
        float x = (parent_t_.localPosition.x - (pos.x - Screen.width / 2) * scalefactor_); 
        float y = (parent_t_.localPosition.y - (pos.y - Screen.height / 2) * scalefactor_);
        t_.localPosition = new Vector3(-x, -y, 1f);
    }

    public void ResetPosition()
    {
        t_.localPosition = original_position_;
    }

    public void FadeToOrigin()
    {
        // The callback is removed first and the fade-in starts without it, so it does not trigger
        // itself again.
        alpha_tween_.RemoveOnFinished(fade_cb_);
        t_.localPosition = original_position_;
        Fade(0,1,false);
    }
}
