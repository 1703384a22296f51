/*
 * Holds one set of optional quality and audio overrides, each value paired with an enable flag,
 * and setCustomQualitySetting writes only the flagged values into QualitySettings or
 * AudioSettings. RuntimeQualityManager calls it right after switching Unity's quality level, using
 * the entry at the same index in PlatformConfig.custom_quality_, so the overrides sit on top of
 * that level's built-in settings and unflagged values keep what the level set.
 */
using UnityEngine;


public class CustomQualitySetting : ScriptableObject {

	public bool enable_antiAliasing;
	public bool enable_anisotropicFiltering;
	public bool enable_blendWeights;
	public bool enable_lodBias;
	public bool enable_masterTextureLimit;
	
	public bool enable_maximumLODLevel;
	public bool enable_maxQueuedFrames;
	public bool enable_particleRaycastBudget;
	public bool enable_pixelLightCount;
	public bool enable_shadowCascades;
	public bool enable_shadowDistance;
	public bool enable_shadowProjection;
	public bool enable_softVegetation;

	public bool enable_vSyncCount;
	public bool enable_audio_sample_rate_;
	public int audio_sample_rate_;
	public bool enable_speaker_mode_;

	/// <summary>
	/// Defaults are read from the live QualitySettings when the object is constructed, and
	/// serialized values saved with the asset replace them on load.
	/// </summary>
	public AntiAliasing antiAliasing = (AntiAliasing)QualitySettings.antiAliasing;
	public AnisotropicFiltering anisotropicFiltering = QualitySettings.anisotropicFiltering;
	public BlendWeights blendWeights = QualitySettings.blendWeights;
	public float lodBias = QualitySettings.lodBias;
	public TextureLimit masterTextureLimit = (TextureLimit)QualitySettings.masterTextureLimit;
		
	public int maximumLODLevel = QualitySettings.maximumLODLevel;
	public int maxQueuedFrames = QualitySettings.maxQueuedFrames;
	public int particleRaycastBudget = QualitySettings.particleRaycastBudget;
	public int pixelLightCount = QualitySettings.pixelLightCount;
	public ShadowCascades shadowCascades = (ShadowCascades)QualitySettings.shadowCascades;

	public float shadowDistance = QualitySettings.shadowDistance;
	public ShadowProjection shadowProjection = QualitySettings.shadowProjection;
	public bool softVegetation = QualitySettings.softVegetation;

	public VsyncCount vSyncCount = (VsyncCount)QualitySettings.vSyncCount;

	public AudioSpeakerMode speaker_mode_ = AudioSpeakerMode.Stereo;

	/// <summary>
	/// Every block is independent, so a level can override a single setting, for example only
	/// shadowDistance, and leave everything else as the active level configured it.
	/// </summary>
	public void setCustomQualitySetting()
	{
		// Enum-typed fields are cast to int on write and cast from int in their initializers, so
		// their numeric values must be the exact integers QualitySettings accepts.
		if(enable_antiAliasing)
			QualitySettings.antiAliasing = (int)antiAliasing;
		
		if(enable_anisotropicFiltering)
			QualitySettings.anisotropicFiltering = anisotropicFiltering;
		
		if(enable_blendWeights)
			QualitySettings.blendWeights = blendWeights;
		if(enable_lodBias)
			QualitySettings.lodBias = lodBias;
		if(enable_masterTextureLimit)
			QualitySettings.masterTextureLimit = (int)masterTextureLimit;
		
		if(enable_maximumLODLevel)
			QualitySettings.maximumLODLevel = maximumLODLevel;
		if(enable_maxQueuedFrames)
			QualitySettings.maxQueuedFrames = maxQueuedFrames;
		if(enable_particleRaycastBudget)
			QualitySettings.particleRaycastBudget = particleRaycastBudget;
		if(enable_pixelLightCount)
			QualitySettings.pixelLightCount = pixelLightCount;
		if(enable_shadowCascades)
			QualitySettings.shadowCascades = (int)shadowCascades;
		
		if(enable_shadowDistance)
			QualitySettings.shadowDistance = shadowDistance;
		if(enable_shadowProjection)
			QualitySettings.shadowProjection = shadowProjection;
		if(enable_softVegetation)
			QualitySettings.softVegetation = softVegetation;
		
		if(enable_vSyncCount)
			QualitySettings.vSyncCount = (int)vSyncCount;

		if(enable_speaker_mode_)
			AudioSettings.speakerMode = speaker_mode_;
	}
}
