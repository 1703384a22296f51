/*
 * Integer counters by stat name; a name never set reads as 0. Write stores the count and then
 * name/value pairs, and Read expects exactly that layout.
 */
using System.IO;
using System.Collections.Generic;

// counters of the player's deeds by stat name. used to track the objectives and challenges.
public class PlayerStats
{
	private Dictionary<string, int> values_ = new Dictionary<string, int>();

	public int GetValue(string statname){
		int value;
		if (statname != null && values_.TryGetValue(statname, out value)){
			return value;
		}
		return 0;
	}

	public void SetValue(string statname, int value){
		values_[statname] = value;
	}

	public void AddValue(string statname, int amount){
		// A missing stat starts from 0: AddValue("x", 3) on empty stats gives 3.
		values_[statname] = GetValue(statname) + amount;
	}

	public void Clear(){
		values_.Clear();
	}

	public void Read(BinaryReader reader){
		// Read replaces all values; a name that appears twice in the stream keeps its last value.
		values_.Clear();
		int cnt = reader.ReadInt32();
		for(int i=0; i<cnt; i++){
			string statname = reader.ReadString();
			values_[statname] = reader.ReadInt32();
		}
	}

	public void Write(BinaryWriter writer){
		writer.Write(values_.Count);
		foreach(KeyValuePair<string, int> stat in values_){
			writer.Write(stat.Key);
			writer.Write(stat.Value);
		}
	}
}
