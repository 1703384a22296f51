using UnityEngine;

// moves its object (e.g. a camera) along the track
public class TrackFollower : MonoBehaviour
{
}
