// Stand-in for NGUI: controls (UIScrollView, UICenterOnChild, UIToggle, UISlider, UIInput); they keep their values.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	// Back to the start of the content: the panel at its origin, its clipping unshifted.
	public void ResetPosition()
	{
		transform.localPosition = Vector3.zero;
		UIPanel p = panel;
		if (p != null)
			p.clipOffset = new Vector2(0f, 0f);
	}
}

public class UICenterOnChild : MonoBehaviour
{
	public SpringPanel.OnFinished onFinished;
}

public class UIToggle : MonoBehaviour
{
	public bool value;
}

public class UISlider : MonoBehaviour
{
	float value_;

	// As NGUI's: called when the value changes, as the player drags the slider or the game sets it.
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public float value
	{
		get { return value_; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == value_)
				return;
			value_ = v;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIInput : MonoBehaviour
{
	string value_ = "";

	public string value
	{
		get { return value_; }
		set { value_ = value ?? ""; }
	}
}
