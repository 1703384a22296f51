/*
 * Registers PostProcessLighting with SceneManager's load post-process delegate and unregisters it
 * on destroy; the callback rewrites every loaded Light's type, intensity, shadows and colour from
 * the inspector fields and caps how many stay enabled.
 */
using UnityEngine;


public class LightingScenePostProcess : MonoBehaviour 
{

	public LightType light_type_ = LightType.Directional;
	public bool limmet_light_type_ = false;
	public int max_number_of_lights_ = int.MaxValue;
	public float light_gain_ = 0f;
	public bool force_no_shadows_ = false; 
	public bool use_color_override_ = false;
	public Color override_color = new Color(1f, 1f, 1f, 1f);

	// Use this for initialization
	void Start () {
		SceneManager.addload_scene_postprocess_Delegate(this.PostProcessLighting);
	}

	void OnDestroy() {
		SceneManager.removeload_scene_postprocess_Delegate (this.PostProcessLighting); 
	}

	void PostProcessLighting()
	{
		Object[] lights = Resources.FindObjectsOfTypeAll(typeof(Light));
		for(int i = 0 ; i < lights.Length; ++i)
		{
			Light l = lights[i] as Light; 
			if(limmet_light_type_)
				l.type = light_type_; 
			if(light_gain_ != 0)
				l.intensity += light_gain_; 
			if(force_no_shadows_)
				l.shadows = LightShadows.None; 
			if(use_color_override_)
				l.color = override_color; 
			// Lights with an index above max_number_of_lights_ are disabled, so a value of 2
			// leaves lights 0 to 2 enabled.
			if(max_number_of_lights_ < i)
				l.enabled  = false; 

		}
	}
}
