using System;
using UnityEngine;

/// <summary>
/// Renderable desc.
/// ScriptableObject that contains all renderable vehicle info.
/// </summary>
public class RenderableDesc : ScriptableObject
{
    public GameObject renderable_prefab_; //!< Renderable pre-fab. Make sure this is in the vehicles folder before compiling.
    /// <summary>
    /// The default is the count entry, not a real vehicle, so an unset asset returns
    /// NUM_VEHICLE_AUDIO_IDS from getAudioID.
    /// </summary>
    public VehicleAudioID audio_id_ = VehicleAudioID.NUM_VEHICLE_AUDIO_IDS; //!< ID of vehicle for ingame sound effects.
    public Vector3 box_center_ = new Vector3(0.0f, -0.32f, 0.0f); //!< Defines the center of the vehicle box
    public Vector3 box_size_ = new Vector3(0.6f, 0.32f, 1.3f); //!< Defines the size of the vehicle box
    public string root_renderable_ = "Chasis"; //!< The ROOT renderable (place other renderables relative to this)
    public MaterialSwitch[] ghost_material_switches_; //!< Material overrides for each mesh of the vehicle in ghost mode.
    public Mesh ShieldMesh;
    public Material[] rim_effect_material_; //!< The wheel rim effect material overrides for boosting (is populated from MaterialSwitch(es)).

    public Vector3 CustomShieldRot = Vector3.zero;
    public Vector3 CustomShieldOffset = Vector3.zero;

    /// <summary>
    /// Instantiates the prefab. With a MaterialSwitch, it replaces the material on the first
    /// MeshRenderer under the chassis whose GameObject name equals game_object_name_. With no
    /// chassis or no match, the instance comes back unchanged.
    /// </summary>
    public GameObject createRenderables(MaterialSwitch override_material) //!< creates renderables (GameObject, with that prefab).
	{
		GameObject this_gameobject = UnityEngine.Object.Instantiate(renderable_prefab_) as GameObject;
		if (override_material != null)
		{ // Override material provided.
			// Get the Chassis mesh.
			Transform chasis_mesh = null;
			for (int i = 0; i < this_gameobject.transform.childCount; ++i)
			{
				Transform t = this_gameobject.transform.GetChild(i);
				// Matches the literal name "Chasis" rather than root_renderable_. Only direct
				// children are checked, and the first match wins.
				if (t.name == "Chasis")
				{
					chasis_mesh = t;
					break;
				}
			}
			// Overwrite material if we found the chasis.
			if (chasis_mesh != null)
			{
				// Without includeInactive, renderers on inactive objects are not returned and so
				// are never overridden.
				MeshRenderer[] renderers = chasis_mesh.GetComponentsInChildren<MeshRenderer>();
				foreach (MeshRenderer mr in renderers)
				{
					if (mr.name == override_material.game_object_name_)
					{
						// Assigning .material gives this renderer its own material instance, so
						// other instances of the prefab keep theirs.
						mr.material = override_material.material_;
						break;
					}
				}
			}
		}
		return this_gameobject;
	}

    public VehicleAudioID getAudioID() //!< gets audio ID.
	{
		return audio_id_;
	}

    /// <summary>
    /// Values are explicit and Unity stores enums as integers. Renumbering an entry changes which
    /// vehicle existing assets point to.
    /// </summary>
    public enum VehicleAudioID {
        RALLY_RB_EVENTTRUCK = 0,
        RALLY_RB_QATAR = 1,
        RALLY_VW_POLO = 2,
        V8_RB_MINI = 3,
        V8_RB_SUPERCAR = 4,
        V8_RV_STOCKCAR = 5,
        F1_T1 = 6,
        F1_T2 = 7,
        F1_T3 = 8,
        /// <summary>
        /// Keep this count last, equal to the number of real IDs.
        /// </summary>
        NUM_VEHICLE_AUDIO_IDS = 9,
    } //!< Vehicle Audio ID - a key to a dictionary mapping vehicle audio id (e.g. F1_T1) to engine description.
}
[Serializable]
public class MaterialSwitch
{
	public string       game_object_name_ = string.Empty;	//!< The name of the GameObject we want to switch the material for
	public Material     material_ = null;  //!< The switched material
	public Material     std_material_ = null; //!< The std. material being switched
}
