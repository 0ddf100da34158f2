/*
 * Serializable weapon definition. PlayerInventory finds it by ItemID, loads PrefabName from
 * Resources under Prefab/Weapons and hands this record to the weapon's ArmBase.
 */
using System;

namespace Assets.Scripts.Database
{
    [Serializable]
    public struct Weapon
    {
        public int ID;
        public string Name;
        public string PrefabName;
        public int ItemID;
        public bool Automatique;
        public bool Melee;
        public float FireTime;
        public float Range;
        public float Damage;
        public int MagazineSize;
        public float Recoil;
        public float RateOfFire;
        public float ReloadTime;
        public int AmmoItemId;
        public float AimSpeedRacio;
        public float AimFieldOfView;
        public bool CanAim;
    }
}
