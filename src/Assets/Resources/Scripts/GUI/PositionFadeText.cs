/*
 * Shows a text label that fades and slides using its TweenAlpha and TweenPosition components. Init
 * sets the text, restores full alpha, can restart both tweens from the beginning, and activates
 * the object. The two setters change where the slide starts and ends.
 */
using UnityEngine;

[RequireComponent (typeof(TweenAlpha))]
[RequireComponent (typeof(UILabel))]
[RequireComponent (typeof(TweenPosition))]
public class PositionFadeText : MonoBehaviour 
{
	private UILabel label_;
	private TweenPosition mover_;
	private TweenAlpha alpha_;
	
	void Awake()
	{
		InitComponents();
	}
	
	/// <summary>
	/// Public methods call this too, because they can run before Awake on an object that has never
	/// been active.
	/// </summary>
	void InitComponents()
	{
		if (label_ == null)
			label_ = GetComponent<UILabel>();
		
		if (mover_ == null)
			mover_ = GetComponent<TweenPosition>();
		
		if (alpha_ == null)
			alpha_ = GetComponent<TweenAlpha>();
	}
	
	public void Init( string label_text, bool play_anim  )
	{
		InitComponents();
		
		label_.text = label_text;
		label_.alpha = 1.0f;
		
		if(play_anim)
		{
			alpha_.ResetToBeginning();
			alpha_.PlayForward();
			
			mover_.ResetToBeginning();
			mover_.PlayForward();
		}
		
		if(!gameObject.activeSelf)
			NGUITools.SetActive(gameObject, true);
	}
	
	public void SetTweenStart( Vector3 from )
	{
		InitComponents();
		
		if (mover_ == null) 
		{
			return;
		}

		mover_.from = from;
	}
	
	public void SetTweenTarget( Vector3 to )
	{
		InitComponents();

		if (mover_ == null) 
		{
			return;
		}

		mover_.to = to;
	}
}
