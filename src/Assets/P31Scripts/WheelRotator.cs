/*
 * Spins the wheel about its local left axis in proportion to how far it moved since the last
 * frame, and runs only while visible.
 */
using UnityEngine;

public class WheelRotator : CustomMonoBehaviour {
	private float speed_ = 0.0f;
	private Vector3 last_position_ = Vector3.zero;
	private float turning_speed_ = 360.0f;
	// Update is called once per frame
	void Update () {
		Vector3 current_position = MyTransform.position;
		// Distance is multiplied by frame time, so the spin also scales with frame duration.
		speed_ = (current_position - last_position_ ).magnitude * Time.deltaTime;
		MyTransform.Rotate(Vector3.left, turning_speed_ * Mathf.Deg2Rad * 1000 * speed_);
		last_position_ = current_position;
	}

	void OnBecameVisible() {
		enabled = true;
		Reset();
	}

	void OnBecameInvisible() {
		// Disabling stops Update while off screen.
		enabled = false;
		Reset();
	}

	void Reset() {
		last_position_ = Vector3.zero;
		speed_ = 0.0f;
	}
}
