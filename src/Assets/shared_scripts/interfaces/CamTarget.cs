/*
 * Base component whose camera-target and visibility hooks do nothing until a subclass overrides
 * them.
 */
using UnityEngine;


public class CamTarget : MonoBehaviour {

    public virtual Transform getCamTarget()
    {
        return null;
    }

	public virtual void OnObjectNotVisible(){}
	public virtual void OnObjectVisible(){}
}
