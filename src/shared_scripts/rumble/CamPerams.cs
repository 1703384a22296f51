/*
 * Declares a MonoBehaviour with no fields or behavior.
 */
using UnityEngine;
using Holoville.HOTween;


public class CamPerams : MonoBehaviour {

}
