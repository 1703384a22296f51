/*
 * Plots an AnimationCurve's keys as GL line pairs inside a box in normalised screen space. It
 * returns where the next graph should start, so a caller can chain several graphs.
 */
using UnityEngine;

[System.Serializable]
public class DebugGraph {
	public string name_ = "no name";
	public Vector3 screen_size_ = new Vector3( 0.2f, -0.1f, 0.0f );
	public AnimationCurve graph_;
	public float max_x_;
	public float max_y_;

	public float sample_pos_;

	public Color axis_col = Color.green;
	public Color plot_col = Color.yellow;
	public Color sample_col = Color.red;


	public DebugGraph( string name, ref AnimationCurve curve ) {
		name_ = name;
		setGraph ( ref curve );
	}

	public void setGraph( ref AnimationCurve curve ) {
		for ( int i = 0; i < curve.keys.Length; i++ ) {
			// The maxima start from the existing field values, so they never shrink across
			// setGraph calls.
			max_y_ = Mathf.Max( curve.keys[i].value, max_y_ );
			max_x_ = Mathf.Max( curve.keys[i].time, max_x_ );
		}

		graph_ = curve;
	}

	public Vector3 drawGraph( Vector3 orri ) {
		Vector3 end = orri + screen_size_;
		GL.Color( axis_col );
		GL.Vertex( orri );
		GL.Vertex3( orri.x, end.y, orri.z );

		GL.Vertex3( orri.x, end.y, orri.z );
		GL.Vertex3( end.x, end.y, orri.z );
		
		GL.Color( plot_col );
		Vector3 last_point = orri;
		// draw curve
		for ( int i = 0; i < graph_.keys.Length; i++ ) {
			GL.Vertex3( last_point.x, last_point.y, orri.z );
			last_point.x = orri.x + ( graph_.keys[i].time / max_x_ ) * screen_size_.x;
			// With the default size y of -0.1, a key at max_y_ lands on orri.y and a key of 0
			// lands on the bottom axis at end.y.
			last_point.y = end.y - (graph_.keys[i].value / max_y_) * screen_size_.y;
			GL.Vertex3( last_point.x, last_point.y, orri.z );
		}

		// draw sample point
		GL.Color( sample_col );
		GL.Vertex3( orri.x + ( sample_pos_ / max_x_ ) * screen_size_.x, orri.y + screen_size_.y, orri.z );
		GL.Vertex3( orri.x + ( sample_pos_ / max_x_ ) * screen_size_.x, orri.y, orri.z );

		// goto next screen pos
		Vector3 following = orri + screen_size_;
		// From orri (0.1, 0.66) and size (0.2, -0.1), the next origin is (0.1, 0.56), stacking
		// downward. Once a further box would dip below 0, y wraps to 1 and x keeps its shift,
		// starting a new column.
		if ( following.y + screen_size_.y > 0.0f ) {
			following.x = orri.x;
		}
		else {
			following.y = 1.0f;
		}

		return following;
	}

}
