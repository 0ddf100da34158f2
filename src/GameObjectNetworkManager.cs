/*
 * Mirrors server-side players, dropped items and world objects into the Unity scene, and streams
 * the local player's state back to the server. Start resolves the ServerConnection and subscribes
 * handlers to PacketsManagerEvents and OthersEvents, and OnDestroy removes them again. Every
 * networked object, including the local player, sits in GameObjectsNetwork under its name.
 * Handlers create, update or destroy scene objects through tasks handed to TaskExecutorScript, and
 * raise GameObjectsNetworkEvents when objects appear or go. While connected, Update sends the
 * local state on one timer and, on another, asks the server whether each remote player is still
 * connected.
 */
using Assets.Scripts.Events;
using Assets.Scripts.GameObjectNetwork;
using Assets.Scripts.Network;
using System.Collections.Generic;
using UnityEngine;
using Timer = Assets.Scripts.Others.Timer;

public class GameObjectNetworkManager : MonoBehaviour
{
    /// <summary>
    /// Must be assigned in the inspector. Without it, Start stops before subscribing to any event
    /// and Update does nothing.
    /// </summary>
    public GameObject MainPlayerGameObject;
    [System.NonSerialized]
    public Dictionary<string, GameObject> GameObjectsNetwork;
    private ServerConnection _serverConnection;

    /// <summary>
    /// Interval timers polled in Update. The send timer is replaced when the server reports a
    /// refresh time, while the connection-check timer keeps its initial value.
    /// </summary>
    private Timer _timerSendStat = new Timer(40);
    private Timer _timerCheckPlayerOnline = new Timer(7000f);

    private void Start()
    {
        if (!this.MainPlayerGameObject)
        {
            Debug.LogError("GameObjectNetworkManager: Please add player in script settings.");
            return;
        }

        // The connection is located by scene object name, so a renamed or missing
        // ServerConnectionPrefab disables this manager.
        GameObject serverConnectionPrefab = GameObject.Find("ServerConnectionPrefab");

        if (serverConnectionPrefab)
        {
            this._serverConnection = serverConnectionPrefab.GetComponent<ServerConnection>();
        }

        if (!this._serverConnection)
        {
            Debug.LogError("GameObjectNetworkManager: Cannot fount ServerConnectionPrefab > ServerConnection.");
            return;
        }

        // Seeding the local player under ServerConnection.PlayerName means incoming packets with
        // that name resolve to MainPlayerGameObject. The key is fixed with the name's value at
        // this moment.
        this.GameObjectsNetwork = new Dictionary<string, GameObject>()
        {
            {ServerConnection.PlayerName, this.MainPlayerGameObject}
        };
        OthersEvents.OnAllDatabasesInizialized += OnAllDatabasesInizialized;
        PacketsManagerEvents.OnLoginReponse += OnLoginReponse;
        PacketsManagerEvents.OnPlayerStatReponse += OnPlayerStatReponse;
        PacketsManagerEvents.OnPlayerIsConnectedReponse += OnPlayerIsConnectedReponse;
        PacketsManagerEvents.OnGetReloadGun += OnGetReloadGun;
        PacketsManagerEvents.OnGetFireGun += OnGetFireGun;
        PacketsManagerEvents.OnUpdateHealth += OnUpdateHealth;
        PacketsManagerEvents.OnUpdateHungerPercent += OnUpdateHungerPercent;
        PacketsManagerEvents.OnUpdateThirstPercent += OnUpdateThirstPercent;
        PacketsManagerEvents.OnGetSendMessageRemote += OnGetSendMessageRemote;
        PacketsManagerEvents.OnGetPlayerStatRequest += OnGetPlayerStatRequest;
        PacketsManagerEvents.OnPlayerRefreshSituationTimeInMsReponse += OnPlayerRefreshSituationTimeInMsReponse;
        PacketsManagerEvents.OnGetDropItem += OnGetDropItem;
        PacketsManagerEvents.OnGetRemoveDropItem += OnGetRemoveDropItem;
        PacketsManagerEvents.OnGetWorldObject += OnGetWorldObject;
        PacketsManagerEvents.OnGetRemoveWorldObject += OnGetRemoveWorldObject;
    }

