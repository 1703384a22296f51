/*
 * Slows game time over the life of a timed event. When the event starts it records the entry time
 * scale and physics step. On each update it sets Time.timeScale from a curve sampled at elapsed
 * time divided by finish time, and scales the physics step to match. On finish it restores the
 * entry scale; on destruction it forces the scale back to 1.
 */
using UnityEngine;
using System;

public class Slowmo : TimedEvent
{
	float entrance_time_scale_ = 0.0f;
	float entrance_time_step_ = 0.0f;

	public AnimationCurve slowmo_time_factor_ = AnimationCurve.EaseInOut(0.0f, 1.0f, 1.0f, 0.2f);
	static float double_slowmo_warning_ = 0;

	void OnDestroy()
	{
		Time.timeScale = 1.0f;

		if (entrance_time_step_ > 0)
		{
			Time.fixedDeltaTime = entrance_time_step_;
		}
	}

	public void setTimeCurve(float time, AnimationCurve time_curve)
	{
		event_finish_time_ = time;
		slowmo_time_factor_ = time_curve;
	}

	protected override void EventStart()
	{
		// A scale of zero is stored as 1, so finishing while paused cannot restore a frozen game.
		entrance_time_scale_ = (Time.timeScale <= 0.0f) ? 1.0f : Time.timeScale;
		entrance_time_step_ = Time.fixedDeltaTime;
	}

	protected override void EventUpdate()
	{
		// current_event_time_ counts real seconds, so the curve's 0..1 span covers real time; with
		// the default curve, halfway through gives a scale of 0.6.
		setTimeScale(slowmo_time_factor_.Evaluate(current_event_time_ / event_finish_time_));

		// The timestamp is static and shared by every instance, so it warns when two Slowmo
		// components update in the same frame.
		if (double_slowmo_warning_ == Time.time)
		{
			Debug.LogWarning(" Double Slowmo Update!!");
		}
		double_slowmo_warning_ = Time.time;
	}

	protected override void EventFinish()
	{
		setTimeScale(entrance_time_scale_);
	}

	void setTimeScale(float scale)
	{
		if (scale != Time.timeScale)
		{
			Time.timeScale = Mathf.Clamp(scale, 0.0f, 100);
			// Scaling the step with the scale keeps physics steps per real second constant; an
			// entry step of 0.02 at scale 0.5 becomes 0.01.
			Time.fixedDeltaTime = entrance_time_step_ * Time.timeScale;
		}
	}
}
