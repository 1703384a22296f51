/*
 * Marks where a support goes and holds the placed instance; it disables itself on start.
 */
using UnityEngine;

public class TrackSupportPosition : MonoBehaviour {

    public Transform placed_support_;

    void Start()
    {
        enabled = false;
    }
}