    /// <summary>
    /// Unsubscribes the same sixteen handlers. Removing a delegate that was never added is a no-op,
    /// so this is harmless when Start returned early.
    /// </summary>
    private void OnDestroy()
    {
        OthersEvents.OnAllDatabasesInizialized -= OnAllDatabasesInizialized;
        PacketsManagerEvents.OnLoginReponse -= OnLoginReponse;
        PacketsManagerEvents.OnPlayerStatReponse -= OnPlayerStatReponse;
        PacketsManagerEvents.OnPlayerIsConnectedReponse -= OnPlayerIsConnectedReponse;
        PacketsManagerEvents.OnGetReloadGun -= OnGetReloadGun;
        PacketsManagerEvents.OnGetFireGun -= OnGetFireGun;
        PacketsManagerEvents.OnUpdateHealth -= OnUpdateHealth;
        PacketsManagerEvents.OnUpdateHungerPercent -= OnUpdateHungerPercent;
        PacketsManagerEvents.OnUpdateThirstPercent -= OnUpdateThirstPercent;
        PacketsManagerEvents.OnGetSendMessageRemote -= OnGetSendMessageRemote;
        PacketsManagerEvents.OnGetPlayerStatRequest -= OnGetPlayerStatRequest;
        PacketsManagerEvents.OnPlayerRefreshSituationTimeInMsReponse -= OnPlayerRefreshSituationTimeInMsReponse;
        PacketsManagerEvents.OnGetDropItem -= OnGetDropItem;
        PacketsManagerEvents.OnGetRemoveDropItem -= OnGetRemoveDropItem;
        PacketsManagerEvents.OnGetWorldObject -= OnGetWorldObject;
        PacketsManagerEvents.OnGetRemoveWorldObject -= OnGetRemoveWorldObject;
    }

    private void Update()
    {
        if (!this.MainPlayerGameObject || !this._serverConnection)
        {
            return;
        }

        // Both timers are only checked and reset while IsConnected is true.
        if (this._serverConnection.IsConnected)
        {
            if (this._timerSendStat.IsReady)
            {
                SendPlayerStat();
                this._timerSendStat.Reset();
            }

            if (this._timerCheckPlayerOnline.IsReady)
            {
                // Only entries whose tag contains "PlayerNetwork" are polled. This excludes
                // pickups and world objects, and also the local player unless it carries that tag.
                // The replies arrive in OnPlayerIsConnectedReponse.
                foreach (string playerName in this.GameObjectsNetwork.Keys)
                {
                    if (this.GameObjectsNetwork[playerName] != null && this.GameObjectsNetwork[playerName].tag.Contains("PlayerNetwork"))
                    {
                        PacketsManager.SendPlayerIsConnectedRequest(playerName);
                    }
                }

                // Reset after the loop, so one round of requests goes out per interval however
                // many players exist.
                this._timerCheckPlayerOnline.Reset();
            }
        }
    }

