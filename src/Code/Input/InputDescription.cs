/*
 * Tracks one ongoing input as a set of type flags plus a reference time and position. Update
 * overwrites both, so StartTime and StartPosition report the latest update, not the first contact.
 */
using System;

using UnityEngine;

public class InputDescription {
	private InputType type_;
	private float start_time_;
	private Vector2 start_pos_;

	public bool	moved_;

	public InputDescription(InputType type, float time, Vector2 pos) {
		type_ = type;
		start_time_ = time;
		start_pos_ = pos;
	}

	public InputType Type {
		get { return type_; }
	}

	public float StartTime {
		get { return start_time_; }
	}

	public Vector2 StartPosition {
		get { return start_pos_; }
	}

	public void Update(float time, Vector2 pos) {
		start_time_ = time;
		start_pos_ = pos;
	}

	public void AddInputType(InputType type) {
		type_ |= type;
	}
	public void ClearInputType(InputType type) {
		// Removes only the given bits: for flags A|B, clearing B leaves A.
		type_ = (InputType)((int)type_ & ~((int)type));
	}

	public bool IsOfType(InputType type) {
		return ((type & type_) != 0);
	}
}
