/*
 * Crash-mode bail that nudges the rigidbody along its velocity on start and enables slow motion.
 * Each frame it keeps gravity on and decides respawn from speed.
 */
using UnityEngine;

public class CrashModeBailEffects : BailEffectsBase {
	public Slowmo crash_slowmo_;

	public float aditional_force_factor_ = .01f;
	public float after_touch_force_scale_ = .001f;

	public float aftertouch_screen_clamp_ = 0.1f;

	private float end_crash_timer_ = 0.0f;

	public override void setup( Transform[] trail_positions, SlotVehicle vehicle ) {
		base.setup( trail_positions, vehicle );
	}

	public override void startBailEffects() {
		end_crash_timer_ = 0.0f;
		base.startBailEffects();

		vehicle_.my_rigidbody_.AddForce( vehicle_.my_rigidbody_.velocity * aditional_force_factor_ );

		if ( crash_slowmo_ ) {
			crash_slowmo_.enabled = true;
		}
	}

	public override void endBailEffects() {
		base.endBailEffects();

		if ( crash_slowmo_ && crash_slowmo_.enabled ) {
			crash_slowmo_.FinishEvent();
		}
	}

	void Update() {
		if ( !crash_active_ ) {
			return;
		}

		vehicle_.my_rigidbody_.useGravity = true;
		if ( vehicle_.my_rigidbody_.velocity.magnitude <= 0.1f ) {
			end_crash_timer_ += Time.deltaTime;
			if ( end_crash_timer_ > 1.0f ) {
				// After more than one second at speed 0.1 or less, respawn is requested. The timer
				// resets only on start, so stationary time adds up across the crash. Any movement
				// pushes TimeUntilRespawn back to 999.
				vehicle_.TimeUntilRespawn = -1;
			}
		}
		else {
			vehicle_.TimeUntilRespawn = 999.0f;
		}
	}
}