    /// <summary>
    /// Builds a snapshot from the local player's transform, CharacterMotor inputs, head bone and
    /// inventory, and passes it to PacketsManager. It returns silently when the player or its
    /// CharacterMotor is missing. Any exception is logged instead of propagating into Update or the
    /// scheduled task.
    /// </summary>
    private void SendPlayerStat()
    {
        try
        {
            PacketsStructures.PlayerStatReponseStruct playerStat = new PacketsStructures.PlayerStatReponseStruct();

            if (this.MainPlayerGameObject == null)
            {
                return;
            }

            CharacterMotor characterMotor = this.MainPlayerGameObject.GetComponent<CharacterMotor>();

            if (characterMotor == null)
            {
                return;
            }

            // Health, hunger, thirst, money and equipped item id are not assigned here, so they go
            // out with their default values.
            playerStat.PlayerName = " ";
            playerStat.Position.FromVector3(this.MainPlayerGameObject.transform.position);
            playerStat.Direction.FromVector3(characterMotor.inputMoveDirection);
            playerStat.Rotation.FromVector3(this.MainPlayerGameObject.transform.localEulerAngles);
            // Searches the whole hierarchy, including the root, for the first transform named
            // "Bip001 Head". Without one, HeadRotation stays at zero.
            Transform[] children = this.MainPlayerGameObject.GetComponentsInChildren<Transform>();

            foreach (var transform in children)
            {
                if (transform.name == "Bip001 Head")
                {
                    playerStat.HeadRotation.FromVector3(transform.localEulerAngles);
                    break;
                }
            }

            playerStat.Jump = characterMotor.inputJump;
            playerStat.Walk = characterMotor.inputWalk;
            // Fire2 is read straight from the input system here rather than from CharacterMotor.
            playerStat.Fire2 = Input.GetButton("Fire2");
            Assets.Scripts.Player.PlayerInventory playerInventory = this.MainPlayerGameObject.GetComponent<Assets.Scripts.Player.PlayerInventory>();

            if (playerInventory)
            {
                playerStat.EquipedSlotId = playerInventory.SelectedSlot;
            }
            else
            {
                playerStat.EquipedSlotId = -1;
            }

            PacketsManager.SendPlayerStatReponse(playerStat);
        }
        catch (System.Exception ex)
        {
            Debug.LogError("SendPlayerStat(): " + ex);
        }
    }

    /// <summary>
    /// Called from the stat-request handler. The send is wrapped in a Task and handed to
    /// TaskExecutorScript instead of reading transforms inside the handler itself.
    /// </summary>
    private void SendPlayerStatNoMainThread()
    {
        try
        {
            TaskExecutorScript.ScheduleTask(new Task(SendPlayerStat));
        }
        catch (System.Exception ex)
        {
            Debug.LogError("SendPlayerStatNoMainThread(): " + ex);
        }
    }

    /// <summary>
    /// After a successful login the server is asked for its refresh interval, which
    /// OnPlayerRefreshSituationTimeInMsReponse applies to the send timer.
    /// </summary>
    private void OnLoginReponse(PacketsStructures.LoginReponseStruct reponseresult)
    {
        if (reponseresult.Result == true)
        {
            PacketsManager.SendPlayerRefreshSituationTimeInMsRequest();
        }
    }

    /// <summary>
    /// Drop items and world objects are requested only once the databases are ready. Building them
    /// needs ItemsDB for pickup icons and WorldObjectsDB for prefab names.
    /// </summary>
    private void OnAllDatabasesInizialized()
    {
        PacketsManager.SendDropItemsListRequest();
        PacketsManager.SendWorldObjectsRequest();
    }

