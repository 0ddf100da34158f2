/*
 * Holds the world-object catalogue and finds an entry either by its own ID or by its ItemID. Each
 * lookup is a separate linear scan of the same list, so one number can match different entries
 * depending on the method, and among duplicates only the earliest is found.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Database
{
    [System.Serializable]
    public class WorldObjectsDB : BaseDB
    {
        private List<WorldObject> _worldObjects = new List<WorldObject>();

        public List<WorldObject> WorldObjects
        {
            get
            {
                return _worldObjects;
            }
            set
            {
                _worldObjects = value;
            }
        }

        /// <summary>
        /// Scans in order and returns the first match, else default(WorldObject).
        /// </summary>
        public WorldObject GetWorldObjectById(int id)
        {
            // An empty list gives a bound of -1, so the loop is skipped and the default is
            // returned.
            for (int index = 0; index <= _worldObjects.Count - 1; index++)
            {
                if (_worldObjects[index].ID == id)
                {
                    return _worldObjects[index];
                }
            }

            return default(WorldObject);
        }

        /// <summary>
        /// Scans in order and returns the first match, else default(WorldObject).
        /// </summary>
        public WorldObject GetWorldObjectByItemId(int id)
        {
            for (int index = 0; index <= _worldObjects.Count - 1; index++)
            {
                if (_worldObjects[index].ItemID == id)
                {
                    return _worldObjects[index];
                }
            }

            return default(WorldObject);
        }
    }
}
