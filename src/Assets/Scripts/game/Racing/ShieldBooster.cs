/*
 * Runs a timed shield on a vehicle. setup links the vehicle and spawns the effect as a child,
 * using the vehicle's own shield mesh, rotation and offset when one is defined. Enabling the
 * object starts the countdown and sets the vehicle's mass multiplier to 1000. Update counts the
 * time down and deactivates the object at zero, and disabling clears the timer and restores the
 * multiplier to 1. setup must run before the object is enabled, or OnEnable switches it straight
 * off.
 */
using System;
using UnityEngine;

public class ShieldBooster : MonoBehaviour
{
	public GameObject effect_prefab_;

	public float shield_active_time_;

	public float shield_remaining_time_;

	private SlotVehicle vehicle_;

	private GameObject effect_;

	public ShieldBooster()
	{
	}

	public bool isActive()
	{
		return this.shield_remaining_time_ > 0f;
	}

	public void setup(SlotVehicle vehicle)
	{
		this.vehicle_ = vehicle;
		if (this.effect_prefab_)
		{
			this.effect_ = (UnityEngine.Object.Instantiate(this.effect_prefab_, base.transform.position, base.transform.rotation) as GameObject);
			this.effect_.transform.parent = base.transform;
			ParticleSystemRenderer particleSystemRenderer = this.effect_.particleSystem.renderer as ParticleSystemRenderer;
			if (particleSystemRenderer && vehicle.getCoreVehicleDefinition().vehicle_renderables_.ShieldMesh)
			{
				particleSystemRenderer.mesh = vehicle.getCoreVehicleDefinition().vehicle_renderables_.ShieldMesh;
				Vector3 customShieldRot = vehicle.getCoreVehicleDefinition().vehicle_renderables_.CustomShieldRot;
				Quaternion identity = Quaternion.identity;
				identity.eulerAngles = customShieldRot;
				this.effect_.transform.localRotation = identity;
				this.effect_.transform.localPosition = vehicle.getCoreVehicleDefinition().vehicle_renderables_.CustomShieldOffset;
			}
		}
	}

	private void Update()
	{
		if (!this.isActive())
		{
			return;
		}
		this.shield_remaining_time_ -= Time.deltaTime;
		if (this.shield_remaining_time_ <= 0f)
		{
			base.gameObject.SetActive(false);
		}
	}

	private void OnEnable()
	{
		// Without a vehicle from setup there is nothing to shield, so the object disables itself.
		if (!this.vehicle_)
		{
			base.gameObject.SetActive(false);
			return;
		}
		this.shield_remaining_time_ = this.shield_active_time_;
		this.vehicle_.vehicle_params_.mass_multi_ = 1000f;
	}

	private void OnDisable()
	{
		this.shield_remaining_time_ = 0f;
		if (this.vehicle_)
		{
			this.vehicle_.vehicle_params_.mass_multi_ = 1f;
		}
	}
}
