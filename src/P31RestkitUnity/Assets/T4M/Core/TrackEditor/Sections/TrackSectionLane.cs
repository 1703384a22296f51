/*
 * Holds the ordered control points of one lane and edits them: it reverses, inserts, removes,
 * names and orients points, measures length, finds the nearest segment to a position and
 * resamples. Resampling walks each original segment as a Hermite curve through four wrapped
 * neighbours, inserts copies of points spaced by a maximum distance, then deletes the originals.
 * The component deactivates its own GameObject on start, so it serves only as data for other
 * scripts.
 */
using UnityEngine;

public class TrackSectionLane : MonoBehaviour {
    public LaneControlPoint[]         lane_control_points_;
    /// <summary>
    /// Set by the first resampling, so later calls return 0 and leave the points alone.
    /// </summary>
    private bool upscaled = false;

    public float angle_multiplyer_ = 1.0f;

    public TrackLaneType            track_lane_type_ = TrackLaneType.HERMITE;

    void Start()
    {
        gameObject.SetActive(false);  
        return;
    }

    public void flipControlPoints()
    {
        // Reverses in place through a temporary copy, e.g. A,B,C becomes C,B,A.
        LaneControlPoint[] temp = new LaneControlPoint[lane_control_points_.Length];
        for (int i = 0; i < lane_control_points_.Length; i++)
        {
            temp[i] = lane_control_points_[lane_control_points_.Length - 1 - i];
        }
        for (int i = 0; i < lane_control_points_.Length; i++)
        {
            lane_control_points_[i] = temp[i];
        }
    }

    public LaneControlPoint getFirstPoint()
    {
        return lane_control_points_[0];
    }

    public LaneControlPoint getLastPoint()
    {
        return lane_control_points_[lane_control_points_.Length - 1];
    }

    public LaneControlPoint getPoint(int i)
    {
        return lane_control_points_[i];
    }

    public float calcLaneDistance()
    {
        Vector3 last_pos = Vector3.zero;        
        float distance = 0;
        for(uint i = 0; i < lane_control_points_.Length; i++)
        {
            // Zero marks that no previous point has been seen yet, so the first point adds no
            // distance.
            if (!VectorUtils.isZero(last_pos))
            {
                distance += Vector3.Distance(lane_control_points_[i].transform.position, last_pos);  
            }

            last_pos = lane_control_points_[i].transform.position;
        }
        return distance;
    }

    public int getPointIndex(LaneControlPoint point)
    {
        // Returns -1 when the point is not in the array.
        return System.Array.IndexOf<LaneControlPoint>(lane_control_points_, point, 0);
    }

    public void removePoint(LaneControlPoint point)
    {
        Utils.arrayRemove<LaneControlPoint>(ref lane_control_points_, getPointIndex(point), true);

        DestroyImmediate(point.gameObject);

        SetPointNames();
    }

    public void addPoint(int index, LaneControlPoint point)
    {
        Utils.arrayInsert<LaneControlPoint>(ref lane_control_points_, point, index, true);
        Utils.SetChild(point.gameObject, transform);

        // From index 2 onward the new point extends the previous step: points at (0,0,0) and
        // (0,0,2) place it at (0,0,4). At index 1 it moves one unit along the parent's forward,
        // and at index 0 it keeps its position.
        if (index > 1)
        {
            Vector3 after_point = lane_control_points_[index - 1].transform.position;
            Vector3 before_point = lane_control_points_[index - 2].transform.position;

            point.transform.position = after_point + (after_point - before_point); 
        }
        else if (index ==1)
        {
            point.transform.position += point.transform.parent.forward;
        }

        SetPointNames();
    }

    public void SetPointNames()
    {
        uint count = 0;
        for (uint i = 0; i < lane_control_points_.Length; i++)
        {
            // Null entries are skipped without using up a number, so names run " cp_0", " cp_1"
            // and so on without gaps.
            if (lane_control_points_[i] != null)
            {
                lane_control_points_[i].name = " cp_" + count;
                count++;
            }
        }
    }

    public void SetPointforwards()
    {
        //point's backwards vector will be set by setting the forwards vector
        for (int i = 0; i < lane_control_points_.Length; i++)
        {
            // The last point aims at the first, treating the lane as closed, and each point keeps
            // its own up vector.
            int post_point = i + 1 >= lane_control_points_.Length ? 0 : i + 1;

            lane_control_points_[i].transform.LookAt(
                                lane_control_points_[i].transform.position +
                                (lane_control_points_[post_point].transform.position - 
                                        lane_control_points_[i].transform.position).normalized,
                                lane_control_points_[i].transform.up);
        }
    }


