using System;
using UnityEngine;
/// <summary>
/// Header for saved ghost data. New instances start at version 1 with an empty picture id.
/// </summary>
public class GhostDescription
{
	public GhostDescription()
	{
		version_ = 1;
		picture_id_ = String.Empty;
	}
	// add new vars to the bottom please. .any missing vars in save games will be null
	public static int CURRENT_VERSION = 2; 
	public int version_;
	
	/// Header stuff in the order it's saved in
	public int currentrank_;
	public int ghostvehicle_;
	public int performance_index_;
	public float targetscore_;
	public string ghostname_;
	public string picture_id_;// file link for serialized  pic
	
	public GhostSample[] ghostdata_;
}
