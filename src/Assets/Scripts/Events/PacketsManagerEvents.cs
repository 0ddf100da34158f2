/*
 * Static events that carry packet data, each raised only through the method with the same name
 * minus the On prefix. That method passes its arguments on unchanged and does nothing when no
 * handler is subscribed. The class has no access modifier, so it is internal, and only this
 * assembly can subscribe. Handlers run synchronously in subscription order on the raising thread,
 * and one that throws stops those after it and passes the exception to the raiser.
 */
using System;
using Assets.Scripts.Database;
using static Assets.Scripts.Network.PacketsStructures;

namespace Assets.Scripts.Events
{
    static class PacketsManagerEvents
    {
        /// <summary>
        /// Int values pass through as given, with no range check, so zero or negative values reach
        /// handlers too.
        /// </summary>
        public static event Action<int> OnPlayerRefreshSituationTimeInMsReponse;
        public static event Action<int> OnOnlinePlayersCountReponse;
        public static event Action<int> OnMaxPlayersReponse;
        /// <summary>
        /// The list comes as one string, left for the handler to parse.
        /// </summary>
        public static event Action<string> OnOnlinePlayersListReponse;
        public static event Action<string> OnServerNameReponse;
        public static event Action OnSendLoginRequest;
        /// <summary>
        /// Response structures are handed to handlers as received; the class neither checks nor
        /// stores them.
        /// </summary>
        public static event Action<LoginReponseStruct> OnLoginReponse;
        public static event Action OnSendLogout;
        public static event Action<string> OnSendPlayerStatRequest;
        public static event Action<PlayerStatReponseStruct> OnPlayerStatReponse;
        public static event Action<string> OnGetPlayerStatRequest;
        /// <summary>
        /// The bool rides along as the second argument, exactly as the raiser passed it.
        /// </summary>
        public static event Action<PlayerStatReponseStruct, bool> OnSendPlayerStat;
        public static event Action<PlayerIsConnectedReponseStruct> OnPlayerIsConnectedReponse;
        /// <summary>
        /// Chat uses one structure for a message received and a different one for a message sent.
        /// </summary>
        public static event Action<ChatMessageForClientStruct> OnReceiveChatMessage;
        public static event Action<ChatMessageForServerStruct> OnSendChatMessage;
        public static event Action OnSendReloadGun;
        public static event Action<string> OnGetReloadGun;
        public static event Action<FireGunStruct> OnSendFireGun;
        public static event Action<FireGunStruct> OnGetFireGun;
        /// <summary>
        /// The structure type is qualified because inside this class the simple name UpdateHealth
        /// would find the method below, not the type; DataBaseReponse is qualified for the same
        /// reason.
        /// </summary>
        public static event Action<Network.PacketsStructures.UpdateHealth> OnUpdateHealth;
        /// <summary>
        /// Hunger and thirst arrive as plain floats.
        /// </summary>
        public static event Action<float> OnUpdateHungerPercent;
        public static event Action<float> OnUpdateThirstPercent;
        public static event Action OnSendDataBaseRequest;
        public static event Action<Network.PacketsStructures.DataBaseReponse> OnDataBaseReponse;
        /// <summary>
        /// Four values, in order: object name, function name, broadcast flag, and a parameter typed
        /// only as object, which each handler must cast for itself.
        /// </summary>
        public static event Action<string, string, bool, object> OnGetSendMessageRemote;
        /// <summary>
        /// All handlers get the same array, so a change one handler makes is seen by those after
        /// it.
        /// </summary>
        public static event Action<Slot[]> OnGetInventoryContentsReponse;
        public static event Action<InventoryContentsByIdReponseStruct> OnGetInventoryContentsByIdReponse;
        public static event Action<DropItemStruct> OnGetDropItem;
        /// <summary>
        /// Removals name their target by a string alone.
        /// </summary>
        public static event Action<string> OnGetRemoveDropItem;
        public static event Action<WorldObjectStruct> OnGetWorldObject;
        public static event Action<string> OnGetRemoveWorldObject;

        public static void PlayerRefreshSituationTimeInMsReponse(int playerRefreshSituationTimeInMs)
        {
            if (OnPlayerRefreshSituationTimeInMsReponse != null)
                OnPlayerRefreshSituationTimeInMsReponse(playerRefreshSituationTimeInMs);
        }

        public static void OnlinePlayersCountReponse(int playersCount)
        {
            if (OnOnlinePlayersCountReponse != null)
                OnOnlinePlayersCountReponse(playersCount);
        }

        public static void MaxPlayersReponse(int maxPlayers)
        {
            if (OnMaxPlayersReponse != null)
                OnMaxPlayersReponse(maxPlayers);
        }

        public static void OnlinePlayersListReponse(string playersJson)
        {
            if (OnOnlinePlayersListReponse != null)
                OnOnlinePlayersListReponse(playersJson);
        }

