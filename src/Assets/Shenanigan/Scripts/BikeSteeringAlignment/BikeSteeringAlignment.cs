/*
 * Empty component marking transforms that BikeSteeringAlignmentController reorients.
 */
using UnityEngine;

public class BikeSteeringAlignment : CustomMonoBehaviour {
}
