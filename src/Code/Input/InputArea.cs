/*
 * Links a named screen rectangle to the set of input type flags it reacts to and to a stored
 * callback. Callers check HandlesInputType and IsInside, then ReportInput invokes the callback
 * with no argument or with one.
 */
using System;
using System.Linq;

using UnityEngine;

public class InputArea {
	private string name_;
	private InputType type_;
	private bool inverted_dir_;

	private Delegate on_input_;

	private Rect rect_;

	public InputArea(string name, InputType type, Rect rect, Delegate on_input) {
		name_ = name;
		type_ = type;
		rect_ = rect;
		on_input_ = on_input;
	}

	public bool HandlesInputType(InputType type) {
		// Any shared flag bit counts, so an area for several types matches any one of them.
		return ((type & type_) != 0);
	}

	public bool IsInside(Vector2 pos) {
		return rect_.Contains(pos);
	}

	public void ReportInput() {
		if(on_input_ != null) {
			InputCallback callback = on_input_ as InputCallback;

			callback();
		}
	}

	public void ReportInput<T>(T arg1) {
		if(on_input_ != null) {
			InputCallback<T> callback = on_input_ as InputCallback<T>;
			callback(arg1);
		}
	}

	public string Name {
		get { return name_; }
	}

	public InputType Type {
		get { return type_; }
	}

	public bool InvertedDirection {
		get { return inverted_dir_; } set { inverted_dir_ = value; }
	}

	public Rect Rect {
		get { return rect_; }
	}
}
