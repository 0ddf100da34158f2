/*
 * Checks how the client mirrors objects the server reports: a second player connected through
 * RawClient, a dropped item, and a method the server asks to run on a named object. Bob is driven
 * by raw packets while the test watches the scene for the GameObject named after him and its
 * ArmBase children. Stat replies Alice sends are counted through a handler on
 * PacketsManagerEvents.OnSendPlayerStat, removed in a finally block.
 */
using System.Linq;
using Assets.Scripts.Events;
using PacketsStructures = Assets.Scripts.Network.PacketsStructures;
using Assets.Scripts.Player;
using GameServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class NetworkObjectTests
    {
        [Fact]
        public void OtherPlayersFollowTheirStatsShotsAndReloadsUntilGone()
        {
            int ownStats = 0;
            System.Action<PacketsStructures.PlayerStatReponseStruct, bool> onStat = (stat, sent) => ownStats++;
            PacketsManagerEvents.OnSendPlayerStat += onStat;
            try
            {
                Harness.Ready("Alice");
                Harness.Until(() => GameObject.Find("ServerConnectionPrefab").GetComponent<ServerConnection>().IsConnected);

                using (var bob = new RawClient("Bob"))
                {
                    // Each attempt resends Bob's stat packet and waits three frames. The wait ends
                    // once Bob's object exists and his gun reports Fire2Input.
                    Harness.Until(() =>
                    {
                        // Position (5, 1, 5) and a yaw of 90 degrees are checked below once Bob
                        // appears.
                        bob.Send(Packets.PlayerStatReponse, " ", new Vector { X = 5, Y = 1, Z = 5 }, new Vector(), new Vector { Y = 90 }, new Vector(),
                            false, false, true, 0f, (byte)0, (byte)0, 0, 0, 0);
                        Harness.Frames(3);
                        return GameObject.Find("Bob") && GameObject.Find("Bob").GetComponentsInChildren<ArmBase>().Any(a => a.Fire2Input);
                    });
                    GameObject other = GameObject.Find("Bob");
                    Assert.Equal("PlayerNetwork", other.tag);
                    Assert.Equal(new Vector3(5, 1, 5), other.transform.position);
                    Assert.Equal(90, other.transform.eulerAngles.y, 2);
                    Assert.Equal(100, other.GetComponent<PlayerInfo>().Health);
                    ArmBase gun = other.GetComponentsInChildren<ArmBase>()[0];
                    // The remote player's gun must not be marked as controlled locally, though it
                    // follows his aiming flag.
                    Assert.False(gun.IsControled);
                    Assert.True(gun.Fire2Input);

                    bob.Send(Packets.FireGun, "Bob", new Vector { X = 5, Y = 1, Z = 5 }, new Vector { Z = 1 }, string.Empty);
                    Harness.Until(() => gun.animation.Played.Contains("fire"));
                    bob.Send(Packets.ReloadGun, "Bob");
                    Harness.Until(() => gun.animation.Played.Contains("reload"));

                    // Waits until Bob has received something and Alice has sent at least one stat
                    // of her own.
                    Harness.Until(() => bob.Read().Length > 0 && ownStats > 0);
                }

                // Reporting Bob as disconnected must remove his object from the scene.
                Harness.Feed(Packets.PlayerIsConnectedReponse, "Bob", false);
                Harness.Until(() => !GameObject.Find("Bob"));

                // With the refresh interval at 60000 ms, a stat request naming Bob sends nothing
                // within 20 frames. A request naming Alice sends exactly one reply within two
                // frames.
                Harness.Feed(Packets.PlayerRefreshSituationTimeInMsReponse, 60000);
                int sent = ownStats;
                Harness.Feed(Packets.PlayerStatRequest, "Bob");
                Harness.Frames(20);
                Assert.Equal(sent, ownStats);
                Harness.Feed(Packets.PlayerStatRequest, "Alice");
                Harness.Frames(2);
                Assert.Equal(sent + 1, ownStats);
            }
            finally
            {
                PacketsManagerEvents.OnSendPlayerStat -= onStat;
            }
        }

        [Fact]
        public void ADroppedItemShowsItsIconAndNameAndIsPickedUp()
        {
            Harness.Ready("Alice");
            // With the camera pitched 10 degrees, the dropped ammo lands at (0, 1, 1.5), textured
            // "ammo" and labelled with its name and count.
            GameObject.Find("Main Camera").transform.localEulerAngles = new Vector3(10, 0, 0);
            PlayerInventory.DropItem(1);
            Harness.Until(() => GameObject.Find("Drop1"));
            GameObject drop = GameObject.Find("Drop1");
            Assert.Equal("ammo", drop.renderer.material.mainTexture.name);
            Assert.Equal(new Vector3(0, 1, 1.5f), drop.transform.position);
            Harness.Until(() => Engine.Controls.Any(c => c.Kind == "Label" && c.Text == "Pickup Rifle ammo (x60)"));

            // Interact picks the drop up: its object goes and item 2 is back in slot 1.
            Harness.Press("Interact");
            Harness.Until(() => !GameObject.Find("Drop1") && PlayerInventory.Inventory[1].ItemID == 2);
        }

        [Fact]
        public void TheServerCallsAMethodOnANamedObject()
        {
            Harness.Ready("Alice");
            // Asks the client to call UseItem on Alice with argument "2", which must raise her
            // hunger to 100.
            Harness.Server.Remote(false, "Alice", "UseItem", "2");
            Harness.Until(() => GameObject.Find("Alice").GetComponent<PlayerInfo>().Hunger == 100);

            // A call whose payload is a binary-serialized List<int> is passed straight to Parser.
            // The SerializationException must be logged rather than escape the call.
            byte[] payload = Assets.Scripts.Network.TcpClientEx.ObjectToByteArraySerialize(new System.Collections.Generic.List<int> { 2 });
            byte[] call = Server.Build(Packets.SendMessageRemote, "Alice", "UseItem", payload.Length);
            Assets.Scripts.Network.PacketsManager.Parser(call.Concat(payload).ToArray());
            Assert.True(Harness.Logged("SerializationException"));

            // After the rifle is equipped, ChangeInputFire2 with "true" must turn on Fire2Input of
            // the gun under the weapon anchor.
            Harness.Press("Slot 1");
            Harness.Server.Remote(true, "Alice", "ChangeInputFire2", "true");
            Harness.Until(() => GameObject.Find("WeaponAnchor").GetComponentsInChildren<ArmBase>()[0].Fire2Input);
        }
    }
}
