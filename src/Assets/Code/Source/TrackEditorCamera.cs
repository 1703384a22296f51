/*
 * Glides the camera toward a target chosen by MoveToPosition; each Update eases it there and stops
 * once it is close.
 */
using UnityEngine;

public class TrackEditorCamera : MonoBehaviour
{
	public float move_speed_ = 4.0f;

	private Vector3 target_position_;
	private bool moving_;

	// moves the camera, keeping its height and view angle, until it looks at the position
	public void MoveToPosition(Vector3 position)
	{
		Vector3 forward = transform.forward;
		if(forward.y < -0.01f)
		{
			// The view ray meets the target's height here: a camera 10 above it with forward.y
			// -0.5 gives 20 units along, and shifting by the gap keeps the height.
			Vector3 look_at = transform.position + forward * ((position.y - transform.position.y) / forward.y);
			target_position_ = transform.position + (position - look_at);
		}
		else
		{
			target_position_ = new Vector3(position.x, transform.position.y, position.z);
		}
		moving_ = true;
	}

	void Update()
	{
		if(!moving_)
			return;

		transform.position = Vector3.Lerp(transform.position, target_position_, Mathf.Clamp01(Time.deltaTime * move_speed_));
		if((transform.position - target_position_).sqrMagnitude < 0.0001f)
		{
			transform.position = target_position_;
			moving_ = false;
		}
	}
}
