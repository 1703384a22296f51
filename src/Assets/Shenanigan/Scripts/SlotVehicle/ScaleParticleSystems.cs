/*
 * Adds a ParticleSystemScale to each given particle system and applies one shared factor to all of
 * them.
 */
using UnityEngine;

public class ScaleParticleSystems : MonoBehaviour {
	private ParticleSystemScale[] scale_systems_;

	public void setupSystems( ParticleSystem[] systems ) {
		// An empty array leaves scale_systems_ null, making setSystemFactors a no-op; null entries
		// leave gaps that are skipped.
		if ( systems.Length <= 0 ) {
			return;
		}
		scale_systems_ = new ParticleSystemScale[systems.Length];
		for ( uint i = 0; i < systems.Length; i++ ) {
			if ( !systems[i] ) {
				continue;
			}
			scale_systems_[i] = systems[i].gameObject.AddComponent<ParticleSystemScale>();
			scale_systems_[i].init();
		}
	}

	public void setSystemFactors( float factor ) {
		if ( scale_systems_ == null ) {
			return;
		}

		for ( uint i = 0; i < scale_systems_.Length; i++ ) {
			if ( !scale_systems_[i] ) {
				continue;
			}

			scale_systems_[i].setFactor( factor );
		}
	}
}
