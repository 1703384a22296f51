using UnityEngine;

// Tweens the width and height of the widget on this object
public class TweenResize : UITweener
{
    public Vector2 from;
    public Vector2 to;

    private UIWidget widget_;

    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (widget_ == null)
            widget_ = GetComponent<UIWidget>();

        if (widget_ == null)
            return;

        widget_.width = Mathf.RoundToInt(Mathf.Lerp(from.x, to.x, factor));
        widget_.height = Mathf.RoundToInt(Mathf.Lerp(from.y, to.y, factor));
    }
}
