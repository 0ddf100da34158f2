/*
 * Packet type codes for the client-server protocol, plus a flag set for TCP clients. Many codes
 * come as Request/Reponse pairs, while others such as Logout, FireGun or DropItem have no paired
 * member.
 */
using System;
using static Assets.Scripts.Network.PacketsStructures;
using Assets.Scripts.Events;

namespace Assets.Scripts.Network
{
    /// <summary>
    /// Byte-backed, and each value follows declaration order from None = 0. Inserting or reordering
    /// a member shifts every later code, and both ends must agree on these values.
    /// </summary>
    enum Packets : byte
    {
        None = 0,
        IsOnline,
        PlayerRefreshSituationTimeInMsRequest,
        PlayerRefreshSituationTimeInMsReponse,
        SendMessageRemote,
        BroadcastMessageRemote,
        OnlinePlayersListRequest,
        OnlinePlayersListReponse,
        OnlinePlayersCountRequest,
        OnlinePlayersCountReponse,
        MaxPlayersRequest,
        MaxPlayersReponse,
        ServerNameRequest,
        ServerNameReponse,
        LoginRequest,
        LoginReponse,
        Logout,
        PlayerStatRequest,
        PlayerStatReponse,
        PlayerIsConnectedRequest,
        PlayerIsConnectedReponse,
        SendChatMessage,
        ReceiveChatMessage,
        ReloadGun,
        FireGun,
        UpdateHealth,
        UpdateHungerPercent,
        UpdateThirstPercent,
        UpdateMoney,
        DataBaseRequest,
        DataBaseReponse,
        InventoryContentsRequest,
        InventoryContentsReponse,
        InventoryContentsByIdRequest,
        InventoryContentsByIdReponse,
        MoveItemInInventory,
        UseItem,
        SplitItemStack,
        DropItemForServer,
        DropItem,
        DropItemsListRequest,
        PickUpDropItem,
        RemoveDropItem,
        WorldObjectsRequest,
        WorldObject,
        RemoveWorldObject,
        WorldObjectForServer
	};

    /// <summary>
    /// Marked as flags, so values combine with bitwise OR; None means no flag is set.
    /// </summary>
    [Flags]
    public enum TcpClientFlag
    {
        None = 0,
        Player = 0x1,
    };
}
