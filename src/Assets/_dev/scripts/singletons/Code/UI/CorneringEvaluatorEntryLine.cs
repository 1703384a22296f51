/*
 * Animates one rating line: it rises 50 units over a second and fades out, and it can be snapped
 * to a stacked slot or have its fade restarted.
 */
using UnityEngine;

public class CorneringEvaluatorEntryLine : MonoBehaviour
{
	public UILabel label_;
	private float y_up_ = 50.0f;

	TweenPosition move_tween_;
	TweenAlpha alpha_tween_;

	public void StartAnimations(float start_y_pos)
	{
		move_tween_ = gameObject.AddComponent<TweenPosition>();
		move_tween_.delay = 0.0f;
		move_tween_.duration = 1.0f;
		move_tween_.from = new Vector3(0.0f, start_y_pos, 0.0f);
		move_tween_.to = new Vector3(0.0f, start_y_pos + y_up_, 0.0f);

		alpha_tween_ = gameObject.AddComponent<TweenAlpha>();
		// The fade starts 0.2 s in and lasts 1.5 s, so the line is fully gone 1.7 s after the
		// animations start.
		alpha_tween_.delay = 0.2f;
		alpha_tween_.duration = 1.5f;
		alpha_tween_.from = 1.0f;
		alpha_tween_.to = 0.0f;
	}

	public void MoveUp(int entry_num)
	{
		// Empty or fully faded lines are left where they are.
		if (label_.text == string.Empty || label_.alpha <= 0.0f)
			return;

		if (move_tween_)
		{
			Destroy(move_tween_);
			move_tween_ = null;
		}

		// Stops the rise and places the line at its slot height, for example slot 2 at y 100.
		gameObject.transform.localPosition = new Vector3(0.0f, entry_num * y_up_, 0.0f);
	}

	public void ResetAlpha()
	{
		if (alpha_tween_)
			Destroy(alpha_tween_);

		alpha_tween_ = gameObject.AddComponent<TweenAlpha>();
		alpha_tween_.delay = 0.0f;
		alpha_tween_.duration = 1.0f;
		alpha_tween_.from = 1.0f;
		alpha_tween_.to = 0.0f;
	}

	void EndMoveAnimation(UITweener tweener)
	{
		Destroy(tweener);
		move_tween_ = null;
	}

	void EndAlphaAnimation(UITweener tweener)
	{
		Destroy(tweener);
		alpha_tween_ = null;
	}
}
