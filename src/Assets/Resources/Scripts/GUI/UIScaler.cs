using UnityEngine;

public class UIScaler : MonoBehaviour 
{
	// The three arrays determine the x, y and z axis that a given
	// element will be scaled upon, these are here to prevent event 
	// listener elements clipping or the distance between elements
	// getting too great ( due to black walls ) 
	public Transform[] X_Y_Z_scaled_elements;
	public Transform[] X_Z_scaled_elements;
	public Transform[] Y_Z_scaled_elements;
	
	/// <summary>
	/// Multiplies the current scale, so repeated calls compound: two calls with 1.5 give 2.25.
	/// Unassigned array entries throw.
	/// </summary>
	public void ScaleUIElements(float scalefactor)
	{
		Transform t = null;
		
		//full xyz scale 
		for(int i = 0; i < X_Y_Z_scaled_elements.Length; i++)
		{
			t = X_Y_Z_scaled_elements[i];
			t.localScale = new Vector3(t.localScale.x * scalefactor, t.localScale.y * scalefactor, t.localScale.z * scalefactor);
		}
		
		//xz scale
		for(int i = 0; i < X_Z_scaled_elements.Length; i++)
		{
			t = X_Z_scaled_elements[i];
			// Y keeps its scale here.
			t.localScale = new Vector3(t.localScale.x * scalefactor, t.localScale.y, t.localScale.z * scalefactor);
		}

		//yz scale
		for(int i = 0; i < Y_Z_scaled_elements.Length; i++)
		{
			t = Y_Z_scaled_elements[i];
			// X keeps its scale here.
			t.localScale = new Vector3(t.localScale.x, t.localScale.y * scalefactor, t.localScale.z * scalefactor);
		}
	}

}
