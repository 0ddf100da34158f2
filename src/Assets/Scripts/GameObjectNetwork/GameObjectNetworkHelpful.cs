/*
 * Applies changes to a given GameObject: motor input, a child's rotation, weapon messages, player
 * stats and the equipped weapon model, plus name-addressed SendMessage and BroadcastMessage calls.
 * Almost every public method wraps its work in a Task passed to TaskExecutorScript.ScheduleTask.
 * The object's null check, the component lookup and the change therefore happen when that task
 * runs, not at call time. RemoveAllChildren and GetGameObjectChildren run immediately, and the
 * tasks also use them. Stat setters read the old value from PlayerInfo and report old and new
 * through GameObjectsNetworkEvents. Each task stops silently when the object or a component it
 * needs is missing.
 */
using UnityEngine;
using Assets.Scripts.Events;
using Assets.Scripts.Player;

namespace Assets.Scripts.GameObjectNetwork
{
    public class GameObjectNetworkHelpful : MonoBehaviour
    {
        public static void ChangeGameObjectDirection(GameObject o, Vector3 directionVector)
        {
            // The closure captures o and directionVector. The null test inside the task uses
            // Unity's overloaded equality, so an object destroyed before the task runs is also
            // skipped.
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                CharacterMotor motor = o.GetComponent<CharacterMotor>();
                if (motor == null)
                {
                    return;
                }
                // The vector is stored in the motor exactly as given, with no normalising here.
                // Jump and Walk below follow the same lookup pattern for inputJump and inputWalk.
                motor.inputMoveDirection = directionVector;
            }));
        }

        public static void ChangeGameObjectChildrenRotation(GameObject o, string childrenName, Vector3 rotationVector)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                // The lookup searches anywhere below o, not just direct children, and the first
                // name match wins. A missing child leaves nothing changed.
                GameObject children = GetGameObjectChildren(o, childrenName);
                if (children)
                {
                    // localEulerAngles is relative to the child's parent, so the rotation is not
                    // in world space.
                    children.transform.localEulerAngles = rotationVector;
                }
            }));
        }
                
        public static void ChangeGameObjectJump(GameObject o, bool jump)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                CharacterMotor motor = o.GetComponent<CharacterMotor>();
                if (motor == null)
                {
                    return;
                }
                motor.inputJump = jump;
            }));
        }
        
        public static void ChangeGameObjectWalk(GameObject o, bool walk)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                CharacterMotor motor = o.GetComponent<CharacterMotor>();
                if (motor == null)
                {
                    return;
                }
                motor.inputWalk = walk;
            }));
        }
        
        public static void ChangeGameObjectFire2(GameObject o, bool inputFire2)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }
                // BroadcastMessage reaches every MonoBehaviour on o and its descendants that has a
                // ChangeInputFire2 method. DontRequireReceiver keeps it from logging an error when
                // no such method exists.
                o.BroadcastMessage("ChangeInputFire2",inputFire2,SendMessageOptions.DontRequireReceiver);
            }));
        }

        public static void GameObjectFireGun(GameObject o, Vector3 from, Vector3 direction)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }
                // Origin and direction travel as one Vector3[] because a SendMessage-style call
                // carries a single argument. A receiver gets the origin at index 0 and the
                // direction at index 1.
                o.BroadcastMessage("FireMessage",new Vector3[]{from,direction},SendMessageOptions.DontRequireReceiver);
            }));
        }

        public static void GameObjectReloadGun(GameObject o)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }
                o.BroadcastMessage("Reload",SendMessageOptions.DontRequireReceiver);
            }));
        }

        public static void ChangeGameObjectPlayerHealth(GameObject o, float health)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                PlayerInfo playerInfo = o.GetComponent<PlayerInfo>();
                if (playerInfo == null)
                {
                    return;
                }
                // Unlike hunger, thirst and money, health is stored and its event raised even when
                // the new value equals the old one. The store happens before the event, so
                // handlers already see the new Health.
                float oldHealth = playerInfo.Health;
                playerInfo.Health = health;
                GameObjectsNetworkEvents.GameObjectHealthChange(o, oldHealth, health);
            }));
        }

        public static void ChangeGameObjectPlayerHungerPercent(GameObject o, float hungerPercent)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                PlayerInfo playerInfo = o.GetComponent<PlayerInfo>();
                if (playerInfo == null)
                {
                    return;
                }
                float oldHungerPercent = playerInfo.Hunger;
                // The event fires only on a real change, and before the assignment, so a handler
                // reading playerInfo.Hunger still sees the old value. For example, going from 40
                // to 35 raises (o, 40, 35) while Hunger is still 40.
                if (playerInfo.Hunger != hungerPercent)
                {
                    GameObjectsNetworkEvents.GameObjectHungerPercentChange(o,oldHungerPercent,hungerPercent);
                    playerInfo.Hunger = hungerPercent;
                }
            }));
        }
        
        public static void ChangeGameObjectPlayerThirstPercent(GameObject o, float thirstPercent)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                PlayerInfo playerInfo = o.GetComponent<PlayerInfo>();
                if (playerInfo == null)
                {
                    return;
                }
                float oldThirstPercent = playerInfo.Thirst;
                // Thirst follows the same order as hunger: an exact float comparison, then the
                // event while the old value is still stored, then the write.
                if (playerInfo.Thirst != thirstPercent)
                {
                    GameObjectsNetworkEvents.GameObjectThirstPercentChange(o, oldThirstPercent, thirstPercent);
                    playerInfo.Thirst = thirstPercent;
                }
            }));
        }
        
        public static void ChangeGameObjectPlayerMoney(GameObject o, int money)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                if (o == null)
                {
                    return;
                }

                PlayerInfo playerInfo = o.GetComponent<PlayerInfo>();
                if (playerInfo == null)
                {
                    return;
                }
                int oldMoney = playerInfo.Money;
                // Money is an int, so equal amounts are detected exactly and raise no event.
                if (playerInfo.Money != money)
                {
                    GameObjectsNetworkEvents.GameObjectMoneyChange(o, oldMoney, money);
                    playerInfo.Money = money;
                }
            }));
        }

        internal static void ChangeGameObjectPlayerEquipedItemId(GameObject o, int itemId)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                try
                {
                    if (o == null)
                    {
                        return;
                    }
                    // Only objects whose tag contains PlayerNetwork are handled. For any other tag
                    // the task does nothing, and EquipedItemId is not updated either.
                    if (o.transform.tag.Contains("PlayerNetwork"))
                    {
                        // The weapon model hangs under a descendant named Weapon. Without that
                        // descendant the call ends before the ID is stored.
                        GameObject weaponContainer = GetGameObjectChildren(o,"Weapon");
                        if (!weaponContainer)
                        {
                            return;
                        }

                        PlayerInfo playerInfo = o.GetComponent<PlayerInfo>();
                        if (playerInfo == null)
                        {
                            return;
                        }

                        // Repeating the current ID does nothing, so the model is not rebuilt.
                        // Otherwise the ID is stored and the event raised before the new model
                        // exists. The old model is cleared even if the new one later fails to
                        // load.
                        if (playerInfo.EquipedItemId != itemId)
                        {
                            playerInfo.EquipedItemId = itemId;
                            GameObjectsNetworkEvents.GameObjectEquipedItemIdChange(o, itemId);
                            RemoveAllChildren(weaponContainer);
                            // A zero or negative ID means unequip, and the container stays empty.
                            if (itemId <= 0) 
                            {
                                return;
                            }

                            Database.Item item = Databases.ItemsDB.GetItemById(itemId);
                            // The ID comparison is how a lookup that did not return the requested
                            // item is detected. Non-weapon items are stored as equipped but get no
                            // model.
                            if (item.ID == itemId && item.ItemType == Database.ItemType.Weapon)
                            {
                                Database.Weapon weapon = Databases.WeaponsDB.GetWeaponByItemId(item.ID);
                                if (weapon.ItemID == item.ID)
                                {
                                    // The prefab is loaded from Prefab/Weapons/ plus the weapon's
                                    // PrefabName under a Resources folder. An exception from
                                    // loading or setting up the prefab, such as a missing ArmBase,
                                    // lands in the catch below.
                                    GameObject loadedResource = (GameObject)Instantiate(Resources.Load("Prefab/Weapons/" + weapon.PrefabName));
                                    if (loadedResource)
                                    {
                                        // Parenting comes before the local position, rotation and
                                        // scale are set, so those base values are relative to the
                                        // Weapon container.
                                        loadedResource.transform.parent = weaponContainer.transform;
                                        // Layer 0 is Unity's Default layer.
                                        loadedResource.layer = 0;

                                        ArmBase armBase = loadedResource.GetComponent<ArmBase>();
                                        armBase.IsControled = false;
                                        armBase.Weapon = weapon;
                                        armBase.Item = item;
                                        armBase.SlotId = -1;
                                        
                                        loadedResource.transform.localPosition = armBase.BasePosition;
                                        loadedResource.transform.localEulerAngles = armBase.BaseRotation;
                                        loadedResource.transform.localScale = armBase.BaseScale;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Logging here keeps an exception from escaping the scheduled task.
                    Debug.LogError("ChangeGameObjectPlayerEquipedItemId(GameObject o, int itemId): " + e);
                }
            }));
           
        }

        /// <summary>
        /// This runs immediately, not as a task. Unity defers Destroy to the end of the frame, so
        /// the old children still exist, and still count in childCount, until then.
        /// </summary>
        public static void RemoveAllChildren(GameObject gameobject)
        {
            try
            {
                if (gameobject == null)
                {
                    return;
                }
                // Walking from the last index down keeps each GetChild index in range.
                for (int i = gameobject.transform.childCount - 1; i >= 0; i--)
                {
                    Destroy(gameobject.transform.GetChild(i).gameObject);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("void RemoveAllChildren(GameObject gameobject): " + e);
            }
        }

        /// <summary>
        /// Returns the first Transform whose name matches exactly, in the order
        /// GetComponentsInChildren returns them. That list includes o's own Transform, and inactive
        /// children are skipped because includeInactive is not set. Returns null when nothing
        /// matches or when the lookup throws.
        /// </summary>
        public static GameObject GetGameObjectChildren(GameObject gameobject, string gameObjectChildrenName)
        {
            try
            {
                Transform[] children = gameobject.GetComponentsInChildren<Transform>();
                foreach (var child in children)
                {
                    if (child.name == gameObjectChildrenName)
                    {
                        return child.gameObject;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("GameObject GetGameObjectChildren(GameObject gameobject, string gameObjectChildrenName): " + e);
            }
            return null;
        }

        /// <summary>
        /// Both the lookup and the send are deferred. The first task finds the object with
        /// GameObject.Find, which only sees active objects. It then schedules a second task that
        /// sends the message.
        /// </summary>
        public static void SendMessageRemote(string gameObjectName, string functionName, object param = null)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                GameObject findObject = GameObject.Find(gameObjectName);
                if (findObject != null)
                {
                    // A null param selects the SendMessage overload without an argument, so the
                    // receiver is called with no parameter.
                    if (param != null)
                    {
                        TaskExecutorScript.ScheduleTask(new Task(() =>
                        {
                            // The object is checked again because it may have been destroyed
                            // between the two tasks. Unity's bool conversion is false for a
                            // destroyed object.
                            if (findObject)
                            {
                                findObject.SendMessage(functionName, param, SendMessageOptions.DontRequireReceiver);
                            }
                        }));
                    }
                    else
                    {
                        TaskExecutorScript.ScheduleTask(new Task(() =>
                            {
                                if (findObject)
                                {
                                    findObject.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
                                }
                            }));
                    }
                }
            }));
        }

        /// <summary>
        /// Unlike SendMessageRemote, the lookup and the broadcast happen in the same task. The
        /// message also reaches the found object's descendants.
        /// </summary>
        public static void BroadcastMessageRemote(string gameObjectName, string functionName, object param = null)
        {
            TaskExecutorScript.ScheduleTask(new Task(() =>
            {
                GameObject findObject = GameObject.Find(gameObjectName);
                if (findObject != null)
                {
                    if (param != null)
                    {
                        findObject.BroadcastMessage(functionName, param, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        findObject.BroadcastMessage(functionName, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }));
        }
    }
}
