/*
 * Delegate signatures for object events: the object alone, with old and new float or int values,
 * or with a single id.
 */
using UnityEngine;

namespace Assets.Scripts.Events.GameObjectsNetwork
{
    public delegate void GameObjectEventHandler(GameObject gameObject);

    public delegate void GameObjectValueChangeEventHandler(GameObject gameObject, float oldValue, float newValue);

    public delegate void GameObjectMoneyChangeEventHandler(GameObject gameObject, int oldMoney, int newMoney);

    public delegate void GameObjectIdChangeEventHandler(GameObject gameObject, int id);
}
