/*
 * Trigger pickup: when a SlotVehicle's collider enters, the game mode decides whether it is
 * collected, and an accepted pickup hides itself.
 */
using UnityEngine;

public class Collectible : CustomMonoBehaviour
{
    public CollectibleType collectible_type_;
    public float misc_value_ = 1.0f;

    void OnTriggerEnter(Collider other)
    {
        SlotVehicle vehicle = other.gameObject.GetComponent<SlotVehicle>();
        if (vehicle == null)
        {
            return;
        }

        if (SingletonManager.GameScene.gamemode_.pickCollectible(this, vehicle) == true)
        {
            gameObject.SetActive(false);
        }
    }
}
