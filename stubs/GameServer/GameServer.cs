// Stand-in for the game's server, a host these machines lack: plain rules over the client's wire
// format (a code byte, then the fields; strings end in a zero byte), its data in Data/*.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GameServer
{
    public enum Packets : byte
    {
        None = 0, IsOnline, PlayerRefreshSituationTimeInMsRequest, PlayerRefreshSituationTimeInMsReponse,
        SendMessageRemote, BroadcastMessageRemote, OnlinePlayersListRequest, OnlinePlayersListReponse,
        OnlinePlayersCountRequest, OnlinePlayersCountReponse, MaxPlayersRequest, MaxPlayersReponse,
        ServerNameRequest, ServerNameReponse, LoginRequest, LoginReponse, Logout, PlayerStatRequest,
        PlayerStatReponse, PlayerIsConnectedRequest, PlayerIsConnectedReponse, SendChatMessage,
        ReceiveChatMessage, ReloadGun, FireGun, UpdateHealth, UpdateHungerPercent, UpdateThirstPercent,
        UpdateMoney, DataBaseRequest, DataBaseReponse, InventoryContentsRequest, InventoryContentsReponse,
        InventoryContentsByIdRequest, InventoryContentsByIdReponse, MoveItemInInventory, UseItem,
        SplitItemStack, DropItemForServer, DropItem, DropItemsListRequest, PickUpDropItem, RemoveDropItem,
        WorldObjectsRequest, WorldObject, RemoveWorldObject, WorldObjectForServer
    }

    public class Slot
    {
        public int ItemID { get; set; }
        public short Stack { get; set; }
        public int Option1 { get; set; }
        public int Option2 { get; set; }
        public int Option3 { get; set; }

        public Slot Copy()
        {
            return (Slot)MemberwiseClone();
        }
    }

    public class Vector
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
    }

    public class Settings
    {
        public string Name { get; set; }
        public int MaxPlayers { get; set; }
        public int StatRefreshMs { get; set; }
        public Vector Position { get; set; }
        public float Health { get; set; }
        public byte Hunger { get; set; }
        public byte Thirst { get; set; }
        public int Money { get; set; }
        public int UseGain { get; set; }
        public int InventorySize { get; set; }
        public List<Slot> Inventory { get; set; }
    }

    public class CatalogueEntry
    {
        public int ID { get; set; }
        public int ItemType { get; set; }
        public int ItemID { get; set; }
        public float Damage { get; set; }
        public int MagazineSize { get; set; }
        public int AmmoItemId { get; set; }
        public float Health { get; set; }
        public bool CanDestroyWithGun { get; set; }
        public string PrefabName { get; set; }
    }

    public class Player
    {
        public string Name;
        public Client Client;
        public Vector Position = new Vector();
        public Vector Direction = new Vector();
        public Vector Rotation = new Vector();
        public Vector HeadRotation = new Vector();
        public bool Jump, Walk, Fire2;
        public float Health;
        public byte Hunger, Thirst;
        public int Money;
        public int EquipedSlotId = -1;
        public Slot[] Inventory;
    }

    public class Client
    {
        public TcpClient TcpClient;
        public Player Player;

        public void Send(byte[] packet)
        {
            try
            {
                lock (this)
                    TcpClient.GetStream().Write(packet, 0, packet.Length);
            }
            catch (Exception)
            {
            }
        }
    }

    public class Placed
    {
        public string Name;
        public int Id;
        public Slot Slot;
        public Vector Position;
        public Vector Rotation;
        public float Health;
    }

    public class Server
    {
        private static readonly string[] Catalogues = { "EquipmentsDB", "ItemsDB", "UnitsDB", "VehiclesDB", "WeaponsDB", "WorldObjectsDB" };
        private readonly object _lock = new object();
        private readonly string _dataDir;
        private readonly Settings _settings;
        private readonly List<CatalogueEntry> _items, _weapons, _worldObjects;
        private readonly Dictionary<string, Player> _players = new Dictionary<string, Player>();
        private readonly List<Client> _clients = new List<Client>();
        private readonly List<Placed> _drops = new List<Placed>();
        private readonly List<Placed> _placed = new List<Placed>();
        private TcpListener _listener;
        private int _counter;

        public Server(string dataDir)
        {
            _dataDir = dataDir;
            _settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(Path.Combine(dataDir, "Settings.json")));
            _items = Catalogue("ItemsDB", "Items");
            _weapons = Catalogue("WeaponsDB", "Weapons");
            _worldObjects = Catalogue("WorldObjectsDB", "WorldObjects");
        }

        private List<CatalogueEntry> Catalogue(string file, string list)
        {
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(Path.Combine(_dataDir, file + ".json"))))
                return JsonSerializer.Deserialize<List<CatalogueEntry>>(document.RootElement.GetProperty(list).GetRawText());
        }

        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_lock)
            {
                foreach (Client client in _clients)
                    client.TcpClient.Close();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = new Client { TcpClient = _listener.AcceptTcpClient() };
                    lock (_lock)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(Client client)
        {
            try
            {
                NetworkStream stream = client.TcpClient.GetStream();
                var buffer = new byte[65536];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var reader = new BinaryReader(new MemoryStream(buffer, 0, read));
                    try
                    {
                        while (reader.BaseStream.Position < reader.BaseStream.Length)
                        {
                            lock (_lock)
                                Handle(client, (Packets)reader.ReadByte(), reader);
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        Console.WriteLine("A packet was cut short; the rest of this read is dropped.");
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine("Connection error: " + exception.Message);
            }
            lock (_lock)
            {
                _clients.Remove(client);
                Offline(client);
            }
        }

        private void Offline(Client client)
        {
            if (client.Player != null)
            {
                Console.WriteLine(client.Player.Name + " is offline");
                client.Player.Client = null;
                client.Player = null;
            }
        }

        private IEnumerable<Player> Online
        {
            get { return _players.Values.Where(p => p.Client != null); }
        }

        private void Print(Client client, Packets packet, params object[] fields)
        {
            Console.WriteLine((client.Player != null ? client.Player.Name : "-") + " " + packet + " " + string.Join(" ", fields));
        }

        private void Handle(Client client, Packets packet, BinaryReader reader)
        {
            Player player = client.Player;
            switch (packet)
            {
                case Packets.LoginRequest:
                {
                    string name = ReadString(reader);
                    Print(client, packet, name);
                    string reason = string.IsNullOrWhiteSpace(name) ? "Empty name." : _players.ContainsKey(name) && _players[name].Client != null ? "Already online." : null;
                    client.Send(Build(Packets.LoginReponse, reason == null, reason ?? string.Empty));
                    if (reason == null)
                    {
                        if (!_players.TryGetValue(name, out player))
                        {
                            player = NewPlayer(name);
                            _players[name] = player;
                        }
                        player.Client = client;
                        client.Player = player;
                    }
                    return;
                }
                case Packets.PlayerRefreshSituationTimeInMsRequest:
                    Print(client, packet);
                    client.Send(Build(Packets.PlayerRefreshSituationTimeInMsReponse, _settings.StatRefreshMs));
                    return;
                case Packets.MaxPlayersRequest:
                    Print(client, packet);
                    client.Send(Build(Packets.MaxPlayersReponse, _settings.MaxPlayers));
                    return;
                case Packets.ServerNameRequest:
                    Print(client, packet);
                    client.Send(Build(Packets.ServerNameReponse, _settings.Name));
                    return;
                case Packets.OnlinePlayersCountRequest:
                    Print(client, packet);
                    client.Send(Build(Packets.OnlinePlayersCountReponse, Online.Count()));
                    return;
                case Packets.OnlinePlayersListRequest:
                    Print(client, packet);
                    client.Send(Build(Packets.OnlinePlayersListReponse, JsonSerializer.Serialize(Online.Select(p => p.Name))));
                    return;
                case Packets.PlayerIsConnectedRequest:
                {
                    string name = ReadString(reader);
                    Print(client, packet, name);
                    client.Send(Build(Packets.PlayerIsConnectedReponse, name, Online.Any(p => p.Name == name)));
                    return;
                }
                case Packets.DataBaseRequest:
                    Print(client, packet);
                    client.Send(Catalogues.SelectMany(c => Build(Packets.DataBaseReponse, c, File.ReadAllText(Path.Combine(_dataDir, c + ".json")))).ToArray());
                    return;
                case Packets.Logout:
                    Print(client, packet);
                    Offline(client);
                    return;
            }

            if (player == null)
            {
                Print(client, packet, "(not logged in)");
                return;
            }

            switch (packet)
            {
                case Packets.PlayerStatRequest:
                {
                    string name = ReadString(reader);
                    Print(client, packet, name);
                    Player target;
                    if (_players.TryGetValue(name, out target))
                        client.Send(Stat(target));
                    break;
                }
                case Packets.PlayerStatReponse:
                {
                    ReadString(reader);
                    player.Position = ReadVector(reader);
                    player.Direction = ReadVector(reader);
                    player.Rotation = ReadVector(reader);
                    player.HeadRotation = ReadVector(reader);
                    player.Jump = reader.ReadInt32() != 0;
                    player.Walk = reader.ReadInt32() != 0;
                    player.Fire2 = reader.ReadInt32() != 0;
                    reader.ReadBytes(4 + 1 + 1 + 4);
                    player.EquipedSlotId = reader.ReadInt32();
                    reader.ReadInt32();
                    Print(client, packet, player.Position.X, player.Position.Y, player.Position.Z, "slot", player.EquipedSlotId);
                    SendOthers(player, Stat(player));
                    break;
                }
                case Packets.InventoryContentsRequest:
                {
                    Print(client, packet);
                    var bytes = new MemoryStream();
                    var writer = new BinaryWriter(bytes);
                    writer.Write((byte)Packets.InventoryContentsReponse);
                    writer.Write((short)player.Inventory.Length);
                    foreach (Slot slot in player.Inventory)
                        WriteSlot(writer, slot, false);
                    client.Send(bytes.ToArray());
                    break;
                }
                case Packets.InventoryContentsByIdRequest:
                {
                    int slotId = reader.ReadInt32();
                    Print(client, packet, slotId);
                    if (slotId >= 0 && slotId < player.Inventory.Length)
                        SendSlot(player, slotId);
                    break;
                }
                case Packets.MoveItemInInventory:
                {
                    int from = reader.ReadInt32(), to = reader.ReadInt32();
                    Print(client, packet, from, to);
                    if (from != to && InRange(player, from) && InRange(player, to))
                    {
                        Slot temp = player.Inventory[from];
                        player.Inventory[from] = player.Inventory[to];
                        player.Inventory[to] = temp;
                        SendSlot(player, from);
                        SendSlot(player, to);
                    }
                    break;
                }
                case Packets.UseItem:
                {
                    int slotId = reader.ReadInt32();
                    Print(client, packet, slotId);
                    CatalogueEntry item = InRange(player, slotId) ? Item(player.Inventory[slotId].ItemID) : null;
                    if (item == null)
                        break;
                    if (item.ItemType == 1)
                    {
                        player.Hunger = (byte)Math.Min(100, player.Hunger + _settings.UseGain);
                        client.Send(Build(Packets.UpdateHungerPercent, player.Hunger));
                    }
                    else if (item.ItemType == 2)
                    {
                        player.Thirst = (byte)Math.Min(100, player.Thirst + _settings.UseGain);
                        client.Send(Build(Packets.UpdateThirstPercent, player.Thirst));
                    }
                    else if (item.ItemType == 3)
                    {
                        player.Health = Math.Min(100, player.Health + _settings.UseGain);
                        SendAll(Build(Packets.UpdateHealth, player.Name, player.Health));
                    }
                    else
                    {
                        break;
                    }
                    Take(player, slotId, 1);
                    break;
                }
                case Packets.SplitItemStack:
                {
                    int slotId = reader.ReadInt32();
                    Print(client, packet, slotId);
                    int empty = Array.FindIndex(player.Inventory, s => s.ItemID <= 0);
                    if (InRange(player, slotId) && player.Inventory[slotId].Stack > 1 && empty >= 0)
                    {
                        Slot half = player.Inventory[slotId].Copy();
                        half.Stack = (short)(player.Inventory[slotId].Stack / 2);
                        player.Inventory[slotId].Stack -= half.Stack;
                        player.Inventory[empty] = half;
                        SendSlot(player, slotId);
                        SendSlot(player, empty);
                    }
                    break;
                }
                case Packets.DropItem:
                {
                    int slotId = reader.ReadInt32();
                    Print(client, packet, slotId);
                    if (InRange(player, slotId) && player.Inventory[slotId].ItemID > 0)
                    {
                        double yaw = player.Rotation.Y * Math.PI / 180.0;
                        var drop = new Placed
                        {
                            Name = "Drop" + (++_counter),
                            Slot = player.Inventory[slotId],
                            Position = new Vector { X = player.Position.X + (float)(Math.Sin(yaw) * 1.5), Y = player.Position.Y, Z = player.Position.Z + (float)(Math.Cos(yaw) * 1.5) }
                        };
                        player.Inventory[slotId] = new Slot();
                        _drops.Add(drop);
                        SendSlot(player, slotId);
                        SendAll(DropPacket(drop));
                    }
                    break;
                }
                case Packets.DropItemsListRequest:
                    Print(client, packet);
                    foreach (Placed drop in _drops)
                        client.Send(DropPacket(drop));
                    break;
                case Packets.PickUpDropItem:
                {
                    string name = ReadString(reader);
                    Print(client, packet, name);
                    Placed drop = _drops.FirstOrDefault(d => d.Name == name);
                    int slotId = drop == null ? -1 : Array.FindIndex(player.Inventory, s => s.ItemID <= 0);
                    if (slotId >= 0)
                    {
                        player.Inventory[slotId] = drop.Slot;
                        _drops.Remove(drop);
                        SendSlot(player, slotId);
                        SendAll(Build(Packets.RemoveDropItem, name));
                    }
                    break;
                }
                case Packets.WorldObjectsRequest:
                    Print(client, packet);
                    foreach (Placed placed in _placed)
                        client.Send(WorldObjectPacket(placed));
                    break;
                case Packets.WorldObject:
                {
                    int id = reader.ReadInt32();
                    Vector position = ReadVector(reader), rotation = ReadVector(reader);
                    Print(client, packet, id, position.X, position.Y, position.Z, rotation.Y);
                    CatalogueEntry worldObject = _worldObjects.FirstOrDefault(w => w.ID == id);
                    int slotId = worldObject == null ? -1 : Array.FindIndex(player.Inventory, s => s.ItemID == worldObject.ItemID);
                    if (slotId >= 0)
                    {
                        Take(player, slotId, 1);
                        var placed = new Placed { Name = worldObject.PrefabName + "_" + (++_counter), Id = id, Position = position, Rotation = rotation, Health = worldObject.Health };
                        _placed.Add(placed);
                        SendAll(WorldObjectPacket(placed));
                    }
                    break;
                }
                case Packets.SendChatMessage:
                {
                    byte type = reader.ReadByte();
                    ReadString(reader);
                    string target = ReadString(reader), message = ReadString(reader);
                    Print(client, packet, type, target, message);
                    if (type == 1)
                    {
                        byte[] whisper = Build(Packets.ReceiveChatMessage, 1f, 0.5f, 1f, 1f, player.Name + " to " + target + ": " + message);
                        foreach (Player p in Online.Where(p => p.Name == target || p == player))
                            p.Client.Send(whisper);
                    }
                    else
                    {
                        SendAll(Build(Packets.ReceiveChatMessage, 1f, 1f, 1f, 1f, player.Name + ": " + message));
                    }
                    break;
                }
                case Packets.ReloadGun:
                {
                    Print(client, packet, ReadString(reader));
                    Slot gun = Equipped(player);
                    CatalogueEntry weapon = EquippedWeapon(gun);
                    if (weapon == null)
                        break;
                    for (int i = 0; i < player.Inventory.Length && gun.Option1 < weapon.MagazineSize; i++)
                    {
                        if (player.Inventory[i].ItemID == weapon.AmmoItemId && player.Inventory[i].Stack > 0)
                        {
                            int rounds = Math.Min(player.Inventory[i].Stack, weapon.MagazineSize - gun.Option1);
                            gun.Option1 += rounds;
                            Take(player, i, rounds);
                        }
                    }
                    SendSlot(player, player.EquipedSlotId);
                    SendOthers(player, Build(Packets.ReloadGun, player.Name));
                    break;
                }
                case Packets.FireGun:
                {
                    ReadString(reader);
                    Vector from = ReadVector(reader), direction = ReadVector(reader);
                    string touched = ReadString(reader);
                    Print(client, packet, touched);
                    Slot gun = Equipped(player);
                    CatalogueEntry weapon = EquippedWeapon(gun);
                    if (weapon == null)
                        break;
                    gun.Option1 = Math.Max(0, gun.Option1 - 1);
                    SendOthers(player, Build(Packets.FireGun, player.Name, from, direction, touched));
                    Player victim;
                    Placed placed = _placed.FirstOrDefault(p => p.Name == touched);
                    if (_players.TryGetValue(touched, out victim) && victim.Client != null)
                    {
                        victim.Health = Math.Max(0, victim.Health - weapon.Damage);
                        SendAll(Build(Packets.UpdateHealth, victim.Name, victim.Health));
                    }
                    else if (placed != null && _worldObjects.First(w => w.ID == placed.Id).CanDestroyWithGun)
                    {
                        placed.Health -= weapon.Damage;
                        if (placed.Health <= 0)
                        {
                            _placed.Remove(placed);
                            SendAll(Build(Packets.RemoveWorldObject, placed.Name));
                        }
                    }
                    break;
                }
                default:
                    Print(client, packet, "(unknown; the rest of this read is dropped)");
                    reader.BaseStream.Position = reader.BaseStream.Length;
                    break;
            }
        }

        /// <summary>
        /// Sends SendMessageRemote or BroadcastMessageRemote to every client; the value is an int, a
        /// bool or else a string.
        /// </summary>
        public void Remote(bool broadcast, string name, string function, string value)
        {
            byte[] parameter = new byte[0];
            if (value != null)
            {
                int number;
                bool flag;
                object boxed = int.TryParse(value, out number) ? number : bool.TryParse(value, out flag) ? flag : (object)value;
#pragma warning disable SYSLIB0011
                var stream = new MemoryStream();
                new BinaryFormatter().Serialize(stream, boxed);
#pragma warning restore SYSLIB0011
                parameter = stream.ToArray();
            }
            lock (_lock)
            {
                var bytes = Build(broadcast ? Packets.BroadcastMessageRemote : Packets.SendMessageRemote, name, function, parameter.Length).Concat(parameter).ToArray();
                foreach (Client client in _clients)
                    client.Send(bytes);
            }
        }

        private Player NewPlayer(string name)
        {
            var inventory = new Slot[_settings.InventorySize];
            for (int i = 0; i < inventory.Length; i++)
                inventory[i] = i < _settings.Inventory.Count ? _settings.Inventory[i].Copy() : new Slot();
            return new Player
            {
                Name = name,
                Position = new Vector { X = _settings.Position.X, Y = _settings.Position.Y, Z = _settings.Position.Z },
                Health = _settings.Health,
                Hunger = _settings.Hunger,
                Thirst = _settings.Thirst,
                Money = _settings.Money,
                Inventory = inventory
            };
        }

        private CatalogueEntry Item(int id)
        {
            return _items.FirstOrDefault(i => i.ID == id);
        }

        private static bool InRange(Player player, int slotId)
        {
            return slotId >= 0 && slotId < player.Inventory.Length;
        }

        private static Slot Equipped(Player player)
        {
            return InRange(player, player.EquipedSlotId) ? player.Inventory[player.EquipedSlotId] : null;
        }

        private CatalogueEntry EquippedWeapon(Slot gun)
        {
            return gun == null ? null : _weapons.FirstOrDefault(w => w.ItemID == gun.ItemID);
        }

        private void Take(Player player, int slotId, int count)
        {
            player.Inventory[slotId].Stack -= (short)count;
            if (player.Inventory[slotId].Stack <= 0)
                player.Inventory[slotId] = new Slot();
            SendSlot(player, slotId);
        }

        private void SendSlot(Player player, int slotId)
        {
            var bytes = new MemoryStream();
            var writer = new BinaryWriter(bytes);
            writer.Write((byte)Packets.InventoryContentsByIdReponse);
            writer.Write(slotId);
            WriteSlot(writer, player.Inventory[slotId], true);
            player.Client.Send(bytes.ToArray());
        }

        private void SendAll(byte[] packet)
        {
            foreach (Player p in Online.ToList())
                p.Client.Send(packet);
        }

        private void SendOthers(Player player, byte[] packet)
        {
            foreach (Player p in Online.Where(p => p != player).ToList())
                p.Client.Send(packet);
        }

        private byte[] Stat(Player p)
        {
            Slot equipped = Equipped(p);
            return Build(Packets.PlayerStatReponse, p.Name, p.Position, p.Direction, p.Rotation, p.HeadRotation, p.Jump, p.Walk, p.Fire2,
                p.Health, p.Hunger, p.Thirst, p.Money, p.EquipedSlotId, equipped != null && equipped.ItemID > 0 ? equipped.ItemID : -1);
        }

        private static byte[] DropPacket(Placed drop)
        {
            var bytes = new MemoryStream();
            var writer = new BinaryWriter(bytes);
            writer.Write(Build(Packets.DropItem, drop.Name));
            WriteSlot(writer, drop.Slot, true);
            WriteVector(writer, drop.Position);
            return bytes.ToArray();
        }

        private static byte[] WorldObjectPacket(Placed placed)
        {
            return Build(Packets.WorldObject, placed.Name, placed.Id, placed.Position, placed.Rotation);
        }

        /// <summary>
        /// A Slot read as a whole struct has 2 bytes of padding after Stack; read field by field it
        /// has none.
        /// </summary>
        private static void WriteSlot(BinaryWriter writer, Slot slot, bool whole)
        {
            writer.Write(slot.ItemID);
            writer.Write(slot.Stack);
            if (whole)
                writer.Write((short)0);
            writer.Write(slot.Option1);
            writer.Write(slot.Option2);
            writer.Write(slot.Option3);
        }

        /// <summary>
        /// The code, then each field: a string as UTF-8 ending in a zero byte, a bool as 4 bytes.
        /// </summary>
        public static byte[] Build(Packets packet, params object[] fields)
        {
            var bytes = new MemoryStream();
            var writer = new BinaryWriter(bytes);
            writer.Write((byte)packet);
            foreach (object field in fields)
            {
                if (field is string)
                    writer.Write(Encoding.UTF8.GetBytes((string)field + '\0'));
                else if (field is bool)
                    writer.Write((bool)field ? 1 : 0);
                else if (field is int)
                    writer.Write((int)field);
                else if (field is float)
                    writer.Write((float)field);
                else if (field is byte)
                    writer.Write((byte)field);
                else if (field is Vector)
                    WriteVector(writer, (Vector)field);
            }
            return bytes.ToArray();
        }

        private static void WriteVector(BinaryWriter writer, Vector vector)
        {
            writer.Write(vector.X);
            writer.Write(vector.Y);
            writer.Write(vector.Z);
        }

        private static Vector ReadVector(BinaryReader reader)
        {
            return new Vector { X = reader.ReadSingle(), Y = reader.ReadSingle(), Z = reader.ReadSingle() };
        }

        private static string ReadString(BinaryReader reader)
        {
            var bytes = new List<byte>();
            byte b;
            while ((b = reader.ReadByte()) != 0)
                bytes.Add(b);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
