/*
 * Holds the weapon catalogue and finds a weapon by item ID. The search walks the list on each
 * call, as no index is kept, and with duplicate item IDs only the earliest entry can be found.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Database
{
    [System.Serializable]
    public class WeaponsDB : BaseDB
    {
        private List<Weapon> _weapons = new List<Weapon>();

        public List<Weapon> Weapons
        {
            get
            {
                return _weapons;
            }
            set
            {
                _weapons = value;
            }
        }

        /// <summary>
        /// Scans in order and returns the first match, else default(Weapon).
        /// </summary>
        public Weapon GetWeaponByItemId(int id)
        {
            // With an empty list the bound is -1, so the loop never runs.
            for (int index = 0; index <= _weapons.Count - 1; index++)
            {
                if (_weapons[index].ItemID == id)
                {
                    return _weapons[index];
                }
            }

            return default(Weapon);
        }
    }
}
