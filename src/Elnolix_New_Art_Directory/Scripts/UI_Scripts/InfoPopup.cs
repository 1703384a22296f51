/*
 * Slides a popup in with its TweenPosition, keeps it up for time_until_hide_ seconds, then slides
 * it back by swapping the tween's endpoints. Because of ExecuteInEditMode, the countdown also runs
 * in the editor.
 */
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(UIPanel)), RequireComponent(typeof(TweenPosition))]
public class InfoPopup : MonoBehaviour
{
    public SpeedBar speedbar_;
    public float time_until_hide_ = 2.0f;
    public GameObject content_;

    private Vector3 from_;
    private Vector3 to_;
    private TweenPosition pos_tween_;
    private float hide_timer_ = 0;

    void InitTween()
    {
        // The original endpoints are read only once; reading them again after a hide had swapped
        // them would reverse both animations.
        if (pos_tween_ != null)
            return;
        pos_tween_ = GetComponent<TweenPosition>();
        from_ = pos_tween_.from;
        to_ = pos_tween_.to;
    }

    void Update()
    {
        if (hide_timer_ > 0)
        {
            hide_timer_ -= Time.deltaTime;
            if (hide_timer_ <= 0)
                startHideAnimation();
        }
    }

    public void StartShowAnimation()
    {
        InitTween();
        // Showing again restarts the countdown.
        hide_timer_ = time_until_hide_;
        NGUITools.SetActive(content_, true);
        pos_tween_.from = from_;
        pos_tween_.to = to_;
        pos_tween_.ResetToBeginning();
        pos_tween_.PlayForward();
    }

    void startHideAnimation()
    {
        InitTween();
        pos_tween_.from = to_;
        pos_tween_.to = from_;
        pos_tween_.ResetToBeginning();
        pos_tween_.PlayForward();
    }

    void onAnimFinished(UITweener tweener)
    {
        // Content is hidden only once the timer has run out, so the end of the show tween leaves
        // it visible.
        if (hide_timer_ <= 0)
            NGUITools.SetActive(content_, false);
    }
}