    /// <summary>
    /// A null name drops the packet. Inside the task, an unknown name spawns a Prefab/PlayerNetwork
    /// instance named after the player and registers it. If a scene object with that name exists
    /// but is not registered, only an error is logged; the lookup that follows then finds nothing,
    /// so the packet is ignored. A packet carrying the local player's name finds
    /// MainPlayerGameObject and is applied to it like any other entry.
    /// </summary>
    private void OnPlayerStatReponse(PacketsStructures.PlayerStatReponseStruct packet)
    {
        if (packet.PlayerName != null)
        {
            TaskExecutorScript.ScheduleTask(new Task(
                () =>
                {
                    if (!GameObjectsNetwork.ContainsKey(packet.PlayerName))
                    {
                        GameObject playergo = GameObject.Find(packet.PlayerName);

                        if (playergo == null)
                        {
                            GameObject player = (GameObject) Instantiate(Resources.Load("Prefab/PlayerNetwork"));
                            player.name = packet.PlayerName;
                            GameObjectsNetwork.Add(packet.PlayerName, player);
                            GameObjectsNetworkEvents.GameObjectAdded(player);
                        }
                        else
                        {
                            Debug.LogError("GameObject is already in game but not in GameObjectsNetwork!");
                        }
                    }
                    // The lookup repeats after the add, so a freshly spawned player receives this
                    // packet's state at once. The truthiness check skips entries whose object was
                    // destroyed.
                    GameObject go;

                    if (GameObjectsNetwork.TryGetValue(packet.PlayerName, out go) && go)
                    {
                        go.transform.position = packet.Position.ToVector3();
                        // Players use local Euler angles, and the head bone is set by name,
                        // matching how SendPlayerStat reads them.
                        go.transform.localEulerAngles = packet.Rotation.ToVector3();
                        GameObjectNetworkHelpful.ChangeGameObjectChildrenRotation(go, "Bip001 Head", packet.HeadRotation.ToVector3());
                        GameObjectNetworkHelpful.ChangeGameObjectDirection(go, packet.Direction.ToVector3());
                        GameObjectNetworkHelpful.ChangeGameObjectJump(go, packet.Jump);
                        GameObjectNetworkHelpful.ChangeGameObjectWalk(go, packet.Walk);
                        GameObjectNetworkHelpful.ChangeGameObjectFire2(go, packet.Fire2);
                        GameObjectNetworkHelpful.ChangeGameObjectPlayerHealth(go, packet.Health);
                        GameObjectNetworkHelpful.ChangeGameObjectPlayerHungerPercent(go, packet.HungerPercent);
                        GameObjectNetworkHelpful.ChangeGameObjectPlayerThirstPercent(go, packet.ThirstPercent);
                        GameObjectNetworkHelpful.ChangeGameObjectPlayerMoney(go, packet.Money);
                        GameObjectNetworkHelpful.ChangeGameObjectPlayerEquipedItemId(go, packet.EquipedItemId);
                    }
                }
                ));
        }
    }

    /// <summary>
    /// Only a negative answer acts. The dictionary lookup happens in the handler, but the removal
    /// event, Destroy and the dictionary removal run in the scheduled task. If the object is
    /// already destroyed by then, the task does nothing and the entry remains.
    /// </summary>
    private void OnPlayerIsConnectedReponse(PacketsStructures.PlayerIsConnectedReponseStruct packet)
    {
        if (!packet.IsConnected)
        {
            GameObject go;

            if (GameObjectsNetwork.TryGetValue(packet.PlayerName, out go))
            {
                TaskExecutorScript.ScheduleTask(new Task(
                    () =>
                    {
                        if (go)
                        {
                            // Each step is wrapped separately, so a throwing listener or Destroy
                            // still lets the entry be removed from the dictionary.
                            try
                            {
                                GameObjectsNetworkEvents.GameObjectRemoved(go);
                            }
                            catch
                            {
                            }

                            try
                            {
                                Destroy(go);
                            }
                            catch
                            {
                            }

                            GameObjectsNetwork.Remove(packet.PlayerName);
                        }
                    }
                    ));
            }
        }
    }

    /// <summary>
    /// Unknown shooters are ignored. TouchedPlayerName is not used here; only the origin and
    /// direction reach GameObjectFireGun.
    /// </summary>
    private void OnGetFireGun(PacketsStructures.FireGunStruct packet)
    {
        GameObject go;

        if (GameObjectsNetwork.TryGetValue(packet.PlayerName, out go))
        {
            TaskExecutorScript.ScheduleTask(new Task(
                () =>
                {
                    if (go)
                    {
                        GameObjectNetworkHelpful.GameObjectFireGun(go, packet.From.ToVector3(), packet.Direction.ToVector3());
                    }
                }
                ));
        }
    }

    private void OnGetReloadGun(string playername)
    {
        GameObject go;

        if (GameObjectsNetwork.TryGetValue(playername, out go))
        {
            TaskExecutorScript.ScheduleTask(new Task(
                () =>
                {
                    if (go)
                    {
                        GameObjectNetworkHelpful.GameObjectReloadGun(go);
                    }
                }
                ));
        }
    }

