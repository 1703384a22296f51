using UnityEngine;

public class TrackSectionDesc : ScriptableObject
{
	public GameObject   section_prefab_; //the secation prefab which is this container tied too

    public string       ui_icon_ = string.Empty; // icon located in the ICONS-->SectionUI.png atlas

    /// <summary>
    /// With no upper cap (infinity) and a lower cap of 0, speed is unrestricted by default.
    /// </summary>
    public float        upper_speed_cap_ = Mathf.Infinity;
    public float        lower_speed_cap_;

    public bool         section_is_flippable_ = true;
    public bool         is_start_section_;

    public TrackTag[]   type_tags_; //This tags define what type of segments it is (speedboosteffect, corner, illegal corner)
    /// <summary>
    /// -1 means "not measured yet". TrackSection.getTrackSectionDistance recomputes and stores the
    /// value here when it sees -1. This asset can be shared, so every section using it sees the
    /// cached value.
    /// </summary>
    public float        track_section_distance_ = -1;

    public bool         allow_lane_changes_ = true;
    public bool         allow_drag_ = true;

    public bool         force_lane_change_; //only for start section to make it consitent

    public bool         upside_down_alignment_section_;

    public bool         unfreeze_rot_;

    public bool         startsection_flip_textures_ = true;

    public SoundMaterialID sound_material_id_;
    /// <summary>
    /// The default curve is a flat 1 across the whole 0..1 range.
    /// </summary>
    public AnimationCurve speed_slip_trans_ = AnimationCurve.Linear(0, 1, 1, 1);
    public TrackEnviromentType enviroment_type_;

	public bool 		is_unsafe_to_spawn_;

    public bool         allowed_error_management_ = true;

    public TrackSectionDesc     sub_section_desc_;

    public AutoPlacementRule[] auto_placement_rules_;

    public bool exclude_from_editor_list_;

    /// <summary>
    /// Iterate through all of our rules and call processRule for each
    /// </summary>
    /// <param name="rule_item"></param>
    public void processRulesForItem(ref RuleItem rule_item)
    {
        // Rules run in array order on the same ref item, so each rule sees what earlier rules
        // left. An empty array does nothing.
        for (uint i = 0; i < auto_placement_rules_.Length; i++)
        {
            auto_placement_rules_[i].processRule(ref rule_item);
        }
    }
}
