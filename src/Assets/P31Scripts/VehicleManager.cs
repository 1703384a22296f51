/*
 * Keeps the array of vehicle slots under this object. It creates them from a prefab, finds them
 * among children, and destroys or toggles their root objects.
 */
using UnityEngine;
using System;

public class VehicleManager : MonoBehaviour {
	public VehicleRoot vehicle_prefab_;
	public SlotVehicle[] vehicles_;
	
	void Start () {
	}
	
	void Update () {
	}
	
	public SlotVehicle[] getVehicles() {
		// A non-empty array is returned as is; only an empty one triggers a child search.
		if (vehicles_.Length > 0) {
			return vehicles_;
		}

		vehicles_ = GetComponentsInChildren<SlotVehicle>();
		return vehicles_;
	}

	public void CreateVehicles(int player_vehicles, int ghost_vehicles) {
		int total_count = player_vehicles + ghost_vehicles;
		// The array grows to the requested total but never shrinks, and only null slots get a new
		// instance.
		if (vehicles_.Length < total_count) {
			Array.Resize(ref vehicles_, total_count);
		}
		
		for (int i = 0; i < total_count; ++i) {
			if (vehicles_[i] == null) {
				VehicleRoot copy_root = GameObject.Instantiate(vehicle_prefab_) as VehicleRoot;
				copy_root.name = "Vehicle" + i;
				vehicles_[i] = copy_root.gameObject.GetComponentInChildren<SlotVehicle>();
				
				// Slots from player_vehicles onward lose their description and start inactive; for
				// example, 2 players and 1 ghost leave Vehicle2 inactive.
				if (i >= player_vehicles) {
					copy_root.vehicle_description_ = null;
					copy_root.gameObject.SetActive(false);
				}
			}
		}
	}
	
	public void DeleteAllVehicles() {
		// Slot 0 is read first, so the array must not be empty; its definition becomes the
		// selection when none is set.
		if (SingletonManager.GameInfo.SelectedVehicle == null && vehicles_[0] != null) {
			SingletonManager.GameInfo.SelectedVehicle = vehicles_[0].getCoreVehicleDefinition();
		}
		
		for (int i = 0; i < vehicles_.Length; i++) {
			if (vehicles_[i] != null) {
				// Destroys the SlotVehicle's parent, the instantiated root; the array keeps its
				// length with null slots.
				GameObject.Destroy(vehicles_[i].transform.parent.gameObject);
			}
			vehicles_[i] = null;
			
		}
	}
	
	public void SetVehiclesActive(bool flag) {
		Debug.LogError("SetVehiclesActive");
		for (int i = 0; i < vehicles_.Length; ++i) {
			if (vehicles_[i]) {
				vehicles_[i].transform.parent.gameObject.SetActive(flag);
			}
		}
	}
}
