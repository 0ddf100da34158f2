/*
 * Turns raw server buffers into typed events and builds the outgoing requests. Parser reads one
 * leading id byte, casts it to Packets and dispatches to a Get handler. That handler reads its
 * payload from the same BinaryReader, so one buffer can hold several packets back to back. Each
 * Get handler decodes its fields with BinaryReader or the TcpClientEx helpers and passes the
 * result to the matching PacketsManagerEvents call. Each Send method packs its arguments and hands
 * them to the shared ServerManager.Current.TcpManager.ClientSocket, so ServerManager.Current and
 * its ClientSocket must be set before any Send is called.
 */
using System;
using System.IO;
using Assets.Scripts.Database;
using Assets.Scripts.Events;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Scripts.Network
{
    static class PacketsManager
    {
        /// <summary>
        /// Returns true when every byte is consumed, and false on a null or empty buffer, an
        /// unknown id or any exception that reaches the outer catch. Parser ignores the values the
        /// Get handlers return; it continues from wherever the reader stopped. Example: a buffer
        /// holding the OnlinePlayersCountReponse id followed by four bytes is read as the id, then
        /// ReadInt32 takes the four bytes, Position reaches Length, the loop ends and the method
        /// returns true.
        /// </summary>
        public static bool Parser(byte[] packetBytes, TcpClientEx tcpClient = null)
        {
            try
            {
                // A null or empty buffer returns false instead of skipping the loop and reporting
                // true.
                if (packetBytes == null || packetBytes.Length < 1)
                    return false;

                // Disposing the BinaryReader at the end of the using also disposes the stream it
                // wraps.
                using (var reader = new BinaryReader(new TcpClientEx.ReadStream(packetBytes, tcpClient)))
                while (reader.BaseStream.Position <= reader.BaseStream.Length - 1)
                {
                    if (reader.BaseStream.Length - reader.BaseStream.Position < 1)
                        return true;
                    Packets currentPacket;

                    // Each packet starts with a single id byte; the bytes after it, up to the next
                    // id, are read by the handler chosen below.
                    var readerReadByte = reader.ReadByte();
                    try
                    {
                        // The cast accepts any byte value; ids that match no case below fall to
                        // the default branch.
                        currentPacket = (Packets)(readerReadByte);
                    }
                    catch
                    {
                        return false;
                    }

                    switch (currentPacket)
                    {
                        // None is logged but not treated as fatal, so parsing continues with the
                        // next byte.
                        case Packets.None:
                            Debug.LogError("PacketsManager>Parser: Packet None");
                            break;
                            
                        // IsOnline has no payload, so only its id byte is consumed.
                        case Packets.IsOnline:
                            break;

                        case Packets.PlayerRefreshSituationTimeInMsReponse:
                            {
                                GetPlayerRefreshSituationTimeInMsReponse(reader);
                                break;
                            }

                        case Packets.OnlinePlayersCountReponse:
                            {
                                GetOnlinePlayersCountReponse(reader);
                                break;
                            }
                        case Packets.MaxPlayersReponse:
                            {
                                GetMaxPlayersCountReponse(reader);
                                break;
                            }

                        case Packets.ServerNameReponse:
                            {
                                GetServerNameReponse(reader);
                                break;
                            }

                        case Packets.OnlinePlayersListReponse:
                            {
                                GetOnlinePlayersListReponse(reader);
                                break;
                            }

                        case Packets.LoginReponse:
                            {
                                GetLoginReponse(reader);
                                break;
                            }

                        // Unlike the other cases this is a request sent to this client; the
                        // handler passes the requested name on so the game can answer with
                        // SendPlayerStatReponse.
                        case Packets.PlayerStatRequest:
                            {
                                GetPlayerStatRequest(reader);
                                break;
                            }

                        case Packets.PlayerStatReponse:
                            {
                                GetPlayerStatReponse(reader);
                                break;
                            }

                        case Packets.PlayerIsConnectedReponse:
                            {
                                GetPlayerIsConnectedReponse(reader);
                                break;
                            }

                        case Packets.ReceiveChatMessage:
                            {
                                GetReceiveChatMessage(reader);
                                break;
                            }

                        case Packets.ReloadGun:
                            {
                                GetReloadGun(reader);
                                break;
                            }

                        case Packets.FireGun:
                            {
                                GetFireGun(reader);
                                break;
                            }

                        case Packets.UpdateHealth:
                            {
                                GetUpdateHealth(reader);
                                break;
                            }

                        case Packets.UpdateHungerPercent:
                            {
                                GetUpdateHungerPercent(reader);
                                break;
                            }

                        case Packets.UpdateThirstPercent:
                            {
                                GetUpdateThirstPercent(reader);
                                break;
                            }

                        case Packets.DataBaseReponse:
                            {
                                GetDataBaseReponse(reader);
                                break;
                            }

                        // Both remote-message ids share one handler, which receives the id so it
                        // can tell a broadcast from a single send.
                        case Packets.SendMessageRemote:
                            {
                                GetSendMessageRemote(Packets.SendMessageRemote, reader);
                                break;
                            }

                        case Packets.BroadcastMessageRemote:
                            {
                                GetSendMessageRemote(Packets.BroadcastMessageRemote, reader);
                                break;
                            }

                        case Packets.InventoryContentsReponse:
                            {
                                GetInventoryContentsReponse(reader);
                                break;
                            }

                        case Packets.InventoryContentsByIdReponse:
                            {
                                GetInventoryContentsByIdReponse(reader);
                                break;
                            }

                        case Packets.DropItem:
                            {
                                GetDropItem(reader);
                                break;
                            }

                        case Packets.RemoveDropItem:
                            {
                                GetRemoveDropItem(reader);
                                break;
                            }

                        case Packets.WorldObject:
                            {
                                GetWorldObject(reader);
                                break;
                            }

                        case Packets.RemoveWorldObject:
                            {
                                GetRemoveWorldObject(reader);
                                break;
                            }

                        // For an unrecognised id the payload length is unknown, so the start of
                        // the next packet cannot be found and parsing stops with false.
                        default:
                            Debug.LogError("PacketsManager>Parser: Packet unknown");
                            return false;
                    }

                }
                return true;
            }
            catch (Exception exception)
            {
                // Catches what the handlers do not, for example the EndOfStreamException that
                // BinaryReader throws when a payload is shorter than its reader expects in
                // handlers that have no try of their own.
                Debug.LogError("Parser(byte[] packetBytes, TcpClientEx tcpClient): " + exception);
            }

            return false;
        }

        /// <summary>
        /// Sends the id only. The server's answer comes back later through Parser and
        /// GetPlayerRefreshSituationTimeInMsReponse, not as this return value, which only reports
        /// what Send returned.
        /// </summary>
        public static bool SendPlayerRefreshSituationTimeInMsRequest()
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.PlayerRefreshSituationTimeInMsRequest, false);
        }

        /// <summary>
        /// The payload is one 32-bit integer, read little-endian by BinaryReader. With no try here,
        /// a short payload throws up to Parser's catch.
        /// </summary>
        public static bool GetPlayerRefreshSituationTimeInMsReponse(BinaryReader reader)
        {
            var refreshTimeInMs = reader.ReadInt32();
            PacketsManagerEvents.PlayerRefreshSituationTimeInMsReponse(refreshTimeInMs);
            return true;
        }


        public static bool SendOnlinePlayersCountRequest()
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.OnlinePlayersCountRequest, false);
        }

        /// <summary>
        /// Same layout as the refresh-time reply: a single 32-bit integer, with no local error
        /// handling.
        /// </summary>
        public static bool GetOnlinePlayersCountReponse(BinaryReader reader)
        {
            var playersCount = reader.ReadInt32();
            PacketsManagerEvents.OnlinePlayersCountReponse(playersCount);
            return true;
        }

        public static bool SendMaxPlayersRequest()
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.MaxPlayersRequest, false);
        }

        public static bool GetMaxPlayersCountReponse(BinaryReader reader)
        {
            var maxPlayers = reader.ReadInt32();
            PacketsManagerEvents.MaxPlayersReponse(maxPlayers);
            return true;
        }

        public static bool SendOnlinePlayersListRequest()
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.OnlinePlayersListRequest, false);
        }

        /// <summary>
        /// The whole player list arrives as one string and is passed on unchanged for listeners to
        /// interpret.
        /// </summary>
        public static bool GetOnlinePlayersListReponse(BinaryReader reader)
        {
            try
            {
                string playersStr = TcpClientEx.ReadString(reader);
                PacketsManagerEvents.OnlinePlayersListReponse(playersStr);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetOnlinePlayersListReponse(BinaryReader reader): "+exception);
                return false;
            }
        }

        public static bool SendServerNameRequest()
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.ServerNameRequest, false);
        }

        /// <summary>
        /// Unlike the list reply, this has no try, so a failed string read ends the whole Parser
        /// call.
        /// </summary>
        public static bool GetServerNameReponse(BinaryReader reader)
        {
            var serverName = TcpClientEx.ReadString(reader);
            PacketsManagerEvents.ServerNameReponse(serverName);
            return true;
        }

        /// <summary>
        /// The login event is raised before sending, so listeners see it even if Send then fails.
        /// The payload is the PlayerName that Launch assigned to ClientSocket.
        /// </summary>
        public static bool SendLoginRequest()
        {
            PacketsManagerEvents.SendLoginRequest();
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.LoginRequest, ServerManager.Current.TcpManager.ClientSocket.PlayerName, false);
        }

        /// <summary>
        /// Decoded with TcpClientEx.ReadStruct; its Result and Reason fields drive
        /// ServerConnection.OnLoginReponse.
        /// </summary>
        public static bool GetLoginReponse(BinaryReader reader)
        {
            var loginReponse = TcpClientEx.ReadStruct<PacketsStructures.LoginReponseStruct>(reader);
            PacketsManagerEvents.LoginReponse(loginReponse);
            return true;
        }

        /// <summary>
        /// As with login, the event fires before the send is attempted.
        /// </summary>
        public static bool SendLogout()
        {
            PacketsManagerEvents.SendLogout();
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.Logout, false);
        }

        /// <summary>
        /// The name goes out as the payload with no check for null or empty, after the event is
        /// raised.
        /// </summary>
        public static bool SendPlayerStatRequest(string playerName)
        {
            PacketsManagerEvents.SendPlayerStatRequest(playerName);
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.PlayerStatRequest, playerName, false);
        }

        static bool GetPlayerStatReponse(BinaryReader reader)
        {
            try
            {
                var playerStatReponse = TcpClientEx.ReadStruct<PacketsStructures.PlayerStatReponseStruct>(reader);
                PacketsManagerEvents.PlayerStatReponse(playerStatReponse);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetPlayerStatReponse(BinaryReader reader): " + exception);
            }

            return false;
        }

        /// <summary>
        /// An incoming request for this client's stats. A null or empty name is dropped silently
        /// and no event is raised.
        /// </summary>
        static void GetPlayerStatRequest(BinaryReader reader)
        {
            string playerName = TcpClientEx.ReadString(reader);
            if (!String.IsNullOrEmpty(playerName))
            {
                PacketsManagerEvents.GetPlayerStatRequest(playerName);
            }
        }

        /// <summary>
        /// A struct with a null PlayerName is not sent, yet SendPlayerStat is still raised with
        /// false, so listeners hear of every attempt and its outcome.
        /// </summary>
        public static bool SendPlayerStatReponse(PacketsStructures.PlayerStatReponseStruct playerStatReponseStruct)
        {
            bool retVal = false;
            if (playerStatReponseStruct.PlayerName != null)
            {
                retVal = ServerManager.Current.TcpManager.ClientSocket.Send(Packets.PlayerStatReponse, playerStatReponseStruct, false);
            }

            PacketsManagerEvents.SendPlayerStat(playerStatReponseStruct, retVal);

            return retVal;
        }
        
        public static bool SendPlayerIsConnectedRequest(string playerName)
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.PlayerIsConnectedRequest, playerName, false);
        }

        static bool GetPlayerIsConnectedReponse(BinaryReader reader)
        {
            try
            {
                var playerIsConnectedReponseStruct = TcpClientEx.ReadStruct<PacketsStructures.PlayerIsConnectedReponseStruct>(reader);
                PacketsManagerEvents.PlayerIsConnectedReponse(playerIsConnectedReponseStruct);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetPlayerIsConnectedReponse(BinaryReader reader): " + exception);
            }

            return false;
        }
        
        /// <summary>
        /// A message whose text decodes as null or empty returns false without raising
        /// ReceiveChatMessage.
        /// </summary>
        static bool GetReceiveChatMessage(BinaryReader reader)
        {
            try
            {
                var chatMessageForClientStruct = TcpClientEx.ReadStruct<PacketsStructures.ChatMessageForClientStruct>(reader);
                if (string.IsNullOrEmpty(chatMessageForClientStruct.Message))
                    return false;

                PacketsManagerEvents.ReceiveChatMessage(chatMessageForClientStruct);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetReceiveChatMessage(BinaryReader reader): " + exception);
            }

            return false;
        }

        /// <summary>
        /// ChatMessageType is left at its default and For is empty, which sets a public message
        /// apart from the whisper built by SendWhisperChatMessage. Empty text returns false before
        /// any event or send. The sender name comes from the static ServerConnection.PlayerName,
        /// not from the socket's PlayerName.
        /// </summary>
        internal static bool SendSayChatMessage(string message)
        {
            PacketsStructures.ChatMessageForServerStruct chatMessageForServerStruct = new PacketsStructures.ChatMessageForServerStruct()
            {
                For = String.Empty,
                Message = message,
                PlayerName = ServerConnection.PlayerName,
            };

            if (string.IsNullOrEmpty(chatMessageForServerStruct.Message))
                return false;

            PacketsManagerEvents.SendChatMessage(chatMessageForServerStruct);
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.SendChatMessage, chatMessageForServerStruct);
        }

        /// <summary>
        /// Builds the same struct as SendSayChatMessage but with ChatMessageType 1 and the
        /// recipient in For. Any exception is swallowed and reported as false.
        /// </summary>
        internal static bool SendWhisperChatMessage(string message, string forName)
        {
            try
            {
                PacketsStructures.ChatMessageForServerStruct chatMessageForServerStruct = new PacketsStructures.ChatMessageForServerStruct()
                {
                    ChatMessageType = 1,
                    For = forName,
                    Message = message,
                    PlayerName = ServerConnection.PlayerName,
                };

                if (string.IsNullOrEmpty(chatMessageForServerStruct.Message))
                    return false;

                PacketsManagerEvents.SendChatMessage(chatMessageForServerStruct);
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.SendChatMessage, chatMessageForServerStruct);
            }
            catch
            { }

            return false;
        }
        /// <summary>
        /// The payload is only the local player name, and the event fires before sending.
        /// </summary>
        internal static bool SendReloadGun()
        {
            try
            {
                PacketsManagerEvents.SendReloadGun();
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.ReloadGun, ServerManager.Current.TcpManager.ClientSocket.PlayerName);
            }
            catch
            { }
            return false;
        }
        
        /// <summary>
        /// Another player's reload arrives as that player's name. An empty name returns false and
        /// raises no event.
        /// </summary>
        static bool GetReloadGun(BinaryReader reader)
        {
            try
            {
                string playerName = TcpClientEx.ReadString(reader);
                if (string.IsNullOrEmpty(playerName))
                    return false;

                PacketsManagerEvents.GetReloadGun(playerName);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetReloadGun(BinaryReader reader): " + exception);
            }

            return false;
        }
        /// <summary>
        /// Both vectors are converted to Vector3Struct before packing. touched defaults to an empty
        /// string, so TouchedPlayerName is non-null unless a caller passes null.
        /// </summary>
        internal static bool SendFireGun(Vector3 from, Vector3 direction, string touched = "")
        {
            try
            {
                PacketsStructures.Vector3Struct fromvector3Struct = new PacketsStructures.Vector3Struct();
                fromvector3Struct.FromVector3(from);

                PacketsStructures.Vector3Struct dirvector3Struct = new PacketsStructures.Vector3Struct();
                dirvector3Struct.FromVector3(direction);

                PacketsStructures.FireGunStruct fireGunStruct = new PacketsStructures.FireGunStruct()
                {
                    PlayerName = ServerManager.Current.TcpManager.ClientSocket.PlayerName,
                    From = fromvector3Struct,
                    Direction = dirvector3Struct,
                    TouchedPlayerName = touched,
                };


                PacketsManagerEvents.SendFireGun(fireGunStruct);
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.FireGun, fireGunStruct);
            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// Decodes the same FireGunStruct layout that SendFireGun packs.
        /// </summary>
        internal static bool GetFireGun(BinaryReader reader)
        {
            try
            {
                var fireGunStruct = TcpClientEx.ReadStruct<PacketsStructures.FireGunStruct>(reader);
                PacketsManagerEvents.GetFireGun(fireGunStruct);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetFireGun(BinaryReader reader): " + exception);
            }

            return false;
        }
        internal static bool GetUpdateHealth(BinaryReader reader)
        {
            try
            {
                var updateHealthStruct = TcpClientEx.ReadStruct<PacketsStructures.UpdateHealth>(reader);
                PacketsManagerEvents.UpdateHealth(updateHealthStruct);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetUpdateHealth(BinaryReader reader): " + exception);
            }

            return false;
        }
        
        /// <summary>
        /// Reads a single unsigned byte, so the value is 0 to 255 as received. No range check is
        /// made here.
        /// </summary>
        internal static bool GetUpdateHungerPercent(BinaryReader reader)
        {
            try
            {
                var value = reader.ReadByte();
                PacketsManagerEvents.UpdateHungerPercent(value);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetUpdateHungerPercent(BinaryReader reader): " + exception);
            }

            return false;
        }
        internal static bool GetUpdateThirstPercent(BinaryReader reader)
        {
            try
            {
                var value = reader.ReadByte();
                PacketsManagerEvents.UpdateThirstPercent(value);
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetUpdateThirstPercent(BinaryReader reader): " + exception);
            }

            return false;
        }

        /// <summary>
        /// The payload is an empty byte array. newThread is forwarded to Send in the position where
        /// the other senders pass a literal false.
        /// </summary>
        public static bool SendDataBaseRequest(bool newThread = true)
        {
            PacketsManagerEvents.SendDataBaseRequest();
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.DataBaseRequest, new byte[0], newThread);
        }

        /// <summary>
        /// Both DatabaseJson and DatabaseName must be non-empty for the event to fire. Otherwise
        /// false is returned and nothing is logged.
        /// </summary>
        static bool GetDataBaseReponse(BinaryReader reader)
        {
            try
            {
                var dataBaseReponse = TcpClientEx.ReadStruct<PacketsStructures.DataBaseReponse>(reader);
                if (!string.IsNullOrEmpty(dataBaseReponse.DatabaseJson) && !string.IsNullOrEmpty(dataBaseReponse.DatabaseName))
                {
                    PacketsManagerEvents.DataBaseReponse(dataBaseReponse);
                    return true;
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("GetDataBaseReponse(BinaryReader reader): " + exception);
            }

            return false;
        }

        /// <summary>
        /// Layout: game object name, function name, a 32-bit size, then that many bytes of
        /// serialized object. Example: a size of 12 reads 12 bytes and deserializes them with
        /// ByteArrayToObjectDeserialize, while a size of 0 or less passes null as the argument. If
        /// either name is empty, nothing more is read and false is returned. The broadcast flag is
        /// true only for BroadcastMessageRemote.
        /// </summary>
        public static bool GetSendMessageRemote(Packets packet, BinaryReader reader)
        {
            try
            {
                var gameObjectName = TcpClientEx.ReadString(reader);
                var functionName = TcpClientEx.ReadString(reader);

                if (!string.IsNullOrEmpty(functionName) && !string.IsNullOrEmpty(gameObjectName))
                {
                    int size = reader.ReadInt32();
                    if (size > 0)
                    {
                        byte[] buffer = reader.ReadBytes(size);

                        var obj = TcpClientEx.ByteArrayToObjectDeserialize(buffer);
                        PacketsManagerEvents.GetSendMessageRemote(gameObjectName, functionName, packet == Packets.BroadcastMessageRemote, obj);
                    }
                    else
                    {
                        PacketsManagerEvents.GetSendMessageRemote(gameObjectName, functionName, packet == Packets.BroadcastMessageRemote, null);
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("GetSendMessageRemote(BinaryReader reader): " + exception);
            }

            return false;
        }

        public static bool SendInventoryContentsRequest()
        {
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.InventoryContentsRequest, false);
        }

        /// <summary>
        /// Layout: a 16-bit slot count followed by that many Slot structs. Example: a count of 3
        /// fills slots[0], slots[1] and slots[2] in order. A count of zero or less, including a
        /// negative value from a short with its high bit set, logs an error and returns false
        /// without raising the event.
        /// </summary>
        public static bool GetInventoryContentsReponse(BinaryReader reader)
        {
            try
            {
                var sizeSlots = reader.ReadInt16();
                if (sizeSlots > 0)
                {
                    var slots = new Slot[sizeSlots];
                    for (int i = 0; i <= sizeSlots - 1; ++i)
                    {
                        slots[i] = TcpClientEx.ReadStruct<Slot>(reader);
                    }

                    PacketsManagerEvents.GetInventoryContentsReponse(slots);
                    return true;
                }
                else
                {
                    Debug.LogError("GetInventoryContentsReponse(BinaryReader reader)(1): Incorect size.");
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("GetInventoryContentsReponse(BinaryReader reader): " + exception);
            }

            return false;
        }

        /// <summary>
        /// The slot id travels as the four bytes BitConverter produces in the machine's byte order;
        /// for example, 5 becomes 05 00 00 00 on a little-endian machine.
        /// </summary>
        public static bool SendInventoryContentsByIdRequest(int slotId)
        {
            var bytesSlotId = BitConverter.GetBytes(slotId);
            return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.InventoryContentsByIdRequest, bytesSlotId, false);
        }

        public static bool GetInventoryContentsByIdReponse(BinaryReader reader)
        {
            try
            {
                var inventorySlot = TcpClientEx.ReadStruct<PacketsStructures.InventoryContentsByIdReponseStruct>(reader);
                PacketsManagerEvents.GetInventoryContentsByIdReponse(inventorySlot);

                return true;
                
            }
            catch (Exception exception)
            {
                Debug.LogError("GetInventoryContentsByIdReponse(BinaryReader reader): " + exception);
            }

            return false;
        }

        /// <summary>
        /// Both slot ids go inside one struct. Exceptions are logged and reported as false.
        /// </summary>
        public static bool SendMoveItemInInventory(int fromSlotId, int toSlotId)
        {
            try
            {
                PacketsStructures.MoveItemInInventoryStruct moveItemInInventoryStruct = new PacketsStructures.MoveItemInInventoryStruct()
                {
                    IdSlotFrom = fromSlotId,
                    IdSlotTo = toSlotId,
                };

                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.MoveItemInInventory, moveItemInInventoryStruct, false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendMoveItemInInventory(int fromSlotId, int toSlotId): " + exception);
            }

            return false;
        }

        /// <summary>
        /// The DropItem id is used both for this outgoing request and for the incoming packet
        /// handled by GetDropItem. Here the payload is only the slot id's four bytes.
        /// </summary>
        public static bool SendDropItemForServer(int slotId)
        {
            try
            {
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.DropItem, BitConverter.GetBytes(slotId), false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendDropItemForServer(int slotId): " + exception);
            }

            return false;
        }

        public static bool GetDropItem(BinaryReader reader)
        {
            try
            {
                var dropItem = TcpClientEx.ReadStruct<PacketsStructures.DropItemStruct>(reader);

                PacketsManagerEvents.GetDropItem(dropItem);
                
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetDropItem(BinaryReader reader): " + exception);
            }

            return false;
        }

        public static bool SendDropItemsListRequest()
        {
            try
            {
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.DropItemsListRequest, false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendDropItemsListRequest(): " + exception);
            }

            return false;
        }
        /// <summary>
        /// The name is sent as UTF-8 followed by one zero byte, so "box" becomes four bytes.
        /// </summary>
        public static bool SendPickUpDropItem(string itemDropName)
        {
            try
            {
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.PickUpDropItem, System.Text.Encoding.UTF8.GetBytes(itemDropName + '\0'), false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendPickUpDropItem(string itemDropName): " + exception);
            }

            return false;
        }
        /// <summary>
        /// Only the removed item's name is read. There is no empty check, so an empty name is
        /// passed on.
        /// </summary>
        public static bool GetRemoveDropItem(BinaryReader reader)
        {
            try
            {
                var itemDropName = TcpClientEx.ReadString(reader);

                PacketsManagerEvents.GetRemoveDropItem(itemDropName);
                
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetRemoveDropItem(BinaryReader reader): " + exception);
            }

            return false;
        }
        /// <summary>
        /// The slot id is encoded as four BitConverter bytes, as in
        /// SendInventoryContentsByIdRequest.
        /// </summary>
        public static bool SendUseItem(int inventorySlotId)
        {
            try
            {
                var bytesSlotId = BitConverter.GetBytes(inventorySlotId);
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.UseItem, bytesSlotId, false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendUseItem(int inventorySlotId): " + exception);
            }
            return false;
        }
        /// <summary>
        /// Same four-byte slot id payload as SendUseItem, under the SplitItemStack id.
        /// </summary>
        public static bool SendSplitItemStack(int inventorySlotId)
        {
            try
            {
                var bytesSlotId = BitConverter.GetBytes(inventorySlotId);
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.SplitItemStack, bytesSlotId, false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendSplitItemStack(int inventorySlotId): " + exception);
            }
            return false;
        }
        /// <summary>
        /// Sends the id only. Each WorldObject packet that arrives afterwards is decoded as one
        /// struct by GetWorldObject.
        /// </summary>
        public static bool SendWorldObjectsRequest()
        {
            try
            {
                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.WorldObjectsRequest, false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendWorldObjectsRequest(): " + exception);
            }

            return false;
        }

        public static bool GetWorldObject(BinaryReader reader)
        {
            try
            {
                var worldObject = TcpClientEx.ReadStruct<PacketsStructures.WorldObjectStruct>(reader);

                PacketsManagerEvents.GetWorldObject(worldObject);
                
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetWorldObject(BinaryReader reader): " + exception);
            }

            return false;
        }
        /// <summary>
        /// Removal is keyed by a name read as a string, in the same way as GetRemoveDropItem.
        /// </summary>
        public static bool GetRemoveWorldObject(BinaryReader reader)
        {
            try
            {
                var worldObjectName = TcpClientEx.ReadString(reader);

                PacketsManagerEvents.GetRemoveWorldObject(worldObjectName);
                
                return true;
            }
            catch (Exception exception)
            {
                Debug.LogError("GetRemoveWorldObject(BinaryReader reader): " + exception);
            }

            return false;
        }
        /// <summary>
        /// The outgoing WorldObject packet carries a WorldObjectForServerStruct with an id,
        /// position and rotation. Incoming WorldObject packets are decoded as WorldObjectStruct in
        /// GetWorldObject.
        /// </summary>
        public static bool SendWorldObjectForServer(int worldObjectId, Vector3 position, Vector3 rotation)
        {
            try
            {
                PacketsStructures.WorldObjectForServerStruct worldObjectForServerStruct = new PacketsStructures.WorldObjectForServerStruct();
                worldObjectForServerStruct.Position.FromVector3(position);
                worldObjectForServerStruct.Rotation.FromVector3(rotation);
                worldObjectForServerStruct.WorldObjectId = worldObjectId;

                return ServerManager.Current.TcpManager.ClientSocket.Send(Packets.WorldObject, worldObjectForServerStruct, false);
            }
            catch (Exception exception)
            {
                Debug.LogError("SendWorldObjectForServer(int worldObjectId, Vector3 position, Vector3 rotation): " + exception);
            }

            return false;
        }
    }
}
