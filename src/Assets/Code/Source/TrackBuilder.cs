using UnityEngine;
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;

// Builds a track out of its sections: the section types the editor offers, new sections, the automatic
// completion of an open track and the saved track (persistentDataPath/tracks/<name>.track).
// A saved track is one line with the start section's position and rotation ("x;y;z;rx;ry;rz"), then one line
// per section in track order: "<section type name>;<1 if flipped, else 0>". The rest is snapped together.
public class TrackBuilder : MonoBehaviour
{
	public Track build_track_;
	public TrackSectionDesc[] section_types_;

	public TrackTag lane_split_tag_;
	public TrackTag filter_tag_;

	// autocomplete: how close the ends must come (as Track.IsClosed) and how far it searches
	private float close_distance_ = 0.5f;
	private float close_angle_ = 5.0f;
	private int max_search_steps_ = 5000;
	private int max_autocomplete_sections_ = 40;

	// one section type, flipped or not, measured at the origin
	private class AutoCompleteMove
	{
		public TrackSectionDesc desc_;
		public bool flipped_;
		public Vector3 back_position_;
		public Vector3 back_forward_;
		public float back_yaw_;
		public Vector3 front_position_;
		public float front_yaw_;
		public float length_;
	}

	// the open end of the track after a sequence of moves
	private class AutoCompleteStep
	{
		public AutoCompleteMove move_;
		public AutoCompleteStep prev_;
		public Vector3 position_;
		public float yaw_;
		public float snap_error_;
		public float length_;
		public int count_;
	}

	private List<AutoCompleteMove> autocomplete_moves_;

	public TrackSectionDesc GetSectionType(string section_name)
	{
		for (int a=0; a<section_types_.Length; a++)
		{
			if (section_types_[a] != null && section_types_[a].name == section_name)
				return section_types_[a];
		}
		return null;
	}

	// the section types that can follow the selected section (the start sections for an empty track)
	public List<string> GetModuleNames(TrackSection selected_section)
	{
		bool start = selected_section == null;

		List<string> names = new List<string>();
		for (int a=0; a<section_types_.Length; a++)
		{
			TrackSectionDesc desc = section_types_[a];
			if (desc == null || desc.exclude_from_editor_list_ || desc.is_start_section_ != start)
				continue;
			if (!start && filter_tag_ != null && !hasTag(desc, filter_tag_))
				continue;

			names.Add(desc.name);
		}
		return names;
	}

	// a new section of the named type; with_placement for the editor (selection and placement blocking)
	public TrackSection createTrackSection(string section_name, bool with_placement)
	{
		TrackSectionDesc desc = GetSectionType(section_name);
		if (desc == null || desc.section_prefab_ == null)
		{
			Debug.LogError("unknown track section type " + section_name);
			return null;
		}

		GameObject obj = Instantiate(desc.section_prefab_) as GameObject;
		TrackSection section = obj.GetComponent<TrackSection>();
		if (section == null)
		{
			Debug.LogError("track section type " + section_name + " has no TrackSection");
			DestroyImmediate(obj);
			return null;
		}
		section.track_section_type_ = desc;

		if (with_placement)
		{
			SectionPlacement placement = obj.AddComponent<SectionPlacement>();
			placement.init();
		}
		return section;
	}

	public bool AutoCompleteIsPossible()
	{
		return findCompletion() != null;
	}

	// closes the track with the sections found from its open end back to its start
	public void AutoCompleteTrack()
	{
		List<AutoCompleteMove> completion = findCompletion();
		if (completion == null)
			return;

		TrackSection first, last;
		getTrackEnds(out first, out last);

		// after the last section, as the editor adds them (sub sections stay behind)
		int index = last.GetSectionIndex();
		for (int a=0; a<completion.Count; a++)
		{
			TrackSection section = createTrackSection(completion[a].desc_.name, true);
			section.section_is_flipped_ = completion[a].flipped_;
			section.transform.parent = build_track_.transform;
			build_track_.shiftUpSectionIndecies(index+1);
			section.SetSectionIndex(++index);
		}

		build_track_.snapAllChildren();
	}