        public static void ServerNameReponse(string serverName)
        {
            if (OnServerNameReponse != null)
                OnServerNameReponse(serverName);
        }

        public static void SendLoginRequest()
        {
            if (OnSendLoginRequest != null)
                OnSendLoginRequest();
        }

        public static void LoginReponse(LoginReponseStruct reponseResult)
        {
            if (OnLoginReponse != null)
                OnLoginReponse(reponseResult);
        }

        public static void SendLogout()
        {
            if (OnSendLogout != null)
                OnSendLogout();
        }

        public static void SendPlayerStatRequest(string playerName)
        {
            if (OnSendPlayerStatRequest != null)
                OnSendPlayerStatRequest(playerName);
        }

        public static void PlayerStatReponse(PlayerStatReponseStruct playerStat)
        {
            if (OnPlayerStatReponse != null)
                OnPlayerStatReponse(playerStat);
        }

        public static void GetPlayerStatRequest(string playerName)
        {
            if (OnGetPlayerStatRequest != null)
                OnGetPlayerStatRequest(playerName);
        }

        public static void SendPlayerStat(PlayerStatReponseStruct playerStat, bool isSent)
        {
            if (OnSendPlayerStat != null)
                OnSendPlayerStat(playerStat, isSent);
        }

        public static void PlayerIsConnectedReponse(PlayerIsConnectedReponseStruct playerIsConnected)
        {
            if (OnPlayerIsConnectedReponse != null)
                OnPlayerIsConnectedReponse(playerIsConnected);
        }

        public static void ReceiveChatMessage(ChatMessageForClientStruct chatMessage)
        {
            if (OnReceiveChatMessage != null)
                OnReceiveChatMessage(chatMessage);
        }

        public static void SendChatMessage(ChatMessageForServerStruct chatMessage)
        {
            if (OnSendChatMessage != null)
                OnSendChatMessage(chatMessage);
        }

        public static void SendReloadGun()
        {
            if (OnSendReloadGun != null)
                OnSendReloadGun();
        }

        public static void GetReloadGun(string playerName)
        {
            if (OnGetReloadGun != null)
                OnGetReloadGun(playerName);
        }

        public static void SendFireGun(FireGunStruct fireGun)
        {
            if (OnSendFireGun != null)
                OnSendFireGun(fireGun);
        }

        public static void GetFireGun(FireGunStruct fireGun)
        {
            if (OnGetFireGun != null)
                OnGetFireGun(fireGun);
        }

        public static void UpdateHealth(Network.PacketsStructures.UpdateHealth updateHealth)
        {
            if (OnUpdateHealth != null)
                OnUpdateHealth(updateHealth);
        }

        public static void UpdateHungerPercent(float hungerPercent)
        {
            if (OnUpdateHungerPercent != null)
                OnUpdateHungerPercent(hungerPercent);
        }

        public static void UpdateThirstPercent(float thirstPercent)
        {
            if (OnUpdateThirstPercent != null)
                OnUpdateThirstPercent(thirstPercent);
        }

        public static void SendDataBaseRequest()
        {
            if (OnSendDataBaseRequest != null)
                OnSendDataBaseRequest();
        }

        public static void DataBaseReponse(Network.PacketsStructures.DataBaseReponse dataBaseReponse)
        {
            if (OnDataBaseReponse != null)
                OnDataBaseReponse(dataBaseReponse);
        }

        /// <summary>
        /// Arguments are forwarded in the order received; nothing checks the type of the object
        /// parameter.
        /// </summary>
        public static void GetSendMessageRemote(string gameObjectName, string functionName, bool isBroadcastMessage, object param)
        {
            if (OnGetSendMessageRemote != null)
                OnGetSendMessageRemote(gameObjectName, functionName, isBroadcastMessage, param);
        }

        public static void GetInventoryContentsReponse(Slot[] slots)
        {
            if (OnGetInventoryContentsReponse != null)
                OnGetInventoryContentsReponse(slots);
        }

        public static void GetInventoryContentsByIdReponse(InventoryContentsByIdReponseStruct inventoryContentsById)
        {
            if (OnGetInventoryContentsByIdReponse != null)
                OnGetInventoryContentsByIdReponse(inventoryContentsById);
        }

        public static void GetDropItem(DropItemStruct dropItem)
        {
            if (OnGetDropItem != null)
                OnGetDropItem(dropItem);
        }

        public static void GetRemoveDropItem(string dropItemName)
        {
            if (OnGetRemoveDropItem != null)
                OnGetRemoveDropItem(dropItemName);
        }

        public static void GetWorldObject(WorldObjectStruct worldObject)
        {
            if (OnGetWorldObject != null)
                OnGetWorldObject(worldObject);
        }

        public static void GetRemoveWorldObject(string worldObjectName)
        {
            if (OnGetRemoveWorldObject != null)
                OnGetRemoveWorldObject(worldObjectName);
        }
    }
}
