/*
 * Holds the equipment list as a serializable BaseDB subclass; the setter replaces the whole list,
 * and Databases fills it through BaseDB.Load.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Database
{
    [System.Serializable]
    public class EquipmentsDB : BaseDB
    {
        private List<Equipment> _equipments = new List<Equipment>();

        public List<Equipment> Equipments
        {
            get
            {
                return _equipments;
            }
            set
            {
                _equipments = value;
            }
        }

    }
}