	public void SerializeTrack(string trackname)
	{
		TrackSection[] sections = build_track_.GetComponentsInChildren<TrackSection>();
		Array.Sort(sections, (a, b) => a.GetSectionIndex().CompareTo(b.GetSectionIndex()));

		List<string> lines = new List<string>();
		for (int a=0; a<sections.Length; a++)
		{
			// sub sections come with the section they belong to
			if (isSubSection(sections[a]))
				continue;

			if (lines.Count == 0)
			{
				Vector3 pos = sections[a].transform.position;
				Vector3 rot = sections[a].transform.eulerAngles;
				lines.Add(toString(pos.x) + ";" + toString(pos.y) + ";" + toString(pos.z) + ";" +
					toString(rot.x) + ";" + toString(rot.y) + ";" + toString(rot.z));
			}
			lines.Add(sections[a].getSectionType().name + ";" + (sections[a].section_is_flipped_ ? 1 : 0));
		}

		File.WriteAllLines(getTrackPath(trackname), lines.ToArray());
	}

	public void DeserializeTrack(string trackname)
	{
		string path = getTrackPath(trackname);
		if (!File.Exists(path))
		{
			Debug.LogError("track " + trackname + " not found");
			return;
		}

		string[] lines = File.ReadAllLines(path);
		if (lines.Length < 2)
		{
			Debug.LogError("track " + trackname + " has no sections");
			return;
		}

		string[] start = lines[0].Split(';');
		Vector3 start_pos = new Vector3(toFloat(start[0]), toFloat(start[1]), toFloat(start[2]));
		Vector3 start_rot = new Vector3(toFloat(start[3]), toFloat(start[4]), toFloat(start[5]));

		List<TrackSection> sections = new List<TrackSection>();
		for (int a=1; a<lines.Length; a++)
		{
			if (lines[a].Trim().Length == 0)
				continue;

			string[] values = lines[a].Split(';');
			TrackSection section = createTrackSection(values[0], false);
			if (section == null)
				continue;

			if (sections.Count == 0)
			{
				section.transform.position = start_pos;
				section.transform.eulerAngles = start_rot;
			}
			section.section_is_flipped_ = values.Length > 1 && values[1].Trim() == "1";
			// the next free index, as assignSubSection counts it
			section.SetSectionIndex(build_track_.transform.childCount);
			section.transform.parent = build_track_.transform;
			sections.Add(section);
		}

		// sub sections behind the track sections, where the editor keeps them
		for (int a=0; a<sections.Count; a++)
		{
			sections[a].createSubSection();
		}

		build_track_.snapAllChildren();
		// in track order, as a track's scene holds them for the race
		build_track_.setTrackSections(build_track_.GetComponentsInChildren<TrackSection>());
	}

	private string getTrackPath(string trackname)
	{
		return Application.persistentDataPath + "/tracks/" + trackname + ".track";
	}

