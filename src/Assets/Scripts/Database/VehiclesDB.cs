/*
 * A catalogue of Vehicle entries in a list that starts empty; setting Vehicles swaps in the given
 * list itself, not a copy.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Database
{
    [System.Serializable]
    public class VehiclesDB : BaseDB
    {
        private List<Vehicle> _vehicles = new List<Vehicle>();

        public List<Vehicle> Vehicles
        {
            get
            {
                return _vehicles;
            }
            set
            {
                _vehicles = value;
            }
        }
    }
}
