/*
 * Marks a vehicle start by lane and control point index. It reads the flip state and section index
 * from the TrackSection on its direct parent, and returns false and 0 when it has no parent.
 */
using UnityEngine;

public class VehicleStartPoint : MonoBehaviour {

    public int lane_id_; //lane where the vehicle should start
    public int control_point_id_; //position on the lane

    public TrackSection getAttachedSection()
    {
        return transform.parent.GetComponent<TrackSection>();
    }

    public bool getSectionIsFlipped()
    {
        if (transform.parent)
        {
            TrackSection track_section = getAttachedSection();
            return track_section.section_is_flipped_;
        }
        return false;
    }

    public int getSectionId()
    {
        if (transform.parent)
        {
            TrackSection track_section = getAttachedSection();
            return track_section.GetSectionIndex();
        }
        return 0;//base id
    }
}
