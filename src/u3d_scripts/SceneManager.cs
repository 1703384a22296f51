/*
 * A Unity component that loads levels through a static coroutine and runs registered delegates
 * before and after each load. It keeps the static loading_ flag set until about one second after
 * the load ends. Start makes the component the shared instance and registers
 * ProcessPlatformMaterialSwaps as a post-load step. That step copies platform materials from
 * Resources over loaded materials with matching names, then swaps shaders using a ShaderSwapList.
 * Update runs the loading countdown and, on request, counts loaded objects by type. The caller
 * must run LoadScene as a coroutine for it to do anything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SceneManager : MonoBehaviour 
{
	/// <summary>
	/// Set true to take one snapshot of the object counts on the next Update; Update clears it
	/// afterwards.
	/// </summary>
	public bool update_scene_info_ = false;
	/// <summary>
	/// Static so it can be read without an instance; IsLoadingScene reports it.
	/// </summary>
	public static bool loading_ = false;
	
	public int num_Object_;
	public int num_GameObject_;
	public int num_Component_;
	public int num_Texture_;
	public int num_Mesh_;
	public int num_Material_;
	public int num_AudioClip_;	
	public int num_AudioSource_;
	public int num_Rigidbody_;
	public int num_Collider_;
	public int num_HingeJoint_;	
	public int num_PtclSystem_;	
	public int num_Trail_;	
	public int num_Light_;	
	
	public static SceneManager instance_ = null;
	
	/// <summary>
	/// Multicast delegates that are null while nothing is registered, which is why LoadScene checks
	/// them before calling.
	/// </summary>
	public static SceneLoadProcess load_scene_preprocess_ = null;
	public static SceneLoadProcess load_scene_postprocess_ = null;
	
	/// <summary>
	/// Seconds left before loading_ clears; zero means no countdown is running.
	/// </summary>
	static float set_loading_finished_ = 0.0f;
	
	public bool IsLoadingScene
	{
		get { return loading_; }
	}
	
	public static void addload_scene_preprocess_Delegate(SceneLoadProcess load_scene_preprocess)
	{
		load_scene_preprocess_ += load_scene_preprocess;
	}
	public static void removeload_scene_preprocess_Delegate(SceneLoadProcess load_scene_preprocess)
	{
		load_scene_preprocess_ -= load_scene_preprocess;
	}
	public static void addload_scene_postprocess_Delegate(SceneLoadProcess load_scene_postprocess)
	{
		load_scene_postprocess_ += load_scene_postprocess;
	}
	public static void removeload_scene_postprocess_Delegate(SceneLoadProcess load_scene_postprocess)
	{
		load_scene_postprocess_ -= load_scene_postprocess;
	}
	
	// Use this for initialization
	void Start () 
	{
	
		// A second instance only logs the error. It still replaces instance_ and registers its own
		// swap callback as well.
		if(instance_ != null)
		{
			Debug.LogError("SceneManager already exsists!");
		}
		
		instance_ = this;
		
		addload_scene_postprocess_Delegate(ProcessPlatformMaterialSwaps);
	}
	
	// Update is called once per frame
	void Update () 
	{
		//wait for some of the final frames of cleanup and loading to finish, to avoid lagging transition between frames
		if(set_loading_finished_ > 0.0f)
		{
			// LoadScene sets this to 1.0, so at 60 frames per second loading_ clears after roughly
			// 60 frames. The countdown only advances while some SceneManager is running Update.
			set_loading_finished_ -= Time.deltaTime;
			
			if(set_loading_finished_ <= 0.0f)
			{
				loading_ = false;
				set_loading_finished_ = 0.0f;
			}
		}
		
		if (update_scene_info_)
		{
			// FindObjectsOfTypeAll also counts loaded assets and inactive objects, not just scene
			// objects. These counts are therefore totals in memory and are costly to take, so they
			// run only on request.
			num_Object_ = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)).Length;
			num_GameObject_ = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.GameObject)).Length;
			num_Component_ = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Component)).Length;
			num_Texture_ = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Texture)).Length;
			num_Material_ = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.Material)).Length;
			num_Mesh_ = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.Mesh)).Length;
			num_AudioClip_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.AudioClip)).Length;
			num_AudioSource_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.AudioSource)).Length;
			num_Rigidbody_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.Rigidbody)).Length;
			num_Collider_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.Collider)).Length;	
			num_HingeJoint_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.HingeJoint)).Length;
			num_PtclSystem_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.ParticleSystem)).Length;
			num_Trail_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.TrailRenderer)).Length;
			num_Light_   = Resources.FindObjectsOfTypeAll(typeof (UnityEngine.Light)).Length;
			update_scene_info_ = false;
		}
	}

    public static IEnumerator LoadScene(string level, bool Async)
    {
		// Set before the preprocess delegates run, so IsLoadingScene is already true while they
		// execute.
		loading_ = true;
		
		if (load_scene_preprocess_ != null)
		{
			load_scene_preprocess_();
		}
		
        if (Async) 
		{
            // Additive load: objects already in the scene stay. The loop yields one frame at a
            // time until isDone.
            AsyncOperation loading = Application.LoadLevelAdditiveAsync(level);
			
			while (!loading.isDone)
			{
				yield return 0;
			}
		}
		else
		{
			Application.LoadLevel(level);
			// Yields a frame so the postprocess delegates run after the level change has taken
			// effect.
			yield return 0;
		}
		
		if (load_scene_postprocess_ != null)
		{
			load_scene_postprocess_();
		}
		
		//unload unused assets post process
		Resources.UnloadUnusedAssets();
		// Starts the one-second countdown in Update instead of clearing loading_ here.
		set_loading_finished_ = 1.0f;
	}
	
	public void ProcessPlatformMaterialSwaps()
	{
		StaticDbg.__LOG("process material swaps");
		string material_folder;
		// material_folder comes back through the out parameter and is used as the Resources path
		// prefix for source materials.
		MaterialSwaplist material_swaps = RuntimeQualityManager.instance_.getPlatformMaterialSwaps(out material_folder);
		ShaderSwapList shader_swaps = RuntimeQualityManager.instance_.getPlatformShaderSwaps();
		
		// Returns early when neither a material list nor a shader list is available.
		if (!material_swaps && !shader_swaps)
		{
			return;
		}
		// One snapshot is shared by both passes. Materials swapped in the first pass are then
		// checked for shader swaps in the second.
		Object[] active_materials   = Resources.FindObjectsOfTypeAll(typeof (Material));
		//process all material swaps, should give us the transitional ones, we need to call this
		if (material_swaps)
		{
			StaticDbg.__LOG("process material swaps" + material_swaps.material_swap_list_.Length + " in " + active_materials.Length);
			for (int i=0; i<material_swaps.material_swap_list_.Length; ++i)
			{
				// Example: folder "Mats" and source "Car" give the Resources path "Mats/Car".
				// Every loaded material named dst_material_ gets that source's settings.
				string res_path = material_folder + "/" + material_swaps.material_swap_list_[i].src_material_;
				replaceAll(ref material_swaps.material_swap_list_[i].dst_material_, ref res_path, ref active_materials);
			}
		}
		
		if (shader_swaps)
		{
			StaticDbg.__LOG("process shader swaps" + shader_swaps.shader_swaps_.Length + " in " + active_materials.Length);
			for (int i=0; i<active_materials.Length; ++i)
			{
				// The snapshot was taken by Material type, so each element converts.
				Material active_mat = active_materials[i] as Material;
				replaceShader(active_mat, ref shader_swaps);
			}
		}
	}
	
	private void replaceShader(Material mat, ref ShaderSwapList shader_swaps)
	{
		for (int i=0; i<shader_swaps.shader_swaps_.Length; ++i)
		{
			// The first entry whose from_ matches ends the search. An entry with a null to_ leaves
			// the shader as is and stops later entries from being checked.
			if (mat.shader == shader_swaps.shader_swaps_[i].from_)
			{
				if (shader_swaps.shader_swaps_[i].to_ != null)
				{
					mat.shader = shader_swaps.shader_swaps_[i].to_;
					StaticDbg.__LOG(mat.name + " changed from " + shader_swaps.shader_swaps_[i].from_.name + " to " + shader_swaps.shader_swaps_[i].to_.name);
				}
				return;
			}
		}
	}
	
	/// <summary>
	/// Loads the source material only when a loaded material has the destination name, and only
	/// once for all matches. If the load fails, it returns at the first match and nothing is
	/// changed.
	/// </summary>
	private void replaceAll(ref string dst_name, ref string src_name, ref Object[] active_materials)
	{
		StaticDbg.__LOG(" replacing " + dst_name + " with " + src_name);
		
		Material src_mat = null;

		for (int i=0; i<active_materials.Length; ++i)
		{
			if (dst_name == active_materials[i].name)
			{
				StaticDbg.__LOG(" found " + dst_name);
				if (src_mat == null)
				{
					src_mat = Resources.Load(src_name , typeof(Material)) as Material;
				}
				if (src_mat == null)
				{
					StaticDbg.__LOG(" could not load " + src_name + " for " + dst_name);
					return;
				}
				Material active_mat = active_materials[i] as Material;
				// False because the source is unloaded once after the loop, not after each match.
				SwapMaterialProperty(active_mat, src_mat, false);
			}
		}
		
		if (src_mat != null)
		{
			Resources.UnloadAsset(src_mat);
		}
	}
	
	public void SwapMaterialProperty(Material copy_dst, Material copy_src, bool unload_src_resource)
	{
		// Copies keywords, shader and property values onto the existing material. Objects that
		// reference copy_dst therefore pick up the change without being reassigned.
		copy_dst.shaderKeywords = copy_src.shaderKeywords;
		copy_dst.shader = copy_src.shader;
		copy_dst.CopyPropertiesFromMaterial(copy_src);
		
		if (unload_src_resource)
		{
			// Only when the caller loaded the source just for this copy, as
			// SwapMaterialPropertyFromResource does.
			Resources.UnloadAsset(copy_src);
		}
	}
	
	public void SwapMaterialPropertyFromResource(Material copy_dst, string src_resource)
	{
		Material copy_src = Resources.Load(src_resource,typeof(Material)) as Material;
		// A failed load only logs an error and leaves copy_dst unchanged.
		if (copy_src == null)
		{
			Debug.LogError("unable to load resource " + src_resource + " and swap into " + copy_dst.name);
		}
		else
		{
			SwapMaterialProperty(copy_dst, copy_src, true);
		}
	}
}
