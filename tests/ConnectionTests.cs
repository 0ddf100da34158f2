/*
 * Drives the client end to end. The tests cover typing into the login fields and clicking
 * Connection, logging in against a fresh server, a login refused because a raw client already
 * holds the name, reconnecting once the server comes back, and a TCP manager reading from a bare
 * listener. Each test that hooks a static event removes its handler in finally so that later tests
 * are not affected. Harness.Until keeps stepping engine frames until its condition holds, or fails
 * after ten seconds.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Assets.Scripts.Events;
using Assets.Scripts.Network;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectionStoresTheFieldsAndLoadsTheGameScene()
        {
            Harness.Scene(Scenes.Login);
            Harness.Frames(1);
            // The test takes the text fields in the order Engine.Controls lists them: first the
            // player name, second the server address, third the port.
            GuiControl[] fields = Engine.Controls.Where(c => c.Kind == "TextField").ToArray();
            Harness.Type(fields[0], "Carol");
            Harness.Type(fields[1], "localhost");
            Harness.Type(fields[2], "7001");
            Harness.Click(Harness.Control("Button", c => c.Text == "Connection"));

            Assert.Equal("Carol", ServerConnection.PlayerName);
            Assert.Equal("localhost", ServerConnection.IpServer);
            Assert.Equal(7001, ServerConnection.PortServer);
            Assert.NotNull(GameObject.Find("ServerConnectionPrefab"));
        }

        [Theory]
        [InlineData(0, "")]
        [InlineData(2, "port")]
        public void AnEmptyFieldOrABadPortIsRefused(int field, string text)
        {
            Harness.Scene(Scenes.Login);
            Harness.Frames(1);
            Harness.Type(Engine.Controls.Where(c => c.Kind == "TextField").ElementAt(field), text);
            Harness.Click(Harness.Control("Button", c => c.Text == "Connection"));

            Assert.True(Harness.Logged("Error with your informations."));
            Assert.NotNull(GameObject.Find("ConnectionGUI"));
            Assert.Null(GameObject.Find("ServerConnectionPrefab"));
        }

        [Fact]
        public void LoginIsAcceptedAsksItsOwnStatAndLogsOutOnDestroy()
        {
            string asked = null;
            System.Action<string> onAsk = name => asked = name;
            PacketsManagerEvents.OnSendPlayerStatRequest += onAsk;
            try
            {
                Harness.Game("Alice");
                Harness.Until(() => asked != null);
                Assert.Equal("Alice", asked);
            }
            finally
            {
                PacketsManagerEvents.OnSendPlayerStatRequest -= onAsk;
            }

            var output = new System.IO.StringWriter();
            // The synchronized wrapper serializes writes that may come from other threads, and the
            // check locks it while reading the buffer. The real console is restored in finally.
            System.IO.TextWriter synchronized = System.IO.TextWriter.Synchronized(output), console = System.Console.Out;
            System.Console.SetOut(synchronized);
            try
            {
                // Destroying every object must lead to the "Alice Logout" line appearing on the
                // console.
                Engine.DestroyAll();
                Harness.Until(() => { lock (synchronized) return output.ToString().Contains("Alice Logout"); });
            }
            finally
            {
                System.Console.SetOut(console);
            }
        }

        [Fact]
        public void ALoginRefusedPrintsItsReason()
        {
            Harness.NewServer();
            // The raw client holds the name Alice online, so the game's own login as Alice is
            // refused. Passing false keeps this server rather than starting another one.
            using (new RawClient("Alice"))
            {
                Harness.Game("Alice", false);
                Harness.Until(() => Harness.Logged("Cannot login: Already online."));
            }
        }

        [Fact]
        public void ItReconnectsWhileTheServerIsDown()
        {
            Harness.NewServer();
            // The server is stopped before the game scene loads, and two frames run with no
            // server. A new server then starts on the same Port, so the client must reconnect,
            // raise the reconnection event and finally show full health.
            Harness.Server.Stop();
            Harness.Game("Alice", false);
            Harness.Frames(2);
            Harness.Server = new GameServer.Server(Harness.DataDir);
            Harness.Server.Start(Harness.Port);
            int reconnections = 0;
            System.Action onReconnection = () => reconnections++;
            ServerTcpManagerEvents.OnTcpServerReconnection += onReconnection;
            try
            {
                Harness.Until(() => reconnections > 0);
                Harness.Until(() => PlayerInfoText().Contains("Health: 100"));
            }
            finally
            {
                ServerTcpManagerEvents.OnTcpServerReconnection -= onReconnection;
            }
        }

        [Fact]
        public void APacketSplitOverTwoWritesIsReadWholeAndADroppedConnectionStops()
        {
            Engine.Reset();
            // Port 0 lets the operating system pick a free port, which is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string serverName = null;
            System.Action<string> onName = name => serverName = name;
            PacketsManagerEvents.OnServerNameReponse += onName;
            try
            {
                ServerManager.Current = new ServerManager("Alice");
                Assert.True(ServerManager.Current.TcpManager.Launch("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    byte[] packet = GameServer.Server.Build(GameServer.Packets.ServerNameReponse, "Stand-in server");
                    // Only the first six bytes are written, then the rest after 200 ms, so the
                    // reader gets the packet in two parts and must join them before the
                    // server-name event fires.
                    peer.GetStream().Write(packet, 0, 6);
                    System.Threading.Thread.Sleep(200);
                    peer.GetStream().Write(packet, 6, packet.Length - 6);
                    Harness.Until(() => serverName != null);
                    Assert.Equal("Stand-in server", serverName);
                }

                // The using block has closed the peer, so the manager must notice the dropped
                // connection and stop.
                Harness.Until(() => !ServerManager.Current.TcpManager.IsLaunched);
            }
            finally
            {
                PacketsManagerEvents.OnServerNameReponse -= onName;
                listener.Stop();
            }
        }

        private static string PlayerInfoText()
        {
            // Takes the latest Box whose text starts with Health. When none has been drawn yet it
            // gives an empty string, so Until can poll before the box exists.
            GuiControl box = Engine.Controls.LastOrDefault(c => c.Kind == "Box" && c.Text.StartsWith("Health"));
            return box == null ? string.Empty : box.Text;
        }
    }
}
