/*
 * Records one purchased object with its sub-id, its delivery time in days and its local purchase
 * time. It is stored as four fixed binary fields in that order.
 */
using System;
using System.IO;

// helper for storing information about deliveries per active user
public class DeliveryDesc
{
	public DateTime time_of_purchase_;
	public int object_id_;
	public int subid_;
	public int deliverytime_;	//days
	
	public DeliveryDesc(){}
	
	public DeliveryDesc(int object_id, int sub_id, int deliverytime)
	{
		object_id_ = object_id;
		subid_ = sub_id;
		deliverytime_ = deliverytime;
		// Local time from DateTime.Now. It is saved as ticks and read back with
		// DateTimeKind.Unspecified.
		time_of_purchase_ = System.DateTime.Now;
	}
	
	public void Read(BinaryReader reader)
	{
		object_id_ = reader.ReadInt32();
		subid_ = reader.ReadInt32();
		deliverytime_ = reader.ReadInt32();
		time_of_purchase_ = new DateTime(reader.ReadInt64());
	}
	
	public void Write(BinaryWriter writer)
	{
		writer.Write(object_id_);
		writer.Write(subid_);
		writer.Write(deliverytime_);
		writer.Write(time_of_purchase_.Ticks);
	}
};
