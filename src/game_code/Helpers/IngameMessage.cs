/*
 * Shows a short in-game message box with a header, body text and an optional extra-info badge,
 * then fades it out. Each Show method calls init to set the texts and make the panel opaque and
 * visible, toggles the badge, colours the text and adds an alpha tween. Deactivate removes the
 * tweener, hides the box and stamps the time that IsReady checks before another box may appear.
 */
using UnityEngine;

public struct IngameMessageDesc 
{
    public string txt_;
    public Color color_;

    public IngameMessageDesc(string txt)
    {
        this.txt_ = txt;
        this.color_ = Color.white;
    }

    public IngameMessageDesc(string txt, Color color)
    {
        this.txt_ = txt;
        this.color_ = color;
    }
}

public class IngameMessage : MonoBehaviour
{
    public UIPanel panel_;
    public UILabel header_;
    public UILabel txt_;
    public UILabel info_;
    public UISprite header_bg_;
    public UISprite info_bg_;

    private float lastshown_ = 0;

    public void ShowStandardMessage(string msg)
    {
        SingletonManager.SoundTools.playSoundOneShot("show_info_box", 0, 1f, false, 1f, 1f);

        // Standard messages put the text in the header label and leave the body empty.
        init(msg, string.Empty);
        hideExtraInfo();
        txt_.color = Color.white;
        addAlphaTween();
    }

    public void ShowLapDoneMessage(string header, string msg)
    {
        init(header, msg);
        hideExtraInfo();
        txt_.color = UIUtils.COLOR_RB_RED;
        addAlphaTween();
    }

    public void ShowLapRecordMessage(string header, string msg)
    {
        SingletonManager.SoundTools.playSoundOneShot("yield_objective", 0, 1f, false, 1f, 1f);

        init(header, msg);
        showExtraInfo("NEW LAP RECORD!");
        txt_.color = Color.white;
        addAlphaTween();
    }

    // to prevent too many boxes on the screen, we need to check whether the last one hasn't been destroyed yet due to time
    public bool IsReady()
    {
        // Ready when the panel has faded out or is inactive, and at least half a second has passed
        // since the last Deactivate; lastshown_ of 0 means no box has closed yet. Closing at 10.2
        // s and asking at 10.5 s gives 0.3, so the box is not ready.
        return (panel_.alpha <= 0 || !gameObject.activeSelf) && (lastshown_ <= 0 || Time.time - lastshown_ >= 0.5f);
    }

    private void init(string header, string msg)
    {
        panel_.alpha = 1.0f;
        header_.text = header;
        txt_.text = msg;
        NGUITools.SetActive(gameObject, true);
    }

    private void showExtraInfo(string msg)
    {
        SingletonManager.SoundTools.playSoundOneShot("show_info_box", 0, 1f, false, 1f, 1f);
        info_.text = msg;
        Vector2 size = info_.printedSize;
        // The badge background is 10 pixels wider than the printed text, so text 120 wide gives
        // 130.
        info_bg_.width = (int)(size.x) + 10;
        NGUITools.SetActive(info_.transform.parent.gameObject, true);
    }

    private void hideExtraInfo()
    {
        NGUITools.SetActive(info_.transform.parent.gameObject, false);
    }

    private void addAlphaTween()
    {
        //init tween
        TweenAlpha tween_alpha = gameObject.AddComponent<TweenAlpha>();
        // After a 1 s delay the panel fades to 0 over 1.5 s, so it is transparent about 2.5 s
        // after it appears.
        tween_alpha.delay = 1f;
        tween_alpha.duration = 1.5f;
        tween_alpha.to = 0;
    }

    private void Deactivate(UITweener tweener)
    {
        // Removes the tween component that addAlphaTween added for this show.
        Destroy(tweener);
        NGUITools.SetActive(gameObject, false);
		lastshown_ = Time.time;
    }
}