    private void OnUpdateHealth(PacketsStructures.UpdateHealth updatehealth)
    {
        GameObject go;

        if (GameObjectsNetwork.TryGetValue(updatehealth.PlayerName, out go))
        {
            TaskExecutorScript.ScheduleTask(new Task(
                () =>
                {
                    if (go)
                    {
                        GameObjectNetworkHelpful.ChangeGameObjectPlayerHealth(go, updatehealth.Health);
                    }
                }
                ));
        }
    }

    /// <summary>
    /// Hunger and thirst updates carry no player name and are applied to MainPlayerGameObject while
    /// it exists.
    /// </summary>
    private void OnUpdateHungerPercent(float hungerPercent)
    {
        TaskExecutorScript.ScheduleTask(new Task(
            () =>
            {
                if (this.MainPlayerGameObject)
                {
                    GameObjectNetworkHelpful.ChangeGameObjectPlayerHungerPercent(this.MainPlayerGameObject, hungerPercent);
                }
            }
            ));
    }

    private void OnUpdateThirstPercent(float thirstPercent)
    {
        TaskExecutorScript.ScheduleTask(new Task(
            () =>
            {
                if (this.MainPlayerGameObject)
                {
                    GameObjectNetworkHelpful.ChangeGameObjectPlayerThirstPercent(this.MainPlayerGameObject, thirstPercent);
                }
            }
            ));
    }

    /// <summary>
    /// Runs directly in the handler without scheduling. The flag picks BroadcastMessageRemote or
    /// SendMessageRemote for the named object, and the function name and parameter pass through
    /// unchanged.
    /// </summary>
    private void OnGetSendMessageRemote(string gameobjectname, string functionname, bool isbroadcastmessage, System.Object param)
    {
        if (isbroadcastmessage)
        {
            GameObjectNetworkHelpful.BroadcastMessageRemote(gameobjectname, functionname, param);
        }
        else
        {
            GameObjectNetworkHelpful.SendMessageRemote(gameobjectname, functionname, param);
        }
    }

    /// <summary>
    /// Requests for any other name are ignored.
    /// </summary>
    private void OnGetPlayerStatRequest(string playername)
    {
        if (ServerConnection.PlayerName == playername)
        {
            this.SendPlayerStatNoMainThread();
        }
    }

    /// <summary>
    /// Only positive values replace the timer. For example, 100 creates new Timer(100), while 0 or
    /// a negative value keeps the current interval, which starts at 40.
    /// </summary>
    private void OnPlayerRefreshSituationTimeInMsReponse(int playerrefreshsituationtimeinms)
    {
        if (playerrefreshsituationtimeinms > 0)
        {
            this._timerSendStat = new Timer(playerrefreshsituationtimeinms);
        }
    }

    /// <summary>
    /// Works as an upsert. Any registered object with the same name, of whatever kind, receives the
    /// removal event and is destroyed and unregistered. The new pickup is then spawned at the
    /// packet's position with its slot.
    /// </summary>
    private void OnGetDropItem(PacketsStructures.DropItemStruct dropitem)
    {
        TaskExecutorScript.ScheduleTask(new Task(
            () =>
            {
                if (GameObjectsNetwork.ContainsKey(dropitem.Name))
                {
                    GameObject old = this.GameObjectsNetwork[dropitem.Name];

                    try
                    {
                        GameObjectsNetworkEvents.GameObjectRemoved(old);
                    }
                    catch
                    {
                    }

                    try
                    {
                        Destroy(old);
                    }
                    catch
                    {
                    }

                    GameObjectsNetwork.Remove(dropitem.Name);
                }
                GameObject newPickup = (GameObject) Instantiate(Resources.Load("Prefab/ItemPickup"));

                if (newPickup)
                {
                    newPickup.name = dropitem.Name;
                    newPickup.transform.position = dropitem.Position.ToVector3();
                    ItemPickup itemPickup = newPickup.GetComponent<ItemPickup>();
                    itemPickup.SetItemSlot(dropitem.ItemSlot);
                    GameObjectsNetwork.Add(dropitem.Name, newPickup);
                    GameObjectsNetworkEvents.GameObjectAdded(newPickup);
                }
            }
            ));
    }

