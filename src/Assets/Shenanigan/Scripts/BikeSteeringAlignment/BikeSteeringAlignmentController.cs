/*
 * Collects every BikeSteeringAlignment under a root and turns each one to look along the first
 * object's forward direction, using the supplied forward as its up vector.
 */
using UnityEngine;

public class BikeSteeringAlignmentController {
	private Transform alignment_objects_root_;
	private BikeSteeringAlignment[] alignment_objects_;

	private Vector3 base_up_dir_ = Vector3.zero;

	public void setObjects( Transform alignment_objects_root ) {
		alignment_objects_root_ = alignment_objects_root;
		// GetComponentsInChildren also includes the root's own component, if it has one.
		alignment_objects_ = alignment_objects_root_.GetComponentsInChildren<BikeSteeringAlignment>();
	}

	public void alignObjects( Vector3 forward, Vector3 upward ) {
		if ( alignment_objects_ == null || alignment_objects_.Length <= 0 ) {
			return;
		}
		base_up_dir_ = alignment_objects_[0].MyTransform.forward;
		Vector3 pos = alignment_objects_[0].MyTransform.position;
		for ( int i = 0; i < alignment_objects_.Length; i++ ) {
			alignment_objects_[i].MyTransform.LookAt( pos + base_up_dir_, forward );
		}
	}
}
