/*
 * Serializable definition of a placeable object, found by ItemID. PlayerInventory loads PrefabName
 * under Prefab/WorldObjects, uses Foundation to pick snapping rules and sends ID on placement.
 */
using System;

namespace Assets.Scripts.Database
{
    [Serializable]
    public struct WorldObject
    {
        public int ID;
        public int ItemID;
        public float Health;
        public bool CanDestroyWithMeleeArms;
        public bool CanDestroyWithGun;
        public bool CanDestroyWithExplosion;
        public int AutoDestroyTime;
        public float HealthLostByHour;
        public bool Foundation;
        public string PrefabName;
    }
}
