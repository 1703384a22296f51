/*
 * Draws a vehicle's track guide as a ribbon of quads after the camera renders. It finds the guide
 * through the CarCamera or ModuleTrackCam target on the same object, retrying the lookup each
 * Update until it is found.
 */
using UnityEngine;

public class GLGuideDraw : MonoBehaviour {

	public Material lineMaterial;
	private TrackGuide track_guide_;
	
	private void setGuidefromCameraTarget() {
		CarCamera car_cam = this.gameObject.GetComponent<CarCamera>();
		if ( car_cam && car_cam.target_ != null ) {
			SlotVehicle check_vehichle = car_cam.target_.gameObject.GetComponent<SlotVehicle>();
			if ( !check_vehichle ) {
				return;
			}

			track_guide_ = check_vehichle.getTrackGuide();
		}
		// When both cameras have targets, the ModuleTrackCam target's guide replaces the CarCamera
		// one.
		ModuleTrackCam track_cam = this.gameObject.GetComponent<ModuleTrackCam>();
		if ( track_cam && track_cam.target_vehicle_ != null ) {
			SlotVehicle check_vehichle = track_cam.target_vehicle_.gameObject.GetComponent<SlotVehicle>();
			if ( !check_vehichle ) {
				return;
			}

			track_guide_ = check_vehichle.getTrackGuide();
		}
	}

	private void Update() {
		if ( track_guide_ == null ) {
			setGuidefromCameraTarget();
		}
	}

	void OnPostRender() {
		if ( !track_guide_ || !track_guide_.gameObject.activeSelf || !track_guide_.enabled || track_guide_.new_line_buffer_ == null || !track_guide_.render_ ) {
			return;
		}
		// Nothing is drawn while the attached vehicle moves slower than 1.
		if ( track_guide_.attached_Vehicle_.current_speed_ < 1.0f ) {
			return;
		}

		TrackGuideBufferItem[] buffer = track_guide_.new_line_buffer_;
		int buffer_size = buffer.Length;
		GL.PushMatrix();
		lineMaterial.SetPass( 0 );

		GL.Begin( GL.QUADS );
		Vector3 last_pnt = buffer[track_guide_.buffer_start_index_].position_;
		Vector3 last_normal = Vector3.zero;
		Color last_col = Color.white;

		// draw line down the lane center
		for ( int i = 0; i < buffer_size; i++ ) {
			// The buffer is a ring walked from buffer_start_index_: with start 5 and size 8, i = 4
			// maps to index 1.
			int buffer_index = track_guide_.buffer_start_index_ + i;
			if ( buffer_index >= buffer_size ) {
				buffer_index -= buffer_size;
			}

			// Skipped sections leave last_pnt unchanged, so the next quad bridges from the last
			// drawn point.
			if ( !buffer[buffer_index].valid_section_ ) {
				continue;
			}

			Vector3 current_point = buffer[buffer_index].position_;
			if ( i == 0 ) {
				// On the first entry last_pnt equals current_point, so the segment and width
				// vector are zero and the first quad collapses.
				last_pnt = buffer[buffer_index].position_;
				last_normal = Vector3.Normalize( Vector3.Cross( current_point - last_pnt, buffer[buffer_index].up_ ) ) * ( track_guide_.guide_width_ * 0.5f );
				last_col = buffer[buffer_index].last_color_eval_;
			}

			GL.Color( last_col );
			GL.TexCoord( new Vector3( 0.0f, 0.0f, 0.0f ) );
			GL.Vertex( last_pnt - last_normal );
			GL.TexCoord( new Vector3( 0.0f, 1.0f, 0.0f ) );
			GL.Vertex( last_pnt + last_normal );
			// Each quad's far edge takes the new segment's side vector and colour. This gives half
			// of guide_width_ on either side and a colour blend along the ribbon.
			last_normal = Vector3.Normalize( Vector3.Cross( current_point - last_pnt, buffer[buffer_index].up_ ) ) * ( track_guide_.guide_width_ * 0.5f );
			last_col = buffer[buffer_index].last_color_eval_;
			GL.Color( last_col );
			GL.TexCoord( new Vector3( 1.0f, 1.0f, 0.0f ) );
			GL.Vertex( current_point + last_normal );
			GL.TexCoord( new Vector3( 1.0f, 0.0f, 0.0f ) );
			GL.Vertex( current_point - last_normal );
			last_pnt = current_point;
		}

		GL.End();
		GL.PopMatrix();
	}
}
