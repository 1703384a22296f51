/*
 * Spins the object 90 degrees per second about its own forward, up or right axis, as chosen by
 * rotation_, and only while it is visible.
 */
using UnityEngine;

public class RotateObject : CustomMonoBehaviour 
{
	public enum RotationType
	{
		FORWARD,
		UP,
		RIGHT,
	}

	public RotationType rotation_ = RotationType.UP;
    public MeshRenderer renderer_;

    private bool visible_ = false;
	
	void Update () 
	{
        // With renderer_ set, visibility is polled every frame; without it, visible_ depends on
        // the visibility callbacks, which Unity sends only for a renderer on this object.
        if(renderer_ != null)
            visible_ = renderer_.isVisible;

        if(!visible_)
            return;

		switch(rotation_)
        {
            case RotationType.FORWARD:
		        MyTransform.RotateAround(transform.position, transform.forward, Time.deltaTime * 90);
                break;
		    case RotationType.UP:
		        MyTransform.RotateAround(transform.position, transform.up, Time.deltaTime * 90);
                break;
		    case RotationType.RIGHT:
		        MyTransform.RotateAround(transform.position, transform.right, Time.deltaTime * 90);
                break;
		}
	}

    private void OnBecameVisible()
    {
        visible_ = true;
    }

    private void OnBecameInvisible()
    {
        visible_ = false;
    }
}
