/*
 * Slides a panel between a hidden and a shown position using its TweenPosition component. The two
 * end positions and the delay are read from the tween once and cached, because every move rewrites
 * the tween's from, to and delay. ShowPanel plays from hidden to shown and HidePanel plays back.
 * OnTweenFinished, registered on the tween, deactivates the object after a hide when
 * deactivate_on_finish_ is set, then runs the callback of the latest call. active_ holds the
 * requested state, so a repeated show or a repeated hide does nothing.
 */
using UnityEngine;

[RequireComponent(typeof(TweenPosition))]
[ExecuteInEditMode]
public class PositionTweenedPanel : MonoBehaviour 
{
	private TweenPosition tween_;
	
	private bool active_;
	
	protected float delay_;
	protected Vector3 from_;
	protected Vector3 to_;
	
	System.Action callback_;
	
	// Whether this game object must 'disappear' after the tween finishes
	public bool deactivate_on_finish_ = true;
	
	public TweenPosition Tween
	{
		get
		{
			InitTween();
			return tween_;
		}		
	}
	
	public bool Active
	{
		get { return active_; }
	}

	public bool AnimationActive()	{ return tween_ != null && tween_.enabled; }

	/// <summary>
	/// Writes to both the tween and the cached ends, so later Show and Hide calls use the new
	/// positions.
	/// </summary>
	public void OverrideTweenPositions(Vector3 from, Vector3 to)
	{
		InitTween();
		tween_.from = from;
		tween_.to = to;
		from_ = from;
		to_ = to;
	}

	public void OverrideTweenFrom(Vector3 from)
	{
		InitTween();
		tween_.from = from;
		from_ = from;
	}

	public void OverrideTweenTo(Vector3 to)
	{
		InitTween();
		tween_.to = to;
		to_ = to;
	}
	
	void Awake()
	{
		InitTween();
	}
	
	protected void InitTween()
	{
		if (tween_ != null) return;
		
		tween_ = GetComponent<TweenPosition>();

		if (tween_ == null) return;
		
		tween_.SetOnFinished( OnTweenFinished );
		from_ = tween_.from;
		to_ = tween_.to;
		delay_ = tween_.delay;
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
		
		// The object is activated before playing, since the tween cannot advance on an inactive
		// object.
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = true;
		movePanel(from_, to_, delay_);
	}
	
	/// <summary>
	/// When with_delay is false the hide starts at once instead of waiting for the cached delay.
	/// </summary>
	public void HidePanel(bool with_delay, System.Action callback = null)
	{
		if (!active_) return;
		
		callback_ = callback;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = false;
		movePanel(to_, from_, with_delay ? delay_ : 0.0f);
	}
	
	/// <summary>
	/// Moves from the current position to dest and clears active_, so the finish handler
	/// deactivates the object when deactivate_on_finish_ is set. A later ShowPanel starts again
	/// from the cached hidden position.
	/// </summary>
	public void MovePanelTo(Vector3 dest, float delay, System.Action callback = null)
	{
		if (!active_) return;
		
		callback_ = callback;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = false;
		movePanel(transform.localPosition, dest, delay);	
	}
	
	private void movePanel(Vector3 from, Vector3 to, float delay)
	{
		InitTween();
		
		tween_.delay = delay;
		tween_.from = from;
		tween_.to = to;
		
		tween_.ResetToBeginning();
		tween_.PlayForward();
	}
	
	/// <summary>
	/// Disables the tween so it cannot move the panel any further, then places the panel straight
	/// at the shown position.
	/// </summary>
	public void ShowPanelInstantly()
	{
		if (active_) return;
		
		callback_ = null;
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = true;
		
		if (tween_ != null) tween_.enabled = false;
		transform.localPosition = to_;
	}
	
	public void SetPanel(Vector3 position)
	{
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);	
		
		active_ = true;
		
		if (tween_ != null) tween_.enabled = false;
		transform.localPosition = position;
	}
	
	public void ClearPanel()
	{
		active_ = false;
		callback_ = null;
		NGUITools.SetActive(gameObject, false);	
	}
}
