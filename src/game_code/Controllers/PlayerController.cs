using UnityEngine;

// base of the controllers that drive a player's vehicle: the human's input or the AI
public class PlayerController : MonoBehaviour
{
    public Player player_;

    public void setObservedPlayer(Player player)
    {
        player_ = player;
        OnSetPlayer(player);
    }

    // called once the controller got its player
    public virtual void OnSetPlayer(Player player)
    {
    }

    public virtual void Update()
    {
    }
}
