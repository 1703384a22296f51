/*
 * Keeps one PlayerController per Player as child objects. It registers itself as the singleton's
 * controller manager on Awake, passes OnGameSceneUpdate on to each controller's Update, and
 * creates controllers on demand.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerManager : MonoBehaviour
{
    public List<PlayerController> controllers_ = new List<PlayerController>();

    void Awake()
    {
        SingletonManager.setControllerManager(this);
    }

    void OnGameSceneUpdate()
    {
        foreach(var c in controllers_)
        {
            if( c != null)
                c.Update();
        }
    }

    public void registerController(PlayerController controller)
    {
        controllers_.Add(controller);
    }
    /// <summary>
    /// Returns the existing controller for this player rather than creating a second one. Otherwise
    /// it adds a T on a new child object.
    /// </summary>
    public PlayerController registerController<T>(Player player) where T : PlayerController
    {
        foreach(var p in controllers_)
        {
            if(p.player_ == player)
            {
                return p;
            }
        }
        GameObject obj = new GameObject(player.name + "_Controller");
        obj.transform.parent = this.transform;
        PlayerController pc = obj.AddComponent(typeof(T)) as PlayerController;
        pc.setObservedPlayer(player);
        controllers_.Add(pc);
        return pc;
    }
    public void unregisterController(Player player)
    {
        foreach (var c in controllers_)
        {
            if (c.player_ == player)
            {
                GameObject.Destroy(c.gameObject);
                controllers_.Remove(c);
                // Returning right after Remove stops the foreach from continuing over the changed
                // list.
                return;
            }
        }
    }

    public void unregisterAllControllers()
    {
        foreach (var c in controllers_)
        {
            GameObject.Destroy(c.gameObject);
        }
        // Destroy takes effect at the end of the frame, but the list is emptied now.
        controllers_.Clear();
    }

    public PlayerController getController(Player player)
    {
        foreach (var c in controllers_)
        {
            if(c.player_ == player)
            {
                return c;
            }
        }
        return null;
    }
}
