/*
 * Renders one daily challenge as a card. Init fills the texts, sizes the progress bars by the
 * done/required ratio, shows only the reward stage matching the challenge type, and resets the
 * card to its in-progress look. SetCompleted(true) schedules coroutines that pulse the card's
 * scale, swap the progress bars' parent for the completed state, and pop the reward label.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.torvatec.framework;

public class DailyChallengeCard : AlphaTweenedPanel
{
    public UILabel desc_txt_;
    public UILabel series_txt_;
    public UILabel reward_txt_;
    public UILabel progress_txt_;

    public UISprite[] progress_bar_;
    public GameObject[] reward_stages_;
    public GameObject completed_state_;

    public void Init(int num_done, Challenge challenge)
    {
        desc_txt_.text = challenge.GetLocalizedDescription();
        if (series_txt_ != null)
            series_txt_.text = challenge.GetLocalizedSeries();
        reward_txt_.text = challenge.reward_.ToString();
        progress_txt_.text = num_done.ToString() + "/" + challenge.requirement_;

        SetCompleted(false, 0);

        //progress bar
        float factor = (float)num_done/(float)challenge.requirement_;
        // The operands are cast to float, so 3 of 5 gives 0.6 rather than 0. Below 0.1 every bar
        // is hidden. Otherwise the first bar is 210 wide at full progress and the rest are 206, so
        // 0.6 gives widths 126 and 123.
        if (factor < 0.1f)
        {
            for (int i = 0; i < progress_bar_.Length; i++)
                NGUITools.SetActive(progress_bar_[i].gameObject, false);
        }
        else
        {
            for (int i = 0; i < progress_bar_.Length; i++)
            {
                int width = (i == 0) ? 210 : 206;
                progress_bar_[i].width = (int)(width * factor);
                NGUITools.SetActive(progress_bar_[i].gameObject, true);
            }
        }

        for (int i = 0; i < reward_stages_.Length; i++)
        {
            // Only the stage whose index equals the challenge type's integer value stays active.
            NGUITools.SetActive(reward_stages_[i], i == (int)challenge.type_);
        }
    }

    public void SetCompleted(bool flag, float anim_delay)
    {
        if (flag)
        {
            // Timeline after anim_delay: the card grows to 1.2 at +0.2s, switches to the completed
            // state at +0.4s, and shrinks back at +1.0s. Then the reward label scales from 3 down
            // to 1 over 0.3s, starting at +1.2s.
            StartCoroutine(ScaleCard(new Vector3(1f, 1f, 1f), new Vector3(1.2f, 1.2f, 1f), 0.1f, anim_delay + 0.2f));
            StartCoroutine(EnableDoneState(anim_delay + 0.4f));
            StartCoroutine(ScaleCard(new Vector3(1.2f, 1.2f, 1f), new Vector3(1f, 1f, 1f), 0.1f, anim_delay + 1.0f));
            
            TweenScale tween = reward_txt_.gameObject.AddComponent<TweenScale>();
            tween.from = new Vector3(3f, 3f, 1f);
            tween.to = new Vector3(1f, 1f, 1f);
            tween.duration = 0.3f;
            tween.delay = anim_delay + 1.2f;
            tween.method = UITweener.Method.EaseOut;
        }
        else
        {
            // This is the reverse of EnableDoneState: the bars' parent is shown and the completed
            // state is hidden.
            NGUITools.SetActive(progress_bar_[0].transform.parent.gameObject, true);
            NGUITools.SetActive(completed_state_, false);
        }
    }
    
    /// <summary>
    /// Waits delay seconds, then hands the scaling to the inherited startScale.
    /// </summary>
    public IEnumerator ScaleCard(Vector3 from, Vector3 to, float duration, float delay)
    {
        yield return new WaitForSeconds(delay);
        startScale(from, to, duration);
    }

    public IEnumerator EnableDoneState(float delay)
    {
        yield return new WaitForSeconds(delay);
        NGUITools.SetActive(progress_bar_[0].transform.parent.gameObject, false);
        NGUITools.SetActive(completed_state_, true);
    }
}
