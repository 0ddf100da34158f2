/*
 * Unity component that holds a player's health, hunger, thirst, money and equipped item id; Start
 * sets the stats to zero and the item id to -1.
 */
using UnityEngine;

public class PlayerInfo : MonoBehaviour
{
    public float Health { get; set; }

    public float Hunger { get; set; }

    public float Thirst { get; set; }

    public int Money { get; set; }

    public int EquipedItemId { get; set; }
	
    void Start()
	{
		Health = 0f;
	    Hunger = 0f;
	    Thirst = 0f;
	    Money = 0;
        EquipedItemId = -1;
	}
	
    void Update()
	{
		
	}
}
