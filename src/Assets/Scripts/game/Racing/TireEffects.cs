/*
 * Manages per-surface tire particle effects for one vehicle. set instantiates drift and trail
 * prefabs for each track environment type as children and stores them in a five-slot table indexed
 * by that type. Start and stop calls act on the current type and record the requested state in the
 * TireDrift and TireTrail flags even when that type has no effect. When updateTrackEnviromentType
 * receives a new type, each effect flagged on is stopped for the old type and started for the new
 * one. Drift systems are played and stopped, while trail systems keep playing and only toggle
 * emission.
 */
using System;
using UnityEngine;

public class TireEffects : MonoBehaviour
{
	public SlotVehicle attached_vehicle_;

	private TrackEnviromentType current_enviroment_type_;

	/// <summary>
	/// One slot per environment value cast to int, so that cast value must stay below 5.
	/// </summary>
	private TrackEffects[] tire_effects_ = new TrackEffects[5];

	public TireEffects()
	{
	}

	private TrackEffects currentEffects()
	{
		return this.tire_effects_[(int)this.current_enviroment_type_];
	}

	public void set(SlotVehicle vehicle)
	{
		this.attached_vehicle_ = vehicle;
		global::EffectsDesc vehicle_effect_params_ = this.attached_vehicle_.getCoreVehicleDefinition().vehicle_effect_params_;
		// Every slot gets an empty TrackEffects first, so types without prefabs still resolve to
		// an object whose effect fields are null.
		for (int i = 0; i < this.tire_effects_.Length; i++)
		{
			this.tire_effects_[i] = new TrackEffects();
		}
		// Only indices present in both arrays are filled; extra vehicle entries are ignored.
		for (int j = 0; j < Mathf.Min(this.tire_effects_.Length, vehicle_effect_params_.track_effects_.Length); j++)
		{
			if (vehicle_effect_params_.track_effects_[j].tire_drift_ != null)
			{
				GameObject drift_object = UnityEngine.Object.Instantiate(vehicle_effect_params_.track_effects_[j].tire_drift_) as GameObject;
				Utils.SetChild(drift_object, base.transform);
				this.tire_effects_[j].tire_drift_ = drift_object;
			}
			if (vehicle_effect_params_.track_effects_[j].tire_trail_ != null)
			{
				GameObject trail_object = UnityEngine.Object.Instantiate(vehicle_effect_params_.track_effects_[j].tire_trail_) as GameObject;
				Utils.SetChild(trail_object, base.transform);
				this.tire_effects_[j].tire_trail_ = trail_object;
				// The trail system is started once with emission off, so later start and stop
				// calls only flip emission and never restart the system.
				trail_object.particleSystem.Play();
				trail_object.particleSystem.enableEmission = false;
			}
		}
	}

	public void updateTrackEnviromentType(TrackEnviromentType type)
	{
		if (type != this.current_enviroment_type_)
		{
			// Flags are read from the old type before current_enviroment_type_ changes, which
			// carries an active drift or trail over to the new surface.
			if (this.currentEffects().TireDrift)
			{
				this.stopDriftEffect(this.current_enviroment_type_);
				this.startDriftEffect(type);
			}
			if (this.currentEffects().TireTrail)
			{
				this.stopTireEffect(this.current_enviroment_type_);
				this.startTireEffect(type);
			}
			this.current_enviroment_type_ = type;
		}
	}

	public void startTireEffects()
	{
		this.startTireEffect(this.current_enviroment_type_);
	}

	public void startDriftEffects()
	{
		this.startDriftEffect(this.current_enviroment_type_);
	}

	public void stopTireEffects()
	{
		this.stopTireEffect(this.current_enviroment_type_);
	}

	public void stopDriftEffects()
	{
		this.stopDriftEffect(this.current_enviroment_type_);
	}

	public bool isPlayingDrift()
	{
		return this.currentEffects().TireDrift;
	}

	public bool isPlayingTire()
	{
		return this.currentEffects().TireTrail;
	}

	/// <summary>
	/// Checks the real particle state, unlike the public overload, which returns the requested
	/// flag.
	/// </summary>
	private bool isPlayingDrift(TrackEnviromentType current_track_type)
	{
		return this.tire_effects_[(int)current_track_type].tire_drift_ != null && this.tire_effects_[(int)current_track_type].tire_drift_.particleSystem != null && this.tire_effects_[(int)current_track_type].tire_drift_.particleSystem.isPlaying;
	}

	private bool isPlayingDriftValid(TrackEnviromentType current_track_type)
	{
		return this.tire_effects_[(int)current_track_type].tire_drift_ != null && this.tire_effects_[(int)current_track_type].tire_drift_.particleSystem != null;
	}

	private void startDriftEffect(TrackEnviromentType current_track_type)
	{
		// Play is skipped if the system already runs or is missing, but the flag is set
		// regardless.
		if (!this.isPlayingDrift(current_track_type) && this.isPlayingDriftValid(current_track_type))
		{
			this.tire_effects_[(int)current_track_type].tire_drift_.particleSystem.Play();
		}
		this.tire_effects_[(int)current_track_type].TireDrift = true;
	}

	private void stopDriftEffect(TrackEnviromentType current_track_type)
	{
		if (this.isPlayingDrift(current_track_type) && this.isPlayingDriftValid(current_track_type))
		{
			this.tire_effects_[(int)current_track_type].tire_drift_.particleSystem.Stop();
		}
		this.tire_effects_[(int)current_track_type].TireDrift = false;
	}

	private bool isPlayingTire(TrackEnviromentType current_track_type)
	{
		// For trails, "playing" means emission is enabled, since the system itself never stops.
		return this.tire_effects_[(int)current_track_type].tire_trail_ != null && this.tire_effects_[(int)current_track_type].tire_trail_.particleSystem != null && this.tire_effects_[(int)current_track_type].tire_trail_.particleSystem.enableEmission;
	}

	private bool isPlayingTireValid(TrackEnviromentType current_track_type)
	{
		return this.tire_effects_[(int)current_track_type].tire_trail_ != null && this.tire_effects_[(int)current_track_type].tire_trail_.particleSystem != null;
	}

	private void startTireEffect(TrackEnviromentType current_track_type)
	{
		if (!this.isPlayingTire(current_track_type) && this.isPlayingTireValid(current_track_type))
		{
			this.tire_effects_[(int)current_track_type].tire_trail_.particleSystem.enableEmission = true;
		}
		this.tire_effects_[(int)current_track_type].TireTrail = true;
	}

	private void stopTireEffect(TrackEnviromentType current_track_type)
	{
		if (this.isPlayingTire(current_track_type) && this.isPlayingTireValid(current_track_type))
		{
			this.tire_effects_[(int)current_track_type].tire_trail_.particleSystem.enableEmission = false;
		}
		this.tire_effects_[(int)current_track_type].TireTrail = false;
	}
}
