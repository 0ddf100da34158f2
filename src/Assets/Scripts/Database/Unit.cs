/*
 * Serializable data record for a unit type: its prefab, hostility, health, detection radius and
 * the item IDs it sells.
 */
using System;

namespace Assets.Scripts.Database
{
    [Serializable]
    public struct Unit
    {
        public string Name;
        public string PrefabName;
        public bool IsHostile;
        public bool IsInvincible;
        public float Scale;
        public float DetectPlayerRadius;
        public float HealthMax;
        public int[] SellItemsId;
        public bool CanBuy;
        public bool CanRepair;
    }
}
