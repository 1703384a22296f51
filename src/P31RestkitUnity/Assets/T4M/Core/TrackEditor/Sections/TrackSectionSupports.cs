/*
 * Places support props under track sections. For each section whose height_level_ indexes a
 * non-null prefab, that prefab is instantiated as a child of every TrackSupportPosition below the
 * section, and the instance is recorded on the marker. Nothing happens when no prefabs are
 * assigned.
 */
using UnityEngine;

public class TrackSectionSupports : MonoBehaviour {

    public GameObject[] level_prefabs_;

    public void Processsupports(Track track)    
	{
        if (level_prefabs_.Length <= 0) //do nothing if no levelprefabs
            return;
        int max_level = level_prefabs_.Length - 1;

        for (uint i = 0; i < track.track_sections_.Length; i++)
        {
            TrackSection section = track.track_sections_[i];

            // Levels above the last prefab, or with an empty slot, are skipped.
            if (section.height_level_ > max_level || level_prefabs_[section.height_level_] == null)
                continue;

            TrackSupportPosition[] locations = section.GetComponentsInChildren<TrackSupportPosition>();
            if (locations.Length > 0)
            { 
                placeSupports(section.height_level_, ref locations);
            }
        }
	}

    private void placeSupports(int Height_level, ref TrackSupportPosition[] positions)
    {
        for (uint i = 0; i < positions.Length; i++)
        {
            positions[i].placed_support_ = CustomMonoBehaviour.InstantiateAsChild(positions[i].transform,level_prefabs_[Height_level]).transform;
        }
    }
}