    /// <summary>
    /// Null, empty or unregistered names are ignored. Removal follows the same order as for
    /// disconnected players.
    /// </summary>
    private void OnGetRemoveDropItem(string dropitemname)
    {
        if (!string.IsNullOrEmpty(dropitemname))
        {
            GameObject go;

            if (this.GameObjectsNetwork.TryGetValue(dropitemname, out go))
            {
                TaskExecutorScript.ScheduleTask(new Task(
                    () =>
                    {
                        if (go)
                        {
                            try
                            {
                                GameObjectsNetworkEvents.GameObjectRemoved(go);
                            }
                            catch
                            {
                            }

                            try
                            {
                                Destroy(go);
                            }
                            catch
                            {
                            }
                            this.GameObjectsNetwork.Remove(dropitemname);
                        }
                    }
                    ));
            }
        }
    }

    /// <summary>
    /// The database lookup happens before scheduling, and the packet is dropped unless the returned
    /// record's ID equals the requested id. The prefab path is Prefab/WorldObjects/ plus the
    /// record's PrefabName. As with drop items, an existing entry of the same name is replaced.
    /// </summary>
    private void OnGetWorldObject(PacketsStructures.WorldObjectStruct worldObject)
    {
        Assets.Scripts.Database.WorldObject worldObjectDb = Databases.WorldObjectsDB.GetWorldObjectById(worldObject.WorldObjectId);

        if (worldObjectDb.ID == worldObject.WorldObjectId)
        {
            TaskExecutorScript.ScheduleTask(new Task(
                () =>
                {
                    if (GameObjectsNetwork.ContainsKey(worldObject.Name))
                    {
                        GameObject old = this.GameObjectsNetwork[worldObject.Name];

                        try
                        {
                            GameObjectsNetworkEvents.GameObjectRemoved(old);
                        }
                        catch
                        {
                        }

                        try
                        {
                            Destroy(old);
                        }
                        catch
                        {
                        }

                        GameObjectsNetwork.Remove(worldObject.Name);
                    }
                    GameObject newWorldObject = (GameObject) Instantiate(Resources.Load("Prefab/WorldObjects/" + worldObjectDb.PrefabName));

                    if (newWorldObject)
                    {
                        newWorldObject.name = worldObject.Name;
                        newWorldObject.transform.position = worldObject.Position.ToVector3();
                        // World objects take a world-space rotation, unlike players, whose
                        // rotation is set locally.
                        newWorldObject.transform.eulerAngles = worldObject.Rotation.ToVector3();
                        GameObjectsNetwork.Add(worldObject.Name, newWorldObject);
                        GameObjectsNetworkEvents.GameObjectAdded(newWorldObject);
                    }
                }
                ));
        }
    }

    /// <summary>
    /// Same guard and removal order as OnGetRemoveDropItem.
    /// </summary>
    private void OnGetRemoveWorldObject(string worldObjectname)
    {
        if (!string.IsNullOrEmpty(worldObjectname))
        {
            GameObject go;

            if (this.GameObjectsNetwork.TryGetValue(worldObjectname, out go))
            {
                TaskExecutorScript.ScheduleTask(new Task(
                    () =>
                    {
                        if (go)
                        {
                            try
                            {
                                GameObjectsNetworkEvents.GameObjectRemoved(go);
                            }
                            catch
                            {
                            }

                            try
                            {
                                Destroy(go);
                            }
                            catch
                            {
                            }
                            this.GameObjectsNetwork.Remove(worldObjectname);
                        }
                    }
                    ));
            }
        }
    }
}
