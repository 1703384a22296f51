/*
 * Keeps a win and loss tally against one player id. It is serialized as the id string followed by
 * the two counts.
 */
using System.IO;

public class PlayerChallenge
{
	public string player_id_;
	public int wins_;
	public int losses_;
	
	/// <summary>
	/// There is no parameterless constructor, so Read fills an instance that was already built with
	/// some id.
	/// </summary>
	public PlayerChallenge(string player_id)
	{
		player_id_ 	= player_id;
		wins_ 		= 0;
		losses_ 	= 0;
	}
	
	public void Read(BinaryReader reader)
	{
		player_id_ 			= reader.ReadString();
		wins_				= reader.ReadInt32();
		losses_				= reader.ReadInt32();
	}
	
	public void Write(BinaryWriter writer)
	{
		writer.Write(player_id_);
		writer.Write(wins_);
		writer.Write(losses_);
	}
};
