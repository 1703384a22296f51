/*
 * Tracks each finger, and in the editor the left mouse button as finger -1, from the frame it goes
 * down. It binds the finger to the first registered area that takes the tap type and contains the
 * point, keeps the finger's position while it stays down, and sends that area a start and later a
 * release. A finger that starts outside every area, or slides into one later, presses nothing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

// Watches the touches (the mouse in the editor) and reports to the input areas they press and release.
public class InputMonitor : MonoBehaviour {
	private const int MOUSE_FINGER_ID = -1;

	private List<InputArea> input_areas_ = new List<InputArea>();

	// the area each finger went down in, and where that finger is now
	private Dictionary<int, InputArea> pressed_areas_ = new Dictionary<int, InputArea>();
	private Dictionary<int, Vector2> finger_positions_ = new Dictionary<int, Vector2>();

	public void registerInputArea<T>(string name, InputType type, Rect rect, InputCallback<T> on_input) {
		// Registering a name again replaces the old area and moves it to the end of the search
		// order.
		removeInputArea(name);
		input_areas_.Add(new InputArea(name, type, rect, on_input));
	}

	public void removeInputArea(string name) {
		input_areas_.RemoveAll(area => area.Name == name);

		// Fingers pressed in the removed area are dropped without a release report; the keys are
		// copied because the dictionary can't change while it is enumerated.
		List<int> fingers = new List<int>(pressed_areas_.Keys);
		for(int ii = 0; ii < fingers.Count; ++ii) {
			if(pressed_areas_[fingers[ii]].Name == name) {
				pressed_areas_.Remove(fingers[ii]);
				finger_positions_.Remove(fingers[ii]);
			}
		}
	}

	public void clearAllInputAreas() {
		input_areas_.Clear();
		pressed_areas_.Clear();
		finger_positions_.Clear();
	}

	// whether a finger that went down in the area is still down; pos is where it is now
	public bool IsInputActive(string name, ref Vector2 pos) {
		foreach(KeyValuePair<int, InputArea> pressed in pressed_areas_) {
			if(pressed.Value.Name == name) {
				pos = finger_positions_[pressed.Key];
				return true;
			}
		}
		return false;
	}

	void Update() {
		List<int> down_fingers = new List<int>();

		for(int ii = 0; ii < Input.touchCount; ++ii) {
			Touch touch = Input.GetTouch(ii);
			if(touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) {
				continue;
			}
			down_fingers.Add(touch.fingerId);
			fingerDown(touch.fingerId, touch.position, touch.phase == TouchPhase.Began, touch.tapCount);
		}

		if(Application.isEditor && Input.GetMouseButton(0)) {
			down_fingers.Add(MOUSE_FINGER_ID);
			fingerDown(MOUSE_FINGER_ID, new Vector2(Input.mousePosition.x, Input.mousePosition.y), Input.GetMouseButtonDown(0), 1);
		}

		// fingers that are up again release their area
		List<int> fingers = new List<int>(pressed_areas_.Keys);
		for(int ii = 0; ii < fingers.Count; ++ii) {
			// The key check skips fingers that a release callback earlier in this loop removed
			// through removeInputArea.
			if(down_fingers.Contains(fingers[ii]) || !pressed_areas_.ContainsKey(fingers[ii])) {
				continue;
			}
			InputArea area = pressed_areas_[fingers[ii]];
			pressed_areas_.Remove(fingers[ii]);
			finger_positions_.Remove(fingers[ii]);
			area.ReportInput<InputMode>(InputMode.INPUT_RELEASE);
		}
	}

	private void fingerDown(int finger_id, Vector2 pos, bool began, int tap_count) {
		// A finger already bound keeps its area even after leaving its rect; only its position
		// moves.
		if(pressed_areas_.ContainsKey(finger_id)) {
			finger_positions_[finger_id] = pos;
			return;
		}
		if(!began) {
			return;
		}

		// A tap count above 1, e.g. the second tap of a double tap, finds only areas that take
		// DOUBLE_TAP.
		InputArea area = findArea(pos, tap_count > 1 ? InputType.DOUBLE_TAP : InputType.TAP);
		if(area == null) {
			return;
		}

		pressed_areas_[finger_id] = area;
		finger_positions_[finger_id] = pos;
		area.ReportInput<InputMode>(InputMode.INPUT_START);
	}

	private InputArea findArea(Vector2 pos, InputType type) {
		for(int ii = 0; ii < input_areas_.Count; ++ii) {
			if(input_areas_[ii].HandlesInputType(type) && input_areas_[ii].IsInside(pos)) {
				return input_areas_[ii];
			}
		}
		return null;
	}
}
