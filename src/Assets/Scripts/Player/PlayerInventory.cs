/*
 * Holds the local inventory as a static Slot array that is replaced or patched from server
 * responses, and equips whichever slot the number keys select. Weapons are instantiated under
 * WeaponTransform; world objects become a placement preview that follows a camera raycast, snaps
 * to a grid and is sent to the server on left click; other items send a use request. Start
 * subscribes to the packet and database events. Once the databases report ready, the inventory is
 * requested, because item lookups need them loaded. Every change to the array clears the GUI
 * content cache, which InventoryGUIContent rebuilds lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Database;
using System.Globalization;
using Assets.Scripts.Network;
using static Assets.Scripts.Network.PacketsStructures;
using Assets.Scripts.GameObjectNetwork;
using Assets.Scripts.Events;
using Assets.Scripts.Events.GameObjectsNetwork;

namespace Assets.Scripts.Player
{
    public class PlayerInventory : MonoBehaviour
    {
        public Transform MainCameraTransform;
        public Transform WeaponTransform;
        public bool ControlledByPlayer;

        /// <summary>
        /// -1 means nothing is selected. UseItem, placement and deselection all reset it to -1.
        /// </summary>
        private int _slotSelected = -1;
        /// <summary>
        /// True while any slot key was held last frame, so holding a key toggles the selection only
        /// once.
        /// </summary>
        private bool _slotSelectedLastStat = false;
        /// <summary>
        /// Stays -1 until the first inventory response, so no slot key can select anything before
        /// then.
        /// </summary>
        private int _inventorySize = -1;

        /// <summary>
        /// The setter fires SlotChanged only on a real change; UpdateSlotInput writes the field
        /// directly and calls SlotChanged itself.
        /// </summary>
        public int SelectedSlot
        {
            get
            {
                return _slotSelected;
            }
            set
            {
                if (value != _slotSelected)
                {
                    _slotSelected = value;
                    SlotChanged(_slotSelected);
                }
            }
        }

        /// <summary>
        /// Static and shared by every instance. It starts as an empty array so Length-based range
        /// checks work before any response arrives.
        /// </summary>
        private static Slot[] _inventoryItems = new Slot[0];
        /// <summary>
        /// Null means stale; the next read of InventoryGUIContent rebuilds it.
        /// </summary>
        private static GUIContent[] _inventoryGUIContentCache;
        /// <summary>
        /// The preview instance of the selected world object, non-null only while placing.
        /// </summary>
        private GameObject _worldObject;
        /// <summary>
        /// Right-button state from the previous frame, used to detect the press edge.
        /// </summary>
        private bool _lastRightClickStat = false;
        /// <summary>
        /// Preview rotation in degrees: yaw moves in 45 steps over 0..315, and pitch toggles
        /// between 0 and 90.
        /// </summary>
        private float _yRotationWorldObject = 0;
        private float _xRotationWorldObject = 0;
        /// <summary>
        /// Copied from the WorldObject record when equipping, and it selects the snapping rules.
        /// </summary>
        private bool _isFoundation = false;

        public static Slot[] Inventory
        {
            get
            {
                return _inventoryItems;
            }
        }

        public static GUIContent[] InventoryGUIContent
        {
            get
            {
                lock (_inventoryItems)
                {
                    // The cache is rebuilt only when it is stale and the item database has
                    // entries. Before the databases load, this can return null.
                    if (_inventoryGUIContentCache == null && Databases.ItemsDB.Items.Count > 0)
                    {
                        _inventoryGUIContentCache = new GUIContent[_inventoryItems.Length];

                        // One entry per slot. Empty slots (ItemID below 1) and lookup misses keep
                        // a blank GUIContent, so indices still line up with Inventory.
                        for (int i = 0; i < _inventoryItems.Length; i++)
                        {
                            _inventoryGUIContentCache[i] = new GUIContent();

                            if (_inventoryItems[i].ItemID >= 1)
                            {
                                Item item = Databases.ItemsDB.GetItemById(_inventoryItems[i].ItemID);

                                // An ID mismatch is treated as a lookup miss here, as in every
                                // lookup in this class.
                                if (item.ID == _inventoryItems[i].ItemID)
                                {
                                    try
                                    {
                                        _inventoryGUIContentCache[i].image = item.Texture;
                                    }
                                    catch (Exception) { }

                                    // Invariant culture keeps the stack count formatting
                                    // independent of the machine's locale.
                                    _inventoryGUIContentCache[i].text = _inventoryItems[i].Stack.ToString(CultureInfo.InvariantCulture);
                                    _inventoryGUIContentCache[i].tooltip = item.Name + Environment.NewLine + item.Description;
                                }
                            }
                        }
                    }

                    return _inventoryGUIContentCache;
                }
            }
        }

        void Start()
        {
            // A missing WeaponTransform is only logged; equipping later depends on it.
            if(!WeaponTransform)
                Debug.LogError("WeaponTransform no setup.");

            PacketsManagerEvents.OnLoginReponse += OnLoginReponse;
            PacketsManagerEvents.OnGetInventoryContentsReponse += OnGetInventoryContentsReponse;
            PacketsManagerEvents.OnGetInventoryContentsByIdReponse += OnGetInventoryContentsByIdReponse;
            OthersEvents.OnAllDatabasesInizialized += OnAllDatabasesInizialized;
        }

        void OnDestroy()
        {
            // The handlers are removed from the static events so they don't keep calling into a
            // destroyed component.
            PacketsManagerEvents.OnLoginReponse -= OnLoginReponse;
            PacketsManagerEvents.OnGetInventoryContentsReponse -= OnGetInventoryContentsReponse;
            PacketsManagerEvents.OnGetInventoryContentsByIdReponse -= OnGetInventoryContentsByIdReponse;
            OthersEvents.OnAllDatabasesInizialized -= OnAllDatabasesInizialized;
        }

        void Update()
        {
            // Input runs first, so a preview created by a slot change is positioned in the same
            // frame.
            UpdateSlotInput();
            EquipWorldObjectUpdate();
        }

        /*
            Controlls
        */

        void UpdateSlotInput()
        {
            // Only the instance flagged as player-controlled reads keys.
            if (!ControlledByPlayer)
                return;

            // Keys are handled only on the frame when no slot key was already held.
            if (!_slotSelectedLastStat)
            {
                int slot = -1;
                // Key n selects index n-1 only if the inventory has at least n slots. The first
                // matching key wins. For example, with 4 slots, "Slot 5" is ignored.
                if (Input.GetButton("Slot 1") && _inventorySize >= 1)
                    slot = 0;
                else if (Input.GetButton("Slot 2") && _inventorySize >= 2)
                    slot = 1;
                else if (Input.GetButton("Slot 3") && _inventorySize >= 3)
                    slot = 2;
                else if (Input.GetButton("Slot 4") && _inventorySize >= 4)
                    slot = 3;
                else if (Input.GetButton("Slot 5") && _inventorySize >= 5)
                    slot = 4;
                else if (Input.GetButton("Slot 6") && _inventorySize >= 6)
                    slot = 5;

                if (slot >= 0)
                {
                    // Pressing the selected slot's key again deselects, and SlotChanged(-1) still
                    // empties the hand.
                    if (slot == _slotSelected)
                        _slotSelected = -1;
                    else
                        _slotSelected = slot;

                    SlotChanged(_slotSelected);
                }
            }

            // Recorded after handling so the next frame can tell a new press from a held key.
            _slotSelectedLastStat = Input.GetButton("Slot 1") || Input.GetButton("Slot 2") || Input.GetButton("Slot 3") || Input.GetButton("Slot 4") || Input.GetButton("Slot 5") || Input.GetButton("Slot 6");
        }

        void SlotChanged(int newSlotId)
        {
            // The network event goes first, then everything under WeaponTransform (the old weapon
            // or preview) is removed before the new item is equipped. With -1, UseItem returns at
            // once, so the hand stays empty.
            GameObjectsNetworkEvents.GameObjectEquipedSlotIdChange(gameObject, newSlotId);
            GameObjectNetworkHelpful.RemoveAllChildren(WeaponTransform.gameObject);
            UseItem(newSlotId);
        }

        public void UseItem(int slotId)
        {
            // Ignores no slot, out-of-range indices and empty slots.
            if (_inventoryItems == null || slotId < 0 || slotId > _inventoryItems.Length - 1 || _inventoryItems[slotId].ItemID <= 0)
                return;

            Item item = Databases.ItemsDB.GetItemById(_inventoryItems[slotId].ItemID);

            if (item.ID == _inventoryItems[slotId].ItemID)
            {
                if (item.ItemType == ItemType.Weapon)
                {
                    EquipWeapon(slotId, item);
                    return;
                }
                else if (item.ItemType == ItemType.WorldObject)
                {
                    EquipWorldObject(slotId, item);
                    return;
                }
                else
                {
                    // Items other than weapons and world objects are used through the server by
                    // slot index. The selection then drops to -1, so nothing stays held.
                    PacketsManager.SendUseItem(slotId);
                }
            }

            // Also reached on a lookup miss. The field is written directly, so no SlotChanged
            // event fires.
            _slotSelected = -1;
        }

        void EquipWeapon(int slotId, Item item)
        {
            Weapon weapon = Databases.WeaponsDB.GetWeaponByItemId(item.ID);
            
            // A weapon record whose ItemID differs from the item is treated as a miss, and nothing
            // is equipped.
            if (weapon.ItemID == item.ID)
            {
                GameObject newWeapon = (GameObject)Instantiate(Resources.Load("Prefab/Weapons/" + weapon.PrefabName));

                if (newWeapon)
                {
                    // Assigning parent keeps the world pose, which is why the local position,
                    // rotation and scale from ArmBase are applied afterwards.
                    newWeapon.transform.parent = WeaponTransform.transform;
                    ArmBase arm = newWeapon.GetComponent<ArmBase>();
                    arm.IsControled = true;
                    arm.Weapon = weapon;
                    arm.Item = item;
                    arm.SlotId = slotId;

                    newWeapon.transform.localPosition = arm.BasePosition;
                    newWeapon.transform.localEulerAngles = arm.BaseRotation;
                    newWeapon.transform.localScale = arm.BaseScale;
                }
            }
        }

        void EquipWorldObject(int slotId, Item item)
        {
            WorldObject worldObject = Databases.WorldObjectsDB.GetWorldObjectByItemId(item.ID);

            if (worldObject.ItemID == item.ID)
            {
                // The path is built as "Prefab/WorldObjects/" plus PrefabName.
                _worldObject = (GameObject)Instantiate(Resources.Load("Prefab/WorldObjects/" + worldObject.PrefabName));

                if (_worldObject)
                {
                    _isFoundation = worldObject.Foundation;
                    _worldObject.transform.parent = WeaponTransform.transform;
                    // The preview starts 10 units ahead of WeaponTransform until the first raycast
                    // moves it.
                    _worldObject.transform.localPosition = new Vector3(0, 0, 10);
                    // Layer 2 is Unity's built-in Ignore Raycast layer. That, together with the
                    // disabled colliders, keeps the camera ray from hitting the preview itself.
                    _worldObject.layer = 2;

                    Collider[] cs = _worldObject.GetComponentsInChildren<Collider>();
                    foreach (Collider c in cs)
                        c.enabled = false;

                    // Only direct children are moved to layer 2; deeper descendants keep their
                    // layer.
                    for (int i = 0; i <= _worldObject.transform.childCount - 1; i++)
                        _worldObject.transform.GetChild(i).gameObject.layer = 2;
                }
                else
                {
                    // If no preview was created, the selection and hand are cleared.
                    _slotSelected = -1;
                    GameObjectNetworkHelpful.RemoveAllChildren(WeaponTransform.gameObject);
                    _worldObject = null;
                }
            }
        }

        void EquipWorldObjectUpdate()
        {
            // Deselecting only drops the reference; SlotChanged has already removed the object
            // from the hand.
            if (_slotSelected < 0)
                _worldObject = null;
            
            if (_worldObject)
            {
                bool worldObjectShown = false;
                RaycastHit hit;

                // The camera ray reaches 25 units.
                if (Physics.Raycast(MainCameraTransform.position, MainCameraTransform.forward, out hit, 25))
                {
                    // A non-foundation is shown only over objects whose tag contains
                    // "WorldObjectNetwork". A foundation is shown on any hit surface.
                    if (hit.transform.tag.Contains("WorldObjectNetwork") || _isFoundation)
                    {
                        Debug.DrawLine(MainCameraTransform.position, hit.point);
                        _worldObject.SetActive(true);
                        _worldObject.transform.eulerAngles = new Vector3(_xRotationWorldObject, _yRotationWorldObject, 0);

                        float x, y, z;

                        if (!_isFoundation)
                        {
                            // Snaps to a 0.5-unit grid. For example, 12.37 / 5 = 2.474, which
                            // rounds to 2.5, and 2.5 * 5 = 12.5.
                            x = (float)Math.Round(hit.point.x / 5.0f, 1) * 5.0f;
                            y = (float)Math.Round(hit.point.y / 5.0f, 1) * 5.0f;
                            z = (float)Math.Round(hit.point.z / 5.0f, 1) * 5.0f;

                            // Shifts by half the preview's combined bounds toward the hit normal
                            // so it sits against the surface. For example, with normal +x and
                            // width 4, x += 2. Only the sign of each normal component is checked,
                            // so a slanted face shifts the preview on several axes.
                            if (hit.normal.x > 0)
                                x += _worldObject.transform.GetBoundsOfAllChildrens().size.x / 2;

                            if (hit.normal.x < 0)
                                x -= _worldObject.transform.GetBoundsOfAllChildrens().size.x / 2;

                            if (hit.normal.y > 0)
                                y += _worldObject.transform.GetBoundsOfAllChildrens().size.y / 2;

                            if (hit.normal.y < 0)
                                y -= _worldObject.transform.GetBoundsOfAllChildrens().size.y / 2;

                            if (hit.normal.z > 0)
                                z += _worldObject.transform.GetBoundsOfAllChildrens().size.z / 2;

                            if (hit.normal.z < 0)
                                z -= _worldObject.transform.GetBoundsOfAllChildrens().size.z / 2;
                        }
                        else
                        {
                            x = (float)Math.Round(hit.point.x / 5.0f, 1) * 5.0f;
                            y = (float)Math.Round(hit.point.y / 5.0f, 1) * 5.0f;
                            z = (float)Math.Round(hit.point.z / 5.0f, 1) * 5.0f;

                            // Against another foundation, the preview lines up beside it at that
                            // foundation's height and shifts by half its size on x and z. On any
                            // other surface, only grid snapping applies.
                            if (hit.transform.name.Contains("Foundation"))
                            {
                                if (hit.normal.x > 0)
                                    x += _worldObject.transform.GetBoundsOfAllChildrens().size.x / 2;

                                if (hit.normal.x < 0)
                                    x -= _worldObject.transform.GetBoundsOfAllChildrens().size.x / 2;

                                y = hit.transform.position.y;

                                if (hit.normal.z > 0)
                                    z += _worldObject.transform.GetBoundsOfAllChildrens().size.z / 2;

                                if (hit.normal.z < 0)
                                    z -= _worldObject.transform.GetBoundsOfAllChildrens().size.z / 2;
                            }
                        }

                        _worldObject.transform.position = new Vector3(x, y, z);

                        // Holding the left button places the object. Clearing the reference below
                        // makes it happen once.
                        if (Input.GetMouseButton(0))
                        {
                            // The item is looked up again from the selected slot to get the
                            // WorldObject ID, then the snapped position and rotation are sent. The
                            // hand and selection are cleared even when a lookup misses.
                            Item item = Databases.ItemsDB.GetItemById(_inventoryItems[_slotSelected].ItemID);

                            if (item.ID == _inventoryItems[_slotSelected].ItemID)
                            {
                                WorldObject worldObject = Databases.WorldObjectsDB.GetWorldObjectByItemId(item.ID);

                                if (worldObject.ItemID == item.ID)
                                {
                                    PacketsManager.SendWorldObjectForServer(worldObject.ID, _worldObject.transform.position, _worldObject.transform.eulerAngles);
                                }
                            }

                            GameObjectNetworkHelpful.RemoveAllChildren(WeaponTransform.gameObject);
                            _slotSelected = -1;
                            _worldObject = null;
                        }

                        worldObjectShown = true;
                    }
                }

                // The preview stays alive but hidden while the ray misses or hits a surface that
                // doesn't qualify.
                if (!worldObjectShown)
                    _worldObject.SetActive(false);

                // Right-button press edge: add 45 to yaw. The release at the end of this block
                // resets yaw. For example, at yaw 90 a right click goes to 135 on press, then on
                // release pitch flips 0 to 90 and yaw returns to 0.
                if (!_lastRightClickStat && Input.GetMouseButton(1))
                {
                    _yRotationWorldObject += 45;

                    if (_yRotationWorldObject >= 360)
                        _yRotationWorldObject = 0;
                }

                if (Input.GetAxis("Mouse ScrollWheel") > 0)
                {
                    _yRotationWorldObject += 45;

                    // Scrolling up wraps 360 back to 0, so scroll steps go 315 then 0.
                    if (_yRotationWorldObject >= 360)
                        _yRotationWorldObject = 0;
                }

                if (Input.GetAxis("Mouse ScrollWheel") < 0)
                {
                    // Scrolling down wraps below 0 to 315. For example, 0 - 45 = -45 becomes 315.
                    _yRotationWorldObject -= 45;

                    if (_yRotationWorldObject < 0)
                        _yRotationWorldObject = 315;
                }


                if (Input.GetMouseButtonUp(1))
                {
                    _xRotationWorldObject += 90;
                    // Adding 90 and wrapping at 180 makes pitch alternate between 0 and 90.
                    if (_xRotationWorldObject >= 180)
                        _xRotationWorldObject = 0;
                    _yRotationWorldObject = 0;
                }
            }

            // Updated every frame, even when not placing, so a later press edge is measured
            // correctly.
            _lastRightClickStat = Input.GetMouseButton(1);
        }

        /*
            Inventory
        */

        public static int InventoryItemsCountById(int itemId)
        {
            int count = 0;

            foreach(Slot slot in Inventory)
            {
                // Sums the Stack of every slot holding this ID. For example, stacks 5 and 3 give
                // 8. If no slot matches, the result is 0.
                if (slot.ItemID == itemId)
                    count += slot.Stack;
            }

            return count;
        }

        public static void MoveItem(int slotIdFrom, int slotIdTo)
        {
            // Requires two different slots, both in range.
            if (slotIdFrom != slotIdTo && slotIdFrom >= 0 && slotIdFrom <= _inventoryItems.Length - 1 && slotIdTo >= 0 && slotIdTo <= _inventoryItems.Length - 1)
            {
                // The slots are swapped locally before sending. If the send fails, the swap is
                // undone: after the swap, from holds B and temp holds A, so to gets B back and
                // from gets A.
                Slot temp = _inventoryItems[slotIdFrom];
                _inventoryItems[slotIdFrom] = _inventoryItems[slotIdTo];
                _inventoryItems[slotIdTo] = temp;

                if (!PacketsManager.SendMoveItemInInventory(slotIdFrom, slotIdTo))
                {
                    _inventoryItems[slotIdTo] = _inventoryItems[slotIdFrom];
                    _inventoryItems[slotIdFrom] = temp;
                }

                // The cache is cleared whether or not the move was sent.
                lock (_inventoryItems)
                    _inventoryGUIContentCache = null;
            }
        }

        public static void DropItem(int slotId)
        {
            if (slotId >= 0 && slotId <= _inventoryItems.Length - 1)
            {
                // The slot is emptied locally only when the send succeeds; the cache is cleared
                // either way.
                if(PacketsManager.SendDropItemForServer(slotId))
                    _inventoryItems[slotId] = new Slot();

                lock (_inventoryItems)
                    _inventoryGUIContentCache = null;
            }
        }

        /*
            Events
        */
        private void OnLoginReponse(LoginReponseStruct reponseresult)
        {
        }

        private void OnAllDatabasesInizialized()
        {
            // The inventory is requested only once the databases are ready, so the icons and the
            // equipping code can resolve IDs.
            PacketsManager.SendInventoryContentsRequest();
        }

        private void OnGetInventoryContentsReponse(Slot[] items)
        {
            // A null or empty response is ignored, leaving the current inventory and size
            // unchanged.
            if (items == null || items.Length <= 0)
                return;

            // Sets the slot count that limits which slot keys can select, then swaps in the new
            // array.
            _inventorySize = items.Length;
            _inventoryItems = items;
            lock (_inventoryItems)
                _inventoryGUIContentCache = null;
        }

        private void OnGetInventoryContentsByIdReponse(InventoryContentsByIdReponseStruct inventorycontentsbyid)
        {
            // Replaces one slot in place; an out-of-range index is ignored.
            if (inventorycontentsbyid.IdSlot >= 0 && inventorycontentsbyid.IdSlot <= _inventoryItems.Length - 1)
            {
                _inventoryItems[inventorycontentsbyid.IdSlot] = inventorycontentsbyid.Slot;
                lock (_inventoryItems)
                    _inventoryGUIContentCache = null;
            }
        }
    }
}
