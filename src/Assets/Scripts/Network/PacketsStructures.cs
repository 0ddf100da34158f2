/*
 * Plain data structs that travel between PacketsManager and the PacketsManagerEvents handlers,
 * grouped inside one static container class. Unity's Vector3 and Quaternion are carried as
 * separate float fields in Vector3Struct and QuaternionStruct, which convert to and from the
 * engine types. The other structs embed these, or Slot values from the database namespace,
 * alongside names, flags and numbers.
 */
using Assets.Scripts.Database;
using UnityEngine;

namespace Assets.Scripts.Network
{
    internal static class PacketsStructures
    {
        /// <summary>
        /// Copies the components one by one. FromVector3 changes the struct in place, so it only
        /// has an effect when called on a variable or field, as in
        /// playerStat.Position.FromVector3(...), and not on a copy.
        /// </summary>
        internal struct Vector3Struct
        {
            public float X;
            public float Y;
            public float Z;

            internal Vector3 ToVector3()
            {
                return new Vector3(this.X, this.Y, this.Z);
            }

            internal void FromVector3(Vector3 vector3)
            {
                this.X = vector3.x;
                this.Y = vector3.y;
                this.Z = vector3.z;
            }
        }

        /// <summary>
        /// All four components are kept exactly as given, with no normalization in either
        /// direction, so a non-unit quaternion round-trips unchanged.
        /// </summary>
        internal struct QuaternionStruct
        {
            public float X;
            public float Y;
            public float Z;
            public float W;

            internal Quaternion ToQuaternion()
            {
                return new Quaternion(this.X, this.Y, this.Z, this.W);
            }

            internal void FromQuaternion(Quaternion quaternion)
            {
                this.X = quaternion.x;
                this.Y = quaternion.y;
                this.Z = quaternion.z;
                this.W = quaternion.w;
            }
        }

        internal struct ChatMessageForClientStruct
        {
            public Color Color;
            public string Message;
        }

        internal struct ChatMessageForServerStruct
        {
            public byte ChatMessageType;
            public string PlayerName;
            public string For;
            public string Message;
        }

        internal struct DataBaseReponse
        {
            public string DatabaseName;
            public string DatabaseJson;
        }

        public struct DropItemStruct
        {
            public string Name;
            public Slot ItemSlot;
            public Vector3Struct Position;
        }

        internal struct FireGunStruct
        {
            public string PlayerName;
            public Vector3Struct From;
            public Vector3Struct Direction;
            public string TouchedPlayerName;
        }

        public struct InventoryContentsByIdReponseStruct
        {
            public int IdSlot;
            public Slot Slot;
        }

        public struct LoginReponseStruct
        {
            public bool Result;
            public string Reason;
        }

        public struct MoveItemInInventoryStruct
        {
            public int IdSlotFrom;
            public int IdSlotTo;
        }

        internal struct PlayerIsConnectedReponseStruct
        {
            public string PlayerName;
            public bool IsConnected;
        }

        /// <summary>
        /// Used both for the local player's outgoing state and for other players' incoming state.
        /// GameObjectNetworkManager fills only part of it when sending, and EquipedSlotId is -1
        /// there when the player has no PlayerInventory.
        /// </summary>
        internal struct PlayerStatReponseStruct
        {
            public string PlayerName;
            public Vector3Struct Position;
            public Vector3Struct Direction;
            public Vector3Struct Rotation;
            public Vector3Struct HeadRotation;
            public bool Jump;
            public bool Walk;
            public bool Fire2;
            public float Health;
            public byte HungerPercent;
            public byte ThirstPercent;
            public int Money;
            public int EquipedSlotId;
            public int EquipedItemId;
        }

        internal struct UpdateHealth
        {
            public string PlayerName;
            public float Health;
        }

        public struct WorldObjectForServerStruct
        {
            public int WorldObjectId;
            public Vector3Struct Position;
            public Vector3Struct Rotation;
        }

        /// <summary>
        /// Name is the key under which the spawned object is stored in
        /// GameObjectNetworkManager.GameObjectsNetwork. WorldObjectId selects the database record
        /// whose PrefabName gives the prefab to load.
        /// </summary>
        public struct WorldObjectStruct
        {
            public string Name;
            public int WorldObjectId;
            public Vector3Struct Position;
            public Vector3Struct Rotation;
        }
    }
}