    public float addPointsForMaxDistance(float max_distance)
    {
        if (upscaled)
            return 0;

        upscaled = true;

        int beg = lane_control_points_.Length;
        LaneControlPoint[] beg_lcps = new LaneControlPoint[beg];
        // Originals are copied first because insertions shift indices in the live array.
        System.Array.Copy(lane_control_points_, beg_lcps, beg);

        float total = 0;
        float distance_so_far = 0;
        for (int i = 0; i < beg; i++)
        {
            int pre_pre_point = Track.getIntWrapped(i - 1, beg);
            int pre_point = Track.getIntWrapped(i, beg);
            int post_point = Track.getIntWrapped(i + 1, beg);
            int post_post_point = Track.getIntWrapped(i + 2, beg);

            // Arguments bind by position, so distance_so_far here receives the callee's total, the
            // whole resampled length that is returned. total receives the callee's running
            // remainder, which carries the spacing from one segment into the next.
            generatePointsBetween(
                                    ref distance_so_far, 
                                    ref total, 
                                    beg_lcps[pre_pre_point], 
                                    beg_lcps[pre_point], 
                                    beg_lcps[post_point], 
                                    beg_lcps[post_post_point], max_distance);
        }

        //remove all original LCP's
        if(lane_control_points_.Length > beg)
        {
            // Originals are removed only when at least one point was inserted, so a lane too short
            // for any insertion keeps its points.
            for (int i = 0; i < beg_lcps.Length; i++)
            {
                removePoint(beg_lcps[i]);
            }
        }
        return distance_so_far;
    }


    void generatePointsBetween(ref float total, ref float distance_so_far, LaneControlPoint p1, LaneControlPoint p2, LaneControlPoint p3, LaneControlPoint p4, float max_distance)
    {
        int pre_pint_at = 0;

        //searchin for p2
        pre_pint_at = getPointIndex(p2);

        Vector3 p1_v = p1.transform.position;
        Vector3 p2_v = p2.transform.position;
        Vector3 p3_v = p3.transform.position;
        Vector3 p4_v = p4.transform.position;

        Vector3 p1_up = p1.transform.up;
        Vector3 p2_up = p2.transform.up;
        Vector3 p3_up = p3.transform.up;
        Vector3 p4_up = p4.transform.up;

        float distance_between = Vector3.Distance(p2_v, p3_v);

        // Samples the segment about every 0.1 world units: a segment 5 units long gives stepping
        // 0.02 and 50 samples. The loop bound lets a last step clamp x to 1 so the segment's end
        // is reached.
        float stepping = 0.1f / (float)distance_between;

        Vector3 last_pos = p2_v;


        for (float x = stepping; x < (1 + (stepping - 0.0001)); x = x + stepping)
        {
            if (x > 1)
            {
                x = 1;
            }

            Vector3 position_ = VectorUtils.getHermitePoint(x, p1_v, p2_v, p3_v, p4_v);

            //pos to the OUTPUTING system ( AI or something else)
            if (last_pos == position_)
            {
                continue;
            }
            float distance = Vector3.Distance(last_pos, position_);
            distance_so_far += distance;
            total += distance;

            // When the remainder passes max_distance, a copy of p2 is inserted after the last
            // insertion. It is placed along the last sample step by the remainder before that step
            // divided by max_distance, clamped to 0..1, and takes an up vector from the Hermite
            // curve of the four up vectors. Then max_distance is subtracted from the remainder.
            if (distance_so_far > max_distance)
            {
                Vector3 position_2 = Vector3.Lerp(last_pos, position_, Mathf.Clamp01((distance_so_far - distance) / max_distance));
                Vector3 up_vector = VectorUtils.getHermitePoint(x, p1_up, p2_up, p3_up, p4_up).normalized;

                pre_pint_at++;
                addPoint(pre_pint_at, Instantiate(p2) as LaneControlPoint);

                Transform pos = getPoint(pre_pint_at).transform;

                pos.position = position_2;
                pos.up = up_vector;

                distance_so_far -= max_distance;
            }

            last_pos = position_;
        }
    }

    public int getClosestCpIndex(Vector3 position, out Vector3 true_position_)
    {
        int best_index = -1;
        float best_dist = float.MaxValue;
        true_position_ = lane_control_points_[0].getPos();
        // Only segments between consecutive points are tested. The projection factor must lie
        // strictly between 0 and 1, and the projected point nearest by squared distance wins.
        for (int d = 0; d < lane_control_points_.Length - 1; d++)
        {
            float percent = VectorUtils.getLineFactorFromPoint(position,
                                                                lane_control_points_[d].getPos(),
                                                                lane_control_points_[d + 1].getPos());

            if (percent > 0 && percent < 1)
            {
                Vector3 candidate = Vector3.Lerp(lane_control_points_[d].getPos(), lane_control_points_[d + 1].getPos(), percent);
                float dist = (candidate - position).sqrMagnitude;
                if (dist < best_dist)
                {
                    best_dist = dist;
                    best_index = d;
                    true_position_ = candidate;
                }
            }
        }

        if (best_index >= 0)
        {
            return best_index;
        }

        // When no segment is accepted, index 0 and the first point's position are returned.
        true_position_ = lane_control_points_[0].getPos();
        return 0;
    }
}
