/*
 * Pairs an objective id with an integer status, read and written as two Int32 values in that
 * order.
 */
using UnityEngine;
using System.IO;

public class ObjectiveStatus
{
	public int			id_;
	public int			status_;
	
	public ObjectiveStatus()
	{}
	
	public ObjectiveStatus(int id, int status)
	{
		id_		= id;
		status_ = status;
	}
	
	public void Read(BinaryReader reader)
	{
		id_				= reader.ReadInt32();
		status_			= reader.ReadInt32();
	}
	
	public void Write(BinaryWriter writer)
	{
		writer.Write(id_);
		writer.Write(status_);
	}
}
