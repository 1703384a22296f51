/*
 * Holds a snapshot of the global render settings. Awake pushes the stored fields into
 * RenderSettings when the object loads. Apply works the other way, copying the current
 * RenderSettings back into the fields.
 */
using UnityEngine;

public class StoredRenderSettings : MonoBehaviour
{
	public bool fog_;
	public Color fogcolor_;
	public float fogdensity_;
	public Color ambientlight_;
	public float halostrength_;
	public float flarestrength_;
	public Material skybox_;

	void Awake()
	{
		RenderSettings.fog = fog_;
		RenderSettings.fogColor = fogcolor_;
		RenderSettings.fogDensity = fogdensity_;
		RenderSettings.ambientLight = ambientlight_;
		RenderSettings.haloStrength = halostrength_;
		RenderSettings.flareStrength = flarestrength_;
		RenderSettings.skybox = skybox_;
	}

	/// <summary>
	/// Call this to capture the scene's current settings into the fields, so the next Awake
	/// reapplies them.
	/// </summary>
	public void Apply()
	{
		fog_ = RenderSettings.fog;
		fogcolor_ = RenderSettings.fogColor;
		fogdensity_ = RenderSettings.fogDensity;
		ambientlight_ = RenderSettings.ambientLight;
		halostrength_ = RenderSettings.haloStrength;
		flarestrength_ = RenderSettings.flareStrength;
		skybox_ = RenderSettings.skybox;
	}
}
