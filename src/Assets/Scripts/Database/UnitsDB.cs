/*
 * A catalogue of Unit entries: the list starts empty, and the setter replaces it whole, null
 * included.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Database
{
    [System.Serializable]
    public class UnitsDB : BaseDB
    {
        private List<Unit> _units = new List<Unit>();

        public List<Unit> Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
            }
        }
    }
}
