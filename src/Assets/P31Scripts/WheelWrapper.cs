/*
 * Serializable record of a wheel collider with its contact collider, point, normal, and ground and
 * air times.
 */
using UnityEngine;

[System.Serializable]
public class WheelWrapper {
	public WheelCollider wheel_collider_;
	public Collider collider;
	public Vector3 point;
	public Vector3 normal;
	public float ground_time_;
	public float air_time_;
}
