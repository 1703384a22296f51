// Stand-in for NGUI: tweens (UITweener and TweenPosition, TweenAlpha, TweenScale, TweenColor, TweenFOV, TweenTransform) and SpringPanel.
using System.Collections.Generic;
using UnityEngine;

// Moves a value from `from` to `to` over `duration` seconds of real time, after `delay`, while enabled.
// A subclass applies the eased factor (0 = from, 1 = to) in OnUpdate.
public abstract class UITweener : MonoBehaviour
{
	/// <summary>
	/// Only four easings exist in this stub, unlike NGUI, whose tweener also offers bounce easings
	/// and a custom animation curve.
	/// </summary>
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	float factor_;
	float direction_ = 1f;
	bool play_started_;
	float delay_left_;


	void Update()
	{
		// Always advances by real (unscaled) time in this stub, unlike NGUI, where the
		// ignoreTimeScale field chooses between scaled and unscaled time.
		float dt = RealTime.deltaTime;
		if (!play_started_)
		{
			play_started_ = true;
			delay_left_ = delay;
		}
		if (delay_left_ > 0f)
		{
			delay_left_ -= dt;
			if (delay_left_ > 0f)
				return;
			dt = -delay_left_;
			delay_left_ = 0f;
		}

		factor_ += (duration > 0f ? dt / duration : 1f) * direction_;
		if (style == Style.Loop)
		{
			factor_ -= Mathf.Floor(factor_);
		}
		else if (style == Style.PingPong)
		{
			if (factor_ > 1f)
			{
				factor_ = 2f - factor_;
				direction_ = -direction_;
			}
			else if (factor_ < 0f)
			{
				factor_ = -factor_;
				direction_ = -direction_;
			}
		}

		if (style == Style.Once && (direction_ > 0f ? factor_ >= 1f : factor_ <= 0f))
		{
			factor_ = Mathf.Clamp01(factor_);
			Sample(factor_, true);
			// Disabled before the callbacks, so that they may play it again.
			enabled = false;
			EventDelegate.Execute(onFinished);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			Sample(factor_, false);
		}
	}

	void Sample(float factor, bool isFinished)
	{
		float t = Mathf.Clamp01(factor);
		const float half_pi = Mathf.PI * 0.5f;
		if (method == Method.EaseIn)
			t = 1f - Mathf.Cos(t * half_pi);
		else if (method == Method.EaseOut)
			t = Mathf.Sin(t * half_pi);
		else if (method == Method.EaseInOut)
			t = 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
		OnUpdate(t, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play(bool forward)
	{
		direction_ = forward ? 1f : -1f;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	// Back to the start of the current direction, applied at once; the delay is waited again.
	public void ResetToBeginning()
	{
		play_started_ = false;
		factor_ = direction_ < 0f ? 1f : 0f;
		Sample(factor_, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		SetOnFinished(new EventDelegate(del));
	}

	public void SetOnFinished(EventDelegate del)
	{
		onFinished.Clear();
		onFinished.Add(del);
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.RemoveAll(d => d == del || (d != null && d.Matches(del)));
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}

// Fades the widget of its object (else the panel, else the first widget below it).
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIWidget widget_;
	UIPanel panel_;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		float value = Mathf.Lerp(from, to, factor);
		if (widget_ == null && panel_ == null)
		{
			widget_ = GetComponent<UIWidget>();
			panel_ = GetComponent<UIPanel>();
			if (widget_ == null && panel_ == null)
				widget_ = GetComponentInChildren<UIWidget>();
		}
		if (widget_ != null)
			widget_.alpha = value;
		else if (panel_ != null)
			panel_.alpha = value;
	}
}

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		// Only a UIWidget on the same object is recoloured in this stub; NGUI's TweenColor also
		// tints a Light or a renderer's material, which stay unchanged here.
		UIWidget widget = GetComponent<UIWidget>();
		if (widget != null)
		{
			widget.color = new Color(Mathf.Lerp(from.r, to.r, factor), Mathf.Lerp(from.g, to.g, factor),
				Mathf.Lerp(from.b, to.b, factor), Mathf.Lerp(from.a, to.a, factor));
		}
	}
}

public class TweenFOV : UITweener
{
	public float from = 45f;
	public float to = 45f;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		Camera cam = GetComponent<Camera>();
		if (cam != null)
			cam.fieldOfView = Mathf.Lerp(from, to, factor);
	}
}

// Moves, turns and scales its object from one transform to another (from the object's own start when `from` is unset).
public class TweenTransform : UITweener
{
	public Transform from;
	public Transform to;

	bool have_start_;
	Vector3 start_position_;
	Quaternion start_rotation_;
	Vector3 start_scale_;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		if (to == null)
			return;
		Transform t = transform;
		if (from == null && !have_start_)
		{
			have_start_ = true;
			start_position_ = t.position;
			start_rotation_ = t.rotation;
			start_scale_ = t.localScale;
		}
		Vector3 position = from != null ? from.position : start_position_;
		Quaternion rotation = from != null ? from.rotation : start_rotation_;
		Vector3 scale = from != null ? from.localScale : start_scale_;
		t.position = Vector3.Lerp(position, to.position, factor);
		t.rotation = Nlerp(rotation, to.rotation, factor);
		t.localScale = Vector3.Lerp(scale, to.localScale, factor);
	}

	// Normalised lerp along the shorter way.
	static Quaternion Nlerp(Quaternion a, Quaternion b, float t)
	{
		float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0f ? -1f : 1f;
		float x = Mathf.Lerp(a.x, sign * b.x, t);
		float y = Mathf.Lerp(a.y, sign * b.y, t);
		float z = Mathf.Lerp(a.z, sign * b.z, t);
		float w = Mathf.Lerp(a.w, sign * b.w, t);
		float length = (float)System.Math.Sqrt(x * x + y * y + z * z + w * w);
		return length > 0f ? new Quaternion(x / length, y / length, z / length, w / length) : b;
	}
}

// Springs its object's local position towards a target, shifting the panel's clip offset the other way.
public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - (float)System.Math.Exp(-strength * RealTime.deltaTime));
		bool done = (after - target).sqrMagnitude < 0.01f;
		if (done)
			after = target;
		t.localPosition = after;

		UIPanel panel = GetComponent<UIPanel>();
		if (panel != null)
			panel.clipOffset = panel.clipOffset - (Vector2)(after - before);

		if (done)
		{
			enabled = false;
			if (onFinished != null)
				onFinished();
		}
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
			sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
