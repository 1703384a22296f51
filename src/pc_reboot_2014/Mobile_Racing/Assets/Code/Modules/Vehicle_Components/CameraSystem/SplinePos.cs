/*
 * Camera-spline markers and the collection that maps a distance along a closed loop of them to a
 * position. Each SplinePos stores its cumulative distance and deactivates its GameObject on Start.
 * The collection searches segments cyclically, starting a few points before the last hit, then
 * blends linearly or with a Hermite curve.
 */
using System;
using System.Linq;
using UnityEngine;

public class SplinePos : CustomMonoBehaviour
{
    public Track parent_spline_;
    [SerializeField]
    private float cam_distance_ = 1.0f;

    public float getCamDistance()
    {
        return cam_distance_;
    }
    public void setCamDistance(float distance)
    {
        cam_distance_ = distance;
    }
    // Use this for initialization
    void Start()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {

        StaticDbg.__LOG("REMOVE THIS UPDATE!");
    }

    void OnDrawGizmos()
    {
        // The first gizmo pass only finds the Track on the grandparent; drawing starts on a later
        // pass.
        if (parent_spline_ == null && transform.parent != null && transform.parent.parent != null)
        {
            parent_spline_ = transform.parent.parent.GetComponent<Track>();
        }
        else if (parent_spline_ != null && parent_spline_.camera_spline_.hide_gizmo_ == false)
        {
            Gizmos.color = parent_spline_.camera_spline_.gizmo_col_;
            Gizmos.DrawSphere(this.transform.position, .5f);
        }
    }

}

[Serializable]
public class BasicSplinePointCollection
{
    public bool interpolated = false;
    public SplinePos[] points_;
    public bool hide_gizmo_ = true;
    public Color gizmo_col_ = Color.white;
    public Color line_col_ = Color.yellow;
    public float total_distance_ = 10.0f;
    private int last_hit_index_ = 0;

    public Vector3 getPositionAtDistance(float distance)
    {

        // The search starts at the segment ending at the last hit index and wraps around. Length +
        // 1 steps cover every segment once, including the closing one.
        int prev_index = getPreviousIndex(last_hit_index_);
        int next_index = last_hit_index_;

        float prev_distance = 0;
        float next_distance = 1.0f;
        for (int i = 0; i < points_.Length + 1; ++i)
        {

            next_distance = points_[next_index].getCamDistance();
            prev_distance = points_[prev_index].getCamDistance();

            // A segment ending at a point whose distance equals point 0's is the closing segment,
            // so its end distance becomes total_distance_. Distances 0, 10, 20 with total 30 and a
            // query of 25 give (25 − 20) / 10 = 0.5.
            if (next_distance == points_[0].getCamDistance())
            {
                next_distance = total_distance_;
            }

            if (distance >= prev_distance && distance < next_distance)
            {
                break;
            }
            prev_index = next_index;
            next_index = getNextIndex(next_index);

        }
        // The next search starts up to five points back, so slightly smaller distances are still
        // found quickly.
        last_hit_index_ = Mathf.Max(0, prev_index - 5); // Ease in first by ignoring the first points
        float inv_factor = (distance - prev_distance) / (next_distance - prev_distance);
        if (interpolated == true)
        {
            return getInterpolatedPosition(prev_index, inv_factor);
        }
        return Vector3.Lerp(points_[prev_index].MyTransform.position, points_[next_index].MyTransform.position, inv_factor);
    }

    private int getPreviousIndex(int index)
    {
        return (index - 1 >= 0) ? (index - 1) : points_.Length - 1;
    }
    private int getNextIndex(int index)
    {
        return (index + 1 < points_.Length) ? (index + 1) : 0;
    }

    /// <summary>
    /// Uses the previous, current, next and next-but-one points, wrapping at both ends.
    /// </summary>
    private Vector3 getInterpolatedPosition(int starting_index, float factor)
    {
        Vector3 P0 = points_[getPreviousIndex(starting_index)].MyTransform.position;
        Vector3 P1 = points_[starting_index].MyTransform.position;
        Vector3 P2 = points_[getNextIndex(starting_index)].MyTransform.position;
        Vector3 P3 = points_[getNextIndex(getNextIndex(starting_index))].MyTransform.position;
        return VectorUtils.getHermitePoint(factor, P0, P1, P2, P3);
    }
}
