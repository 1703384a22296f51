/*
 * Scales a particle system's start size relative to the size captured by init.
 */
using UnityEngine;

public class ParticleSystemScale : MonoBehaviour {
	private float starting_size_;

	public void init() {
		starting_size_ = particleSystem.startSize;
	}

	public void setFactor( float factor ) {
		// Lerp clamps factor to 0..1: with a start size of 2, factor 0.5 gives 1.
		particleSystem.startSize = Mathf.Lerp( 0.0f, starting_size_, factor );
		ParticleSystem.Particle[] particle_system_particles = new ParticleSystem.Particle[particleSystem.particleCount];
		int particles = particleSystem.GetParticles( particle_system_particles );
	}
}
