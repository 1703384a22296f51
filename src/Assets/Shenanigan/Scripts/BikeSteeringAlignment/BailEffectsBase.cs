/*
 * Shared crash state for a slot vehicle. startBailEffects resets the crash timer and turns on
 * gravity. It swaps in the bail physics material, moves the vehicle and its collision controller
 * to the bail layer, lifts the angular velocity cap and disables the wheels. It saves gravity,
 * material and drag first. endBailEffects reverses these changes, so it relies on a preceding
 * startBailEffects for the saved values.
 */
using UnityEngine;

public class BailEffectsBase : CustomMonoBehaviour {
	public float crash_time_;
	public PhysicMaterial bail_material_;

	protected SlotVehicle vehicle_;
	protected bool crash_active_ = false;
	protected bool old_grav_peram_;
	protected float angular_drag;
	protected float linear_drag;
	protected PhysicMaterial onstart_material_;

	public virtual void setup( Transform[] trail_positions, SlotVehicle vehicle ) {
		vehicle_ = vehicle;
	}

	public virtual void startBailEffects() {
		crash_time_ = 0.0f;
		crash_active_ = true;
		old_grav_peram_ = vehicle_.rigidbody.useGravity;
		vehicle_.rigidbody.useGravity = true;
		if ( vehicle_.collider && bail_material_ ) {
			onstart_material_ = vehicle_.collider.material;
			vehicle_.collider.material = bail_material_;
		}

		angular_drag = vehicle_.rigidbody.angularDrag;
		linear_drag = vehicle_.rigidbody.drag;

		vehicle_.gameObject.layer = SlotVehicle.getBailLayerMask();
		vehicle_.collision_controller.gameObject.layer = SlotVehicle.getBailLayerMask(); 
		vehicle_.rigidbody.maxAngularVelocity = Physics.maxAngularVelocity;

		if ( vehicle_.getWheels() ) {
			vehicle_.getWheels().enableWheels( false );
		}
	}

	public virtual void endBailEffects() {
		crash_active_ = false;
		if ( vehicle_.getWheels() ) {
			vehicle_.getWheels().enableWheels( true );
		}

		if ( vehicle_.collider && bail_material_ ) {
			vehicle_.collider.material = onstart_material_;
		}

		vehicle_.rigidbody.useGravity = old_grav_peram_;

		vehicle_.rigidbody.angularDrag = angular_drag;
		// Restored drag is clamped to zero or more; the angular velocity cap and the layer come
		// from the vehicle params and the original layer name rather than from saved values.
		vehicle_.rigidbody.drag = Mathf.Max( 0, linear_drag );
		vehicle_.rigidbody.maxAngularVelocity = vehicle_.vehicle_params_.getMaxAngularVelocity();
		vehicle_.gameObject.layer = LayerMask.NameToLayer( vehicle_.original_layer_name_ );
		vehicle_.collision_controller.gameObject.layer = LayerMask.NameToLayer( vehicle_.original_layer_name_ );
	}
}
