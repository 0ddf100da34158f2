/*
 * Holds the item list as a serializable BaseDB subclass and looks items up by ID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Assets.Scripts.Database
{
    [System.Serializable]
    public class ItemsDB : BaseDB
    {
        private List<Item> _items = new List<Item>();

        public List<Item> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
            }
        }

        /// <summary>
        /// Linear scan returning the first item whose ID matches, so later duplicates are
        /// unreachable; no match gives default(Item).
        /// </summary>
        public Item GetItemById(int id)
        {
            for(int index = 0; index <= _items.Count - 1; index++)
            {
                if(_items[index].ID == id)
                {
                    return _items[index];
                }
            }

            return default(Item);
        }
    }
}
