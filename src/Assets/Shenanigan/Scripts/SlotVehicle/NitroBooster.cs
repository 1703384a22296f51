/*
 * Timed nitro boost, activated by enabling its GameObject after setup. OnEnable saves the
 * vehicle's go_factor_, forces full acceleration and a zero handling modifier. Update counts down
 * and deactivates the object at zero. OnDisable then restores handling and the saved go_factor_.
 */
using UnityEngine;

public class NitroBooster : MonoBehaviour {
	public float nitro_active_time_;

	public float nitro_remaining_time_;

	private SlotVehicle vehicle_;
	private GameObject nitro_effect_;

	private float current_acceleration_;
	public float CurrentAcceleration {
		get { return current_acceleration_; }
		// The stored value is what OnDisable writes back to go_factor_; values of 1 or more also
		// restart a stopped particle effect.
		set {
			current_acceleration_ = value;
			if ( current_acceleration_ >= 1.0f && particleSystem != null && particleSystem.isStopped ) {
				particleSystem.Play();
			}
		}
	}

	// Use this for initialization
	public void setup( SlotVehicle vehicle ) {
		vehicle_ = vehicle;

		if ( nitro_effect_ == null ) {
			nitro_effect_ = CustomMonoBehaviour.getChildByName( vehicle_.render_pose.gameObject, "nitro" );
		}
	}

	private void Update() {
		if ( !isActive() ) {
			return;
		}

		nitro_remaining_time_ -= Time.deltaTime;
		if ( nitro_remaining_time_ <= 0.0f ) {
			this.gameObject.SetActive( false );
		}

		// Particles stop at speed 5 or below, but the boost itself keeps running.
		if ( particleSystem != null && particleSystem.isPlaying && vehicle_.getCurrentSpeed() <= 5.0f ) {
			particleSystem.Stop();
		}
	}

	public bool isActive() {
		return nitro_remaining_time_ > 0.0f;
	}

	// must activate after setup
	private void OnEnable() {
		if ( vehicle_ ) {
			nitro_remaining_time_ = nitro_active_time_;
			if ( particleSystem != null && particleSystem.isStopped ) {
				particleSystem.Play();
			}
			current_acceleration_ = vehicle_.go_factor_;
			vehicle_.vehicle_params_.handling_modifier_ = 0.0f;
			vehicle_.go_factor_ = 1.0f;
		}
		else {
			// Without a vehicle from setup, the object turns itself off.
			this.gameObject.SetActive( false );
		}
	}

	private void OnDisable() {
		nitro_remaining_time_ = 0.0f;
		if ( vehicle_ ) {
			vehicle_.vehicle_params_.handling_modifier_ = 1.0f;
			vehicle_.go_factor_ = current_acceleration_;
		}
	}
}
