/*
 * Spins the object about its own forward axis by speed_ degrees per second.
 */
using UnityEngine;

public class RotatingSprite : CustomMonoBehaviour 
{
	public float speed_ = 90.0f;
	
	void Update()
	{
		transform.RotateAround( 
			transform.position, 
			transform.forward, 
			Time.deltaTime * speed_);
	}
}
