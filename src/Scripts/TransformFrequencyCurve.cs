/*
 * Moves and turns this object around a pivot transform using periodic curves. FrequencyCurve
 * passes time through a looping curve and scales the result by an amplitude. Each LateUpdate
 * evaluates seven of these curves: one for the distance behind the pivot, three for offsets along
 * the pivot's axes, and three that combine into a rotation around the pivot. It places the object
 * behind the pivot, points it at the pivot, offsets it, then rotates it about the pivot.
 */
using UnityEngine;
using System;

[Serializable]
public class FrequencyCurve
{
	public float peak_amplitude_;
	public float frequency_ = 10.0f;

	public AnimationCurve freq_translation_ = AnimationCurve.Linear(0, 0, 1, 1);

	public FrequencyCurve()
	{
		// Replaces the linear initializer with a triangle that rises from 0 to 1 and back to 0
		// over one unit of time. The curve loops in both directions, so its output repeats
		// forever.
		freq_translation_ = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));

		freq_translation_.postWrapMode = WrapMode.Loop;
		freq_translation_.preWrapMode = WrapMode.Loop;
	}

	public float Evaluate(float _time)
	{
		// Time is divided by frequency_, so frequency_ acts as the period: with 10, the output
		// peaks at 5 s and returns to zero at 10 s, scaled by peak_amplitude_. The clamp keeps the
		// divisor above zero.
		return freq_translation_.Evaluate(_time / Mathf.Clamp(frequency_, 0.0001f, float.MaxValue)) * peak_amplitude_;
	}
}

public class TransformFrequencyCurve : CustomMonoBehaviour
{
	public Transform pivot_transform_;
	public FrequencyCurve x_rotation_ = new FrequencyCurve();
	public FrequencyCurve y_rotation_ = new FrequencyCurve();
	public FrequencyCurve z_rotation_ = new FrequencyCurve();

	public FrequencyCurve x_position_ = new FrequencyCurve();
	public FrequencyCurve y_position_ = new FrequencyCurve();
	public FrequencyCurve z_position_ = new FrequencyCurve();

	public FrequencyCurve pivot_distance_ = new FrequencyCurve();

	/// <summary>
	/// Built from scaled deltaTime, so the motion stops when timeScale is 0 and slows during slow
	/// motion.
	/// </summary>
	private float curent_time_ = 0.0f;

	void LateUpdate()
	{
		curent_time_ += Time.deltaTime;

		float pivot_dist = pivot_distance_.Evaluate(curent_time_);

		Vector3 axis_rotation = Vector3.zero;
		Vector3 axis_translation = Vector3.zero;

		axis_rotation.x = x_rotation_.Evaluate(curent_time_);
		axis_rotation.y = y_rotation_.Evaluate(curent_time_);
		axis_rotation.z = z_rotation_.Evaluate(curent_time_);

		axis_translation.x = x_position_.Evaluate(curent_time_);
		axis_translation.y = y_position_.Evaluate(curent_time_);
		axis_translation.z = z_position_.Evaluate(curent_time_);

		// The base point sits pivot_dist behind the pivot along its forward axis; a negative
		// distance puts it in front.
		Vector3 pivot_position = pivot_transform_.position - pivot_transform_.forward * pivot_dist;

		// Looking from the base point toward the pivot gives the pivot's own forward direction
		// when the distance is positive.
		Quaternion q = Quaternion.LookRotation(pivot_transform_.position - pivot_position);
		MyTransform.rotation = q;

		// Offsets are measured along the pivot's right, up and forward axes and only move the
		// position, leaving the rotation just set.
		MyTransform.position = pivot_position + (pivot_transform_.right * axis_translation.x + pivot_transform_.up * axis_translation.y + pivot_transform_.forward * axis_translation.z);
		// The angle in degrees is the rotation vector's length divided by π, so a length of π
		// turns the object 1 degree about the pivot.
		MyTransform.RotateAround(pivot_transform_.position, axis_rotation.normalized, axis_rotation.magnitude / Mathf.PI);
	}
}
