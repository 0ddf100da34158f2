/*
 * Static events about game objects, each raised only through its same-named method, which calls
 * the subscribers or does nothing when there are none. Handlers run on the raising thread in
 * subscription order, and an exception in one skips the rest and reaches the raiser. Being static,
 * a subscription stays until it is removed, even after its subscriber is gone.
 */
using Assets.Scripts.Events.GameObjectsNetwork;
using UnityEngine;

namespace Assets.Scripts.Events
{
    public static class GameObjectsNetworkEvents
    {
        public static event GameObjectEventHandler OnGameObjectAdded;
        public static event GameObjectEventHandler OnGameObjectRemoved;
        /// <summary>
        /// Health, hunger and thirst changes share one shape: the object, then its old value, then
        /// its new one.
        /// </summary>
        public static event GameObjectValueChangeEventHandler OnGameObjectHealthChange;
        public static event GameObjectValueChangeEventHandler OnGameObjectHungerPercentChange;
        public static event GameObjectValueChangeEventHandler OnGameObjectThirstPercentChange;
        /// <summary>
        /// Money uses whole numbers, old value first, then new.
        /// </summary>
        public static event GameObjectMoneyChangeEventHandler OnGameObjectMoneyChange;
        /// <summary>
        /// Item and slot changes carry only the new id, not the previous one.
        /// </summary>
        public static event GameObjectIdChangeEventHandler OnGameObjectEquipedItemIdChange;
        public static event GameObjectIdChangeEventHandler OnGameObjectEquipedSlotIdChange;

        public static void GameObjectAdded(GameObject gameObject)
        {
            if (OnGameObjectAdded != null)
                OnGameObjectAdded(gameObject);
        }

        public static void GameObjectRemoved(GameObject gameObject)
        {
            if (OnGameObjectRemoved != null)
                OnGameObjectRemoved(gameObject);
        }

        public static void GameObjectHealthChange(GameObject gameObject, float oldHealth, float newHealth)
        {
            if (OnGameObjectHealthChange != null)
                OnGameObjectHealthChange(gameObject, oldHealth, newHealth);
        }

        public static void GameObjectHungerPercentChange(GameObject gameObject, float oldHunger, float newHunger)
        {
            if (OnGameObjectHungerPercentChange != null)
                OnGameObjectHungerPercentChange(gameObject, oldHunger, newHunger);
        }

        public static void GameObjectThirstPercentChange(GameObject gameObject, float oldThirst, float newThirst)
        {
            if (OnGameObjectThirstPercentChange != null)
                OnGameObjectThirstPercentChange(gameObject, oldThirst, newThirst);
        }

        public static void GameObjectMoneyChange(GameObject gameObject, int oldMoney, int newMoney)
        {
            if (OnGameObjectMoneyChange != null)
                OnGameObjectMoneyChange(gameObject, oldMoney, newMoney);
        }

        public static void GameObjectEquipedItemIdChange(GameObject gameObject, int itemId)
        {
            if (OnGameObjectEquipedItemIdChange != null)
                OnGameObjectEquipedItemIdChange(gameObject, itemId);
        }

        public static void GameObjectEquipedSlotIdChange(GameObject gameObject, int slotId)
        {
            if (OnGameObjectEquipedSlotIdChange != null)
                OnGameObjectEquipedSlotIdChange(gameObject, slotId);
        }
    }
}
