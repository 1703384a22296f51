// Stand-in for NGUI: controls (UIScrollView, UICenterOnChild, UIToggle, UISlider, UIInput); they keep their values.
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

	public float value
	{
		get { return value_; }
		set { value_ = Mathf.Clamp01(value); }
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
