/*
 * Plain serializable records for item definitions and inventory slots. PlayerInventory looks items
 * up by ID and reads each slot's ItemID and Stack by array index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Database
{
    [Serializable]
    public enum ItemType : byte { None = 0, Food, Water, AidKit, Weapon, Ammo, WorldObject, Equipment, Component };

    [Serializable]
    public struct Item
    {
        public int ID;
        public string Name;
        public ItemType ItemType;
        public string Description;
        public string Icon;
        public short StackMax;
        public int BuyPrice;
        public int SellPrice;
        public float UseTime;
        public float Cooldown;
        public bool CanDrop;
        public int DestroyTimeWhenDrop;

        /// <summary>
        /// Not public, so Unity's serializer skips it. It is filled at runtime and read as the slot
        /// icon.
        /// </summary>
        internal Texture2D Texture;
    }

    [Serializable]
    public struct Slot
    {
        /// <summary>
        /// Values below 1 mark an empty slot. A default Slot, as written when an item is dropped,
        /// has 0.
        /// </summary>
        public int ItemID;
        public short Stack;
        public int Option1;
        public int Option2;
        public int Option3;
    }
}
