/*
 * Creates the race's player objects as children of this object and keeps their GameObjects and
 * Player components in two parallel arrays of the same length, then answers lookups by quadrant or
 * vehicle. Players are numbered humans first, then AI, then ghosts, and index 0 gets the save
 * game's name and picture.
 */
using UnityEngine;

/// <summary>
/// Supplies the players to the GameMode
/// </summary>
public class PlayerManager : MonoBehaviour
{
	public GameObject[] players_;
	public Player[] players_script_;
	
	void Awake()
	{
		SingletonManager.setPlayerManager(this);
	}
	
	// Use this for initialization
	public void CreatePlayers(int num_human, int num_ai, int num_ghosts)
	{
		// setup data structure
		int num_players = num_human + num_ai + num_ghosts;
		players_ = new GameObject[num_players];
		players_script_ = new Player[num_players];
		
		// init and create all players
		for (int i = 0; i < num_players; ++i)
		{
			// With 1 human, 3 AI and 1 ghost, index 0 is human, indices 1 to 3 are AI and index 4
			// is a ghost.
			Player.PlayerTypes ptype = (i < num_human) ? Player.PlayerTypes.HUMAN :
									   (i < num_human + num_ai) ? Player.PlayerTypes.AI : Player.PlayerTypes.GHOST;
			
			string player_name = (i == 0) ? SingletonManager.SaveGame.Username : "Player" + i;
			
			players_[i] = Utils.addChildWithComponent<Player>(player_name, transform);
			
			players_script_[i] = players_[i].GetComponent<Player>();
			
			players_script_[i].Init(i, ptype);
			
			if (i == 0)
			{
				players_script_[i].PlayerPicture = SingletonManager.SaveGame.FacebookID;
			}
		}		
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	public void removeAllPlayer()
	{
		for(uint i = 0; i < players_.Length; ++i)
		{
			if(players_[i])
				Destroy(players_[i]);
		}
		
		// After removal both arrays are null, and GetNumPlayers then reports 0.
		players_ = null;
		players_script_ = null;
	}
	
	public Player getMainPlayer()
	{
		// The main player is the one in quadrant 0, which is not necessarily index 0.
		for (int i = 0; i < players_script_.Length; ++i)
		{
			if (players_script_[i].quadrant_ == 0)
				return players_script_[i];
		}
		
		return null;
	}
	
	public Player[] getPlayers()
	{
		return players_script_;
	}
	
	public int GetNumPlayers()
	{
		return (players_ != null) ? players_.Length : 0;
	}
	
	public Player getPlayerByQuadrant(int quadrant)
	{
		for(uint i = 0; i < players_script_.Length; ++i)
		{
			if(players_script_[i] && players_script_[i].Quadrant == quadrant)
				return players_script_[i];
		}
		
		return null;
	}
	
	public Player getPlayerByVehicle(SlotVehicle vehicle)
	{
		// The loop is bounded by players_ but indexes players_script_, and CreatePlayers gives
		// both arrays the same length.
		for(uint i = 0; i < players_.Length; ++i)
		{
			if(players_script_[i] && players_script_[i].vehicle_ == vehicle)
				return players_script_[i];
		}
		
		return null;
	}	
}
