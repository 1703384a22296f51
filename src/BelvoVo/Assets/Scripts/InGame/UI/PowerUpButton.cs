/*
 * Shows a power-up's remaining charges and a slider that drains while the power-up is active.
 * Activate starts the countdown, and when no charges are left it removes the click handlers and
 * the collider, so that PowerUpEnded hides the button when the time runs out.
 */
using UnityEngine;

public class PowerUpButton : MonoBehaviour
{
	public UILabel charges_;
	public UISlider slider_;
	
	float active_time_;
	float remaining_time_;
	
	public void Init(int num_charges)
	{
		if(num_charges > 0)
		{
			slider_.value = 0;
			charges_.text = num_charges.ToString();
			
			NGUITools.SetActive(gameObject, true);
		}
		else
		{
			NGUITools.SetActive(gameObject, false);
		}
	}

    public void ReInitCharges(int num_charges)
    {
        if (num_charges > 0)
        {
            slider_.value = 0;
            charges_.text = num_charges.ToString();
            
            NGUITools.SetActive(gameObject, true);
        }
        else
        {
            NGUITools.SetActive(gameObject, false);
        }
    }
	
	void Update()
	{
		// A remaining time of zero or less means no power-up is running.
		if(remaining_time_ <= 0)
			return;
		
		remaining_time_ -= Time.deltaTime;
		
		// Any overshoot is clamped to zero before the slider is set, so the slider never goes
		// negative.
		if(remaining_time_ < 0)
		{
			remaining_time_ = 0;
			PowerUpEnded();
		}
		
		// The slider shows the fraction of time left: 2.5 s of 10 s gives 0.25.
		slider_.value = remaining_time_ / active_time_;
	}
	
	public void SetListener(UIEventListener.VoidDelegate listener)
	{
		UIEventListener.Get(gameObject).onClick += listener;
	}

    public void RemoveListener(UIEventListener.VoidDelegate listener)
    {
        UIEventListener.Get(gameObject).onClick -= listener;
    }

	public void Activate(float active_time, int charges)
	{
		if(charges <= 0)
		{
			UIEventListener.Get(gameObject).onClick = null;
			// With the collider gone, PowerUpEnded treats the button as spent and hides it.
			Destroy(collider);
		}
			
		active_time_ = active_time;
		remaining_time_ = active_time_;
		charges_.text = charges.ToString();
	}
	
	public void PowerUpEnded()
	{
		if(collider == null)
		{
			NGUITools.SetActive(gameObject, false);
		}
	}
}
