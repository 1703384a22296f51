/*
 * Component holding a private vehicle reference and a collider setup method that takes a vehicle.
 */
using UnityEngine;

public class VehicleCollisionController : MonoBehaviour {
	private SlotVehicle attached_vehicle_;
	
	public void SetupVehicleColliders(SlotVehicle attached_vehicle) {
	}
}
