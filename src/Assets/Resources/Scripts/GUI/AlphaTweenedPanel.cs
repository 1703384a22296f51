/*
 * Fades the object in and out with its TweenAlpha, whose inspector from, to, delay and duration
 * are captured once as the hidden and shown settings. ShowPanel and HidePanel flip active_ and
 * play the tween forward between those values, ignoring a repeat of the current state. When a fade
 * finishes, a hidden panel is deactivated and the last stored callback runs. fadePanel calls
 * InitTween again, so fades still work if tween_ was not yet set.
 */
using UnityEngine;

[RequireComponent(typeof(TweenAlpha))]
[ExecuteInEditMode]
public class AlphaTweenedPanel : MonoBehaviour 
{
	private TweenAlpha tween_;
	
	private bool active_;
	
	protected float delay_;
	protected float duration_;
	protected float from_;
	protected float to_;
	
	System.Action callback_;
	
	// Whether this game object must 'disappear' after the tween finishes
	public bool deactivate_on_finish_ = true;
	
	public bool Active
	{
		get { return active_; }
		set { active_ = value; }
	}

	public bool AnimationActive()	{ return tween_ != null && tween_.enabled; }
	
	void Awake()
	{
		InitTween();
	}
	
	protected void InitTween()
	{
		// Capturing only once matters because fadePanel overwrites the tween's values, so a second
		// capture would take the last fade's values as the panel's settings.
		if (tween_ != null) return;
		
		tween_ = GetComponent<TweenAlpha>();

		if (tween_ == null) return;
		
		tween_.SetOnFinished( OnTweenFinished );
		from_ = tween_.from;
		to_ = tween_.to;
		delay_ = tween_.delay;
		duration_ = tween_.duration;
	}
	
	public void OnTweenFinished()
	{
		if (deactivate_on_finish_ && !active_) 
			NGUITools.SetActive(gameObject, false);
		
		if (callback_ != null)
			callback_();
	}
	
	public void ShowPanel(System.Action callback = null)
	{
		if (active_) return;
		
		callback_ = callback;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = true;
		fadePanel(from_, to_, duration_, delay_);
	}
	
	public void HidePanel(System.Action callback = null)
	{
		if (!active_) return;
		
		callback_ = callback;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = false;
		// Hiding plays shown to hidden with no delay, whatever the show delay is.
		fadePanel(to_, from_, duration_, 0.0f);
	}
	
	// Fades the panel between any two alpha values, keeping its active state
	public void startAlphaFade(float from, float to, float duration, float delay, System.Action callback)
	{
		callback_ = callback;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		fadePanel(from, to, duration, delay);
	}
	
	private void fadePanel(float from, float to, float duration, float delay)
	{
		InitTween();
		
		tween_.delay = delay;
		tween_.duration = duration;
		tween_.from = from;
		tween_.to = to;
		
		tween_.ResetToBeginning();
		tween_.PlayForward();
	}
	
	public void ShowPanelInstantly()
	{
		if (active_) return;
		
		callback_ = null;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = true;
		
		InitTween();
		if (tween_ == null) return;
		
		// apply the shown alpha at once
		tween_.from = to_;
		tween_.to = to_;
		tween_.ResetToBeginning();
		// While disabled, the tween never calls OnTweenFinished, so no deactivation or callback
		// follows.
		tween_.enabled = false;
	}
	
	// Scales the panel from one size to another
	public void startScale(Vector3 from, Vector3 to, float duration)
	{
		TweenScale scaler = GetComponent<TweenScale>();
		// The first call adds a TweenScale, and later calls reuse it.
		if (scaler == null)
			scaler = gameObject.AddComponent<TweenScale>();
		
		scaler.from = from;
		scaler.to = to;
		scaler.duration = duration;
		scaler.ResetToBeginning();
		scaler.PlayForward();
	}
	
	public void ClearPanel()
	{
		active_ = false;
		callback_ = null;
		if (tween_ != null) tween_.enabled = false;
		NGUITools.SetActive(gameObject, false);	
	}
}