	private static string toString(float value)
	{
		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	private static float toFloat(string value)
	{
		return float.Parse(value, CultureInfo.InvariantCulture);
	}

	// made by TrackSection.assignSubSection
	private static bool isSubSection(TrackSection section)
	{
		return section.section_is_static_ && section.sub_section_ != null;
	}

	private static bool hasTag(TrackSectionDesc desc, TrackTag tag)
	{
		return tag != null && desc.type_tags_ != null && Utils.arrayContains(desc.type_tags_, tag);
	}

	// first and last section by index: the open ends of the track
	private bool getTrackEnds(out TrackSection first, out TrackSection last)
	{
		first = null;
		last = null;
		TrackSection[] sections = build_track_.GetComponentsInChildren<TrackSection>();
		for (int a=0; a<sections.Length; a++)
		{
			if (isSubSection(sections[a]))
				continue;
			if (first == null || sections[a].GetSectionIndex() < first.GetSectionIndex())
				first = sections[a];
			if (last == null || sections[a].GetSectionIndex() > last.GetSectionIndex())
				last = sections[a];
		}
		return first != null;
	}

	// the section types that can close a track: no start, lane split or sub sectioned types
	private List<AutoCompleteMove> getAutoCompleteMoves()
	{
		if (autocomplete_moves_ != null)
			return autocomplete_moves_;

		autocomplete_moves_ = new List<AutoCompleteMove>();
		for (int a=0; a<section_types_.Length; a++)
		{
			TrackSectionDesc desc = section_types_[a];
			if (desc == null || desc.section_prefab_ == null || desc.is_start_section_ || desc.exclude_from_editor_list_ ||
				desc.sub_section_desc_ != null || hasTag(desc, lane_split_tag_))
				continue;

			addAutoCompleteMove(desc, false);
			if (desc.section_is_flippable_)
				addAutoCompleteMove(desc, true);
		}
		return autocomplete_moves_;
	}

	private void addAutoCompleteMove(TrackSectionDesc desc, bool flipped)
	{
		GameObject probe = Instantiate(desc.section_prefab_) as GameObject;
		probe.transform.position = Vector3.zero;
		probe.transform.rotation = Quaternion.identity;

		TrackSection section = probe.GetComponent<TrackSection>();
		if (section != null && section.snap_points_ != null && section.snap_points_.Length > 1)
		{
			section.track_section_type_ = desc;
			section.section_is_flipped_ = flipped;

			Transform back = section.getSnapPoint(false);
			Transform front = section.getSnapPoint(true);

			AutoCompleteMove move = new AutoCompleteMove();
			move.desc_ = desc;
			move.flipped_ = flipped;
			move.back_position_ = back.position;
			move.back_forward_ = back.forward;
			move.back_yaw_ = back.eulerAngles.y;
			move.front_position_ = front.position;
			move.front_yaw_ = front.eulerAngles.y;
			move.length_ = (front.position - back.position).magnitude;
			if (move.length_ > 0.01f)
				autocomplete_moves_.Add(move);
		}
		DestroyImmediate(probe);
	}

	// the open end after placing a move there, as TrackSection.snapToSection places it
	private AutoCompleteStep placeMove(AutoCompleteStep step, AutoCompleteMove move)
	{
		float forward_angle = move.back_yaw_ > 180 ? move.back_yaw_ - 180 : move.back_yaw_ + 180;
		float rotation = step.yaw_ - forward_angle;
		Quaternion rot = Quaternion.Euler(0, rotation, 0);

		Vector3 root = step.position_ - (rot * move.back_position_ - rot * move.back_forward_ * step.snap_error_);

		AutoCompleteStep next = new AutoCompleteStep();
		next.move_ = move;
		next.prev_ = step;
		next.position_ = root + rot * move.front_position_;
		next.yaw_ = ((move.front_yaw_ + rotation) % 360.0f + 360.0f) % 360.0f;
		next.snap_error_ = move.desc_.allowed_error_management_ ? build_track_.getSnappingError() : 0;
		next.length_ = step.length_ + move.length_;
		next.count_ = step.count_ + 1;
		return next;
	}

	// weighted A* search from the open end to the start's back snap point, facing it
	private List<AutoCompleteMove> findCompletion()
	{
		TrackSection first, last;
		if (build_track_ == null || !getTrackEnds(out first, out last) || build_track_.IsClosed())
			return null;
		if (hasTag(last.getSectionType(), lane_split_tag_))
			return null;

		List<AutoCompleteMove> moves = getAutoCompleteMoves();
		if (moves.Count == 0)
			return null;

		Transform start_snap = first.getSnapPoint(false);
		Vector3 goal = start_snap.position;
		float goal_yaw = start_snap.eulerAngles.y + 180.0f;

		Transform end_snap = last.getSnapPoint(true);
		AutoCompleteStep root = new AutoCompleteStep();
		root.position_ = end_snap.position;
		root.yaw_ = end_snap.eulerAngles.y;
		root.snap_error_ = last.getSectionType().allowed_error_management_ ? build_track_.getSnappingError() : 0;

		float cell = close_distance_ * 0.5f;
		HashSet<string> visited = new HashSet<string>();
		PriorityQueue<AutoCompleteStep, float> open = new PriorityQueue<AutoCompleteStep, float>();
		open.Enqueue(root, (root.position_ - goal).magnitude);

		for (int steps=0; steps<max_search_steps_ && open.Count > 0; steps++)
		{
			AutoCompleteStep step = open.Dequeue();
			if (step.count_ >= max_autocomplete_sections_)
				continue;

			for (int m=0; m<moves.Count; m++)
			{
				AutoCompleteStep next = placeMove(step, moves[m]);
				float distance = (next.position_ - goal).magnitude;

				if (distance < close_distance_ && Mathf.Abs(Mathf.DeltaAngle(next.yaw_, goal_yaw)) < close_angle_)
				{
					List<AutoCompleteMove> completion = new List<AutoCompleteMove>();
					for (AutoCompleteStep s = next; s.move_ != null; s = s.prev_)
						completion.Insert(0, s.move_);
					return completion;
				}

				string key = Mathf.RoundToInt(next.position_.x / cell) + ":" + Mathf.RoundToInt(next.position_.y / cell) + ":" +
					Mathf.RoundToInt(next.position_.z / cell) + ":" + Mathf.RoundToInt(next.yaw_ / close_angle_) % Mathf.RoundToInt(360.0f / close_angle_);
				if (!visited.Add(key))
					continue;

				open.Enqueue(next, next.length_ + 2.0f * distance);
			}
		}
		return null;
	}
}
