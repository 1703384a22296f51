/*
 * A capture marker that trails behind a vehicle. setup spawns captured and uncaptured effects
 * parented to it and wraps the uncaptured particles in a ScaleParticleSystems. setUncaptured arms
 * the point; callers then feed setCapfactor a shrinking factor that scales those particles and, at
 * zero or less, switches to captured. While armed and the vehicle is attached, each setCapfactor
 * call also eases the marker toward a spot behind the vehicle.
 */
using UnityEngine;

public class CapturePoint : MonoBehaviour {
	private enum CapState {
		DISABLED = 0,
		UNCAPTURED,
		CAPTURED
	};

	public GameObject uncaptured_effect_prefab_;
	public GameObject captured_effect_prefab_;

	public float detection_rad_ = 1.0f;
	public float distance_behind_ = 10.0f;
	public float current_capture_time_;
	private SlotVehicle vehicle_;
	private IndexedLanePosition lane_position_ = new IndexedLanePosition();
	/// <summary>
	/// Starts DISABLED and setup leaves it there, so only setUncaptured arms the point.
	/// </summary>
	private CapState current_cap_state_ = CapState.DISABLED;

	private GameObject uncaptured_effect_;
	private ScaleParticleSystems uncap_particle_systems_;

	private GameObject captured_effect_;

	/// <summary>
	/// SmoothDamp velocity state, kept across calls.
	/// </summary>
	private Vector3 up_vel = Vector3.zero;
	private Vector3 pos_vel = Vector3.zero;

	private void Start() {

	}

	public void setup( SlotVehicle vehicle ) {
		vehicle_ = vehicle;
		if ( uncaptured_effect_prefab_ ) {
			uncaptured_effect_ = GameObject.Instantiate( uncaptured_effect_prefab_, transform.position, transform.rotation ) as GameObject;
			uncaptured_effect_.transform.parent = transform;

			ParticleSystem[] systems = uncaptured_effect_.GetComponentsInChildren<ParticleSystem>();
			// The extra slot holds the effect root's own particle system after its children.
			ParticleSystem[] uncap_systems = new ParticleSystem[systems.Length + 1];
			for ( int i = 0; i < systems.Length; i++ ) {
				uncap_systems[i] = systems[i];
			}
			uncap_systems[uncap_systems.Length - 1] = uncaptured_effect_.particleSystem;
			uncap_particle_systems_ = gameObject.AddComponent<ScaleParticleSystems>();
			uncap_particle_systems_.setupSystems( uncap_systems );
		}

		if ( captured_effect_prefab_ ) {
			captured_effect_ = GameObject.Instantiate( captured_effect_prefab_, transform.position, transform.rotation ) as GameObject;
			captured_effect_.transform.parent = transform;
		}
	}

	public bool setCapfactor( float cap_factor ) {
		if ( current_cap_state_ != CapState.DISABLED && vehicle_.current_state_ == CarState.ATTACHED ) {
			UpdateAlignment();
		}

		if ( uncap_particle_systems_ ) {
			uncap_particle_systems_.setSystemFactors( cap_factor );
		}

		// Returns true only on the change from uncaptured to captured; later calls while captured
		// return false.
		if ( current_cap_state_ == CapState.UNCAPTURED && cap_factor <= 0.0f ) {
			setCaptured();
			return true;
		}

		return false;
	}

	private void setCaptured() {
		current_cap_state_ = CapState.CAPTURED;
		if ( captured_effect_ != null && !captured_effect_.particleSystem.isPlaying ) {
			captured_effect_.particleSystem.Play();
		}

		if ( uncaptured_effect_ != null && uncaptured_effect_.particleSystem.isPlaying ) {
			uncaptured_effect_.particleSystem.Stop();
		}
	}

	public void setUncaptured() {
		current_cap_state_ = CapState.UNCAPTURED;
		if ( captured_effect_ != null && captured_effect_.particleSystem.isPlaying ) {
			captured_effect_.particleSystem.Stop();
		}

		if ( uncaptured_effect_ != null && !uncaptured_effect_.particleSystem.isPlaying ) {
			uncaptured_effect_.particleSystem.Play();
		}

		// Factor 1 restores full particle size and, being above zero, cannot capture.
		setCapfactor( 1.0f );
	}

	public bool checkPosition( Vector3 position ) {
		// The position must be strictly inside detection_rad_; a point exactly at the radius does
		// not count.
		return ( Vector3.Distance( position, transform.position ) < detection_rad_ );
	}

	public bool hasBeenCaptured() {
		return current_cap_state_ == CapState.CAPTURED;
	}

	public void UpdateAlignment() {
		if ( !vehicle_ ) {
			return;
		}
		RegisteredSlotVehicle reg_vehicle = vehicle_.getRegisteredSlotVehicle();

		if ( reg_vehicle == null || !reg_vehicle.hasValidVehicle() || !reg_vehicle.current_laneitems_valid_ ) {
			return;
		}

		Vector3 target_up = reg_vehicle.current_lane_items_[(int)LaneItem.CURRENT].control_point_.transform.up;
		// With distance_behind_ 10 and the vehicle at z 50 facing +z, the target is z 40, at the
		// current control point's height, then raised 0.2 along its up.
		Vector3 target_pos = vehicle_.render_pose.position - vehicle_.render_pose.forward * distance_behind_;
		target_pos.y = reg_vehicle.current_lane_items_[(int)LaneItem.CURRENT].control_point_.transform.position.y;
		target_pos += target_up * 0.2f;

		// Damping times of 0.22 s and 0.33 s ease the follow instead of snapping.
		transform.position = Vector3.SmoothDamp( transform.position, target_pos, ref pos_vel, 0.22f );
		transform.up = Vector3.SmoothDamp( transform.up, target_up, ref up_vel, 0.33f );
	}
}
