/*
 * Groups a run of TrackSections under one static section: its own section plus each following
 * section in the parent Track's array up to the next static one. assignSection builds that run
 * into connected_sections_, which every later call reads, so it must run first. The run can then
 * be renumbered within the track, checked for contact with another run, destroyed, or bent to
 * absorb a position error.
 */
using UnityEngine;
using System.Linq;

public class StaticTrackSection : MonoBehaviour {
	TrackSection section_;
	public StaticTrackSection connects_to_;
	public TrackSection[] connected_sections_;
	/// <summary>
	/// Largest world distance between snap points that isConnectedTo still counts as a connection.
	/// </summary>
	public float allowed_connection_error = 0.5f;

	public TrackSection getTrackSection()
	{
		if (section_ == null)
			section_ = gameObject.GetComponent<TrackSection> ();

		return section_;
	}

	public TrackSection getLastSectionConnected()
	{
		if (connected_sections_ == null) {
			return null;
		}
		// The run begins with this object's own section, so after assignSection it holds at least
		// one entry.
		return connected_sections_.Last();
	}

	public int getTrackSectionIndex()
	{
		return getTrackSection ().GetSectionIndex ();
	}

	public int getLastTrackSectionIndex()
	{
		return getLastSectionConnected ().GetSectionIndex ();
	}

	public void assignSection(Track track_)
	{
		int track_section_index = getTrackSectionIndex ();
		int track_section_length = 1;

		// Example: own index 3, sections 4 and 5 not static, 6 static, so the length is 3 and
		// sections 3 to 5 are copied.
		for (int i = track_section_index + 1; i < track_.track_sections_.Length; ++i) 
		{
			if (track_.track_sections_[i].section_is_static_)
				break;
			track_section_length++;
		}

		connected_sections_ = new TrackSection[track_section_length];
		System.Array.Copy(track_.track_sections_, track_section_index, connected_sections_, 0, track_section_length);
	}


	public void shiftSectionIndeciesTo(Track track_, int new_starting_index)
	{
		// Closes the gap behind the run's old end, then opens one at the new start, before the run
		// takes the freed indices.
		track_.shiftDownSectionIndecies(getLastTrackSectionIndex(), connected_sections_.Length);
		track_.shiftUpSectionIndecies (new_starting_index, connected_sections_.Length);

		for (int i = 0; i < connected_sections_.Length; ++i) {
			connected_sections_[i].SetSectionIndex(new_starting_index + i);
		}

		track_.track_sections_ = track_.gameObject.GetComponentsInChildren<TrackSection> ();
	}

	public bool isConnectedTo(StaticTrackSection section)
	{
		// Compares the other run's last section's true snap point with this section's false snap
		// point.
		return Vector3.Distance (section.getLastSectionConnected().getSnapPoint(true).position, getTrackSection().getSnapPoint(false).position) < allowed_connection_error;
	}

	public void removeSection()
	{
		StaticDbg.__LOG ("removeSection" + getTrackSection());
		Track track_ = GetComponentInParent<Track> ();
		for( int i = 0; i < connected_sections_.Length; ++i)
			DestroyImmediate(connected_sections_[i].gameObject);

		// Unity's overloaded comparison reports a destroyed object as null, so this skips a second
		// destroy when the loop already removed this object.
		if (this != null)
			DestroyImmediate (gameObject);

		if (track_ != null)
			track_.track_sections_ = track_.gameObject.GetComponentsInChildren<TrackSection> ();
	}

	/// <summary>
	/// From the second section on, a snap point may move along its forward by up to
	/// allowed_section_error. It keeps the move only if that shrinks the remaining error, and stops
	/// once the error falls below error_threshold.
	/// </summary>
	public void bendTowards(ref Vector3 error_position, ref Vector3 error_target_position, ref Vector3 current_error_, ref Vector3 total_movement, float allowed_section_error, float error_threshold)
	{
		for (int k = 1; k < connected_sections_.Length; ++k) 
		{
			if (current_error_.magnitude < error_threshold) {
				break;
			}

			if( connected_sections_[k].track_section_type_.allowed_error_management_ == false || (connected_sections_[k-1].track_section_type_.allowed_error_management_ == false) )
				continue;

			Transform ss = connected_sections_[k].getSnapPoint(false);
			// Example: error magnitude 2 and allowed 0.5 give an offset of 0.5 along forward.
			Vector3 snap_error = ss.forward * Mathf.Clamp(current_error_.magnitude, 0f, allowed_section_error);

			if (Vector3.Magnitude ((error_target_position) - (error_position - snap_error)) < current_error_.magnitude) {
				connected_sections_[k].setSnapError (ss, snap_error);
				ss.localScale = snap_error;

				error_position = error_position - snap_error;
				current_error_ = error_target_position - error_position;
			}

			// Re-snaps this section and the next so the change carries down the run.
			connected_sections_[k].snapToSection (connected_sections_[k - 1], false, allowed_section_error);
			if (k + 1 < connected_sections_.Length) 
			{
				connected_sections_[k + 1].snapToSection(connected_sections_[k], false, allowed_section_error);
			}

			current_error_ = error_target_position - error_position;
		}
	}


}
