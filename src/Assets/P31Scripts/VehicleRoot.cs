/*
 * Root object of a vehicle, pairing the SlotVehicle in its children with renderables built from
 * its description. initialize builds once through CreateVehicle. CreateVehicle finds the
 * SlotVehicle, creates the renderables at its pose, parents them under the root, links them as
 * render_pose and initializes physics with the upgrade values. ReCreateRenderables later swaps
 * only the visuals.
 */
using UnityEngine;

public class VehicleRoot : MonoBehaviour
{
	public VehicleDescription vehicle_description_;
	SlotVehicle slot_vehicle_;
	GameObject renderables_;
	
	public float[] upgrade_values_ = new float[4];
	
	public SlotVehicle getVehicle() {
		return slot_vehicle_;
	}

	void Start()
	{
	}
	
	public void initialize(MaterialSwitch override_mat)
	{
		// Guarded by slot_vehicle_, so a second call only logs.
		if (slot_vehicle_ == null)
			CreateVehicle(this, override_mat, vehicle_description_, upgrade_values_);
		else
			StaticDbg.__LOG("!CreateVehicle slot_vehicle_ != null");
	}

    public int GetPerformanceIndex()
    {
        if(vehicle_description_ == null)
        {
            return 0;
        }

        // Each upgrade adds floor(value × 100); for example, base 300 with 0.5, 0.25, 0 and 0.119
        // gives 300 + 50 + 25 + 0 + 11 = 386.
        int index = vehicle_description_.performanceindex_;
        for (int i = 0, c = upgrade_values_.Length; i < c; i++)
        {
            index += Mathf.FloorToInt(upgrade_values_[i]*100);
        }

        return index;
    }



    // encapsulated creation of a vehicle in root_object with per-vehicle properties in vehicle_description
    public static GameObject CreateVehicle(VehicleRoot root_object, MaterialSwitch override_mat,
		VehicleDescription vehicle_description, float[] upgrade_values)
    {
		// Assigned before the null checks, so a missing description still leaves slot_vehicle_
		// set, and later initialize calls only log.
		root_object.slot_vehicle_ = root_object.gameObject.GetComponentInChildren<SlotVehicle>();
		
		if (root_object.slot_vehicle_ == null || vehicle_description == null)
			return null;
		
		root_object.slot_vehicle_.name = root_object.name + "_physic";
        root_object.renderables_ = vehicle_description.vehicle_renderables_.createRenderables(override_mat);
		
		// safe to assume as long as the script is attached to it's containing object (traffic object)
		root_object.renderables_.transform.position = root_object.slot_vehicle_.transform.position;
        root_object.renderables_.transform.rotation = root_object.slot_vehicle_.transform.rotation;

        root_object.renderables_.transform.parent = root_object.transform;
		
		// Physics is then initialized from the root's own description field rather than the
		// parameter; when called from initialize they are the same object.
		root_object.slot_vehicle_.render_pose = root_object.renderables_.transform;

        // initialize physical control
        root_object.slot_vehicle_.initializeVehicle(root_object.vehicle_description_, upgrade_values);

        // Returns null on every path.
        return null;
    }

    public static void ReCreateRenderables(VehicleRoot root_object, VehicleDescription vehicle_description)
    {
	// Needs a prior CreateVehicle call to have found the SlotVehicle.
	if(root_object.slot_vehicle_ == null) {
       		return;
  	}

        if (root_object.renderables_)
        {
            // Old visuals are destroyed immediately so only one set remains under the root; the
            // new set is built with no material override.
            GameObject.DestroyImmediate(root_object.renderables_);
        }

        // This creation instantiates a new prefab
        root_object.renderables_ = vehicle_description.vehicle_renderables_.createRenderables(null);
		
        // safe to assume as long as the script is attached to it's containing object (traffic object)
        root_object.renderables_.transform.position = root_object.slot_vehicle_.transform.position;
        root_object.renderables_.transform.rotation = root_object.slot_vehicle_.transform.rotation;
        root_object.renderables_.transform.parent = root_object.transform;

        root_object.slot_vehicle_.render_pose = root_object.renderables_.transform;
    }
}
