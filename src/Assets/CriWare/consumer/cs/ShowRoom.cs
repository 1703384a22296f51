/*
 * Presents a vehicle on a turntable. The vehicle is parented to the platform and turned 90° about
 * its X axis, and RotatePlatform drives the platform's yaw while its X and Z angles stay at the
 * recorded start values. init records that start rotation once, lazily, from Show or
 * PlaceVehicleOnPlatform. Hide and placement reset the platform to it. Vehicle visibility plays
 * clips on the object's Animation component, and IsAnimationFinished lets callers wait for them.
 */
using UnityEngine;

public class ShowRoom : MonoBehaviour
{
	public Transform platform_;

	public float rotation_speed_ = 0.1f;

	public float hide_time_ = 0.5f;

	private bool init_;

	private float current_rotation_;

	private Vector3 original_rot_;

	public void Show()
	{
		if (!init_)
		{
			init();
		}
		base.gameObject.SetActive(true);
	}

	public void Hide()
	{
		platform_.localRotation = Quaternion.Euler(original_rot_);
		base.gameObject.SetActive(false);
	}

	public void PlaceVehicleOnPlatform(GameObject vehicle)
	{
		if (!init_)
		{
			init();
		}
		current_rotation_ = 0f;
		Utils.SetChild(vehicle, platform_);
		vehicle.transform.Rotate(new Vector3(90f, 0f, 0f));
		platform_.localRotation = Quaternion.Euler(original_rot_);
	}

	public void RotatePlatform(float rotation)
	{
		// The angle grows by input × rotation_speed_. Once it reaches 360, the next call sets it
		// to 0 instead of adding. For example, a speed of 0.1 with an input of 50 adds 5 degrees
		// per call.
		if (current_rotation_ < 360f)
		{
			current_rotation_ += rotation * rotation_speed_;
		}
		else
		{
			current_rotation_ = 0f;
		}
		Quaternion rotation2 = Quaternion.Euler(original_rot_.x, current_rotation_, original_rot_.z);
		platform_.localRotation = rotation2;
	}

	public void HideVehicle()
	{
		// Plays the clip named Fade_In; ShowVehicle plays Fade_Out. Callers poll
		// IsAnimationFinished to know when the clip has ended.
		base.GetComponent<Animation>().Play("Fade_In");
	}

	public void ShowVehicle()
	{
		GetComponent<Animation>().Play("Fade_Out");
	}

	public bool IsAnimationFinished()
	{
		return !base.GetComponent<Animation>().isPlaying;
	}

	private void init()
	{
		// The rotation must be captured before any yaw has been applied, because capturing later
		// would store a turned angle as the base.
		if (!init_)
		{
			init_ = true;
			original_rot_ = platform_.localEulerAngles;
		}
	}
}
