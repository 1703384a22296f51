/*
 * Serializable record of an event's type, subtype, name, picture, progress and star requirement.
 */
using UnityEngine;

[System.Serializable]
public class EventTypeDescription
{
	public EventTypes event_type_;
	public EventTypes event_subtype_;
	public string name_;
	public string pic_;
	public int progress_;
	public int star_req_;
}
