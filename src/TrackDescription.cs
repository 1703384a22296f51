/*
 * Holds one track's id, names, type, per-slot target times and allowed vehicle ids; UpdateFromCSV
 * fills the first three and the times from a CSV row.
 */
using UnityEngine;

public class TrackDescription : ScriptableObject
{
	public enum TrackType
	{
		SHIPPED_TRACK = 0,
		LOCALUSER_TRACK = 1,
		ONLINEUSER_TRACK = 2,
	}

	public int trackid_; // UID

	public string displayname_ = "";
	public string scenename_ = "";

	public TrackDescription.TrackType type_; // ie: custom track, default track

	public float[] targettimes_;
	
	public int[] allowed_vehicles_;

	public float GetTargetTime(int num){
		// A missing table or an index past the end yields 0.
		if(targettimes_ == null || num >= targettimes_.Length)
			return 0.0f;
		return targettimes_[num];
	}
	
	public void UpdateFromCSV( string[] values )
	{
		trackid_ = System.Convert.ToInt32( values[0] );
		displayname_ = values[1];
		scenename_ = values[2];

		// Columns after id, display name and scene name are target times; an existing longer array
		// keeps its extra entries.
		int num_target_times = values.Length - 3;
		if(targettimes_ == null)
			targettimes_ = new float[ num_target_times ];

		if(targettimes_.Length < num_target_times)
			System.Array.Resize( ref targettimes_, num_target_times );

		string[] str_arr;
		for( int i = 0 ; i < num_target_times ; i++ )
		{
			// The part after a comma is a fraction: "12,345" gives 12 + 345 / 10^3 = 12.345.
			str_arr = values[3 + i].Split(new char[]{','});
			targettimes_[i] = System.Convert.ToSingle(str_arr[0]);
			if(str_arr.Length > 1)
				targettimes_[i] += System.Convert.ToSingle(str_arr[1]) / Mathf.Pow(10, str_arr[1].Length);
		}
	}
	
	public bool SupportsVehicle(int vehicle_id)
	{
		// Without a list, no vehicle is allowed.
		if(allowed_vehicles_ == null)
			return false;
			
		for(int i = 0; i < allowed_vehicles_.Length; i++)
		{
			if(allowed_vehicles_[i] == vehicle_id)
				return true;
		}
		return false;
	}
}
