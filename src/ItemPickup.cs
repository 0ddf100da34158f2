/*
 * Represents a dropped item in the scene. It ignores collisions with the local player's collider
 * and shows the icon of the item in its Slot, loaded through ItemsDB and Resources.
 */
using Assets.Scripts.Database;
using UnityEngine;

public class ItemPickup : MonoBehaviour
{
    public Slot ItemSlot;

    private void Start()
    {
        GameObject playergo = GameObject.Find(ServerConnection.PlayerName);

        if (playergo)
        {
            Physics.IgnoreCollision(playergo.collider, this.collider);
        }
    }

    private void Update()
    {
    }

    public void SetItemSlot(Slot itemSlot)
    {
        this.ItemSlot = itemSlot;
        this.transform.renderer.material.mainTexture = Resources.Load("Images/ItemsIcon/" + Databases.ItemsDB.GetItemById(this.ItemSlot.ItemID).Icon) as Texture2D;
    }
}
