/*
 * Base timer component for events that run for a set time. Update adds real (unscaled) seconds to
 * a counter, calls the EventUpdate hook and, once the count passes event_finish_time_, calls
 * FinishEvent. FinishEvent disables the component, resets the count, runs EventFinish, notifies
 * listeners and, by default, destroys the component one second later. Subclasses customise the
 * event through the EventStart, EventUpdate and EventFinish hooks.
 */
using UnityEngine;

public class TimedEvent : CustomMonoBehaviour
{
	public float event_finish_time_ = 1.0f;
	public bool destroy_on_finish_ = true;

	protected float current_event_time_ = 0.0f;
	protected bool update_timer_ = true;

	TimedEventDelegate OnFinishedDelegate;

	public void addOnFinishedDelegate(TimedEventDelegate listener)
	{
		OnFinishedDelegate += listener;
	}
	public void removeOnFinishedDelegate(TimedEventDelegate listener)
	{
		OnFinishedDelegate -= listener;
	}

	protected virtual void EventUpdate()
	{ }
	protected virtual void EventStart()
	{ }
	protected virtual void EventFinish()
	{ }

	public void setTimer(float time, TimedEventDelegate timed_event, bool behaviour_enabled)
	{
		setTimer(time, timed_event);

		this.enabled = behaviour_enabled;
	}
	public void setTimer(float time, TimedEventDelegate timed_event)
	{
		// Clears every earlier listener, so setTimer replaces the subscriber list rather than
		// adding to it.
		OnFinishedDelegate = null;
		event_finish_time_ = time;

		if (timed_event != null)
			addOnFinishedDelegate(timed_event);
	}

	// Use this for initialization
	void Start()
	{
		EventStart();
	}

	// Update is called once per frame
	void Update()
	{
		// Skips the frame while paused; this also keeps the division below from dividing by zero.
		if (Time.timeScale == 0.0f || update_timer_ == false)
		{
			return;
		}

		// Dividing by timeScale turns scaled delta back into real seconds: at scale 0.5, a delta
		// of 0.01 adds 0.02.
		current_event_time_ += Time.deltaTime * (1.0f / Time.timeScale);

		EventUpdate();

		if (current_event_time_ > event_finish_time_)
		{
			FinishEvent();
		}
	}

	public void FinishEvent()
	{
		enabled = false;
		current_event_time_ = 0.0f;

		// EventFinish runs before the listeners, so they see any state it restores, such as
		// Slowmo's time scale.
		EventFinish();

		if (OnFinishedDelegate != null) OnFinishedDelegate(this);

		// Removes only this component, not its GameObject.
		if (destroy_on_finish_) Destroy(this, 1);
	}
}
